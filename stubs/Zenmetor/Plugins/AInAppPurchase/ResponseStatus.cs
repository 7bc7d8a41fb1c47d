// Stand-in for Zenmetor.Plugins.AInAppPurchase.ResponseStatus: how the store answered a query.
namespace Zenmetor.Plugins.AInAppPurchase
{
    public enum ResponseStatus
    {
        Success
    }
}
