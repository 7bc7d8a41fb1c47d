/*
 * Turns game events into KontagentHelper.LogEvent calls built from a few positional slots: a
 * subject string, an event category, an optional subtype, a number that is usually
 * AnalyticsUtils.PlayerLevel, an optional value and an optional string dictionary of extra data.
 * State such as the active mission, difficulty, weapons and the last mission played is read
 * through AnalyticsUtils, so most methods need the game singletons to exist when they run.
 * Mission-scoped methods choose between mission and endless-mode reporting by whether the active
 * mission ID parses as an integer.
 */
#define KONTAGENT_ENABLED
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Kontagent analytics wrapper class.
/// </summary>
public static class AnalyticsKontagent
{
	public static void LogGameRestart ()
	{
		KontagentHelper.LogEvent("RESTARTED", "GAME", null, AnalyticsUtils.PlayerLevel);
	}
	
	public static void LogMissionEvent(string eventName)
	{
		// GetMissionIDAsInt gives -1 when the active mission ID is not a plain integer, and such
		// play is not logged by this method.
		int missionAsNum = AnalyticsUtils.GetMissionIDAsInt();
		
		// Log events for missions only
		if (missionAsNum < 0)
		{
			return;
		}
		
		Dictionary<string, string> data = new Dictionary<string, string>
		{
			{"primary_weapon", AnalyticsUtils.GetPrimaryWeaponName()},
			{"secondary_weapon", AnalyticsUtils.GetSecondaryWeaponName()},
		};
		
		// Difficulty goes in the subject slot and the mission number in the number slot, so these
		// events are keyed by mission rather than by player level.
		KontagentHelper.LogEvent(AnalyticsUtils.GetMissionDifficulty(), eventName, null, missionAsNum, null, data);
	}
	
	public static void LogChallengeEvent(string eventName, Challenge challenge)
	{
		KontagentHelper.LogEvent(challenge.Name, "CHALLENGE", eventName, AnalyticsUtils.PlayerLevel, null, null);
	}

	public static void LogFreeGiftShowedEvent(int showsCount)
	{
		// The number slot carries the show count here instead of the player level.
		KontagentHelper.LogEvent("SHOWED", "FREE_GIFT", null, showsCount);
	}
	
	public static void LogFreeGiftClickedEvent()
	{
		KontagentHelper.LogEvent("CLICKED", "FREE_GIFT", null, AnalyticsUtils.PlayerLevel);
	}
				       
	public static void LogFreeGiftCompletedEvent(string IAP_id)
	{
		KontagentHelper.LogEvent(IAP_id, "FREE_GIFT", "COMPLETED", AnalyticsUtils.PlayerLevel);
	}

	public static void LogPushNotification(string pushTokenID)
	{
		KontagentHelper.LogEvent("ID", "PUSH_TOKEN", null, AnalyticsUtils.PlayerLevel, null, new Dictionary<string, string>{{"id", pushTokenID},});
	}

	public static void LogCurrencySink(InventoryShopItem item)
	{
		// Only the exact string "hard" maps to HC; any other currency value is reported as SC.
		string currency = (item.currency.Equals("hard")? "HC": "SC");

		// The price is negated so a sink shows as a negative amount under SINK_SOURCE, while
		// LogCurrencyAdded sends positive amounts to the same category.
		KontagentHelper.LogEvent("Sink",
		                         "SINK_SOURCE",
		                         currency,
		                         AnalyticsUtils.PlayerLevel,
		                         -item.price,
		                         new Dictionary<string, string>{{"item", item.NameId},});

	}

	public static void LogIAP(string eventName, CurrencyShopItem item, bool? inGame = null) 
	{
		Dictionary<string, string> data = null;

		// inGame is tri-state: null sends no extra data, true tags the purchase with place "game",
		// false with place "store".
		if (inGame != null)
		{
			data = new Dictionary<string, string> { { "place", inGame.Value ? "game" : "store" }, };
		}

		// The value slot gets the price in hundredths from GetItemPriceUSD.
		KontagentHelper.LogEvent(item.nameId, "Economy", eventName, AnalyticsUtils.PlayerLevel, GetItemPriceUSD(item), data);
	}

