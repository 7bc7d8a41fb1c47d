/// <summary>
/// Sends endless-mode events to KontagentHelper, mostly with the endless mode name and current
/// stage from AnalyticsUtils next to the player level. The last three methods send nothing to
/// Kontagent and forward to the Flurry wrapper instead.
/// </summary>
public static class KillingSpreeAnalyticsKontagent
{
	public static void LogCollectExclusiveWeapon()
	{
		KontagentHelper.LogEvent("COMBINED", "KS_GUN", null, AnalyticsUtils.PlayerLevel);
	}
	
	public static void LogBonusTarget(string eventName)
	{
		// The stage goes in the subject slot and the mode name in the third slot.
		KontagentHelper.LogEvent(AnalyticsUtils.GetEndlessStageString(), eventName, AnalyticsUtils.GetEndlessModeString(), AnalyticsUtils.PlayerLevel);
	}
	
	public static void LogRevive(int price)
	{
		// The price string is the subject, and the mode and stage fill the third and fourth slots,
		// which pushes the player level to fifth place.
		KontagentHelper.LogEvent(price.ToString(), "KS_REVIVE", AnalyticsUtils.GetEndlessModeString(), AnalyticsUtils.GetEndlessStageString(), AnalyticsUtils.PlayerLevel);
	}
	
	public static void LogSocial(string eventName)
	{
		// Social events take the stage with fromOld set to true, while every other method here
		// passes no argument and gets the false variant.
		KontagentHelper.LogEvent(AnalyticsUtils.GetEndlessStageString(true), eventName, AnalyticsUtils.GetEndlessModeString(), AnalyticsUtils.PlayerLevel);
	}

	public static void LogStageStarted()
	{
		KontagentHelper.LogEvent("STARTED", "KS_START", AnalyticsUtils.GetEndlessModeString(), AnalyticsUtils.GetEndlessStageString(), AnalyticsUtils.PlayerLevel);
	}
	
	public static void LogStageCompletedOrFailed(bool completed)
	{
		KontagentHelper.LogEvent(completed ? "COMPLETE" : "FAILED", "KS_PLAY", AnalyticsUtils.GetEndlessModeString(), AnalyticsUtils.GetEndlessStageString(), AnalyticsUtils.PlayerLevel);
	}

	public static void LogStoreButtonPressed()
	{
		KillingSpreeAnalyticsFlurry.LogStoreButtonPressed();
	}

	public static void LogContinueButtonPressed()
	{
		KillingSpreeAnalyticsFlurry.LogContinueButtonPressed();
	}

	public static void LogUnlockAllModesPressed(bool success)
	{
		KillingSpreeAnalyticsFlurry.LogUnlockAllModesPressed(success);
	}
}
