// Stand-in for Zenmetor.Plugins.AInAppPurchase.AInAppPurchase (store billing): answers unpaid, on the next frame as a store answers later; a purchase completes only through CompletePurchaseForTest.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.AInAppPurchase
{
    public static class AInAppPurchase
    {
        public static event EventHandler<ReceiptReceivedEventArgs> PurchasePending;
        public static event EventHandler<ReceiptReceivedEventArgs> PurchaseFailed;
        public static event EventHandler<ReceiptReceivedEventArgs> PurchaseCancelled;
        public static event EventHandler<StoreItemsReceivedEventArgs> StoreItemsReceived;

        public static readonly List<string> RequestedPurchases = new List<string>();
        private static ItemDescription[] _availableProducts;

        public static string UserID
        {
            get { return string.Empty; }
        }

        internal static ItemDescription[] AvailableProducts
        {
            get { return _availableProducts; }
        }

        public static void QueryStoreItems(List<string> skus)
        {
            List<ItemDescription> items = new List<ItemDescription>();
            foreach (string sku in skus)
            {
                items.Add(new ItemDescription(sku));
            }
            _availableProducts = items.ToArray();
            Debug.Log("AInAppPurchase: " + items.Count + " store items");
            EventHandler<StoreItemsReceivedEventArgs> handler = StoreItemsReceived;
            if (handler != null)
            {
                handler(null, new StoreItemsReceivedEventArgs(ResponseStatus.Success, items));
            }
        }

        private sealed class Answer : MonoBehaviour
        {
        }

        public static void RequestPurchase(string sku, ItemType type)
        {
            RequestedPurchases.Add(sku);
            GameObject go = new GameObject("AInAppPurchase");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<Answer>().StartCoroutine(AnswerUnpaid(go, new Receipt(sku, type, string.Empty, string.Empty)));
        }

        private static IEnumerator AnswerUnpaid(GameObject go, Receipt receipt)
        {
            yield return null;
            UnityEngine.Object.Destroy(go);
            Debug.Log("AInAppPurchase: purchase of " + receipt.SKU + " not paid, cancelled");
            EventHandler<ReceiptReceivedEventArgs> handler = PurchaseCancelled;
            if (handler != null)
            {
                handler(null, new ReceiptReceivedEventArgs(receipt, false));
            }
        }

        public static Receipt CompletePurchaseForTest(string sku, ItemType type = ItemType.Consumable)
        {
            Receipt receipt = new Receipt(sku, type, string.Empty, "[]");
            Debug.Log("AInAppPurchase: test completes the purchase of " + sku);
            EventHandler<ReceiptReceivedEventArgs> handler = PurchasePending;
            if (handler != null)
            {
                handler(null, new ReceiptReceivedEventArgs(receipt, false));
            }
            return receipt;
        }
    }
}
