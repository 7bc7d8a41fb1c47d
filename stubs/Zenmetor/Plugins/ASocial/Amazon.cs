// Stand-in for Zenmetor.Plugins.ASocial.Amazon (Amazon GameCircle): no GameCircle service here; nothing is synchronised.
using UnityEngine;

namespace Zenmetor.Plugins.ASocial
{
    public static class Amazon
    {
        public enum GameCircleFeatures
        {
            Achievements
        }

        public static void Init(GameCircleFeatures features)
        {
            Debug.Log("Amazon GameCircle: not available here (" + features + ")");
        }

        public static void Sync(string description, string conflictMode)
        {
            Debug.Log("Amazon GameCircle: not available, \"" + description + "\" not synchronised");
        }
    }
}
