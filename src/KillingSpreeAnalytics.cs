/*
 * Fans each endless-mode analytics event out to both the Flurry and the Kontagent wrapper, so
 * callers log once and both receive it. Completed and failed stages share one Kontagent method
 * chosen by a flag, and bonus-target and social events pass their Kontagent event name from here.
 * The bonus type and failure reason reach only the Flurry side, and the store, continue and
 * unlock-all calls go only to Flurry.
 */
using UnityEngine;

public static class KillingSpreeAnalytics
{
	public static void LogCollectExclusiveWeapon(){
		KillingSpreeAnalyticsFlurry.LogCollectExclusiveWeapon();
		KillingSpreeAnalyticsKontagent.LogCollectExclusiveWeapon();
	}
	
	public static void LogBonusTargetAppearance()
	{
		KillingSpreeAnalyticsFlurry.LogBonusTargetAppearance();
		KillingSpreeAnalyticsKontagent.LogBonusTarget("KS_BONUS_TARGET_APPEARANCE");
	}
	
	public static void LogBonusTargetKilled(KillingSpreeBonusesManager.Type type)
	{
		KillingSpreeAnalyticsFlurry.LogBonusTargetKilled(type);
		KillingSpreeAnalyticsKontagent.LogBonusTarget("KS_BONUS_TARGET_KILL");
	}
	
	public static void LogRevive(int price)
	{
		// Both wrappers read the endless mode and stage at call time, so this has to run while the
		// endless mission is still the active one.
		KillingSpreeAnalyticsFlurry.LogRevive(price);
		KillingSpreeAnalyticsKontagent.LogRevive(price);
	}

	public static void LogFacebookSharePressed()
	{
		KillingSpreeAnalyticsFlurry.LogFacebookSharePressed();
		KillingSpreeAnalyticsKontagent.LogSocial("KS_FB_SHARE_PRESSED");
	}
	
	public static void LogFacebookChallengePressed()
	{
		KillingSpreeAnalyticsFlurry.LogFacebookChallengePressed();
		KillingSpreeAnalyticsKontagent.LogSocial("KS_FB_CHALLENGE_PRESSED");
	}
	
	public static void LogGamecenterChallengePressed()
	{
		KillingSpreeAnalyticsFlurry.LogGamecenterChallengePressed();
		KillingSpreeAnalyticsKontagent.LogSocial("KS_GC_CHALLENGE_PRESSED");
	}
	
	public static void LogStageStarted()
	{
		KillingSpreeAnalyticsFlurry.LogStageStarted();
		KillingSpreeAnalyticsKontagent.LogStageStarted();
	}
	
	public static void LogStageCompleted()
	{
		KillingSpreeAnalyticsFlurry.LogStageCompleted();
		KillingSpreeAnalyticsKontagent.LogStageCompletedOrFailed(true);
	}
	
	public static void LogStageFailed(string failureReason)
	{
		KillingSpreeAnalyticsFlurry.LogStageFailed(failureReason);
		KillingSpreeAnalyticsKontagent.LogStageCompletedOrFailed(false);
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
