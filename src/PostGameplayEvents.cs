/*
 * Runs after a gameplay session to queue the result popups: daily bonus boards, the endless
 * special results, the stars card, the club level-up window and one popup per completed challenge.
 * Each popup raises a shared counter when it is created and lowers it when it closes. When the
 * counter falls to zero, RemovePopupCounter picks one next step: the level-up popup, continuing
 * endless play, retrying the special event, or loading the GUI scene. Start builds everything in
 * one pass, then links the popups with PopupWindow.ExchagnePopups and with deferred open and close
 * predicates that tie the stars card to another popup.
 */
using System;
using System.Collections.Generic;
using Zenmetor.AssetBundles;
using Zenmetor.Localization;
using UnityEngine;

public class PostGameplayEvents : MonoBehaviour
{
    /// <summary>
    /// The club level-up popup that was built most recently; each builder reassigns it, so the
    /// button handlers below always close the latest one.
    /// </summary>
    private PopupWindow _fkcLevelupPopup;
	
    public AudioClip OnBuySound;
    
    /// <summary>
    /// Set near the end of Start and cleared by ShowLevelUp, so the level-up popup is shown once
    /// before the zero-counter branch moves on to the other steps.
    /// </summary>
    private bool _shouldShowLevelUp = false;
    
    /// <summary>
    /// Number of popups opened here and not yet closed. Every builder increments it and registers a
    /// close delegate that decrements it.
    /// </summary>
    private int _popupCounter = 0;
    
    /// <summary>
    /// The endless special results instance; the two transforms below are its two pages, and
    /// OnSpecialNextTapped swaps between them.
    /// </summary>
    private GameObject _specialResults;	
    private Transform _specialResultsSet1;
    private Transform _specialResultsSet2;
    
    private void AddPopupCounter()
    {
        ++_popupCounter;
    }
    
    /// <summary>
    /// Runs from each popup's close delegate and acts only when the last open popup has closed.
    /// Only one branch runs per call. For example, with a pending level up and an endless
    /// continuation, the level-up popup opens first and raises the counter again. Its own close
    /// comes back here with the flag cleared, which lets the endless branch run.
    /// </summary>
    private void RemovePopupCounter()
    {
        --_popupCounter;
        
        // Process counter in following order: Level Up, Continue Endless, Try Again
        if (0 >= _popupCounter)
        {
            if(_shouldShowLevelUp)
            {
                ShowLevelUp();
            }
            else if(Singleton.ShouldContinueEndlessGameplay)
            {
                Singleton.ContinueEndlessGameplay();
            }
            else if(Singleton.ShouldTryAgainSpecialEvent)
            {
                Singleton.StartSpecialEvent();
            }
            else // Go back to base only if no other things are processing.
            {
                Loading.Load("GUI");
            }
        }
    }

