/*
 * Persists an overriding quality tier in PlayerPrefs under a fixed key; reading gives DROID_N1
 * until an override is saved.
 */
using UnityEngine;

public static class AndroidQualitySettings
{
    private const string OVERRIDE_KEY = "AndroidQualitySettings.Override";

    public static AndroidQuality Quality
    {
        get { return (AndroidQuality)PlayerPrefs.GetInt(OVERRIDE_KEY, (int)AndroidQuality.DROID_N1); }
    }

    public static void OverrideQualitySetting(AndroidQuality quality)
    {
        PlayerPrefs.SetInt(OVERRIDE_KEY, (int)quality);
    }
}
