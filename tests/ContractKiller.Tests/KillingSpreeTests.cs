using System;
using System.Linq;
using ContractKillerHost;
using UnityEngine;
using Xunit;

namespace ContractKiller.Tests
{
    public class KillingSpreeTests : EngineTest
    {
        // A fresh profile (this test's own save folder) seeded with the given stored values, booted to the main menu.
        static void Boot(int level = 1, int hardCurrency = 0, EndLessMissionTemplateManager.SaveableData endless = null)
        {
            StorageManagerCached.Reload();
            StorageManagerCached.WriteCached("Player.Level", level);
            StorageManagerCached.WriteCached("Player.HardCurrency", hardCurrency);
            if (endless != null)
            {
                StorageManagerCached.WriteCached("EndLess", endless);
            }
            Scenes.Register();
            EngineLoop.LoadLevel(0);
            for (int frame = 0; frame < 200 && Application.loadedLevelName != "GUI"; frame++)
            {
                EngineLoop.Frame();
            }
            EngineLoop.Frame();
            SaleBadgeHandler badge = ((GameObject)Zenmetor.AssetBundles.AssetBundles.Load("Assets/GUI/Prefabs/Store/ItemPlates/Parts/SaleBadge.prefab")).GetComponent<SaleBadgeHandler>();
            badge.BadgeSpritesParent = badge.transform.Find("Sprites").gameObject;
            PackedSprite Sprite(string name) => badge.transform.Find("Sprites/" + name).GetComponent<PackedSprite>();
            badge.BadgeBlueSprite = Sprite("Blue");
            badge.BadgeCyanSprite = Sprite("Cyan");
            badge.BadgeGreenSprite = Sprite("Green");
            badge.BadgeOrangeSprite = Sprite("Orange");
            badge.BadgeRedSprite = Sprite("Red");
            badge.BadgeVioletSprite = Sprite("Violet");
            badge.BadgeNewSprite = Sprite("New");
        }

        static EndlessScreen OpenEndlessScreen()
        {
            ScreensManager.Instance.SwitchScreen<EndlessScreen>(null);
            EngineLoop.Frame();
            return (EndlessScreen)ScreensManager.Instance.CurrentScreen;
        }

        static T Last<T>(string name = null) where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().LastOrDefault(c => name == null || c.name == name);
        }

        static void Tap(string button)
        {
            Last<UIButton>(button).Press();
            EngineLoop.Frame();
        }

        static bool Active(Component root, string path)
        {
            return root.transform.Find(path).gameObject.active;
        }

        // From the Killing Spree screen: the mode's Play button, the popup's Start, the recommended weapon dialog's Play, until the stage's World is ready.
        static void StartStage(string mode)
        {
            OpenEndlessScreen();
            Tap("Play" + mode + "Button");
            Tap("StartButton");
            Tap("PlayButton");
            for (int frame = 0; frame < 90 && !(World.Instance != null && World.Ready); frame++)
            {
                EngineLoop.Frame();
            }
            Assert.True(World.Ready);
            GameObject label = new GameObject("XPSymbolTag", typeof(AutoTag));
            new GameObject("Text", typeof(SpriteText)).transform.parent = label.transform;
            label.SetActive(false);
            World.HUD.UnitTags.XPSymbolPrefab = label;
        }

        static void Hit(Unit unit, HitTargetHuman.HitZone zone)
        {
            unit.GetComponentsInChildren<HitTargetHuman>().First(t => t.Zone == zone).OnHit(new HitParams { Damage = 1000 });
        }

        // The results prefab as the art holds it: the popup and its animator with their inspector links.
        static void ShapeResults()
        {
            GameObject prefab = (GameObject)Zenmetor.AssetBundles.AssetBundles.Load("Assets/GUI/Prefabs/Endless/EndlessResults.prefab");
            prefab.GetComponent<EndlessResultsPopup>().WindowTitle = prefab.transform.Find("WindowTitle").GetComponent<SpriteText>();
            EndlessResultsPopupAnimator animator = prefab.GetComponent<EndlessResultsPopupAnimator>();
            animator.animatedGroup1 = prefab.transform.Find("Group1");
            animator.animatedGroup2 = prefab.transform.Find("Group2");
            animator.animatedGroup3 = prefab.transform.Find("Group3");
            animator.animatedGroup4 = prefab.transform.Find("Group4");
        }

