using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ContractKillerHost;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContractKiller.Tests
{
    // Every test starts from an empty engine, its own save folder and the game's statics as they were before the first test.
    public abstract class EngineTest : IDisposable
    {
        /// <summary>
        /// Static fields written back to their starting values before each test. The static
        /// constructor fills this once per test run.
        /// </summary>
        static readonly List<KeyValuePair<FieldInfo, object>> _initialStatics = new List<KeyValuePair<FieldInfo, object>>();
        /// <summary>
        /// These lists were empty when first seen. They are cleared in place, so every holder of
        /// the same list object sees it empty again.
        /// </summary>
        static readonly List<System.Collections.IList> _initiallyEmptyLists = new List<System.Collections.IList>();

        static EngineTest()
        {
            // Both the game's assembly and the host's are snapshotted. Statics in any other
            // assembly keep whatever a previous test left.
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
            // Each test gets a fresh temp folder (a GUID in "N" form, 32 hex digits), so no save
            // leaks between tests. Reload must follow so the cache reads the new folder.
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
                // An open generic type has no static storage to read, and GetValue on its fields
                // throws.
                if (type.ContainsGenericParameters)
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A const has no storage, so there is nothing to set.
                    if (field.IsLiteral)
                    {
                        continue;
                    }
                    object value = field.GetValue(null);
                    // Only growable lists are kept. A fixed-size one, such as an empty array, can
                    // never gain items.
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

        // What the engine logs while the action runs.
        protected static string LogOf(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally so a throwing action doesn't leave later output in this
                // test's writer. Only output sent through Console is captured.
                Console.SetOut(console);
            }
            return log.ToString();
        }

        protected static void RunSeconds(float seconds)
        {
            // Rounds up, so at least `seconds` of engine time passes. With a 0.03 s step, 1 second
            // is 34 frames; zero or negative seconds runs no frame.
            int frames = Mathf.CeilToInt(seconds / EngineLoop.FrameStep);
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.Frame();
            }
        }

        internal static void RunUntilLevel(string level, int frames = 60)
        {
            // Stops as soon as the level is loaded. The assert fails the test if that hasn't
            // happened within `frames` frames.
            for (int frame = 0; frame < frames && Application.loadedLevelName != level; frame++)
            {
                EngineLoop.Frame();
            }
            Assert.Equal(level, Application.loadedLevelName);
        }

        // This test's own save, reloaded and optionally seeded, booted through the host's scenes; true once at the main menu.
        internal static bool BootToMenu(Action seed = null)
        {
            // The cache is reloaded before seeding so seed writes land on this test's folder. They
            // also come before the scenes boot, so the boot reads them.
            StorageManagerCached.Reload();
            seed?.Invoke();
            Scenes.Register();
            EngineLoop.LoadLevel(0);
            for (int frame = 0; frame < 200 && Application.loadedLevelName != "GUI"; frame++)
            {
                EngineLoop.Frame();
            }
            // One more frame runs after "GUI" loads, before the caller inspects the menu.
            EngineLoop.Frame();
            return Application.loadedLevelName == "GUI";
        }

        // The Missions screen switched to from the menu, with the daily-bonus calendar already seen today.
        internal static MissionsScreen OpenMissionsScreen()
        {
            // The stored value is the UTC year times 1000 plus the day of the year, so each day
            // has its own value.
            StorageManagerCached.WriteCached("DailyBonusDayForInformationScreen", DateTime.UtcNow.Year * 1000 + DateTime.UtcNow.DayOfYear);
            ScreensManager.Instance.SwitchScreen<MissionsScreen>(null);
            RunSeconds(1);
            return (MissionsScreen)ScreensManager.Instance.CurrentScreen;
        }

        internal static void TapContract(MissionsScreen screen, string id)
        {
            // Single throws when no item, or more than one, carries this ID, which fails the test.
            MissionItem item = UnityEngine.Object.FindObjectsOfType(typeof(MissionItem)).Cast<MissionItem>().Single(i => i.GetMission().ID == id);
            Utils.FindComponent<UIButton>(item.transform, "ContractUnselected").Press();
        }

        // The contract `id`'s item tapped, then Play; the recommended-item dialog that comes up (none for a trial, which starts at once).
        internal static RecommendedWeaponDialog TapPlay(MissionsScreen screen, string id = null)
        {
            if (id != null)
            {
                TapContract(screen, id);
            }
            Utils.FindComponent<UIButton>(screen.transform, "RegularPlayButton").Press();
            RunSeconds(1);
            return (RecommendedWeaponDialog)UnityEngine.Object.FindObjectOfType(typeof(RecommendedWeaponDialog));
        }

        // A contract not listed yet on this profile is reached by completing the listed ones, optional ones first.
        internal static void ListContract(string id)
        {
            // At most 20 rounds. If `id` is still not listed, this returns quietly and later steps
            // fail instead.
            for (int i = 0; i < 20 && !MissionContainer.GetAvailableMissions().Any(m => m.ID == id); i++)
            {
                // OrderBy puts false before true, so a non-story contract is completed first.
                // First throws if no other listed contract is off cooldown.
                MissionContainer.GetAvailableMissions().Where(m => m.ID != id && m.GetRemainingCooldownTime() <= 0).OrderBy(m => m.IsStory).First().IsCompleted = true;
                Singleton.MissionManager.MakeConsistent();
            }
        }

        // Contract `id` started as a player does on a (seeded) profile, listed as ListContract does;
        // it is tapped on the Missions screen and started from the recommended-item dialog; a tutorial part is started by the TutorialSequence
        // scene, as the game does. `beforeWorld` runs once the location is loaded; returns when World is ready.
        internal static void StartMission(string id = "c1_m2", Action seed = null, Action beforeWorld = null)
        {
            BootToMenu(seed);
            if (id.StartsWith("tutorial_"))
            {
                // id[9] is the character after "tutorial_". For "tutorial_2", '2' - '1' = 1 part
                // completed, so part 2 runs. Only one digit is read.
                StorageManagerCached.Write("Options.TutorialPartsCompleted", id[9] - '1');
                EngineLoop.LoadLevel("TutorialSequence");
            }
            else
            {
                ListContract(id);
                RecommendedWeaponDialog dialog = TapPlay(OpenMissionsScreen(), id);
                if (dialog != null)
                {
                    Utils.FindComponent<UIButton>(dialog.transform, "StartMissionButton").Press();
                }
            }
            // beforeWorld runs even if World never appeared within the 3000 frames.
            for (int frame = 0; frame < 3000 && World.Instance == null; frame++)
            {
                EngineLoop.Frame();
            }
            beforeWorld?.Invoke();
            for (int frame = 0; frame < 100 && !World.Ready; frame++)
            {
                EngineLoop.Frame();
            }
        }

        // The mission intro tapped away, until the player's input is unlocked.
        internal static void SkipIntro()
        {
            World.HUD.Manager.SendPointer(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
            for (int frame = 0; frame < 300 && World.PlayerInputLocked; frame++)
            {
                EngineLoop.Frame();
            }
        }

        public void Dispose()
        {
            // Reset again so nothing from this test keeps running into the next.
            EngineLoop.Reset();
        }
    }
}
