/*
 * Wraps Kontagent analytics: session start and end, event logging that tags the A/B group and
 * replaces spaces with underscores, and revenue tracking that is skipped on jailbroken devices.
 * Methods marked Conditional are removed at each call site unless the symbol is defined in the
 * calling file; with two Conditional attributes, either symbol is enough. Calls from files that
 * define neither symbol compile to nothing.
 */
#define KONTAGENT_ENABLED

using System.Collections.Generic;
using Zenmetor.Kontagent;
using System.Diagnostics;
using UnityEngine;
using Zenmetor.DynamicContentPipeline;
using Zenmetor.ABTesting;
using static AStats;

public static class KontagentHelper
    {
#region Public Methods

        // Call when app is starting
        [Conditional ("KONTAGENT_ENABLED")]
        [Conditional ("UNITY_ANDROID")]
        public static void StartSession()
        {
            AStats.Kontagent.StartSession();
        }

        // Call when app is closing
        [Conditional ("KONTAGENT_ENABLED")]
        [Conditional ("UNITY_ANDROID")]
        public static void EndSession()
        {
            AStats.Kontagent.EndSession();
        }

        [Conditional ("KONTAGENT_ENABLED")]
        public static void Init()
        {
            AStats.Kontagent.StartSession();
        }

        [Conditional ("KONTAGENT_ENABLED")]
		public static void LogEvent(string eventName, string st1, string st2, string st3, int? level, int? val = null, Dictionary<string, string> data = null)
        {
            // When an A/B resolution exists, a dictionary is created if none was given and
            // AB_GROUP is added to it, which changes a caller's dictionary and throws if it
            // already holds that key.
            Zenmetor.ABTesting.Resolution resolution = DynamicContent.ABTestingResolution;

            if (data == null && resolution != null)
                data = new Dictionary<string, string>();

            if (resolution != null)
                data.Add("AB_GROUP", resolution.VariantId);

            // Spaces become underscores, so "level up" is sent as "level_up"; null stays null.
            eventName = FixParam(eventName);
            st1 = FixParam(st1);
            st2 = FixParam(st2);
            st3 = FixParam(st3);
            
            Zenmetor.Kontagent.Kontagent.LogEvent(eventName, st1, st2, st3, level, val, data);
        }


        [Conditional ("KONTAGENT_ENABLED")]
        public static void LogEvent(string eventName, string st1, string st2, int? level, int? val = null, Dictionary<string, string> data = null)
        {
            // The shorter overload passes null for the third string.
            LogEvent(eventName, st1, st2, null, level, val, data);
        }

        /// <summary>
        /// Not Conditional, so calls to it are kept regardless of defined symbols.
        /// </summary>
        public static void RevenueTracking(int revenueInCents)
        {
            if(Integrity.IsJailbroken())
            {
                return;
            }
            
            Zenmetor.Kontagent.Kontagent.RevenueTracking(revenueInCents);
        }

        private static string FixParam(string eventParam)
        {
            return eventParam != null ? eventParam.Replace(' ', '_') : null;
        }

#endregion
    }
