// Stand-in for Zenmetor.Plugins.AAds.Gifting: the gifting offer wall; no offers here, launches are only logged.
using UnityEngine;

namespace Zenmetor.Plugins.AAds
{
    public static class Gifting
    {
        private static int _launchCount;

        public static int LaunchCount
        {
            get { return _launchCount; }
        }

        public static void Init()
        {
            Debug.Log("Gifting: initialized (stand-in, no offers)");
        }

        public static void Launch()
        {
            _launchCount++;
            Debug.Log("Gifting: no offers to show");
        }
    }
}
