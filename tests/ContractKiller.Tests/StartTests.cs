/*
 * Boots the game in the engine test host and checks the main menu's loaded profile and shop
 * catalogue, navigation from the home screen's buttons, and the first-launch path that goes
 * through the tutorial sequence into the first mission instead of the menu. Each test starts from
 * the boot scene, advances frames or seconds, and reads the current screen from the screens
 * manager.
 */
using ContractKillerHost;
using UnityEngine;
using Xunit;

namespace ContractKiller.Tests
{
    public class StartTests : EngineTest
    {
        [Fact]
        public void BootGoesThroughTheContentUpdateToTheMainMenuWithTheProfileAndTheCatalogue()
        {
            BootToMenu();

            Assert.Equal("GUI", Application.loadedLevelName);
            Assert.True(Singleton.Created);
            // A fresh profile starts at level 1 with a primary weapon, and the shop catalogue
            // holds the M390 weapon and the consumables group.
            Assert.Equal(1, Singleton.Player.Level);
            Assert.NotNull(Singleton.Player.PrimaryWeapon);
            Assert.IsType<WeaponShopItem>(Singleton.ShopConfig.FindItemById("M390"));
            Assert.NotNull(Singleton.ShopConfig.FindGroup("consumables"));
            Assert.IsType<SafehouseScreen>(ScreensManager.Instance.CurrentScreen);
        }

        [Fact]
        public void TheHomeScreensButtonsOpenTheMissionsKillingSpreeChallengesAndStoreScreens()
        {
            BootToMenu();
            RunSeconds(0.2f);
            Transform home = ScreensManager.Instance.CurrentScreen.transform;
            // The back button lives on the common GUI, not on each screen, so one reference serves
            // every screen.
            UIButton back = ScreensManager.Instance.transform.Find("CommonGUI/BackButton").GetComponent<UIButton>();

            home.Find("MissionsButton").GetComponent<UIButton>().Press();
            RunSeconds(0.2f);
            Assert.IsType<MissionsScreen>(ScreensManager.Instance.CurrentScreen);
            back.Press();
            RunSeconds(0.2f);
            Assert.IsType<SafehouseScreen>(ScreensManager.Instance.CurrentScreen);
            home.Find("KillingSpreeButton").GetComponent<UIButton>().Press();
            RunSeconds(0.2f);
            Assert.IsType<EndlessScreen>(ScreensManager.Instance.CurrentScreen);
            back.Press();
            home.Find("ChallengesButton").GetComponent<UIButton>().Press();
            RunSeconds(0.2f);
            Assert.IsType<ChallengesScreen>(ScreensManager.Instance.CurrentScreen);
            back.Press();
            home.Find("StoreButton").GetComponent<UIButton>().Press();
            RunSeconds(0.2f);
            Assert.IsType<StoreScreen>(ScreensManager.Instance.CurrentScreen);
        }

        [Fact]
        public void AFirstLaunchGoesFromBootIntoTheTutorialsFirstMissionInsteadOfTheMainMenu()
        {
            // No tutorial parts completed marks a first launch, which should send the boot into
            // the tutorial.
            StorageManagerCached.Write("Options.TutorialPartsCompleted", 0);
            Scenes.Register();
            EngineLoop.LoadLevel(0);
            bool sawSequence = false;
            // Caps the run at 300 frames so a boot that never reaches Chinatown fails instead of
            // hanging; GUI must not load at any point.
            for (int frame = 0; frame < 300 && Application.loadedLevelName != "Chinatown"; frame++)
            {
                EngineLoop.Frame();
                // The tutorial sequence scene is expected to appear between boot and the mission.
                sawSequence |= Application.loadedLevelName == "TutorialSequence";
                Assert.NotEqual("GUI", Application.loadedLevelName);
            }

            Assert.True(sawSequence);
            Assert.Equal("Chinatown", Application.loadedLevelName);
            // The tutorial is expected to play part 1 in the first mission.
            Assert.Equal(1, Singleton.Tutorial.PartToPlay);
        }
    }
}
