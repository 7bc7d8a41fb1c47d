/*
 * Shop entry for grenades. Its name and prefab come from the grenade type that the grenades
 * manager finds for gameId, when there is one. Buying adds count grenades to the player and,
 * because ShouldEquipOnPurchase returns true, makes that type the current grenade. Equip-state
 * listeners are notified through the player's grenade-amount delegate.
 */
using System.Xml;

public class GrenadeShopItem : InventoryShopItem
{
    public int count;

    public override void Load(XmlNode node)
    {
        base.Load(node);
        // One grenade per purchase when the node gives no count.
        count = ReadInt(node, "count", 1);
    }

    public GrenadeType CurrentGrenadeType
    {
        // Null when there is no manager or it has no type for gameId; the overrides below then
        // fall back to the base defaults.
        get { return Singleton.GrenadesManager != null ? Singleton.GrenadesManager.GetGrenadeTypeByID(gameId) : null; }
    }

    protected override string DefaultNameId
    {
        get { return CurrentGrenadeType != null ? CurrentGrenadeType.NameID : base.DefaultNameId; }
    }

    protected override string DefaultFullPrefab
    {
        get { return CurrentGrenadeType != null ? CurrentGrenadeType.FullPrefab : base.DefaultFullPrefab; }
    }

    protected override string DefaultShortClassName
    {
        get { return "Grenade"; }
    }

    protected override bool HookEquipState()
    {
        // Returning false lets the base class try the hook again when the next listener is added.
        if (Singleton.Player == null)
        {
            return false;
        }
        Singleton.Player.AddGrenadesAmountChangedDelegate(RaiseEquipStateChanged);
        return true;
    }

    public override bool IsEquipped()
    {
        return Singleton.Player != null && CurrentGrenadeType != null && Singleton.Player.CurrentGrenade == CurrentGrenadeType;
    }

    public override bool IsCountableEquipedItem()
    {
        return true;
    }

    public override bool ShouldEquipOnPurchase()
    {
        return true;
    }

    protected override void Grant()
    {
        // Needs Singleton.Player to be set.
        Singleton.Player.AddGrenades(gameId, count);
    }

    public override void Equip()
    {
        if (CurrentGrenadeType != null)
        {
            Singleton.Player.CurrentGrenade = CurrentGrenadeType;
        }
    }
}
