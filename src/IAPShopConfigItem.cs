using System.Globalization;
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
    public float? defaultPrice;

    public override void Load(XmlNode node)
    {
        base.Load(node);
        productId = ReadString(node, "productId", string.Empty);
        defaultPrice = ReadNullableFloat(node, "defaultPrice");
    }

    public float GetPrice()
    {
        return defaultPrice.HasValue ? defaultPrice.Value : 0f;
    }

    public string GetPriceAsString()
    {
        return "$" + GetPrice().ToString("0.00", CultureInfo.InvariantCulture);
    }

    public virtual void Buy()
    {
        RequestPurchase();
    }

    protected void RequestPurchase()
    {
        string sku = productId.Trim().ToLower();
        Debug.Log("Store: purchase requested " + sku);
        AInAppPurchase.RequestPurchase(sku, ItemType.Consumable);
    }

    public virtual void Deliver()
    {
    }
}
