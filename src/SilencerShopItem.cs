/// <summary>
/// Binds the generic weapon upgrade shop item to a weapon's silencer. Each override forwards
/// availability, purchase state, purchasing, the current id, equipping and equip-state events to
/// the matching Weapon member, and the default short class name is Silencer.
/// </summary>
public class SilencerShopItem : WeaponUpgradeShopItem
{
    protected override string DefaultShortClassName
    {
        get { return "Silencer"; }
    }

    protected override bool IsUpgradeAvailable(Weapon weapon, int id)
    {
        return weapon.IsSilencerAviable(id);
    }

    protected override bool IsUpgradePurchased(Weapon weapon, int id)
    {
        return weapon.IsSilencerPurchased(id);
    }

    protected override void PurchaseUpgrade(Weapon weapon, int id)
    {
        weapon.PurchaseSilencer(id);
    }

    protected override int CurrentUpgradeId(Weapon weapon)
    {
        return weapon.CurrentSilencerId;
    }

    protected override void EquipUpgrade(Weapon weapon, int id)
    {
        weapon.SetSilencer(id);
    }

    /// <summary>
    /// The same handler instance must be passed to UnsubscribeEquipState, because delegate removal
    /// matches by method and target.
    /// </summary>
    protected override void SubscribeEquipState(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
        weapon.OnSilencerEquipStateChanged += handler;
    }

    protected override void UnsubscribeEquipState(Weapon weapon, GUIUtils.UpgradeEquipStateChangedDelegate handler)
    {
        weapon.OnSilencerEquipStateChanged -= handler;
    }
}
