/*
 * Store entry for a real-money product. It reads productId from config and, when bought, asks the
 * in-app purchase plugin for a consumable purchase of that id. Deliver does nothing here.
 */
using System.Xml;
using UnityEngine;
using Zenmetor.Plugins.AInAppPurchase;

public class IAPShopConfigItem : ShopConfigItem
{
    public enum State
    {
        AvailableForPurchase
    }

    public string productId = string.Empty;
    public State state = State.AvailableForPurchase;

    public override void Load(XmlNode node)
    {
        base.Load(node);
        productId = ReadString(node, "productId", string.Empty);
    }

    public virtual void Buy()
    {
        RequestPurchase();
    }

    protected void RequestPurchase()
    {
        // The id is trimmed and lowercased first, so " Gems_Pack " is requested as "gems_pack".
        string sku = productId.Trim().ToLower();
        Debug.Log("Store: purchase requested " + sku);
        AInAppPurchase.RequestPurchase(sku, ItemType.Consumable);
    }

    public virtual void Deliver()
    {
    }
}
