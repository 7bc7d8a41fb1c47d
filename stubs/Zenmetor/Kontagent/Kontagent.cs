// Stand-in for Zenmetor.Kontagent.Kontagent: analytics; records the events and revenue it is given in Events and logs them.
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Kontagent
{
    public static class Kontagent
    {
        public static readonly List<Event> Events = new List<Event>();

        public static void LogEvent(string eventName, string st1, string st2, string st3, int? level, int? value, Dictionary<string, string> data)
        {
            Event logged = new Event(eventName, st1, st2, st3, level, value, data != null ? new Dictionary<string, string>(data) : null);
            Events.Add(logged);
            Debug.Log("Kontagent: " + logged);
        }

        public static void RevenueTracking(int revenueInCents)
        {
            Debug.Log("Kontagent: revenue " + revenueInCents + " cents");
        }

        public class Event
        {
            public readonly string Name;
            public readonly string St1;
            public readonly string St2;
            public readonly string St3;
            public readonly int? Level;
            public readonly int? Value;
            public readonly Dictionary<string, string> Data;

            public Event(string name, string st1, string st2, string st3, int? level, int? value, Dictionary<string, string> data)
            {
                Name = name;
                St1 = st1;
                St2 = st2;
                St3 = st3;
                Level = level;
                Value = value;
                Data = data;
            }

            public override string ToString()
            {
                string text = Name + " [" + St1 + "|" + St2 + "|" + St3 + "] level=" + Level + " value=" + Value;
                if (Data != null)
                {
                    foreach (KeyValuePair<string, string> pair in Data)
                    {
                        text += " " + pair.Key + "=" + pair.Value;
                    }
                }
                return text;
            }
        }
    }
}
