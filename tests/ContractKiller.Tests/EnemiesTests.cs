using System.Collections.Generic;
using System.Xml;
using ContractKillerHost;
using UnityEngine;
using Xunit;

namespace ContractKiller.Tests
{
    public class EnemiesTests : EngineTest
    {
        static void BootToMenu()
        {
            Scenes.Register();
            EngineLoop.LoadLevel(0);
            for (int frame = 0; frame < 150 && Application.loadedLevelName != "GUI"; frame++)
            {
                EngineLoop.Frame();
            }
            EngineLoop.Frame();
            Assert.Equal("GUI", Application.loadedLevelName);
        }

        // Boots and loads the mission's level as level.md says. Fire nodes at x > 0 lose their cover so that grunts may use them; the XP tag
        // prefab gets the real one's shape (AutoTag + "Text", no UnitName/HealthBar, which a blank placeholder would grow).
        static void LoadMission(string id, int tutorialPart = 0, System.Action beforeWorld = null)
        {
            BootToMenu();
            XmlNode node = Utils.LoadXMLConfigFromAssetBundleAsXML("missionTemplates").SelectSingleNode("missionTemplates/missionTemplate[@id='" + id + "']");
            Mission mission = new Mission();
            mission.InitByTemplate(Singleton.MissionManager, new MissionTemplate(node, false), "Lee Chang", 0);
            Singleton.MissionManager.ActiveMission = mission;
            Singleton.Tutorial.PartToPlay = tutorialPart;
            Singleton.ObjectiveManager.CreateObjectiveByName(mission.Objective);
            Singleton.MissionManager.LoadActiveMission();
            foreach (NavigationNode fire in Object.FindObjectsOfType(typeof(NavigationNode)))
            {
                if (fire.Type == NavigationNode.NodeType.Fire && fire.transform.position.x > 0)
                {
                    fire.m_nodeCoverType = NavigationNode.NodeCoverType.None;
                }
            }
            if (beforeWorld != null)
            {
                beforeWorld();
            }
            for (int frame = 0; frame < 60 && !(World.Instance != null && World.Ready); frame++)
            {
                EngineLoop.Frame();
            }
            Assert.True(World.Ready);
            GameObject xpTag = new GameObject("XPSymbolTag");
            xpTag.AddComponent<AutoTag>();
            new GameObject("Text").AddComponent<SpriteText>().transform.parent = xpTag.transform;
            xpTag.SetActive(false);
            World.HUD.UnitTags.XPSymbolPrefab = xpTag;
        }

        static HitParams Hit(Unit unit, HitTargetHuman.HitZone zone, float damage, bool crit = false)
        {
            HitParams hit = new HitParams { Damage = damage, IsCrit = crit };
            foreach (HitTargetHuman target in unit.GetComponentsInChildren<HitTargetHuman>())
            {
                if (target.Zone == zone)
                {
                    target.OnHit(hit);
                    return hit;
                }
            }
            throw new System.InvalidOperationException("no zone " + zone);
        }

        static List<Unit> Live()
        {
            return new List<Unit>(World.EnemiesManager.LiveUnits);
        }

        static void KillAll(float seconds, List<Unit> seen)
        {
            for (int i = 0; i < seconds * 2 && !Singleton.Objective.WasMissionResultSetted; i++)
            {
                RunSeconds(0.5f);
                foreach (Unit unit in Live())
                {
                    if (!seen.Contains(unit))
                    {
                        seen.Add(unit);
                    }
                }
                Assert.True(Live().Count <= 4);
                if (i % 4 == 3 && Live().Count > 0)
                {
                    Hit(Live()[0], HitTargetHuman.HitZone.Vital, 1000);
                }
            }
        }

        static string SpawnName(Unit unit)
        {
            return unit.GetNavi().MovingPath != null ? unit.GetNavi().MovingPath[0].name : unit.GetNavi().CurrentNode.name;
        }

