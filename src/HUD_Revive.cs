/*
 * Runs the revive offer shown when the player dies in an endless mission. The constructor finds
 * the regular or special-event panel under the parent and hooks its die and revive buttons. Show
 * fills in the price and score texts, and for regular panels asks for a friends list so
 * ShowTopFriend can name a nearer target. The owner must call Update each frame to run a countdown
 * on unscaled real time, which declines the revive when it runs out. The countdown freezes while
 * an in-app purchase screen, an application pause or a world pause is active, as reported through
 * OnApplicationPause and OnWorldPause.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HUD_Revive
{

    private GameObject _gameObject;
    private SpriteText _timerText;
    private SpriteText _priceText;
    private GameObject _priceParent;
    private GameObject _freeText;
    private GameObject _reviveText;
    private GameObject _reviveFreeText;
    private bool _hasBeenShown = false;
    private bool _wasTimerFreezed = false;
    private float _showTimeSec = 0;
    private SpriteText _bestScoreText;
    private SpriteText _bestScoreNumber;
    private SpriteText _useReviveText;
    private int _playerScore;
    private bool _isIapPauseActive;
    private bool _isAppPauseActive;
    private bool _isWorldPauseActive;

    private bool _specialRevive;
    private Transform _specialParent;
    private AlignedParent _scoreParent;
    private LocalizationComponent _specialScore;

    public HUD_Revive(Transform parent)
    {

        // With no parent every field stays null; Show then returns at once and IsActive reports
        // false.
        if (parent == null)
        {
            return;
        }

        _specialRevive = Singleton.MissionManager.ActiveMission.IsEndlessSpecial;

        var child = parent.FindChild(_specialRevive ? "ReviveGroup/SpecialEvent" : "ReviveGroup/Regular");
        _gameObject = child.gameObject;

        var dieButton = Utils.FindComponent<UIButton>(child, "DieButton", true);
        var reviveButton = Utils.FindComponent<UIButton>(child, "ReviveButton", true);

        GUIUtils.HookButton(dieButton, DieImpl);
        GUIUtils.HookButton(reviveButton, ReviveImpl);

        _timerText = Utils.FindComponent<SpriteText>(child, "ReviveTimer", true);
        _priceText = Utils.FindComponent<SpriteText>(child, "Price", true);
        _freeText = Utils.FindObject(_gameObject, "FreeCaption", true);
        _priceParent = Utils.FindObject(_gameObject, "PriceParent", true);
        _reviveText = Utils.FindObject(_gameObject, "ReviveText", true);
        _reviveFreeText = Utils.FindObject(_gameObject, "ReviveFreeText", true);

        if (!_specialRevive)
        {
            // These texts exist only on the regular panel; the special panel gets its score block
            // from ReloadSpecialBlock.
            _bestScoreText = Utils.FindComponent<SpriteText>(child, "OtherPlayerBestScoreText", true);
            _bestScoreNumber = Utils.FindComponent<SpriteText>(child, "OtherPlayerBestScoreNumber", true);
            _useReviveText = Utils.FindComponent<SpriteText>(child, "UseReviveText", true);
        }
    }


    bool IsTimerFreezed()
    {
        return _isIapPauseActive || _isAppPauseActive || _isWorldPauseActive;
    }


    public bool IsActive
    {
        get { return _gameObject != null && _gameObject.active; }
    }

    public bool HasBeenShown
    {
        get { return _hasBeenShown; }
    }


    private void ReloadSpecialBlock()
    {
        // Any earlier instance is destroyed first, so repeated Show calls do not stack extra
        // blocks under the offset.
        if (_specialParent != null)
        {
            UnityEngine.Object.DestroyImmediate(_specialParent.gameObject);
        }

        _specialParent = Utils.LoadAndInstantiateFromResources("ReviveSpecialAdditionalBlock").transform;
        _specialParent.parent = _gameObject.transform.FindChild("AdditionalBlockOffset");
        _specialParent.localPosition = Vector3.zero;

        _scoreParent = Utils.FindComponent<AlignedParent>(_specialParent, "Score", true);
        _specialScore = Utils.FindComponent<LocalizationComponent>(_scoreParent.transform, "ScoreNumber", true);

        // Once the grand reward is obtained, both prize displays are removed and the score row is
        // moved to y = 0 to take their place.
        if (Singleton.MissionManager.EndLessManager.SpecialEvent.IsGrandRewardObtained())
        {
            UnityEngine.Object.Destroy(Utils.FindObject(_specialParent.gameObject, "NextPrize", true));
            UnityEngine.Object.Destroy(Utils.FindObject(_specialParent.gameObject, "GrandPrize", true));
            var vec = _scoreParent.transform.localPosition;
            vec.y = 0;
            _scoreParent.transform.localPosition = vec;
        }
        else
        {
            Singleton.MissionManager.EndLessManager.SpecialEvent.ShowNextAndGrandPrizes(_specialParent, false);
        }

        Utils.SetLayerToTransforms(_specialParent.gameObject, "HUD");

        _specialScore.SetStringFormat(_specialScore.Id, Utils.SplitWithCommas(World.UnitScore.GetTotalScore()));
        _scoreParent.UpdateChildren();
    }

    public void Reset()
    {
        _hasBeenShown = false;
        _showTimeSec = 0;
    }

    public void Show()
    {
        if (null == _gameObject)
        {
            return;
        }
        
        _gameObject.SetActiveRecursively(true);

        int price = World.Revive.GetRevivePrice();

        // A price of zero switches to the free captions and hides the price group.
        bool isFree = price == 0;

        _freeText.gameObject.active = isFree;
        _priceParent.SetActiveRecursively(!isFree);
        _reviveText.gameObject.active = !isFree;
        _reviveFreeText.gameObject.active = isFree;
        _priceText.Text = price.ToString();

        _hasBeenShown = true;

        var endlessType = Singleton.MissionManager.ActiveMission.EndlessType;
        
        // The current run's unit score is added to the stored score for this endless type.
        var playerScore = Singleton.Player.GetScore(endlessType) + World.UnitScore.GetTotalScore();

        var playerBestScore = Singleton.Player.GetBestScore(endlessType);

        var earnMorePoints = playerBestScore - playerScore;

        // The higher of current and best is kept as the bar that ShowTopFriend compares friends
        // against.
        _playerScore = Math.Max(playerScore, playerBestScore);
        
        if (_specialRevive)
        {
            ReloadSpecialBlock();
        }
        else
        {
            _bestScoreNumber.Text = _playerScore.SplitWithCommas();
            // For example, with best 5000 and current 3200, the text asks for 1800 more points and
            // the number shows 5000. Otherwise the number shows the current score.
            if (earnMorePoints > 0)
            {
                _useReviveText.Text = Zenmetor.Localization.Strings.GetStringFormat("Use revive and earn {0} more points to beat your best score!", earnMorePoints);
            }
            else
            {
                _bestScoreNumber.Text = playerScore.SplitWithCommas();
                _useReviveText.Text = Zenmetor.Localization.Strings.GetString("Use revive and maximize your score to get in the leaderboards top players!");
            }

			// Special endless missions skip the friends lookup. Other types use the real top list
			// when Play Services are supported on the device, and a fake list otherwise.
			if (endlessType != EndLessMissionType.Special)
			{
            	if (global::Zenmetor.Plugins.ASocial.PlayGameServices.IsPlayServicesSupportedOnDevice())
            	{
                	SocialHelper_KillingSpree.GetTopRevive(endlessType, ShowTopFriend);
            	}
            	else
            	{
                	SocialHelper_KillingSpree.GetFakeTopList(ShowTopFriend);
            	}
			}
        }
    }

    public void ShowTopFriend(List<SocialHelper_KillingSpree.ScoreInfo> scores)
    {
        if (!SocialHelper.IsAuthenticated() || scores.Count == 0)
        {
            return;
        }

        // Picks the lowest friend score strictly above _playerScore. For example, with scores
        // 4000, 7000 and 6000 against 5000, the friend with 6000 is chosen and the text asks for
        // 1000 more.
        SocialHelper_KillingSpree.ScoreInfo friend = null;
        foreach (var score in scores)
        {
            if ((int)score.Score > _playerScore)
            {
                if (null == friend || score.Score < friend.Score)
                {
                    friend = score;
                }
            }
        }

        if (null == friend)
        {
            return;
        }

        var tempValue = (int)friend.Score;
        _bestScoreText.Text = Zenmetor.Localization.Strings.GetStringFormat("{0}'s Best Score:", friend.UserName);
        _bestScoreNumber.Text = tempValue.SplitWithCommas();
        _useReviveText.Text = Zenmetor.Localization.Strings.GetStringFormat("Use revive and earn {0} more points to beat your friend's score!", (tempValue - _playerScore).SplitWithCommas());

    }

    public void Update()
    {
        if (!_hasBeenShown)
        {
            return;
        }

        if (IsTimerFreezed())
        {
            return;
        }


        // The frame that ends a freeze adds no time, so the delta spanning the pause is not
        // counted.
        if (_wasTimerFreezed)
        {
            _wasTimerFreezed = false;
        }
        else
        {
            _showTimeSec += Singleton.RealTime.Delta;
        }

        // Time already spent stays in _showTimeSec across the Show call made after the purchase
        // screen closes; only Reset clears it.
        var timerSec = DynamicConfig.ReviveTimerSec - _showTimeSec;

        // Below zero the label is held at 0 and the offer is treated as declined.
        if (timerSec < 0)
        {
            timerSec = 0;
            DieImpl();
        }

        _timerText.Text = Mathf.RoundToInt(timerSec).ToString();
    }

    public void DieImpl()
    {
        Finish();

        if (Singleton.Objective != null)
        {
            Singleton.Objective.OnReviveDecline();
        }
        
    }

    private void ReviveImpl()
    {
        int price = World.Revive.GetRevivePrice();

        // When hard currency is short, the timer is frozen and the panel hidden while the
        // insufficient-funds screen is open. That screen's close callback unfreezes the timer and
        // shows the panel again.
        if (price > Singleton.Player.HardCurrency)
        {
            _isIapPauseActive = true;

            _gameObject.SetActiveRecursively(false);

	        const string prefabPath = "Assets/GUI/Prefabs/Common/InMissionInsufficientFunds.prefab";
	        var parent = Utils.LoadAndInstantiateFromAssetBundles(prefabPath);

            var type = "Revive";
            var currency = "hard";
            var address = string.Empty;

            var insufficientFunds = parent.GetComponent<InsufficientFunds>();

            insufficientFunds.Init(type, price, currency, address, OnInsufficientFundsClosed);

            return;
        }


        Finish();

        if (Singleton.Objective != null)
        {
            Singleton.Objective.OnReviveAccepted();
        }
    }

    void OnInsufficientFundsClosed()
    {
        _isIapPauseActive = false;

        Show();
    }

    public void OnApplicationPause(bool pause)
    {
        _isAppPauseActive = pause;
    }


    public void OnWorldPause(bool pause)
    {
       _isWorldPauseActive = pause;
    }

    private void Finish()
    {
        if (null != _gameObject)
        {
            _gameObject.SetActiveRecursively(false);
        }

        // Both the decline and accept paths unpause the world.
        World.IsPaused = false;
    }

}
