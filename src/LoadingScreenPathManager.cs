/*
 * Picks the loading-screen image path and a random hint text. Init gathers the distinct non-empty
 * screen paths from mission templates and the localized hints from the Hints XML. GetCurrentPath
 * then chooses a path based on the mission state.
 */
using System.Xml;
using System;
using System.Collections.Generic;
using UnityEngine;

    public class LoadingScreenPathManager
    {
        private List<string> pathes = new List<string>();
        private List<string> hints = new List<string>();

        public LoadingScreenPathManager() { }

        public string GetCurrentPath()
        {
            MissionManager mManager = Singleton.MissionManager;
            if (mManager == null) return null;

            // The checks run in order: an unfinished mission or a running tutorial uses the active
            // location's screen. Next comes the mission's own LoadingScreen, if it is set. Only
            // after that is a random collected path used.
            if (!mManager.ActiveMission.IsCompleted && !mManager.ActiveMission.IsForfeited)
            {
                return mManager.GetActiveMissionLocationInfo().LoadingScreenPath;
            }

            if (Singleton.Tutorial.InProgress)
            {
                return mManager.GetActiveMissionLocationInfo().LoadingScreenPath;
            }

            if (mManager.ActiveMission.LoadingScreen.Length > 0)
            {
                return mManager.ActiveMission.LoadingScreen; 
            }

            // Random.Range with integers excludes the upper bound, so the index stays inside the
            // list.
            int index = UnityEngine.Random.Range(0, pathes.Count);
            return pathes[index];
        }

        public void Init(List<MissionTemplate> templates)
        {
            // Clearing first lets Init be called again without duplicating entries.
            pathes.Clear();
            hints.Clear();

            foreach(var t in templates)
            {
                AddPath(t.loadingScreenPath);
            }

            XmlDocument xmlConfig = Utils.LoadXMLConfigFromAssetBundleAsXML("Hints");
            XmlNodeList hintsConfigs = xmlConfig.SelectNodes("hints/hint");
            foreach (XmlNode config in hintsConfigs)
            {
                string hint = XmlHelper.GetStringAttribute(config, "hintId");
                if (hint.Length > 0)
                {
                    hints.Add(Zenmetor.Localization.Strings.GetString(hint));
                }
            }
        }

        private void AddPath(string path)
        {
            if (path.Length > 0 && !pathes.Contains(path))
            {
                pathes.Add(path);
            }
        }

        public string GetRandomHint()
        {
            if (hints.Count == 0)
            {
                return System.String.Empty;
            }
            int index = UnityEngine.Random.Range(0, hints.Count);
            return hints[index];
        }
    }