        [Fact]
        public void KillAllSpawnsItsWavesOnTheirNodesUntilEveryoneIsDeadAndWins()
        {
            LoadMission("c1_m2");
            List<Unit> stealth = Live();
            Assert.Equal(new[] { "Stealth_2", "Stealth_3" }, stealth.ConvertAll(u => u.GetNavi().CurrentNode.name).ToArray());
            Assert.True(stealth.TrueForAll(u => u.WasBornInStealthWave && u.GetMind().HasExecutorOfType<NAI.GuardExecutor>()));

            World.Instance.AlertAllEnemies();
            List<Unit> seen = new List<Unit>();
            KillAll(90, seen);

            Assert.Equal(3, World.EnemiesManager.WavesSpawned);
            Assert.Equal(10, seen.Count);
            Assert.True(seen.GetRange(2, 8).TrueForAll(u => !u.WasBornInStealthWave));
            Assert.True(World.EnemiesManager.AreAllUnitsDead());
            Assert.Equal(ObjectiveResult.WIN, Singleton.MissionManager.LastMissionObjectiveResult);
        }

        [Fact]
        public void StealthNodesOfAnotherDifficultyGoAndKillingTheStealthWaveSilentlyWinsKillAll()
        {
            LoadMission("c1_m2", 0, () =>
            {
                foreach (NavigationNode node in Object.FindObjectsOfType(typeof(NavigationNode)))
                {
                    if (node.name == "Stealth_3")
                    {
                        node.StealthSpawnDiffType = Difficulty.Type.Veteran;
                    }
                }
            });
            Assert.Null(World.NavNodeManager.NodeByName("Stealth_3"));
            Assert.NotNull(World.NavNodeManager.NodeByName("Stealth_2"));
            List<Unit> stealth = Live();
            Assert.Single(stealth);
            stealth.ForEach(u => Hit(u, HitTargetHuman.HitZone.Killed, 1000));
            RunSeconds(10);
            Assert.Single(World.EnemiesManager.Units);
            Assert.True(World.PeaceTime);
            Assert.Equal(1, World.EnemiesManager.WavesSpawned);
            Assert.Equal(ObjectiveResult.WIN, Singleton.MissionManager.LastMissionObjectiveResult);
        }

        [Fact]
        public void AnAlertedGuardEndsPeaceTimeAndTheGhostMissionFails()
        {
            LoadMission("c2_m3");
            Unit unit = Live()[0];
            World.PlayerController.transform.position = unit.transform.position + unit.transform.forward * 3;
            Assert.True(World.PlayerController.IsInCover());
            Assert.False(unit.DoesSeePlayer());
            RunSeconds(1);
            Assert.True(World.PeaceTime);

            World.Instance.AlertClosestEnemy();
            Assert.True(unit.GetMind().HasExecutorOfType<NAI.AlertExecutor>());
            Assert.True(unit.WasAlerted);
            RunSeconds(2);
            Assert.False(World.PeaceTime);
            Assert.True(unit.IsInWar);
            RunSeconds(5);
            Assert.Equal(ObjectiveResult.PLAYER_DETECTED, Singleton.MissionManager.LastMissionObjectiveResult);
        }

        [Fact]
        public void WarUnitsTakeFireNodesByFrontAndAttackFromCoverOrInTheOpen()
        {
            LoadMission("c1_m2");
            World.Instance.AlertAllEnemies();
            RunSeconds(25);
            Unit grunt = Live().Find(u => u.GetProp().MindType == UnitMindType.Grunt);
            Unit sergeant = Live().Find(u => u.GetProp().MindType == UnitMindType.Sergeant);
            Assert.Equal(NavigationNode.NodeType.Fire, grunt.GetNavi().CurrentNode.Type);
            Assert.Equal(NavigationNode.NodeCoverType.None, grunt.GetNavi().CurrentNode.CoverType);
            Assert.NotEqual(NavigationNode.NodeCoverType.None, sergeant.GetNavi().CurrentNode.CoverType);
            Assert.True(sergeant.GetNavi().CurrentNode.Front >= World.PlayerController.Front + World.UnitScheduler.FrontOffset);
            Assert.True(grunt.GetMind().HasExecutorOfType<NAI.AttackUnsafeExecutor>());
            Assert.True(sergeant.GetMind().HasExecutorOfType<NAI.AttackSafeExecutor>());
            Assert.True(grunt.DidShot && sergeant.DidShot);
            Assert.False(grunt.CanUseNode(sergeant.GetNavi().CurrentNode, false));
            Assert.True(sergeant.CanUseNode(grunt.GetNavi().CurrentNode, false));
            Assert.False(sergeant.CanUseNode(grunt.GetNavi().CurrentNode, true));
            Assert.False(grunt.CanUseGrenade());
        }

