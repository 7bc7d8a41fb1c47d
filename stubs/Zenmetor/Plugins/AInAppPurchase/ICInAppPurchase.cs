// Stand-in for Zenmetor.Plugins.AInAppPurchase.ICInAppPurchase: the product list received from the store (null until a query was answered).
namespace Zenmetor.Plugins.AInAppPurchase
{
    public class ICInAppPurchase
    {
        private static readonly ICInAppPurchase _instance = new ICInAppPurchase();

        public static ICInAppPurchase GetInstance()
        {
            return _instance;
        }

        public ItemDescription[] GetAvailableProducts()
        {
            return AInAppPurchase.AvailableProducts;
        }
    }
}
