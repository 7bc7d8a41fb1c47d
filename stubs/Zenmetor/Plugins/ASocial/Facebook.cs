// Stand-in for Zenmetor.Plugins.ASocial.Facebook: no Facebook session here; never logged in, nothing posted.
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.ASocial
{
    public static class Facebook
    {
        public enum FeedType
        {
            Name,
            Caption,
            Description,
            Picture,
            Link
        }

        public enum AppRequestType
        {
            Message
        }

        public static void Init()
        {
            Debug.Log("Facebook: not available here");
        }

        public static bool IsLoggedIn()
        {
            return false;
        }

        public static void Login()
        {
            Debug.Log("Facebook: login unavailable");
        }

        public static void Post(Dictionary<FeedType, string> feed, bool showDialog)
        {
            Debug.Log("Facebook: not logged in, post not sent");
        }

        public static void Request(Dictionary<AppRequestType, string> request)
        {
            Debug.Log("Facebook: not logged in, request not sent");
        }
    }
}
