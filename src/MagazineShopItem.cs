/// <summary>
/// Shop entry for weapon magazines. Each base-class hook is forwarded to the matching magazine call
/// on the given Weapon: availability, purchase state, purchasing, current id, equipping, and
/// subscribing or unsubscribing equip-state handlers. The display name id and full prefab come from
/// the magazine that the MagazineManager returns for UpgradeId. They fall back to the base defaults
/// when there is no manager or no such magazine. The short class name is fixed as "Magazine".
/// </summary>
public class MagazineShopItem : WeaponUpgradeShopItem
{
    protected override string DefaultShortClassName
    {
        get { return "Magazine"; }
    }

    protected override bool IsUpgradeAvailable(Weapon weapon, int id)
    {
        return weapon.IsMagazineAviable(id);
    }

    protected override bool IsUpgradePurchased(Weapon weapon, int id)
    {
        return weapon.IsMagazinePurchased(id);
    }

    protected override void PurchaseUpgrade(Weapon weapon, int id)
    {
        weapon.PurchaseMagazine(id);
    }

    protected override int CurrentUpgradeId(Weapon weapon)
    {
        return weapon.CurrentMagazineId;
    }

    protected override void EquipUpgrade(Weapon weapon, int id)
    {
        weapon.SetMagazine(id);
    }

    protected override void SubscribeEquipState(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
        weapon.OnMagazineEquipStateChanged += handler;
    }

    protected override void UnsubscribeEquipState(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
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
}
