// Stand-in for Zenmetor.Plugins.AInAppPurchase.GWallet: subscription registration; logs what it is given.
using UnityEngine;

namespace Zenmetor.Plugins.AInAppPurchase
{
    public static class GWallet
    {
        public static void Subscribe(string jsonPurchases, string userId)
        {
            Debug.Log("GWallet: subscription " + jsonPurchases + " for user '" + userId + "'");
        }
    }
}
