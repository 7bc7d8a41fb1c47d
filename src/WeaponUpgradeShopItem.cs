/*
 * A base store entry for one upgrade of a weapon, where gameId is the upgrade id. Subclasses
 * supply how upgrades are checked, bought, equipped and watched. The target weapon is worked out
 * on demand. The item keeps one subscription to that weapon's upgrade equip events and moves it
 * whenever the target is set or reset, so only changes for this upgrade id raise
 * RaiseEquipStateChanged.
 */
using System.Xml;

public abstract class WeaponUpgradeShopItem : InventoryShopItem
{
    private int? _weaponId;
    private Weapon _weapon;
    /// <summary>
    /// The weapon whose equip events are subscribed. It is kept so that same weapon can be
    /// unsubscribed even after Weapon resolves to another one.
    /// </summary>
    private Weapon _hookedWeapon;
    protected abstract bool IsUpgradeAvailable(Weapon weapon, int id);
    protected abstract bool IsUpgradePurchased(Weapon weapon, int id);
    protected abstract void PurchaseUpgrade(Weapon weapon, int id);
    protected abstract int CurrentUpgradeId(Weapon weapon);
    protected abstract void EquipUpgrade(Weapon weapon, int id);
    protected abstract void SubscribeEquipState(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler);
    protected abstract void UnsubscribeEquipState(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler);

    public override void Load(XmlNode node)
    {
        base.Load(node);
        _weaponId = ReadNullableInt(node, "weapon");
    }

    public int UpgradeId
    {
        get { return int.Parse(gameId); }
    }

    /// <summary>
    /// Resolution order is: an explicitly set weapon, then the XML weapon id (its lookup result is
    /// returned even if null), then the player's primary if the upgrade fits it, then the secondary
    /// if it fits, and finally the primary even when nothing fits. For example, with no set weapon
    /// or id, an upgrade that fits only the secondary weapon targets the secondary. Only the
    /// explicit weapon is stored; every other case is worked out again on each read.
    /// </summary>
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

    /// <summary>
    /// Forgets the hooked weapon so this copy does not count the source item's subscription as its
    /// own, and it subscribes afresh the next time HookEquipState runs.
    /// </summary>
    protected override void OnCloned()
    {
        _hookedWeapon = null;
    }

    public bool FitsWeapon(Weapon weapon)
    {
        return IsUpgradeAvailable(weapon, UpgradeId);
    }

    /// <summary>
    /// Subscribes through RehookEquipState only when nothing is hooked yet. It always returns
    /// false.
    /// </summary>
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
            UnsubscribeEquipState(_hookedWeapon, OnUpgradeEquipStateChanged);
            _hookedWeapon = null;
        }
        Weapon weapon = Weapon;
        if (weapon != null)
        {
            _hookedWeapon = weapon;
            SubscribeEquipState(weapon, OnUpgradeEquipStateChanged);
        }
    }

    private void OnUpgradeEquipStateChanged(int upgradeId)
    {
        if (upgradeId == UpgradeId)
        {
            RaiseEquipStateChanged();
        }
    }

    public override bool IsPurchaised()
    {
        Weapon weapon = Weapon;
        return weapon != null && IsUpgradePurchased(weapon, UpgradeId);
    }

    public override bool IsEquipped()
    {
        Weapon weapon = Weapon;
        return weapon != null && IsUpgradePurchased(weapon, UpgradeId) && CurrentUpgradeId(weapon) == UpgradeId;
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
            PurchaseUpgrade(weapon, UpgradeId);
        }
    }

    public override void Equip()
    {
        Weapon weapon = Weapon;
        if (weapon != null && IsUpgradePurchased(weapon, UpgradeId))
        {
            EquipUpgrade(weapon, UpgradeId);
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
