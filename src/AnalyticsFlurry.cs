/*
 * Turns game events into Flurry events. Each public method builds a string-keyed Dictionary of
 * fields, mostly from AnalyticsUtils and Singleton.Player as they stand at call time, and passes
 * it with an event name to LogEvent, which forwards both to FlurryCache.LogEvent. Private helpers
 * return a new base dictionary on every call, so each caller can Add its own keys without touching
 * another event's payload. Shop purchases go through CombineMessage, which sends each purchase
 * twice: once under an item-specific event name and once under the generic name with the item as a
 * field. The class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AnalyticsFlurry {
    /// <summary>
    /// Single path to FlurryCache. Every event built in this class, and the inline ones built in
    /// Analytics, pass through here.
    /// </summary>
    public static void LogEvent(string eventName, Dictionary<string, object> data) {
        FlurryCache.LogEvent(eventName, data);
    }

    public static void LogGameRestart() {
        LogEvent("GAME_RESTARTED", new Dictionary<string, object>());
    }

    // Common mission data logged for most events
    private static Dictionary<string, object> GetMissionData() {
        // Callers cannot add these four keys again, because Dictionary.Add throws
        // ArgumentException on a duplicate key; event-specific fields must use other names.
        var dict = new Dictionary<string, object> {
            { "Mission name"  , AnalyticsUtils.GetMissionString() },
            { "Primary weapon"  , AnalyticsUtils.GetPrimaryWeaponName() },
            { "Secondary weapon"  , AnalyticsUtils.GetSecondaryWeaponName() },
            { "Player Level"  , AnalyticsUtils.PlayerLevel }
        };

        return dict;
    }

    #region MissionEvents
    public static void LogMissionStart(int startPosition) {
        var missionData = GetMissionData();
        // Adds the start position as a fifth field alongside the four mission keys.
        missionData.Add("Mission start sreen position", startPosition);

        LogEvent("MISSION_STARTED", missionData);
    }

    public static void LogMissionCompletedEvent() {
        var missionData = GetMissionData();
        // Payout is added as the string AnalyticsUtils builds, not as a number.
        missionData.Add("Mission payout", AnalyticsUtils.GetMissionPayoutString());
        LogEvent("MISSION_COMPLETED", missionData);
    }

    public static void LogMissionFailed(string failureReason) {
        var missionData = GetMissionData();
        missionData.Add("Reason for Failure", failureReason);

        LogEvent("MISSION_FAILED", missionData);
    }
    #endregion

    #region Challenges
    private static Dictionary<string, object> GetChallengeData(Challenge challenge) {
        // Enum.GetName turns the difficulty value into its declared member name. For a value not
        // defined in EDifficulty it returns null, which would then be logged as the field value.
        var difficultyName = Enum.GetName(typeof(Challenge.EDifficulty), challenge.Difficulty);

        var dict = new Dictionary<string, object> {
            { "Name"  , challenge.Name },
            { "Difficulty"  , difficultyName },
            { "Player Level"  , Singleton.Player.Level }
        };

        return dict;
    }

    public static void LogChallengeUnlocked(Challenge challenge) {
        LogEvent("CHALLENGE_UNLOCKED", GetChallengeData(challenge));
    }

    public static void LogChallengeCompleted(Challenge challenge) {
        // Mission and weapon fields are added one by one instead of merging GetMissionData. That
        // helper's Player Level key is already present here and would make Add throw.
        var data = GetChallengeData(challenge);
        data.Add("Mission name", AnalyticsUtils.GetMissionString());
        data.Add("Primary weapon", AnalyticsUtils.GetPrimaryWeaponName());
        data.Add("Secondary weapon", AnalyticsUtils.GetSecondaryWeaponName());
        data.Add("Consumable", Singleton.Player.GetConsumableString());

        LogEvent("CHALLENGE_COMPLETED", data);
    }
    #endregion
    #region Free Gift
    private static Dictionary<string, object> GetGiftData() {
        var dict = new Dictionary<string, object> {
            { "Player Level"  , AnalyticsUtils.PlayerLevel },
        };

        return dict;
    }

    /// <summary>
    /// The count arrives as a string; Analytics.LogFreeGiftInfoShowed converts it from an int.
    /// </summary>
    public static void LogFreeGiftInfoShowed(string ShowsCount) {
        var data = GetGiftData();
        data.Add("Number of shows", ShowsCount);
        LogEvent("FREE_GIFT_SHOWED", data);
    }

    public static void LogFreeGiftGetNowTapped() {
        LogEvent("FREE_GIFT_CLICKED", GetGiftData());
    }

    public static void LogFreeGiftCompleted(string IAP_Id) {
        var data = GetGiftData();
        data.Add("IAP nameId", IAP_Id);
        LogEvent("FREE_GIFT_COMPLETED", data);
    }
    #endregion

    #region Push Notifications
    public static void LogPushNotification(string pushTokenID) {
        var dict = new Dictionary<string, object> {
            { "info" , pushTokenID }
        };

        LogEvent("CK2_PUSH_TOKEN", dict);

    }
    #endregion

    #region Money & Currency
    /// <summary>
    /// Price is cast to float and amount to int before logging; nameId, currency and player level
    /// go in as they are. The next four methods all start from this payload.
    /// </summary>
    public static Dictionary<string, object> GetIAPData(CurrencyShopItem item) {
        var dict = new Dictionary<string, object> {
            { "Price"  , (float)item.GetPrice() },
            { "Currency given"  , (int)item.amount },
            { "Item name"  , item.nameId },
            { "Currency"  , item.currency },
            { "Player level"  , Singleton.Player.Level }
        };

        return dict;
    }

    public static void LogIAPBuyClicked(CurrencyShopItem item) {
        LogEvent("IAP_BUY_CLICKED", GetIAPData(item));
    }

    public static void LogIAPCancelled(CurrencyShopItem item) {
        LogEvent("IAP_PURCHASE_CANCELLED", GetIAPData(item));
    }

    public static void LogIAPFailed(CurrencyShopItem item, bool wasInterrupted, bool areParentalSettingsTurnedOn) {
        // Interruption takes precedence: both flags true gives resume_timeout_failed, only
        // parental settings gives parential_settings_on, and neither gives other.
        string reason = "other";
        if (wasInterrupted) {
            reason = "resume_timeout_failed";
        } else if (areParentalSettingsTurnedOn) {
            reason = "parential_settings_on";
        }

        var data = GetIAPData(item);
        data.Add("Reason", reason);

        LogEvent("IAP_FAILED", data);
    }

    public static void LogIAPCompleted(CurrencyShopItem item, bool isInGame) {
        // Same payload either way; isInGame only picks the event name.
        var data = GetIAPData(item);

        if (isInGame) {
            LogEvent("INGAME_STORE_CONSUMABLE_IAP", data);
        } else {
            LogEvent("IAP_COMPLETED", data);
        }
    }


    /// <summary>
    /// Current SC and HC are read when the event is built. Whether they show balances before or
    /// after the purchase depends on when the caller logs it.
    /// </summary>
    private static Dictionary<string, object> GetPurchaseData(InventoryShopItem item) {
        var dict = new Dictionary<string, object> {
            { "Item price"  , item.price },
            { "Item class"  , item.ShortClassName },
            { "Power class"  , item.Power },
            { "Current SC"  , AnalyticsUtils.SC },
            { "Current HC"  , AnalyticsUtils.HC }
        };

        return dict;
    }

    public static void LogConsumablePurchased(InventoryShopItem item) {
        var data = GetPurchaseData(item);

        string currencyType;
        // Only an exact, case-sensitive match of "hard" selects the HC event name. Any other
        // currency string takes the SC name, and a null currency would throw. The durable variant
        // below follows the same rule.
        if (item.currency.Equals("hard")) {
            currencyType = "STORE_HC_CONSUMABLE_PURCHASED";
        } else {
            currencyType = "STORE_SC_CONSUMABLE_PURCHASED";
        }

        CombineMessage(data, currencyType, item.NameId);
    }

    public static void LogDurablePurchased(InventoryShopItem item) {
        var data = GetPurchaseData(item);

        string currencyType;
        if (item.currency.Equals("hard")) {
            currencyType = "STORE_HC_DURABLE_PURCHASED";
        } else {
            currencyType = "STORE_SC_DURABLE_PURCHASED";
        }

        CombineMessage(data, currencyType, item.NameId);
    }

    private static void CombineMessage(Dictionary<string, object> dict, string eventName, string itemName) {
        // Example: eventName STORE_HC_DURABLE_PURCHASED and itemName "Big gun" give
        // STORE_HC_DURABLE_PURCHASED_BIG GUN, which the next line turns into
        // STORE_HC_DURABLE_PURCHASED_BIG_GUN. Only spaces are replaced.
        var combinedMsg = eventName + "_" + itemName.ToUpper();
        combinedMsg = combinedMsg.Replace(' ', '_');
        LogEvent(combinedMsg, dict);

        // A copy is extended so the per-item event's dictionary stays without the Item name key;
        // the generic event then carries the item as a field instead of in its name.
        var newDict = new Dictionary<string, object>(dict);
        newDict.Add("Item name", itemName);
        LogEvent(eventName, newDict);
    }
    #endregion

    #region TutorialLevelComplete
    public static void LogTutorialStep(string stepName) {
        // The step name is stored under the generic info key.
        var eventName = "TUTORIAL_STEP";
        var dict = new Dictionary<string, object> {
            { "info" , stepName }
        };

        LogEvent(eventName, dict);
    }
    #endregion

    #region LevelAchieved
    public static void LogLevelAchieved() {
        var dict = new Dictionary<string, object> {
            { "Player Level"  , AnalyticsUtils.PlayerLevel },
            { "Soft currency"  , AnalyticsUtils.SC },
            { "Hard currency"  , AnalyticsUtils.HC }
        };

        LogEvent("LEVEL_ACHIEVED", dict);
    }
    #endregion

    #region ConsumableUsed
    public static void LogConsumableUsed(string itemName, string itemClass) {
        var dict = new Dictionary<string, object> {
            { "Item name"  , itemName },
            { "Mission name"  , AnalyticsUtils.GetMissionString() },
            { "Item class"  , itemClass }
        };

        LogEvent("CONSUMABLE_USED", dict);
    }
    #endregion

    #region MeleeUsed
    public static void LogMeleeUsed(bool succeeded) {
        var dict = new Dictionary<string, object> {
            { "Weapon name"  , AnalyticsUtils.MeleeWeaponName },
            { "Success"  , succeeded ? 1 : 0 },
            { "Mission name"  , AnalyticsUtils.GetMissionString() },
            { "Player level"  , Singleton.Player.Level }
        };

        LogEvent("MELEE_USED", dict);
    }
    #endregion

    #region SoftCurrencyAdded
    /// <summary>
    /// Shared by the soft and hard currency events, so both carry the same three keys, including
    /// Source of SC, and differ only in event name. The source is recorded as the enum member's
    /// name via ToString.
    /// </summary>
    private static Dictionary<string, object> GetCurrencyAddedInfo(Player.CurrencySource currencySource, int amount) {
        var dict = new Dictionary<string, object> {
            { "Player Level"  , AnalyticsUtils.PlayerLevel},
            { "Added"  , amount },
            { "Source of SC"  , currencySource.ToString()}
        };

        return dict;
    }

    public static void LogSoftCurrencyAdded(Player.CurrencySource currencySource, int amount) {
        LogEvent("SC_EARNED", GetCurrencyAddedInfo(currencySource, amount));
    }

    public static void LogHardCurrencyAdded(Player.CurrencySource currencySource, int amount) {
        LogEvent("HC_Received", GetCurrencyAddedInfo(currencySource, amount));
    }
    #endregion

    #region StoreEvents
    public static void LogStoreFilterSelected(string categoryName) {
        var dict = new Dictionary<string, object> {
            { "Category name"  , categoryName}
        };

        LogEvent("STORE_FILTER", dict);
    }

    public static void LogTapJoyPointsReceived(int hcAmount) {
        var dict = new Dictionary<string, object> {
            { "Player level"  , Singleton.Player.Level},
            { "Hard currency received"  , hcAmount }
        };

        LogEvent("TAPJOY_POINTS_RECEIVED", dict);
    }

    /// <summary>
    /// Insufficient Funds is encoded as 1 or 0, and the mission name is read at call time.
    /// </summary>
    public static void LogIngameStoreMeleePurchased(InventoryShopItem item, bool insufficientFunds) {
        var dict = new Dictionary<string, object> {
            { "Item name"  , item.NameId },
            { "Item price"  , item.price},
            { "Mission name"  , AnalyticsUtils.GetMissionString() },
            { "Insufficient Funds"  , insufficientFunds ? 1 : 0 }
        };

        LogEvent("INGAME_MELEE_PURCHASE", dict);
    }

    public static void LogIngameStoreConsumablePurchased(InventoryShopItem item, bool insufficientFunds) {
        var dict = new Dictionary<string, object> {
            { "Item name"  , item.NameId },
            { "Insufficient Funds"  , insufficientFunds ? 1 : 0 }
        };

        LogEvent("INGAME_STORE_CONSUMABLE_PURCHASED", dict);
    }

    /// <summary>
    /// Price and currency are logged as the strings passed in, next to a bool Purchased flag.
    /// </summary>
    public static void LogWeaponRecommended(string itemName, bool purchased, string itemPrice, string itemCurrency) {
        var dict = new Dictionary<string, object> {
            { "Item name"  , itemName },
            { "Purchased"  , purchased },
            { "Player level"  , AnalyticsUtils.PlayerLevel},
            { "Item price"  , itemPrice },
            { "Item currency"  , itemCurrency },
        };

        LogEvent("WEAPON_RECOMMENDED", dict);
    }
    #endregion

    #region HomeScreen
    /// <summary>
    /// Returns a fresh dictionary each call, so HomeScreenFacebookPressed can add Current HC
    /// without it appearing in the iCloud events.
    /// </summary>
    private static Dictionary<string, object> GetPlayerDict() {
        var dict = new Dictionary<string, object> {
            { "Player Level"  , Singleton.Player.Level}
        };

        return dict;
    }

    public static void HomeScreenFacebookPressed() {
        var dict = GetPlayerDict();
        dict.Add("Current HC", Singleton.Player.HardCurrency);

        LogEvent("HOMESCREEN_FACEBOOK_PRESSED", dict);
    }

    public static void HomeScreenICloudPressed() {
        LogEvent("HOMESCREEN_ICLOUD_PRESSED", GetPlayerDict());
    }

    public static void ICloudSavePressed() {
        LogEvent("ICLOUD_PRESSED_SAVE", GetPlayerDict());
    }

    public static void ICloudLoadPressed() {
        LogEvent("ICLOUD_PRESSED_LOAD", GetPlayerDict());
    }
    #endregion

    #region CompareAndUpgrade
    public static void LogUpgradeButtonPressed(string weaponName) {
        var dict = new Dictionary<string, object> {
            { "Weapon name"  , weaponName}
        };

        LogEvent("STORE_UPGRADE", dict);
    }

    public static void LogBuyButtonFromComparePressed(string purchasedWeaponName) {
        var dict = new Dictionary<string, object> {
            { "Purchased weapon"  , purchasedWeaponName}
        };

        LogEvent("STORE_COMPARE_BUY", dict);
    }

    /// <summary>
    /// Both the upgraded and the compared weapon names are recorded, under separate keys.
    /// </summary>
    public static void LogUpgradeButtonFromComparePressed(string weaponName, string comparedWeaponName) {
        var dict = new Dictionary<string, object> {
            { "Weapon name"  , weaponName},
            { "Compared weapon"  , comparedWeaponName}
        };

        LogEvent("STORE_COMPARE_UPGRADE", dict);
    }
    #endregion
}
