/*
 * Shows a short toast for a won prize. Create builds it from a prefab under the HUD camera, keeps
 * either the grand or the tier section, scales the item icon to a placeholder's height, sets its
 * texts, and then adds this component. The component slides the toast up from below with an
 * ease-out, holds it, slides it back with an ease-in and destroys it. Timing uses real time since
 * startup, so the animation keeps running when Time.timeScale is 0.
 */
using UnityEngine;
using System;
using Zenmetor.Localization;

public class EndlessSpecialPrizePopup : MonoBehaviour
{
    public enum ShowStage { Opening, Showing, Hiding }

    /// <summary>
    /// Interpolator units per second: 3.2 opens in about 0.31 s and 2.7 hides in about 0.37 s.
    /// </summary>
    private const float ShowSpeed = 3.2f;             //pt/sec
    private const float HideSpeed = 2.7f;             //pt/sec
    private const float ShowingDuration = 2.5f;       //seconds

    private ShowStage _showStage = ShowStage.Opening;
    private Vector3 _hidePosition;
    private Vector3 _showPosition;
    private float _showTime;
    private float _posInterpolator = 0f;            //0..1

    /// <summary>
    /// Real-time frame delta; the first frame has no previous time and uses 0.
    /// </summary>
    float AbsoleteDeltaTime;
    float? LastRealtimeSinceStartup = null;    

    public static void Create(InventoryShopItem item, int tier, bool isGrandPrize)
    {
        GameObject newGUIGameObject = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Common/AchievementSpecialEvent.prefab");
        newGUIGameObject.transform.parent = GameObject.Find("HUD_Camera").transform;
        GUIUtils.SetToVisibleLayer(newGUIGameObject);

        //destroy grand or lesser
        GameObject waste = newGUIGameObject.transform.FindChild(isGrandPrize ? "Prize" : "GrandPrize").gameObject;
        GameObject.DestroyImmediate(waste, true);
        waste = null;

        waste = Utils.FindObject(newGUIGameObject, "IconSizeTemp");
        float iconSizeTemp = Utils.FindComponent<SimpleSprite>(waste, "IconSizeTemp").height;
        GameObject.DestroyImmediate(waste, true);
        waste = null;

        GameObject prizeIcon = Utils.LoadAndInstantiateFromAssetBundles(item.FullPrefab);
        prizeIcon.transform.parent = Utils.FindTransform(newGUIGameObject.transform, "PrizeIconOffset");
        prizeIcon.transform.localPosition = Vector3.zero;
        GUIUtils.SetToVisibleLayer(prizeIcon);
        
        // Drops children whose names lack "_Icon"; Destroy is deferred to the end of the frame, so
        // childCount and indices stay stable during the loop.
        for (int i = 0; i < prizeIcon.transform.childCount; ++i)
        {
            GameObject child = prizeIcon.transform.GetChild(i).gameObject;
            if (!child.name.Contains("_Icon"))
            {
                GameObject.Destroy(child);
            }
        }

        // For example, a 64-high placeholder and a 128-high icon give scale 0.5.
        float scaleRatio = iconSizeTemp / prizeIcon.GetComponentInChildren<SimpleSpriteAutoSized>().height;
        prizeIcon.transform.localScale = new Vector3(scaleRatio, scaleRatio, scaleRatio);

        string tierName = isGrandPrize ? Strings.GetString("Grand Prize") : EndlessSpecial.Reward.GetLocalizedRewardTierName(tier);
        LocalizationComponent prizeText = Utils.FindComponent<LocalizationComponent>(newGUIGameObject, "PrizeText");
        prizeText.SetStringFormat(prizeText.Id, tierName);

        Utils.FindComponent<SpriteText>(newGUIGameObject, "PrizeName").Text = Strings.GetString(item.NameId);

        newGUIGameObject.AddComponent<EndlessSpecialPrizePopup>();
    }

    void Start()
    {
        CompositeFrame bgFram = Utils.FindComponent<CompositeFrame>(this.gameObject, "BG");
        float bgHeight = bgFram.height;

        // With bgHeight 200, the hidden y is -200 and the shown y is -50.
        _hidePosition = new Vector3(0, -100f - (bgHeight * 0.5f), 100);
        _showPosition = new Vector3(0, -100f + (bgHeight * 0.25f), 100);
        _showTime = ShowingDuration;
        _showStage = ShowStage.Opening;
        _posInterpolator = 0f;
        transform.localPosition = _hidePosition;
    }

    void Update()
    {
        AbsoleteDeltaTime = LastRealtimeSinceStartup != null ? Time.realtimeSinceStartup - (float)LastRealtimeSinceStartup : 0f;
        LastRealtimeSinceStartup = Time.realtimeSinceStartup;

        switch (_showStage)
        {
            case ShowStage.Opening:
                _posInterpolator = Mathf.Clamp01(_posInterpolator + ShowSpeed * AbsoleteDeltaTime);
                // Ease-out weight (1 - t)^4 on the hidden position: at t = 0.5 it is 0.0625, so
                // the toast is already 94% of the way up.
                float calmDownJump = 1 - _posInterpolator;
                calmDownJump *= calmDownJump;
                calmDownJump *= calmDownJump;
                transform.localPosition = _hidePosition * calmDownJump + _showPosition * (1 - calmDownJump);
                // Snaps exactly to the shown position before holding.
                if (_posInterpolator > 0.999f)
                {
                    transform.localPosition = _showPosition;
                    _showStage = ShowStage.Showing;
                }
                break;

            case ShowStage.Showing:
                // Holds for ShowingDuration seconds of real time.
                _showTime -= AbsoleteDeltaTime;
                if (_showTime < 0)
                {
                    _posInterpolator = 0;
                    _showStage = ShowStage.Hiding;
                }
                break;

            case ShowStage.Hiding:
                _posInterpolator = Mathf.Clamp01(_posInterpolator + HideSpeed * AbsoleteDeltaTime);
                // Ease-in weight t^4: at t = 0.5 the toast has moved only 6.25% toward the hidden
                // position.
                float flyAwake = _posInterpolator * _posInterpolator;
                flyAwake *= flyAwake;
                transform.localPosition = _hidePosition * flyAwake + _showPosition * (1 - flyAwake);

                if (_posInterpolator > 0.999f)
                {
                    Terminating();
                }
                break;
        }
    }

    private void Terminating()
    {
        GameObject.Destroy(this.gameObject);
    }
}
