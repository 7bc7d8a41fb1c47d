using System.Xml;
using ContractKillerHost;
using UnityEngine;
using Xunit;

namespace ContractKiller.Tests
{
    public class CombatTests : EngineTest
    {
        static void LoadLevel()
        {
            Scenes.Register();
            EngineLoop.LoadLevel(0);
            for (int frame = 0; frame < 150 && Application.loadedLevelName != "GUI"; frame++)
            {
                EngineLoop.Frame();
            }
            XmlNode node = Utils.LoadXMLConfigFromAssetBundleAsXML("missionTemplates").SelectSingleNode("missionTemplates/missionTemplate[@id='c1_m2']");
            Mission mission = new Mission();
            mission.InitByTemplate(Singleton.MissionManager, new MissionTemplate(node, false), "Lee Chang", 0);
            Singleton.MissionManager.ActiveMission = mission;
            Singleton.Tutorial.PartToPlay = 0;
            Singleton.ObjectiveManager.CreateObjectiveByName(mission.Objective);
            Singleton.MissionManager.LoadActiveMission();
            for (int frame = 0; frame < 60 && !(World.Instance != null && World.Ready); frame++)
            {
                EngineLoop.Frame();
            }
        }

        static void Play()
        {
            LoadLevel();
            World.HUD.Manager.SendPointer(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
            for (int frame = 0; frame < 300 && World.PlayerInputLocked; frame++)
            {
                EngineLoop.Frame();
            }
            Assert.False(World.PlayerInputLocked);
        }

        static UIButton Button(string name)
        {
            return Utils.FindComponent<UIButton>(World.HUD.transform, name, true);
        }

        static void Send(UIButton button, POINTER_INFO.INPUT_EVENT evt)
        {
            POINTER_INFO ptr = new POINTER_INFO { evt = evt, targetObj = button };
            button.OnInput(ref ptr);
        }

        [Fact]
        public void MissionLoadsTheHudAndUnlocksInputOnceTheIntroIsTapped()
        {
            LoadLevel();
            Assert.True(World.Ready);
            Assert.NotNull(World.HUD);
            Assert.True(World.PlayerInputLocked);
            Button("MedkitButton").Press();
            Assert.False(World.IsPaused);

            World.HUD.Manager.SendPointer(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
            RunSeconds(3f);
            Assert.False(World.PlayerInputLocked);
            Assert.True(World.PlayerController.IsInCover());
        }

        [Fact]
        public void ReactixButtonSlowsTimeAndOpensTheStoreWhenNoneIsLeft()
        {
            Play();
            Singleton.Player.ChangeReactixCount(1 - Singleton.Player.GetReactixAmount());

            Button("ReactixButton").Press();
            Assert.True(Singleton.Player.IsReactixMode);
            Assert.Equal(Player.REACTIX_TIME_SCALE, Time.timeScale);
            Assert.Equal(0, Singleton.Player.GetReactixAmount());

            RunSeconds(1f);
            Assert.True(Singleton.Player.IsReactixMode);

            Button("ReactixButton").Press();
            Assert.True(World.IsPaused);
            Assert.Equal(0f, Time.timeScale);
        }

        [Fact]
        public void MedkitButtonHealsOnlyAWoundedPlayerAndOpensTheStoreWithoutMedkits()
        {
            Play();
            Singleton.Player.AddMedkits(1 - Singleton.Player.MedkitsAmount);

            Button("MedkitButton").Press();
            Assert.Equal(1, Singleton.Player.MedkitsAmount);

            Singleton.Player.HP = 40f;
            Button("MedkitButton").Press();
            Assert.Equal(Player.MAX_HP, Singleton.Player.HP);
            Assert.Equal(0, Singleton.Player.MedkitsAmount);

            Button("MedkitButton").Press();
            Assert.True(World.IsPaused);
        }

        [Fact]
        public void EnemyShotsSpareTheCoverHalveThroughItAndArmorTakesItsShareAndAUse()
        {
            Play();
            Singleton.Player.CurrArmor = null;
            PlayerController player = World.PlayerController;

            player.TryToShotPlayer(20f, Vector3.forward * 10f, false);
            Assert.Equal(Player.MAX_HP, Singleton.Player.HP);

            player.TryToShotPlayer(20f, Vector3.forward * 10f, true);
            Assert.Equal(Player.MAX_HP - 10f, Singleton.Player.HP, 3);

            Armor armor = Singleton.Player.GetComponent<ArmorManager>().GetArmorById("1");
            Singleton.Player.CurrArmor = armor;
            int uses = armor.UsesCount;
            player.TryToShotPlayer(20f, Vector3.forward * 10f, true);
            Assert.Equal(Player.MAX_HP - 10f - 10f * (1f - armor.Resist / 100f), Singleton.Player.HP, 3);
            Assert.Equal(uses - 1, armor.UsesCount);

            player.TryToShotPlayer(1000f, Vector3.forward * 10f, true);
            Assert.Equal(0f, Singleton.Player.HP);
        }
    }
}
