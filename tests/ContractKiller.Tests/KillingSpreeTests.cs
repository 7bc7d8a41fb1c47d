/*
 * Drives the Killing Spree mode through the engine loop, frame by frame, much as a player would.
 * Each test seeds a fresh save with Boot, opens the mode's screen from the main menu by pressing
 * buttons found by name, and then checks on-screen text and visibility, stored values, player
 * state and the recorded analytics events. The Tap, Last and Active helpers find live components
 * by type and name, press them and step one frame. The combat helpers tap the intro away, alert
 * every enemy and kill one live unit every two seconds until the stage has a result.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ContractKiller.Tests
{
    public class KillingSpreeTests : EngineTest
    {
        // A fresh profile (this test's own save folder) seeded with the given stored values, booted to the main menu.
        static void Boot(int level = 1, int hardCurrency = 0, EndLessMissionTemplateManager.SaveableData endless = null)
        {
            // The seed runs after BootToMenu has reloaded this test's save and before the scenes
            // load, so the game reads these values as it boots. The endless progress is stored
            // only when given, and a null keeps the new profile's defaults.
            BootToMenu(() =>
            {
                StorageManagerCached.WriteCached("Player.Level", level);
                StorageManagerCached.WriteCached("Player.HardCurrency", hardCurrency);
                StorageManagerCached.WriteCached("World.FirstUnitGrenadeThrowing", false);
                StorageManagerCached.WriteCached("Endless.FirstBonusTarget", false);
                if (endless != null)
                {
                    StorageManagerCached.WriteCached("EndLess", endless);
                }
            });
        }

        // The Killing Spree events sent so far: Flurry names, and Kontagent "name|st1|st2|st3" (KS_* events).
        static string[] Flurry(string prefix = "KILLING_SPREE")
        {
            // Only the event names are kept, in the order they were sent, and they are filtered by
            // prefix, so other events logged during the test don't change the arrays the tests
            // compare.
            return AStats.Flurry.Events.Where(e => e.Name.StartsWith(prefix)).Select(e => e.Name).ToArray();
        }

        static string[] KontagentKs()
        {
            // Events whose St1 is null or doesn't start with "KS_" are dropped, and a null St2 or
            // St3 joins as an empty field. For example, Name "COMBINED", St1 "KS_GUN" and null St2
            // and St3 give "COMBINED|KS_GUN||".
            return Zenmetor.Kontagent.Kontagent.Events.Where(e => e.St1 != null && e.St1.StartsWith("KS_")).Select(e => e.Name + "|" + e.St1 + "|" + e.St2 + "|" + e.St3).ToArray();
        }

        // The home screen's Killing Spree button.
        static EndlessScreen OpenEndlessScreen()
        {
            // Tap runs one frame after the press, so the screen switch has happened before
            // CurrentScreen is read. If another screen is current, the cast throws.
            Tap("KillingSpreeButton");
            return (EndlessScreen)ScreensManager.Instance.CurrentScreen;
        }

        static T Last<T>(string name = null) where T : Component
        {
            // This is the last match in FindObjectsOfType's order, or null if there is none. A
            // null name matches any object of type T, so Last<InsufficientFunds>() returns
            // whichever one was found last.
            return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().LastOrDefault(c => name == null || c.name == name);
        }

        static void Tap(string button)
        {
            // If no button has this name, Last returns null and Press throws. A wrong button name
            // therefore fails the test here instead of being passed over.
            Last<UIButton>(button).Press();
            EngineLoop.Frame();
        }

        static bool Active(Component root, string path)
        {
            // This reads the object's own active flag. A path that doesn't exist under root makes
            // Find return null and throws here.
            return root.transform.Find(path).gameObject.active;
        }

        // From the Killing Spree screen: the mode's Play button, the popup's Start, the recommended weapon dialog's Play, until the stage's World is ready.
        internal static void StartStage(string mode)
        {
            // The screen, the mode's Play button, the popup's Start and the dialog's Play are
            // pressed in this order, each followed by one frame, so each press finds the window
            // that the press before it opened.
            OpenEndlessScreen();
            Tap("Play" + mode + "Button");
            Tap("StartButton");
            Tap("PlayButton");
            // World.Instance is checked first because World.Ready is only looked at once a world
            // exists. After at most 90 frames the assertion fails the test if the stage still
            // isn't ready.
            for (int frame = 0; frame < 90 && !(World.Instance != null && World.Ready); frame++)
            {
                EngineLoop.Frame();
            }
            Assert.True(World.Ready);
        }

        static void Hit(Unit unit, HitTargetHuman.HitZone zone)
        {
            // Only the first hit target in the zone gets the hit, and its damage of 1000 is meant
            // to kill in one hit. First throws if the unit has no target in that zone.
            unit.GetComponentsInChildren<HitTargetHuman>().First(t => t.Zone == zone).OnHit(new HitParams { Damage = 1000 });
        }

        // Skips the intro, starts the war and kills one live unit every two seconds (the given zone) until the stage has a result.
        // A player long in one cover runs to the other one before the enemies' frags come at him.
        static void ChangeCoverIfLongInIt()
        {
            // Moves only while no result is set, the player is standing still and has been in
            // cover longer than the grenade timer minus 3 seconds. With a timer of 10 s, for
            // example, the move starts after 7 s in cover.
            if (!Singleton.Objective.WasMissionResultSetted && !World.PlayerController.IsMoving && World.PlayerController.GetInCoverTimeSec() > Singleton.CommonConfig.InCoverTimerGrenadeSec - 3f)
            {
                // The player switches between Cover_1a and Cover_1b. Any cover that isn't Cover_1a
                // sends him to Cover_1a.
                string cover = World.PlayerController.CurrentPlayerPoint.name == "Cover_1a" ? "Cover_1b" : "Cover_1a";
                CombatTests.Tap(World.PlayerPointsController.GetPointWithName(cover).transform.position);
            }
        }

        /// <summary>
        /// Returns how many hits were dealt, not how many units died. Each hit goes to the first
        /// live unit at that moment.
        /// </summary>
        static int KillEveryone(HitTargetHuman.HitZone zone, float seconds = 120, int untilScore = int.MaxValue)
        {
            // The tap clears the intro, three seconds let control return, and every enemy is then
            // alerted so that waves keep coming without waiting for them to spot the player.
            World.HUD.Manager.SendPointer(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
            RunSeconds(3);
            World.Instance.AlertAllEnemies();
            int kills = 0;
            // At most seconds / 2 rounds of two seconds each run, so 120 gives 60 rounds. The loop
            // stops early once a result is set or the total score reaches untilScore.
            for (int i = 0; i < seconds / 2 && !Singleton.Objective.WasMissionResultSetted && World.UnitScore.GetTotalScore() < untilScore; i++)
            {
                RunSeconds(2);
                ChangeCoverIfLongInIt();
                Unit unit = World.EnemiesManager.LiveUnits.FirstOrDefault();
                // No hit is dealt while the bullet camera plays, and a round with no live unit is
                // passed over, so kills can be fewer than rounds.
                if (unit != null && !World.IsBulletCameraActive())
                {
                    Hit(unit, zone);
                    kills++;
                }
            }
            return kills;
        }

        [Fact]
        public void UnlockAllIsRefusedWithoutEnoughHardCurrencyThenOpensEveryModeForItsPrice()
        {
            // With 4 hard currency, the Assault and Combined locks show on a level-1 profile.
            Boot(hardCurrency: 4);
            EndlessScreen screen = OpenEndlessScreen();
            Assert.True(Active(screen, "AssaultLevelLock") && Active(screen, "CombinedLevelLock"));

            // Refused purchase: the insufficient-funds window opens, the modes stay locked and the
            // balance is unchanged.
            Tap("UnlockAllButton");
            Assert.NotNull(Last<InsufficientFunds>());
            Assert.False(Singleton.MissionManager.EndLessManager.WereModesUnlocked);
            Assert.Equal(4, Singleton.Player.HardCurrency);

            // The balance becomes 4 + 10 = 14, and after a successful unlock it is back at 4, so
            // unlock-all costs 10.
            Singleton.Player.AddHardCurrency(10, Player.CurrencySource.None, "test", "test");
            Tap("UnlockAllButton");
            Assert.Equal(4, Singleton.Player.HardCurrency);
            // The unlock is read back from the stored "EndLess" data, not only from the manager's
            // flag.
            Assert.True(StorageHelper.ReadXml<EndLessMissionTemplateManager.SaveableData>("EndLess").wereModesUnlocked);
            Assert.False(Active(screen, "AssaultLevelLock") || Active(screen, "SniperLevelLock") || Active(screen, "CombinedLevelLock") || Active(screen, "UnlockAllButton"));
            // The last two unlock-all events carry Purchase false for the refused press, then true
            // for the bought one.
            Assert.Equal(new object[] { false, true }, AStats.Flurry.Events.Where(e => e.Name == "KILLING_SPREE_UNLOCK_ALL").TakeLast(2).Select(e => e.Parameters["Purchase"]));

            // Going back and pressing the Killing Spree button again gives the same screen
            // instance. The locks must stay hidden on that reused screen and must not be reset by
            // opening it again.
            Tap("BackButton");
            Assert.Same(screen, OpenEndlessScreen());
            Assert.False(Active(screen, "AssaultLevelLock") || Active(screen, "SniperLevelLock") || Active(screen, "CombinedLevelLock") || Active(screen, "UnlockAllButton"));
            Assert.False(Active(screen, "ModeAssault/Reward/Done"));
        }
            [Fact]
        public void ModesShowTheirProgressBestScoreAndCompletionAndNeedNoUnlockAtTheHighestLockLevel()
        {
            // Level 5 needs no unlock. From the stored progress (one assault stage and one sniper
            // stage), the assertions below expect Assault to show CONTINUE but not Done, and
            // Sniper to show Done.
            Boot(level: 5, endless: new EndLessMissionTemplateManager.SaveableData { groundProgress = 1, sniperProgress = 1 });
            StorageManagerCached.WriteCached("Player.BestScore.Ground", 12345);
            GameObject prefab = (GameObject)Zenmetor.AssetBundles.AssetBundles.Load("Assets/GUI/Prefabs/Screens/EndlessScreen.prefab");
            prefab.transform.Find("PlayAssaultButton/Caption").GetComponent<SpriteText>();
            // Sets the Combined caption on the loaded screen prefab before the screen opens.
            prefab.transform.Find("PlayCombinedButton/Caption").GetComponent<SpriteText>().Text = "PLAY";
            EndlessScreen screen = OpenEndlessScreen();

            Assert.Equal("CONTINUE", screen.transform.Find("PlayAssaultButton/Caption").GetComponent<SpriteText>().Text);
            Assert.Equal("PLAY", screen.transform.Find("PlayCombinedButton/Caption").GetComponent<SpriteText>().Text);
            // The stored ground best score shows as the Assault score, with thousands separators:
            // 12345 becomes "12,345".
            Assert.Equal("12,345", screen.transform.Find("AssaultScore").GetComponent<SpriteText>().Text);
            Assert.True(Active(screen, "ModeSniper/Reward/Done"));
            Assert.False(Active(screen, "ModeAssault/Reward/Done") || Active(screen, "ModeCombined/Reward/Done"));
            Assert.False(Active(screen, "UnlockAllButton") || Active(screen, "AssaultLevelLock") || Active(screen, "CombinedLevelLock"));
        }

        [Fact]
        public void CompletingAllThreeModesGivesTheExclusiveGunOnceAndEquipsItWhenItsPopupCloses()
        {
            StorageManagerCached.Write("DONATES_AllDonates", "gift_1*medkit_gift*0"); // a returning player already told of the gift
            // This progress counts every mode as completed, so opening the screen should grant the
            // exclusive gun.
            Boot(endless: new EndLessMissionTemplateManager.SaveableData { groundProgress = 2, sniperProgress = 1, combinedProgress = 1 });
            WeaponShopItem gun = (WeaponShopItem)Singleton.ShopConfig.FindItemById("Machine_Gun");
            Assert.False(gun.IsPurchaised());

            OpenEndlessScreen();
            PopupWindow[] popups = UnityEngine.Object.FindObjectsOfType(typeof(PopupWindow)).Cast<PopupWindow>().ToArray();
            // Opening the screen with all modes completed brings up four popups at once. The gun
            // is bought, the achievement is stored and a single reward event is logged before any
            // popup is closed.
            Assert.Equal(4, popups.Length);
            Assert.True(gun.IsPurchaised());
            Assert.True(StorageHelper.ReadBool("Social.CONTRACTKILLER2_ACHIEVE_CONSTRUCTOR", false));
            Assert.Equal(1, Singleton.Stats.GetActionCount(GameStats.EKillingSpreeChallenge.COLLECT_EXCLUSIVE_WEAPON));
            Assert.Equal(new[] { "KILLING_SPREE_ALL_REWARD_RECIEVED" }, Flurry());
            Assert.Equal(new[] { "COMBINED|KS_GUN||" }, KontagentKs());
            // Every popup is closed, and two seconds are given for the gun to become equipped as a
            // result of closing them.
            foreach (PopupWindow popup in popups)
            {
                popup.Close();
            }
            RunSeconds(2);
            Assert.True(gun.IsEquipped());

            // A second gift attempt opens no popup, which shows that the gun is given only once.
            Singleton.MissionManager.EndLessManager.TryToGiftRewardedGun();
            Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(PopupWindow)));
        }
            [Fact]
        public void APlayButtonOpensTheStagesPopupAndStartLoadsTheModesCurrentStage()
        {
            Boot(endless: new EndLessMissionTemplateManager.SaveableData { combinedProgress = 1 });
            string story = Singleton.MissionManager.ActiveMission.ID;
            OpenEndlessScreen();
            Tap("PlayCombinedButton");
            EndlessPopup popup = Last<EndlessPopup>();
            Assert.Contains(popup.GetComponentsInChildren<SpriteText>(true), t => t.name == "TitleText" && t.Text == "COMBINED MODE");
            // With combinedProgress 1, the stages list of the popup has two entries.
            Assert.Equal(2, popup.transform.Find("List").GetComponent<UIScrollList>().Count);

            // Start alone already makes a Combined endless mission active.
            Tap("StartButton");
            Assert.Equal(EndLessMissionType.Combined, Singleton.MissionManager.ActiveMission.EndlessType);
            // Closing the window that Start opened, without playing, puts the story mission back
            // as the active one within a second.
            Last<PopupWindow>().transform.Find("CloseButton").GetComponent<UIButton>().Press();
            RunSeconds(1);
            Assert.Equal(story, Singleton.MissionManager.ActiveMission.ID);

            // This time the whole Play, Start, Play path is followed, and the stage loads in the
            // Compound level with an endless objective. With combinedProgress 1 it is in Zone02.
            Tap("PlayCombinedButton");
            Tap("StartButton");
            Tap("PlayButton");
            RunSeconds(2);
            Assert.Equal("Compound", Application.loadedLevelName);
            Assert.IsType<ObjectiveEndLess>(Singleton.Objective);
            Assert.Equal("Zone02", World.Gameplay.Zone.name);
        }
            [Fact]
        public void AStageIsWonByKillingEveryWaveAndContinueAddsItsScoreAndLoadsTheNextStage()
        {
            Boot();
            StartStage("Assault");
            // Assault stages are EndLessMissionType.Ground: the first one loads in the Docks
            // level, and winning it raises the Ground progress.
            Assert.Equal("Docks", Application.loadedLevelName);
            int kills = KillEveryone(HitTargetHuman.HitZone.Vital);
            int score = World.UnitScore.GetTotalScore();
            // A stage needs at least nine hits to be won.
            Assert.True(kills >= 9 && score > 0);
            // Three more seconds let the win be recorded and the results popup come up before they
            // are read.
            RunSeconds(3);
            Assert.Equal(ObjectiveResult.WIN, Singleton.MissionManager.LastMissionObjectiveResult);
            Assert.Equal(1, Singleton.MissionManager.EndLessManager.GetProgress(EndLessMissionType.Ground));
            EndlessResultsPopup results = Last<EndlessResultsPopup>();
            Assert.Equal("ASSAULT MODE STAGE 1 COMPLETED", results.WindowTitle.Text);
            // The stage's total score is stored as the player's Ground score.
            Assert.Equal(score, Singleton.Player.GetScore(EndLessMissionType.Ground));
            Assert.True(int.Parse(results.transform.Find("Reward1Number").GetComponent<SpriteText>().Text) >= 40);
            Assert.Equal(1, Singleton.Stats.GetActionCount(GameStats.EKillingSpreeChallenge.COMPLETE_X_STAGES_IN_A_ROW));
            Assert.Equal(1, StorageHelper.ReadInt("Social.CONTRACTKILLER2_ACHIEVE_ASSAULT_VETERAN", 0));

            // The SC reward logged for the completed stage equals the score system's killed-waves
            // SC value.
            Assert.Equal(World.UnitScore.GetKilledWavesSC(), AStats.Flurry.Events.First(e => e.Name == "KILLING_SPREE_STAGE_COMPLETED").Parameters["SC reward"]);
            // The Continue event is logged on press, so the three events below are in send order.
            Tap("ContinueButton");
            Assert.Equal(new[] { "KILLING_SPREE_STAGE_STARTED", "KILLING_SPREE_STAGE_COMPLETED", "KILLING_SPREE_SUCCSESS_PRESS_CONTINUE" }, Flurry());
            Assert.Equal(new[] { "STARTED|KS_START|Ground|1", "COMPLETE|KS_PLAY|Ground|1" }, KontagentKs());
            // Continue loads the next stage, which is in the Chinatown level.
            for (int frame = 0; frame < 200 && Application.loadedLevelName != "Chinatown"; frame++)
            {
                EngineLoop.Frame();
            }
            Assert.Equal("Chinatown", Application.loadedLevelName);
        }
            static HUD_Revive DieAndWaitForRevive()
        {
            // 1000 damage kills the player. Up to 300 frames are given for the revive HUD to
            // appear, and the world must be paused while it shows.
            World.PlayerController.ReceiveDamage(1000);
            for (int frame = 0; frame < 300 && !World.HUD.Revive.IsActive; frame++)
            {
                EngineLoop.Frame();
            }
            Assert.True(World.HUD.Revive.IsActive && World.IsPaused);
            return World.HUD.Revive;
        }

        static UIButton ReviveButton(string name)
        {
            // Inactive children are included in the search, so a button is found even while it is
            // hidden.
            return World.HUD.transform.Find("ReviveGroup/Regular").GetComponentsInChildren<UIButton>(true).First(b => b.name == name);
        }

        [Fact]
        public void ReviveChargesTheRisingPriceRestoresThePlayerAndAddsTimeAndDecliningEndsTheStageAsALoss()
        {
            // Three hard currency pays for the first revive at price 2 and leaves 1, which is too
            // little for the second death.
            Boot(hardCurrency: 3);
            StartStage("Assault");
            World.HUD.Manager.SendPointer(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
            RunSeconds(5);

            DieAndWaitForRevive();
            Assert.Equal("2", World.HUD.transform.Find("ReviveGroup/Regular").GetComponentsInChildren<SpriteText>(true).First(t => t.name == "Price").Text);
            ReviveButton("ReviveButton").Press();
            // Frames run until the revived player's HP is above zero.
            for (int frame = 0; frame < 300 && Singleton.Player.HP <= 0; frame++)
            {
                EngineLoop.Frame();
            }
            // After the revive, the mission time is expected to be exactly 150.
            Assert.Equal(150f, Singleton.Objective.MissionTime, 0);
            Assert.Equal(1, Singleton.Player.HardCurrency);
            Assert.Equal(1, StorageHelper.ReadInt("Player.ReviveCount", 0));
            // The resurrection achievement is read only after three more seconds.
            RunSeconds(3);
            Assert.True(StorageHelper.ReadBool("Social.CONTRACTKILLER2_ACHIEVE_RESURRECTION", false));

            HUD_Revive revive = DieAndWaitForRevive();
            ReviveButton("ReviveButton").Press();
            // Pressing Revive without funds hides the revive HUD and opens the insufficient-funds
            // window instead, and nothing is charged.
            EngineLoop.Frame();
            Assert.False(revive.IsActive);
            InsufficientFunds funds = Last<InsufficientFunds>();
            Assert.NotNull(funds);
            // Closing that window brings the revive HUD back, so the player can still choose.
            funds.transform.parent.Find("CloseButton").GetComponent<UIButton>().Press();
            RunSeconds(1);
            Assert.True(revive.IsActive);
            Assert.Equal(1, Singleton.Player.HardCurrency);

            // Declining ends the stage as a loss. Six seconds let the failure results appear, and
            // the balance and revive count stay as they were after the first revive.
            ReviveButton("DieButton").Press();
            RunSeconds(6);
            Assert.Equal(1, Singleton.Player.HardCurrency);
            Assert.Equal(1, StorageHelper.ReadInt("Player.ReviveCount", 0));
            Tap("ChallengeFriendsFacebookButton");
            Assert.Equal(new[] { "KILLING_SPREE_STAGE_STARTED", "KILLING_SPREE_REVIVE", "KILLING_SPREE_STAGE_FAILED", "KILLING_SPREE_FACEBOOK_CHALLENGE_PRESSED" }, Flurry());
            Assert.Equal(2, AStats.Flurry.Events.First(e => e.Name == "KILLING_SPREE_REVIVE").Parameters["Price"]);
            Assert.Equal("Player killed", AStats.Flurry.Events.First(e => e.Name == "KILLING_SPREE_STAGE_FAILED").Parameters["Reason for Failure"]);
            // The first revive is logged with its price of 2, and the failed stage with reason
            // "Player killed". The Facebook challenge press is logged last.
            Assert.Equal(new[] { "STARTED|KS_START|Ground|1", "2|KS_REVIVE|Ground|1", "FAILED|KS_PLAY|Ground|1", "1|KS_FB_CHALLENGE_PRESSED|Ground|" }, KontagentKs());
            Assert.Equal(ObjectiveResult.PLAYER_KILLED, Singleton.MissionManager.LastMissionObjectiveResult);
            // A lost stage stores no Ground score.
            Assert.Equal(0, Singleton.Player.GetScore(EndLessMissionType.Ground));
            // OK on the results returns to the GUI level, where the store screen is opened, and up
            // to 200 frames are given for it.
            Tap("OkButton");
            for (int frame = 0; frame < 200 && !(ScreensManager.Instance != null && ScreensManager.Instance.CurrentScreen is StoreScreen); frame++)
            {
                EngineLoop.Frame();
            }
            Assert.Equal("GUI", Application.loadedLevelName);
            Assert.IsType<StoreScreen>(ScreensManager.Instance.CurrentScreen);
        }
            [Fact]
        public void ABonusMultipliesTheScoreForItsTimeWhichStopsWhilePausedAndPeaceTimeRerollsTheOrbitalStrike()
        {
            Boot();
            StartStage("Assault");
            World.HUD.Manager.SendPointer(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
            RunSeconds(3);
            KillingSpreeBonusesManager bonuses = World.KillingSpreeManager;
            // During peace time, a random bonus is rolled 100 times. None of the rolls may be the
            // orbital strike or NONE.
            Assert.True(World.PeaceTime);
            for (int i = 0; i < 100; i++)
            {
                KillingSpreeBonusesManager.Type rolled = bonuses.ApplyRandomBonus(null);
                Assert.NotEqual(KillingSpreeBonusesManager.Type.ORBITAL_STRIKE, rolled);
                Assert.NotEqual(KillingSpreeBonusesManager.Type.NONE, rolled);
            }

            // While the world is paused, the ×3 score bonus doesn't run down: after 15 paused
            // seconds it is still 3. After 13 unpaused seconds it has ended and the multiplier is
            // back to 1, so the bonus lasts at most 13 s of running time.
            bonuses.ApplyBonus(KillingSpreeBonusesManager.Type.SCORE_x3, null);
            Assert.Equal(3, bonuses.GetScoreMultiplier());
            World.IsPaused = true;
            RunSeconds(15);
            Assert.Equal(3, bonuses.GetScoreMultiplier());
            World.IsPaused = false;
            RunSeconds(13);
            Assert.Equal(1, bonuses.GetScoreMultiplier());
            Assert.Equal(KillingSpreeBonusesManager.Type.NONE, bonuses.CurrentBonus);

            ObjectiveEndLess objective = (ObjectiveEndLess)Singleton.Objective;
            Unit target = World.EnemiesManager.LiveUnits.First();
            // Marking a live enemy and then killing it logs the bonus target's appearance and
            // kill. The kill event's Bonus parameter is the bonus that is current right after the
            // kill.
            objective.OnMarkedUnitSpawned(target);
            objective.OnMarkedUnitKilled(target);
            Assert.Equal(bonuses.CurrentBonus.ToString(), AStats.Flurry.Events.Single(e => e.Name == "KILLING_SPREE_BONUS_TARGET_KILL").Parameters["Bonus"]);
            Assert.Equal(new[] { "KILLING_SPREE_STAGE_STARTED", "KILLING_SPREE_BONUS_TARGET_APPEARANCE", "KILLING_SPREE_BONUS_TARGET_KILL" }, Flurry());
            // Skip(1) drops the stage-start event that comes before the bonus target events.
            Assert.Equal(new[] { "1|KS_BONUS_TARGET_APPEARANCE|Ground|", "1|KS_BONUS_TARGET_KILL|Ground|" }, KontagentKs().Skip(1));
        }

        [Fact]
        public void TopListsDropNamelessScoresAndThePopupAddsThePlayerAmongTheFakeScores()
        {
            Boot();
            StorageManagerCached.WriteCached("Player.BestScore.Ground", 700000);
            // The unnamed entry is dropped from the top list, and the score string "12,000" is
            // parsed to 12000.
            Singleton.as_leaderboards = new System.Collections.Generic.List<Zenmetor.Plugins.ASocial.PlayGameServices.RetrievedTopLeaderboard>
            {
                new Zenmetor.Plugins.ASocial.PlayGameServices.RetrievedTopLeaderboard { PlayerName = "Ann", PlayerID = "a", Rank = "1.", Score = "12,000" },
                new Zenmetor.Plugins.ASocial.PlayGameServices.RetrievedTopLeaderboard { PlayerName = "", PlayerID = "x", Rank = "2.", Score = "900" },
            };
            System.Collections.Generic.List<SocialHelper_KillingSpree.ScoreInfo> top = null;
            SocialHelper_KillingSpree.GetTopEndless(EndLessMissionType.Ground, scores => top = scores);
            Assert.Equal("Ann", Assert.Single(top).UserName);
            Assert.Equal(12000, top[0].Score);
            // The leaderboards are cleared again, so the popup below is filled from its fake
            // scores and the player's stored best.
            Singleton.as_leaderboards = null;

            OpenEndlessScreen();
            Tap("PlayAssaultButton");
            Transform scores = Last<EndlessPopup>().transform.Find("Scores");
            // With a best score of 700,000, the player appears as "You" in the second slot, and
            // the third slot keeps a fake entry.
            Assert.Equal("You", scores.Find("Player2Score/Player/Name").GetComponent<SpriteText>().Text);
            Assert.Equal("700,000", scores.Find("Player2Score/Player/Score").GetComponent<SpriteText>().Text);
            Assert.Equal("SecondAgent", scores.Find("Player3Score/Regular/Name").GetComponent<SpriteText>().Text);
        }

        static EndlessSpecial.SpecialEvent SpecialEvent(int unlockLevel, DateTime start, DateTime end, int itemsLeft)
        {
            // The event's stepsRewards is "7", the id of the reward defined above, and countTable7
            // gives that reward itemsLeft items. The window bounds are formatted from the UTC
            // times passed in.
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml("<endlessSpecial><rewards><reward id='7' itemId='medkits_3' discount='1' score='10'/></rewards><countTable7><value Date='2000-01-01 00:00:00' Count='" + itemsLeft + "'/></countTable7>"
                + "<events><event nameId='E' sceneID='compound' zoneID='1' waveSet='ws_ks_special' missionDuration='60' unlockLevel='" + unlockLevel + "' start='" + start.ToString("yyyy-MM-dd HH:mm:ss") + "' end='" + end.ToString("yyyy-MM-dd HH:mm:ss") + "' stepsRewards='7'/></events></endlessSpecial>");
            // EndlessSpecial.Rewards is replaced with a list holding only this one reward.
            EndlessSpecial.Rewards = new Utils.StoredList<EndlessSpecial.Reward>();
            EndlessSpecial.Rewards.Add(new EndlessSpecial.Reward(doc.SelectSingleNode("//reward")));
            return new EndlessSpecial.SpecialEvent(doc.SelectSingleNode("//event"));
        }

        [Fact]
        public void TheSpecialEventOpensFromItsUnlockLevelInsideItsWindowWhilePrizesLastAndStartsItsOwnStage()
        {
            Boot(level: 3, hardCurrency: 10);
            DateTime now = DateTime.UtcNow;
            // The four checks each change one condition from the first. Level 3 inside a window
            // that runs from yesterday to tomorrow with 5 prizes shows the event. Unlock level 4
            // above the player's level 3 hides it, as does a window that ended yesterday, and so
            // do 0 prizes left.
            Assert.True(SpecialEvent(3, now.AddDays(-1), now.AddDays(1), 5).CanShow());
            Assert.False(SpecialEvent(4, now.AddDays(-1), now.AddDays(1), 5).CanShow());
            Assert.False(SpecialEvent(3, now.AddDays(-3), now.AddDays(-1), 5).CanShow());
            Assert.False(SpecialEvent(3, now.AddDays(-1), now.AddDays(1), 0).CanShow());
            // Load runs after the probes above, and the assertions that follow expect the mission
            // manager to hold a special event for this level-3 profile.
            EndlessSpecial.Load();

            Assert.NotNull(Singleton.MissionManager.EndLessManager.SpecialEvent);
            OpenEndlessScreen();
            EndlessSpecialPopup popup = Last<EndlessSpecialPopup>();
            Assert.NotNull(popup);
            Assert.Equal("Mercenary Hunt", popup.transform.Find("Title/TitleText").GetComponent<SpriteText>().Text);
            // OK on the special popup loads the special stage directly. The stage is in the
            // Compound level, and up to 120 frames are given for its world to be ready.
            popup.transform.Find("OKButton").GetComponent<UIButton>().Press();
            for (int frame = 0; frame < 120 && !(World.Instance != null && World.Ready); frame++)
            {
                EngineLoop.Frame();
            }
            Assert.Equal("Compound", Application.loadedLevelName);
            Assert.True(Singleton.MissionManager.ActiveMission.IsEndlessSpecial);
            // The revive price in the special stage is 3.
            Assert.Equal(3, World.Revive.GetRevivePrice());
            // Playing the special stage doesn't count toward the stages-in-a-row challenge.
            Assert.Equal(0, Singleton.Stats.GetActionCount(GameStats.EKillingSpreeChallenge.COMPLETE_X_STAGES_IN_A_ROW));
        }

        [Fact]
        public void TheSpecialStageEndsWhenItsTimeRunsOutWithItsPrizesAndResultsAndTryAgainStartsItAgain()
        {
            Boot(level: 3);
            // Five medkits are added so the healing loop below has some to use. The count is read
            // before and after each use so that the prize can be measured against it.
            Singleton.Player.AddMedkits(5);
            int medkits = Singleton.Player.MedkitsAmount;
            OpenEndlessScreen();
            Last<EndlessSpecialPopup>().transform.Find("OKButton").GetComponent<UIButton>().Press();
            for (int frame = 0; frame < 120 && !(World.Instance != null && World.Ready); frame++)
            {
                EngineLoop.Frame();
            }
            // Kills run until the score reaches 15000 or the stage ends. After that the player
            // only survives until the time runs out.
            KillEveryone(HitTargetHuman.HitZone.Vital, 120, 15000);
            int score = World.UnitScore.GetTotalScore();
            // Waiting for the time to run out, the player changes cover before frags come and heals with a medkit when low.
            for (int frame = 0; frame < 30 * 300 && Application.loadedLevelName != "PostGameplayEvents"; frame++)
            {
                // The checks run once every 30 frames, and only while no result is set.
                if (frame % 30 == 0 && !Singleton.Objective.WasMissionResultSetted)
                {
                    ChangeCoverIfLongInIt();
                    if (Singleton.Player.HP < 50f)
                    {
                        // A medkit is used when HP is below 50, and the remaining count is re-read
                        // so the prize check below compares against the count after healing.
                        CombatTests.Button("MedkitButton").Press();
                        medkits = Singleton.Player.MedkitsAmount;
                    }
                }
                EngineLoop.Frame();
            }
            RunSeconds(1);
            Assert.Equal(ObjectiveResult.TIME_UP, Singleton.MissionManager.LastMissionObjectiveResult);
            Assert.Equal(score, StorageHelper.ReadInt("EndlessSpecialEvent_BestScore", 0));
            // The prize gives 3 medkits, counted on top of what was left after any healing.
            Assert.Equal(medkits + 3, Singleton.Player.MedkitsAmount);
            Transform results = Last<PopupWindow>().transform.Find("SpecialEventResults(Clone)");
            Assert.Equal(Utils.SplitWithCommas(score), results.Find("Score/ScoreNumber").GetComponent<SpriteText>().Text);
            Assert.Equal(2, results.Find("Results1/List").GetComponent<UIScrollList>().Count);
            // The second results page is kept on the Invisible layer until Next is pressed.
            Assert.Equal(LayerMask.NameToLayer("Invisible"), results.Find("Results2").gameObject.layer);
            Assert.Equal("30,000", results.Find("Results2/NextPrize/PrizeLargeWindow/PrizePointsNumber").GetComponent<SpriteText>().Text);
            Assert.Equal("50,000", results.Find("Results2/GrandPrize/PrizeGrandWindow/PrizePointsNumber").GetComponent<SpriteText>().Text);

            results.Find("Results1/NextButton").GetComponent<UIButton>().Press();
            Assert.NotEqual(LayerMask.NameToLayer("Invisible"), results.Find("Results2").gameObject.layer);
            // Try Again starts the special stage again, and Special.TriesCount becomes 2.
            results.Find("Results2/TryAgainButton").GetComponent<UIButton>().Press();
            for (int frame = 0; frame < 200 && !(Application.loadedLevelName == "Compound" && World.Instance != null && World.Ready); frame++)
            {
                EngineLoop.Frame();
            }
            Assert.True(World.Ready && Singleton.MissionManager.ActiveMission.IsEndlessSpecial);
            Assert.Equal(2, StorageHelper.ReadInt("Special.TriesCount", 0));
            // Consumable-use events are left out, so the sequence keeps only the start, the
            // prizes, the time-up failure, completion and the restart.
            Assert.Equal(new[] { "START", "PRIZE", "PRIZE", "FAIL", "COMPLETE", "START" }, Zenmetor.Kontagent.Kontagent.Events.Where(e => e.St1 == "SPECIAL_EVENT" && e.St2 != "CONSUMABLE_USED").Select(e => e.St2));
            Assert.Contains(Zenmetor.Kontagent.Kontagent.Events, e => e.St2 == "FAIL" && e.Name == "Time_up" && e.Data["PrimaryGun"] != "None");
        }

        [Fact]
        public void AnObtainedSpecialPrizeIsKeptAcrossRestartsAndDiscountsItsItemUnlessALaterPrizeOfTheSameItemIsObtained()
        {
            // The obtained flag for reward 3 is flushed before Boot, because BootToMenu reloads
            // the save first and reads what was flushed.
            StorageManagerCached.WriteCached("EndlessSpecialEvent_IsRewardObtained_3", true);
            StorageManagerCached.Flush();
            Boot(level: 3);
            ShopConfigItem gun = Singleton.ShopConfig.FindItemById("Machine_Gun");
            Assert.True(EndlessSpecial.Rewards.Find(r => r.Id == 3).Obtained);
            Assert.True(((InventoryShopItem)gun).isOnSale);
            int price = ((InventoryShopItem)gun).oldPrice.Value;
            // An obtained prize halves the gun's price by integer division. An old price of 1000,
            // for example, sells for 500.
            Assert.Equal(price / 2, ((InventoryShopItem)gun).price);

            // Once reward 4, a later prize for the same item, is also obtained, reloading the shop
            // config puts the gun back at its old price.
            EndlessSpecial.Rewards.Find(r => r.Id == 4).Obtained = true;
            Singleton.Instance.LoadShopConfig();
            Singleton.Instance.RequiredAfterShopConfigLoading();
            Assert.Equal(price, ((InventoryShopItem)Singleton.ShopConfig.FindItemById("Machine_Gun")).price);
        }

        [Fact]
        public void KillingSpreeChallengesCountStagesBestScoresAndActionsSinceTheyBegan()
        {
            Boot(endless: new EndLessMissionTemplateManager.SaveableData { sniperProgress = 1 });
            StorageManagerCached.WriteCached("Player.BestScore.Combined", 21000);
            // With sniperProgress 1, the stage challenge shows progress 2. The score challenge
            // takes the stored Combined best of 21000.
            Assert.Equal(2, Singleton.Challenges.GetChallengeById("ks_reach_stage").GetProgress());
            Assert.Equal(21000, Singleton.Challenges.GetChallengeById("ks_score").GetProgress());
            Challenge bonusTargets = Singleton.Challenges.GetChallengeById("ks_bonus_target");
            int before = bonusTargets.GetProgress();
            // Recording an exclusive-weapon collection leaves the bonus-target challenge's
            // progress unchanged.
            Singleton.Stats.RegisterCollectExclusiveWeapon();
            Assert.Equal(before, bonusTargets.GetProgress());
        }
    }
}
