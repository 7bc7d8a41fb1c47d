/*
 * Xunit tests cover the home screen's social buttons, the achievement and analytics events from a
 * tenth won contract, the share flow from the level-up popup, and the rate prompt after contract
 * 16. Tests switch Application.internetReachability to drive the offline and online branches. They
 * assert on recorded side effects such as AStats.Flurry and Kontagent events,
 * SessionMFacade.LoggedActions, Gifting.LaunchCount and EngineLoop.LastOpenedUrl.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.Kontagent;
using Zenmetor.Plugins.AAds;

namespace ContractKiller.Tests
{
    public class SocialTests : EngineTest
    {
        static T Find<T>() where T : UnityEngine.Object
        {
            // Unity's FindObjectOfType returns the first active object of the type, or null when
            // there is none.
            return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
        }

        // A returning player's save already lists the gift, so no "new gifts" popup covers the menu.
        static void GiftsAlreadyAnnounced()
        {
            StorageManagerCached.WriteCached("DONATES_AllDonates", "gift_1*medkit_gift*0");
        }

        [Fact]
        public void HomeScreenButtonsOpenThePlayGamesOptionsGiftingAndTheSessionMPortal()
        {
            BootToMenu(GiftsAlreadyAnnounced);
            RunSeconds(0.1f);
            Transform screen = ScreensManager.Instance.CurrentScreen.transform;
            // Looks buttons up by child name on the current screen. A missing child makes Find
            // return null, so GetComponent throws.
            UIButton Tap(string name) => screen.Find(name).GetComponent<UIButton>();

            Tap("SSM").Press();
            Assert.False(screen.Find("SSM/Badge").gameObject.activeSelf);

            Tap("GPO").Press();
            PopupWindow options = Find<PopupWindow>();
            Utils.FindComponent<UIButton>(options.transform, "AButton").Press();
            RunSeconds(1f);
            // Unity overloads == on objects so that a destroyed object equals null, whereas
            // Assert.Null would see the C# reference as still set.
            Assert.True(options == null);
            Tap("GPO").Press();
            Utils.FindComponent<UIButton>(Find<PopupWindow>().transform, "CButton").Press();
            Assert.Contains(AStats.Flurry.Events, e => e.Name == "HOMESCREEN_ICLOUD_PRESSED");

            int launches = Gifting.LaunchCount;
            // With no network, the gift button does not launch gifting. Once the network is back,
            // a press launches it once.
            Application.internetReachability = NetworkReachability.NotReachable;
            Tap("Gift").Press();
            Assert.Equal(launches, Gifting.LaunchCount);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Tap("Gift").Press();
            Assert.Equal(launches + 1, Gifting.LaunchCount);
        }

        [Fact]
        public void TheTenthContractWonToastsItsAchievementTellsSessionMAndLogsTheMissionEvents()
        {
            ProgressionTests.ForgetAchievementsTable();
            StartMission("16", () =>
            {
                StorageManagerCached.WriteCached("Social.ContractsCompleted", 9);
                // Both counters stand at 9, so the win below makes the tenth contract for the
                // general achievement and for its Session M variant.
                StorageManagerCached.WriteCached("Social.ContractsCompleted_Session_M", 9);
            });
            // Only Kontagent events logged after this count are checked below.
            int kontagent = Kontagent.Events.Count;

            Singleton.Objective.SetObjectiveResult(ObjectiveResult.WIN);

            Assert.Equal(10, StorageHelper.ReadInt("Social.ContractsCompleted", 0));
            Assert.NotNull(Find<AchievementsPopup>());
            Assert.Contains("CONTRACTKILLER2_ACHIEVE_PROVING_YOURSELF", SessionMFacade.LoggedActions);
            Assert.Contains("CONTRACTKILLER2_ACHIEVE_PROVING_YOURSELF_SESSION_M", SessionMFacade.LoggedActions);
            Assert.Equal("MISSION_COMPLETED", AStats.Flurry.Events.Last(e => e.Name.StartsWith("MISSION")).Name);
            Assert.Contains(Kontagent.Events.Skip(kontagent), e => e.St1 == "MISSION_COMPLETED" && e.Level == 16 && e.Data["AB_GROUP"] == "default");
        }

        [Fact]
        public void AShareAsksForTheNetworkThenForALoginKeepsThePostAndWaitsFiveSecondsBetweenRequests()
        {
            BootToMenu(GiftsAlreadyAnnounced);
            Singleton.Player.AddXp(Singleton.Progress.GetLeapXP(1));
            PopupWindow levelUp = PopupsManager.ShowLevelUpPopup();
            UIButton share = Utils.FindComponent<UIButton>(levelUp.transform, "FacebookShareButton");
            // The caption is cleared so that a later non-empty value shows a post was made.
            FacebookManager.post_caption = string.Empty;

            Application.internetReachability = NetworkReachability.NotReachable;
            share.Press();
            // Offline, the share adds one more popup beside the level-up popup and posts nothing.
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType(typeof(PopupWindow)).Length);
            Assert.Equal(string.Empty, FacebookManager.post_caption);

            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            share.Press();
            Assert.True(Singleton.FBlogin);
            Assert.Equal("I reached level 2 in Contract Killer 2!", FacebookManager.post_caption);
            FacebookManager.post_caption = string.Empty;
            // A press right after a post sends nothing. After more than five seconds, a press
            // posts again.
            share.Press();
            Assert.Equal(string.Empty, FacebookManager.post_caption);
            RunSeconds(5.2f);
            share.Press();
            Assert.NotEqual(string.Empty, FacebookManager.post_caption);

            FacebookManager.Chat();
            Assert.Null(EngineLoop.LastOpenedUrl);
        }

        [Fact]
        public void AfterContractSixteenTheRatePromptPaysOnceOpensTheStoreAndIsNotAskedAgain()
        {
            StartMission("16");
            int hc = Singleton.Player.HardCurrency;
            Singleton.Objective.SetObjectiveResult(ObjectiveResult.WIN);
            // The OK button on the mission result leads to the rate prompt.
            Utils.FindComponent<UIButton>(Find<MissionResult>().transform.parent, "OKButton").Press();
            RunSeconds(0.2f);

            RateMePopupWindow prompt = Find<RateMePopupWindow>();
            Utils.FindComponent<UIButton>(prompt.transform.parent, "RateNowButton").Press();
            // Rating pays 5 hard currency, marks the game as rated and opens the store URL. After
            // two seconds the game is back on GUI and the prompt no longer qualifies.
            Assert.Equal(hc + 5, Singleton.Player.HardCurrency);
            Assert.True(Singleton.GameOptions.GameRated.Get());
            Assert.Equal(AJavaTools.Internet.GetGameURL(), EngineLoop.LastOpenedUrl);
            RunSeconds(2f);
            Assert.Equal("GUI", Application.loadedLevelName);
            Assert.False(RateMePopupWindow.ShouldShow());
        }

        [Fact]
        public void NeverAskOnTheRatePromptKeepsItFromComingBack()
        {
            StartMission("16");
            Singleton.Objective.SetObjectiveResult(ObjectiveResult.WIN);
            Utils.FindComponent<UIButton>(Find<MissionResult>().transform.parent, "OKButton").Press();
            RunSeconds(0.2f);

            Utils.FindComponent<UIButton>(Find<RateMePopupWindow>().transform.parent, "NeverAskButton").Press();
            // Never-ask leaves the game marked as not rated, yet the prompt still stops
            // qualifying.
            Assert.False(Singleton.GameOptions.GameRated.Get());
            Assert.False(RateMePopupWindow.ShouldShow());
        }
    }
}
