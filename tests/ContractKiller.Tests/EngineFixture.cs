using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContractKiller.Tests
{
    // Every test starts from an empty engine, its own save folder and the game's statics as they were before the first test.
    public abstract class EngineTest : IDisposable
    {
        static readonly List<KeyValuePair<FieldInfo, object>> _initialStatics = new List<KeyValuePair<FieldInfo, object>>();
        static readonly List<System.Collections.IList> _initiallyEmptyLists = new List<System.Collections.IList>();

        static EngineTest()
        {
            SnapshotStatics(typeof(Singleton).Assembly);
            SnapshotStatics(typeof(EngineLoop).Assembly);
        }

        protected EngineTest()
        {
            EngineLoop.Reset();
            foreach (KeyValuePair<FieldInfo, object> field in _initialStatics)
            {
                field.Key.SetValue(null, field.Value);
            }
            foreach (System.Collections.IList list in _initiallyEmptyLists)
            {
                list.Clear();
            }
            EngineLoop.PersistentDataPath = Path.Combine(Path.GetTempPath(), "ck2-tests-" + Guid.NewGuid().ToString("N"));
            StorageManagerCached.Reload();
            // A returning player's save: the tutorial is done and today's daily bonus taken, so Boot goes to the main menu. Tests of the tutorial, of a first launch or of a day due set them back.
            StorageManagerCached.Write("Options.TutorialPartsCompleted", 3);
            StorageManagerCached.Write("DailyBonus.LastClaimedDay", ProgressionTests.Today());
        }

        // Plain values and delegates are put back, and lists that started empty emptied; other objects are left to the engine reset and the save reload.
        static void SnapshotStatics(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.ContainsGenericParameters)
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsLiteral)
                    {
                        continue;
                    }
                    object value = field.GetValue(null);
                    if (value is System.Collections.IList list && !list.IsFixedSize && list.Count == 0)
                    {
                        _initiallyEmptyLists.Add(list);
                    }
                    else if (!field.IsInitOnly && (field.FieldType.IsValueType || field.FieldType == typeof(string) || typeof(Delegate).IsAssignableFrom(field.FieldType)))
                    {
                        _initialStatics.Add(new KeyValuePair<FieldInfo, object>(field, value));
                    }
                }
            }
        }

        protected static void RunSeconds(float seconds)
        {
            int frames = Mathf.CeilToInt(seconds / EngineLoop.FrameStep);
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.Frame();
            }
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }
    }
}
