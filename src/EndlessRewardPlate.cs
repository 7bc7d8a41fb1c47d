/*
 * Drives one stage plate in the endless reward list. Init classifies the stage as completed,
 * current or future against the player's progress and hides the child groups that status does not
 * use. Start fills in the stage number and the reward icon. DoUpdate, called by the owner each
 * frame, cross-fades from the previously shown status to the new one over 0.6 seconds. The fade
 * runs only when GUI effects are on, the status changed, and the plate is the current stage or the
 * one just completed; otherwise Init shows the final state at once.
 */
using Zenmetor.Localization;
using UnityEngine;

public class EndlessRewardPlate : MonoBehaviour
{
    /// <summary>
    /// Length of the cross-fade in seconds; DoUpdate stops once _animationStage reaches it.
    /// </summary>
    const float TOTAL_ANIMATION_DELAY = 0.6f;

    public enum EndlessRewardPlateStatus
    {
        Completed,
        Current,
        Future,
    }

    private EndlessRewardPlateStatus _status;
    private ConsumableShopItem _reward;
    private int _currentStage;

    private EndlessRewardPlateStatus _prevShownStatus;
    private EndlessRewardPlateStatus _curShowStatus;
    private float _animationStage;
    private Transform _completedMsgElements;
    private SpriteText _currentTextMsgElements;
    private CompositeFrame _currentFrameMsgElements;
    private CompositeFrame _FrameGray;
    private Transform _Regular;

    public void Init(int currentStage, int progress, EndlessRewardPlateStatus prevShownStatus, EndlessRewardPlateStatus curShowStatus)
    {
        Init(currentStage, progress, prevShownStatus, curShowStatus, null);
    }

    public void Init(int currentStage, int progress, EndlessRewardPlateStatus prevShownStatus, EndlessRewardPlateStatus curShowStatus, ConsumableShopItem reward)
    {
        _currentStage = currentStage;
        _prevShownStatus  = prevShownStatus;
        _curShowStatus  = curShowStatus;

        _reward = reward;

        // _status keeps its default value, Completed, when the stage is below progress. With
        // progress 3, stage 1 is Completed, stage 3 is Current and stage 5 is Future.
        if (_currentStage == progress)
        {
            _status = EndlessRewardPlateStatus.Current;
        }
        else if (_currentStage > progress)
        {
            _status = EndlessRewardPlateStatus.Future;
        }

        // Skips the fade when effects are off, when nothing changed, when the stage lies more than
        // one behind progress, or when it is still ahead. Only a stage equal to progress, or one
        // less, can animate.
        if (!Singleton.Quality.GUIEffects || _prevShownStatus == _curShowStatus || progress - currentStage > 1 || progress < currentStage)
        {
            // Any value at or above TOTAL_ANIMATION_DELAY makes DoUpdate do nothing, so the
            // element fields stay unset on this path.
            _animationStage = 1.6f;
            switch (_status)
            {
                case EndlessRewardPlateStatus.Completed:
                    GUIUtils.MakeInvisible(transform.FindChild("Current").gameObject);
                    GUIUtils.MakeInvisible(transform.FindChild("Regular").gameObject);
                    break;

                case EndlessRewardPlateStatus.Current:
                    GUIUtils.MakeInvisible(transform.FindChild("Completed").gameObject);
                    GUIUtils.MakeInvisible(Utils.FindObject(gameObject, "FrameGray"));
                    break;

                case EndlessRewardPlateStatus.Future:
                    GUIUtils.MakeInvisible(transform.FindChild("Completed").gameObject);
                    GUIUtils.MakeInvisible(transform.FindChild("Current").gameObject);
                    break;
                }
        }
        else
        {
            _animationStage = 0f;

            // The references are cached only here, because only the animated path uses them in
            // DoUpdate.
            _completedMsgElements = transform.FindChild("Completed");
            _currentTextMsgElements = transform.FindChild("Current/CurrentTitle").gameObject.GetComponent<SpriteText>(); 
            _currentFrameMsgElements = transform.FindChild("Current/FrameYellow").gameObject.GetComponent<CompositeFrame>();
            _FrameGray = transform.FindChild("FrameGray").gameObject.GetComponent<CompositeFrame>();
            _Regular = transform.FindChild("Regular");

            // A group is hidden only when neither the old nor the new status uses it, so both
            // groups stay visible while they fade.
            if (_prevShownStatus != EndlessRewardPlateStatus.Completed && _curShowStatus != EndlessRewardPlateStatus.Completed)
            {
                GUIUtils.MakeInvisible(transform.FindChild("Completed").gameObject);
            }

            if (_prevShownStatus != EndlessRewardPlateStatus.Current && _curShowStatus != EndlessRewardPlateStatus.Current)
            {
                GUIUtils.MakeInvisible(transform.FindChild("Current").gameObject);
            }

            if (_curShowStatus == EndlessRewardPlateStatus.Completed)
            {
                GUIUtils.MakeInvisible(transform.FindChild("Regular").gameObject);
            }
        }

    }

