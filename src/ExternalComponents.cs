/*
 * Starts the game's native and third-party services once per run and wires localized asset bundles
 * into the asset mapper. Init runs service setup in a fixed order behind a flag; InitAssetMapping
 * picks the current locale's localization group, falling back to English, and marks mapping ready
 * only when the English group loads.
 */
using System;
using Zenmetor;
using Zenmetor.AssetBundles;
using Zenmetor.AssetMapping;
using Zenmetor.Plugins.AAds;
using Zenmetor.Plugins.ASocial;
using Zenmetor.Localization;
using UnityEngine;

public class ExternalComponents {

    /// <summary>
    /// Set only at the very end of Init, so a call that fails partway leaves it false and the next
    /// call starts over.
    /// </summary>
    private static bool _initWasCalled = false;

    public static bool IsAssetMappingInitialized { get; private set; }

    public static void Init() {
        if (_initWasCalled) {
            return;
        }

        Mono.Runtime.InstallSignalHandlers();
        AJavaTools.Init(null);
        
        AJavaTools.Util.VerifySignature();

        AStats.Init();
        AStats.MobileAppTracking.Init();
        // The notification list location is built from the build type and build locale reported by
        // the Java tools layer.
        string notificationsFile = "http://notifications.example/PushNotifications/contractkiller2_" + AJavaTools.Properties.GetBuildType() + "/" + AJavaTools.Properties.GetBuildLocale() + "/notifications.txt";
        ANotificationManager.Init(notificationsFile);

        AAds.Init(null);
        Gifting.Init();

        AAds.KInvite.Init();
        VideoAds.Init(null);
        SessionMFacade.Init();
        AAds.ChartBoost.Init();

        AStats.Flurry.SetExtras(new string[]{"rooted",AJavaTools.DeviceInfo.IsDeviceRooted().ToString()});
        AStats.Flurry.StartSession();

        AJavaTools.Util.LogEventOBB();
        AJavaTools.Util.LogEventDataRestored();
        
        PlayHavenHelper.Init();
        KontagentHelper.Init();
        TapJoyManager.Init();
        VideoAdsHelper.Init();

		ServerTime.Init(true);
		ServerTime.EnablePending(true);

        // Play games services start only on devices that report support for them.
        if (PlayGameServices.IsPlayServicesSupportedOnDevice()) {
            PlayGameServices.Init(true, true, 7);
        }        

        Facebook.Init();

        if (Zenmetor.AJavaTools.Properties.IsBuildAmazon())
        {
            Amazon.Init(Amazon.GameCircleFeatures.Achievements);
        }

        _initWasCalled = true;
    }

    public static void InitAssetMapping() {
        PushNotificationsManager.Init();
        FlurryCache.Init();

        string enLocalization = string.Format("Assets/Localization/{0}.asset", "en");
        AssetGroup tagGroup = (AssetGroup)AssetBundles.Load(enLocalization, typeof(AssetGroup));
        // Without the English group nothing is mapped and IsAssetMappingInitialized stays false.
        if (tagGroup == null) {
            return;
        }

        // Example: locale "de" gives "Assets/Localization/de.asset"; if the bundles lack it, the
        // English path is used.
        string currLocalization = string.Format("Assets/Localization/{0}.asset", Strings.Locale);
        if (!AssetBundles.Contains(currLocalization)) {
            currLocalization = enLocalization;
        }
        AssetBundleGroupLoader loader = new AssetBundleGroupLoader(currLocalization);

        AssetMapper instance = AssetMapper.Instance;
        instance.TagGroup(tagGroup);
        instance.AddGroup(loader);

        IsAssetMappingInitialized = true;
    }
}
