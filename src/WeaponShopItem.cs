/*
 * A store entry for a weapon, linking the generic shop item's buy, equip and display flow to a
 * Weapon found through gameId. Display defaults come from the weapon when it resolves, and from
 * the base item otherwise. Buying grants the weapon only if it is not yet purchased. Equipping
 * puts a sniper in the secondary slot and any other weapon in the primary slot.
 */
using System;
using System.Xml;

public class WeaponShopItem : InventoryShopItem
{
    private Weapon _weapon;

    /// <summary>
    /// Resolved on first use and then cached. gameId must parse as an integer, so "12" looks up
    /// weapon 12. A failed parse or lookup leaves the cache null, so the next access tries again.
    /// </summary>
    public Weapon Weapon
    {
        get
        {
            if (_weapon == null && Singleton.WeaponManager != null)
            {
                int weaponId;
                if (int.TryParse(gameId, out weaponId))
                {
                    _weapon = Singleton.WeaponManager.GetWeaponById(weaponId);
                }
            }
            return _weapon;
        }
    }

    public bool CurrencyHard
    {
        get { return CURRENCY_HARD.Equals(currency); }
    }

    /// <summary>
    /// With no weapon manager the item counts as resolved; otherwise gameId must map to a weapon.
    /// </summary>
    public override bool IsResolved()
    {
        return Singleton.WeaponManager == null || Weapon != null;
    }

    protected override string DefaultNameId
    {
        get { return Weapon != null ? Weapon.NameId : base.DefaultNameId; }
    }

    protected override string DefaultFullPrefab
    {
        get { return Weapon != null ? Weapon.FullPrefab : base.DefaultFullPrefab; }
    }

    protected override string DefaultShortClassName
    {
        get { return Weapon != null ? Weapon.Type.ToString() : base.DefaultShortClassName; }
    }

    protected override int DefaultPower
    {
        get { return Weapon != null ? Weapon.Power : 0; }
    }

    public new WeaponShopItem Clone()
    {
        return (WeaponShopItem)base.Clone();
    }

    protected override bool HookEquipState()
    {
        if (Weapon == null)
        {
            return false;
        }
        Weapon.OnEquipStateChanged += RaiseEquipStateChanged;
        return true;
    }

    public override bool IsPurchaised()
    {
        return Weapon != null && Weapon.Purchased;
    }

    public override bool IsEquipped()
    {
        return Weapon != null && Weapon.Equiped;
    }

    public override bool IsAvailableForEquipment()
    {
        return IsPurchaised() && !IsEquipped();
    }

    protected override void Grant()
    {
        if (Weapon != null && !Weapon.Purchased)
        {
            Weapon.Purchase();
        }
    }

    /// <summary>
    /// Does nothing until the weapon is bought and a player exists.
    /// </summary>
    public override void Equip()
    {
        if (Weapon == null || !Weapon.Purchased || Singleton.Player == null)
        {
            return;
        }
        if (Weapon.IsSniper)
        {
            Singleton.Player.SecondaryWeapon = Weapon;
        }
        else
        {
            Singleton.Player.PrimaryWeapon = Weapon;
        }
    }

    protected override void LogPurchase()
    {
        AnalyticsFlurry.LogDurablePurchased(this);
        AnalyticsKontagent.LogWeaponItemPurchased(this);
        if (Singleton.Tutorial != null && Singleton.Tutorial.InProgress)
        {
            TutorialAnalytics.WeaponBought(this, Singleton.Player.HardCurrency, Singleton.Player.SoftCurrency);
        }
    }
}
