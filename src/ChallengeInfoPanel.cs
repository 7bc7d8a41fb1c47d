/*
 * Shows details for one challenge: description, difficulty badge, capped progress, rewards, and a
 * button that leads to the screen where the challenge can be played. UpdateInfo hides the panel
 * for null. For a challenge in cooldown it shows the predecessor instead. For an inactive
 * (completed) challenge it shows the completed stamp, and the stamp animates only the first time
 * for that challenge. Update plays the stamp animation only between OnShow and OnHide, waits while
 * a Loading object exists, then tweens it over 0.6 s and ends with a tremor and a sound.
 */
using UnityEngine;

public class ChallengeInfoPanel : MonoBehaviour
{
  const float _animationDuration = 0.6f;

  // Fields, needed to information display.
  SpriteText     _challengeNameText;
  GUIProgressBar _challengeProgressBar;
  SpriteText     _challengeProgressText;
  SpriteText     _scRewardText;
  SpriteText     _starsRewardText;
  GameObject     _difficultyEasy;
  GameObject     _difficultyVeteran;
  GameObject     _difficultyElite;
  UIButton       _beatChallengesButton;  
  
  public AudioClip StampDownSound ;

  // Animation variables
  GameObject _completedStamp;
  Vector3    _defStampPosition;
  bool       _animationEnable;
  float      _animationLifetime;
  bool       _animationStarted;
  bool       _isShowed;

  void Awake()
  {
    _challengeNameText = Utils.FindComponent<SpriteText>(transform, "ChallengeDescription");

    _challengeProgressBar = Utils.FindComponent<GUIProgressBar>(transform, "Progress");
    _challengeProgressText = Utils.FindComponent<SpriteText>(transform, "Number");

    _scRewardText = Utils.FindComponent<SpriteText>(transform, "SCNumber");
    _starsRewardText = Utils.FindComponent<SpriteText>(transform, "StarNumber");

    // These three lookups search the whole scene by name rather than under this panel, and they
    // find only objects active at Awake.
    _difficultyEasy = GameObject.Find("ChallengeDifficultyEasy");
    _difficultyVeteran = GameObject.Find("ChallengeDifficultyVeteran");
    _difficultyElite = GameObject.Find("ChallengeDifficultyElite");

    _completedStamp = transform.FindChild("CompletedStamp").gameObject;
    // Rest position of the stamp. The animation offsets are measured from it.
    _defStampPosition = _completedStamp.transform.localPosition;

    _beatChallengesButton = Utils.FindComponent<UIButton>(transform, "BeatChallengeButton");
  }

  void RedrawInfo(Challenge challenge)
  {
    _challengeNameText.Text = challenge.DescLocalized;

    _difficultyEasy.SetActiveRecursively(challenge.Difficulty == Challenge.EDifficulty.EASY);
    _difficultyVeteran.SetActiveRecursively(challenge.Difficulty == Challenge.EDifficulty.VETERAN);
    _difficultyElite.SetActiveRecursively(challenge.Difficulty == Challenge.EDifficulty.ELITE);

    int maxValue = challenge.TargetValue;
    // Progress is capped for display. For example, progress 12 with target 10 shows 10/10 and a
    // full bar.
    int currValue = Mathf.Min(challenge.GetProgress(), maxValue);
    _challengeProgressBar.MaxValue = maxValue;
    _challengeProgressBar.CurrValue = currValue;
    _challengeProgressText.Text = string.Format("{0}/{1}", currValue, maxValue);

    _scRewardText.Text = string.Format("+{0}", challenge.RewardSoftCurrency);
    _starsRewardText.Text = string.Format("+{0}", challenge.RewardStars);

    if (challenge.State == Challenge.EState.INACTIVE)
    {
      _beatChallengesButton.gameObject.SetActiveRecursively(false);
    }
    else
    {
      _beatChallengesButton.gameObject.SetActiveRecursively(true);  

      // The button is rehooked on every redraw so it matches the current challenge: killing-spree
      // challenges go to EndlessScreen, the others to MissionsScreen.
      GUIUtils.UnHookButton(_beatChallengesButton);
      
      if (challenge.IsKillingSpree)
        GUIUtils.HookScreenSwitchButton<EndlessScreen>(_beatChallengesButton);
      else
        GUIUtils.HookScreenSwitchButton<MissionsScreen>(_beatChallengesButton);
    }
  }

