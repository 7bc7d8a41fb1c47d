// Stand-in for UnityEngine.Application: level loading through EngineLoop, paths, URL and quit requests; the device is on the network unless CK2_OFFLINE=1.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isLoadingLevel { get { return EngineLoop.IsLoadPending; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";
        public static string unityVersion { get { return "4.6.0f3"; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = Environment.GetEnvironmentVariable("CK2_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int loadedLevel { get { return EngineLoop.LoadedLevel; } }
        public static string loadedLevelName { get { return EngineLoop.LoadedLevelName; } }
        public static int levelCount { get { return EngineLoop.SceneCount; } }

        public static void LoadLevel(int index)
        {
            EngineLoop.LoadLevel(index);
        }

        public static void LoadLevel(string name)
        {
            EngineLoop.LoadLevel(name);
        }

        public static void LoadLevelAdditive(int index)
        {
            EngineLoop.RequestLoad(index, null, true, null);
        }

        public static void LoadLevelAdditive(string name)
        {
            EngineLoop.RequestLoad(-1, name, true, null);
        }

        public static AsyncOperation LoadLevelAsync(int index)
        {
            AsyncOperation operation = new AsyncOperation();
            return EngineLoop.RequestLoad(index, null, false, operation) ? operation : null;
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation operation = new AsyncOperation();
            return EngineLoop.RequestLoad(-1, name, false, operation) ? operation : null;
        }

        public static AsyncOperation LoadLevelAdditiveAsync(int index)
        {
            AsyncOperation operation = new AsyncOperation();
            return EngineLoop.RequestLoad(index, null, true, operation) ? operation : null;
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            AsyncOperation operation = new AsyncOperation();
            return EngineLoop.RequestLoad(-1, name, true, operation) ? operation : null;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
            EngineLoop.LastOpenedUrl = url;
        }

        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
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

        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(EngineLoop.PersistentDataPath, "Cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
