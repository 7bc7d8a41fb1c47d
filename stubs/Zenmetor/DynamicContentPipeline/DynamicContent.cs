// Stand-in for Zenmetor.DynamicContentPipeline.DynamicContent: the content update; each registered config gets its local default file, results come a frame later (CK2_CONTENT_FAIL=nospace: items fail for lack of space, any other value, or the device offline: the server is unreachable).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zenmetor.AssetBundles;

namespace Zenmetor.DynamicContentPipeline
{
    public static class DynamicContent
    {
        private static string[] _urls = new string[0];
        private static string _simulatedFailure;
        private static DynamicContentRunner _runner;

        public static Action OnSuccess { get; set; }
        public static Action<Exception> OnFail { get; set; }
        public static Action<ForcedUpdateResolver> OnObsoleteForcedUpdate { get; set; }
        public static Action<ForcedUpdateResolver> OnDeprecatedForcedUpdate { get; set; }

        public static ContentIndexInfo AssetBundlesIndexInfo { get; private set; } = new ContentIndexInfo(null, new AssetBundleInfo[0]);
        public static Zenmetor.ABTesting.Resolution ABTestingResolution { get; private set; }

        public static string SimulatedFailure
        {
            get
            {
                if (_simulatedFailure == null)
                {
                    string value = Environment.GetEnvironmentVariable("CK2_CONTENT_FAIL");
                    _simulatedFailure = value == null || value == "0" || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase) ? "" : value;
                }
                return _simulatedFailure;
            }
            set { _simulatedFailure = value ?? ""; }
        }

        private static bool SimulatesNoSpace
        {
            get { return string.Equals(SimulatedFailure, "nospace", StringComparison.OrdinalIgnoreCase); }
        }

        public static void Init(string[] urls)
        {
            _urls = urls != null ? (string[])urls.Clone() : new string[0];
        }

        public static void StartContentUpdate()
        {
            if (_runner != null)
            {
                UnityEngine.Object.Destroy(_runner.gameObject);
            }
            GameObject go = new GameObject("DynamicContentPipeline");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            _runner = go.AddComponent<DynamicContentRunner>();
            _runner.StartCoroutine(Run(_runner));
        }

        private static IEnumerator Run(DynamicContentRunner runner)
        {
            yield return null;

            ForcedUpdateState state = ForcedUpdate.State;
            Action<ForcedUpdateResolver> onForcedUpdate = state == ForcedUpdateState.Obsolete ? OnObsoleteForcedUpdate : state == ForcedUpdateState.Deprecated ? OnDeprecatedForcedUpdate : null;
            if (onForcedUpdate != null)
            {
                ForcedUpdateResolver resolver = new ForcedUpdateResolver();
                onForcedUpdate(resolver);
                while (!resolver.IsResolved)
                {
                    yield return null;
                }
                if (resolver.IsStopped)
                {
                    Debug.Log("DynamicContent: pipeline stopped for a forced update");
                    Finish(runner);
                    yield break;
                }
            }

            Exception error = UpdateConfigs();
            Finish(runner);
            if (error != null)
            {
                Debug.Log("DynamicContent: update failed: " + error.Message);
                if (OnFail != null)
                {
                    OnFail(error);
                }
                yield break;
            }
            // Every successful run gets the fixed variant "default" in this stub, where the
            // content server would pick the player's A/B variant.
            ABTestingResolution = new Zenmetor.ABTesting.Resolution("default");
            if (OnSuccess != null)
            {
                OnSuccess();
            }
        }

        /// <summary>
        /// Nothing is fetched from the content server in this stub: each registered config's local
        /// default file is copied to its cache path instead of a server-resolved file.
        /// </summary>
        private static Exception UpdateConfigs()
        {
            string source = _urls.Length > 0 ? _urls[0] : null;
            List<AssetBundleInfo> infos = new List<AssetBundleInfo>();
            Exception error = null;
            foreach (CustomConfigs.DownloadableFile file in CustomConfigs.Files)
            {
                AssetBundleInfo info = new AssetBundleInfo(file.AbKey);
                infos.Add(info);
                string defaultPath = Zenmetor.AssetBundles.AssetBundles.GetFullPath(file.DefaultAssetPath);
                bool noSpace = SimulatesNoSpace && Application.internetReachability != NetworkReachability.NotReachable;
                if (SimulatedFailure.Length > 0 || Application.internetReachability == NetworkReachability.NotReachable)
                {
                    info.downloadInfo.LatestError = noSpace ? "" : "content server unreachable";
                    error = error ?? new IOException(noSpace ? "Not enough space to unpack " + file.AbKey : "The content server " + source + " cannot be reached");
                    continue;
                }
                if (!File.Exists(defaultPath))
                {
                    info.downloadInfo.LatestError = "no default file " + file.DefaultAssetPath;
                    error = error ?? new FileNotFoundException("No default content for " + file.AbKey, defaultPath);
                    continue;
                }
                string cachePath = Path.IsPathRooted(file.CachePath) ? file.CachePath : Path.Combine(Application.persistentDataPath, file.CachePath);
                string directory = Path.GetDirectoryName(cachePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.Copy(defaultPath, cachePath, true);
                info.assetBundle = new TextAsset(File.ReadAllText(cachePath)) { name = file.AbKey };
            }
            AssetBundlesIndexInfo = new ContentIndexInfo(source, infos);
            return error;
        }

        private static void Finish(DynamicContentRunner runner)
        {
            if (_runner == runner)
            {
                _runner = null;
            }
            if (runner != null)
            {
                UnityEngine.Object.Destroy(runner.gameObject);
            }
        }
    }
}
