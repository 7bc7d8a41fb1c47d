/*
 * Loads game-wide tuning values from the CommonConfigs XML when the component wakes and exposes
 * them as read-only properties. Awake fetches the document, takes its commonConfigs root element
 * and hands it to LoadData. LoadData fills every value by looking up a named child tag and reading
 * its value attribute through the ReadFloat, ReadInt and ReadBool helpers. Until Awake has run,
 * every property holds its type's default, so readers must not run earlier. The three difficulty
 * coefficients stay private and are reached through GetDifficultyCoef, and the grenade throw range
 * is kept only in squared form.
 */
using System.Xml;
using UnityEngine;

public class CommonConfig : MonoBehaviour
{
	/// <summary>
	/// Each property has a private setter and is assigned only in LoadData, so outside code can
	/// read these values but never change them after loading.
	/// </summary>
	public float PlayerHitPointThreshold { get; private set; }
	public float PlayerAccuracyCoef { get; private set; }
	public float OutOfRangeDropCoef { get; private set; }
	public float FrontResetTimeSec { get; private set; }
	public float AlertCameraSpeed { get; private set; }
	public float ObjectiveCameraSpeed { get; private set; }

	public int GuardIdleStartCountNear { get; private set; }
	public int GuardIdleMeleeCountNear { get; private set; }
	public int GuardIdleStartCountFar { get; private set; }
	public int GuardIdleMeleeCountFar { get; private set; }
	public int SimultaneouslyFireCount { get; private set; }
	public float MeleeKillDistance { get; private set; }
	public int MeleeFailPlayerDamage { get; private set; }
	public float CameraIntroTextTimeSec { get; private set; }
	public float CameraIntroFlyTimeSec { get; private set; }
	public float CameraIntroTimerButtonSec { get; private set; }
	public float CameraAlertFovCoef { get; private set; }
	public float CameraAlertFovTime { get; private set; }
	public float BulletCameraSpeed { get; private set; }
	public float BulletCameraDistToEnemy { get; private set; }
	public float SlowModeTimeCoef { get; private set; }
	public float FragGrenadeRadius { get; private set; }
	public float FragGrenadeDamage { get; private set; }
	public float FragGrenadeForce { get; private set; }
	public float PlayerGrenadeDelay { get; private set; }
	public float EnemyGrenadeDelay { get; private set; }
	//difficulty
	private float _diffCoefEasy;
	private float _diffCoefVeteran;
	private float _diffCoefExpert;

	public float InGameMessageTimeSec { get; private set; }
	//rewards
	public float BaseRewardWinSC { get; private set; }
	public float BaseRewardWinXP { get; private set; }
	public float BaseRewardLoseSC { get; private set; }
	public float BaseTimeBonusSC { get; private set; }
	/// <summary>
	/// Filled from the tag baseStealthBonusXP, not baseStealthXP, so search the XML by that longer
	/// tag name when tracing this value.
	/// </summary>
	public float BaseStealthXP { get; private set; }
	//headshot
	public float HeadShotCoef { get; private set; }
	//sound coefs (for fade effect)
	public float SoundQuietMultiplier { get; private set; }
	public float SoundQuietFadeTime { get; private set; }

	//Loading Instructions Display Time
	public float loadingInstructionDisplayTime { get; private set; }
	public float playerDeathSoundHighlightedCoeff { get; private set; }
	/// <summary>
	/// Read from the tag minLevelToShowPlayhaven, which uses a lowercase h unlike this property
	/// name.
	/// </summary>
	public int MinLevelToShowPlayHaven { get; private set; }
	
	/// <summary>
	/// Read with ReadInt, so the XML value must be a whole number of seconds.
	/// </summary>
	public int BonusMissionCooldownTimerSec { get; private set; }
	public float PlayerGrenadeStunTimeSec { get; private set; }

	// Preloader
	public float RecommendedWeaponChance { get; private set; }

