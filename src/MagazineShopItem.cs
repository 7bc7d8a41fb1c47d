public class MagazineShopItem : WeaponUpgradeShopItem
{
    public MagazineShopItem()
        : base("Magazine", (weapon, id) => weapon.IsMagazineAviable(id), (weapon, id) => weapon.IsMagazinePurchased(id),
            (weapon, id) => weapon.PurchaseMagazine(id), weapon => weapon.CurrentMagazineId, (weapon, id) => weapon.SetMagazine(id),
            (weapon, handler) => weapon.OnMagazineEquipStateChanged += handler, (weapon, handler) => weapon.OnMagazineEquipStateChanged -= handler)
    {
    }

    protected override string DefaultNameId
    {
        get
        {
            Magazine magazine = Singleton.MagazineManager != null ? Singleton.MagazineManager.GetMagazine(UpgradeId) : null;
            return magazine != null ? magazine.NameId : base.DefaultNameId;
        }
    }

    protected override string DefaultFullPrefab
    {
        get
        {
            Magazine magazine = Singleton.MagazineManager != null ? Singleton.MagazineManager.GetMagazine(UpgradeId) : null;
            return magazine != null ? magazine.FullPrefab : base.DefaultFullPrefab;
        }
    }
}
