// Stand-in for the ANotificationManager local-notifications plug-in: logs the notifications URL and keeps whether notifications are on.
using UnityEngine;

public static class ANotificationManager
{
    private static bool _enabled = true;

    public static bool IsEnabled
    {
        get { return _enabled; }
    }

    public static void Init(string notificationsUrl)
    {
        Debug.Log("ANotificationManager: notifications from " + notificationsUrl);
    }

    public static void SetEnabled(bool enabled)
    {
        _enabled = enabled;
        Debug.Log("ANotificationManager: notifications " + (enabled ? "on" : "off"));
    }
}
