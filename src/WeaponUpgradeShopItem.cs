using System;
using System.Xml;

public class WeaponUpgradeShopItem : InventoryShopItem
{
    private int? _weaponId;
    private Weapon _weapon;
    private Weapon _hookedWeapon;

    public override void Load(XmlNode node)
    {
        base.Load(node);
        _weaponId = ReadNullableInt(node, "weapon");
    }

    public int UpgradeId
    {
        get { return int.Parse(gameId); }
    }

    public Weapon Weapon
    {
        get
        {
            if (_weapon != null)
            {
                return _weapon;
            }
            if (_weaponId.HasValue && Singleton.WeaponManager != null)
            {
                return Singleton.WeaponManager.GetWeaponById(_weaponId.Value);
            }
            if (Singleton.Player != null)
            {
                Weapon primary = Singleton.Player.PrimaryWeapon;
                if (primary != null && FitsWeapon(primary))
                {
                    return primary;
                }
                Weapon secondary = Singleton.Player.SecondaryWeapon;
                if (secondary != null && FitsWeapon(secondary))
                {
                    return secondary;
                }
                return primary;
            }
            return null;
        }
        set
        {
            _weapon = value;
            RehookEquipState();
        }
    }

    public void ResetWeapon()
    {
        _weapon = null;
        RehookEquipState();
    }

    protected override void OnCloned()
    {
        _hookedWeapon = null;
    }

    public virtual bool FitsWeapon(Weapon weapon)
    {
        return false;
    }

    protected virtual bool IsPurchasedOn(Weapon weapon)
    {
        return false;
    }

    protected virtual void PurchaseOn(Weapon weapon)
    {
    }

    protected virtual int CurrentIdOn(Weapon weapon)
    {
        return -1;
    }

    protected virtual void EquipOn(Weapon weapon)
    {
    }

    protected virtual void Subscribe(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
    }

    protected virtual void Unsubscribe(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
    }

    protected override bool HookEquipState()
    {
        if (_hookedWeapon == null)
        {
            RehookEquipState();
        }
        return false;
    }

    private void RehookEquipState()
    {
        if (_hookedWeapon != null)
        {
            Unsubscribe(_hookedWeapon, OnUpgradeEquipStateChanged);
            _hookedWeapon = null;
        }
        Weapon weapon = Weapon;
        if (weapon != null)
        {
            _hookedWeapon = weapon;
            Subscribe(weapon, OnUpgradeEquipStateChanged);
        }
    }

    private void OnUpgradeEquipStateChanged(int upgradeId)
    {
        if (upgradeId == UpgradeId)
        {
            RaiseEquipStateChanged();
        }
    }

    protected override string DefaultShortClassName
    {
        get { return "Upgrade"; }
    }

    public override bool IsPurchaised()
    {
        Weapon weapon = Weapon;
        return weapon != null && IsPurchasedOn(weapon);
    }

    public override bool IsEquipped()
    {
        Weapon weapon = Weapon;
        return weapon != null && IsPurchasedOn(weapon) && CurrentIdOn(weapon) == UpgradeId;
    }

    public override bool IsAvailableForEquipment()
    {
        return IsPurchaised() && !IsEquipped();
    }

    public override bool IsAvailableForPurchase()
    {
        Weapon weapon = Weapon;
        return weapon != null && FitsWeapon(weapon) && base.IsAvailableForPurchase();
    }

    protected override void Grant()
    {
        Weapon weapon = Weapon;
        if (weapon != null)
        {
            PurchaseOn(weapon);
        }
    }

    public override void Equip()
    {
        Weapon weapon = Weapon;
        if (weapon != null && IsPurchasedOn(weapon))
        {
            EquipOn(weapon);
        }
    }

    protected override void LogPurchase()
    {
        Analytics.LogUpgradeItemPurchased(this);
        if (Singleton.Tutorial != null && Singleton.Tutorial.InProgress)
        {
            TutorialAnalytics.UpgradeBought(Weapon, this, Singleton.Player.HardCurrency, Singleton.Player.SoftCurrency);
        }
    }
}
