// Stand-in for Zenmetor.Plugins.AInAppPurchase.ItemDescription: a product the store knows.
namespace Zenmetor.Plugins.AInAppPurchase
{
    public class ItemDescription
    {
        private readonly string _sku;

        public ItemDescription(string sku)
        {
            _sku = sku;
        }

        public string SKU
        {
            get { return _sku; }
        }
    }
}
