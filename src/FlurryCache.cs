/*
 * Holds back Flurry events logged before Init and sends them in order when Init runs; after that,
 * events go straight through.
 */
using System.Collections.Generic;

public static class FlurryCache
{
    private static readonly List<KeyValuePair<string, Dictionary<string, object>>> _pending = new List<KeyValuePair<string, Dictionary<string, object>>>();
    private static bool _isInitialized;

    public static void Init()
    {
        _isInitialized = true;
        foreach (KeyValuePair<string, Dictionary<string, object>> pending in _pending)
        {
            AStats.Flurry.LogEvent(pending.Key, pending.Value);
        }
        _pending.Clear();
    }

    public static void LogEvent(string eventName, Dictionary<string, object> data)
    {
        // Copying the data means later changes by the caller do not alter a queued or sent event;
        // null data becomes an empty set.
        Dictionary<string, object> parameters = data != null ? new Dictionary<string, object>(data) : new Dictionary<string, object>();
        if (_isInitialized)
        {
            AStats.Flurry.LogEvent(eventName, parameters);
        }
        else
        {
            _pending.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, parameters));
        }
    }
}
