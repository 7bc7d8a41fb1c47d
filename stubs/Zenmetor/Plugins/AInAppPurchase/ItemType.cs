// Stand-in for Zenmetor.Plugins.AInAppPurchase.ItemType: the kind of a store product.
using System;

namespace Zenmetor.Plugins.AInAppPurchase
{
    [Flags]
    public enum ItemType
    {
        Consumable = 1,
        Subscription = 2
    }
}