  public void UpdateInfo(Challenge challenge)
  {
    gameObject.SetActiveRecursively(null != challenge);
    if (null == challenge)
      return;

    switch (challenge.State)
    {
      case Challenge.EState.ACTIVE:           RedrawInfo(challenge);
                                              DisableStamp();
                                              break;

      // A challenge in cooldown shows its completed predecessor, or else the first inactive
      // challenge of the same difficulty. If both lookups fail, the error is logged and the
      // recursive call with null hides the panel.
      case Challenge.EState.COOLDOWN: Challenge completedChallenge = Singleton.Challenges.GetChallengeById(challenge.PreviousChallengeId); 

                                              if (null == completedChallenge )
                                                completedChallenge = Singleton.Challenges.GetFirstInactiveChallenge(challenge.Difficulty);

                                              if (null == completedChallenge) Debug.LogError(" Error in class ChallengeInfoPanel:UpdateInfo()");

                                              UpdateInfo(completedChallenge);
                              break;

      // The animation is switched off first, so an already-shown stamp stays static. Only
      // StartStampAnimation turns it back on, and the flag set afterwards prevents a replay next
      // time.
      case Challenge.EState.INACTIVE:         _animationEnable = false;
                                              _completedStamp.SetActiveRecursively(true);

                                              if(!challenge.StampAlreadyShowed)
                                                StartStampAnimation();
                                              challenge.StampAlreadyShowed = true;

                                              RedrawInfo(challenge);
                                              break;
    }
  }

  /// <summary>
  /// Sets an initial pose. The first animated frame immediately overwrites it with the tween pose.
  /// </summary>
  void StartStampAnimation()
  {
    _completedStamp.SetActiveRecursively(true);
    _animationEnable = true;
    _animationLifetime = 0;

    _completedStamp.transform.localRotation = Quaternion.identity;
      _completedStamp.transform.Rotate(new Vector3(0, 0, -60));

    _completedStamp.transform.localScale = new Vector3(1,1,1);
  }

  void DisableStamp()
  {
    _completedStamp.SetActiveRecursively(false);
    _animationEnable = false;
  }

  public void OnShow()
  {
    _isShowed = true;
  }

  public void OnHide()
  {
    _isShowed = false;
  }

  void Update()
  {
    if (!_isShowed)
      return;

    if (!_animationEnable)
      return;

    // Case, when CompletedStamp appear over screens, that just now appear
    if (!_animationStarted)
      if (FindObjectOfType(typeof(Loading)))
        return;
      else
        _animationStarted = true;

    _animationLifetime += Time.deltaTime;
    if (_animationLifetime > _animationDuration)
      _animationLifetime = _animationDuration;

    float tweenTime = _animationLifetime / _animationDuration;

    // Interpolate position and rotation according to animation time

    if (tweenTime >= 0.9999f)
    {
      tweenTime = 1;
      _animationEnable = false;

      Tremor tremor = gameObject.GetComponent<Tremor>(); 
      if (null != tremor)
        tremor.StartTremor(1.5f, 0.3f);
          
      Singleton.Sound.Play(StampDownSound);
    }
    _completedStamp.transform.localRotation = Quaternion.identity;
      // Worked examples: at t = 0 the stamp is rotated -50°, offset by (350, -170) and scaled 21.
      // At t = 0.5 it is at -15°, (175, -85) and scale 11. At t = 1 it is at +20°, its rest
      // position and scale 1.
      _completedStamp.transform.Rotate(new Vector3(0, 0, -50 + 70 * tweenTime));

    Vector3 diffPosition = new Vector3(350, -170, 0) * (1 - tweenTime);
    _completedStamp.transform.localPosition = _defStampPosition + diffPosition;

    float scale = (1 - tweenTime) * 20 + 1;
    _completedStamp.transform.localScale = new Vector3(scale,scale,1);
  }
  
  void OnDestroy()
  {
    StampDownSound = null;    
  }
}
