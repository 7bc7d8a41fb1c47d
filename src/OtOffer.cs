/*
 * Base component for offers that react to game events: every enabled instance registers in one
 * shared static list, and each static Raise method calls the matching virtual hook on every
 * registered offer. Subclasses override only the hooks they need; the defaults do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OtOffer : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances; filled in OnEnable and emptied in OnDisable, so disabled offers
    /// receive no events.
    /// </summary>
    private static readonly List<OtOffer> _offers = new List<OtOffer>();

    public virtual void OnCurrencyPurchased(bool IsHardCurrency, CurrencyShopItem item)
    {
    }

    public virtual void OnGUILoaded()
    {
    }

    public virtual void OnInventoryItemPurchased(InventoryShopItem item)
    {
    }

    public virtual void OnPause(bool pause)
    {
    }

    public virtual void OnShopConfigLoaded()
    {
    }

    public virtual void OnTutorialFinished()
    {
    }

    private void OnEnable()
    {
        // The check prevents a second registration if OnEnable runs again without OnDisable.
        if (!_offers.Contains(this))
        {
            _offers.Add(this);
        }
    }

    private void OnDisable()
    {
        _offers.Remove(this);
    }

    private static void Raise(Action<OtOffer> hook)
    {
        // Iterates a copy so a hook that enables or disables offers does not change the list
        // during the loop; the null check skips destroyed Unity objects still listed.
        foreach (OtOffer offer in _offers.ToArray())
        {
            if (offer == null)
            {
                continue;
            }
            hook(offer);
        }
    }

    public static void RaiseCurrencyPurchased(bool isHardCurrency, CurrencyShopItem item)
    {
        Raise(o => o.OnCurrencyPurchased(isHardCurrency, item));
    }

    public static void RaiseGUILoaded()
    {
        Raise(o => o.OnGUILoaded());
    }

    public static void RaiseInventoryItemPurchased(InventoryShopItem item)
    {
        Raise(o => o.OnInventoryItemPurchased(item));
    }

    public static void RaisePause(bool pause)
    {
        Raise(o => o.OnPause(pause));
    }

    public static void RaiseShopConfigLoaded()
    {
        Raise(o => o.OnShopConfigLoaded());
    }
}