    void Start()
    {
        LocalizationComponent localizationComponent = Utils.FindComponent<LocalizationComponent>(gameObject, "StageTitle");
        // Shown stage numbers start at 1, so stage index 0 displays as 1.
        localizationComponent.SetStringFormat(localizationComponent.Id, _currentStage + 1);        

        // Completed plates show no reward. Otherwise the reward prefab is placed at IconOffset at
        // 90% scale, with an "x" count label and ScIcon hidden. Without a reward, the count label
        // is hidden instead.
        if (_status != EndlessRewardPlateStatus.Completed)
        {
            GameObject go = null;
            SpriteText label = Utils.FindComponent<SpriteText>(gameObject, "ConsumableCount");

            if (_reward != null)
            {
                go = Utils.LoadAndInstantiateFromAssetBundles(_reward.ReducedPrefab);
                go.transform.parent = Utils.FindTransform(transform, "IconOffset");
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = .9f * Vector3.one;

                label.Text = "x" + _reward.count;

                GUIUtils.MakeInvisible(Utils.FindObject(gameObject, "ScIcon"));
            }
            else
            {
                GUIUtils.MakeInvisible(label.gameObject);
            }     
            
        }

        // Runs after the icon is added, so the container's scan of its children includes the icon.
        var itemContainer = gameObject.GetComponent<UIListItemContainer>();
        itemContainer.ScanChildren();        
    }

    public void DoUpdate()
    {
        if (_animationStage < TOTAL_ANIMATION_DELAY)
        {
            // Advances by the frame time and clamps, so the last frame lands exactly on 0.6 and
            // animationStep reaches 1.
            _animationStage = Mathf.Clamp(_animationStage + Time.deltaTime, 0f, TOTAL_ANIMATION_DELAY);
            float animationStep = _animationStage / TOTAL_ANIMATION_DELAY;

            // The old status fades from 1 to 0 while the new one fades in from 0 to 1. The gray
            // frame serves for both the future and the completed look.
            switch (_prevShownStatus)
            {
                case EndlessRewardPlateStatus.Completed:
                    ProcessCompletedElements(1f - animationStep);
                    break;

                case EndlessRewardPlateStatus.Current:
                    ProcessCurrentElements(1f - animationStep);
                    break;

                case EndlessRewardPlateStatus.Future:
                    ProcessFrameGrayElements(1f - animationStep);
                    break;
            }

            switch (_curShowStatus)
            {
                case EndlessRewardPlateStatus.Completed:
                    ProcessCompletedElements(animationStep);
                    ProcessFrameGrayElements(animationStep);
                    break;

                case EndlessRewardPlateStatus.Current:
                    ProcessCurrentElements(animationStep);
                    ProcessFrameGrayElements(1f - animationStep);

                    // A sin² bump: Regular scales from 1 up to 1.6 at the midpoint (a step of 0.5
                    // gives sin = 1) and back to 1 at the end.
                    float step = Mathf.Sin((animationStep) * Mathf.PI);
                    ProcessRegularElements(step * step * TOTAL_ANIMATION_DELAY + 1f);
                    break;

                case EndlessRewardPlateStatus.Future:
                    ProcessFrameGrayElements(animationStep);
                    break;
            }
        }
    }

    // dirty
    private void ProcessCompletedElements(float step)
    {
        _completedMsgElements.localScale =  new Vector3(step, 1f, 1f);
    }
    
    // dirty
    private void ProcessCurrentElements(float step)
    {
        _currentTextMsgElements.Color = new Color(_currentTextMsgElements.Color.r, _currentTextMsgElements.Color.g, _currentTextMsgElements.Color.b, step);
        _currentFrameMsgElements.SetColor(new Color(_currentFrameMsgElements.color.r, _currentFrameMsgElements.color.g, _currentFrameMsgElements.color.b, step));
    }

    // dirty
    private void ProcessFrameGrayElements(float step)
    {
        _FrameGray.SetColor(new Color(_FrameGray.color.r, _FrameGray.color.g, _FrameGray.color.b, step));        
    }

    // dirty
    private void ProcessRegularElements(float step)
    {
        _Regular.localScale = new Vector3(step, step, 1f);
    }
}