    /// <summary>
    /// The order matters: each builder counts its popup before the linking and the level-up check
    /// at the end read the counter.
    /// </summary>
    private void Start()
    {   
		// Daily bonus
		List<PopupWindow> dailyBoards = null;
        // Daily bonus boards are requested only when the mission manager reports no objective
        // result and no endless type for the last mission.
        if (ObjectiveResult.NONE == Singleton.MissionManager.LastMissionObjectiveResult 
			&& EndLessMissionType.None == Singleton.MissionManager.LastMissionEndlessType)
		{
			dailyBoards = DailyBonusManager.CheckToGetDailyBonus();
        }
		
        PopupWindow dailyBonusWnd = null;
        PopupWindow starsWnd = null;
        // The first board is the daily bonus. When exactly two boards come back, the second is
        // used as the stars window, and the separate stars card below is then not built.
        if(null != dailyBoards && 0 < dailyBoards.Count)
        {
            dailyBonusWnd = dailyBoards[0];

            if(2 == dailyBoards.Count)
            {
                starsWnd = dailyBoards[1];
            }
            
            // Every returned board is counted, including any board beyond the second.
            foreach(PopupWindow popup in dailyBoards)
            {
                AddPopupCounter();
                popup.AddOnCloseDelegate(() => { RemovePopupCounter(); });
            }
        }
        
        // Should show end less special
        if(GUIUtils.ShouldShowEndlessSpecial())
        {
            SpecialAnalyticsKontagent.LogComplete();
            
            ShowEndlessSpecial();
        }
        
        // Should show stars offer
        if (null == starsWnd && GUIUtils.WasStarsEarnedInGameplay())
        {
            starsWnd = ShowFrequentKillerClubCard();
            
            string lastMissionId = string.Empty;
            if(Singleton.MissionManager.LastCompletedMissionId != null)
            {
                lastMissionId = Singleton.MissionManager.LastCompletedMissionId;
            }
            //try to fix defect #15277 by no longer queuning up challenge initialization action if we are in the tutorial.
            if(!lastMissionId.Equals("1") && !TutorialSequence.TutorialInProgress)
            {
                // ShowFrequentKillerClubCard has already made the same check and assignment, so
                // this repeats it with the same result.
                Singleton.GUIInitializationAction = new Action(ChallengesScreen.InitializationDelegate);
            }
        }

        // Should show fkc award level up
        PopupWindow fkcAwardLevelUpWnd = null;
        if (GUIUtils.ShouldShowFrequentKillerClubLevelUp())
        {
            fkcAwardLevelUpWnd = ShowFrequentKillerClubLevelUpWindow();
        }

        // Should show challenges
        List<PopupWindow> challengePopups = null;
        if(GUIUtils.WasChallengesCompletedInGameplay())
        {
            challengePopups = ShowCompletedChallenges();
        }
		
		//Deal with most recently completed challenge for initialzing the challenge screen with the correct barn page:
		List<Challenge> challengesCompleted = World.GetChallengesCompletedInGameplay();
		// The last element of the completed list becomes the challenge screen's starting page; a
		// null or empty list clears it.
		if(challengesCompleted != null && challengesCompleted.Count > 0)
		{
			ChallengesScreen.LastCompleteChallenge = challengesCompleted[challengesCompleted.Count - 1];
        }
		else
		{
			ChallengesScreen.LastCompleteChallenge = null;
		}
		
		
        // Exchange popup windows. Use linked list.
        if(null != fkcAwardLevelUpWnd)
        {
            if(null != starsWnd)
            {
                PopupWindow.ExchagnePopups(fkcAwardLevelUpWnd, starsWnd);
            }
            if(null != dailyBonusWnd)
            {
                PopupWindow.ExchagnePopups(fkcAwardLevelUpWnd, dailyBonusWnd);
            }
        }
        if(null != dailyBonusWnd)
        {
            if(null != starsWnd)
            {
                PopupWindow.ExchagnePopups(dailyBonusWnd, starsWnd);
            }
            if(null != challengePopups)
            {
                for(int i = 0; i < challengePopups.Count; ++i)
                {
                    PopupWindow.ExchagnePopups(dailyBonusWnd, challengePopups[i]);
                }
            }
        }
        if(null != starsWnd)
        {
            if(null != challengePopups)
            {
                for(int i = 0; i < challengePopups.Count; ++i)
                {
                    PopupWindow.ExchagnePopups(starsWnd, challengePopups[i]);
                }
            }
            if(null != dailyBonusWnd)
            {
                PopupWindow.ExchagnePopups(starsWnd, dailyBonusWnd);
            }
        }
        // The anchor for the stars card is the first challenge popup if there is one, otherwise
        // the daily bonus window, which may be null.
        PopupWindow tmpPopup = null;
        if(null != challengePopups && 0 < challengePopups.Count)
        {
            tmpPopup = challengePopups[0];
        }
        else
        {
            tmpPopup = dailyBonusWnd;
        }
        if(null != tmpPopup && null != starsWnd)
        {
            // The anchor's closing waits on the captured starsWnd being null. The stars card
            // opens, sliding right to left, once the anchor reports that it is waiting to close.
            tmpPopup.SetDefferedClosing(()=>{return null == starsWnd;});
            starsWnd.SetDefferedOpening(()=>{return tmpPopup.IsAwaitsToClose();}, PopupWindow.MoveingType.RightToLeft);
        }

        // If other popups are still open, the level up waits for RemovePopupCounter to reach zero;
        // otherwise it is shown now.
        _shouldShowLevelUp = GUIUtils.ShouldShowLevelUpScreen();
        if (true == _shouldShowLevelUp && 0 == _popupCounter)
        {
            ShowLevelUp();
        }
    }
    
