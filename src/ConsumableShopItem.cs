/*
 * Shop item with a count read from XML, defaulting to 1, and always equipped on purchase.
 */
using System.Xml;

public class ConsumableShopItem : InventoryShopItem
{
    public int count;

    public override void Load(XmlNode node)
    {
        base.Load(node);
        count = ReadInt(node, "count", 1);
    }

    public override bool ShouldEquipOnPurchase()
    {
        return true;
    }
}
