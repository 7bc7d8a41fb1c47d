public class MagazineShopItem : WeaponUpgradeShopItem
{
    public override bool FitsWeapon(Weapon weapon)
    {
        return weapon.IsMagazineAviable(UpgradeId);
    }

    protected override bool IsPurchasedOn(Weapon weapon)
    {
        return weapon.IsMagazinePurchased(UpgradeId);
    }

    protected override void PurchaseOn(Weapon weapon)
    {
        weapon.PurchaseMagazine(UpgradeId);
    }

    protected override int CurrentIdOn(Weapon weapon)
    {
        return weapon.CurrentMagazineId;
    }

    protected override void EquipOn(Weapon weapon)
    {
        weapon.SetMagazine(UpgradeId);
    }

    protected override void Subscribe(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
        weapon.OnMagazineEquipStateChanged += handler;
    }

    protected override void Unsubscribe(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
        weapon.OnMagazineEquipStateChanged -= handler;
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

    protected override string DefaultShortClassName
    {
        get { return "Magazine"; }
    }
}
