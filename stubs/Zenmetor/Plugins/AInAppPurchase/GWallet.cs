// Stand-in for Zenmetor.Plugins.AInAppPurchase.GWallet: subscription registration; records what it is given.
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.AInAppPurchase
{
    public static class GWallet
    {
        public static readonly List<string> Subscriptions = new List<string>();

        public static void Subscribe(string jsonPurchases, string userId)
        {
            Subscriptions.Add(jsonPurchases);
            Debug.Log("GWallet: subscription " + jsonPurchases + " for user '" + userId + "'");
        }
    }
}
