/*
 * Keeps an in-memory schedule of tagged notification messages behind a lazily created singleton;
 * both Instance and Init create it on first use. Each message stores its localized text and an
 * absolute UTC fire time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PushNotificationsManager
{
    public class Message
    {
        public string Tag;
        public string Text;
        public DateTime FireTime;

        public Message(string tag, string text, DateTime fireTime)
        {
            Tag = tag;
            Text = text;
            FireTime = fireTime;
        }
    }

    private static PushNotificationsManager _instance;

    public static PushNotificationsManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new PushNotificationsManager();
            }
            return _instance;
        }
    }

    private readonly List<Message> _messages = new List<Message>();

    public static void Init()
    {
        if (_instance == null)
        {
            _instance = new PushNotificationsManager();
        }
    }

    public void AddMessage(string tag, string text, int delaySec)
    {
        // The text argument is a localization key, and the stored message holds the looked-up
        // string.
        string localizedText = Zenmetor.Localization.Strings.GetString(text);
        // Fire time is absolute: a delay of 60 seconds stores the current UTC time plus one
        // minute.
        _messages.Add(new Message(tag, localizedText, DateTime.UtcNow.AddSeconds(delaySec)));
        Debug.Log("Push notification '" + tag + "' scheduled in " + delaySec + " s");
    }

    public void ClearMessages(string tag)
    {
        // Removes every message with this tag; a tag with no messages leaves the list unchanged.
        _messages.RemoveAll(m => m.Tag == tag);
    }
}
