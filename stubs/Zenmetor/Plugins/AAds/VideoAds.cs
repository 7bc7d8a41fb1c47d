// Stand-in for Zenmetor.Plugins.AAds.VideoAds: no video ads here.
using UnityEngine;

namespace Zenmetor.Plugins.AAds
{
    public static class VideoAds
    {
        public static void Init(object gameObject)
        {
            Debug.Log("VideoAds: initialized (stand-in, no videos)");
        }
    }
}