    /// <summary>
    /// Builds the club level-up popup with an empty title and no close button. Its OK action closes
    /// it through ShowSpecialOfferWindowPatchForCanada, and its content is the reward prefab filled
    /// with the club's last reward. The popup is kept in _fkcLevelupPopup so that the handler can
    /// reach it.
    /// </summary>
    private PopupWindow ShowFrequentKillerClubLevelUpWindow()
    {
        GameObject fkcLevelupBox = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/FrequentKillerClub/FKCLevelupWindow.prefab");
        _fkcLevelupPopup = PopupsManager.CreatePopupWindow(Strings.GetString("IDS_CONGRATULATIONS"), fkcLevelupBox, false);
        AddPopupCounter();
        _fkcLevelupPopup.AddOnCloseDelegate(() => { RemovePopupCounter(); });
        _fkcLevelupPopup.SetTitle(string.Empty);
        _fkcLevelupPopup.RemoveCloseButton();
        
        FKCLevelUpWindow levelUpWindow = Utils.FindComponent<FKCLevelUpWindow>(_fkcLevelupPopup.transform, "FKCLevelupWindow(Clone)");
        FKCLevelUpScreenAnimator levelUpAnimator = Utils.FindComponent<FKCLevelUpScreenAnimator>(_fkcLevelupPopup.transform, "FKCLevelupWindow(Clone)");
        levelUpAnimator.ParentPopUpWindow = _fkcLevelupPopup;
        
        // Add next button call back
        levelUpWindow.SetNextButtonVisible(false);
        // Raises the sibling Title transform by 8 world units, but only if the parent has a child
        // with that name.
        Transform guiTitle = levelUpWindow.transform.parent.FindChild("Title");
        if(null != guiTitle)
        {
            Vector3 tmpPos = guiTitle.position;
            tmpPos.y = tmpPos.y + 8f;
            guiTitle.position = tmpPos;
        }
        // Special process
        levelUpWindow.AddOkButtonAction(ShowSpecialOfferWindowPatchForCanada);

        GameObject levelUpRewardBox = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/FrequentKillerClub/FKCLevelUpReward.prefab");
        FKCLevelUpReward levelUpReward = Utils.FindComponent<FKCLevelUpReward>(levelUpRewardBox, "FKCLevelUpReward(Clone)");
        levelUpReward.SetReward(Singleton.FrequentKillerClub.LastReward);
        levelUpWindow.SetContent(levelUpRewardBox);
        
        return _fkcLevelupPopup;
    }
    
    /// <summary>
    /// Builds the stars card. Because its close button is removed, the content receives popup.Close
    /// so it can dismiss itself. The card also sets the last completed challenge and queues the
    /// challenge screen initializer, as Start does.
    /// </summary>
    private PopupWindow ShowFrequentKillerClubCard()
    {
        GameObject frequestKillerClubBox = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/FrequentKillerClub/FrequentKillerClub.prefab");
        PopupWindow popup = PopupsManager.CreatePopupWindow (string.Empty, frequestKillerClubBox, true);
        AddPopupCounter();
        popup.AddOnCloseDelegate(() => { RemovePopupCounter(); });
        popup.RemoveCloseButton();
        FrequentKillerClubPopup frequentKillerClub = frequestKillerClubBox.GetComponent<FrequentKillerClubPopup>();
        frequentKillerClub.Init(popup.Close);
        
		
		
		//Deal with most recently completed challenge for initialzing the challenge screen with the correct barn page:
		List<Challenge> challengesCompleted = World.GetChallengesCompletedInGameplay();
		if(challengesCompleted != null && challengesCompleted.Count > 0)
		{
			ChallengesScreen.LastCompleteChallenge = challengesCompleted[challengesCompleted.Count - 1];
		}
		else
		{
			ChallengesScreen.LastCompleteChallenge = null;
		}
        string lastMissionId = string.Empty;
        if(Singleton.MissionManager.LastCompletedMissionId != null)
        {
            lastMissionId = Singleton.MissionManager.LastCompletedMissionId;
        }
        //try to fix defect #15277 by no longer queuning up challenge initialization action if we are in the tutorial.
        if(!lastMissionId.Equals("1") && !TutorialSequence.TutorialInProgress)
        {
            Singleton.GUIInitializationAction = new Action(ChallengesScreen.InitializationDelegate);
        }
		
        return popup;
    }