        // Skips the intro, starts the war and kills one live unit every two seconds (the given zone) until the stage has a result.
        static int KillEveryone(HitTargetHuman.HitZone zone, float seconds = 120)
        {
            World.HUD.Manager.SendPointer(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
            RunSeconds(3);
            World.Instance.AlertAllEnemies();
            int kills = 0;
            for (int i = 0; i < seconds / 2 && !Singleton.Objective.WasMissionResultSetted; i++)
            {
                RunSeconds(2);
                Console.WriteLine("DBG waves=" + World.EnemiesManager.WavesSpawned + " live=" + World.EnemiesManager.LiveUnits.Count + " units=" + World.EnemiesManager.Units.Count + " time=" + Singleton.Objective.MissionTime + " score=" + World.UnitScore.GetTotalScore());
                Unit unit = World.EnemiesManager.LiveUnits.FirstOrDefault();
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
            Boot(hardCurrency: 4);
            EndlessScreen screen = OpenEndlessScreen();
            Assert.True(Active(screen, "AssaultLevelLock") && Active(screen, "CombinedLevelLock"));

            Tap("UnlockAllButton");
            Assert.NotNull(Last<InsufficientFunds>());
            Assert.False(Singleton.MissionManager.EndLessManager.WereModesUnlocked);
            Assert.Equal(4, Singleton.Player.HardCurrency);

            Singleton.Player.AddHardCurrency(10, Player.CurrencySource.None, "test", "test");
            Tap("UnlockAllButton");
            Assert.Equal(4, Singleton.Player.HardCurrency);
            Assert.True(StorageHelper.ReadXml<EndLessMissionTemplateManager.SaveableData>("EndLess").wereModesUnlocked);
            Assert.False(Active(screen, "AssaultLevelLock") || Active(screen, "SniperLevelLock") || Active(screen, "CombinedLevelLock") || Active(screen, "UnlockAllButton"));
            Assert.Equal(new object[] { false, true }, FlurryCache.SentEvents.Where(e => e.Name == "KILLING_SPREE_UNLOCK_ALL").TakeLast(2).Select(e => e.Parameters["Purchase"]));
        }
            [Fact]
        public void ModesShowTheirProgressBestScoreAndCompletionAndNeedNoUnlockAtTheHighestLockLevel()
        {
            Boot(level: 5, endless: new EndLessMissionTemplateManager.SaveableData { groundProgress = 1, sniperProgress = 1 });
            StorageManagerCached.WriteCached("Player.BestScore.Ground", 12345);
            GameObject prefab = (GameObject)Zenmetor.AssetBundles.AssetBundles.Load("Assets/GUI/Prefabs/Screens/EndlessScreen.prefab");
            prefab.transform.Find("PlayAssaultButton/Caption").GetComponent<SpriteText>();
            prefab.transform.Find("PlayCombinedButton/Caption").GetComponent<SpriteText>().Text = "PLAY";
            EndlessScreen screen = OpenEndlessScreen();

            Assert.Equal("CONTINUE", screen.transform.Find("PlayAssaultButton/Caption").GetComponent<SpriteText>().Text);
            Assert.Equal("PLAY", screen.transform.Find("PlayCombinedButton/Caption").GetComponent<SpriteText>().Text);
            Assert.Equal("12,345", screen.transform.Find("AssaultScore").GetComponent<SpriteText>().Text);
            Assert.True(Active(screen, "ModeSniper/Reward/Done"));
            Assert.False(Active(screen, "ModeAssault/Reward/Done") || Active(screen, "ModeCombined/Reward/Done"));
            Assert.False(Active(screen, "UnlockAllButton") || Active(screen, "AssaultLevelLock") || Active(screen, "CombinedLevelLock"));
        }

        [Fact]
        public void CompletingAllThreeModesGivesTheExclusiveGunOnceAndEquipsItWhenItsPopupCloses()
        {
            Boot(endless: new EndLessMissionTemplateManager.SaveableData { groundProgress = 2, sniperProgress = 1, combinedProgress = 1 });
            WeaponShopItem gun = (WeaponShopItem)Singleton.ShopConfig.FindItemById("Machine_Gun");
            Assert.False(gun.IsPurchaised());

            OpenEndlessScreen();
            PopupWindow[] popups = UnityEngine.Object.FindObjectsOfType(typeof(PopupWindow)).Cast<PopupWindow>().ToArray();
            Assert.Equal(4, popups.Length);
            Assert.True(gun.IsPurchaised());
            Assert.True(StorageHelper.ReadBool("Social.CONTRACTKILLER2_ACHIEVE_CONSTRUCTOR", false));
            Assert.Equal(1, Singleton.Stats.GetActionCount(GameStats.EKillingSpreeChallenge.COLLECT_EXCLUSIVE_WEAPON));
            foreach (PopupWindow popup in popups)
            {
                popup.Close();
            }
            RunSeconds(2);
            Assert.True(gun.IsEquipped());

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
            Assert.Equal("COMBINED MODE", popup.transform.Find("TitleText").GetComponent<SpriteText>().Text);
            Assert.Equal(2, popup.transform.Find("List").GetComponent<UIScrollList>().Count);

            Tap("StartButton");
            Assert.Equal(EndLessMissionType.Combined, Singleton.MissionManager.ActiveMission.EndlessType);
            Last<PopupWindow>().transform.Find("CloseButton").GetComponent<UIButton>().Press();
            RunSeconds(1);
            Assert.Equal(story, Singleton.MissionManager.ActiveMission.ID);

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
            ShapeResults();
            StartStage("Assault");
            Assert.Equal("Docks", Application.loadedLevelName);
            int kills = KillEveryone(HitTargetHuman.HitZone.Vital);
            int score = World.UnitScore.GetTotalScore();
            Console.WriteLine("KILLS " + kills + " score " + score);
            RunSeconds(3);
            Assert.Equal(ObjectiveResult.WIN, Singleton.MissionManager.LastMissionObjectiveResult);
            Assert.Equal(1, Singleton.MissionManager.EndLessManager.GetProgress(EndLessMissionType.Ground));
            EndlessResultsPopup results = Last<EndlessResultsPopup>();
            Assert.Equal("ASSAULT MODE STAGE 1 COMPLETED", results.WindowTitle.Text);
            Assert.Equal(score, Singleton.Player.GetScore(EndLessMissionType.Ground));

            Tap("ContinueButton");
            for (int frame = 0; frame < 200 && Application.loadedLevelName != "Chinatown"; frame++)
            {
                EngineLoop.Frame();
            }
            Assert.Equal("Chinatown", Application.loadedLevelName);
        }
    }
}
