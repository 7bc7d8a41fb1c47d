// Stand-in for the AStats analytics plug-in (Flurry, MobileAppTracking, Kontagent sessions): records what it is given and logs it.
using System.Collections.Generic;
using UnityEngine;

public static class AStats
{
    public static void Init()
    {
        Debug.Log("AStats: initialized (stand-in)");
    }

    public static class Flurry
    {
        public static readonly List<Event> Events = new List<Event>();

        public static void SetExtras(string[] keysAndValues)
        {
            Debug.Log("Flurry: extras " + string.Join(",", keysAndValues));
        }

        public static void StartSession()
        {
            Debug.Log("Flurry: session started");
        }

        public static void LogEvent(string name, Dictionary<string, object> parameters)
        {
            Events.Add(new Event(name, parameters));
            Debug.Log("Flurry event " + name + " (" + parameters.Count + " parameters)");
        }

        public class Event
        {
            public readonly string Name;
            public readonly Dictionary<string, object> Parameters;

            public Event(string name, Dictionary<string, object> parameters)
            {
                Name = name;
                Parameters = parameters;
            }
        }
    }

    public static class MobileAppTracking
    {
        public static readonly List<string> Actions = new List<string>();

        /// <summary>
        /// Empty in this stub, so no tracker is started where the plug-in would start one;
        /// TrackAction still records and logs each action.
        /// </summary>
        public static void Init()
        {
        }

        public static void TrackAction(string action)
        {
            Actions.Add(action);
            Debug.Log("MobileAppTracking: " + action);
        }
    }

    public static class Kontagent
    {
        public static void StartSession()
        {
            Debug.Log("Kontagent: session started");
        }

        public static void EndSession()
        {
            Debug.Log("Kontagent: session ended");
        }
    }
}
