/*
 * Holds one mission's settings and progress. One of the three Init methods fills it: story and
 * other template missions, endless missions, or the endless special event. InitByTemplate also
 * localizes the name, description, goal and start text and fills their placeholders. RewardPlayer
 * reads the result mission's objective state, the enemies and the score to give XP, soft currency
 * and endless items, and it stores special-event scores and rewards. Singleton.MissionManager
 * links to this class through ActiveMission, IsActive, SetActive and LastCompletedMissionId.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using Zenmetor.Localization;

// Mission class represents mission data from config (static mission data) + progress of mission filed (global mission data)
public class Mission
{
	private int _zoneNum;
	private Difficulty.Type _difficulty;
	private float _endlessRemainingTime;
	private bool _isEndless;
	private bool _isCompleted;
	private bool _isForfeited;
	private MissionType _missionType;
	private int _scRewardWin;
	private int _scRewardLose;
	private int _xpRewardWin;
	private int _scTimerBonus;
	private int _xpUnitReward;
	private int _xpRewardFinal;
	private int _scRewardFinal;
	private string[] _soundIntro;
	private string[] _soundOutro;
	/// <summary>
	/// Unix time in seconds when the mission was started, used by the bonus-mission cooldown.
	/// </summary>
	private int _startTimeSec;

	private string _id = string.Empty;
	private int _chapterID = -1;
	private string _screenName = string.Empty;
	private string _missionNameEng = string.Empty;
	private string _description = string.Empty;
	private string _goal = string.Empty;
	private string _targetName = string.Empty;
	private string _objective = string.Empty;
	private string _locationNameId = string.Empty;
	private string _recommendedWeaponId = string.Empty;
    private EndLessMissionType _endlessType = EndLessMissionType.Ground;
	private string _endlessRevardStoreItemId = string.Empty;
	/// <summary>
	/// Read from the mission template and passed on unchanged.
	/// </summary>
	private string _skype = string.Empty;
	private string _script = string.Empty;
	private string _textStart = string.Empty;
	private string _loadingScreen = string.Empty;
	private string _playHavenName = string.Empty;
	private string _waveSetName = string.Empty;
	
	/// <summary>
	/// Localization contexts; InitByTemplate looks up name, description, goal and start text under
	/// them.
	/// </summary>
	public static string LocalizationContextName = "Mission|Name";
	public static string LocalizationContextDescription = "Mission|Description";
	public static string LocalizationContextGoal = "Mission|Goal";
	public static string LocalizationContextStart = "Mission|Start";

	public string WaveSetName
	{
		get { return _waveSetName; }
	}

	/// <summary>
	/// Seconds left of the bonus-mission cooldown, counted from _startTimeSec; e.g. a 3600 s
	/// cooldown started 1000 s ago gives 2600, and the value turns negative once it has run out.
	/// </summary>
	public int GetRemainingCooldownTime()
	{
		int currentTime = Utils.UnixTime();
		return Singleton.CommonConfig.BonusMissionCooldownTimerSec - (currentTime - _startTimeSec);
	}

	public string ID
	{
		get { return _id; }
	}

	public int ChapterID
	{
		get { return _chapterID; }
	}

	public string ScreenName
    {
        get { return _screenName; }
    }

    public string MissionNameEng
    {
        get { return _missionNameEng; }
    }

	public string Description
	{
		get { return _description; }
	}

	public string Goal
	{
		get { return _goal; }
	}

	public string TargetName
	{
		get { return _targetName; }
	}

	public string Objective
	{
		get { return _objective; }
	}

	public string LocationNameId
	{
		get { return _locationNameId; }
	}

	public AudioClip Briefing
	{
		get
		{
			return null; // Not supported yet.
		}
	}

	public int ZoneNum
	{
		get { return _zoneNum; }
	}

	public Difficulty.Type DifficultyValue
	{
		get { return _difficulty; }
	}

    public EndLessMissionType EndlessType
    {
        get { return _endlessType; }
    }

	public bool IsEndless
    {
		get { return _isEndless; }
	}

    public bool IsEndlessSpecial
    {
        get { return IsEndless && EndlessType == EndLessMissionType.Special; }
    }

	public bool IsCompleted
	{
		get { return _isCompleted; }
		// Marking a mission complete also records its ID as the manager's last completed mission,
		// if a manager exists; clearing the flag changes nothing else.
		set 
        { 
            _isCompleted = value;
            if (value && Singleton.MissionManager != null)
            {
                Singleton.MissionManager.LastCompletedMissionId = ID;
            }
        }
	}

	public bool IsForfeited
	{
		get { return _isForfeited; }
		set { _isForfeited = value; }
	}

	public int ScRewardWin
	{
		get { return _scRewardWin; }
	}

	public int ScRewardLose
	{
		get { return _scRewardLose; }
	}

	public int XpRewardWin
	{
		get { return _xpRewardWin; }
	}

	public string RecommendedWeaponId
	{
		get { return _recommendedWeaponId; }
	}

	public int ScTimerBonus
	{
		get { return _scTimerBonus; }
	}

	public int XpRewardFinal
	{
		get { return _xpRewardFinal; }
	}

	public int ScRewardFinal
	{
		get { return _scRewardFinal; }
	}

    public string Skype
    {
        get { return _skype; }
    }

    public string Script
    {
        get { return _script; }
    }

    public string[] SoundIntro
    {
        get { return _soundIntro; }
    }

    public string[] SoundOutro
    {
        get { return _soundOutro; }
    }

	public string TextStart
	{
		get { return _textStart; }
	}

	public string LoadingScreen
	{
		get { return _loadingScreen; }
	}

	public string PlayHavenName
	{
		get { return _playHavenName; }
	}

	public float EndlessRemainingTime
	{
		get { return _endlessRemainingTime; }
	}

	public bool IsStory
	{
		get { return _missionType == MissionType.Story; }
	}

	public bool IsTryBeforeBuy
	{
		get { return _missionType == MissionType.TryBeforeBuy; }
	}

	public void ReplayAudio()
	{
	}

	/// <summary>
	/// Fills the static mission data from the template; the localized goal and description must
	/// exist before the placeholder substitutions at the end run on them.
	/// </summary>
	public void InitByTemplate(MissionManager misManager, MissionTemplate template, string TargetName, int startTime)
	{
		_id = template.id;
		_startTimeSec = startTime;
        _chapterID = template.chapterID;
        _locationNameId = template.sceneID;
        _zoneNum = template.zoneID;
        _objective = Singleton.ObjectiveManager.GetParametersByType(template.objType).TemplateName;
        _difficulty = template.diffType;
        _recommendedWeaponId = template.recommendedWeaponId;
		_loadingScreen = template.loadingScreenPath;
		
        _targetName = TargetName;

        _missionType = template.missionType;

        _scRewardWin = template.scRewardWin;
        _scRewardLose = template.scRewardLose;
        _xpRewardWin = template.xpRewardWin;
		
		_skype = template.skype;
		_script = template.script;
		
		_soundIntro = template.soundIntro;
		_soundOutro = template.soundOutro;
        
        _missionNameEng = template.missionName;
		// Try-before-buy missions use the template's own name and description keys, while all
		// other missions use the mission id as the key for both.
		bool useTemplateLocalization = IsTryBeforeBuy;
		_screenName = Zenmetor.Localization.Strings.GetParticularString(
			LocalizationContextName, 
			useTemplateLocalization ? template.missionName : template.id);
		
		_description = Zenmetor.Localization.Strings.GetParticularString(
			LocalizationContextDescription, 
			useTemplateLocalization ? template.descriptionName : template.id);
		
		// Goal and start text stay empty unless the template supplies a key for them.
		if (template.goalName != string.Empty)
		{
			_goal = Zenmetor.Localization.Strings.GetParticularString(LocalizationContextGoal, template.goalName);
        }
        
		if (template.textStart != string.Empty)
		{
			_textStart = Zenmetor.Localization.Strings.GetParticularString(LocalizationContextStart, template.textStart);
		}

		// The target's name is only put into the text of assassination missions; faction and
		// location names are put into the text of every mission.
		if (template.objType == ObjectiveType.Assassinate)
		{
			CorrectGoalAndDescription("[AI NAME]", TargetName);
		}

		CorrectGoalAndDescription(
			"[FACTION NAME]", 
			Zenmetor.Localization.Strings.GetString(misManager.GetLocationInfo(_locationNameId).FactionName));

	    CorrectGoalAndDescription("[LOCATION NAME]",
	                              misManager.GetLocationInfo(_locationNameId).GetLocalizatedLocationName());

        _waveSetName = template.waveSet;
		_playHavenName = template.playHavenName;
	}

	/// <summary>
	/// Replaces every occurrence of a placeholder in both the goal and the description.
	/// </summary>
	private void CorrectGoalAndDescription(string oldValue, string newValue)
	{
		_goal = Goal.Replace(oldValue, newValue);
		_description = Description.Replace(oldValue, newValue);
	}

	/// <summary>
	/// Sets up an endless mission; ID, rewards and chapter stay at their defaults, and the goal
	/// uses a fixed localization key.
	/// </summary>
	public void InitByEndLessTemplate(EndLessMissionTemplate template)
	{
		_endlessRemainingTime = template.missionTime;
		_locationNameId = template.sceneID;
		_zoneNum = template.zoneID;
		_objective = Singleton.ObjectiveManager.GetParametersByType(ObjectiveType.EndLess).TemplateName;
        _endlessType = template.type;
		_endlessRevardStoreItemId = template.storeItemId;

		_isEndless = true;
		_goal = Zenmetor.Localization.Strings.GetString("KillingSpree|Goal");
		_waveSetName = template.waveSet;

		_playHavenName = template.playHavenName;
	}

	public void InitBySpecialEvent(EndlessSpecial.SpecialEvent specialEvent)
	{
		// Special events have no start time, so GetRemainingCooldownTime counts from Unix time
		// zero.
		_startTimeSec = 0;
		_endlessRemainingTime = specialEvent.MissionDuration;
		_locationNameId = specialEvent.SceneId;
		_zoneNum = specialEvent.ZoneId;
		_objective = Singleton.ObjectiveManager.GetParametersByType(ObjectiveType.EndLess).TemplateName;
		_endlessType = EndLessMissionType.Special;
		_isEndless = true;
		_goal = Zenmetor.Localization.Strings.GetString("KillingSpreeSpecial|Goal");
		_waveSetName = specialEvent.WaveSet;
	}

	/// <summary>
	/// Gives the rewards of a finished mission. The endless flags come from the objective's result
	/// mission, not from this instance. Special-event runs skip the XP and SC part and only record
	/// the score and step rewards.
	/// </summary>
	public void RewardPlayer(bool isWin, ObjectiveParameters param)
	{
        bool isEndless = Singleton.Objective.ActiveMissionForResult.IsEndless;
        bool isEndlessSpecial = Singleton.Objective.ActiveMissionForResult.IsEndlessSpecial;

        if (!isEndlessSpecial)
        {
            // Totals are reset first so a repeated call does not add to the previous result.
            _scTimerBonus = 0;
            _xpRewardFinal = 0;
            _scRewardFinal = 0;
            _xpUnitReward = 0;

            if (!isEndless)
            {
                // Calculating XP reward for killed units.
                foreach (Unit unit in World.EnemiesManager.Units)
                {
                    // Every neutralized enemy, or one being neutralized, adds its XP reward,
                    // except bosses.
                    if (unit != null)
                    {
                        if (unit.IsNeutralized() || unit.IsDuringNeutralization)
                        {
                            UnitProp prop = unit.GetProp();
                            if (prop != null && prop.MindType != UnitMindType.Boss)
                            {
                                _xpUnitReward += unit.GetProp().XpReward;
                            }
                        }
                    }
                }
            
                _xpRewardFinal += _xpUnitReward;
            }

            if (isWin)
            {
                _xpRewardFinal += _xpRewardWin;
                _scRewardFinal += _scRewardWin;

                // Counting SC depending on remaining mission time.
                if (Singleton.Objective.IsMissionTimeAvailable())
                {
                    _scTimerBonus = 0;
                    float missionTime = Singleton.Objective.MissionTime;
                    // The time bonus depends on Objective.MissionTime: above 90 gives the large
                    // bonus, 60 to 90 the medium one, 30 to under 60 the small one, and under 30
                    // none; e.g. 75 gives the medium bonus.
                    if (missionTime > 90)
                    {
                        _scTimerBonus = (int) param.timeBonusLarge;
                    }
                    else if (missionTime >= 60)
                    {
                        _scTimerBonus = (int) param.timeBonusMedium;
                    }
                    else if (missionTime >= 30)
                    {
                        _scTimerBonus = (int) param.timeBonusSmall;
                    }
                    _scRewardFinal += _scTimerBonus;
                }
            }
            else
            {
                _scRewardFinal += _scRewardLose;
            }

            // Reward player.
            Singleton.Player.AddXp(_xpRewardFinal);
            Player.CurrencySource currencySource = Player.CurrencySource.MissionReward; 

            if (isEndless)
            {
                // In endless missions, soft currency is set to the SC from killed waves instead of
                // the sum worked out above, while XP is still given.
                _scRewardFinal = World.UnitScore.GetKilledWavesSC();
                currencySource = Player.CurrencySource.KillingSpree;
            }
            Singleton.Player.AddSoftCurrency(_scRewardFinal, currencySource, "Player Reward", "CREDIT_SC", null);
        }

        // Rewarding player with special items (EndLess specific).
        if (isEndless)
		{
			// The stage is first recorded without an item; the item is given only on a win in a
			// type that is not yet completed, and the stage is then recorded with the item.
			Singleton.MissionManager.EndLessManager.GiveItemForCurrentTypeStage(false);
			EndLessMissionType missionType = Singleton.Objective.ActiveMissionForResult.EndlessType;

			if (isWin && !Singleton.MissionManager.EndLessManager.WasCompleted(missionType) && Singleton.MissionManager.EndLessManager.IsNeedToGiveItemForCurrentTypeStage())
			{
				ShopConfigItem item = Singleton.ShopConfig.FindItemById(_endlessRevardStoreItemId);
                InventoryShopItem invItem = item as InventoryShopItem;
                // Only inventory items from the shop can be given; any other item type is skipped.
                if (invItem != null)
                {
                    invItem.Give();
                }
        
				Singleton.MissionManager.EndLessManager.GiveItemForCurrentTypeStage(true);
			}
		}

        if (isEndlessSpecial)
        {
            int score = World.UnitScore.GetTotalScore();
            int bestScore = StorageHelper.ReadInt("EndlessSpecialEvent_BestScore", 0);
            // The stored best score only rises; the current score is always passed to the manager.
            if (score > bestScore)
            {
                StorageManagerCached.WriteCached("EndlessSpecialEvent_BestScore", score);
            }
            Singleton.MissionManager.EndLessManager.EndlessSpecialScore = score;

            Singleton.MissionManager.EndLessManager.ObtainedRewards = new List<EndlessSpecial.Reward>();
            foreach (EndlessSpecial.Reward reward in Singleton.MissionManager.EndLessManager.SpecialEvent.StepsRewards)
            {
                // A step reward is handled when its score threshold is reached and it was not
                // obtained before.
                if (reward.Obtained || reward.Score > score)
                {
                    continue;
                }
                InventoryShopItem item = reward.FindItem();
                if (item != null)
                {
                    SpecialAnalyticsKontagent.LogPrize(item.NameId);
                    // Only rewards with a Discount of 1 give the item right away, but each
                    // qualifying reward is marked obtained and saved.
                    if (reward.Discount == 1f)
                    {
                        item.Give();
                    }
                    reward.Obtained = true;
                    Singleton.MissionManager.EndLessManager.ObtainedRewards.Add(reward);
                    StorageManagerCached.WriteCached("EndlessSpecialEvent_IsRewardObtained_" + reward.Id, true);
                }
            }
        }
	}

    public bool IsActive()
    {
        if (null == Singleton.MissionManager) return false;
        if (Singleton.MissionManager.ActiveMission == null) return false;

        // Missions are matched by ID, not by reference.
        return this.ID == Singleton.MissionManager.ActiveMission.ID;
    }

    public void SetActive()
    {
        // The mission only becomes active when the manager already has an active mission.
        if (null == Singleton.MissionManager) return;
        if (Singleton.MissionManager.ActiveMission == null) return;

        Singleton.MissionManager.ActiveMission = this;
    }

    public string GetName()
    {
        return _screenName;
    }

    public bool IsSniper()
    {
        // A mission is a sniper mission when its zone is one of its location's sniper zones.
        LocationInfo locationInfo = Singleton.MissionManager.GetLocationInfo(_locationNameId);

        return locationInfo.SniperZones.Contains(_zoneNum);
    }

    /// <summary>
    /// Multiplies the difficulty coefficient by the player's level coefficient, e.g. 1.5 × 2.0 =
    /// 3.0.
    /// </summary>
    private float GetRewardCommonCoef()
    {
        float levelCoef = Singleton.Progress.GetLevelCoef(Singleton.Player.Level);

        float difficultyCoef = Singleton.CommonConfig.GetDifficultyCoef(_difficulty);

        float commonCoef = difficultyCoef * levelCoef;

        return commonCoef;
    }
}
