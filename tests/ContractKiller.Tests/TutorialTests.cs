/*
 * Tests drive the game engine frame by frame through the tutorial, checking the part chosen by the
 * TutorialSequence scene, the two Chinatown tutorial missions, the tutorial store, the sight-lines
 * lesson and the briefing calls. The helpers build on EngineTest's boot and loop: Boot reaches the
 * menu, StartSequenceAt overwrites the stored part and loads TutorialSequence, and RunUntil,
 * RunSeconds and RunUntilLevel step frames until a condition holds. Progress lives in
 * StorageManagerCached, static flags and singletons, so each test writes the keys it needs before
 * loading a scene. Funnel reads the per-step analytics flags that the tutorial writes to storage.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ContractKiller.Tests
{
    public class TutorialTests : EngineTest, IDisposable
    {
        /// <summary>
        /// Writes the stored tutorial keys and both static MissionsScreen flags back to their
        /// starting values, then runs the base cleanup.
        /// </summary>
        void IDisposable.Dispose()
        {
            StorageManagerCached.Write("Options.TutorialPartsCompleted", 0);
            StorageManagerCached.Write("TutorialSteps", "no_started");
            MissionsScreen.ShouldSpawnMessage = MissionsScreen.ShouldPlayButtonBlink = false;
            // An explicit interface implementation can't be reached by a plain call, so this
            // resolves to a Dispose reachable from the class, not back into this method.
            Dispose();
        }

        static void Boot()
        {
            // The write runs inside the callback BootToMenu receives, so three completed parts are
            // stored during boot; PartToPlay is then cleared so each test chooses its own part.
            BootToMenu(() => StorageManagerCached.Write("Options.TutorialPartsCompleted", 3));
            Singleton.Tutorial.PartToPlay = 0;
        }

        /// <summary>
        /// The saved step string decides where the store resumes, e.g. "no_started" or
        /// "is_finished". The result is null when no buy window was created, since FindObjectOfType
        /// returns null and the cast passes it through.
        /// </summary>
        static Tutorial_Step_3_BuyWindow OpenTutorialStore(string savedStep)
        {
            Boot();
            StorageManagerCached.Write("TutorialSteps", savedStep);
            StartSequenceAt(2);
            RunUntilLevel("GUI");
            RunSeconds(0.2f);
            return (Tutorial_Step_3_BuyWindow)UnityEngine.Object.FindObjectOfType(typeof(Tutorial_Step_3_BuyWindow));
        }

        static void Buy(Tutorial_Step_3_BuyWindow window, int offer, float seconds)
        {
            // For offer 1 the path is "Offset/Offer1/BuyOffset". A missing path makes Find return
            // null and the call throw.
            window.transform.Find("Offset/Offer" + offer + "/BuyOffset").GetComponentInChildren<BuyEquipEquippedHandler>().BuyButton.Press();
            RunSeconds(seconds);
        }

        static void StartSequenceAt(int storedPart)
        {
            // The part is written before the load so the sequence reads the new value, and one
            // frame lets the scene start.
            StorageManagerCached.Write("Options.TutorialPartsCompleted", storedPart);
            EngineLoop.LoadLevel("TutorialSequence");
            EngineLoop.Frame();
        }

        /// <summary>
        /// Also true when a Loading object is only on its way to the scene, so asserts can pass in
        /// the frame a load is requested.
        /// </summary>
        static bool HeadedTo(string scene)
        {
            Loading loading = (Loading)UnityEngine.Object.FindObjectOfType(typeof(Loading));
            return Application.loadedLevelName == scene || (loading != null && loading.SceneName == scene);
        }

        // Starts the saved tutorial part in the Chinatown level, with the spot that the tutorial-hit cut-scene looks up by name.
        static void StartTutorialMission(int storedPart)
        {
            Boot();
            StartSequenceAt(storedPart);
            // Waits up to 90 frames for Chinatown, then up to 60 for World.Ready. Neither loop
            // fails when its limit runs out; the tests' later asserts catch that.
            for (int frame = 0; frame < 90 && Application.loadedLevelName != "Chinatown"; frame++)
            {
                EngineLoop.Frame();
            }
            for (int frame = 0; frame < 60 && !World.Ready; frame++)
            {
                EngineLoop.Frame();
            }
        }

        /// <summary>
        /// Assumes 30 frames per second, so 20 seconds allows up to 600 frames. The condition is
        /// checked before each frame, so one already true costs no frames. It is read once more at
        /// the end so the caller gets the final state even when the budget runs out.
        /// </summary>
        static bool RunUntil(Func<bool> done, float seconds)
        {
            for (int frame = 0; frame < seconds * 30 && !done(); frame++)
            {
                EngineLoop.Frame();
            }
            return done();
        }

        static void Press(string button)
        {
            // One frame after the press lets the HUD react before the next assert.
            World.HUD.ElementByName(button).GetComponent<UIButton>().Press();
            EngineLoop.Frame();
        }

        static bool Funnel(string step)
        {
            // The key is "TutorialAnalytics." plus the step, e.g. "TutorialAnalytics.First enemy
            // killed"; an absent key reads as false.
            return StorageHelper.ReadBool("TutorialAnalytics." + step, false);
        }

        [Fact]
        public void TheSequencePlaysTheSavedPartWithTheNewsMovieBeforePartTwo()
        {
            Boot();
            // XP for the first level-up is added first; the later check that the level is still 1
            // shows what the sequence does with it.
            Singleton.Player.AddXp(Singleton.Progress.GetLeapXP(1));
            StartSequenceAt(0);
            Assert.Equal(1, Singleton.Tutorial.PartToPlay);
            Assert.Equal("tutorial_1", Singleton.MissionManager.ActiveMission.ID);
            Assert.Equal(1, Singleton.Player.Level);
            Assert.True(HeadedTo("Chinatown"));

            // With part 1 stored, the sequence first goes through SkypeMovieScene; one frame later
            // it is back in TutorialSequence, and the next frame picks part 2.
            Boot();
            StartSequenceAt(1);
            Assert.Equal("SkypeMovieScene", Application.loadedLevelName);
            EngineLoop.Frame();
            Assert.Equal("TutorialSequence", Application.loadedLevelName);
            EngineLoop.Frame();
            Assert.Equal(2, Singleton.Tutorial.PartToPlay);
            Assert.Equal("tutorial_2", Singleton.MissionManager.ActiveMission.ID);
            Assert.True(HeadedTo("Chinatown"));
        }

        [Fact]
        public void PartOneStartsOneStarShortUnlocksCoverZoomFireInTurnAndEndsWithTheBossRocket()
        {
            StartTutorialMission(0);
            Assert.True(RunUntil(() => World.HUD.isButtonLocked("FireButton"), 20));
            Assert.True(RunUntil(() => !World.HUD.isButtonLocked("SwitchCoverButton"), 10));
            Assert.Equal(16, World.PlayerController.ActiveWeapon.Id);
            Assert.Equal(17, World.PlayerController.InactiveWeapon.Id);
            Assert.False(World.PeaceTime);
            FrequentKillerClub club = Singleton.FrequentKillerClub;
            // The player starts exactly one star short of the next rank.
            Assert.Equal(club.GetStarsForNextRank() - 1, club.GetNormalizedStarsCount());
            // Fire and zoom are pressed too early. Zoom stays locked until switch-cover is
            // pressed, fire then locks until zoom is pressed, so controls unlock one at a time.
            Press("FireButton");
            Press("ZoomButton");
            Assert.True(World.HUD.isButtonLocked("ZoomButton"));
            Press("SwitchCoverButton");
            Assert.False(World.HUD.isButtonLocked("ZoomButton"));
            Assert.True(World.HUD.isButtonLocked("FireButton"));
            Press("ZoomButton");
            Assert.False(World.HUD.isButtonLocked("FireButton"));
            Press("FireButton");
            // 50 damage still leaves HP at 100: part one doesn't hurt the player here.
            World.PlayerController.ReceiveDamage(50);
            Assert.Equal(100, Singleton.Player.HP);

            // At most 8 kills with overkill damage, stopping once a unit named Boss appears; half
            // a second after each hit lets deaths and spawns process.
            for (int kills = 0; kills < 8 && World.EnemiesManager.GetUnitByScreenName("Boss") == null; kills++)
            {
                World.EnemiesManager.LiveUnits[0].OnHit(new HitParams { Damage = 100000 });
                RunSeconds(0.5f);
            }
            Assert.True(Funnel("First enemy killed"));
            // The boss's rocket must bring HP below 1, and only then is part 1 stored.
            Assert.True(RunUntil(() => GameObject.Find("Rocket") != null, 20));
            Assert.True(RunUntil(() => Singleton.Player.HP < 1, 10));
            Assert.True(Funnel("Entire wave of enemies killed"));
            Assert.True(RunUntil(() => TutorialSequence.StoredTutorialPart == 1, 5));
            Assert.True(Funnel("First mission ends"));
        }

        static string Message()
        {
            return World.HUD.ElementByName("InGameMessage").GetComponent<HUD_InGameMessage>().GetLastText();
        }

        static void MoveTo(string point, float seconds)
        {
            World.PlayerController.FindPathAndMoveTo(World.PlayerPointsController.GetPointWithName(point), false);
            RunSeconds(seconds);
        }

        static void KillAll()
        {
            for (int kills = 0; kills < 8 && World.EnemiesManager.LiveUnits.Count > 0; kills++)
            {
                World.EnemiesManager.LiveUnits[0].OnHit(new HitParams { Damage = 100000 });
                RunSeconds(0.5f);
            }
        }

        [Fact]
        public void PartTwoGoesFromMedkitAndKnivesThroughTheMeleeKillAndSammyWuToTheEscapeThenOnToPartThree()
        {
            StartTutorialMission(1);
            // Waits until the weapon is hidden for the tutorial, with two throwing knives in
            // stock.
            Assert.True(RunUntil(() => World.PlayerController.ActiveWeapon.WeaponHidedForTutorial, 20));
            Assert.Equal(2, Singleton.Player.ThrowingKnivesAmount);
            RunSeconds(0.2f);
            Press("MedkitButton");
            Assert.True(RunUntil(() => Funnel("Med kit bought and used"), 1));

            // Each pass throws at the unit closest to the world origin (smallest sqrMagnitude) and
            // waits until the live count drops. Two passes use both knives, which the check after
            // the loop confirms.
            for (int kills = 0; kills < 2; kills++)
            {
                Press("ThrowingKnivesButton");
                World.SwitchKnifeMode();
                Assert.True(RunUntil(() => World.PlayerController.IsInKnifeMode, 2));
                int live = World.EnemiesManager.LiveUnits.Count;
                World.PlayerController.ThrowKnife(World.EnemiesManager.LiveUnits.OrderBy(unit => unit.transform.position.sqrMagnitude).First());
                Assert.True(RunUntil(() => World.EnemiesManager.LiveUnits.Count < live, 3));
            }
            EngineLoop.Frame();
            Assert.Equal(0, Singleton.Player.ThrowingKnivesAmount);
            Assert.True(Funnel("Enemy killed with throwing knife"));
            Assert.True(RunUntil(() => World.EnemiesManager.GetUnitByScreenName("melee_kill_target") != null, 1));

            Unit target = World.EnemiesManager.GetUnitByScreenName("melee_kill_target");
            // Messages are compared with localized strings, so the check follows the current
            // language.
            Assert.True(RunUntil(() => Message() == Zenmetor.Localization.Strings.GetString("Tap arrows to move"), 2));
            MoveTo("Cover_1b", 0f);
            Assert.True(RunUntil(() => Message() == Zenmetor.Localization.Strings.GetString("Tap the icon when the dot enters the gold zone"), 15));
            Assert.True(World.PeaceTime && World.Instance.MeleeKillButtonVisible);
            HUD_MeleeKill ring = World.HUD.GetComponentInChildren<HUD_MeleeKill>();
            // Reflection reads the ring's private _angle. The test waits until it lies within
            // MinAngle to MaxAngle of the current mode, so the tap lands in the gold zone. If the
            // field were renamed, GetField would return null and GetValue would throw.
            System.Reflection.FieldInfo angle = typeof(HUD_MeleeKill).GetField("_angle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Assert.True(RunUntil(() => (float)angle.GetValue(ring) >= ring.CurrentModeParams.MinAngle && (float)angle.GetValue(ring) <= ring.CurrentModeParams.MaxAngle, 10));
            int soft = Singleton.Player.SoftCurrency;
            Press("MeleeKillButton");
            Assert.True(RunUntil(() => Funnel("Enemy killed with melee weapon"), 10));
            Assert.True(target.IsNeutralized());
            // The melee kill pays 250 soft currency and brings the weapon back.
            Assert.Equal(soft + 250, Singleton.Player.SoftCurrency);
            Assert.False(World.PlayerController.ActiveWeapon.WeaponHidedForTutorial);
            Assert.Equal(2, World.EnemiesManager.LiveUnits.Count);

            // KillAll stops after 8 hits or when no units are left.
            KillAll();
            Assert.True(Funnel("Entire wave killed"));
            Assert.True(RunUntil(() => World.EnemiesManager.GetUnitByScreenName("Sammy Wu") != null, 3));
            EngineLoop.Frame();
            // The extra frame lets Sammy Wu be marked as the target before the check.
            Assert.True(World.EnemiesManager.GetUnitByScreenName("Sammy Wu").IsTarget);
            Assert.True(RunUntil(() => !World.PeaceTime, 3));
            KillAll();
            Assert.True(RunUntil(() => Message() == Zenmetor.Localization.Strings.GetString("Tap the Extraction Point to escape"), 3));
            // Reaching Final_3 does not end the part: the stored part stays 1 until the escape
            // cover point is reached.
            MoveTo("Final_3", 15f);
            Assert.Equal(1, TutorialSequence.StoredTutorialPart);
            MoveTo("z04_PlayerPoint_cover_02_escape", 0f);
            Assert.True(RunUntil(() => TutorialSequence.StoredTutorialPart == 2, 20));
            Assert.True(Funnel("Second mission ends"));
            RunUntilLevel("GUI", 90);
            RunSeconds(0.2f);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(Tutorial_Step_3_BuyWindow)));
        }

        [Fact]
        public void SightLinesLockTheControlsUntilTheSwitchIsTappedOnlyInTheFirstMission()
        {
            // The same lesson runs in missions "1" and "c2_m4". Pressing switch-weapon unlocks
            // fire and switch only in "1"; in the other mission both stay locked.
            foreach (string missionId in new[] { "1", "c2_m4" })
            {
                // The callback sets the tutorial type before the mission starts; 12 seconds give
                // the lesson time to appear.
                StartMission(missionId, null, () => Singleton.Tutorial.TutorialSpecialType = TutorialController.GetTutorialTypeForMission("Sight Lines"));
                RunSeconds(12f);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<Tutorial_SightLines>());
                Assert.True(World.HUD.isButtonLocked("FireButton"));
                World.HUD.ElementByName("SwitchWeaponButton").GetComponent<UIButton>().Press();
                EngineLoop.Frame();
                Assert.Equal(missionId != "1", World.HUD.isButtonLocked("FireButton"));
                Assert.Equal(missionId != "1", World.HUD.isButtonLocked("SwitchWeaponButton"));
            }
        }

        [Fact]
        public void TutorialStoreSellsAWeaponThenAnUpgradeAndEndsTheTutorial()
        {
            // Opening from "no_started" leaves the player at level 2 and moves the step to
            // "rewards_added". Tracked actions are cleared so the later Contains check sees only
            // this test's events.
            Tutorial_Step_3_BuyWindow window = OpenTutorialStore("no_started");
            Assert.Equal(2, Singleton.Player.Level);
            Assert.Equal("rewards_added", StorageHelper.ReadString("TutorialSteps", ""));
            int hard = Singleton.Player.HardCurrency;
            AStats.MobileAppTracking.Actions.Clear();

            // The first purchase makes weapon 7 the secondary weapon and ends 60 hard currency
            // above the start. The second ends at +30, so it costs 30.
            Buy(window, 1, 0.2f);
            Assert.Same(Singleton.WeaponManager.GetWeaponById(7), Singleton.Player.SecondaryWeapon);
            Assert.Equal(hard + 60, Singleton.Player.HardCurrency);
            Assert.Equal("goto_tutorialbuy_step2_1", StorageHelper.ReadString("TutorialSteps", ""));

            // 1.5 seconds let the finish reach the missions screen.
            Buy(window, 1, 1.5f);
            Assert.Equal(hard + 30, Singleton.Player.HardCurrency);
            Assert.Equal("is_finished", StorageHelper.ReadString("TutorialSteps", ""));
            Assert.Equal(3, TutorialSequence.StoredTutorialPart);
            Assert.False(Singleton.Tutorial.InProgress);
            Assert.Contains("tutorial_complete", AStats.MobileAppTracking.Actions);
            Assert.IsType<MissionsScreen>(ScreensManager.Instance.CurrentScreen);
        }

        [Fact]
        public void TutorialStoreResumesFromTheSavedStep()
        {
            // The first purchase moves the saved step, and the store is then reopened from that
            // step. Resuming hides the title text, and the next purchase costs 30 measured from
            // after the first.
            Buy(OpenTutorialStore("no_started"), 1, 0.2f);
            int hard = Singleton.Player.HardCurrency;
            Tutorial_Step_3_BuyWindow window = OpenTutorialStore(StorageHelper.ReadString("TutorialSteps", ""));
            Assert.False(window.transform.Find("Title/TitleText").gameObject.activeSelf);
            Buy(window, 1, 1.5f);
            Assert.Equal(hard - 30, Singleton.Player.HardCurrency);
            Assert.Equal(3, TutorialSequence.StoredTutorialPart);

            // Opening with "is_finished" keeps part 3 stored and creates no TutorialStore.
            OpenTutorialStore("is_finished");
            Assert.Equal(3, TutorialSequence.StoredTutorialPart);
            Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(TutorialStore)));
        }

        [Fact]
        public void BriefingCallPlaysItsLinesOnceAndGoesBackToTheMissions()
        {
            Boot();
            // The call loads the Skype scene, and two more frames let it set up before the picture
            // scene and subtitle are checked.
            Skype.Show("Skype_Mission1", Skype.SkypeAbortPermission.NEEDCHECK);
            EngineLoop.Frame();
            Assert.Equal("Skype", Application.loadedLevelName);
            EngineLoop.Frame();
            EngineLoop.Frame();
            Assert.IsType<SkypeSinglePicture>(UnityEngine.Object.FindObjectOfType(typeof(SkypeScene)));
            Assert.Equal("Lee Chang collects for the Triad. He will not be missed.", GameObject.Find("Subs Label").GetComponent<SpriteText>().Text);
            RunUntilLevel("GUI", 150);
            RunSeconds(0.2f);
            Assert.IsType<MissionsScreen>(ScreensManager.Instance.CurrentScreen);
            // After the call ends within 150 frames, the call is marked as shown in storage.
            Assert.True(StorageHelper.ReadBool("SkypeAlreadyShown.Skype_Mission1", false));

            // The same NEEDCHECK call, already shown, does not play again: the game stays in GUI.
            Skype.Show("Skype_Mission1", Skype.SkypeAbortPermission.NEEDCHECK);
            RunSeconds(0.2f);
            Assert.Equal("GUI", Application.loadedLevelName);

            // An empty call name with CANABORT heads straight to the mission level.
            Skype.Show(string.Empty, Skype.SkypeAbortPermission.CANABORT);
            Assert.True(HeadedTo("Chinatown"));
        }

        [Fact]
        public void ATapSkipsABriefingCallThatMayBeAbortedButNotOneThatMustBeHeard()
        {
            const string line = "Assets/Story/Sounds/ck2_sm_1_2_pre_sammy_angela_2.wav";
            // The line is given a 3-second length so the call outlasts the 1.5-second wait. The
            // finally block removes it, so the shared table is left as it was.
            Resources.ClipLengths[line] = 3f;
            // Touches for a single frame, then waits 1.5 seconds.
            void TapThenWait()
            {
                Input.touchCount = 1;
                EngineLoop.Frame();
                Input.touchCount = 0;
                RunSeconds(1.5f);
            }
            try
            {
                Boot();
                Skype.Show("Skype_Mission1", Skype.SkypeAbortPermission.NEEDCHECK);
                RunSeconds(0.5f);
                TapThenWait();
                // The unseen NEEDCHECK call ignores the tap and is still playing.
                Assert.Equal("Skype", Application.loadedLevelName);
                RunUntilLevel("GUI", 150);

                // The call started from the mission's start button ends on the tap and heads to
                // Chinatown.
                RecommendedWeaponDialog dialog = TapPlay(OpenMissionsScreen(), "1");
                Utils.FindComponent<UIButton>(dialog.transform, "StartMissionButton").Press();
                RunSeconds(0.5f);
                Assert.Equal("Skype", Application.loadedLevelName);
                TapThenWait();
                Assert.True(HeadedTo("Chinatown"));
            }
            finally
            {
                Resources.ClipLengths.Remove(line);
            }
        }

        [Fact]
        public void TutorialBriefingShowsTheSlidesAndGoesOnToTheMission()
        {
            Boot();
            // Part 2 and its tutorial mission are made active before the tutorial call is shown.
            Singleton.Tutorial.PartToPlay = 2;
            Singleton.MissionManager.GetTutorialMission(2).SetActive();
            Skype.Show("Skype_Tutorial2", Skype.SkypeAbortPermission.CANABORT);
            RunSeconds(0.2f);
            SkypeSlideShow slides = (SkypeSlideShow)UnityEngine.Object.FindObjectOfType(typeof(SkypeSlideShow));
            Material background = slides.GetComponent<MeshRenderer>().material;
            Assert.Equal("sammy_wu_1", background.mainTexture.name);
            Assert.NotNull(GameObject.Find("LiveReport"));
            // The LiveReport object is gone 0.4 seconds later, and after one more second the game
            // heads to the mission.
            RunSeconds(0.4f);
            Assert.Null(GameObject.Find("LiveReport"));
            RunSeconds(1f);
            Assert.True(HeadedTo("Chinatown"));
        }

        [Fact]
        public void AnimatedCallHangsUpOnATapAndEndsTheBriefing()
        {
            Boot();
            ListContract("c1_choke");
            MissionsScreen screen = OpenMissionsScreen();
            TapContract(screen, "c1_choke");
            // ReplayAudio on the c1_choke contract opens an animated call.
            Utils.FindComponent<UIButton>(screen.transform, "ReplayAudio").Press();
            RunSeconds(0.5f);
            SkypeScene dialog = (SkypeScene)UnityEngine.Object.FindObjectOfType(typeof(SkypeScene));
            Assert.IsType<SkypeDialogExample>(dialog);
            RunSeconds(1f);
            // One second in, the call is still running.
            Assert.False(dialog.IsComplete());
            // The full-screen button hangs up: within 1.2 seconds the call is complete, and the
            // game returns to GUI.
            UnityEngine.Object.FindObjectOfType<AnimatedSkype>().transform.Find("FullScreenButton").GetComponent<UIButton>().Press();
            RunSeconds(1.2f);
            Assert.True(dialog.IsComplete());
            RunUntilLevel("GUI");
        }
    }
}