    /// <summary>
    /// Shows the endless special results. The popup has two pages: Results1 lists the rewards
    /// earned, and Results2 shows the next and grand prizes with try-again and OK buttons. Which
    /// page shows and what the Next button does depend on the two flags computed below.
    /// </summary>
    private void ShowEndlessSpecial()
    {
        // Play the sound
        AudioClip menuClickClip = AssetBundles.Load("Assets/Sounds/Player/endless_victory.wav") as AudioClip;
        Singleton.Sound.Play(menuClickClip);
        
        // show popup
        _specialResults = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Endless/SpecialEventResults.prefab");
        PopupWindow popup = PopupsManager.CreatePopupWindow (string.Empty, _specialResults, false);
        AddPopupCounter();
        popup.AddOnCloseDelegate(RemovePopupCounter);
        popup.RemoveCloseButton();
        
        // set total score
        EndLessMissionTemplateManager endlessMission = Singleton.MissionManager.EndLessManager;
        
        AlignedParent scoreBoard = Utils.FindComponent<AlignedParent>(_specialResults, "Score");
        LocalizationComponent specialScore = Utils.FindComponent<LocalizationComponent>(scoreBoard.transform, "ScoreNumber");
        // The score is inserted into the localized format with comma grouping, and then the
        // aligned parent re-lays out its children.
        specialScore.SetStringFormat(specialScore.Id, new object[] {Utils.SplitWithCommas(endlessMission.EndlessSpecialScore)});
        scoreBoard.UpdateChildren();

        // Refresh prizes. Special event prize data loaded from Shop_Config.
        Singleton.Instance.LoadShopConfig();

        Singleton.Instance.RequiredAfterShopConfigLoading();
        
        // Load rewards
        _specialResultsSet1 = _specialResults.transform.FindChild("Results1");
        _specialResultsSet2 = _specialResults.transform.FindChild("Results2");
        
        // missionEarnRewards means at least one reward was obtained. haveGrandReward is true while
        // the grand reward has not yet been obtained, and only then is the second page filled and
        // wired.
        bool missionEarnRewards = null != endlessMission.ObtainedRewards && 0 < endlessMission.ObtainedRewards.Count;
        bool haveGrandReward = false == endlessMission.SpecialEvent.GrandReward.Obtained;
        if(missionEarnRewards)
        {// Has reward
            endlessMission.SpecialEvent.ShowRewardsList(_specialResultsSet1.transform, true, true);
        }
        UIButton nextBtn = Utils.FindComponent<UIButton>(_specialResultsSet1, "NextButton");

        if(haveGrandReward)
        {// Has final reward
            Singleton.MissionManager.EndLessManager.SpecialEvent.ShowNextAndGrandPrizes(_specialResultsSet2, true);
            UIButton tryAgainButton = Utils.FindComponent<UIButton>(_specialResultsSet2, "TryAgainButton");
            // Try again closes the popup and sets the flag that RemovePopupCounter checks when it
            // restarts the special event.
            GUIUtils.HookButton(tryAgainButton, ()=>
            {
                popup.Close();
                Singleton.ShouldTryAgainSpecialEvent = true;
            });
            UIButton okButton = Utils.FindComponent<UIButton>(_specialResultsSet2, "OkButton");
            GUIUtils.HookButton(okButton, popup.Close);
        }        
        
        // The second page always starts hidden; only OnSpecialNextTapped reveals it.
        GUIUtils.MakeInvisible(_specialResultsSet2);
        
        // Four cases follow. Rewards plus grand prize: Next goes to page two. Rewards only: Next
        // becomes OK and closes. Grand prize only: jump straight to page two. Neither: hide page
        // one and keep only an OK button.
        if(missionEarnRewards)
        {
            if(haveGrandReward)
            {// Has reward and special ranking    
                GUIUtils.HookButton(nextBtn, OnSpecialNextTapped);
            }
            else
            {// Has reward but no special ranking
                CompositeButton button = nextBtn.GetComponent<CompositeButton>();
                button.SetCaptionText("OK");
                GUIUtils.HookButton(nextBtn, popup.Close);
            }
        }
        else if(haveGrandReward)
        {// No reward but has special ranking
            OnSpecialNextTapped();
        }
        else
        {// No reward and no special ranking
            GUIUtils.MakeInvisible(_specialResultsSet1);
            GUIUtils.MakeVisible(nextBtn);
            CompositeButton button = nextBtn.GetComponent<CompositeButton>();
            button.SetCaptionText("OK");
            GUIUtils.HookButton(nextBtn, popup.Close);
            // Fix ui offset
            Transform score = Utils.FindTransform(_specialResults.transform, "Score");
            Vector3 tmpVec = score.localPosition;
            tmpVec.y = 0f;
            score.localPosition = tmpVec;
        }
    }
    
