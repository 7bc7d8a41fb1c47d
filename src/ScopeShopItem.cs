public class ScopeShopItem : WeaponUpgradeShopItem
{
    public ScopeShopItem()
        : base("Scope", (weapon, id) => weapon.IsScopeAviable(id), (weapon, id) => weapon.IsScopePurchased(id),
            (weapon, id) => weapon.PurchaseScope(id), weapon => weapon.CurrentScopeId, (weapon, id) => weapon.SetScope(id),
            (weapon, handler) => weapon.OnScopeEquipStateChanged += handler, (weapon, handler) => weapon.OnScopeEquipStateChanged -= handler)
    {
    }
}
