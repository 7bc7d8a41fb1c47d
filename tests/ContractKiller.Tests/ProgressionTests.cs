/*
 * Xunit tests run the game engine through the EngineTest helpers to check progression: challenge
 * slots and cooldowns, per-action statistics, the daily bonus calendar, level-up rewards, club
 * stars and ranks, and achievement toasts. Most tests seed the save through StorageManagerCached
 * while booting, act through the Singleton managers or by pressing UI buttons, and then assert on
 * currency, state and the popups on screen. PlayMission wraps StartMission so a test can act
 * inside a story mission and then follow the game to its post-mission screens. SocialTests reuses
 * ForgetAchievementsTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContractKillerHost;
using UnityEngine;
using Xunit;
using Zenmetor.Kontagent;

namespace ContractKiller.Tests
{
    public class ProgressionTests : EngineTest
    {
        // The achievements table is dropped so that the run reloads it with the show speeds that the fixture put back.
        internal static void ForgetAchievementsTable()
        {
            // The field is private and static, so it is reached by reflection with a null target.
            // If the field is renamed, GetField returns null and this line throws a
            // NullReferenceException instead of clearing anything.
            typeof(AchievementsPopup).GetField("_allAchieves", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        }

        static Challenge Active(string id)
        {
            // Single throws if the id is missing from the current slots or appears twice, so every
            // lookup also checks that the challenge holds exactly one slot.
            return Singleton.Challenges.GetCurrentChallenges().Single(c => c.Id == id);
        }

        [Fact]
        public void MedkitsUsedCompleteTheActiveChallengeWhichPaysAndHandsItsSlotToACoolingDownOne()
        {
            BootToMenu(() =>
            {
                // The seed runs while booting, so the manager loads a save in which ch_medkit_2 is
                // the only listed challenge. Its state key is "Chal" followed by the id.
                StorageManagerCached.WriteCached("ChallengeManager.ActiveChallenges", new[] { "ch_medkit_2" });
                StorageManagerCached.WriteCached("Chalch_medkit_2.State", Challenge.EState.ACTIVE);
            });
            Challenge medkits = Active("ch_medkit_2");
            int sc = Singleton.Player.SoftCurrency;
            int stars = Singleton.FrequentKillerClub.StarsCount;
            // Three medkits are added so that the two uses below cannot run out.
            Singleton.Player.AddMedkits(3);

            Singleton.Player.UseMedkit();
            // A short run lets the frame loop process the stat change. One use leaves the
            // challenge open, so it needs a second use.
            RunSeconds(0.1f);
            Assert.False(medkits.Completed);
            Singleton.Player.UseMedkit();
            RunSeconds(0.1f);

            // Completion pays the challenge's own soft currency reward and one club star, counts
            // one completed challenge, frees the slot for the challenge whose PreviousChallengeId
            // points back, and logs an analytics event named after the id.
            Assert.True(medkits.Completed);
            Assert.Equal(Challenge.EState.INACTIVE, medkits.State);
            Assert.Equal(sc + medkits.RewardSoftCurrency, Singleton.Player.SoftCurrency);
            Assert.Equal(stars + 1, Singleton.FrequentKillerClub.StarsCount);
            Assert.Equal(1, Singleton.Stats.ChallengesCompleted);
            Assert.DoesNotContain(medkits, Singleton.Challenges.GetCurrentChallenges());
            Challenge next = Singleton.Challenges.GetCurrentChallenges().Single(c => c.PreviousChallengeId == "ch_medkit_2");
            Assert.Equal(Challenge.EState.COOLDOWN, next.State);
            Assert.Contains(Kontagent.Events, e => e.Name == "ch_medkit_2");
        }
    
        [Fact]
        public void ACoolingDownChallengeNeverCompletesAndComesBackActiveWithItsProgressResetWhenItsHourIsUp()
        {
            BootToMenu(() =>
            {
                int now = Utils.UnixTime();
                StorageManagerCached.WriteCached("ChallengeManager.ActiveChallenges", new[] { "ch_medkit_2", "ch_undetected" });
                StorageManagerCached.WriteCached("Chalch_medkit_2.State", Challenge.EState.COOLDOWN);
                // This cooldown started 10 seconds ago, so it still has most of its hour to run.
                StorageManagerCached.WriteCached("Chalch_medkit_2.CooldownTimeSec", now - 10);
                StorageManagerCached.WriteCached("Chalch_undetected.State", Challenge.EState.COOLDOWN);
                // This cooldown started 3601 seconds ago, one second past the hour, so the boot
                // should bring the challenge back as ACTIVE.
                StorageManagerCached.WriteCached("Chalch_undetected.CooldownTimeSec", now - 3601);
                // The stored counts would already satisfy both challenges. The asserts below show
                // that a cooling challenge ignores them and a returning one starts again from
                // zero.
                XmlDictionary<GameStats.ESpecialAction, int> actions = new XmlDictionary<GameStats.ESpecialAction, int>();
                actions[GameStats.ESpecialAction.USE_MEDKIT] = 5;
                actions[GameStats.ESpecialAction.WIN_MISSION_UNDETECTED] = 4;
                StorageManagerCached.WriteCached("GameStats.SpecialAction", actions);
            });
            RunSeconds(0.2f);

            Challenge cooling = Active("ch_medkit_2");
            Challenge back = Active("ch_undetected");
            Assert.Equal(Challenge.EState.COOLDOWN, cooling.State);
            Assert.False(cooling.Completed);
            // The remaining time is 3600 − 10 = 3590 less the boot and run time, hence the lower
            // bound of 3580.
            Assert.InRange(cooling.RemainigCooldownTimeSec, 3580, 3590);
            Assert.Equal(Challenge.EState.ACTIVE, back.State);
            Assert.False(back.Completed);
            // The returning challenge's progress is 0 although 4 undetected wins are stored, so
            // its count restarts from the moment it comes back.
            Assert.Equal(0, back.GetProgress());
            Assert.Equal(0, Singleton.Stats.ChallengesCompleted);
            Assert.Equal(5, Singleton.Challenges.GetIncompletedCount());
        }

        [Fact]
        public void StoryCountersIgnoreTheTutorialAndStreaksBreakOnAMissOrAReload()
        {
            BootToMenu(() =>
            {
                XmlDictionary<GameStats.ESpecialKillInARow, int> rows = new XmlDictionary<GameStats.ESpecialKillInARow, int>();
                rows[GameStats.ESpecialKillInARow.WITHOUT_MISS] = 4;
                rows[GameStats.ESpecialKillInARow.WITHOUT_RELOADING] = 6;
                StorageManagerCached.WriteCached("GameStats.KillsBySpecialWayInARow", rows);
            });
            GameStats stats = Singleton.Stats;
            Singleton.Player.AddMedkits(2);

            // While a tutorial part is set, a medkit use is not counted and a miss leaves the
            // no-miss streak at its stored 4.
            Singleton.Tutorial.PartToPlay = 1;
            Singleton.Player.UseMedkit();
            stats.RegisterMiss();
            Assert.Equal(0, stats.GetActionCount(GameStats.ESpecialAction.USE_MEDKIT));
            Assert.Equal(4, stats.GetActionCount(GameStats.ESpecialKillInARow.WITHOUT_MISS));

            // With PartToPlay back at 0, the use counts as 1, the miss resets the no-miss streak
            // from 4 to 0, and the reload resets the no-reload streak from 6 to 0.
            Singleton.Tutorial.PartToPlay = 0;
            Singleton.Player.UseMedkit();
            stats.RegisterMiss();
            stats.RegisterWeaponReloading();
            Assert.Equal(1, stats.GetActionCount(GameStats.ESpecialAction.USE_MEDKIT));
            Assert.Equal(0, stats.GetActionCount(GameStats.ESpecialKillInARow.WITHOUT_MISS));
            Assert.Equal(0, stats.GetActionCount(GameStats.ESpecialKillInARow.WITHOUT_RELOADING));
            // The per-mission miss count includes the miss made during the tutorial, so it reads
            // 2.
            Assert.Equal(2, stats.MissesCountInMission);
        }

        [Fact]
        public void ChallengesScreenListsTheSlotsAndATapShowsThatChallengesProgressAndItsBeatButton()
        {
            // Stores today as year × 1000 + day of year (day 45 gives year × 1000 + 45), which
            // marks the information screen's day as already handled.
            BootToMenu(() => StorageManagerCached.WriteCached("DailyBonusDayForInformationScreen", DateTime.UtcNow.Year * 1000 + DateTime.UtcNow.DayOfYear));

            ScreensManager.Instance.SwitchScreen<ChallengesScreen>(null);
            RunSeconds(0.1f);
            ChallengesScreen screen = (ChallengesScreen)ScreensManager.Instance.CurrentScreen;
            // Passing true also collects inactive tiles, so tile indexes count hidden slots as
            // well.
            ChallengeItem[] tiles = screen.GetComponentsInChildren<ChallengeItem>(true);
            Assert.Equal("ks_bonus_target", tiles[4].Challenge.Id);
            Assert.True(tiles[4].transform.Find("KillingSpreeStamp").gameObject.activeSelf);
            // No tile is selected yet, so the progress number is empty.
            Assert.Equal("", Utils.FindComponent<SpriteText>(screen.transform, "Number", true).Text);

            ChallengeItem headshots = tiles.Single(t => t.Challenge.Id == "ch_headshot_5");
            // Pressing a tile's unselected button selects it. The shared Number label then shows
            // that challenge's progress as count/target, and the tile switches to its selected
            // state.
            headshots.transform.Find("ChallengeUnselected").GetComponent<UIButton>().Press();
            Assert.Equal("0/5", Utils.FindComponent<SpriteText>(screen.transform, "Number").Text);
            Assert.True(headshots.transform.Find("ChallengeSelected").gameObject.activeSelf);

            // The beat button leaves the challenges screen for the missions list.
            Utils.FindComponent<UIButton>(screen.transform, "BeatChallengeButton").Press();
            Assert.IsType<MissionsScreen>(ScreensManager.Instance.CurrentScreen);
        }
    
        internal static int Today()
        {
            // Counts whole UTC days since DateTime.MinValue. The tests write values such as
            // Today() − 2 to the last-claimed-day key, which uses the same day numbering.
            return (int)(DateTime.UtcNow.Date - DateTime.MinValue.Date).TotalDays;
        }

        [Fact]
        public void MissionsScreenShowsTheDailyBonusCalendarOncePerDayAndTheDayAfterAMissionPaysItsBonus()
        {
            BootToMenu();
            // The last claim was two days ago, so a bonus is due.
            StorageManagerCached.WriteCached("DailyBonus.LastClaimedDay", Today() - 2);

            ScreensManager.Instance.SwitchScreen<MissionsScreen>(null);
            RunSeconds(0.1f);
            DailyBonusPopup calendar = (DailyBonusPopup)UnityEngine.Object.FindObjectOfType(typeof(DailyBonusPopup));
            Assert.Equal(4, calendar.List.Count);
            Assert.Equal("+200", calendar.TodaysBonusNumber.Text);
            // Destroying the popup's parent closes the calendar without pressing any button.
            // Reopening the missions screen on the same day must not show it again.
            UnityEngine.Object.Destroy(calendar.transform.parent.gameObject);
            ScreensManager.Instance.Back();
            ScreensManager.Instance.SwitchScreen<MissionsScreen>(null);
            RunSeconds(0.1f);
            Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(DailyBonusPopup)));

            int sc = Singleton.Player.SoftCurrency;
            // Claiming returns one reward popup and pays the +200 that the calendar showed. A
            // second claim on the same day returns null, not an empty list.
            List<PopupWindow> popups = DailyBonusManager.CheckToGetDailyBonus();
            Assert.Single(popups);
            Assert.Equal(sc + 200, Singleton.Player.SoftCurrency);
            Assert.Equal("+200", popups[0].GetComponentInChildren<DailyBonusReward>().TodaysBonusNumber.Text);
            Assert.Null(DailyBonusManager.CheckToGetDailyBonus());
        }

        [Fact]
        public void TheSixthDayInARowGivesTheFirstDaysAlternateItemAndStarsAreCappedAtTheClubsLastRank()
        {
            BootToMenu();
            StorageManagerCached.WriteCached("DailyBonus.LastClaimedDay", Today() - 1);
            // Five consecutive days before this claim makes today the sixth. It pays 3 medkits,
            // the item that the test name says is the first day's alternate.
            StorageManagerCached.WriteCached("DailyBonus.ConsecutiveDays", 5);
            int medkits = Singleton.Player.MedkitsAmount;

            Assert.Single(DailyBonusManager.CheckToGetDailyBonus());
            Assert.Equal(medkits + 3, Singleton.Player.MedkitsAmount);

            StorageManagerCached.WriteCached("DailyBonus.LastClaimedDay", Today() - 1);
            StorageManagerCached.WriteCached("DailyBonus.ConsecutiveDays", 4);
            // The club is one star short of its maximum. The day's +1 star, which is logged as the
            // received item, fills it exactly, and this claim returns two popups instead of one.
            Singleton.FrequentKillerClub.AddStars(Singleton.FrequentKillerClub.MaxStarsCount - 1);
            List<PopupWindow> popups = DailyBonusManager.CheckToGetDailyBonus();
            Assert.Equal(Singleton.FrequentKillerClub.MaxStarsCount, Singleton.FrequentKillerClub.StarsCount);
            Assert.Equal(2, popups.Count);
            Assert.Equal("Stars: +1", AStats.Flurry.Events.Last(e => e.Name == "DAILY_BONUS").Parameters["Received item"]);
        }
    
        [Fact]
        public void ALaunchWithADayDuePaysItOnceBeforeTheMenuAndAWonContractPaysNoDailyBonus()
        {
            // Write is used instead of WriteCached because no boot has run yet. The full launch
            // below, Scenes.Register and then level 0, reads these values from storage.
            StorageManagerCached.Write("DailyBonus.LastClaimedDay", Today() - 1);
            StorageManagerCached.Write("DailyBonus.ConsecutiveDays", 1);
            Scenes.Register();
            EngineLoop.LoadLevel(0);
            RunUntilLevel("PostGameplayEvents", 200);
            RunSeconds(0.2f);
            DailyBonusReward reward = (DailyBonusReward)UnityEngine.Object.FindObjectOfType(typeof(DailyBonusReward));
            // One consecutive day before this launch gives a +400 bonus.
            Assert.Equal("+400", reward.TodaysBonusNumber.Text);
            int sc = Singleton.Player.SoftCurrency;
            Utils.FindComponent<UIButton>(reward.transform.parent.gameObject, "CloseButton").Press();
            RunUntilLevel("GUI");

            // A second launch on the same claimed day pays nothing more.
            EngineLoop.LoadLevel(0);
            RunUntilLevel("GUI", 200);
            Assert.Equal(sc, Singleton.Player.SoftCurrency);

            StorageManagerCached.WriteCached("DailyBonus.LastClaimedDay", Today() - 1);
            // A due day after a won mission shows no reward popup and pays nothing.
            Singleton.MissionManager.LastMissionObjectiveResult = ObjectiveResult.WIN;
            Application.LoadLevel("PostGameplayEvents");
            RunSeconds(0.2f);
            Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(DailyBonusReward)));
            Assert.Equal(sc, Singleton.Player.SoftCurrency);

            // The launch pays the due day on top of the 7 added stars, and the club reaches rank
            // 1, so a rank-up window appears.
            StorageManagerCached.WriteCached("DailyBonus.ConsecutiveDays", 4);
            Singleton.FrequentKillerClub.AddStars(7);
            Singleton.MissionManager.LastMissionObjectiveResult = ObjectiveResult.NONE;
            EngineLoop.LoadLevel(0);
            RunUntilLevel("PostGameplayEvents", 200);
            RunSeconds(0.2f);
            Assert.Equal(1, Singleton.FrequentKillerClub.GetCurrentRank());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(FKCLevelUpWindow)));
        }

        [Fact]
        public void AChallengeCompletedInAMissionIsBannedOnTheHudThenShownWithTheStarCardAfterTheMission()
        {
            PlayMission(() =>
            {
                StorageManagerCached.WriteCached("ChallengeManager.ActiveChallenges", new[] { "ch_medkit_2" });
                StorageManagerCached.WriteCached("Chalch_medkit_2.State", Challenge.EState.ACTIVE);
            }, () =>
            {
                Singleton.Player.AddMedkits(2);
                Singleton.Player.UseMedkit();
                Singleton.Player.UseMedkit();
                RunSeconds(0.2f);
                // The in-mission completion is recorded in the gameplay list and flags stars as
                // earned, which the post-mission flow reads afterwards.
                Assert.Equal("ch_medkit_2", World.GetChallengesCompletedInGameplay().Single().Id);
                Assert.True(GUIUtils.WasStarsEarnedInGameplay());
            });
            RunUntilLevel("PostGameplayEvents");
            RunSeconds(0.5f);

            ChallengeCompleteDialog dialog = (ChallengeCompleteDialog)UnityEngine.Object.FindObjectOfType(typeof(ChallengeCompleteDialog));
            // After the mission, the completion dialog shows the +1 star together with the club
            // popup and records the challenge as the last one completed.
            Assert.Equal("+1", Utils.FindComponent<SpriteText>(dialog.transform, "StarRewardText").Text);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(FrequentKillerClubPopup)));
            Assert.Equal("ch_medkit_2", ChallengesScreen.LastCompleteChallenge.Id);
        }
    
        // A story mission played on a fresh (optionally seeded) profile: `inMission` runs in it, then the contract is forfeited and closed as its result screen does.
        static void PlayMission(Action seed, Action inMission)
        {
            StartMission("c1_m2", seed);
            inMission();
            RunSeconds(0.2f);
            // The FORFEITED result followed by End leaves the mission through the game's normal
            // path, so the caller can run on to PostGameplayEvents.
            Singleton.Objective.SetObjectiveResult(ObjectiveResult.FORFEITED);
            Singleton.Objective.End();
        }

        [Fact]
        public void ALevelReachedPaysItsRewardShowsTheUnlocksAndCheckItOutOpensTheUnlockedItemsScreen()
        {
            int sc = 0;
            int hc = 0;
            PlayMission(null, () =>
            {
                sc = Singleton.Player.SoftCurrency;
                hc = Singleton.Player.HardCurrency;
                // GetLeapXP(1) is enough experience to take a fresh player from level 1 to 2.
                Singleton.Player.AddXp(Singleton.Progress.GetLeapXP(1));
                Assert.Equal(2, Singleton.Player.Level);
            });
            RunUntilLevel("PostGameplayEvents");
            RunSeconds(3f);
            LevelUpPopup popup = (LevelUpPopup)UnityEngine.Object.FindObjectOfType(typeof(LevelUpPopup));
            // By the time the popup shows, the level-2 reward of 1500 soft currency and 2 hard
            // currency has already been paid.
            Assert.Equal(sc + 1500, Singleton.Player.SoftCurrency);
            Assert.Equal(hc + 2, Singleton.Player.HardCurrency);
            Assert.Equal("2", Utils.FindComponent<SpriteText>(popup.transform, "LevelValue1", true).Text);

            UIButton button = Utils.FindComponent<UIButton>(popup.transform, "Button");
            // The first press reveals the unlock page with the Docks location. The second press
            // continues to the store, and Back from there goes to the safehouse.
            button.Press();
            RunSeconds(2f);
            Assert.True(Utils.FindObject(popup.gameObject, "Unlock", true).activeSelf);
            Assert.Equal(Zenmetor.Localization.Strings.GetString("LOCATION_DOCKS"), Utils.FindComponent<SpriteText>(popup.transform, "Location", true).Text);
            button.Press();
            RunSeconds(2f);
            RunUntilLevel("GUI");
            RunSeconds(0.2f);

            Assert.IsType<StoreScreen>(ScreensManager.Instance.CurrentScreen);
            // Going through the popup pages does not pay the reward a second time.
            Assert.Equal(sc + 1500, Singleton.Player.SoftCurrency);
            ScreensManager.Instance.transform.Find("CommonGUI/BackButton").GetComponent<UIButton>().Press();
            Assert.IsType<SafehouseScreen>(ScreensManager.Instance.CurrentScreen);
        }

        [Fact]
        public void TheTutorialStoresLevelUpPaysItsRewardOnlyOnce()
        {
            BootToMenu();
            Singleton.Player.AddXp(Singleton.Progress.GetLeapXP(1));
            int sc = Singleton.Player.SoftCurrency;

            PopupsManager.ShowLevelUpPopup(true);
            // Showing the tutorial's level-up popup twice still pays 1500 only once, because the
            // tutorial step is stored as rewards_added after the first payment.
            PopupsManager.ShowLevelUpPopup(true);

            Assert.Equal(sc + 1500, Singleton.Player.SoftCurrency);
            Assert.Equal("rewards_added", StorageHelper.ReadString("TutorialSteps", null));
        }
    
        [Fact]
        public void StarsReachingTheNextRankPayItsCreditsAndTheCardAndRankUpWindowFollowTheMission()
        {
            int hc = 0;
            PlayMission(null, () =>
            {
                FrequentKillerClub club = Singleton.FrequentKillerClub;
                hc = Singleton.Player.HardCurrency;
                // Ten stars reach rank 1, which pays 5 hard currency at once and keeps 5 as
                // LastReward for the rank-up window.
                club.AddStars(10);
                Assert.Equal(1, club.GetCurrentRank());
                Assert.Equal(hc + 5, Singleton.Player.HardCurrency);
                Assert.Equal(5, club.LastReward);
            });
            RunUntilLevel("PostGameplayEvents");
            RunSeconds(1f);

            FKCLevelUpWindow rankUp = (FKCLevelUpWindow)UnityEngine.Object.FindObjectOfType(typeof(FKCLevelUpWindow));
            Assert.Equal("+5", Utils.FindComponent<SpriteText>(rankUp.transform, "RewardText", true).Text);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(FrequentKillerClubPopup)));
            Utils.FindComponent<UIButton>(rankUp.transform, "OkButton").Press();
            // The long run lets the post-mission windows finish before the game returns to GUI.
            RunSeconds(12f);
            RunUntilLevel("GUI");
        }

        [Fact]
        public void OneRankAtMostIsReachedPerAwardAndTheLastRankPaysNothingMore()
        {
            BootToMenu();
            FrequentKillerClub club = Singleton.FrequentKillerClub;
            int hc = Singleton.Player.HardCurrency;

            // Thirty stars would pass more than one rank, but a single award only moves one rank.
            // Each later award, including AddStars(0), moves one more rank: 1 → 2 → 3 → 4.
            club.AddStars(30);
            Assert.Equal(1, club.GetCurrentRank());
            club.AddStars(1);
            Assert.Equal(2, club.GetCurrentRank());
            club.AddStars(69);
            club.AddStars(0);
            Assert.True(club.IsLastRank);
            int atLastRank = Singleton.Player.HardCurrency;
            club.AddStars(5);

            // The four ranks pay 5 + 10 + 20 + 40 = 75 in total. Stars added at the last rank pay
            // nothing.
            Assert.Equal(hc + 5 + 10 + 20 + 40, atLastRank);
            Assert.Equal(atLastRank, Singleton.Player.HardCurrency);
            // Stars keep being stored past the last rank: 30 + 1 + 69 + 0 + 5 = 105.
            Assert.Equal(105, StorageHelper.ReadInt("FKC.StarsCount", 0));
        }
    
        [Fact]
        public void ReachingLevelFiveToastsTheRookieAchievementOnceWhichSlidesInAndGoes()
        {
            // The table is cleared before booting so that it is built again during this boot.
            ForgetAchievementsTable();
            BootToMenu();

            Singleton.Player.AddXp(Singleton.Progress.GetLeapXP(4));
            Assert.Equal(5, Singleton.Player.Level);
            AchievementsPopup shown = (AchievementsPopup)UnityEngine.Object.FindObjectOfType(typeof(AchievementsPopup));
            Assert.Equal("Rookie", shown.AchievementName);
            // The toast is attached under GUI_Manager. Its description is checked only after one
            // second, once the toast has slid in.
            Assert.Equal("GUI_Manager", shown.transform.parent.name);
            RunSeconds(1f);
            Assert.Equal("Reach level 5", shown.AchievementDescriptionSprite.Text);
            SocialHelper.LevelReached(5);
            // Reporting level 5 again does not add a second toast.
            Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(AchievementsPopup)));
            Application.LoadLevel("GUI");
            RunSeconds(0.2f);

            Singleton.Player.AddXp(Singleton.Progress.GetLeapXP(9));
            shown = (AchievementsPopup)UnityEngine.Object.FindObjectOfType(typeof(AchievementsPopup));
            Assert.Equal("hotshot.png", shown.RankIconName);
            // After six seconds the toast has slid out and been destroyed.
            RunSeconds(6f);
            Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(AchievementsPopup)));
        }
    }
}