	// ScoreHistory
	public float ScoreThrowKnifeKill { get; private set; }
	public float SpecialScoreThrowKnifeKill { get; private set; }
	public float ScoreReactixKill { get; private set; }
	public float SpecialScoreReactixKill { get; private set; }
	public float ScoreFlashbangKill { get; private set; }
	public float SpecialScoreFlashbangKill { get; private set; }
	public float ScoreHeadshotKill { get; private set; }
	public float SpecialScoreHeadshotKill { get; private set; }
	public float ScoreStealthKill { get; private set; }
	public float SpecialScoreStealthKill { get; private set; }
	public float ScoreWaveMultiplier { get; private set; }
	public float SpecialScoreWaveMultiplier { get; private set; }
	public float SpecialScoreMultiKillMultiplier { get; private set; }

	// Scoring and Particular Kills
	public bool SpecialApplyReactixTimeScale { get; private set; }
	public int BonusTargetIndexMin { get; private set; }
	public int SpecialBonusTargetIndexMin { get; private set; }
	public int BonusTargetIndexMax { get; private set; }
	public int SpecialBonusTargetIndexMax { get; private set; }
	public int BonusScoreModifierMax { get; private set; }
	public int SpecialBonusScoreModifierMax { get; private set; }
	public float BonusScoreModifierTime { get; private set; }
	public float SpecialBonusScoreModifierTime { get; private set; }
	public int ReactixDuration { get; private set; }

	// Grenades
	public float InCoverTimerGrenadeSec { get; private set; }
	public float ThrowGrenadeDelaySec { get; private set; }
	public int ThrowGrenadeDeltaFrontMin { get; private set; }
	public int ThrowGrenadeDeltaFrontMax { get; private set; }
	public int LookOutCount { get; private set; }
	public int ThrowGrenadeDamage { get; private set; }
	public int ThrowGrenadeRadius { get; private set; }

	// Player Bullets
	public float GaussGunDistanceFromRay { get; private set; }

	// Mercenaries
	public string ZeroArmorPrefab { get { return "Assets/Inventory/Armor/ArmorZero/ArmorZero.prefab"; } }
	public float OneByOneSpawnPause { get; private set; }
	public float OneByOneSpawnAfterDeathDelay { get; private set; }

	/// <summary>
	/// Only the squared range is kept; the plain throwGrenadeRange value is discarded after
	/// squaring.
	/// </summary>
	public float ThrowGrenadeRangeSqr { get; private set; }
	/// <summary>
	/// Unity calls Awake once when the component is created, and this is the only place the config
	/// is loaded. Any other component that reads these properties must run after this Awake, or it
	/// gets zeros and false.
	/// </summary>
	public void Awake()
	{
		XmlDocument doc = Utils.LoadXMLConfigFromAssetBundleAsXML("CommonConfigs");
		
		// The XmlDocument indexer returns the first child element named commonConfigs, or null if
		// there is none. Every read in LoadData starts from this node.
		var commonConfig = doc["commonConfigs"];

		LoadData(commonConfig);
	}

	/// <summary>
	/// Maps the three configured difficulties to their coefficients from the XML.
	/// </summary>
	public float GetDifficultyCoef(Difficulty.Type diff)
	{
		switch (diff)
		{
			case Difficulty.Type.Easy:
				return _diffCoefEasy;
			case Difficulty.Type.Veteran:
				return _diffCoefVeteran;
			case Difficulty.Type.Expert:
				return _diffCoefExpert;
			// Any other Difficulty.Type value gets a neutral factor of 1 instead of a configured
			// coefficient.
			default: return 1;
		}
	}