	public static void LogConsumableItemPurchased(InventoryShopItem item)
	{
		string currency = (item.currency.Equals("hard")? "HC": "SC");

		// The extra data holds only the last mission saved by
		// AnalyticsUtils.SaveLastMissionPlayed, or an empty string if none was saved.
		KontagentHelper.LogEvent(item.NameId,
		                         currency + "_CONSUMABLE_PURCHASED",
		                         item.ShortClassName,
		                         AnalyticsUtils.PlayerLevel,
		                         item.price,
		                         AnalyticsUtils.GetLastMissionData());
	}
	
	public static void LogWeaponItemPurchased(WeaponShopItem item)
	{
		string currency = (item.currency.Equals("hard")? "HC": "SC");
		
		KontagentHelper.LogEvent(item.NameId,
		                         currency + "_WEAPON_PURCHASED",
		                         item.ShortClassName,
		                         AnalyticsUtils.PlayerLevel,
		                         item.price,
		                         AnalyticsUtils.GetLastMissionData());
	}
	
	public static void LogUpgradeItemPurchased(WeaponUpgradeShopItem item)
	{
		string currency = (item.currency.Equals("hard")? "HC": "SC");

		// Unlike the other purchase events, the third slot holds the upgraded weapon's NameId
		// rather than the item's class name.
		KontagentHelper.LogEvent(item.NameId,
		                         currency + "_UPGRADE_PURCHASED",
		                         item.Weapon.NameId,
		                         AnalyticsUtils.PlayerLevel,
		                         item.price,
		                         AnalyticsUtils.GetLastMissionData());
	}

	public static void LogTutorialStep(string stepName)
	{
		KontagentHelper.LogEvent(stepName, "TUTORIAL_STEP_COMPLETED", null, AnalyticsUtils.PlayerLevel);
	}

	public static void LogLevelAchieved ()
	{
		KontagentHelper.LogEvent(AnalyticsUtils.PlayerLevel.ToString(), "LEVEL_UP", null, AnalyticsUtils.PlayerLevel);
	}

	public static void LogItemUsed(string itemName)
	{
		int missionID = AnalyticsUtils.GetMissionIDAsInt();

		// A numeric mission logs an in-mission action keyed by difficulty and mission number;
		// otherwise it logs an endless action with the mode name and the 1-based current stage.
		if (missionID >= 0)
		{
			KontagentHelper.LogEvent(AnalyticsUtils.GetMissionDifficulty(),
			                         "IN_MISSION_ACTION",
			                         itemName,
			                         missionID);
		}
		else
		{
			KontagentHelper.LogEvent(AnalyticsUtils.GetEndlessModeString(),
			                         "IN_KS_ACTION",
			                         itemName,
			                         AnalyticsUtils.GetEndlessStageInt(false));
		}
	}
	
	public static void LogPlayerLeavedBankAfterAdd(string previousScreenName)
	{
		KontagentHelper.LogEvent("EXIT", "ADD_CURRENCY", previousScreenName, AnalyticsUtils.PlayerLevel);
	}
	
	public static void LogPlayerBoughtIAPAfterAdd(string previousScreenName, CurrencyShopItem item)
	{
		KontagentHelper.LogEvent("IAP CLICKED", "ADD_CURRENCY", previousScreenName, AnalyticsUtils.PlayerLevel, null, new Dictionary<string, string>{{"item", item.nameId},});
	}

	public static void LogCurrencyAdded(bool isHardCurrency, Player.CurrencySource currencySource, int amount, object sender)
	{
		// A None source logs nothing at all.
		if (currencySource == Player.CurrencySource.None)
		{
			return;
		}

		// Hard currency earned in game is tagged HC_GAME, which keeps it apart from the HC_TAPJOY
		// amounts LogTapJoyPointsReceived sends to the same SINK_SOURCE category.
		string currency = "SC";

		if (isHardCurrency)
		{
			currency = "HC_GAME";
		}

		// Every event carries its source name; the switch adds one context key for four sources,
		// and all other sources send only the source.
		Dictionary<string, string> additionalData = new Dictionary<string, string> { { "source", currencySource.ToString() } };

		switch (currencySource)
		{
			case Player.CurrencySource.MissionReward:
				additionalData.Add("mission", AnalyticsUtils.GetMissionID());
				break;

			case Player.CurrencySource.LevelUpReward:
				additionalData.Add("level", AnalyticsUtils.PlayerLevel.ToString());
				break;

			case Player.CurrencySource.Challenge:
				// For challenge rewards the sender has to be the Challenge that paid out, because
				// its Name is read straight away.
				Challenge challenge = sender as Challenge;
				additionalData.Add("challenge", challenge.Name);
				break;

			case Player.CurrencySource.KillingSpree:
				// stage_number is the raw GetProgress value without the +1 that GetEndlessStageInt
				// adds, so progress 2 is sent here as "2" while other endless events report stage
				// 3.
				EndLessMissionType killingSpreeMode = Singleton.Objective.ActiveMissionForResult.EndlessType;
				int stageNumber = Singleton.MissionManager.EndLessManager.GetProgress(killingSpreeMode);
				additionalData.Add("stage_number", stageNumber.ToString());
				break;
		}

		KontagentHelper.LogEvent("Source",
		                         "SINK_SOURCE",
		                         currency,
		                         AnalyticsUtils.PlayerLevel,
		                         amount,
		                         additionalData);
	}
	
