using System.Xml;
using ContractKillerHost;
using UnityEngine;
using Xunit;

namespace ContractKiller.Tests
{
    public class MissionsTests : EngineTest
    {
        // Boots through the host's scenes to the menu, makes the story mission of template `id` active with its objective, loads its location and runs until World is ready.
        public static void LoadMission(string id, int tutorialPart = 0)
        {
            Scenes.Register();
            EngineLoop.LoadLevel(0);
            for (int frame = 0; frame < 150 && Application.loadedLevelName != "GUI"; frame++)
            {
                EngineLoop.Frame();
            }
            XmlNode node = Utils.LoadXMLConfigFromAssetBundleAsXML("missionTemplates").SelectSingleNode("missionTemplates/missionTemplate[@id='" + id + "']");
            Mission mission = new Mission();
            mission.InitByTemplate(Singleton.MissionManager, new MissionTemplate(node, false), "Lee Chang", 0);
            Singleton.MissionManager.ActiveMission = mission;
            Singleton.Tutorial.PartToPlay = tutorialPart;
            Singleton.ObjectiveManager.CreateObjectiveByName(mission.Objective);
            Singleton.MissionManager.LoadActiveMission();
            for (int frame = 0; frame < 60 && !(World.Instance != null && World.Ready); frame++)
            {
                EngineLoop.Frame();
            }
        }

        [Theory]
        [InlineData("c1_m2", "Docks", "Zone01")]
        [InlineData("1", "Chinatown", "Zone01")]
        [InlineData("c1_m4", "Docks", "Zone03")]
        [InlineData("c1_bonus", "Compound", "Zone01")]
        [InlineData("c2_m1", "Docks", "Zone02")]
        [InlineData("c2_m2", "Compound", "Zone01")]
        [InlineData("c2_m3", "Chinatown", "Zone02")]
        public void AStoryMissionLoadsItsLocationAndZone(string id, string scene, string zone)
        {
            LoadMission(id);

            Assert.Equal(scene, Application.loadedLevelName);
            Assert.True(World.Ready);
            Assert.Equal(zone, World.Gameplay.Zone.name);
            RunSeconds(20);
        }
    }
}
