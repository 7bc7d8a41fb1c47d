/*
 * Static helpers shared by the menu GUI and the in-mission HUD. Button helpers attach one tap-only
 * delegate per button and remember it in a weak table so it can be replaced or removed later.
 * Visibility works by moving whole object trees to the Invisible layer or to a visible layer, HUD
 * when a mission World exists and GUI otherwise. Other helpers read GUI dimensions from the GUI or
 * HUD camera, track list paging, open the no-network popup, set up the tutorial store and report
 * which after-gameplay screens apply.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class GUIUtils
{
    public delegate void UpgradeEquipStateChangedDelegate(int id);

    public const float DESIGN_GUI_HEIGHT = 400.0f;
    public const float DESIGN_ASPECT = 16.0f / 9.0f;

    private const string GUI_LAYER = "GUI";
    private const string HUD_LAYER = "HUD";
    private const string INVISIBLE_LAYER = "Invisible";
    /// <summary>
    /// Subtracted from CommonGUI's local z when the tutorial store opens.
    /// </summary>
    private const float TUTORIAL_STORE_GUI_SHIFT = 850.0f;

    /// <summary>
    /// Shop group ids that ShowUpgradesGroup makes visible.
    /// </summary>
    private static readonly string[] UPGRADES_GROUPS = new string[] { "scopes", "silencers", "magazines" };

    /// <summary>
    /// Keys are held weakly, so entries do not keep buttons alive, and each button maps to at most
    /// one delegate.
    /// </summary>
    private static readonly ConditionalWeakTable<UIButton, EZInputDelegate> _hooks = new ConditionalWeakTable<UIButton, EZInputDelegate>();

    public static bool WasLevelUp { get; set; }

    public static bool IsInGUI
    {
        get { return GUIManager.Instance != null; }
    }

    /// <summary>
    /// This choice also selects the HUD rather than the GUI layer and camera.
    /// </summary>
    public static bool IsInMission
    {
        get { return World.Instance != null; }
    }

    #region Buttons

    public static void HookButton(UIButton button, Action action)
    {
        HookButton(button, action, false);
    }

    /// <summary>
    /// An earlier hook made here is removed first, so hooking twice leaves one delegate. Only TAP
    /// events run the action. clearOtherDelegates replaces every delegate on the button, including
    /// ones added elsewhere; a null button is ignored.
    /// </summary>
    public static void HookButton(UIButton button, Action action, bool clearOtherDelegates)
    {
        if (button == null)
        {
            return;
        }

        UnHookButton(button);

        EZInputDelegate inputDelegate = (ref POINTER_INFO ptr) =>
        {
            if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && action != null)
            {
                action();
            }
        };

        if (clearOtherDelegates)
        {
            button.SetInputDelegate(inputDelegate);
        }
        else
        {
            button.AddInputDelegate(inputDelegate);
        }
        _hooks.AddOrUpdate(button, inputDelegate);
    }

    /// <summary>
    /// Removes only the delegate added by HookButton; other input delegates on the button stay.
    /// </summary>
    public static void UnHookButton(UIButton button)
    {
        if (button == null)
        {
            return;
        }

        EZInputDelegate inputDelegate;
        if (_hooks.TryGetValue(button, out inputDelegate))
        {
            button.RemoveInputDelegate(inputDelegate);
            _hooks.Remove(button);
        }
    }

    public static void HookScreenSwitchButton<T>(UIButton button) where T : ScreenBase
    {
        HookScreenSwitchButton<T>(button, null);
    }

    public static void HookScreenSwitchButton<T>(UIButton button, Action<ScreenBase> onSwitch) where T : ScreenBase
    {
        HookButton(button, () =>
        {
            ScreensManager.Instance.SwitchScreen<T>(onSwitch);
        });
    }

    /// <summary>
    /// Instantiates the group's prefab, names it after the group id and sets its Caption to the
    /// localized name, so the prefab must contain a Caption SpriteText.
    /// </summary>
    public static Transform CreateGroupButton(ShopConfigGroup group, Transform parent, Action onTap)
    {
        Transform button = Utils.LoadAndInstantiateFromAssetBundles(group.prefab).transform;
        button.gameObject.name = group.id;
        button.parent = parent;
        button.localPosition = Vector3.zero;
        Utils.FindComponent<SpriteText>(button, "Caption").Text = Zenmetor.Localization.Strings.GetString(group.nameId);
        HookButton(button.GetComponent<UIButton>(), onTap);
        return button;
    }

    #endregion

    #region Visibility and layers

    public static void MakeVisible(GameObject gameObject)
    {
        if (gameObject != null)
        {
            SetLayerRecursively(gameObject.transform, LayerMask.NameToLayer(VisibleLayerName));
        }
    }

    public static void MakeVisible(Transform transform)
    {
        if (transform != null)
        {
            MakeVisible(transform.gameObject);
        }
    }

    public static void MakeVisible(UIButton button)
    {
        if (button != null)
        {
            MakeVisible(button.gameObject);
        }
    }

    public static void MakeInvisible(GameObject gameObject)
    {
        if (gameObject != null)
        {
            SetLayerRecursively(gameObject.transform, LayerMask.NameToLayer(INVISIBLE_LAYER));
        }
    }

    public static void MakeInvisible(Transform transform)
    {
        if (transform != null)
        {
            MakeInvisible(transform.gameObject);
        }
    }

    public static void SetToVisibleLayer(GameObject gameObject)
    {
        MakeVisible(gameObject);
    }

    public static void SetToVisibleLayer(UIScrollList list)
    {
        if (list != null)
        {
            MakeVisible(list.gameObject);
        }
    }

    private static string VisibleLayerName
    {
        get { return IsInMission ? HUD_LAYER : GUI_LAYER; }
    }

    /// <summary>
    /// Sets the layer on the object and on every descendant, depth first.
    /// </summary>
    private static void SetLayerRecursively(Transform transform, int layer)
    {
        transform.gameObject.layer = layer;
        for (int i = 0; i < transform.childCount; ++i)
        {
            SetLayerRecursively(transform.GetChild(i), layer);
        }
    }

    public static void SetAlpha(PackedSprite sprite, float alpha)
    {
        if (sprite == null)
        {
            return;
        }
        Color color = sprite.Color;
        color.a = alpha;
        sprite.SetColor(color);
    }

    /// <summary>
    /// The int overloads take alpha on a 0–255 scale: 128 becomes about 0.5.
    /// </summary>
    public static void SetAlpha(PackedSprite sprite, int alpha)
    {
        SetAlpha(sprite, alpha / 255.0f);
    }

    public static void SetAlpha(SpriteText text, float alpha)
    {
        if (text == null)
        {
            return;
        }
        Color color = text.color;
        color.a = alpha;
        text.SetColor(color);
    }

    public static void SetAlpha(SpriteText text, int alpha)
    {
        SetAlpha(text, alpha / 255.0f);
    }

    /// <summary>
    /// Puts the location's sniper or assault icon on the icon's material, and does nothing when any
    /// lookup is null or the path is empty.
    /// </summary>
    public static void SetIcon(Mission mission, SimpleSprite icon)
    {
        if (mission == null || icon == null || Singleton.MissionManager == null)
        {
            return;
        }

        LocationInfo location = Singleton.MissionManager.GetLocationInfo(mission.LocationNameId);
        if (location == null)
        {
            return;
        }

        string path = mission.IsSniper() ? location.SniperIcon : location.AssaultIcon;
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        Texture texture = Zenmetor.AssetBundles.AssetBundles.Load(path) as Texture;
        if (texture != null && icon.renderer != null)
        {
            icon.renderer.material.mainTexture = texture;
        }
    }

    #endregion

    #region Screen metrics

    /// <summary>
    /// GUI height in camera units is twice the orthographic size of the GUI or HUD camera, so size
    /// 200 gives 400. Without a usable orthographic camera the design height of 400 is returned.
    /// </summary>
    public static float GetEZHeight()
    {
        Camera camera = FindGUICamera();
        if (camera != null && camera.orthographic && camera.orthographicSize > 0.0f)
        {
            return camera.orthographicSize * 2.0f;
        }
        return DESIGN_GUI_HEIGHT;
    }

    /// <summary>
    /// Height times screen aspect: on a 960×640 screen, 400 × 1.5 = 600.
    /// </summary>
    public static float GetEZWidth()
    {
        return GetEZHeight() * GetScreenAspect();
    }

    /// <summary>
    /// Actual aspect over 16:9, so a 4:3 screen gives 0.75.
    /// </summary>
    public static float GetAspectModifier()
    {
        return GetScreenAspect() / DESIGN_ASPECT;
    }

    /// <summary>
    /// Scales pixels by GUI height per screen pixel: 100 px on an 800-pixel-high screen with height
    /// 400 gives 50. With no screen height the pixels pass through unchanged.
    /// </summary>
    public static float Pixels2GUIUnits(float pixels)
    {
        if (Screen.height <= 0)
        {
            return pixels;
        }
        return pixels * GetEZHeight() / Screen.height;
    }

    private static float GetScreenAspect()
    {
        if (Screen.width <= 0 || Screen.height <= 0)
        {
            return DESIGN_ASPECT;
        }
        return (float)Screen.width / Screen.height;
    }

    private static Camera FindGUICamera()
    {
        // HUD_Camera in a mission and GUI_Camera otherwise; null if the object or camera is
        // missing.
        GameObject cameraObject = GameObject.Find(IsInMission ? "HUD_Camera" : "GUI_Camera");
        return cameraObject != null ? cameraObject.GetComponent<Camera>() : null;
    }

    #endregion

    #region Lists

    /// <summary>
    /// Sets row.CurrentValue to the page that holds item, treating row.MaxValue as the page count.
    /// Items are matched by GameObject, and nothing changes if item is not in the list.
    /// </summary>
    public static void CalculateCurrentPage(IUIListObject item, UIScrollList list, ProgressRow row)
    {
        if (item == null || list == null || row == null || list.Count == 0)
        {
            return;
        }

        int index = -1;
        for (int i = 0; i < list.Count; ++i)
        {
            IUIListObject listItem = list.GetItem(i);
            if (listItem != null && listItem.gameObject == item.gameObject)
            {
                index = i;
                break;
            }
        }
        if (index < 0)
        {
            return;
        }

        int pagesCount = Mathf.Max(1, row.MaxValue);
        // Items per page is the count over pages, rounded up. With 10 items over 3 pages that
        // gives 4, so index 9 falls on page 2; the clamp keeps the result in 0..pages−1.
        int itemsPerPage = Mathf.Max(1, (list.Count + pagesCount - 1) / pagesCount);
        row.CurrentValue = Mathf.Clamp(index / itemsPerPage, 0, pagesCount - 1);
    }

    /// <summary>
    /// Marks the scopes, silencers and magazines groups visible and adds each to the shown groups
    /// once, without duplicates.
    /// </summary>
    public static void ShowUpgradesGroup(ShopConfig shopConfig)
    {
        if (shopConfig == null || shopConfig.rawGroups == null)
        {
            return;
        }

        foreach (ShopConfigGroup group in shopConfig.rawGroups)
        {
            if (Array.IndexOf(UPGRADES_GROUPS, group.id) < 0)
            {
                continue;
            }

            group.visible = true;
            if (!shopConfig.groups.Contains(group))
            {
                shopConfig.groups.Add(group);
            }
        }
    }

    #endregion

    #region Popups

    public static PopupWindow CreateNoNetworkPopup()
    {
        return PopupsManager.CreateOKPopupWindow(
            Zenmetor.Localization.Strings.GetString("NO NETWORK CONNECTION"),
            Zenmetor.Localization.Strings.GetString("PLEASE, CHECK YOUR INTERNET CONNECTION AND TRY AGAIN."),
            null,
            false);
    }

    #endregion

    #region Tutorial

    /// <summary>
    /// Moves CommonGUI by the tutorial shift along −z, so a second call shifts it again, then
    /// creates and initializes a new TutorialStore object.
    /// </summary>
    public static void InitTutorialStore()
    {
        Transform commonGUI = ScreensManager.Instance.transform.FindChild("CommonGUI");
        if (commonGUI != null)
        {
            commonGUI.localPosition -= new Vector3(0, 0, TUTORIAL_STORE_GUI_SHIFT);
        }

        TutorialStore tutorialStore = new GameObject("TutorialStore").AddComponent<TutorialStore>();
        tutorialStore.Initialize();
    }

    /// <summary>
    /// Switches GUIManager's new-content check back on and tells every OtOffer found in the scene.
    /// </summary>
    public static void OnTutorialFinished()
    {
        GUIManager.NeedCheckForNewContentAvailable = true;

        foreach (UnityEngine.Object offer in UnityEngine.Object.FindObjectsOfType(typeof(OtOffer)))
        {
            ((OtOffer)offer).OnTutorialFinished();
        }
    }

    #endregion

    #region Post-gameplay flags

    public static bool ShouldShowLevelUpScreen()
    {
        return Singleton.Player != null && Singleton.Player.Level > Singleton.Player.OldLevel;
    }

    /// <summary>
    /// Here and in the rank check below, a negative before-gameplay value never reports a change.
    /// </summary>
    public static bool WasStarsEarnedInGameplay()
    {
        FrequentKillerClub club = Singleton.FrequentKillerClub;
        return club != null && club.StarsCountBeforeGameplay >= 0 && club.StarsCount > club.StarsCountBeforeGameplay;
    }

    public static bool ShouldShowFrequentKillerClubLevelUp()
    {
        FrequentKillerClub club = Singleton.FrequentKillerClub;
        return club != null && club.RankBeforeGameplay >= 0 && club.GetCurrentRank() > club.RankBeforeGameplay;
    }

    public static bool WasChallengesCompletedInGameplay()
    {
        List<Challenge> challenges = World.GetChallengesCompletedInGameplay();
        return challenges != null && challenges.Count > 0;
    }

    /// <summary>
    /// Prefers the objective's mission kept for the result, then falls back to the mission
    /// manager's active mission.
    /// </summary>
    public static bool ShouldShowEndlessSpecial()
    {
        Mission mission = null;
        if (Singleton.Objective != null)
        {
            mission = Singleton.Objective.ActiveMissionForResult;
        }
        if (mission == null && Singleton.MissionManager != null)
        {
            mission = Singleton.MissionManager.ActiveMission;
        }
        return mission != null && mission.IsEndlessSpecial;
    }

    /// <summary>
    /// Stops at the first check that is true, in the order listed.
    /// </summary>
    public static bool ShouldShowAfterGameplayEvents()
    {
        return ShouldShowEndlessSpecial()
            || WasStarsEarnedInGameplay()
            || ShouldShowFrequentKillerClubLevelUp()
            || WasChallengesCompletedInGameplay()
            || ShouldShowLevelUpScreen();
    }

    #endregion
}
