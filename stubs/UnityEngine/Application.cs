// Stand-in for UnityEngine.Application: level loading through EngineLoop, paths and URL requests; the device is on the network unless CK2_OFFLINE=1.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Always false here, unlike Unity, where it is true while running in the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        public static string unityVersion { get { return "4.6.0f3"; } }
        public static NetworkReachability internetReachability { get; set; } = Environment.GetEnvironmentVariable("CK2_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string loadedLevelName { get { return EngineLoop.LoadedLevelName; } }

        public static void LoadLevel(int index)
        {
            EngineLoop.LoadLevel(index);
        }

        public static void LoadLevel(string name)
        {
            EngineLoop.LoadLevel(name);
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            AsyncOperation operation = new AsyncOperation();
            return EngineLoop.RequestLoad(-1, name, true, operation) ? operation : null;
        }

        public static void OpenURL(string url)
        {
            // Only logs and records the URL; Unity actually opens it.
            Debug.Log("OpenURL: " + url);
            EngineLoop.LastOpenedUrl = url;
        }

        public static string dataPath { get { return Resources.AssetsFolder; } }

        public static string persistentDataPath
        {
            get
            {
                string path = EngineLoop.PersistentDataPath;
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
