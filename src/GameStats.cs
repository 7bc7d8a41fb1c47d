/*
 * Tracks player combat and mission statistics that drive challenges. Lifetime counters are loaded
 * from storage in Awake and written back through StorageManagerCached when they change, while
 * per-mission counters are reset by RegisterMissionStart. Gameplay code reports events through the
 * public Register methods, which check IsChallengesDisabled or IsKSChallengesDisabled and then
 * increment or zero entries in enum-keyed dictionaries that the GetActionCount overloads read
 * back. RegisterHit routes ranged and grenade hits into RegisterNonMeleeKill and
 * RegisterRangedKill, knife and melee kills have their own entry points, and every kill passes
 * through RegisterKill. RegisterMissionComplete ends the mission and records wins, fails and
 * killing-spree stage results.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

public class GameStats : MonoBehaviour
{
	#region KSConstants
	/// <summary>
	/// Progress values kept in _killingSpreeChallenges; most are counted up by one per event, but
	/// STAY_ALIVE_X_MIN_IN_LAST_STAGE is overwritten with whole minutes and
	/// COMPLETE_X_STAGES_IN_A_ROW is zeroed when a stage is lost.
	/// </summary>
	public enum EKillingSpreeChallenge
	{
		KILL_BONUS_TARGET,
		REACH_10X_COMBO,
		REACH_X_STAGE,
		COMPLETE_ANY_MODE,
		COLLECT_EXCLUSIVE_WEAPON,
		KILL_HELICOPTER_BOSS,
		COMPLETE_X_STAGES_IN_A_ROW,
		REACH_X_SCORE,
		STAY_ALIVE_X_MIN_IN_LAST_STAGE
	}
	#endregion
	
	/// <summary>
	/// Lifetime kill counters in _killsBySpecialWay; this class only ever increments them and has
	/// no reset for this enum.
	/// </summary>
	public enum ESpecialKill
	{
		JUST_KILL,
		DOUBLE_KILL,
		HEADSHOT,
		ONE_SHOT,
		THROWING_KNIFE,
		THROWING_KNIFE_UNDETECTED,
		THROWING_KNIFE_WOUNDED_UNIT,
		MELEE_KILL_SENTRY_ENEMY,
		MELEE_KILL,
		USING_KNIFE_THROW_OR_TACT,
		ENEMY_IS_IN_COVER,
		ENEMY_IS_RUNNING_AWAY,
		ENEMY_IS_PATROLLING,
		ENEMY_IS_OUT_OF_RANGE,
		ENEMY_IS_STUNNED,
		ENEMY_IS_STUNNED_AUTOMATIC,
		WITH_LAST_BULLET,
		FIRING_FROM_HIP,
		WITH_SILENCER,
		WITH_SILENCER_AND_SCOPE,
		WHILE_NEAR_DEATH,
		WHILE_USING_REACTIX,
		THROUGH_A_CAR_WINDOW	//used on PC during SP missions (temporary disabled)
	}
	
	/// <summary>
	/// Streak counters: incremented on qualifying kills and zeroed by the event that breaks the
	/// streak (miss, reload, stop shooting, failed melee, end of reactix, non-lethal hit) and at
	/// mission start, except MELEE_KILL, which is kept across missions.
	/// </summary>
	public enum ESpecialKillInARow
	{
		WITHOUT_MISS,
		WITHOUT_RELOADING,
		WITHOUT_RELOADING_SNIPER,
		WITHOUT_RELOADING_SHOTGUN,
		WITHOUT_RELOADING_AUTOMATIC,
		WITH_SINGLE_BURST,
		MELEE_KILL_IN_SINGLE_MISSION,
		MELEE_KILL_UNDETECTED,
		MELEE_KILL,
		JUST_KILL,
		HEADSHOT,
		ONE_SHOT,
		DURING_SINGLE_REACTIX
	}

	/// <summary>
	/// Lifetime action counters in _specialActions; only BUY_THROWING_KNIFE is zeroed at each
	/// mission start.
	/// </summary>
	public enum ESpecialAction
	{
		USE_MEDKIT,
		USE_MEDKIT_WHILE_NEAR_DEATH,
		BUY_THROWING_KNIFE,
		GET_CRITICAL_HIT,
		BLIND_ENEMY,
		TAKE_HIT_WHILE_IN_ARMOR,
		WIN_MISSION_100_ACCURACY,
		WIN_MISSION_UNDETECTED,
		WIN_ASSAULT_MISSION_UNDETECTED,
		WIN_MISSION_ONLY_HEADSHOTS,
		WIN_MISSION_WITHOUT_DAMAGE
	}
	
	/// <summary>
	/// Key of _enemyKills; GetweaponKillsString and GetweaponKillsCount cast 0 or 1 to this enum,
	/// so PRIMARY_WEAPON must stay first.
	/// </summary>
	private enum EEnemyKillType
	{
		PRIMARY_WEAPON,
		SECONDARY_WEAPON
	}
	
	/// <summary>
	/// Each value owns a list of in-mission timestamps in _timedActions, used for "how many within
	/// N seconds" queries.
	/// </summary>
	public enum ETimedAction
	{
		JUST_KILL,
		MELEE_KILL
	}
	
	
	private bool _isInMission = false;
	private bool _isWin = false;

	/// <summary>
	/// Loaded in LoadSave and persisted only by RegisterCashAdding; writing the field directly is
	/// not saved.
	/// </summary>
	public int LifetimeEarnings = 0;
	
	public bool IsInMission { get { return _isInMission; } }
	public bool IsWin { get { return _isWin; } }
	
	public int KillsCountInMission { get; private set; }
	public int ShotsCountInMission { get; private set; }
	public int MissesCountInMission { get; private set; }

	/// <summary>
	/// With no shots the result is 1 if anything was killed (e.g. by melee) and 0 otherwise;
	/// otherwise it is 1 minus the miss ratio, e.g. 10 shots with 3 misses gives 0.7.
	/// </summary>
	public float GetMissonAccuracy() { return ShotsCountInMission == 0 ? (KillsCountInMission > 0 ? 1.0f : 0) : (1.0f - (float)MissesCountInMission / ShotsCountInMission); }

	public int GetFavoriteWeaponId()
	{
		// Returns the weapon id with the most lifetime ranged kills, or 0 when none are recorded;
		// since only a strictly greater count replaces the current best, a tie keeps the entry
		// enumerated first, e.g. {5:3, 7:8, 9:8} gives 7.
		if (_weaponKillsCount.Count == 0) { return 0; }
		
		KeyValuePair<int, int> res = _weaponKillsCount.First();
	    foreach (var kvp in _weaponKillsCount)
	    {
	        if (kvp.Value > res.Value)
	        {
	            res = kvp;
	        }
	    }
	    return res.Key;
	}
	
	/// <summary>
	/// Per-mission flags reset by RegisterMissionStart and read by RegisterMissionWin;
	/// _headshotsOnly starts true and is cleared by any non-headshot ranged hit, knife kill or
	/// melee kill.
	/// </summary>
	private bool _wasHitRecieved = false;
	private bool _headshotsOnly = false;
	
	/// <summary>
	/// Advances only while in a mission and also serves as the clock for timed-action timestamps.
	/// </summary>
	private float _inMissionTimer = 0;
	public float InMissionTimer { get { return _inMissionTimer; } private set { _inMissionTimer = value; } }
	
	private int _challengesCompleted = 0;
	/// <summary>
	/// The setter persists every change, so incrementing the property saves immediately.
	/// </summary>
	public int ChallengesCompleted { get { return _challengesCompleted; } private set { _challengesCompleted = value; Save("GameStats.ChallengesCompleted", _challengesCompleted); } }
	
	private XmlDictionary<ESpecialKill, int> _killsBySpecialWay;
	private XmlDictionary<ESpecialKillInARow, int> _killsBySpecialWayInARow;
	private XmlDictionary<int, int> _killsWithScope;
	private XmlDictionary<string, int> _meleeKillsCount;
	private XmlDictionary<int, int> _weaponKillsCount;
	private XmlDictionary<Weapon.EType, int> _weaponTypeKillsCount;
	private XmlDictionary<string, int> _completedMissionsOnLocation;
	private XmlDictionary<ObjectiveType, int> _completedMissionsByType;
	private XmlDictionary<string, int> _missionsFailsCount;

	/// <summary>
	/// Names of units killed this mission, split by the player's weapon slot; kept in memory only.
	/// </summary>
	private Dictionary<EEnemyKillType, List<string>> _enemyKills;

	/// <summary>
	/// Set at mission start; while true, UpdateInMissionTimer writes survival minutes into the
	/// killing-spree progress.
	/// </summary>
	private bool _isLastKSStage = false;

	private XmlDictionary<ESpecialAction, int> _specialActions;
	/// <summary>
	/// Not persisted; LoadSave creates one list per enum value so lookups by key never miss.
	/// </summary>
	private Dictionary<ETimedAction, List<float>> _timedActions;
	private XmlDictionary<EKillingSpreeChallenge, int> _killingSpreeChallenges;

	//===================================================================================
	private void Save<T>(string fileName, XmlDictionary<T, int> data)
	{
		StorageManagerCached.WriteCached(fileName, data);
	}
	
	private void Save(string fileName, int data)
	{
		StorageManagerCached.WriteCached(fileName, data);
	}
	//===================================================================================

	public void ResetInMissionTimer()
	{
		// A running mission's clock is left alone; RegisterMissionStart zeroes it anyway.
		if (!IsInMission)
		{
			InMissionTimer = 0;
		}
	}

	public void UpdateInMissionTimer(float deltaTime)
	{
		if (IsInMission)
		{
			InMissionTimer += deltaTime;
			if (_isLastKSStage)
			{
				// Stores the floored minute count rather than adding to it, e.g. 150 seconds gives
				// 2, and saves on every call made during the last stage.
				RegisterAction(EKillingSpreeChallenge.STAY_ALIVE_X_MIN_IN_LAST_STAGE, Mathf.FloorToInt(InMissionTimer / 60));
			}
		}
	}
	
	//===================================================================================
	
	
	private void LoadSave()
	{
		// Read into the field rather than through the property so loading does not trigger a save.
		_challengesCompleted = StorageHelper.ReadInt("GameStats.ChallengesCompleted", 0);
		_completedMissionsOnLocation = ReadXmlDictionary<string>("GameStats.CompletedMissionsOnLocation");
		_completedMissionsByType = ReadXmlDictionary<ObjectiveType>("GameStats.CompletedMissionsByType");
		_missionsFailsCount = ReadXmlDictionary<string>("GameStats.MissionsFailsCount");
		_meleeKillsCount = ReadXmlDictionary<string>("GameStats.MeleeKillsCount");
		_weaponKillsCount = ReadXmlDictionary<int>("GameStats.WeaponKillsCount");
		_weaponTypeKillsCount = ReadXmlDictionary<Weapon.EType>("GameStats.WeaponTypeKillsCount");
		_killsWithScope = ReadXmlDictionary<int>("GameStats.KillsWithScope");
		
		_killsBySpecialWay = ReadXmlDictionary<ESpecialKill>("GameStats.KillsBySpecialWay");
		_killsBySpecialWayInARow = ReadXmlDictionary<ESpecialKillInARow>("GameStats.KillsBySpecialWayInARow");
		_specialActions = ReadXmlDictionary<ESpecialAction>("GameStats.SpecialAction");
		_killingSpreeChallenges = ReadXmlDictionary<EKillingSpreeChallenge>("GameStats.KillingSpreeChallenge");
		
		// When nothing is stored, lifetime earnings start at the player's current soft currency,
		// so Singleton.Player must be available during Awake.
		LifetimeEarnings = StorageHelper.ReadInt("GameStats.LifetimeEarnings", Singleton.Player.SoftCurrency);

		// Rebuilt empty on each load because timed actions only matter within one mission.
		_timedActions = new Dictionary<ETimedAction, List<float>>();
		foreach (var item in Enum.GetValues(typeof(ETimedAction)))
		{
			_timedActions[(ETimedAction)item] = new List<float>();
		}
		
		_enemyKills = new Dictionary<EEnemyKillType, List<string>>();
		_enemyKills.Add(EEnemyKillType.PRIMARY_WEAPON, new List<string>());
		_enemyKills.Add(EEnemyKillType.SECONDARY_WEAPON, new List<string>());
	}

	public XmlDictionary<T, int> ReadXmlDictionary<T>(string fileName)
	{
		// A missing stored dictionary reads as null and becomes an empty one, so no field ever
		// holds null after LoadSave.
		XmlDictionary<T, int> result = StorageHelper.ReadXml<XmlDictionary<T, int> >(fileName, null);
		if ( result == null )
		    result = new XmlDictionary<T, int>();
		return result;
	}
	
	//===================================================================================
	
	public void Awake()
	{
		// Loading here means every dictionary exists before any Register or Get call made after
		// this component wakes.
		LoadSave();
	}
	
	//===================================================================================
	
	public int GetActionCount(GameStats.ETimedAction type , float time)
	{
		// Counts stored actions within time seconds of the latest one, including the latest; the
		// window is measured from the last action, not from now.
		List<float> timeList = _timedActions[type];
		
		int count = timeList.Count;
		// With 0 or 1 stored entries the count is returned directly, whatever the window.
		if (count < 2)
		{
			return count;
		}
				
		float lastActionTime = timeList[count - 1];
		// Scans oldest first; the first entry inside the window gives the answer, e.g. times [10,
		// 14, 15, 16] with a window of 3: 16-10 is not below 3, 16-14 is, so 4-1 = 3. A window of
		// zero or less matches nothing and returns 0.
		for (int i = 0; i < count; i++)
		{
			if (lastActionTime - timeList[i] < time)
			{
				return count - i;
			}
		}
		return 0;
	}
	
	private void RegisterAction(ETimedAction type)
	{
		List<float> timeList = _timedActions[type];
		
		// Timestamps come from the mission timer; only the newest 20 are kept, so counts above 20
		// are impossible.
		timeList.Add(_inMissionTimer);
		if (timeList.Count > 20)
		{
			timeList.RemoveAt(0);
		}
	}
	
	public void ResetActionCount(ETimedAction type)
	{
		_timedActions[type].Clear();
	}
	
	public int GetActionCount(ESpecialKillInARow way)
	{
		return GetSpecialActionCount(_killsBySpecialWayInARow, way);
	}
	
	private void RegisterAction(ESpecialKillInARow way)
	{
		RegisterSpecialAction(ref _killsBySpecialWayInARow, way, "GameStats.KillsBySpecialWayInARow");
	}
	
	public void ResetActionCount(ESpecialKillInARow way)
	{
		ResetSpecialAction(ref _killsBySpecialWayInARow, way, "GameStats.KillsBySpecialWayInARow");
	}

	public int GetActionCount(ESpecialKill way)
	{
		return GetSpecialActionCount(_killsBySpecialWay, way);
	}
	
	private void RegisterAction(ESpecialKill way)
	{
		RegisterSpecialAction(ref _killsBySpecialWay, way, "GameStats.KillsBySpecialWay");
	}

	
	public int GetActionCount(ESpecialAction action)
	{
		return GetSpecialActionCount(_specialActions, action);
	}
	
	private void RegisterAction(ESpecialAction action)
	{
		RegisterSpecialAction(ref _specialActions, action, "GameStats.SpecialAction");
	}

	public int GetActionCount(EKillingSpreeChallenge challenge)
	{
		return GetSpecialActionCount(_killingSpreeChallenges, challenge);
	}

	private void RegisterAction(EKillingSpreeChallenge challenge)
	{
		RegisterSpecialAction(ref _killingSpreeChallenges, challenge, "GameStats.KillingSpreeChallenge");
	}

	private void RegisterAction(EKillingSpreeChallenge challenge, int progress)
	{
		// Sets absolute progress instead of incrementing, then saves the whole dictionary.
		_killingSpreeChallenges[challenge] = progress;
		Save("GameStats.KillingSpreeChallenge", _killingSpreeChallenges);
	}
	
	public void ResetActionCount(EKillingSpreeChallenge challenge)
	{
		ResetSpecialAction(ref _killingSpreeChallenges, challenge, "GameStats.KillingSpreeChallenge");
	}
	
	//----------------------------------------
	
	private int GetSpecialActionCount<T>(XmlDictionary<T, int> dictionary , T action)
	{
		int value = 0;
		// A key never registered reads as 0.
		dictionary.TryGetValue(action, out value);
		return value;
	}
	
	private void RegisterSpecialAction<T>(ref XmlDictionary<T, int> dictionary , T action, string fileName)
	{
		// Unknown keys start at 1; the whole dictionary is then written under fileName, and an
		// empty name skips the save.
		if (dictionary.ContainsKey(action))
		{
			dictionary[action]++;
		}
		else
		{
			dictionary[action] = 1;
		}
		
		if (fileName.Length > 0)
		{
			Save(fileName, dictionary);
		}
	}
			
	private void ResetSpecialAction<T>(ref XmlDictionary<T, int> dictionary , T action, string fileName)
	{
		// Stores 0 instead of removing the key, so the entry exists afterwards.
		dictionary[action] = 0;
		if (fileName.Length > 0)
		{
			Save(fileName, dictionary);
		}
	}
	
	//------------
	
	public int GetKillsWithScope(int scopeId)
	{
		int kills = 0;
		_killsWithScope.TryGetValue(scopeId, out kills);
		return kills;
	}
	
	public int GetMeleeKills(string weaponId)
	{
		int kills = 0;
		_meleeKillsCount.TryGetValue(weaponId, out kills);
		return kills;
	}

	public int GetWeaponKills(int weaponId)
	{
		int kills = 0;
		_weaponKillsCount.TryGetValue(weaponId, out kills);
		return kills;
	}
	
	public int GetWeaponKills(Weapon.EType type)
	{
		int kills = 0;
		_weaponTypeKillsCount.TryGetValue(type, out kills);
		return kills;
	}
	
	public int GetCompletedMissionsOnLocation(string locationId)
	{
		int count = 0;
		_completedMissionsOnLocation.TryGetValue(locationId, out count);
		return count;
	}

    public int GetCompletedMissionsByType(ObjectiveType objective)
    {
        return GetSpecialActionCount(_completedMissionsByType, objective);
    }

	public int GetMissionsFailsCount(string missionID)
	{
		return GetSpecialActionCount(_missionsFailsCount, missionID);
	}

	//------------
	
	//Challenges not taken into account in tutorial missions and endless missions
	private bool IsChallengesDisabled()
	{
		if (Singleton.Tutorial.InProgress)
		{
			return true;
		}
		// A null objective leaves challenges enabled.
		return (Singleton.Objective != null && Singleton.Objective.Type == ObjectiveType.EndLess);
	}
	
	//KS Challenges be taken into account ONLY in KS missions
	private bool IsKSChallengesDisabled()
	{	
		if (Singleton.Tutorial.InProgress)
			return true;
		
		// Any non-endless objective disables killing-spree challenges; endless ones are then
		// decided by the mission's IsEndlessSpecial flag.
		if (Singleton.Objective != null && Singleton.Objective.Type != ObjectiveType.EndLess)
			return true;
		
		// During a mission the active mission is checked; after RegisterMissionComplete clears
		// _isInMission, the mission kept for results is used instead.
		return _isInMission ? Singleton.MissionManager.ActiveMission.IsEndlessSpecial : Singleton.Objective.ActiveMissionForResult.IsEndlessSpecial;
	}
		
	//------------
	
	public void RegisterCashAdding(int amount)
	{
		LifetimeEarnings += amount;
		// Each addition is saved at once.
		Save("GameStats.LifetimeEarnings", LifetimeEarnings);
	}
		
	public void RegisterShot()
	{
		// Counted without the challenge gate so accuracy works in tutorial and endless missions
		// too.
		ShotsCountInMission++;
	}
	
	public void RegisterMiss()
	{
		// Counted before the gate so accuracy stays correct even when challenges are off.
		MissesCountInMission++;
		
		if (IsChallengesDisabled()) { return; }
		
		ResetActionCount(ESpecialKillInARow.WITHOUT_MISS);
	}
	
	public void RegisterWeaponReloading()
	{
		if (IsChallengesDisabled()) { return; }
		
		ResetActionCount(ESpecialKillInARow.WITHOUT_RELOADING);
		ResetActionCount(ESpecialKillInARow.WITHOUT_RELOADING_SNIPER);
		ResetActionCount(ESpecialKillInARow.WITHOUT_RELOADING_SHOTGUN);
		ResetActionCount(ESpecialKillInARow.WITHOUT_RELOADING_AUTOMATIC);
	}
	
	public void RegisterStopShooting()
	{
		if (IsChallengesDisabled()) { return; }
		
		ResetActionCount(ESpecialKillInARow.WITH_SINGLE_BURST);
	}

	public void RegisterMedkitUsage(bool isLowHP)
	{
		if (IsChallengesDisabled()) { return; }
		
		// A low-health use counts toward both the near-death and the plain medkit counters.
		if (isLowHP)
		{
			RegisterAction(ESpecialAction.USE_MEDKIT_WHILE_NEAR_DEATH);
		}
		RegisterAction(ESpecialAction.USE_MEDKIT);
	}
	
	public void RegisterReactixUsage(bool isUsing)
	{
		if (IsChallengesDisabled()) { return; }
		
		// Only the end of reactix during a mission breaks the single-reactix streak.
		if (!isUsing && _isInMission)
		{
			ResetActionCount(ESpecialKillInARow.DURING_SINGLE_REACTIX);
		}
	}
	
	public void RegisterUnitsStun()
	{
		if (IsChallengesDisabled()) { return; }
		
		RegisterAction(ESpecialAction.BLIND_ENEMY);
	}
	
	public void RegisterPlayerRecieveHit()
	{
		if (IsChallengesDisabled()) { return; }
		
		if (Singleton.Player.CurrArmor != null)
		{
			RegisterAction(ESpecialAction.TAKE_HIT_WHILE_IN_ARMOR);
		}
		
		_wasHitRecieved = true;
	}
	
	public void RegisterThrowingKnivesPurchase(int count)
	{
		if (IsChallengesDisabled()) { return; }
		
		// Each knife in the purchase counts once, and only during a mission; the counter is zeroed
		// at mission start, so it measures knives bought in the current mission.
		if (_isInMission)
		{
			for (int i = 0; i < count; i++)
			{
				RegisterAction(ESpecialAction.BUY_THROWING_KNIFE);
			}
		}
	}
	
	public void RegisterDoubleKill()
	{
		if (IsChallengesDisabled()) { return; }
		
		RegisterAction(ESpecialKill.DOUBLE_KILL);
	}

	public void RegisterHit(Unit unit, HitParams hitParams, bool isOneshot, bool isHandGrenade)
	{	//will be invoked before RegisterNonMeleeKill()
		// Grenade hits skip headshot and crit tracking and the ranged-kill statistics but still
		// count as kills.
		if (!isHandGrenade)
		{
			RegisterRangedHit(hitParams);
		}
		// An active bullet camera is also treated as a kill, even if the unit is not yet
		// neutralized.
		if (unit.IsNeutralized() || World.IsBulletCameraActive())	//if unit died
		{
			RegisterNonMeleeKill(unit, hitParams);
			if (!isHandGrenade)
			{
				RegisterRangedKill(unit, hitParams, isOneshot);
			}
		}
		else
		{
			RegisterNonMeleeHitWithoutDeath();
		}
	}
	
	public void RegisterKnifeKill(Unit unit, HitParams hitParams, bool isOneshot)
	{
		// The kill, objective update and killing-spree checks run before the challenge gate, so
		// they happen in every mode.
		RegisterNonMeleeKill(unit, hitParams);
		
		if (IsChallengesDisabled()) { return; }
		
		RegisterAction(ESpecialKill.THROWING_KNIFE);
		RegisterAction(ESpecialKill.USING_KNIFE_THROW_OR_TACT);
		if (World.PeaceTime)
		{
			RegisterAction(ESpecialKill.THROWING_KNIFE_UNDETECTED);
		}
		if (!isOneshot)
		{
			RegisterAction(ESpecialKill.THROWING_KNIFE_WOUNDED_UNIT);
		}
		// A knife kill spoils a headshots-only mission.
		_headshotsOnly = false;
	}

	private void RegisterRangedHit(HitParams hitParams)
	{
		if (IsChallengesDisabled()) { return; }
		
		if (hitParams.HitZone == HitTargetHuman.HitZone.Killed)	//WARNING: OUTLAST CHALLENGE OR SILENT ASSASSIN CAN REQUIRE HP CHECK!
		{
			RegisterAction(ESpecialKillInARow.HEADSHOT);
		}
		else
		{
			ResetActionCount(ESpecialKillInARow.HEADSHOT);
			// Any ranged hit outside this zone, lethal or not, also spoils a headshots-only
			// mission.
			_headshotsOnly = false;
		}
		
		if (hitParams.IsCrit)
		{
			RegisterAction(ESpecialAction.GET_CRITICAL_HIT);
		}
	}
	
	private void RegisterNonMeleeHitWithoutDeath()
	{
		if (IsChallengesDisabled()) { return; }
		
		// A hit that leaves the target alive breaks the one-shot streak.
		ResetActionCount(ESpecialKillInARow.ONE_SHOT);
	}
	
	private void RegisterNonMeleeKill(Unit unit, HitParams hitParams)	//works for both ranged and (throwing knife || hand grenade)
	{
		RegisterKill(unit);
		
		if (IsChallengesDisabled()) { return; }
		
		Weapon weapon = World.PlayerController.ActiveWeapon;
		// Without an active weapon only the basic kill bookkeeping in RegisterKill is done.
		if (weapon == null) { return; }
		
		RegisterAction(ESpecialKillInARow.WITHOUT_MISS);
		
		// Counts as in cover only when the unit is also sitting.
		if (unit.IsInCover && unit.IsSit)
		{
			RegisterAction(ESpecialKill.ENEMY_IS_IN_COVER);
		}
		
		if (unit.IsRunBack)
		{
			RegisterAction(ESpecialKill.ENEMY_IS_RUNNING_AWAY);
		}
		
		if (World.PlayerController.IsLowHP())
		{
			RegisterAction(ESpecialKill.WHILE_NEAR_DEATH);
		}
		
		if (unit.IsStunned)
		{
			RegisterAction(ESpecialKill.ENEMY_IS_STUNNED);
		}
	}
	
	private void RegisterRangedKill(Unit unit, HitParams hitParams, bool isOneshot)
	{
		// Social counters are updated before the challenge gate, so they also fire in endless
		// missions, where the bonus-target headshot is checked.
		SocialHelper.RangedKill();
		if (Singleton.Objective.Type == ObjectiveType.EndLess && unit.GetProp().MindType == UnitMindType.BonusTarget && hitParams.HitZone == HitTargetHuman.HitZone.Killed) {
			SocialHelper_KillingSpree.KillBonusEnemyWithHeadshot();
		}
		
		if (IsChallengesDisabled()) { return; }
		
		Weapon weapon = World.PlayerController.ActiveWeapon;
		if (weapon == null) { return; }
		
		// Groups weapon types into the no-reload streak they feed; other types feed only the
		// general WITHOUT_RELOADING streak below.
		switch (weapon.Type)
		{
			case Weapon.EType.AUTOMATIC:
			case Weapon.EType.MINIGUN:
				if (unit.IsStunned)
				{
					RegisterAction(ESpecialKill.ENEMY_IS_STUNNED_AUTOMATIC);
				}
				RegisterAction(ESpecialKillInARow.WITHOUT_RELOADING_AUTOMATIC);
				RegisterAction(ESpecialKillInARow.WITH_SINGLE_BURST);
				break;
			
			case Weapon.EType.SHOTGUN:
				RegisterAction(ESpecialKillInARow.WITHOUT_RELOADING_SHOTGUN);
				break;
			
			case Weapon.EType.SNIPER:
			case Weapon.EType.CROSSBOW:
			case Weapon.EType.CHAIN:
			case	Weapon.EType.CHAIN_RED:
				RegisterAction(ESpecialKillInARow.WITHOUT_RELOADING_SNIPER);
				break;
			
			default:
				break;
		}
		
		RegisterAction(ESpecialKillInARow.WITHOUT_RELOADING);
		
		if (hitParams.HitZone == HitTargetHuman.HitZone.Killed)
		{
			RegisterAction(ESpecialKill.HEADSHOT);
		}
		
		// Zero bullets left after the lethal shot counts as a kill with the last bullet.
		if (weapon.BulletsRemain == 0)
		{
			RegisterAction(ESpecialKill.WITH_LAST_BULLET);
		}

		// Compares the ray hit distance with the weapon's range.
		if (hitParams.HitInfo.distance > weapon.Range)
		{
			RegisterAction(ESpecialKill.ENEMY_IS_OUT_OF_RANGE);
		}
		
		if (!weapon.WasLastShotFromScopeMode)
		{
			RegisterAction(ESpecialKill.FIRING_FROM_HIP);
		}
		
		if (weapon.IsSilencerAttached)
		{
			RegisterAction(ESpecialKill.WITH_SILENCER);
		}
		
		if ((weapon.CurrentScopeId != -1) && (weapon.CurrentScopeId != 1) && (weapon.CurrentScopeId != 6) && (weapon.CurrentScopeId != 8) && (weapon.IsSilencerAttached))
		{
			RegisterAction(ESpecialKill.WITH_SILENCER_AND_SCOPE);
		}
		
		// Scope kills are counted per scope id, and only when the killing shot was fired in scope
		// mode.
		if ((weapon.CurrentScopeId != -1) && weapon.WasLastShotFromScopeMode)
		{
			RegisterSpecialAction(ref _killsWithScope, weapon.CurrentScopeId, "GameStats.KillsWithScope");
		}
		
		int id = weapon.Id;
		// Lifetime per-weapon counts here feed GetFavoriteWeaponId.
		RegisterSpecialAction(ref _weaponKillsCount, id, "GameStats.WeaponKillsCount");
		RegisterSpecialAction(ref _weaponTypeKillsCount, weapon.Type, "GameStats.WeaponTypeKillsCount");
		
		// The unit name goes to the slot the active weapon matches; a weapon matching neither slot
		// is not listed.
		if (World.PlayerController.ActiveWeapon == (Weapon)Singleton.Player.PrimaryWeapon)
		{
			_enemyKills[EEnemyKillType.PRIMARY_WEAPON].Add(unit.name);
		}
		else if (World.PlayerController.ActiveWeapon == Singleton.Player.SecondaryWeapon)
		{
			_enemyKills[EEnemyKillType.SECONDARY_WEAPON].Add(unit.name);
		}
		
		// A one-shot kill counts both as a lifetime one-shot and toward the one-shot streak.
		if (isOneshot)
		{
			RegisterAction(ESpecialKill.ONE_SHOT);
			RegisterAction(ESpecialKillInARow.ONE_SHOT);
		}
	}

	public void RegisterMeleeKill(Unit unit, MeleeKillWeapon weapon)
	{
		// Social counter and kill bookkeeping run before the challenge gate, as for ranged kills.
		SocialHelper.MeleeKill();
		RegisterKill(unit);
		
		if (IsChallengesDisabled()) { return; }
		
		_headshotsOnly = false;
		
		// Patrolling and sentry melee kills exclude each other; every melee kill counts as one of
		// the two.
		if (unit.IsPatrolling)
		{
			RegisterAction(ESpecialKill.ENEMY_IS_PATROLLING);
		}
		else
		{
			RegisterAction(ESpecialKill.MELEE_KILL_SENTRY_ENEMY);
		}
		
		RegisterAction(ESpecialKill.MELEE_KILL);
		RegisterAction(ESpecialKillInARow.MELEE_KILL);
		RegisterAction(ESpecialKillInARow.MELEE_KILL_IN_SINGLE_MISSION);
		// Timestamped so melee kills within a time window can be counted.
		RegisterAction(ETimedAction.MELEE_KILL);
		
		if (World.PeaceTime)
		{
			RegisterAction(ESpecialKillInARow.MELEE_KILL_UNDETECTED);
		}
		
		// A melee kill with the "knife" weapon also counts toward USING_KNIFE_THROW_OR_TACT,
		// shared with throwing-knife kills.
		if (weapon.Id == "knife")
		{
			RegisterAction(ESpecialKill.USING_KNIFE_THROW_OR_TACT);
		}
		
		RegisterSpecialAction(ref _meleeKillsCount, weapon.Id, "GameStats.MeleeKillsCount");
	}

	private void RegisterKill(Unit unit)
	{
		// Shared by every kill path; the per-mission count and the objective notification happen
		// whatever the mode.
		KillsCountInMission++;
		Singleton.Objective.OnUnitKilled(unit); 
		
		// Runs before the challenge gate because normal challenges are off in endless missions,
		// where killing-spree challenges apply.
		if (!IsKSChallengesDisabled())
		{
			KS_RegisterKill(unit);
		}
		
		if (IsChallengesDisabled()) { return; }

		RegisterAction(ETimedAction.JUST_KILL);
		RegisterAction(ESpecialKill.JUST_KILL);
		RegisterAction(ESpecialKillInARow.JUST_KILL);
		
		// Kills in reactix mode add to the lifetime counter and the single-reactix streak.
		if (Singleton.Player.IsReactixMode)
		{
			RegisterAction(ESpecialKill.WHILE_USING_REACTIX);
			RegisterAction(ESpecialKillInARow.DURING_SINGLE_REACTIX);
		}
	}
	
	private void KS_RegisterKill(Unit unit)
	{	
		// Both unit types are checked separately against the unit's mind type.
		if (unit.GetProp().MindType == UnitMindType.BonusTarget)
		{
			RegisterAction(EKillingSpreeChallenge.KILL_BONUS_TARGET);
		}
		
		if (unit.GetProp().MindType == UnitMindType.Heli)
		{
			RegisterAction(EKillingSpreeChallenge.KILL_HELICOPTER_BOSS);
		}
	}
	
	public void RegisterMeleeFail()
	{
		if (IsChallengesDisabled()) { return; }
		
		// A failed melee attempt is the only event here that breaks the melee streak.
		ResetActionCount(ESpecialKillInARow.MELEE_KILL);
	}

	public void RegisterMaxScoreModifier()
	{
		if (IsKSChallengesDisabled()) { return; }
		
		RegisterAction(EKillingSpreeChallenge.REACH_10X_COMBO);
	}
	
	public void RegisterCollectExclusiveWeapon()
	{
		RegisterAction(EKillingSpreeChallenge.COLLECT_EXCLUSIVE_WEAPON);
	}
	
	//------------

	public void RegisterMissionStart()
	{
		// Per-mission state is reset before any challenge check, so counters and flags start clean
		// in every mode.
		_isWin = false;
		_isInMission = true;
		_inMissionTimer = 0;
		_wasHitRecieved = false;
		_headshotsOnly = true;
		
		KillsCountInMission = 0;
		ShotsCountInMission = 0;
		MissesCountInMission = 0;

		_isLastKSStage = false;
		
		if (!IsKSChallengesDisabled()) {
			// Decided once per mission from the endless mission type; when it is the last stage,
			// survival progress starts again from zero.
			_isLastKSStage = Singleton.MissionManager.EndLessManager.IsLastStage(Singleton.MissionManager.ActiveMission.EndlessType);
			if (_isLastKSStage) {
				ResetActionCount(EKillingSpreeChallenge.STAY_ALIVE_X_MIN_IN_LAST_STAGE);
			}
		}
		
		// In tutorial and endless missions the resets below are skipped, so streaks and enemy kill
		// lists keep their earlier values.
		if (IsChallengesDisabled()) { return; }
		
		foreach (ETimedAction action in Enum.GetValues(typeof(ETimedAction)))
		{
			ResetActionCount(action);
		}
		
		foreach (ESpecialKillInARow way in Enum.GetValues(typeof(ESpecialKillInARow)))
		{
			// The melee streak carries over from mission to mission.
			if (way != ESpecialKillInARow.MELEE_KILL)
			{
				ResetActionCount(way);
			}
		}
		
		// Only the knife-purchase counter is mission-level; the rest of the special actions stay
		// lifetime totals.
		_specialActions[ESpecialAction.BUY_THROWING_KNIFE] = 0;	//reset only mission-level actions
		Save("GameStats.SpecialAction", _specialActions);
		
		foreach(KeyValuePair<EEnemyKillType, List<string>> kills in _enemyKills)
		{
			kills.Value.Clear();
		}
	}	
	private void RegisterKillingSpreeAchiements() {
		// Depends on _isWin, which RegisterMissionComplete sets before calling in here.
		if (!_isWin)
			return;
		
		if (World.PeaceTime)
		{
			SocialHelper_KillingSpree.SilentCompleteStage();
		}
		
		// Completion of each endless mode type is reported separately; other types report nothing
		// here.
		switch (Singleton.Objective.ActiveMissionForResult.EndlessType)
		{
			case EndLessMissionType.Ground:
				SocialHelper_KillingSpree.CompleteAssaultStage();
				break;
			case EndLessMissionType.Sniper:
				SocialHelper_KillingSpree.CompleteSniperStage();
				break;
			case EndLessMissionType.Combined:
				SocialHelper_KillingSpree.CompleteCombinedStage();
				break;
		}
	}
	
	public void KS_RegisterMissionComplete(bool isWin) {
		RegisterKillingSpreeAchiements();
		
		// Branches on _isWin, already set by RegisterMissionComplete from the same result.
		if (_isWin)
		{
			RegisterAction(EKillingSpreeChallenge.COMPLETE_X_STAGES_IN_A_ROW);
			EndLessMissionTemplateManager manager = Singleton.MissionManager.EndLessManager;
			if (manager.WasSniperCompleted || manager.WasGroundCompleted || manager.WasCombinedCompleted)
			{
				RegisterAction(EKillingSpreeChallenge.COMPLETE_ANY_MODE);
			}
		}
		else
		{
			// A lost stage breaks the stages-in-a-row streak.
			ResetActionCount(EKillingSpreeChallenge.COMPLETE_X_STAGES_IN_A_ROW);
		}
	}

	public void RegisterMissionComplete(bool isWin)
	{
		// Cleared first so IsKSChallengesDisabled reads the mission kept for results instead of
		// the active one.
		_isInMission = false;
		_isWin = isWin;
		
		if (!IsKSChallengesDisabled())
		{
			KS_RegisterMissionComplete(isWin);
		}
		
		if (IsChallengesDisabled()) { return; }
		
		if (isWin)
		{
			RegisterMissionWin();
		}
		else
		{
			RegisterMissionFail();
		}
	}
	
	private void RegisterMissionWin()
	{
		string locationId = Singleton.Objective.ActiveMissionForResult.LocationNameId;	//LocalizedString
		RegisterSpecialAction(ref _completedMissionsOnLocation, locationId, "GameStats.CompletedMissionsOnLocation");
		// The "any" key keeps a total of wins across all locations.
		RegisterSpecialAction(ref _completedMissionsOnLocation, "any", "GameStats.CompletedMissionsOnLocation");
		RegisterSpecialAction(ref _completedMissionsByType, Singleton.Objective.Type, "GameStats.CompletedMissionsByType");
		
		// Judged by zero misses alone, so a win with no shots also qualifies.
		if (MissesCountInMission == 0)
		{
			RegisterAction(ESpecialAction.WIN_MISSION_100_ACCURACY);
		}
		
		if (World.PeaceTime)
		{
			RegisterAction(ESpecialAction.WIN_MISSION_UNDETECTED);
			if (!Singleton.Objective.ActiveMissionForResult.IsSniper())
			{
				RegisterAction(ESpecialAction.WIN_ASSAULT_MISSION_UNDETECTED);
			}
		}
		
		// Still true only if no knife kill, melee kill or non-headshot ranged hit happened since
		// mission start.
		if (_headshotsOnly)
		{
			RegisterAction(ESpecialAction.WIN_MISSION_ONLY_HEADSHOTS);
		}
		
		if (!_wasHitRecieved)
		{
			RegisterAction(ESpecialAction.WIN_MISSION_WITHOUT_DAMAGE);
		}
	}
	
	private void RegisterMissionFail()
	{
		// Fails are counted per mission id and read back by GetMissionsFailsCount.
		RegisterSpecialAction(ref _missionsFailsCount, Singleton.Objective.ActiveMissionForResult.ID, "GameStats.MissionsFailsCount");
	}
	
	public void RegisterChallengeComplete(Challenge challenge)
	{
		// Goes through the property setter, which saves the new total.
		ChallengesCompleted++;
	}
	
	public string GetweaponKillsString(bool primary)
	{
		string res = string.Empty;
		EEnemyKillType type = (EEnemyKillType) (primary ? 0 : 1);
		
		bool first = true;
		// Joins the names with ", ", e.g. ["A", "B"] gives "A, B"; an empty list gives an empty
		// string.
		foreach(string kill in _enemyKills[type])
		{
			if (!first)
				res += ", ";
			else
				first = false;
			
			res += kill;
		}

		return res;
	}
	
	public int GetweaponKillsCount(bool primary)
	{
		// Same bool-to-enum cast as GetweaponKillsString, relying on PRIMARY_WEAPON being 0.
		EEnemyKillType type = (EEnemyKillType) (primary ? 0 : 1);
		return _enemyKills[type].Count;
	}
}
