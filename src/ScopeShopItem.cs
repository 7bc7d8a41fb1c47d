public class ScopeShopItem : WeaponUpgradeShopItem
{
    public override bool FitsWeapon(Weapon weapon)
    {
        return weapon.IsScopeAviable(UpgradeId);
    }

    protected override bool IsPurchasedOn(Weapon weapon)
    {
        return weapon.IsScopePurchased(UpgradeId);
    }

    protected override void PurchaseOn(Weapon weapon)
    {
        weapon.PurchaseScope(UpgradeId);
    }

    protected override int CurrentIdOn(Weapon weapon)
    {
        return weapon.CurrentScopeId;
    }

    protected override void EquipOn(Weapon weapon)
    {
        weapon.SetScope(UpgradeId);
    }

    protected override void Subscribe(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
        weapon.OnScopeEquipStateChanged += handler;
    }

    protected override void Unsubscribe(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
        weapon.OnScopeEquipStateChanged -= handler;
    }

    protected override string DefaultShortClassName
    {
        get { return "Scope"; }
    }
}
