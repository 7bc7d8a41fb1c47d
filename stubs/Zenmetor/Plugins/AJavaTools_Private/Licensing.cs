// Stand-in for Zenmetor.Plugins.AJavaTools_Private.Licensing: the licence notes of the plug-ins, here the list of stand-ins.
namespace Zenmetor.Plugins.AJavaTools_Private
{
    public static class Licensing
    {
        public static string GetPluginsLicenses()
        {
            return "Plug-ins: stand-ins for AJavaTools, AStats (Flurry, MobileAppTracking, Kontagent), AAds (KInvite, ChartBoost, Tapjoy, Gifting, VideoAds, SessionM), "
                + "Play Games, Amazon GameCircle, Facebook, iCloud, in-app billing and notifications; no third-party code is included.";
        }
    }
}
