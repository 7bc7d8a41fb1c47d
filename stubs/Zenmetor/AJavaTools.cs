// Stand-in for the AJavaTools Android bridge: answers as this machine would (Google build, "en", not a tablet, not rooted, no signature to verify).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AJavaTools
{
    public static void Init(object gameObject)
    {
        Debug.Log("AJavaTools: initialized (stand-in, build " + Properties.GetBuildType() + ")");
    }

    public static class Properties
    {
        private static string _buildType;
        private static string _buildLocale = "en";

        public static string BuildType
        {
            get
            {
                if (_buildType == null)
                {
                    string fromEnvironment = Environment.GetEnvironmentVariable("CK2_BUILD_TYPE");
                    _buildType = string.IsNullOrEmpty(fromEnvironment) ? "google" : fromEnvironment.ToLowerInvariant();
                }
                return _buildType;
            }
            set { _buildType = value; }
        }

        public static string BuildLocale
        {
            get { return _buildLocale; }
            set { _buildLocale = value; }
        }

        public static string GetBuildType()
        {
            return BuildType;
        }

        public static string GetBuildLocale()
        {
            return BuildLocale;
        }

        public static bool IsBuildGoogle()
        {
            return BuildType == "google";
        }

        public static bool IsBuildAmazon()
        {
            return BuildType == "amazon";
        }

        public static bool IsBuildTStore()
        {
            return BuildType == "tstore";
        }

        public static string GetProperty(string key, string defaultValue)
        {
            string fromEnvironment = Environment.GetEnvironmentVariable("CK2_PROPERTY_" + key);
            return string.IsNullOrEmpty(fromEnvironment) ? defaultValue : fromEnvironment;
        }
    }

    public static class GameInfo
    {
        public static string GetFilesPath()
        {
            return Application.persistentDataPath;
        }

        /// <summary>
        /// Always "1.0" in this stub, not the version name of the installed build.
        /// </summary>
        public static string GetVersionName()
        {
            return "1.0";
        }
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always false in this stub, on any machine, whereas the Android bridge reports on the
        /// device it runs on.
        /// </summary>
        public static bool IsTablet()
        {
            return false;
        }

        public static bool IsDeviceRooted()
        {
            return false;
        }
    }

    public static class Internet
    {
        private const string GameUrl = "http://store.example/contractkiller2";

        public static string GetGameURL()
        {
            return GameUrl;
        }
    }

    public static class UI
    {
        public static readonly List<Alert> Alerts = new List<Alert>();

        public static void ShowAlert(string title, string message, string okButton)
        {
            ShowAlert(null, null, title, message, okButton, null, null);
        }

        public static void ShowAlert(string gameObjectName, string callbackMethod, string title, string message, string okButton, string cancelButton, string neutralButton)
        {
            Alert alert = new Alert(gameObjectName, callbackMethod, title, message, okButton, cancelButton, neutralButton);
            Alerts.Add(alert);
            Debug.Log("AJavaTools alert: " + title + ": " + message + " [" + okButton + (string.IsNullOrEmpty(cancelButton) ? "" : "/" + cancelButton) + "]");
        }

        public class Alert
        {
            public readonly string GameObjectName;
            public readonly string CallbackMethod;
            public readonly string Title;
            public readonly string Message;
            public readonly string OkButton;
            public readonly string CancelButton;
            public readonly string NeutralButton;

            public Alert(string gameObjectName, string callbackMethod, string title, string message, string okButton, string cancelButton, string neutralButton)
            {
                GameObjectName = gameObjectName;
                CallbackMethod = callbackMethod;
                Title = title;
                Message = message;
                OkButton = okButton;
                CancelButton = cancelButton;
                NeutralButton = neutralButton;
            }
        }
    }

    public static class Util
    {
        /// <summary>
        /// Only logs in this stub, so no package signature is ever checked, while the Android
        /// bridge checks it on the device.
        /// </summary>
        public static void VerifySignature()
        {
            Debug.Log("AJavaTools: no APK signature to verify here");
        }

        public static void LogEventOBB()
        {
            LogEvent("OBB");
        }

        public static void LogEventDataRestored()
        {
            LogEvent("DATA_RESTORED");
        }

        private static void LogEvent(string name)
        {
            Debug.Log("AJavaTools event: " + name);
        }
    }
}
