using System.Xml;
using UnityEngine;
using Zenmetor.Plugins.AInAppPurchase;

public class IAPShopConfigItem : ShopConfigItem
{
    public enum State
    {
        AvailableForPurchase,
        Purchasing
    }

    public string productId = string.Empty;
    public State state = State.AvailableForPurchase;

    public override void Load(XmlNode node)
    {
        base.Load(node);
        productId = ReadString(node, "productId", string.Empty);
    }

    private string Sku
    {
        get { return productId.Trim().ToLower(); }
    }

    public virtual void Buy()
    {
        if (state != State.AvailableForPurchase)
        {
            return;
        }
        RequestPurchase();
    }

    protected void RequestPurchase()
    {
        state = State.Purchasing;
        AInAppPurchase.PurchasePending += OnPurchaseResolved;
        AInAppPurchase.PurchaseFailed += OnPurchaseResolved;
        AInAppPurchase.PurchaseCancelled += OnPurchaseResolved;
        Debug.Log("Store: purchase requested " + Sku);
        AInAppPurchase.RequestPurchase(Sku, ItemType.Consumable);
    }

    private void OnPurchaseResolved(object sender, ReceiptReceivedEventArgs e)
    {
        if (e != null && e.Receipt != null && e.Receipt.SKU != null && !Sku.Equals(e.Receipt.SKU.Trim().ToLower()))
        {
            return;
        }
        AInAppPurchase.PurchasePending -= OnPurchaseResolved;
        AInAppPurchase.PurchaseFailed -= OnPurchaseResolved;
        AInAppPurchase.PurchaseCancelled -= OnPurchaseResolved;
        state = State.AvailableForPurchase;
    }

    public virtual void Deliver()
    {
        state = State.AvailableForPurchase;
    }
}
