// Stand-in for the ANotificationManager local-notifications plug-in: keeps the notifications URL and whether notifications are on.
using UnityEngine;

public static class ANotificationManager
{
    private static string _notificationsUrl;
    private static bool _enabled = true;

    public static string NotificationsUrl
    {
        get { return _notificationsUrl; }
    }

    public static bool IsEnabled
    {
        get { return _enabled; }
    }

    public static void Init(string notificationsUrl)
    {
        _notificationsUrl = notificationsUrl;
        Debug.Log("ANotificationManager: notifications from " + notificationsUrl);
    }

    public static void SetEnabled(bool enabled)
    {
        _enabled = enabled;
        Debug.Log("ANotificationManager: notifications " + (enabled ? "on" : "off"));
    }
}
