using System.Collections.Generic;
using UnityEngine;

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

    private static readonly object _lock = new object();
    private static readonly List<FlurryEvent> _pending = new List<FlurryEvent>();
    private static readonly List<FlurryEvent> _sent = new List<FlurryEvent>();
    private static bool _isInitialized;

    public static List<FlurryEvent> SentEvents
    {
        get
        {
            lock (_lock)
            {
                return new List<FlurryEvent>(_sent);
            }
        }
    }

    public static void Init()
    {
        lock (_lock)
        {
            _isInitialized = true;
            foreach (FlurryEvent pending in _pending)
            {
                Send(pending);
            }
            _pending.Clear();
        }
    }

    public static void LogEvent(string eventName, Dictionary<string, object> data)
    {
        FlurryEvent flurryEvent = new FlurryEvent(eventName, data != null ? new Dictionary<string, object>(data) : new Dictionary<string, object>());
        lock (_lock)
        {
            if (_isInitialized)
            {
                Send(flurryEvent);
            }
            else
            {
                _pending.Add(flurryEvent);
            }
        }
    }

    private static void Send(FlurryEvent flurryEvent)
    {
        _sent.Add(flurryEvent);
        Debug.Log("Flurry event " + flurryEvent.Name + " (" + flurryEvent.Parameters.Count + " parameters)");
    }
}