	/// <summary>
	/// Reads every tuning value from the children of the root node. Each read stands alone, so the
	/// order of the statements does not matter, except that the squared grenade range uses its own
	/// local. Most tag names are the property name with a lowercase first letter. The exceptions
	/// are baseStealthBonusXP and minLevelToShowPlayhaven.
	/// </summary>
	private void LoadData(XmlNode node)
	{
		// player
		PlayerHitPointThreshold = ReadFloat(node, "playerHitPointThreshold");
		PlayerAccuracyCoef = ReadFloat(node, "playerAccuracyCoef");
		OutOfRangeDropCoef = ReadFloat(node, "outOfRangeDropCoef");
		FrontResetTimeSec = ReadFloat(node, "frontResetTimeSec");
		AlertCameraSpeed = ReadFloat(node, "alertCameraSpeed");
		ObjectiveCameraSpeed = ReadFloat(node, "objectiveCameraSpeed");

		// guards
		GuardIdleStartCountNear = ReadInt(node, "guardIdleStartCountNear");
		GuardIdleMeleeCountNear = ReadInt(node, "guardIdleMeleeCountNear");
		GuardIdleStartCountFar = ReadInt(node, "guardIdleStartCountFar");
		GuardIdleMeleeCountFar = ReadInt(node, "guardIdleMeleeCountFar");
		SimultaneouslyFireCount = ReadInt(node, "simultaneouslyFireCount");

		// melee
		MeleeKillDistance = ReadFloat(node, "meleeKillDistance");
		MeleeFailPlayerDamage = ReadInt(node, "meleeFailPlayerDamage");

		// camera
		CameraIntroTextTimeSec = ReadFloat(node, "cameraIntroTextTimeSec");
		CameraIntroFlyTimeSec = ReadFloat(node, "cameraIntroFlyTimeSec");
		CameraIntroTimerButtonSec = ReadFloat(node, "cameraIntroTimerButtonSec");
		CameraAlertFovCoef = ReadFloat(node, "cameraAlertFovCoef");
		CameraAlertFovTime = ReadFloat(node, "cameraAlertFovTime");

		// bullets
		BulletCameraSpeed = ReadFloat(node, "bulletCameraSpeed");
		BulletCameraDistToEnemy = ReadFloat(node, "bulletCameraDistToEnemy");
		SlowModeTimeCoef = ReadFloat(node, "slowModeTimeCoef");
		FragGrenadeRadius = ReadFloat(node, "fragGrenadeRadius");
		FragGrenadeDamage = ReadFloat(node, "fragGrenadeDamage");
		FragGrenadeForce = ReadFloat(node, "fragGrenadeForce");
		PlayerGrenadeDelay = ReadFloat(node, "playerGrenadeDelay");
		EnemyGrenadeDelay = ReadFloat(node, "enemyGrenadeDelay");

		// difficulty
		_diffCoefEasy = ReadFloat(node, "diffCoefEasy");
		_diffCoefVeteran = ReadFloat(node, "diffCoefVeteran");
		_diffCoefExpert = ReadFloat(node, "diffCoefExpert");

		//game messages
		InGameMessageTimeSec = ReadFloat(node, "inGameMessageTimeSec");

		//rewards
		BaseRewardWinSC = ReadFloat(node, "baseRewardWinSC");
		BaseRewardWinXP = ReadFloat(node, "baseRewardWinXP");
		BaseRewardLoseSC = ReadFloat(node, "baseRewardLoseSC");
		BaseTimeBonusSC = ReadFloat(node, "baseTimeBonusSC");
		// The tag name here carries an extra Bonus compared with the property it fills.
		BaseStealthXP = ReadFloat(node, "baseStealthBonusXP");
		//headshot
		HeadShotCoef = ReadFloat(node, "headShotCoef");
		//sound coefs (for fade effect)
		SoundQuietMultiplier = ReadFloat(node, "soundQuietMultiplier");
		SoundQuietFadeTime = ReadFloat(node, "soundQuietFadeTime");

		//Loading Instructions Display Time
		loadingInstructionDisplayTime = ReadFloat(node, "loadingInstructionDisplayTime");
		playerDeathSoundHighlightedCoeff = ReadFloat(node, "playerDeathSoundHighlightedCoeff");
		MinLevelToShowPlayHaven = ReadInt(node, "minLevelToShowPlayhaven");

		// This is an int property, so the value goes through ReadInt even though it is a duration
		// in seconds.
		BonusMissionCooldownTimerSec = ReadInt(node, "bonusMissionCooldownTimerSec");
		PlayerGrenadeStunTimeSec = ReadFloat(node, "playerGrenadeStunTimeSec");

		// Preloader
		RecommendedWeaponChance = ReadFloat(node, "recommendedWeaponChance");

		// ScoreHistory
		ScoreThrowKnifeKill = ReadFloat(node, "scoreThrowKnifeKill");
		SpecialScoreThrowKnifeKill = ReadFloat(node, "specialScoreThrowKnifeKill");
		ScoreReactixKill = ReadFloat(node, "scoreReactixKill");
		SpecialScoreReactixKill = ReadFloat(node, "specialScoreReactixKill");
		ScoreFlashbangKill = ReadFloat(node, "scoreFlashbangKill");
		SpecialScoreFlashbangKill = ReadFloat(node, "specialScoreFlashbangKill");
		ScoreHeadshotKill = ReadFloat(node, "scoreHeadshotKill");
		SpecialScoreHeadshotKill = ReadFloat(node, "specialScoreHeadshotKill");
		ScoreStealthKill = ReadFloat(node, "scoreStealthKill");
		SpecialScoreStealthKill = ReadFloat(node, "specialScoreStealthKill");
		ScoreWaveMultiplier = ReadFloat(node, "scoreWaveMultiplier");
		SpecialScoreWaveMultiplier = ReadFloat(node, "specialScoreWaveMultiplier");
		SpecialScoreMultiKillMultiplier = ReadFloat(node, "specialScoreMultiKillMultiplier");

		// Scoring and Particular Kills
		SpecialApplyReactixTimeScale = ReadBool(node, "specialApplyReactixTimeScale");
		// Read as an int, so fractional durations cannot be configured.
		ReactixDuration = ReadInt(node, "reactixDuration");
		BonusTargetIndexMin = ReadInt(node, "bonusTargetIndexMin");
		SpecialBonusTargetIndexMin = ReadInt(node, "specialBonusTargetIndexMin");
		BonusTargetIndexMax = ReadInt(node, "bonusTargetIndexMax");
		SpecialBonusTargetIndexMax = ReadInt(node, "specialBonusTargetIndexMax");
		BonusScoreModifierMax = ReadInt(node, "bonusScoreModifierMax");
		SpecialBonusScoreModifierMax = ReadInt(node, "specialBonusScoreModifierMax");
		BonusScoreModifierTime = ReadFloat(node, "bonusScoreModifierTime");
		SpecialBonusScoreModifierTime = ReadFloat(node, "specialBonusScoreModifierTime");

		// Grenades
		InCoverTimerGrenadeSec = ReadFloat(node, "inCoverTimerGrenadeSec");
		ThrowGrenadeDelaySec = ReadFloat(node, "throwGrenadeDelaySec");
		ThrowGrenadeDeltaFrontMin = ReadInt(node, "throwGrenadeDeltaFrontMin");
		ThrowGrenadeDeltaFrontMax = ReadInt(node, "throwGrenadeDeltaFrontMax");
		LookOutCount = ReadInt(node, "lookOutCount");
		ThrowGrenadeDamage = ReadInt(node, "throwGrenadeDamage");
		ThrowGrenadeRadius = ReadInt(node, "throwGrenadeRadius");

		// Player Bullets
		GaussGunDistanceFromRay = ReadFloat(node, "gaussGunDistanceFromRay");

		// Squares the configured range before storing it. For example, a range of 8 is stored as
		// 64, which is meant to be compared against squared distances rather than plain distances.
		float val = ReadFloat(node, "throwGrenadeRange");
		ThrowGrenadeRangeSqr = val * val;

		// Mercenaries
		OneByOneSpawnPause = ReadFloat(node, "oneByOneSpawnPause");
		OneByOneSpawnAfterDeathDelay = ReadFloat(node, "oneByOneSpawnAfterDeathDelay");
	}

	/// <summary>
	/// Finds the child tag named tagName under node and parses its value attribute as a float.
	/// ReadInt and ReadBool follow the same pattern, so every entry in the XML takes the form of a
	/// tag carrying a value attribute.
	/// </summary>
	private float ReadFloat(XmlNode node, string tagName)
	{
		return XmlHelper.GetFloatAttribute(XmlHelper.FindTag(node, tagName), "value");
	}

	/// <summary>
	/// Same lookup as ReadFloat, but parses the value attribute as an int.
	/// </summary>
	private int ReadInt(XmlNode node, string tagName)
	{
		return XmlHelper.GetIntAttribute(XmlHelper.FindTag(node, tagName), "value");
	}

	/// <summary>
	/// Same lookup as ReadFloat, but parses the value attribute as a bool; it is used only for
	/// specialApplyReactixTimeScale.
	/// </summary>
	private bool ReadBool(XmlNode node, string tagName)
	{
		return XmlHelper.GetBoolAttribute(XmlHelper.FindTag(node, tagName), "value");
	}
}
