/*
 * Builds Flurry events for endless mode from layered object dictionaries: player level first, then
 * mode and stage, then the equipped weapons, with event-specific keys added on top. Each helper
 * returns a new dictionary, so keys added for one event never leak into another. The keys in each
 * layer and the extra keys differ, so none of the Add calls meets a duplicate.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class that gathers together all analytics events, related to killing spree mode.
/// </summary>
public static class KillingSpreeAnalyticsFlurry
{
	public static void LogCollectExclusiveWeapon()
	{
		AnalyticsFlurry.LogEvent("KILLING_SPREE_ALL_REWARD_RECIEVED", GetPlayerLevelDict());
	}

	public static void LogBonusTargetAppearance()
	{
		AnalyticsFlurry.LogEvent("KILLING_SPREE_BONUS_TARGET_APPEARANCE", GetBaseInfoDict());
	}

	public static void LogBonusTargetKilled(KillingSpreeBonusesManager.Type type)
	{
		Dictionary<string, object> data = GetBaseInfoDict ();
		data.Add ("Bonus", type.ToString ());

		AnalyticsFlurry.LogEvent("KILLING_SPREE_BONUS_TARGET_KILL", data);
	}

	public static void LogRevive(int price)
	{
		Dictionary<string, object> data = GetBaseInfoDict ();
		data.Add ("Price", price);
		// Sends the current hard currency plus the revive price; a balance of 40 and a price of 10
		// give 50.
		data.Add ("Current HC", Singleton.Player.HardCurrency + price);

		AnalyticsFlurry.LogEvent("KILLING_SPREE_REVIVE", data);
	}

	public static void LogFacebookSharePressed()
	{
		AnalyticsFlurry.LogEvent("KILLING_SPREE_FACEBOOK_SHARE_PRESSED", GetBaseInfoDict());
	}

	public static void LogFacebookChallengePressed()
	{
		AnalyticsFlurry.LogEvent("KILLING_SPREE_FACEBOOK_CHALLENGE_PRESSED", GetBaseInfoDict());
	}

	public static void LogGamecenterChallengePressed()
	{
		AnalyticsFlurry.LogEvent("KILLING_SPREE_GAMECENTER_CHALLENGE_PRESSED", GetBaseInfoDict());
	}
	
	public static void LogStageStarted()
	{
		AnalyticsFlurry.LogEvent("KILLING_SPREE_STAGE_STARTED", GetBaseInfoWithWeaponsDict());
	}
	
	public static void LogStageCompleted()
	{
		Dictionary<string, object> data = GetBaseInfoWithWeaponsDict ();
		// The reward is the soft currency from killed waves as reported by World.UnitScore.
		data.Add ("SC reward", World.UnitScore.GetKilledWavesSC ());
		
		AnalyticsFlurry.LogEvent("KILLING_SPREE_STAGE_COMPLETED", data);
	}
	
	public static void LogStageFailed(string failureReason)
	{
		Dictionary<string, object> data = GetBaseInfoWithWeaponsDict ();
		data.Add ("Reason for Failure", failureReason);
		
		AnalyticsFlurry.LogEvent("KILLING_SPREE_STAGE_FAILED", data);
	}

	public static void LogStoreButtonPressed()
	{
		Dictionary<string, object> data = GetBaseInfoDict ();
		data.Add ("Current HC", Singleton.Player.HardCurrency);

		AnalyticsFlurry.LogEvent("KILLING_SPREE_SUCCSESS_PRESS_STORE", data);
	}

	public static void LogContinueButtonPressed()
	{
		Dictionary<string, object> data = GetBaseInfoDict ();
		data.Add ("Current HC", Singleton.Player.HardCurrency);

		AnalyticsFlurry.LogEvent("KILLING_SPREE_SUCCSESS_PRESS_CONTINUE", data);
	}

	public static void LogUnlockAllModesPressed(bool success)
	{
		// Only the level layer is used here, so this event reads no mission or endless state.
		Dictionary<string, object> data = GetPlayerLevelDict ();
		data.Add ("Current HC", Singleton.Player.HardCurrency);
		data.Add ("Purchase", success);

		AnalyticsFlurry.LogEvent("KILLING_SPREE_UNLOCK_ALL", data);
	}

	private static Dictionary<string, object> GetPlayerLevelDict()
	{
		Dictionary<string,object> res = new Dictionary<string, object> ();
		
		res.Add ("Player Level", Singleton.Player.Level);
		
		return res;
	}
	
	private static Dictionary<string, object> GetBaseInfoDict()
	{
		Dictionary<string, object> res = GetPlayerLevelDict ();
		
		res.Add ("Mode", AnalyticsUtils.GetEndlessModeString ());
		// The stage comes from the non-fromOld variant and is 1-based.
		res.Add ("Stage", AnalyticsUtils.GetEndlessStageString ());
		
		return res;
	}

	private static Dictionary<string, object> GetBaseInfoWithWeaponsDict()
	{
		Dictionary<string, object> res = GetBaseInfoDict ();
		
		res.Add ("Primary weapon", AnalyticsUtils.GetPrimaryWeaponName ());
		res.Add ("Secondary weapon", AnalyticsUtils.GetSecondaryWeaponName ());
		
		return res;
	}
}
