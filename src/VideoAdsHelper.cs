/*
 * Marks video ads as initialized once and logs it; later Init calls do nothing.
 */
using UnityEngine;

public static class VideoAdsHelper
{
    public static bool IsInitialized { get; private set; }

    public static void Init()
    {
        if (IsInitialized)
        {
            return;
        }
        IsInitialized = true;
        Debug.Log("Video ads initialized");
    }
}
