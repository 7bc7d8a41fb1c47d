/// <summary>
/// Binds the generic weapon-upgrade shop item to a weapon's scope. Each override forwards to the
/// matching scope member of Weapon, covering availability, purchase state, buying, the currently
/// fitted id, equipping, and adding or removing a handler on the scope equip-state event. The id
/// argument selects the scope on that weapon.
/// </summary>
public class ScopeShopItem : WeaponUpgradeShopItem
{
    protected override string DefaultShortClassName
    {
        get { return "Scope"; }
    }

    protected override bool IsUpgradeAvailable(Weapon weapon, int id)
    {
        return weapon.IsScopeAviable(id);
    }

    protected override bool IsUpgradePurchased(Weapon weapon, int id)
    {
        return weapon.IsScopePurchased(id);
    }

    protected override void PurchaseUpgrade(Weapon weapon, int id)
    {
        weapon.PurchaseScope(id);
    }

    protected override int CurrentUpgradeId(Weapon weapon)
    {
        return weapon.CurrentScopeId;
    }

    protected override void EquipUpgrade(Weapon weapon, int id)
    {
        weapon.SetScope(id);
    }

    protected override void SubscribeEquipState(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
        weapon.OnScopeEquipStateChanged += handler;
    }

    protected override void UnsubscribeEquipState(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
        weapon.OnScopeEquipStateChanged -= handler;
    }
}
