/*
 * One-time initializer: the first Init clears buyDirect and marks the manager initialized, and
 * later calls do nothing.
 */
using UnityEngine;

public static class TapJoyManager
{
    public static bool buyDirect;

    public static bool IsInitialized { get; private set; }

    public static void Init()
    {
        if (IsInitialized)
        {
            return;
        }
        buyDirect = false;
        IsInitialized = true;
        Debug.Log("TapJoy initialized");
    }
}
