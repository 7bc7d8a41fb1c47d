/*
 * Shop entry that stands for a set of other inventory items, listed by id in its XML, and gives
 * each of them when granted.
 */
using System.Collections.Generic;
using System.Xml;

public class BundleShopItem : InventoryShopItem
{
    private readonly List<string> _itemIds = new List<string>();

    public override void Load(XmlNode node)
    {
        base.Load(node);
        _itemIds.Clear();
        // The items attribute is a comma-separated id list; blanks are dropped and spaces trimmed,
        // so "a, ,b" gives a and b.
        foreach (string itemId in ReadString(node, "items", string.Empty).Split(','))
        {
            if (itemId.Trim().Length > 0)
            {
                _itemIds.Add(itemId.Trim());
            }
        }
    }

    public List<InventoryShopItem> Items
    {
        // Resolved on every read. Ids that are missing from the shop config, or that are not
        // inventory items, are skipped, and a missing config gives an empty list.
        get
        {
            List<InventoryShopItem> result = new List<InventoryShopItem>();
            if (Singleton.ShopConfig == null)
            {
                return result;
            }
            foreach (string itemId in _itemIds)
            {
                InventoryShopItem item = Singleton.ShopConfig.FindItemById(itemId) as InventoryShopItem;
                if (item != null)
                {
                    result.Add(item);
                }
            }
            return result;
        }
    }

    protected override string DefaultShortClassName
    {
        get { return "Bundle"; }
    }

    protected override void Grant()
    {
        // Calls each item's own Give, so every item is granted however that item type grants
        // itself.
        foreach (InventoryShopItem item in Items)
        {
            item.Give();
        }
    }
}
