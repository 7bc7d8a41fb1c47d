/*
 * Drives one challenge tile, which has selected, unselected and blocked (cooldown) child views.
 * Init binds a challenge, sets the captions, subscribes to its state changes and routes taps on
 * both the unselected and blocked views to OnTap, which forwards to the registered listeners.
 * Reinit refreshes the NEW and killing-spree stamps, deselects the tile and hides the complete and
 * skip buttons. While the challenge is in cooldown, Update writes the remaining time as HH:MM:SS.
 * OnDisable unsubscribes from the challenge.
 */
using System;
using UnityEngine;

public class ChallengeItem : MonoBehaviour
{  
  /// <summary>
  /// Remaining cooldown seconds set by the skip-timer handler.
  /// </summary>
  const int COOLDOWN_CHEAT_REMAINING_TIME_SEC = 1;

  SpriteText     _timerText;  
  GameObject     _selected;
  CompositeButton _unselected;
  GameObject     _blocked;
  SpriteText     _name;
  UIButton       _completeButton;    
  UIButton       _skipTimeButton;

  public Challenge Challenge
  {
    get;
    private set;
  }
  #region DELEGATES
  Action<ChallengeItem> _onChallengeItemButtonTapped;
  public void AddChallengeItemButtonTappedAction(Action<ChallengeItem> action)
  {
    _onChallengeItemButtonTapped += action;
  }

  public void RemoveChallengeItemButtonTappedAction(Action<ChallengeItem> action)
  {
    _onChallengeItemButtonTapped -= action;
  }

  public void EraseChallengeItemButtonTappedActions()
  {
    _onChallengeItemButtonTapped = null;
  }
  #endregion

  public void Awake()
  {
    _selected   = Utils.FindObject(gameObject, "ChallengeSelected");
    _name       = Utils.FindComponent<SpriteText>(_selected, "ChallengeSelectedName");
    _unselected = Utils.FindComponent<CompositeButton>(transform, "ChallengeUnselected");
    _blocked    = Utils.FindObject(gameObject, "ChallengeBlocked");
    _timerText  = Utils.FindComponent<SpriteText>(_blocked, "NextChallengeTime");
  }
  
  public void Init(Challenge challenge, bool IsNew)
  {
    Challenge = challenge;
    
    string challengeName = Challenge.NameLocalized;
    _unselected.SetCaptionText(challengeName);
    _name.Text = challengeName;
    _name.UpdateMesh();

    Challenge.AddStateChangedAction(OnChallengeStateChanged);
    
    // Init transporet buttons
    _completeButton = Utils.FindComponent<UIButton>(transform, "CompleteButton", true);
    _skipTimeButton = Utils.FindComponent<UIButton>(transform, "SkipButton", true);

    // Init button click listeners
    UIButton activeBtn = _unselected.GetComponent<UIButton>();
    GUIUtils.HookButton(activeBtn, OnTap);

    UIButton passiveBtn = _blocked.GetComponent<UIButton>();
    GUIUtils.HookButton(passiveBtn, OnTap);

    // Also runs again on every state change of the challenge, through OnChallengeStateChanged.
    Reinit();
  }

  public void ReinitStampNEW(bool visible)
  {
    // Each call also resets the safehouse screen's new-item icons, even when the stamp is hidden.
    transform.FindChild("NewRedStamp").gameObject.SetActiveRecursively(visible);
    SafehouseScreen.ResetNewIcons();
  }

  public void ReinitStampKS()
  { 
    Transform stamp = transform.FindChild("KillingSpreeStamp");
    if (stamp == null) return;

    // During cooldown the stamp reflects the previous challenge, if found. Otherwise it reflects
    // this tile's own challenge.
    Challenge freshestChallenge = Singleton.Challenges.GetChallengeById(Challenge.PreviousChallengeId);
    if (freshestChallenge == null || Challenge.State != Challenge.EState.COOLDOWN)
      freshestChallenge = Challenge;

    bool isKS = freshestChallenge.IsKillingSpree;
    stamp.gameObject.SetActiveRecursively(isKS);
  }

  public void Reinit ()
  {
    Reinit(ChallengesScreen.GetNewChallenges().Contains(Challenge.Id));
  }

  public void Reinit(bool isNew)
  {
    // Inactive tiles, such as unused slots, skip the refresh.
    if (!gameObject.active) return;

    ReinitStampNEW(isNew); // if new -> show red stamp icon
    ReinitStampKS();

    SetSelected(false);

    _completeButton.gameObject.SetActiveRecursively(false);
    _skipTimeButton.gameObject.SetActiveRecursively(false);
  }
  
  void OnChallengeStateChanged(Challenge.EState newState)
  {
    Reinit();
  }

 void OnSkipTimerButtonTap()
 {
    Challenge.ForceSetCooldownTime(COOLDOWN_CHEAT_REMAINING_TIME_SEC);
 }

 void OnChallengeCompleteButtonTap()
 {
    Challenge.ForceComplete();
 }
  void OnTap()
  {
    if (null != _onChallengeItemButtonTapped)
    {
      _onChallengeItemButtonTapped(this);
    }
  }  

  public void SetSelected(bool isSelected)
  {
    // The flag is true only in COOLDOWN. In that state only the blocked view shows, whatever
    // isSelected is.
    bool IsChallengeActive = (Challenge.State == Challenge.EState.COOLDOWN);
    _selected.SetActiveRecursively(isSelected && !IsChallengeActive);
    _unselected.gameObject.SetActiveRecursively(!isSelected && !IsChallengeActive);
    _blocked.SetActiveRecursively(IsChallengeActive);
  }
  
  public void Update()
 {
   if (Challenge == null) return;

   if (Challenge.State == Challenge.EState.COOLDOWN) 
   {
      int remainingTimeSec = Challenge.RemainigCooldownTimeSec;

      // Worked example: 3725 s gives 3725/3600 = 1, 3725/60 % 60 = 2 and 3725 % 60 = 5, shown as
      // "01:02:05". The hours field is not capped, so 100 hours or more show three digits.
      _timerText.Text = string.Format("{0:D2}:{1:D2}:{2:D2}",
        remainingTimeSec / 3600,
        remainingTimeSec / 60 % 60,
        remainingTimeSec % 60);
   }
 }
  
  public void OnDisable()
 {
   // Undoes the subscription made in Init. Taps are cleared separately by the container.
   if (Challenge != null)
      Challenge.RemoveStateChangedAction(OnChallengeStateChanged);
 }
}