	public static void LogStoreFilterSelected(string categoryName)
	{
		KontagentHelper.LogEvent(categoryName, "STORE_FILTER", null, AnalyticsUtils.PlayerLevel);
	}

	public static void LogTapJoyPointsReceived(int hcAmount)
	{
		KontagentHelper.LogEvent("Source", "SINK_SOURCE", "HC_TAPJOY", AnalyticsUtils.PlayerLevel, hcAmount, null);
	}

	public static void LogIngameStoreMeleePurchased(InventoryShopItem item)
	{
		KontagentHelper.LogEvent(item.NameId, "INGAME_MELEE_PURCHASE", item.ShortClassName, AnalyticsUtils.PlayerLevel, item.price);
	}

	public static void LogIngameStoreConsumablePurchased(InventoryShopItem item)
	{
		int missionID = AnalyticsUtils.GetMissionIDAsInt();

		// The number slot holds the mission number during a mission, or the 1-based endless stage
		// otherwise, with the price in the value slot.
		if (missionID >= 0)
		{
			KontagentHelper.LogEvent(item.NameId, "IN_MISSION_PURCHASE", item.ShortClassName, missionID, item.price);
		}
		else
		{
			KontagentHelper.LogEvent(item.NameId, "IN_KS_PURCHASE", item.ShortClassName, AnalyticsUtils.GetEndlessStageInt(false), item.price);
		}
	}

	public static void LogWeaponRecommended(string itemName, bool purchased)
	{
		KontagentHelper.LogEvent(itemName, "WEAPON_RECOMMENDED", purchased ? "PURCHASED" : "NOT PURCHASED", AnalyticsUtils.PlayerLevel);
	}

	public static void LogSocialAtHomeScreen(string eventName, string socialType)
	{
		KontagentHelper.LogEvent(eventName, "HOMESCREEN", socialType, AnalyticsUtils.PlayerLevel);
	}

	public static void LevelUpFacebookSharePressed()
	{
		KontagentHelper.LogEvent("LEVELUP", "LEVEL_UP_FB_SHARE_PRESSED", null, AnalyticsUtils.PlayerLevel);
	}

	public static void ChallengeCompleteFacebookSharePressed(string challengeName)
	{
		KontagentHelper.LogEvent(challengeName, "CHAL_CMPLT_FB_SHARE_PRESSED", null, AnalyticsUtils.PlayerLevel);
	}

	public static void LogCompareStore(string eventName, string weaponName)
	{
		KontagentHelper.LogEvent(weaponName, eventName, null, AnalyticsUtils.PlayerLevel);
	}

	public static void LogMoneySpent(CurrencyShopItem item)
	{
		// The same hundredths value is sent twice: once as a monetization event and once to
		// RevenueTracking.
		KontagentHelper.LogEvent("monetization_transaction", "Monetization", "Transaction", AnalyticsUtils.PlayerLevel, GetItemPriceUSD(item));
		KontagentHelper.RevenueTracking(GetItemPriceUSD(item));
	}

	public static void LogABTestingDownloaded()
	{
		KontagentHelper.LogEvent(Zenmetor.DynamicContentPipeline.DynamicContent.ABTestingResolution.VariantId,
		                         "AB_TESTING", null, AnalyticsUtils.PlayerLevel);
	}

	/// <summary>
	/// Multiplies the default price by 100 and casts to int, which drops any remaining fraction
	/// toward zero; a price of 2.50 becomes 250.
	/// </summary>
	public static int GetItemPriceUSD (CurrencyShopItem item)
	{
		return (int)(item.defaultPrice.Value * 100);
	}
}
