using System.Collections.Generic;

public static class FlurryCache
{
    public class FlurryEvent
    {
        public string Name;
        public Dictionary<string, object> Parameters;

        public FlurryEvent(string name, Dictionary<string, object> parameters)
        {
            Name = name;
            Parameters = parameters;
        }
    }

    private static readonly List<FlurryEvent> _pending = new List<FlurryEvent>();
    private static bool _isInitialized;

    public static void Init()
    {
        _isInitialized = true;
        foreach (FlurryEvent pending in _pending)
        {
            Send(pending);
        }
        _pending.Clear();
    }

    public static void LogEvent(string eventName, Dictionary<string, object> data)
    {
        FlurryEvent flurryEvent = new FlurryEvent(eventName, data != null ? new Dictionary<string, object>(data) : new Dictionary<string, object>());
        if (_isInitialized)
        {
            Send(flurryEvent);
        }
        else
        {
            _pending.Add(flurryEvent);
        }
    }

    private static void Send(FlurryEvent flurryEvent)
    {
        AStats.Flurry.LogEvent(flurryEvent.Name, flurryEvent.Parameters);
    }
}