        [Fact]
        public void HitsCountHeadshotsCriticalsOnceGrenadesAndStunsAndTheDeadAreRemoved()
        {
            LoadMission("c1_m2");
            Unit unit = Live()[0];
            float hp = unit.GetProp().HP;
            Hit(unit, HitTargetHuman.HitZone.Regular, 10);
            Assert.Equal(1 - 10 / hp, unit.HealthNormalized(), 3);
            Hit(unit, HitTargetHuman.HitZone.Killed, 10);
            Assert.Equal(1 - (10 + 10 * Singleton.CommonConfig.HeadShotCoef) / hp, unit.HealthNormalized(), 3);
            float before = unit.HealthNormalized();
            HitParams crit = Hit(unit, HitTargetHuman.HitZone.Regular, 5, true);
            Assert.Equal(20, crit.Damage);
            Assert.Equal(before - 5 / hp, unit.HealthNormalized(), 3);
            Assert.False(Hit(unit, HitTargetHuman.HitZone.Regular, 5, true).IsCrit);
            before = unit.HealthNormalized();
            unit.OnBlow(new HitParams { Damage = 10, HitType = HitParams.Type.Explosion });
            Assert.Equal(before - 10 * unit.GetProp().FragGrenadeDamageCoef / hp, unit.HealthNormalized(), 3);
            unit.GetComponentInChildren<HitTarget>().OnStun(1);
            Assert.True(unit.GetMind().HasExecutorOfType<NAI.StunExecutor>());
            Assert.True(unit.IsStunned);

            Hit(unit, HitTargetHuman.HitZone.Killed, 1000);
            Assert.True(unit.IsNeutralized());
            Hit(unit, HitTargetHuman.HitZone.Killed, 1000);
            Assert.Equal(0, unit.HealthNormalized());
            RunSeconds(4);
            Assert.NotNull(unit.GetMind());
            RunSeconds(2);
            Assert.Null(unit.GetMind());
        }

        [Fact]
        public void ScriptedUnitsFollowTheirSequenceAndTheMeleeTargetIsInvulnerable()
        {
            LoadMission("tutorial_2", 2, () =>
            {
                foreach (string set in new[] { "Set01", "Set02" })
                {
                    Transform parent = GameObject.Find("Zone01").transform.Find("Sets/" + set);
                    NavigationNode fire = GameObject.Find("Zone01").transform.Find("FirePoints/Fire_3a").GetComponent<NavigationNode>();
                    GameObject extra = new GameObject("Stealth_3c");
                    extra.SetActive(false);
                    extra.transform.parent = parent;
                    extra.transform.position = new Vector3(0, 0, 30);
                    NavigationNode node = extra.AddComponent<NavigationNode>();
                    node.Front = 3;
                    node.Stealth = true;
                    node.m_linkedNodes.Add(fire);
                    extra.SetActive(true);
                }
            });
            List<Unit> guards = Live();
            Assert.Equal(3, guards.Count);
            Assert.True(guards.TrueForAll(u => u.GetMind().HasExecutorOfType<NAI.TutorialGuardExecutor>()));
            Quaternion start = guards[0].transform.rotation;
            RunSeconds(3);
            Assert.NotEqual(start.eulerAngles.y, guards[0].transform.rotation.eulerAngles.y, 1);
            Assert.True(World.PeaceTime);

            guards.ForEach(u => Hit(u, HitTargetHuman.HitZone.Killed, 1000));
            World.EnemiesManager.RemoveAllDeadUnitsForTutorialStep();
            World.EnemiesManager.SpawnScriptableEnemy(Singleton.SS.SequenceByName("unit_for_melee_kill"));
            RunSeconds(1);
            Unit target = World.EnemiesManager.GetUnitByScreenName("melee_kill_target");
            Hit(target, HitTargetHuman.HitZone.Killed, 1000);
            Assert.Equal(1, target.HealthNormalized());
            Assert.True(target.GetMind().HasExecutorOfType<NAI.TutorialGuardExecutor>());
        }

