/*
 * Holds two process-wide flags: whether server time is requested, set by Init along with a log
 * line, and a pending flag set by EnablePending.
 */
using UnityEngine;

public static class ServerTime
{
    public static bool UseServerTime { get; private set; }
    public static bool IsPendingEnabled { get; private set; }

    public static void Init(bool useServerTime)
    {
        UseServerTime = useServerTime;
        Debug.Log("ServerTime: " + (useServerTime ? "server clock requested, local clock until it answers" : "local clock"));
    }

    public static void EnablePending(bool enable)
    {
        IsPendingEnabled = enable;
    }
}
