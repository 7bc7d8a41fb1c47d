/*
 * In-app purchase that delivers a specific store item instead of currency. itemId names that item
 * in the shop config, and Name and FullPrefab fall back to the item's values when this entry
 * leaves its own empty. Buy requests the purchase without the base class's confirmation step.
 * Deliver gives the referenced item, or only logs an error when the id is unknown.
 */
using System.Xml;
using UnityEngine;
using Zenmetor.Localization;

public class DirectShopItem : CurrencyShopItem
{
    public string itemId = string.Empty;
    private string _fullPrefab = string.Empty;

    public override void Load(XmlNode node)
    {
        base.Load(node);
        itemId = ReadString(node, "itemId", string.Empty);
        _fullPrefab = ReadString(node, "fullPrefab", string.Empty);
    }

    private InventoryShopItem Item
    {
        // Looked up on every access; null when no shop config exists or the id names something
        // that is not an InventoryShopItem.
        get { return Singleton.ShopConfig != null ? Singleton.ShopConfig.FindItemById(itemId) as InventoryShopItem : null; }
    }

    public string Name
    {
        get
        {
            InventoryShopItem item = Item;
            string key = string.IsNullOrEmpty(nameId) && item != null ? item.NameId : nameId;
            return Strings.GetString(key);
        }
    }

    public string FullPrefab
    {
        get
        {
            InventoryShopItem item = Item;
            return string.IsNullOrEmpty(_fullPrefab) && item != null ? item.FullPrefab : _fullPrefab;
        }
    }

    public override void Buy()
    {
        RequestPurchase();
    }

    public override void Deliver()
    {
        InventoryShopItem item = Item;
        if (item == null)
        {
            Debug.LogError("Store: direct item " + id + " refers to unknown item " + itemId);
            return;
        }
        item.Give();
        Debug.Log("Store: delivered " + itemId + " for " + productId);
        if (Singleton.IAPLoading != null)
        {
            Singleton.IAPLoading.CreateSuccessDialog(this);
        }
    }
}
