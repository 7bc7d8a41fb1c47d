// Stand-in for Zenmetor.Plugins.AInAppPurchase.Receipt: the store's receipt of a purchase; Confirm consumes it.
using UnityEngine;

namespace Zenmetor.Plugins.AInAppPurchase
{
    public class Receipt
    {
        private readonly string _sku;
        private readonly ItemType _type;
        private readonly string _developerPayload;
        private readonly string _data;

        public Receipt(string sku, ItemType type, string developerPayload, string data)
        {
            _sku = sku;
            _type = type;
            _developerPayload = developerPayload;
            _data = data;
        }

        public string SKU
        {
            get { return _sku; }
        }

        public ItemType Type
        {
            get { return _type; }
        }

        public string DeveloperPayload
        {
            get { return _developerPayload; }
        }

        public string Data
        {
            get { return _data; }
        }

        public void Confirm()
        {
            Debug.Log("AInAppPurchase: receipt of " + _sku + " confirmed");
        }
    }
}