        [Fact]
        public void TheHelicopterFliesBetweenItsPointsShootsAndExplodesOnDeath()
        {
            LoadMission("c1_m2", 0, () =>
            {
                Transform points = new GameObject("HeliBossPoints").transform;
                points.parent = GameObject.Find("Zone01").transform;
                for (int i = 0; i < 3; i++)
                {
                    GameObject point = new GameObject("Heli" + i);
                    point.transform.parent = points;
                    point.transform.position = new Vector3(i * 10 - 10, 15, 40);
                    point.AddComponent<NavigationNode>().m_nodeType = i == 0 ? NavigationNode.NodeType.Spawn : NavigationNode.NodeType.Walk;
                }
            });
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<sequence><unit type=\"Heli\"/><spawn node=\"\"/></sequence>");
            World.EnemiesManager.SpawnScriptableEnemy(ScriptSequence.FromXmlNode(doc.DocumentElement));
            RunSeconds(0.5f);
            Unit heli = Live().Find(u => u.GetProp().MindType == UnitMindType.Heli);
            Assert.True(heli.GetMind().HasExecutorOfType<NAI.HeliExecutor>());
            Assert.Equal(15, heli.transform.position.y);
            Assert.True(heli.transform.position.x > -10);
            RunSeconds(3);
            Assert.True(heli.DidShot);
            Assert.False(World.PeaceTime);

            Hit(heli, HitTargetHuman.HitZone.Regular, 100000);
            List<Transform> effects = new List<Transform>();
            foreach (Transform effect in World.Explosions.transform)
            {
                effects.Add(effect);
            }
            Assert.Contains(effects, e => e.gameObject.active);
            RunSeconds(0.1f);
            Assert.DoesNotContain(heli, World.EnemiesManager.Units);
            Assert.True(heli == null);
        }

        [Fact]
        public void ExplosionsUseTheTenPooledEffectsAndDropTheEleventh()
        {
            LoadMission("c1_m2");
            ExplosionsPool pool = World.Explosions;
            for (int i = 0; i < 11; i++)
            {
                pool.Explode(new Vector3(i, 0, 10), Vector3.zero);
            }
            List<Transform> effects = new List<Transform>();
            foreach (Transform effect in pool.transform)
            {
                effects.Add(effect);
            }
            Assert.Equal(10, effects.Count);
            Assert.True(effects.TrueForAll(e => e.gameObject.active));
            Assert.DoesNotContain(effects, e => e.position.x == 10);
            RunSeconds(1);
            Assert.True(effects.TrueForAll(e => !e.gameObject.active));
        }

        static NavigationNode Node(Transform parent, string name, float x, float z, NavigationNode.NodeType type, int front)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent;
            go.transform.position = new Vector3(x, 0.0f, z);
            NavigationNode node = go.AddComponent<NavigationNode>();
            node.m_nodeType = type;
            node.Front = front;
            return node;
        }

        [Fact]
        public void PathSearchFindsTheLinkedRouteAndRefusesAnUnlinkedNode()
        {
            BootToMenu();
            if (Singleton.Objective == null)
            {
                Singleton.ObjectiveManager.CreateDefaultObjective();
            }
            GameObject root = new GameObject("EnemyPoints");
            root.SetActive(false);
            NavigationPath path = root.AddComponent<NavigationPath>();
            NavigationNode a = Node(root.transform, "a", 0, 0, NavigationNode.NodeType.Spawn, 3);
            NavigationNode b = Node(root.transform, "b", 0, 5, NavigationNode.NodeType.Walk, 2);
            NavigationNode c = Node(root.transform, "c", 5, 5, NavigationNode.NodeType.Fire, 1);
            NavigationNode d = Node(root.transform, "d", 20, 20, NavigationNode.NodeType.Walk, 1);
            NavigationNode e = Node(root.transform, "e", 30, 30, NavigationNode.NodeType.Fire, 1);
            a.AddLinkedNode(b);
            b.AddLinkedNode(c);
            a.AddLinkedNode(d);
            root.SetActive(true);
            path.Init();

            List<NavigationNode> route = a.GetPath(c);
            Assert.Equal(new[] { a, b, c }, route);
            Assert.Null(a.GetPath(e));
        }
    }
}
