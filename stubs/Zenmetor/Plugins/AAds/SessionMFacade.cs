// Stand-in for Zenmetor.Plugins.AAds.SessionMFacade (SessionM rewards): the user is opted out; logged actions are recorded.
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Plugins.AAds.SessionM;

namespace Zenmetor.Plugins.AAds
{
    public static class SessionMFacade
    {
        public static readonly List<string> LoggedActions = new List<string>();
        private static readonly UserInfo _optedOutUser = new UserInfo(true, 0);

        public static void Init()
        {
            Debug.Log("SessionM: initialized (stand-in, user opted out)");
        }

        public static void LaunchPortal()
        {
            Debug.Log("SessionM: no portal here");
        }

        public static UserInfo GetUserInfo()
        {
            return _optedOutUser;
        }

        public static void LogAction(string action)
        {
            LoggedActions.Add(action);
            Debug.Log("SessionM: action " + action);
        }
    }
}
