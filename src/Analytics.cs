/*
 * Fans each game event out to analytics back ends. Most methods call a matching method on
 * AnalyticsFlurry and another on AnalyticsKontagent for the same event, while a few report to only
 * one of them. The methods near the end build Flurry field dictionaries inline and pass them
 * straight to AnalyticsFlurry.LogEvent. The class holds no state: every method is static and reads
 * player, mission and stats values from Singleton or AnalyticsUtils at the moment it runs, so what
 * gets reported depends on when the caller invokes it. Mission completion chains into weapon-kill
 * reporting, and consumable use adds a third report during endless special missions.
 */
using System.Collections.Generic;
using UnityEngine;

public class Analytics {
    public static void LogGameRestart() {
        AnalyticsFlurry.LogGameRestart();
        AnalyticsKontagent.LogGameRestart();
    }

    #region Mission events
    /// <summary>
    /// One completion yields three Flurry events: MISSION_COMPLETED, then PRIMARY_WEAPON_KILLS and
    /// SECONDARY_WEAPON_KILLS from LogWeponKillsEvent. It also yields one Kontagent mission event.
    /// The kill counts come from Singleton.Stats as they stand when this runs.
    /// </summary>
    public static void LogMissionCompletedEvent() {
        AnalyticsFlurry.LogMissionCompletedEvent();
        AnalyticsKontagent.LogMissionEvent("MISSION_COMPLETED");
        LogWeponKillsEvent();
    }

    /// <summary>
    /// Only Flurry receives startPosition; the Kontagent side gets just the event name.
    /// </summary>
    public static void LogMissionStart(int startPosition) {
        AnalyticsFlurry.LogMissionStart(startPosition);
        AnalyticsKontagent.LogMissionEvent("MISSION_STARTED");
    }

    /// <summary>
    /// The failure reason reaches Flurry only; Kontagent records the bare MISSION_FAILED event.
    /// </summary>
    public static void LogMissionFailed(string failureReason) {
        AnalyticsFlurry.LogMissionFailed(failureReason);
        
        AnalyticsKontagent.LogMissionEvent("MISSION_FAILED");
    }

    #endregion

    #region challenges

    public static void LogChallengeUnlocked(Challenge challenge) {
        AnalyticsFlurry.LogChallengeUnlocked(challenge);
        AnalyticsKontagent.LogChallengeEvent("CHALLENGE_UNLOCKED", challenge);
    }

    public static void LogChallengeCompleted(Challenge challenge) {
        AnalyticsFlurry.LogChallengeCompleted(challenge);
        AnalyticsKontagent.LogChallengeEvent("CHALLENGE_COMPLETED", challenge);
    }
    #endregion

    #region Free Gift

    /// <summary>
    /// The count goes to Flurry as a string (for example 3 becomes "3") and to Kontagent as the int
    /// itself.
    /// </summary>
    public static void LogFreeGiftInfoShowed(int showsCount) {
        AnalyticsFlurry.LogFreeGiftInfoShowed(showsCount.ToString());
        AnalyticsKontagent.LogFreeGiftShowedEvent(showsCount);
    }

    public static void LogFreeGiftGetNowTapped() {
        AnalyticsFlurry.LogFreeGiftGetNowTapped();
        AnalyticsKontagent.LogFreeGiftClickedEvent();
    }

    public static void LogFreeGiftCompleted(string IAP_Id) {
        AnalyticsFlurry.LogFreeGiftCompleted( IAP_Id);
        AnalyticsKontagent.LogFreeGiftCompletedEvent(IAP_Id);
    }
    #endregion
    #region Push Notifications
    public static void LogPushNotification(string pushTokenID) {
        AnalyticsFlurry.LogPushNotification(pushTokenID);
        AnalyticsKontagent.LogPushNotification(pushTokenID);
    }
    #endregion


    #region IAP Events
    public static void LogIAPBuyClicked(CurrencyShopItem item) {
        AnalyticsFlurry.LogIAPBuyClicked(item);
        AnalyticsKontagent.LogIAP("IAP_CLICKED", item);

    }

    public static void LogIAPCancelled(CurrencyShopItem item) {
        AnalyticsFlurry.LogIAPCancelled(item);
        AnalyticsKontagent.LogIAP("IAP_CANCELLED", item);
    }
    /// <summary>
    /// The two flags only affect Flurry, which collapses them into a single Reason field; Kontagent
    /// receives the item and IAP_FAILED without them.
    /// </summary>
    public static void LogIAPFailed(CurrencyShopItem item, bool wasInterrupted, bool areParentalSettingsTurnedOn) {
        AnalyticsFlurry.LogIAPFailed(item, wasInterrupted, areParentalSettingsTurnedOn);
        AnalyticsKontagent.LogIAP("IAP_FAILED", item);
    }

