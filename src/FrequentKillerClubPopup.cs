/*
 * Shows the star progress popup. Init reads the club's rank and star counts, fills labels and the
 * rank icons, prepares the star line to draw in the newly added stars, and resets shared static
 * StarState flags. When the added stars finished a rank, the previous rank is shown as a full
 * line. Update then runs a glow, starts the shared star shoot-out, and once every star is out it
 * starts a one-second timer that calls the stored OK action. Separately, Update plays
 * killerClubSound and restores music once the parent PopupWindow is on top.
 */
using System;
using UnityEngine;

/// <summary>
/// FKClub Popup.
/// </summary>
public class FrequentKillerClubPopup : MonoBehaviour
{
    #region Variables

    private StarLineController _starLineController;
    public AudioClip killerClubSound;
    public AudioClip ShotOutSound;
    private bool _isNeedSounds;
    private float _waitingForMusic;
    private GameObject _mainCamera;
    /// <summary>
    /// True when this batch of stars completed a rank. It switches Update into the glow, shoot-out
    /// and auto-close sequence and hides the OK button.
    /// </summary>
    private bool _isFullStars = false;
    /// <summary>
    /// Static, so it is shared by all instances: Init sets it and OnDestroy clears it.
    /// </summary>
    private static bool _alreadyShowed = false;
    /// <summary>
    /// Created only after all stars are shot out; its countdown calls OnCloseTimer.
    /// </summary>
    private ManualTimer _timer;
    private Action _onOKPressed;

    /// <summary>
    /// Seconds spent on the full-line glow, counted up to 1.3.
    /// </summary>
    private float _glowStep = 0f;

    #endregion

