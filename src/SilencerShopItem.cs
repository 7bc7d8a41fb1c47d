public class SilencerShopItem : WeaponUpgradeShopItem
{
    public SilencerShopItem()
        : base("Silencer", (weapon, id) => weapon.IsSilencerAviable(id), (weapon, id) => weapon.IsSilencerPurchased(id),
            (weapon, id) => weapon.PurchaseSilencer(id), weapon => weapon.CurrentSilencerId, (weapon, id) => weapon.SetSilencer(id),
            (weapon, handler) => weapon.OnSilencerEquipStateChanged += handler, (weapon, handler) => weapon.OnSilencerEquipStateChanged -= handler)
    {
    }
}
