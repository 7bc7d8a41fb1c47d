/*
 * Charges hard currency for revives at a price that depends on how many revives the player has
 * used. That count is kept in storage across sessions, and special endless missions use a separate
 * price table.
 */
using UnityEngine;

public class ReviveManager
{
    private int _reviveCount;

    public ReviveManager()
    {
        _reviveCount = StorageHelper.ReadInt("Player.ReviveCount", 0);
    }
    
    public void RegisterRevive()
    {
        // The price is read before the count increments, so the first revive uses table entry 0.
        int price = GetRevivePrice();
     
        Singleton.Player.ReduceHardCurrency(price, "Revive", "DEBIT_IN_APP_PURCHASE");
        ++_reviveCount;
        StorageManagerCached.WriteCached("Player.ReviveCount", _reviveCount);

        SocialHelper_KillingSpree.Revive();
        KillingSpreeAnalytics.LogRevive(price);
        if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
        {
            SpecialAnalyticsKontagent.ReviveUsed(price);
        }
    }
    
    public int GetRevivePrice()
    {
        if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
        {
            return DynamicConfig.SpecialReviveCostHC.GetItem(_reviveCount);
        }

        return DynamicConfig.ReviveCostHC.GetItem(_reviveCount);
    }
}