    #region Properties
    /// <summary>
    /// Gets a value indicating whether this instance is already showed.
    /// </summary>
    /// <value><c>true</c> if this instance is already showed; otherwise, <c>false</c>.</value>
    public static bool IsAlreadyShowed
    {
        get
        {
            return _alreadyShowed;
        }

        private set
        {
            _alreadyShowed = value;
        }
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Init this window.
    /// </summary>
    public void Init()
    {
        Init(null);
    }

    /// <summary>
    /// Init this window.
    /// </summary>
    /// <param name="onOKPressed">Action on OK button pressed.</param>
    public void Init(Action onOKPressed)
    {
        FrequentKillerClubPopup.IsAlreadyShowed = true;
        // StarState flags are static and shared by all stars, so they are reset before each
        // showing.
        StarState.AmIOnTop = false;
        StarState.Sound = null;

        int starsOnThisRank = Singleton.FrequentKillerClub.GetStarsOnThisRank();
        int needStars = Singleton.FrequentKillerClub.GetNeedStarsForNextRank();
        int needStarsForFullStars = Singleton.FrequentKillerClub.GetTotalNeedStarsForNextRank();
        int addedStarsNumber = Singleton.FrequentKillerClub.GetAndClearAddedStartCount();
        int currentRank = Singleton.FrequentKillerClub.GetCurrentRank();
        int rewardedCoins = Singleton.FrequentKillerClub.GetRewardForNextRank();

        _isFullStars = false;
        _glowStep = 0f;
        

        // More stars added than the current rank holds means a rank was completed during this
        // batch. Example: 3 held and 5 added leaves 2 added to the previous rank and shows
        // currentRank one lower. The line is full, with both counts set to GetStarsForThisRank
        // minus GetStarsForPreviousRank, and the reward is that of the rank number before the
        // decrement.
        if (addedStarsNumber > starsOnThisRank)
        {
            currentRank--;
            addedStarsNumber -= starsOnThisRank;
            needStarsForFullStars = Singleton.FrequentKillerClub.GetStarsForThisRank() - Singleton.FrequentKillerClub.GetStarsForPreviousRank();
            starsOnThisRank = needStarsForFullStars;
            needStars = 0;
            _isFullStars = true;

            rewardedCoins = Singleton.FrequentKillerClub.GetRewardForRankNumber(currentRank + 1);
        }

        _mainCamera = GameObject.Find("Main Camera");
        if (addedStarsNumber > 0)
        {
            _isNeedSounds = true;
            // Music delay of 0.33 s per added star plus one; 4 stars give 1.65 s.
            _waitingForMusic = (addedStarsNumber + 1) * 330 * 0.001f;
        }
        else if (null != _mainCamera)
        {
            _mainCamera.GetComponent<PostGameplayEvents>().SetMusic(false, 0);
        }

        GameObject youHaveObj = Utils.FindObject(gameObject, "YouHave");
        GameObject youNeedObj = Utils.FindObject(gameObject, "YouNeed");
        GameObject rewardObj = Utils.FindObject(gameObject, "CreditsRewardInfo");
        GameObject notAvailableNowTextObj = Utils.FindObject(gameObject, "NotAvailableNowText");
        
        // On the last rank the have, need and reward blocks are hidden; NotAvailableNowText is
        // only switched off on other ranks.
        if (Singleton.FrequentKillerClub.IsLastRank)
        {
            youNeedObj.SetActiveRecursively(false);
            youHaveObj.SetActiveRecursively(false);
            rewardObj.SetActiveRecursively(false);

        }
        else
        {
            SpriteText youHaveNumberSpriteText = Utils.FindComponent <SpriteText>(youHaveObj, "YouHaveNumber");
            youHaveNumberSpriteText.Text = starsOnThisRank.ToString();
            SpriteText youNeedNumberSpriteText = Utils.FindComponent <SpriteText>(youNeedObj, "YouNeedNumber");
            youNeedNumberSpriteText.Text = needStars.ToString();

            LocalizationComponent localizationComponent = Utils.FindComponent <LocalizationComponent>(rewardObj, "CreditsRewardInfoText");
            localizationComponent.SetStringFormat(localizationComponent.Id, rewardedCoins.ToString());

            notAvailableNowTextObj.active = false;
        }

        SpriteText statusTextSprite = Utils.FindComponent <SpriteText>(transform, "StatusText");
        statusTextSprite.Text = Singleton.FrequentKillerClub.GetNameForRankNumber(currentRank);

        _starLineController = Utils.FindComponent <StarLineController>(transform, "StarLineController");
        _starLineController.SetMaxStarsCount(needStarsForFullStars);
        _starLineController.SetStarsCount(starsOnThisRank);

        // The line starts drawn up to the stars held before this batch, never below 0; for example
        // 7 held and 3 added start at 4. Without GUI effects it starts full, so no star is drawn
        // in.
        int startPos = starsOnThisRank - addedStarsNumber > 0 ? starsOnThisRank - addedStarsNumber : 0;
        if (!Singleton.Quality.GUIEffects)
        {
            startPos = starsOnThisRank;
            
        }
        _starLineController.PrepareToDinamicDraw(startPos);

        // Glow and group size start at 0; Update only raises them in the full-line case.
        _starLineController.SetGlowTransparent(0);
        _starLineController.SetGroupsBIG(0);

        StarState.OnShotingOut = false;
        StarState.RecalculateStarsShotoutRate(starsOnThisRank);
        Texture2D rankIcon =
            Zenmetor.AssetBundles.AssetBundles.Load(Singleton.FrequentKillerClub.GetCurrentRankIconPath()) as Texture2D;
        MeshRenderer meshRenderer = Utils.FindComponent <MeshRenderer>(transform, "RankIconLeft");
        meshRenderer.material.mainTexture = rankIcon;

        meshRenderer = Utils.FindComponent <MeshRenderer>(transform, "RankIconRight");
        meshRenderer.material.mainTexture = rankIcon;

        UIButton okButton = Utils.FindComponent <UIButton>(transform, "OKButton");
        _onOKPressed = onOKPressed;
        // With a full line there is no OK button, and the stored action is called by the close
        // timer instead.
        if (_isFullStars)
        {
            okButton.gameObject.SetActiveRecursively(false);
        }
        else
        {
            GUIUtils.HookButton(okButton, onOKPressed);
        }

        // Objects were just shown or hidden, so every AlignedParent in the scene lays out its
        // children again.
        AlignedParent[] parents = FindObjectsOfType(typeof(AlignedParent)) as AlignedParent[];
        foreach (var parent in parents)
        {
            parent.UpdateChildren();
        }
    }

    private void OnDestroy()
    {
        FrequentKillerClubPopup.IsAlreadyShowed = false;
    }

    private void OnCloseTimer()
    {
        if (null != _onOKPressed)
        {
            _onOKPressed();
        }
    }

    private void Update()
    {
        // While a star group animation or new-star creation pauses things, the whole popup waits,
        // timer included.
        if ((StarState.AnimationPause) || (StarState.NewStarsCreatingPause))
        {
            return;
        }

        if (null != _timer)
        {
            _timer.Update(Time.deltaTime);
        }

        if (_isFullStars)
        {
            if (!StarState.OnShotingOut)
            {
                if (_starLineController.IsAllStarsShowed())
                {
                    // The glow runs for 1.3 s. Progress goes through sin(x·π/2) four times, which
                    // pushes it quickly toward 1: 0.5 becomes about 0.707, 0.896, 0.987 and then
                    // 0.9998. Transparency min(2(1-d), 2d) peaks at d 0.5 and is back to 0 at d 1.
                    if (_glowStep < 1.3f)
                    {
                        _glowStep += Time.deltaTime; 

                        float delta               = _glowStep / 1.3f;
                        float halfPI               = Mathf.PI / 2;
                        delta = Mathf.Sin(delta * halfPI);
                        delta = Mathf.Sin(delta * halfPI);
                        delta = Mathf.Sin(delta * halfPI);
                        delta = Mathf.Sin(delta * halfPI);
                        _starLineController.SetGlowTransparent(Mathf.Min((1 - delta) * 2,delta * 2));

                        _starLineController.SetGroupsBIG(delta);

                    }
                    else
                    {
                        // After the glow, the shoot-out starts and the clip is handed to the
                        // shared StarState.
                        StarState.ShotOutSound = ShotOutSound;
                        StarState.OnShotingOut = true;
                    }
                }
            }
            else if (_starLineController.IsAllStarsShotedOut())
            {
                // The null check makes the close timer start only once.
                if (null == _timer)
                {
                    _timer = new ManualTimer();
                    _timer.OnTimerFinished = OnCloseTimer;
                    _timer.Start(1);
                }
            }
        }
        if (_isNeedSounds)
        {
            // The sound waits until the parent PopupWindow is on top. The result is kept in
            // StarState.AmIOnTop, so the lookup stops once it is true.
            if (!StarState.AmIOnTop)
            {
                // waiting for Levelup window!
                GameObject parent = this.transform.parent.gameObject;
                PopupWindow window = parent.GetComponent <PopupWindow>();
                StarState.AmIOnTop = window.AmIOnTop;
                if (!StarState.AmIOnTop)
                {
                    return;
                }
            }

            // Cleared first, so the sound and the music restore happen only once.
            _isNeedSounds = false;
            Singleton.Sound.Play(killerClubSound);
            if (null != _mainCamera)
            {
                _mainCamera.GetComponent<PostGameplayEvents>().SetMusic(true, _waitingForMusic);
            }
        }
    }
    #endregion
}
