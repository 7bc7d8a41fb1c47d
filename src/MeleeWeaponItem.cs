/*
 * Shop entry for a melee weapon, looked up by gameId in the WeaponManager. A weapon whose
 * MaxUsesCount is -1 is owned once bought, and ownership is stored as a flag under a per-item key.
 * Other weapons count as owned while uses remain, and buying one refills it to its maximum uses.
 * The purchase, equip and availability checks all follow from these two cases. Equipping sets the
 * player's current melee weapon.
 */
using UnityEngine;

public class MeleeWeaponItem : InventoryShopItem
{
    public MeleeKillWeapon MeleeWeapon
    {
        get { return Singleton.WeaponManager != null ? Singleton.WeaponManager.GetMeleeWeaponById(gameId) : null; }
    }

    public float Durability
    {
        get
        {
            MeleeKillWeapon weapon = MeleeWeapon;
            if (weapon == null)
            {
                return 0f;
            }
            // An unlimited-use weapon reports full durability once owned and none before that; a
            // limited one reports the weapon's own value.
            if (weapon.MaxUsesCount == -1)
            {
                return IsPurchaised() ? 1f : 0f;
            }
            return weapon.Durability;
        }
    }

    private string PurchasedKey
    {
        get { return "ShopItem" + id + ".Purchased"; }
    }

    public override bool IsResolved()
    {
        // With no weapon manager the item counts as resolved; otherwise the weapon must exist.
        return Singleton.WeaponManager == null || MeleeWeapon != null;
    }

    protected override string DefaultNameId
    {
        get { return MeleeWeapon != null ? MeleeWeapon.NameId : base.DefaultNameId; }
    }

    protected override string DefaultFullPrefab
    {
        get { return MeleeWeapon != null ? MeleeWeapon.FullPrefab : base.DefaultFullPrefab; }
    }

    protected override string DefaultShortClassName
    {
        get { return "Melee"; }
    }

    protected override int DefaultPower
    {
        get { return MeleeWeapon != null ? MeleeWeapon.Power : 0; }
    }

    protected override bool HookEquipState()
    {
        if (Singleton.Player == null)
        {
            return false;
        }
        // Any melee equip change on the player raises this item's event, whatever id is passed.
        // The method returns false when there is no player to subscribe to.
        Singleton.Player.OnMeleeEquipStateChanged += delegate(string meleeId) { RaiseEquipStateChanged(); };
        return true;
    }

    public override bool IsPurchaised()
    {
        MeleeKillWeapon weapon = MeleeWeapon;
        if (weapon == null)
        {
            return false;
        }
        if (weapon.MaxUsesCount == -1)
        {
            return StorageHelper.ReadBool(PurchasedKey, false);
        }
        return weapon.UsesCount > 0;
    }

    public override bool IsEquipped()
    {
        return Singleton.Player != null && MeleeWeapon != null && Singleton.Player.CurrMeleeKillWeapon == MeleeWeapon;
    }

    public override bool IsAvailableForEquipment()
    {
        return IsPurchaised() && !IsEquipped();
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
        MeleeKillWeapon weapon = MeleeWeapon;
        if (weapon == null || dailyBonusOnly || endlessModeOnly)
        {
            return false;
        }
        if (Singleton.Player != null && unlockLevel > Singleton.Player.Level)
        {
            return false;
        }
        // An unlimited weapon sells only once. A limited one sells while uses are below the
        // maximum, e.g. 2 uses of a maximum of 5 still allows a purchase.
        return weapon.MaxUsesCount == -1 ? !IsPurchaised() : weapon.UsesCount < weapon.MaxUsesCount;
    }

    protected override void Grant()
    {
        MeleeKillWeapon weapon = MeleeWeapon;
        if (weapon == null)
        {
            return;
        }
        if (weapon.MaxUsesCount == -1)
        {
            // Ownership of an unlimited weapon is written as a flag under PurchasedKey; a limited
            // one is refilled to its maximum uses instead.
            StorageManagerCached.Write(PurchasedKey, true);
        }
        else
        {
            weapon.SetCount(weapon.MaxUsesCount);
        }
    }

    public override void Equip()
    {
        if (IsPurchaised())
        {
            Singleton.Player.SetMeleeKillWeaponId(gameId);
        }
    }

    protected override void LogPurchase()
    {
        AnalyticsFlurry.LogDurablePurchased(this);
        AnalyticsKontagent.LogConsumableItemPurchased(this);
    }
}
