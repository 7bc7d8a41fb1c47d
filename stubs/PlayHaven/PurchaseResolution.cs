// Stand-in for the PlayHaven SDK: how an in-app purchase ended, as reported to PlayHaven.
namespace PlayHaven
{
    public enum PurchaseResolution
    {
        Buy,
        Cancel
    }
}
