using System;
using System.Xml;

public abstract class WeaponUpgradeShopItem : InventoryShopItem
{
    private int? _weaponId;
    private Weapon _weapon;
    private Weapon _hookedWeapon;
    private readonly string _defaultShortClassName;
    private readonly Func<Weapon, int, bool> _fits;
    private readonly Func<Weapon, int, bool> _isPurchased;
    private readonly Action<Weapon, int> _purchase;
    private readonly Func<Weapon, int> _currentId;
    private readonly Action<Weapon, int> _equip;
    private readonly Action<Weapon, GUIUtils.UpgradeEquipStateChangedDelegate> _subscribe;
    private readonly Action<Weapon, GUIUtils.UpgradeEquipStateChangedDelegate> _unsubscribe;

    protected WeaponUpgradeShopItem(string defaultShortClassName, Func<Weapon, int, bool> fits, Func<Weapon, int, bool> isPurchased,
        Action<Weapon, int> purchase, Func<Weapon, int> currentId, Action<Weapon, int> equip,
        Action<Weapon, GUIUtils.UpgradeEquipStateChangedDelegate> subscribe, Action<Weapon, GUIUtils.UpgradeEquipStateChangedDelegate> unsubscribe)
    {
        _defaultShortClassName = defaultShortClassName;
        _fits = fits;
        _isPurchased = isPurchased;
        _purchase = purchase;
        _currentId = currentId;
        _equip = equip;
        _subscribe = subscribe;
        _unsubscribe = unsubscribe;
    }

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

    public bool FitsWeapon(Weapon weapon)
    {
        return _fits(weapon, UpgradeId);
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
            _unsubscribe(_hookedWeapon, OnUpgradeEquipStateChanged);
            _hookedWeapon = null;
        }
        Weapon weapon = Weapon;
        if (weapon != null)
        {
            _hookedWeapon = weapon;
            _subscribe(weapon, OnUpgradeEquipStateChanged);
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
        get { return _defaultShortClassName; }
    }

    public override bool IsPurchaised()
    {
        Weapon weapon = Weapon;
        return weapon != null && _isPurchased(weapon, UpgradeId);
    }

    public override bool IsEquipped()
    {
        Weapon weapon = Weapon;
        return weapon != null && _isPurchased(weapon, UpgradeId) && _currentId(weapon) == UpgradeId;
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
            _purchase(weapon, UpgradeId);
        }
    }

    public override void Equip()
    {
        Weapon weapon = Weapon;
        if (weapon != null && _isPurchased(weapon, UpgradeId))
        {
            _equip(weapon, UpgradeId);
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