    private void OnSpecialNextTapped()
    {
        GUIUtils.MakeVisible(_specialResultsSet2);
        GUIUtils.MakeInvisible(_specialResultsSet1);
    }

    /// <summary>
    /// Creates one counted OK popup per challenge completed in gameplay and returns them in
    /// completion order; an empty completed list gives an empty result.
    /// </summary>
    private List<PopupWindow> ShowCompletedChallenges()
    {
        List<Challenge> completedChallenges = World.GetChallengesCompletedInGameplay();
        List<PopupWindow> result = new List<PopupWindow>();
        foreach (Challenge challenge in completedChallenges)
        {
            GameObject challengePopupBox = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Challenges/ChallengeCompleteDialog.prefab");
            ChallengeCompleteDialog challengePopup = challengePopupBox.GetComponent<ChallengeCompleteDialog>();

            challengePopup.SetData(challenge);
        
            PopupWindow popup = PopupsManager.CreateOKPopupWindow(Strings.GetString("IDS_CONGRATULATIONS"), challengePopupBox, null, true);
            AddPopupCounter();
            popup.AddOnCloseDelegate(() => { RemovePopupCounter(); });

            result.Add(popup);
        }
        return result;
    }

    /// <summary>
    /// Plays the level-up sound, counts the popup and clears the flag, so that after this popup
    /// closes the zero-counter branch goes on to the other steps.
    /// </summary>
    private void ShowLevelUp()
    {
        PopupWindow levelupPopup = PopupsManager.ShowLevelUpPopup();
        Singleton.GlobalSound.Play("Assets/Sounds/Player/level_up.wav");
        AddPopupCounter();
        levelupPopup.AddOnCloseDelegate(() => { RemovePopupCounter(); });
        _shouldShowLevelUp = false;
    }
    
    private void ShowSpecialOfferWindowPatchForCanada()
    {
        _fkcLevelupPopup.Close();
    }

    /// <summary>
    /// Closes the current club popup, then asks the club for an offer; a null offer ends here.
    /// Otherwise it opens a new counted club popup whose content is the weapon offer. Buying logs
    /// the item name and price and closes the popup, and OK just closes it.
    /// </summary>
    private void ShowSpecialOfferWindow()
    {
        Analytics.ChallengeCardRedeemed();
        
        _fkcLevelupPopup.Close();
        InventoryShopItem offer = Singleton.FrequentKillerClub.GetOffer();
        if (offer == null)
        {
            return;
        }
        
        GameObject fkcLevelupBox = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/FrequentKillerClub/FKCLevelupWindow.prefab");
        _fkcLevelupPopup = PopupsManager.CreatePopupWindow(Strings.GetString("IDS_CONGRATULATIONS"), fkcLevelupBox, false);
        AddPopupCounter();
        _fkcLevelupPopup.AddOnCloseDelegate(() => { RemovePopupCounter(); });

        _fkcLevelupPopup.RemoveCloseButton();

        FKCLevelUpWindow levelUpWindow = Utils.FindComponent<FKCLevelUpWindow>(_fkcLevelupPopup.transform, "FKCLevelupWindow(Clone)");

        // Add next button call back
        levelUpWindow.SetNextButtonVisible(false);
        levelUpWindow.AddOkButtonAction(OnOfferBuyOKButtonPressed);

        GameObject fkcBuyWeaponBox = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/FrequentKillerClub/FKCWeaponOffer.prefab");
        FKCOffer fkcBuyWeapon = fkcBuyWeaponBox.GetComponent<FKCOffer>();
        fkcBuyWeapon.SetOfferItem(offer, () => 
        {
            OnOfferBuyButtonPressed(offer.NameId,offer.price);
        });

        levelUpWindow.SetContent(fkcBuyWeaponBox);
    }

    private void OnOfferBuyOKButtonPressed()
    {
        _fkcLevelupPopup.Close();
    }

    private void OnOfferBuyButtonPressed(string itemName, int price)
    {
        Analytics.ChallengeCardOffer(itemName,price);

        _fkcLevelupPopup.Close();
    }

    // Set up the background game music
    public void SetMusic(bool enable, float timeout)
    {
        // Disabled music targets volume 0, while enabled music uses the menu music option. Both
        // pass 0, the target volume and the timeout to the Music component on this object.
        float desiredVol = 0;
        if (enable == true)
        {
            desiredVol = Singleton.GameOptions.MenuMusicVolume.Get();
        }
        gameObject.GetComponent<Music>().SetMusic( 0, desiredVol, timeout );
    }
}
