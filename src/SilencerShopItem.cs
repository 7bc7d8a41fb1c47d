public class SilencerShopItem : WeaponUpgradeShopItem
{
    public override bool FitsWeapon(Weapon weapon)
    {
        return weapon.IsSilencerAviable(UpgradeId);
    }

    protected override bool IsPurchasedOn(Weapon weapon)
    {
        return weapon.IsSilencerPurchased(UpgradeId);
    }

    protected override void PurchaseOn(Weapon weapon)
    {
        weapon.PurchaseSilencer(UpgradeId);
    }

    protected override int CurrentIdOn(Weapon weapon)
    {
        return weapon.CurrentSilencerId;
    }

    protected override void EquipOn(Weapon weapon)
    {
        weapon.SetSilencer(UpgradeId);
    }

    protected override void Subscribe(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
        weapon.OnSilencerEquipStateChanged += handler;
    }

    protected override void Unsubscribe(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
        weapon.OnSilencerEquipStateChanged -= handler;
    }

    protected override string DefaultShortClassName
    {
        get { return "Silencer"; }
    }
}