    /// <summary>
    /// isInGame reaches both back ends; on the Flurry side it chooses between
    /// INGAME_STORE_CONSUMABLE_IAP and IAP_COMPLETED for the same payload.
    /// </summary>
    public static void LogIAPCompleted(CurrencyShopItem item, bool isInGame)
    {
        AnalyticsFlurry.LogIAPCompleted(item, isInGame);
        AnalyticsKontagent.LogIAP("IAP_SUCCESS", item, isInGame);
    }


    #endregion

    public static void LogLevelAchieved() {
        AnalyticsFlurry.LogLevelAchieved();

        AnalyticsKontagent.LogLevelAchieved();
    }

    /// <summary>
    /// Reads Singleton.MissionManager.ActiveMission, so an active mission must be set when this is
    /// called. Member access on a null mission would throw a NullReferenceException after the first
    /// two reports have already gone out.
    /// </summary>
    public static void LogConsumableUsed(string itemName, string itemClass) {
        AnalyticsFlurry.LogConsumableUsed(itemName, itemClass);
        AnalyticsKontagent.LogItemUsed(itemName);

        if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial) {
            SpecialAnalyticsKontagent.ConsumableUsed(itemName);
        }
    }

    /// <summary>
    /// itemName goes only to Kontagent. Flurry looks up the melee weapon name itself through
    /// AnalyticsUtils.MeleeWeaponName and records success as 1 or 0.
    /// </summary>
    public static void LogMeleeUsed(string itemName, bool succeeded) {
        AnalyticsFlurry.LogMeleeUsed(succeeded);

        AnalyticsKontagent.LogItemUsed(itemName);
    }

    /// <summary>
    /// The sender object is forwarded only to Kontagent; the leading false marks soft currency for
    /// LogCurrencyAdded, mirrored by true in LogHardCurrencyAdded.
    /// </summary>
    public static void LogSoftCurrencyAdded(Player.CurrencySource currencySource, int amount, object sender) {
        AnalyticsFlurry.LogSoftCurrencyAdded(currencySource, amount);

        AnalyticsKontagent.LogCurrencyAdded(false, currencySource, amount, sender);
    }

    public static void LogHardCurrencyAdded(Player.CurrencySource currencySource, int amount, object sender) {
        AnalyticsFlurry.LogHardCurrencyAdded(currencySource, amount);

        AnalyticsKontagent.LogCurrencyAdded(true, currencySource, amount, sender);
    }

    public static void LogStoreFilterSelected(string categoryName) {
        AnalyticsFlurry.LogStoreFilterSelected(categoryName);
        AnalyticsKontagent.LogStoreFilterSelected(categoryName);
    }

    public static void LogTapJoyPointsReceived(int hcAmount) {
        AnalyticsFlurry.LogTapJoyPointsReceived(hcAmount);
        AnalyticsKontagent.LogTapJoyPointsReceived(hcAmount);
    }

    /// <summary>
    /// insufficientFunds is logged only on the Flurry side, as 1 or 0; Kontagent gets the item
    /// alone.
    /// </summary>
    public static void LogIngameStoreMeleePurchased(InventoryShopItem item, bool insufficientFunds) {
        AnalyticsFlurry.LogIngameStoreMeleePurchased(item, insufficientFunds);
        AnalyticsKontagent.LogIngameStoreMeleePurchased(item);
    }

    /// <summary>
    /// Same split as the melee variant: the funds flag reaches Flurry only.
    /// </summary>
    public static void LogIngameStoreConsumablePurchased(InventoryShopItem item, bool insufficientFunds) {
        AnalyticsFlurry.LogIngameStoreConsumablePurchased(item, insufficientFunds);
        AnalyticsKontagent.LogIngameStoreConsumablePurchased(item);
    }

    /// <summary>
    /// Price and currency arrive as strings and are passed only to Flurry; Kontagent records just
    /// the name and the purchased flag.
    /// </summary>
    public static void LogWeaponRecommended(string itemName, bool purchased, string itemPrice, string itemCurrency) {
        AnalyticsFlurry.LogWeaponRecommended(itemName, purchased, itemPrice, itemCurrency);
        AnalyticsKontagent.LogWeaponRecommended(itemName, purchased);
    }

    /// <summary>
    /// Kontagent's social event takes an action and a target. The four home screen methods send
    /// PRESSED/FACEBOOK, PRESSED/ICLOUD, SAVE/ICLOUD and LOAD/ICLOUD.
    /// </summary>
    public static void HomeScreenFacebookPressed() {
        AnalyticsFlurry.HomeScreenFacebookPressed();
        AnalyticsKontagent.LogSocialAtHomeScreen("PRESSED", "FACEBOOK");
    }

    public static void HomeScreenICloudPressed() {
        AnalyticsFlurry.HomeScreenICloudPressed();
        AnalyticsKontagent.LogSocialAtHomeScreen("PRESSED", "ICLOUD");
    }

    public static void ICloudSavePressed() {
        AnalyticsFlurry.ICloudSavePressed();
        AnalyticsKontagent.LogSocialAtHomeScreen("SAVE", "ICLOUD");
    }

    public static void ICloudLoadPressed() {
        AnalyticsFlurry.ICloudLoadPressed();
        AnalyticsKontagent.LogSocialAtHomeScreen("LOAD", "ICLOUD");
    }

    /// <summary>
    /// Kontagent only; no Flurry event is sent for share presses here or in the next method.
    /// </summary>
    public static void LevelUpFacebookSharePressed() {
        AnalyticsKontagent.LevelUpFacebookSharePressed();
    }

    public static void ChallengeCompleteFacebookSharePressed(string challengeName) {
        AnalyticsKontagent.ChallengeCompleteFacebookSharePressed(challengeName);
    }

    /// <summary>
    /// The three compare and upgrade methods pass Flurry's event names as Kontagent's action
    /// strings.
    /// </summary>
    public static void LogUpgradeButtonPressed(string weaponName) {
        AnalyticsFlurry.LogUpgradeButtonPressed(weaponName);
        AnalyticsKontagent.LogCompareStore("STORE_UPGRADE", weaponName);
    }

    public static void LogBuyButtonFromComparePressed(string purchasedWeaponName) {
        AnalyticsFlurry.LogBuyButtonFromComparePressed(purchasedWeaponName);
        AnalyticsKontagent.LogCompareStore("STORE_COMPARE_BUY", purchasedWeaponName);
    }

    /// <summary>
    /// comparedWeaponName reaches Flurry only; Kontagent logs the upgraded weapon name alone.
    /// </summary>
    public static void LogUpgradeButtonFromComparePressed(string weaponName, string comparedWeaponName) {
        AnalyticsFlurry.LogUpgradeButtonFromComparePressed(weaponName, comparedWeaponName);
        AnalyticsKontagent.LogCompareStore("STORE_COMPARE_UPGRADE", weaponName);
    }

    /// <summary>
    /// This and the next two methods report to Kontagent only.
    /// </summary>
    public static void LogUpgradeItemPurchased(WeaponUpgradeShopItem item) {
        AnalyticsKontagent.LogUpgradeItemPurchased(item);
    }

    public static void LogMoneySpent(CurrencyShopItem item) {
        AnalyticsKontagent.LogMoneySpent(item);
    }

    public static void LogABTestingDownloaded() {
        AnalyticsKontagent.LogABTestingDownloaded();
    }

    /// <summary>
    /// Flurry-only event assembled here rather than in AnalyticsFlurry. Player level comes from
    /// AnalyticsUtils.PlayerLevel and hard currency from Singleton.Player.HardCurrency, both at
    /// call time.
    /// </summary>
    public static void LogOneTimeOffer(string item, int price, string currency, bool purchased) {
        Dictionary<string, object> data = new Dictionary<string, object> {
            { "Player Level"  , AnalyticsUtils.PlayerLevel },
            { "Current HC"  , Singleton.Player.HardCurrency },
            { "Item name"  , item },
            { "Item price"  , price },
            { "Item currency"  , currency },
            { "Purchased"  , purchased }
        };

        AnalyticsFlurry.LogEvent("ONE_TIME_OFFER", data);
    }

    /// <summary>
    /// Emits two Flurry events with the same five keys. The bool passed to the Stats getters
    /// selects primary (true) or secondary (false) weapon kills, paired with the matching weapon
    /// name.
    /// </summary>
    public static void LogWeponKillsEvent() {
        // Mission name is computed once and shared by both payloads.
        var missionName = AnalyticsUtils.GetMissionString();
        var dataPrimary = new Dictionary<string, object> {
            { "Enemy_Type"  , Singleton.Stats.GetweaponKillsString(true) },
            { "Kills count"  , Singleton.Stats.GetweaponKillsCount(true) },
            { "Weapon name"  , AnalyticsUtils.GetPrimaryWeaponName() },
            { "Mission name"  , missionName },
            { "Player Level"  , AnalyticsUtils.PlayerLevel }
        };

        AnalyticsFlurry.LogEvent("PRIMARY_WEAPON_KILLS", dataPrimary);

        var dataSecondary = new Dictionary<string, object> {
            { "Enemy_Type"  , Singleton.Stats.GetweaponKillsString(false) },
            { "Kills count"  , Singleton.Stats.GetweaponKillsCount(false) },
            { "Weapon name"  , AnalyticsUtils.GetSecondaryWeaponName() },
            { "Mission name"  , missionName },
            { "Player Level"  , AnalyticsUtils.PlayerLevel }
        };

        AnalyticsFlurry.LogEvent("SECONDARY_WEAPON_KILLS", dataSecondary);
    }

    /// <summary>
    /// Records only the player level, taken from Singleton.Player.Level.
    /// </summary>
    public static void ChallengeCardRedeemed() {
        Dictionary<string, object> data = new Dictionary<string, object> {
            { "Player Level"  , Singleton.Player.Level }
        };

        AnalyticsFlurry.LogEvent("CHALLENGE_CARD_REDEEMED", data);
    }

    public static void ChallengeCardOffer(string weaponName, int price) {
        Dictionary<string, object> data = new Dictionary<string, object> {
            { "Player Level"  , Singleton.Player.Level }
        };

        AnalyticsFlurry.LogEvent("CHALLENGE_CARD_OFFER", data);
    }

    public static void LogStatsButtonPressed(string weaponName) {
        Dictionary<string, object> data = new Dictionary<string, object> {
            { "Weapon name"  , weaponName}
        };

        AnalyticsFlurry.LogEvent("STORE_STATS", data);
    }

    public static void LogWeaponKitBuyPressed(string itemType, int quantityOwned) {
        Dictionary<string, object> data = new Dictionary<string, object> {
            { "Item type"  , itemType},
            { "Quantity owned"  , quantityOwned}
        };

        AnalyticsFlurry.LogEvent("WEAPON_KIT_BUY_BUTTON", data);
    }

    public static void LogWeaponKitUpgradePressed(string weaponName) {
        Dictionary<string, object> data = new Dictionary<string, object> {
            { "Weapon name"  , weaponName}
        };

        AnalyticsFlurry.LogEvent("WEAPON_KIT_UPGRADE", data);
    }

    /// <summary>
    /// Sends the event with an empty field dictionary, so only the event name is recorded.
    /// </summary>
    public static void HomeScreenStatsButtonPressed() {
        Dictionary<string, object> data = new Dictionary<string, object> {
        };

        AnalyticsFlurry.LogEvent("HOMESCREEN_STATS_BUTTON", data);
    }

    public static void HomeScreenKillingSpreePressed() {
        Dictionary<string, object> data = new Dictionary<string, object> {
            { "Player Level"  , Singleton.Player.Level}
        };

        AnalyticsFlurry.LogEvent("HOMESCREEN_KILLING_SPREE_PRESSED", data);
    }

    public static void FacebookRewardCollected() {
        Dictionary<string, object> data = new Dictionary<string, object> {
            { "Player Level"  , Singleton.Player.Level},
            { "Current HC"  , Singleton.Player.HardCurrency}
        };

        AnalyticsFlurry.LogEvent("FACEBOOK_REWARD_COLLECTED", data);
    }

    public static void IngameStoreConsumableClicked(string itemName) {
        Dictionary<string, object> data = new Dictionary<string, object> {
            { "Item name"  , itemName }
        };

        AnalyticsFlurry.LogEvent("INGAME_STORE_CONSUMABLE_CLICKED", data);
    }

    /// <summary>
    /// The day count is passed in already as a string and logged unchanged.
    /// </summary>
    public static void DailyBonusGiven(string consecutiveDaysCount, string receivedItem) {
        Dictionary<string, object> data = new Dictionary<string, object> {
            { "Consecutive days count"  , consecutiveDaysCount },
            { "Received item"  , receivedItem }
        };

        AnalyticsFlurry.LogEvent("DAILY_BONUS", data);
    }
}
