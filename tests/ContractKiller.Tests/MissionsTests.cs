/*
 * End-to-end tests of the contract flow: mission data and unlocking, the missions screen and its
 * recommended-weapon and silencer dialogs, then in-level objectives, results and rewards. Each
 * test starts from BootToMenu or StartMission and then drives the game through shared singletons
 * (Singleton, World, ScreensManager). It advances time with RunSeconds or EngineLoop.Frame. The
 * static helpers press named HUD and dialog buttons, walk the player to named points, and wait for
 * the objective result. Their waits are fixed spans, so later steps assume the previous UI or
 * movement has finished.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ContractKiller.Tests
{
    public class MissionsTests : EngineTest
    {
        // The starting rifle's silencer fitted in the save, as a Terrorize contract asks.
        static void Silenced()
        {
            // Tests pass this as the setup callback of StartMission; it writes the silencer id
            // straight into the cached store.
            StorageManagerCached.WriteCached("Weapon0.CurrentSilencerId", 1);
        }

        static void MoveTo(string point)
        {
            // After the fixed eight-second wait the helper does not check that the player arrived;
            // later assertions in the calling test catch that.
            World.PlayerController.FindPathAndMoveTo(World.PlayerPointsController.GetPointWithName(point), true);
            RunSeconds(8);
        }

        static void Press(string hudButton)
        {
            Utils.FindComponent<UIButton>(World.HUD.transform, hudButton, true).Press();
        }

        /// <summary>
        /// Steps one second at a time until the objective reports a result, or until the time runs
        /// out. With the default 400 that is at most 400 steps. The assertion makes a timeout fail
        /// the test, so a stale LastMissionObjectiveResult is never returned.
        /// </summary>
        static ObjectiveResult RunToResult(float seconds = 400)
        {
            for (int s = 0; s < seconds && !Singleton.Objective.WasMissionResultSetted; s++)
            {
                RunSeconds(1);
            }
            Assert.True(Singleton.Objective.WasMissionResultSetted);
            return Singleton.MissionManager.LastMissionObjectiveResult;
        }

        static void ContinueFromResult()
        {
            RunSeconds(2);
            // The OK button lives on the parent of the MissionResult object, not under it, so the
            // search starts one level up.
            MissionResult result = (MissionResult)Object.FindObjectOfType(typeof(MissionResult));
            Utils.FindComponent<UIButton>(result.transform.parent.gameObject, "OKButton").Press();
            RunSeconds(3);
        }

        [Fact]
        public void MissionDataGivesTheLocationsAndTheChapterContractsAndACompletedContractLeavesTheList()
        {
            BootToMenu();
            MissionManager missions = Singleton.MissionManager;

            Assert.Equal(new[] { "Chinatown", "Docks", "Compound" }, missions.LocationsInfo.Select(l => l.Scene));
            Assert.Equal(new[] { "1", "c1_m2", "c1_m3", "c1_bonus" }, MissionContainer.GetAvailableMissions().Select(m => m.ID));
            Assert.Equal("1", missions.ActiveMission.ID);

            // The completed flag takes effect on the list and on ActiveMission only after
            // MakeConsistent runs.
            missions.ActiveMission.IsCompleted = true;
            missions.MakeConsistent();

            Assert.DoesNotContain("1", MissionContainer.GetAvailableMissions().Select(m => m.ID));
            Assert.NotEqual("1", missions.ActiveMission.ID);
        }

        [Fact]
        public void ATrialMissionJoinsTheNextChapterOnlyOnceItsRegularMissionIsDone()
        {
            BootToMenu();
            MissionManager missions = Singleton.MissionManager;
            // Completes whatever mission is active, up to ten times, until mission 16 is unlocked.
            // The cap stops an endless loop, and the next assertion reports the failure.
            for (int i = 0; i < 10 && !MissionContainer.GetAvailableMissions().Any(m => m.ID == "16"); i++)
            {
                missions.ActiveMission.IsCompleted = true;
                missions.MakeConsistent();
            }
            Assert.Contains("16", MissionContainer.GetAvailableMissions().Select(m => m.ID));
            // The trial mission tbb1 must stay hidden while mission 16, its regular mission, is
            // still open.
            Assert.DoesNotContain("tbb1", MissionContainer.GetAvailableMissions().Select(m => m.ID));

            MissionContainer.GetAvailableMissions().Single(m => m.ID == "16").IsCompleted = true;
            missions.MakeConsistent();

            Assert.Contains("tbb1", MissionContainer.GetAvailableMissions().Select(m => m.ID));
        }

        [Fact]
        public void AContractTappedOnTheMissionsScreenStartsAfterTheRecommendedItemDialog()
        {
            BootToMenu();
            MissionsScreen screen = OpenMissionsScreen();
            // Single fails if there is no c1_m2 item on the screen, or more than one.
            MissionItem item = ((MissionItem[])Object.FindObjectsOfType(typeof(MissionItem))).Single(i => i.GetMission().ID == "c1_m2");
            Utils.FindComponent<UIButton>(item.transform, "ContractUnselected").Press();

            // Tapping the item already makes it the active mission and sets its objective before
            // Play is pressed.
            Assert.Equal("c1_m2", Singleton.MissionManager.ActiveMission.ID);
            Assert.Equal(ObjectiveType.KillAll, Singleton.Objective.Type);
            RecommendedWeaponDialog dialog = TapPlay(screen);
            Assert.NotNull(dialog);
            Utils.FindComponent<UIButton>(dialog.transform, "StartMissionButton").Press();
            // Runs up to 100 frames until the level's World exists and reports Ready. The null
            // check comes first so that Ready is never read before an instance exists.
            for (int frame = 0; frame < 100 && !(World.Instance != null && World.Ready); frame++)
            {
                EngineLoop.Frame();
            }

            Assert.Equal("Docks", Application.loadedLevelName);
            Assert.Equal("Zone01", World.Gameplay.Zone.name);
        }

        [Fact]
        public void WithTheKnucklersBoughtAStoryContractRecommendsAWeaponTheStoryStoreSells()
        {
            BootToMenu();
            // 500 soft currency pays for the knucklers. A frame runs after the screen switch and
            // after the purchase before the next step reads the UI.
            Singleton.Player.AddSoftCurrency(500, Player.CurrencySource.None, "test", "test", null);
            ScreensManager.Instance.SwitchScreen<StoreScreen>(s => ((StoreScreen)s).Init("melee"));
            EngineLoop.Frame();
            InventoryStoreFrontItemPlate knucklers = ScreensManager.Instance.CurrentScreen.GetComponentInChildren<SVStoreFrontItemContainer>().Plates.Single(p => p.GetItemId() == "knucklers");
            knucklers.transform.FindTransform("BuyButton").GetComponent<BuyEquipEquippedHandler>().BuyButton.Press();
            EngineLoop.Frame();

            RecommendedWeaponDialog dialog = TapPlay(OpenMissionsScreen(), "c1_m2");
            InventoryStoreFrontItemPlate plate = Utils.FindTransform(dialog.transform, "PlateOffset").GetComponentInChildren<InventoryStoreFrontItemPlate>();
            // The recommended item must be a weapon that is not limited to endless mode and that
            // shows a buy button, so the story store can sell it.
            WeaponShopItem weapon = Assert.IsType<WeaponShopItem>(plate.Item);
            Assert.False(weapon.endlessModeOnly);
            Assert.NotNull(plate.transform.FindTransform("BuyButton").GetComponent<BuyEquipEquippedHandler>().BuyButton);
        }

        [Fact]
        public void ANewBonusContractWaitsOutItsCooldownAndIgnoresATap()
        {
            BootToMenu();
            // Completing the bonus contract starts its cooldown. The remaining time must fall
            // between one second and the configured cooldown.
            MissionContainer.GetAvailableMissions().Single(m => m.ID == "c1_bonus").IsCompleted = true;
            Singleton.MissionManager.MakeConsistent();
            MissionsScreen screen = OpenMissionsScreen();
            string active = Singleton.MissionManager.ActiveMission.ID;
            MissionItem bonus = ((MissionItem[])Object.FindObjectsOfType(typeof(MissionItem))).Single(i => i.GetMission().ID == "c1_bonus");
            Assert.InRange(bonus.GetMission().GetRemainingCooldownTime(), 1, Singleton.CommonConfig.BonusMissionCooldownTimerSec);

            Utils.FindComponent<UIButton>(bonus.transform, "ContractUnselected").Press();

            // The tap is ignored: the active mission does not change, and the item's label shows
            // the next-contract countdown instead.
            Assert.Equal(active, Singleton.MissionManager.ActiveMission.ID);
            Assert.StartsWith("Next contract", Utils.FindComponent<SpriteText>(bonus.transform, "ContractSelectedName", true).Text);
        }

        [Fact]
        public void ATerrorizeContractWithoutASilencerAsksForOneAndStartsOnceOneIsFitted()
        {
            BootToMenu();
            // Completing c1_m3 makes c1_m4, the Terrorize contract, available to tap.
            MissionContainer.GetAvailableMissions().Single(m => m.ID == "c1_m3").IsCompleted = true;
            Singleton.MissionManager.MakeConsistent();
            Utils.FindComponent<UIButton>(TapPlay(OpenMissionsScreen(), "c1_m4").transform, "StartMissionButton").Press();
            RunSeconds(1);
            // Without a silencer the level does not load; the GUI scene stays and a SilencerNeeded
            // popup opens, found by its name prefix.
            Assert.Equal("GUI", Application.loadedLevelName);
            Transform silencerNeeded = ((Transform[])Object.FindObjectsOfType(typeof(Transform))).Single(t => t.name.StartsWith("SilencerNeeded"));
            Utils.FindComponent<UIButton>(silencerNeeded, "ShopNowButton").Press();
            RunSeconds(1);
            Assert.IsType<WeaponKitScreen>(ScreensManager.Instance.CurrentScreen);
            // Fitting silencer 1 on the primary weapon is enough for the second start to load the
            // Docks level.
            Singleton.Player.PrimaryWeapon.SetSilencer(1);

            Utils.FindComponent<UIButton>(TapPlay(OpenMissionsScreen(), "c1_m4").transform, "StartMissionButton").Press();
            for (int frame = 0; frame < 100 && !(World.Instance != null && World.Ready); frame++)
            {
                EngineLoop.Frame();
            }
            Assert.Equal("Docks", Application.loadedLevelName);
            Assert.Equal(ObjectiveType.Terrorize, Singleton.Objective.Type);
        }

        [Theory]
        [InlineData("c2_m3", "Chinatown", "Zone02")]
        [InlineData("c1_m4", "Docks", "Zone03")]
        public void TheLocationKeepsTheMissionZoneAndSpawnsThePlayerOnItsPoint(string id, string scene, string zone)
        {
            // Silenced is passed in both cases so that the Terrorize contract c1_m4 can start.
            StartMission(id, Silenced);

            Assert.Equal(scene, Application.loadedLevelName);
            Assert.Equal(zone, World.Gameplay.Zone.name);
            // Only the mission's zone may remain in the loaded location.
            Assert.Single(Object.FindObjectsOfType(typeof(GameZone)));
            bool sniper = Singleton.MissionManager.ActiveMission.IsSniper();
            // Sniper missions spawn the player on SniperPoint, all others on PlayerSpawn.
            Assert.Equal(sniper ? "SniperPoint" : "PlayerSpawn", World.PlayerController.CurrentPlayerPoint.name);
            Assert.Equal(4, World.Gameplay.MaxFront);
            Assert.DoesNotContain(World.Gameplay.Zone.EnemyPoints.Nodes, n => n.name == "Script_4");
            // The intro runs with player input locked until SkipIntro ends it.
            Assert.True(World.MissionIntro.IsActive());
            Assert.True(World.PlayerInputLocked);

            SkipIntro();

            Assert.True(World.MissionIntro.IsFinished());
            Assert.False(World.PlayerInputLocked);
        }

        [Fact]
        public void DefusingTheBombWinsAndRewardsTheWinAndTheTimeBonus()
        {
            StartMission("18");
            SkipIntro();
            MoveTo("Defuse_2");
            Press("DefuseButton");

            Assert.Equal(ObjectiveResult.WIN, RunToResult());
            Mission mission = Singleton.Objective.ActiveMissionForResult;
            Assert.True(mission.IsCompleted);
            // These exact equalities hold only because the player starts with zero soft currency
            // and zero XP, so the balances equal what this mission paid.
            Assert.Equal(mission.ScRewardWin + mission.ScTimerBonus, Singleton.Player.SoftCurrency);
            Assert.True(mission.ScTimerBonus > 0);
            Assert.Equal(mission.XpRewardWin, Singleton.Player.XP);

            ContinueFromResult();
            RateMePopupWindow prompt = (RateMePopupWindow)Object.FindObjectOfType(typeof(RateMePopupWindow));
            // Continuing from a win opens a rate-me prompt, and Remind dismisses it before the
            // return to the GUI scene.
            Utils.FindComponent<UIButton>(prompt.transform.parent, "RemindButton").Press();
            RunSeconds(3);
            Assert.Equal("GUI", Application.loadedLevelName);
        }

        [Theory]
        [InlineData(true, ObjectiveResult.WIN)]
        [InlineData(false, ObjectiveResult.COVER_TIME_UP)]
        public void PlantingTheBombAndReachingTheDetonatePointWinsWhileStayingPutBlowsThePlayerUp(bool detonate, ObjectiveResult expected)
        {
            StartMission("16");
            SkipIntro();
            MoveTo("Bomb_2");
            Press("PlantBombButton");
            RunSeconds(5);
            GameObject target = World.Gameplay.Zone.transform.Find("BombTarget").gameObject;
            if (detonate)
            {
                World.PlayerController.FindPathAndMoveTo(World.PlayerPointsController.GetPointWithName("Detonate_3"), true);
                // Waits up to 600 frames for the player to reach the detonate point, which hides
                // the bomb target.
                for (int frame = 0; frame < 600 && target.activeSelf; frame++)
                {
                    EngineLoop.Frame();
                }
                BombExplosionComponent explosion = (BombExplosionComponent)Object.FindObjectOfType(typeof(BombExplosionComponent));
                Assert.False(target.activeSelf);
                Assert.True(explosion.transform.Find("target").gameObject.activeSelf);
                Assert.True(Singleton.Sound.IsPlaying((AudioClip)Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Objective/bomb_explosion.wav")));
                Assert.Contains(World.Explosions.GetComponentsInChildren<ParticleSystem>(true), p => p.isPlaying);
                // The explosion plays, but the result is not set yet. RunToResult below then waits
                // for the win.
                Assert.False(Singleton.Objective.WasMissionResultSetted);
            }

            ObjectiveResult result = ObjectiveResult.NONE;
            // LogOf captures the log during the wait, so the test also fails if an error is logged
            // on the way to the result.
            Assert.DoesNotContain("Error:", LogOf(() => result = RunToResult()));
            Assert.Equal(expected, result);
            // The target is hidden only in the detonation case; staying put leaves it visible and
            // ends in COVER_TIME_UP.
            Assert.Equal(!detonate, target.activeSelf);
        }

        [Fact]
        public void ReachingTheEscapePointWinsSurvival()
        {
            StartMission("c1_bonus");
            SkipIntro();
            MoveTo("Final_3");

            // The escape win must come within 20 seconds of reaching Final_3.
            Assert.Equal(ObjectiveResult.WIN, RunToResult(20));
        }

        // From Cover_1b the silenced rifle takes the guards one by one, nearest first, with their backs to the player; then the tags lead to the Ghost point.
        [Fact]
        public void TakingTheGuardsUnseenWithASilencerAndReachingTheGhostPointWinsGhost()
        {
            StartMission("c2_m3", Silenced);
            SkipIntro();
            CombatTests.Tap(World.PlayerPointsController.GetPointWithName("Cover_1b").transform.position);
            RunSeconds(8);
            Assert.Equal("Cover_1b", World.PlayerController.CurrentPlayerPoint.name);
            CombatTests.Aim();
            // Each pass picks the live guard nearest the camera and gives EnemyAhead the distance
            // to that guard's head and the guard's index in LiveUnits. It then fires for a tenth
            // of a second. The 40-shot cap stops the loop if shots miss.
            for (int shot = 0; shot < 40 && World.EnemiesManager.LiveUnits.Count > 0; shot++)
            {
                Vector3 eye = Camera.main.transform.position;
                Unit guard = World.EnemiesManager.LiveUnits.OrderBy(u => (u.transform.position - eye).sqrMagnitude).First();
                CombatTests.EnemyAhead(Vector3.Distance(eye, guard.GetBody().HeadTransform.position), true, World.EnemiesManager.LiveUnits.IndexOf(guard));
                CombatTests.Fire(0.1f);
            }
            Assert.Empty(World.EnemiesManager.LiveUnits);
            // PeaceTime must hold after the last kill, which shows that no guard raised an alert.
            Assert.True(World.PeaceTime);

            CombatTests.Button("SwitchCoverButton").Press();
            RunSeconds(1);
            // Defuse_2 is visited on the way, and reaching Ghost_3 is what triggers the win.
            foreach (string point in new[] { "Defuse_2", "Ghost_3" })
            {
                CombatTests.Tap(World.PlayerPointsController.GetPointWithName(point).transform.position);
                RunSeconds(8);
            }
            Assert.Equal(ObjectiveResult.WIN, RunToResult(20));
        }

        [Theory]
        [InlineData("c2_m3", ObjectiveResult.PLAYER_DETECTED)]
        [InlineData("c1_m2", ObjectiveResult.TIME_UP)]
        [InlineData("c1_m2", ObjectiveResult.PLAYER_KILLED)]
        public void BeingSpottedKilledOrOutOfTimeFailsTheMissionWithTheLoseReward(string id, ObjectiveResult expected)
        {
            StartMission(id);
            SkipIntro();
            // PLAYER_DETECTED is forced by alerting every enemy, PLAYER_KILLED by 1000 damage, and
            // TIME_UP by doing nothing until the timer runs out.
            if (expected == ObjectiveResult.PLAYER_DETECTED)
            {
                World.Instance.AlertAllEnemies();
            }
            if (expected == ObjectiveResult.PLAYER_KILLED)
            {
                World.PlayerController.ReceiveDamage(1000f);
            }

            Assert.Equal(expected, RunToResult());
            // A loss pays only the lose reward and no XP; the player starts at zero.
            Assert.Equal(Singleton.Objective.ActiveMissionForResult.ScRewardLose, Singleton.Player.SoftCurrency);
            Assert.Equal(0, Singleton.Player.XP);
            ContinueFromResult();
            Assert.Equal("GUI", Application.loadedLevelName);
        }

        [Theory]
        [InlineData("1")]
        [InlineData("c1_m4")]
        public void NeutralizingTheMarkedTargetsWinsAssassinateAndTerrorize(string id)
        {
            StartMission(id, Silenced);
            SkipIntro();
            int targets = 0;
            for (int s = 0; s < 300 && !Singleton.Objective.WasMissionResultSetted; s++)
            {
                RunSeconds(1);
                // The running maximum keeps the largest number of marked targets seen in any
                // second: 1 for mission 1 and 2 for the Terrorize contract c1_m4.
                targets = Math.Max(targets, World.EnemiesManager.Units.Count(u => u.IsTarget));
                foreach (Unit unit in World.EnemiesManager.LiveUnits.ToArray())
                {
                    // Every live enemy is given overkill damage each second until the result is
                    // set.
                    unit.OnHit(new HitParams { Damage = 100000 });
                }
            }

            Assert.Equal(ObjectiveResult.WIN, Singleton.MissionManager.LastMissionObjectiveResult);
            Assert.Equal(id == "1" ? 1 : 2, targets);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheResultScreenShowsTheXpPaidForTheKillsAndTheWin(bool win)
        {
            StartMission("c1_m2");
            SkipIntro();
            RunSeconds(5);
            for (int s = 0; s < 300 && !Singleton.Objective.WasMissionResultSetted; s++)
            {
                // On a win every live enemy dies each pass. On a loss only one dies before the
                // player takes lethal damage, so some kill XP is still earned.
                foreach (Unit unit in World.EnemiesManager.LiveUnits.Take(win ? int.MaxValue : 1).ToArray())
                {
                    unit.OnHit(new HitParams { Damage = 100000 });
                }
                if (!win)
                {
                    World.PlayerController.ReceiveDamage(1000f);
                }
                RunSeconds(1);
            }
            RunSeconds(2);

            Assert.Equal(win, Singleton.MissionManager.LastMissionObjectiveResult == ObjectiveResult.WIN);
            // XP above the win reward, or above zero on a loss, shows that kills pay XP on top of
            // the win.
            Assert.True(Singleton.Player.XP > (win ? Singleton.Objective.ActiveMissionForResult.XpRewardWin : 0));
            MissionResult result = (MissionResult)Object.FindObjectOfType(typeof(MissionResult));
            // The result screen shows the total XP formatted by SplitWithCommas, so the two
            // strings must match exactly.
            Assert.Equal(Utils.SplitWithCommas(Singleton.Player.XP), Utils.FindComponent<SpriteText>(result.transform, "RewardXPNumber").Text);
        }

        [Fact]
        public void TheTutorialObjectiveSetsNoResultOfItsOwnAndShowsTheBulletCameraOnlyOnTheWavesLastKill()
        {
            StartMission("tutorial_1");
            // Waits up to 40 seconds for the intro to end and a wave of more than one enemy to
            // appear.
            for (int s = 0; s < 40 && !(World.MissionIntro.IsFinished() && World.EnemiesManager.LiveUnits.Count > 1); s++)
            {
                RunSeconds(1);
            }
            Assert.Equal(ObjectiveType.Script, Singleton.Objective.Type);
            Assert.True(Singleton.Tutorial.InProgress);
            System.Collections.Generic.List<Unit> wave = World.EnemiesManager.LiveUnits.ToList();
            Assert.True(wave.Count > 1);
            foreach (Unit unit in wave)
            {
                // Checked before each kill, so the bullet camera must stay off for every kill
                // except the last one of the wave.
                Assert.False(World.IsBulletCameraActive());
                RunSeconds(0.1f);
                unit.OnHit(new HitParams { Damage = 100000 });
            }

            Assert.True(World.IsBulletCameraActive());
            RunSeconds(5);
            Assert.All(wave, u => Assert.True(u.IsNeutralized()));
            // The Script objective leaves the result unset even after the whole wave is
            // neutralized.
            Assert.False(Singleton.Objective.WasMissionResultSetted);
        }

        [Fact]
        public void ATrialMissionHandsTheTrialWeaponAndAForfeitedTrialCountsAsCompletedWithTheWeaponsBack()
        {
            // The player's own weapon id is taken from the default primary weapon before the trial
            // swaps it.
            int own = Player.DEFAULT_PRIMARY_WEAPON_ID;
            StartMission("tbb1");
            SkipIntro();
            Assert.Equal(Singleton.MissionManager.TryBeforeBuy.GetTryingWeapon("tbb1").Weapon.Id, World.PlayerController.ActiveWeapon.Id);
            Assert.NotEqual(own, World.PlayerController.ActiveWeapon.Id);

            Forfeit();

            Assert.Equal(own, World.PlayerController.ActiveWeapon.Id);
            Assert.Equal(own, Singleton.Player.PrimaryWeapon.Id);
            Assert.True(Singleton.Objective.ActiveMissionForResult.IsCompleted);
            // The forfeited trial is recorded as completed in the stored TryBeforeBuy list, and
            // analytics log both a START and a FAIL event for it at level 1.
            Assert.Contains("tbb1", StorageHelper.ReadXml<System.Collections.Generic.List<string>>("TryBeforeBuy.Completed"));
            Assert.Contains(Zenmetor.Kontagent.Kontagent.Events, e => e.St1 == "TBB" && e.Name == "START" && e.Level == 1);
            Assert.Contains(Zenmetor.Kontagent.Kontagent.Events, e => e.St1 == "TBB" && e.Name == "FAIL" && e.Level == 1);
        }

        static void Forfeit()
        {
            Press("PauseButton");
            RunSeconds(1);
            // Forfeit is only reachable through the Options window that the pause button opens.
            Options options = (Options)Object.FindObjectOfType(typeof(Options));
            Utils.FindComponent<UIButton>(options.transform, "ForfeitButton").Press();
            RunSeconds(1);
        }

        [Fact]
        public void ForfeitingFromThePauseWindowEndsTheMissionWithoutRewardAndTheResultIsSetOnce()
        {
            StartMission("c1_m2");
            SkipIntro();
            Forfeit();

            Assert.Equal(ObjectiveResult.FORFEITED, RunToResult(5));
            Assert.True(Singleton.Objective.ActiveMissionForResult.IsForfeited);
            // A second result call is ignored: the stored result stays FORFEITED.
            Singleton.Objective.SetObjectiveResult(ObjectiveResult.WIN);
            Assert.Equal(ObjectiveResult.FORFEITED, Singleton.MissionManager.LastMissionObjectiveResult);
            Assert.False(Singleton.Objective.ActiveMissionForResult.IsCompleted);
            Assert.Equal(0, Singleton.Player.SoftCurrency);
            // The game stays paused after the forfeit, because the result is set from the pause
            // window.
            Assert.True(World.IsPaused);
        }
    }
}
