// Stand-in for Zenmetor.Broadcasting: named messages sent to whoever listens for them.
using System;
using System.Collections.Generic;

namespace Zenmetor.Broadcasting
{
    public static class Broadcaster
    {
        private static readonly Dictionary<string, Action<object>> _listeners = new Dictionary<string, Action<object>>();

        public static void AddListener(string message, Action<object> listener)
        {
            Action<object> existing;
            _listeners.TryGetValue(message, out existing);
            _listeners[message] = existing + listener;
        }

        public static void RemoveListener(string message, Action<object> listener)
        {
            Action<object> existing;
            if (_listeners.TryGetValue(message, out existing))
            {
                _listeners[message] = existing - listener;
            }
        }

        public static void Broadcast(string message, object argument)
        {
            Action<object> listeners;
            if (_listeners.TryGetValue(message, out listeners) && listeners != null)
            {
                listeners(argument);
            }
        }
    }
}
