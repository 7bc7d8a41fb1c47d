/*
 * In-app purchase item that grants soft or hard currency. Load reads the amount, currency type,
 * badge, sale text and an optional default price from the item's XML node. Buy logs the click,
 * then either hands the item to the IAP loading UI for confirmation or requests the purchase
 * directly. Deliver credits the player, logs analytics, notifies OtOffer and shows a success
 * dialog when the loading UI exists.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;

public class CurrencyShopItem : IAPShopConfigItem
{
    public int amount;
    public string currency = InventoryShopItem.CURRENCY_SOFT;
    public string badgeType = string.Empty;
    public string saleDescription = string.Empty;
    public float? defaultPrice;

    public override void Load(XmlNode node)
    {
        base.Load(node);
        amount = ReadInt(node, "amount", 0);
        currency = ReadString(node, "currency", InventoryShopItem.CURRENCY_SOFT);
        badgeType = ReadString(node, "badgeType", string.Empty);
        saleDescription = ReadString(node, "saleDescription", string.Empty);
        defaultPrice = ReadNullableFloat(node, "defaultPrice");
    }

    /// <summary>
    /// Only an exact CURRENCY_HARD match counts as hard; any other value, including unknown ones,
    /// is delivered as soft currency.
    /// </summary>
    public bool IsHardCurrency
    {
        get { return InventoryShopItem.CURRENCY_HARD.Equals(currency); }
    }

    public float GetPrice()
    {
        return defaultPrice.HasValue ? defaultPrice.Value : 0f;
    }

    /// <summary>
    /// Invariant culture keeps a dot as the decimal mark, so 4.99 gives "$4.99"; without a default
    /// price the result is "$0.00".
    /// </summary>
    public string GetPriceAsString()
    {
        return "$" + GetPrice().ToString("0.00", CultureInfo.InvariantCulture);
    }

    public override void Buy()
    {
        Analytics.LogIAPBuyClicked(this);
        if (Singleton.IAPLoading != null)
        {
            Singleton.IAPLoading.ShowIAPBuyConfirmation(this);
        }
        else
        {
            RequestPurchase();
        }
    }

    public override void Deliver()
    {
        if (IsHardCurrency)
        {
            Singleton.Player.AddHardCurrency(amount, Player.CurrencySource.None, "CREDIT_IN_APP_PURCHASE", nameId, this);
        }
        else
        {
            Singleton.Player.AddSoftCurrency(amount, Player.CurrencySource.None, nameId, "CREDIT_IN_APP_PURCHASE", this);
        }
        Debug.Log("Store: delivered " + amount + " " + currency + " for " + productId);

        Analytics.LogMoneySpent(this);
        OtOffer.RaiseCurrencyPurchased(IsHardCurrency, this);
        if (Singleton.IAPLoading != null)
        {
            Singleton.IAPLoading.CreateSuccessDialog(this);
        }
    }
}
