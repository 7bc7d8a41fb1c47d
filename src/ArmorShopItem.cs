/*
 * Shop entry for armor. It is matched by gameId against the ArmorManager found in the scene and
 * against the player's current armor. It counts as purchased and equipped while the worn armor is
 * this one and has uses left. It can be bought only while its durability is below full, it is not
 * limited to the daily bonus or endless mode, and the player's level reaches unlockLevel. Granting
 * refills the armor's uses and puts it on the player.
 */
using UnityEngine;

public class ArmorShopItem : InventoryShopItem
{
    private Armor FindArmor()
    {
        // Searches the scene for an ArmorManager on each call. Returns null when there is none or
        // the id is unknown.
        ArmorManager manager = Object.FindObjectOfType(typeof(ArmorManager)) as ArmorManager;
        return manager != null ? manager.GetArmorById(gameId) : null;
    }

    private Armor CurrentArmor
    {
        get
        {
            if (Singleton.Player == null)
            {
                return null;
            }
            Armor armor = Singleton.Player.CurrArmor;
            // Only worn armor whose id matches this item counts; any other armor gives null.
            return armor != null && armor.Id == gameId ? armor : null;
        }
    }

    public float Durability
    {
        get
        {
            Armor armor = CurrentArmor;
            if (armor == null || armor.MaxUsesCount <= 0)
            {
                return 0f;
            }
            // The fraction of uses left, capped at 1: 3 of 10 uses give 0.3. It is 0 when this
            // armor is not worn or has no maximum.
            return Mathf.Min(armor.UsesCount * 1f / armor.MaxUsesCount, 1f);
        }
    }

    protected override string DefaultNameId
    {
        get
        {
            Armor armor = FindArmor();
            return armor != null ? armor.NameId : base.DefaultNameId;
        }
    }

    protected override string DefaultShortClassName
    {
        get { return "Armor"; }
    }

    protected override bool HookEquipState()
    {
        if (Singleton.Player == null)
        {
            return false;
        }
        // Equip state refreshes whenever the player's armor count changes. The method returns
        // false when there is no player yet to hook.
        Singleton.Player.AddOnArmorCountChangeDelegate(RaiseEquipStateChanged);
        return true;
    }

    public override bool IsPurchaised()
    {
        Armor armor = CurrentArmor;
        return armor != null && armor.UsesCount > 0;
    }

    public override bool IsEquipped()
    {
        return IsPurchaised();
    }

    public override bool IsCountableEquipedItem()
    {
        return IsAvailableForPurchase();
    }

    public override bool ShouldEquipOnPurchase()
    {
        return true;
    }

    public override bool IsAvailableForPurchase()
    {
        if (dailyBonusOnly || endlessModeOnly || FindArmor() == null)
        {
            return false;
        }
        if (Singleton.Player != null && unlockLevel > Singleton.Player.Level)
        {
            return false;
        }
        // Armor that is not worn has durability 0 and can be bought; worn armor at full uses
        // cannot.
        return Durability < 1f;
    }

    protected override void Grant()
    {
        Armor armor = FindArmor();
        if (armor == null)
        {
            Debug.LogError("Store: unknown armor " + gameId);
            return;
        }
        armor.UsesCount = armor.MaxUsesCount;
        Singleton.Player.CurrArmor = armor;
    }

    protected override void LogPurchase()
    {
        AnalyticsFlurry.LogDurablePurchased(this);
        AnalyticsKontagent.LogConsumableItemPurchased(this);
    }
}
