/*
 * Drives whole missions through the EngineTest harness and checks how enemies spawn, move, fight,
 * take damage and die, then how the mission ends. Each test first calls StartMission or
 * BootToMenu, then advances the game with RunSeconds or EngineLoop.Frame and reads the shared
 * World and Singleton state. The helpers Live, Hit, Spawn, KillAll and KillUntilUp kill live units
 * at fixed steps so that later waves, bosses and special units come up within a bounded number of
 * steps. Spawn, and any use of Live()[0], need a started mission with at least one live enemy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

namespace ContractKiller.Tests
{
    /// <summary>
    /// The static helpers of EngineTest (StartMission, RunSeconds, BootToMenu, SkipIntro) act on
    /// one running game, so every test reads its results from the global World and Singleton
    /// objects.
    /// </summary>
    public class EnemiesTests : EngineTest
    {
        // A scripted unit of `type` on `node`; one live enemy is killed first to make room in the wave.
        static Unit Spawn(string type, string node)
        {
            // Live()[0] needs at least one live enemy; a Killed-zone hit for 1000 damage is used
            // throughout as a certain kill.
            Hit(Live()[0], HitTargetHuman.HitZone.Killed, 1000);
            XmlDocument doc = new XmlDocument();
            // A two-step sequence: first the unit type, then the navigation node it appears on.
            doc.LoadXml("<sequence><unit type=\"" + type + "\"/><spawn node=\"" + node + "\"/></sequence>");
            World.EnemiesManager.SpawnScriptableEnemy(ScriptSequence.FromXmlNode(doc.DocumentElement));
            // Half a second lets the enemies manager run the sequence before the new unit is
            // looked up.
            RunSeconds(0.5f);
            // Matches on the prop's Name, so this returns null if the unit never spawned, and the
            // first unit in LiveUnits order if several share the type.
            return Live().Find(u => u.GetProp().Name == type);
        }

        static HitParams Hit(Unit unit, HitTargetHuman.HitZone zone, float damage, bool crit = false)
        {
            // The caller gets this HitParams back, so it can read what OnHit changed in it, such
            // as the Damage and IsCrit checked in the hit test.
            HitParams hit = new HitParams { Damage = damage, IsCrit = crit };
            // Only the first child hit target with the requested zone is hit. A unit without that
            // zone makes the test fail with the exception below instead of hitting nothing.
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
            // Returns a copy, so callers can hit units while they loop over it and a change to
            // LiveUnits cannot disturb the loop.
            return new List<Unit>(World.EnemiesManager.LiveUnits);
        }

        static void KillAll(float seconds, List<Unit> seen)
        {
            // Each step is 0.5 s, so the count is seconds x 2. For example, 90 gives at most 180
            // steps. The loop ends early once the mission result is set.
            for (int i = 0; i < seconds * 2 && !Singleton.Objective.WasMissionResultSetted; i++)
            {
                RunSeconds(0.5f);
                foreach (Unit unit in Live())
                {
                    // Keeps every unit ever seen in first-seen order, so later asserts can index
                    // the list by spawn order.
                    if (!seen.Contains(unit))
                    {
                        seen.Add(unit);
                    }
                }
                // There are never more than four live enemies at any step.
                Assert.True(Live().Count <= 4);
                // The i % 4 == 3 check is true on steps 3, 7, 11 and so on, so one enemy dies
                // every 2 s. This is slow enough for the waves to keep coming.
                if (i % 4 == 3 && Live().Count > 0)
                {
                    Hit(Live()[0], HitTargetHuman.HitZone.Vital, 1000);
                }
            }
        }

        [Fact]
        public void KillAllSpawnsItsWavesOnTheirNodesUntilEveryoneIsDeadAndWins()
        {
            StartMission("c1_m2");
            List<Unit> stealth = Live();
            // c1_m2 opens with three guards on Stealth_2 to Stealth_4, in this order in LiveUnits.
            Assert.Equal(new[] { "Stealth_2", "Stealth_3", "Stealth_4" }, stealth.ConvertAll(u => u.GetNavi().CurrentNode.name).ToArray());
            Assert.True(stealth.TrueForAll(u => u.WasBornInStealthWave && u.GetMind().HasExecutorOfType<NAI.GuardExecutor>()));

            // Alerting everyone ends the stealth phase, so the later waves start to spawn.
            World.Instance.AlertAllEnemies();
            List<Unit> seen = new List<Unit>();
            KillAll(90, seen);

            Assert.Equal(3, World.EnemiesManager.WavesSpawned);
            // 11 units in all: the 3 stealth guards plus 8 from the later waves.
            Assert.Equal(11, seen.Count);
            // GetRange(3, 8) covers indices 3 to 10, which are the units seen after the three
            // stealth guards.
            Assert.True(seen.GetRange(3, 8).TrueForAll(u => !u.WasBornInStealthWave));
            Assert.True(World.EnemiesManager.AreAllUnitsDead());
            Assert.Equal(ObjectiveResult.WIN, Singleton.MissionManager.LastMissionObjectiveResult);
        }

        [Fact]
        public void StealthNodesOfAnotherDifficultyGoAndKillingTheStealthWaveSilentlyWinsKillAll()
        {
            StartMission("c1_m2", null, () =>
            {
                foreach (NavigationNode node in Object.FindObjectsOfType(typeof(NavigationNode)))
                {
                    // Every stealth node except Stealth_2 is moved to the Veteran difficulty.
                    if (node.Stealth && node.name != "Stealth_2")
                    {
                        node.StealthSpawnDiffType = Difficulty.Type.Veteran;
                    }
                }
            });
            // A node set to another difficulty is gone from the node manager, so only Stealth_2
            // spawns a guard.
            Assert.Null(World.NavNodeManager.NodeByName("Stealth_3"));
            Assert.NotNull(World.NavNodeManager.NodeByName("Stealth_2"));
            List<Unit> stealth = Live();
            Assert.Single(stealth);
            stealth.ForEach(u => Hit(u, HitTargetHuman.HitZone.Killed, 1000));
            RunSeconds(10);
            // Units still holds the killed guard ten seconds later, peace time holds and no second
            // wave comes, yet the kill-all objective is won.
            Assert.Single(World.EnemiesManager.Units);
            Assert.True(World.PeaceTime);
            Assert.Equal(1, World.EnemiesManager.WavesSpawned);
            Assert.Equal(ObjectiveResult.WIN, Singleton.MissionManager.LastMissionObjectiveResult);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AssassinateBringsTheBossInItsLastWaveOrSilentlyOnTheAssassinationNodesAndHisDeathWins(bool alerted)
        {
            StartMission("1");
            if (alerted)
            {
                World.Instance.AlertAllEnemies();
            }
            // Steps of 0.5 s, at most 90 s, until the objective names its target. Alerted,
            // everyone live is killed every 2 s. Silent, they are killed at every step, so the
            // alert never starts.
            for (int i = 0; i < 180 && Singleton.Objective.GetTargetUnit() == null; i++)
            {
                RunSeconds(0.5f);
                if (i % 4 == 3 || !alerted)
                {
                    Live().ForEach(u => Hit(u, HitTargetHuman.HitZone.Killed, 1000));
                }
            }
            Unit boss = Singleton.Objective.GetTargetUnit();
            Assert.Equal(UnitMindType.Boss, boss.GetProp().MindType);
            Assert.Equal(Singleton.MissionManager.ActiveMission.TargetName, boss.GetRole().ScreenName);
            // The boss arrives in the third wave, which is the last one, when the enemies are
            // alerted. In silence he arrives in the second wave.
            Assert.Equal(alerted ? 3 : 2, World.EnemiesManager.WavesSpawned);
            Assert.Equal(alerted, World.EnemiesManager.IsLastWave());
            // The boss stands on an assassination node during peace time only in the silent run.
            Assert.Equal(!alerted, boss.GetNavi().CurrentNode.AssasinateSpawn && World.PeaceTime);
            // Other enemies are still alive, so the win below comes from the boss's death alone.
            Assert.True(Live().Count > 1);
            Hit(boss, HitTargetHuman.HitZone.Killed, 1000);
            RunSeconds(8);
            Assert.Equal(ObjectiveResult.WIN, Singleton.MissionManager.LastMissionObjectiveResult);
        }

        [Fact]
        public void AnAlertedGuardEndsPeaceTimeAndTheGhostMissionFails()
        {
            StartMission("c2_m3");
            Unit unit = Live()[0];
            // The player is put 3 units in front of the guard, where the player is in cover and
            // the guard does not see him.
            World.PlayerController.transform.position = unit.transform.position + unit.transform.forward * 3;
            Assert.True(World.PlayerController.IsInCover());
            Assert.False(unit.DoesSeePlayer());
            RunSeconds(1);
            Assert.True(World.PeaceTime);

            // The alert gives the guard its AlertExecutor at once, but peace time ends only after
            // a delay. It still holds at 1 s and has ended by 2 s.
            World.Instance.AlertClosestEnemy();
            Assert.True(unit.GetMind().HasExecutorOfType<NAI.AlertExecutor>());
            Assert.True(unit.WasAlerted);
            RunSeconds(2);
            Assert.False(World.PeaceTime);
            Assert.True(unit.IsInWar);
            RunSeconds(5);
            // Five more seconds after the war starts, the mission ends as PLAYER_DETECTED.
            Assert.Equal(ObjectiveResult.PLAYER_DETECTED, Singleton.MissionManager.LastMissionObjectiveResult);
        }

        [Fact]
        public void WarUnitsTakeFireNodesByFrontAndAttackFromCoverOrInTheOpen()
        {
            StartMission("c1_m2");
            World.Instance.AlertAllEnemies();
            // 25 s of alerted play give the war units time to reach their fire nodes and shoot.
            RunSeconds(25);
            Unit grunt = Live().Find(u => u.GetProp().MindType == UnitMindType.Grunt);
            Unit sergeant = Live().Find(u => u.GetProp().MindType == UnitMindType.Sergeant);
            Assert.Equal(NavigationNode.NodeType.Fire, grunt.GetNavi().CurrentNode.Type);
            Assert.Equal(NavigationNode.NodeCoverType.None, grunt.GetNavi().CurrentNode.CoverType);
            Assert.NotEqual(NavigationNode.NodeCoverType.None, sergeant.GetNavi().CurrentNode.CoverType);
            // The sergeant's node lies at or beyond the player's front plus the scheduler's
            // FrontOffset.
            Assert.True(sergeant.GetNavi().CurrentNode.Front >= World.PlayerController.Front + World.UnitScheduler.FrontOffset);
            Assert.True(grunt.GetMind().HasExecutorOfType<NAI.AttackUnsafeExecutor>());
            Assert.True(sergeant.GetMind().HasExecutorOfType<NAI.AttackSafeExecutor>());
            Assert.True(grunt.DidShot && sergeant.DidShot);
            // With false, the grunt may not use the sergeant's covered node, while the sergeant
            // may use the grunt's open node. With true, it may not.
            Assert.False(grunt.CanUseNode(sergeant.GetNavi().CurrentNode, false));
            Assert.True(sergeant.CanUseNode(grunt.GetNavi().CurrentNode, false));
            Assert.False(sergeant.CanUseNode(grunt.GetNavi().CurrentNode, true));
            Assert.False(grunt.CanUseGrenade());
        }

        [Fact]
        public void HitsCountHeadshotsCriticalsOnceGrenadesAndStunsAndTheDeadAreRemoved()
        {
            StartMission("c1_m2");
            Unit unit = Live()[0];
            // The prop's full HP converts damage into normalized health. For example, with 100 HP
            // a Regular hit of 10 leaves 0.9.
            float hp = unit.GetProp().HP;
            Hit(unit, HitTargetHuman.HitZone.Regular, 10);
            Assert.Equal(1 - 10 / hp, unit.HealthNormalized(), 3);
            Hit(unit, HitTargetHuman.HitZone.Killed, 10);
            // A hit in the Killed zone is multiplied by HeadShotCoef. With 100 HP and a
            // coefficient of 2, the two hits leave 1 - (10 + 20) / 100 = 0.7.
            Assert.Equal(1 - (10 + 10 * Singleton.CommonConfig.HeadShotCoef) / hp, unit.HealthNormalized(), 3);
            float before = unit.HealthNormalized();
            HitParams crit = Hit(unit, HitTargetHuman.HitZone.Regular, 5, true);
            // The critical hit rewrites Damage in the HitParams to 20, but health falls by only
            // the 5 that was passed in.
            Assert.Equal(20, crit.Damage);
            Assert.Equal(before - 5 / hp, unit.HealthNormalized(), 3);
            // A second critical on the same unit comes back with IsCrit false, so a critical
            // counts only once.
            Assert.False(Hit(unit, HitTargetHuman.HitZone.Regular, 5, true).IsCrit);
            before = unit.HealthNormalized();
            unit.OnBlow(new HitParams { Damage = 10, HitType = HitParams.Type.Explosion });
            // A blow of the Explosion type is scaled by the prop's FragGrenadeDamageCoef.
            Assert.Equal(before - 10 * unit.GetProp().FragGrenadeDamageCoef / hp, unit.HealthNormalized(), 3);
            unit.GetComponentInChildren<HitTarget>().OnStun(1);
            Assert.True(unit.GetMind().HasExecutorOfType<NAI.StunExecutor>());
            Assert.True(unit.IsStunned);

            Hit(unit, HitTargetHuman.HitZone.Killed, 1000);
            Assert.True(unit.IsNeutralized());
            // A second kill on an already neutralized unit takes health down to exactly 0.
            Hit(unit, HitTargetHuman.HitZone.Killed, 1000);
            Assert.Equal(0, unit.HealthNormalized());
            RunSeconds(4);
            Assert.NotNull(unit.GetMind());
            RunSeconds(2);
            // The dead unit's mind is still there at 4 s and gone at 6 s, so the corpse is removed
            // between the two checks.
            Assert.Null(unit.GetMind());
        }

        [Fact]
        public void ScriptedUnitsFollowTheirSequenceAndTheMeleeTargetIsInvulnerable()
        {
            StartMission("tutorial_2");
            List<Unit> guards = Live();
            Assert.Equal(4, guards.Count);
            Assert.True(guards.TrueForAll(u => u.GetMind().HasExecutorOfType<NAI.TutorialGuardExecutor>()));
            Quaternion start = guards[0].transform.rotation;
            RunSeconds(3);
            // After 3 s the first guard's yaw differs from the start at one decimal place, so the
            // scripted sequence turns it.
            Assert.NotEqual(start.eulerAngles.y, guards[0].transform.rotation.eulerAngles.y, 1);
            Assert.True(World.PeaceTime);

            guards.ForEach(u => Hit(u, HitTargetHuman.HitZone.Killed, 1000));
            // The dead guards are removed before the melee sequence spawns its target.
            World.EnemiesManager.RemoveAllDeadUnitsForTutorialStep();
            World.EnemiesManager.SpawnScriptableEnemy(Singleton.SS.SequenceByName("unit_for_melee_kill"));
            RunSeconds(1);
            Unit target = World.EnemiesManager.GetUnitByScreenName("melee_kill_target");
            Hit(target, HitTargetHuman.HitZone.Killed, 1000);
            // A killing hit leaves the melee target at full health, and its tutorial executor
            // stays.
            Assert.Equal(1, target.HealthNormalized());
            Assert.True(target.GetMind().HasExecutorOfType<NAI.TutorialGuardExecutor>());
        }

        // The waves run, the first live unit killed every 2 s, until a unit of `type` is up.
        static Unit KillUntilUp(UnitMindType type)
        {
            Unit unit = null;
            // The loop runs at most 240 steps of 0.5 s, which is 120 s. The method returns null if
            // no unit of the type appears by then.
            for (int i = 0; i < 240 && unit == null; i++)
            {
                RunSeconds(0.5f);
                unit = Live().Find(u => u.GetProp().MindType == type);
                // Kills happen only while the wanted type is still missing, so the unit it finds
                // is never the one it hits.
                if (unit == null && i % 4 == 3 && Live().Count > 0)
                {
                    Hit(Live()[0], HitTargetHuman.HitZone.Killed, 1000);
                }
            }
            return unit;
        }

        // The Don's last wave brings the helicopter onto the location's heli points; it flies between them and shoots, and the player, aiming by
        // drags at it, brings it down with the Fire button.
        [Fact]
        public void TheHelicopterOfTheLastWaveFliesBetweenItsPointsShootsAndGoesDownUnderThePlayersFire()
        {
            StartMission("c1_choke", () => StorageManagerCached.WriteCached("Player.PrimaryWeaponId", 17));
            SkipIntro();
            World.Instance.AlertAllEnemies();
            Unit heli = KillUntilUp(UnitMindType.Heli);
            // The helicopter appears only in the third wave.
            Assert.Equal(3, World.EnemiesManager.WavesSpawned);
            Assert.InRange((World.NavNodeManager.GetHeliBossSpawnNode().transform.position - heli.transform.position).magnitude, 0f, 3.1f);
            RunSeconds(6);
            // After 6 s the helicopter sits within 1 unit of one of its move nodes, and that node
            // is not a Spawn node.
            Assert.Contains(World.NavNodeManager.GetHeliBossMoveNodes(), n => (n.transform.position - heli.transform.position).magnitude < 1f && n.Type != NavigationNode.NodeType.Spawn);
            Assert.True(heli.DidShot);

            // Only the helicopter and units with IsTarget set are left alive for the shooting
            // phase.
            Live().FindAll(u => u != heli && !u.IsTarget).ForEach(u => Hit(u, HitTargetHuman.HitZone.Killed, 1000));
            CombatTests.Aim();
            Transform body = heli.GetComponentInChildren<HitTargetHuman>().transform;
            // The starting value covers the case where no shot is ever fired. Each shot then moves
            // it to where the body was at that moment.
            Vector3 shotAt = body.position;
            // Each drag turns the aim toward the helicopter: 0.2 x frame time radians a pixel across (0.382 degrees at 30 frames a second), 0.2 degrees a pixel up.
            for (int i = 0; i < 60 && !heli.IsNeutralized(); i++)
            {
                Vector3 to = (body.position - Camera.main.transform.position).normalized;
                Vector3 forward = Camera.main.transform.forward;
                // These are the horizontal and vertical angle differences in degrees between the
                // camera's forward direction and the direction to the body. For example, a target
                // 10 degrees to the right and 4 degrees up gives a drag of about 26.2 pixels
                // across and 20 pixels up.
                double yaw = (System.Math.Atan2(to.x, to.z) - System.Math.Atan2(forward.x, forward.z)) * 180 / System.Math.PI;
                double pitch = (System.Math.Asin(to.y) - System.Math.Asin(forward.y)) * 180 / System.Math.PI;
                CombatTests.Drag((float)yaw / 0.382f, 3, (float)pitch / 0.2f);
                // The game fires only when its current hit target is the helicopter, so no shots
                // are wasted while the aim is still turning.
                if (World.Instance.HitTarget == (IHitTargetHuman)heli)
                {
                    shotAt = body.position;
                    CombatTests.Fire(0.2f);
                }
            }
            Assert.True(heli.IsNeutralized());
            // The helicopter's explosion is one of the pooled effects, and it appears within 1
            // unit of the last shot.
            Assert.Contains(World.Explosions.transform.Cast<Transform>(), e => (e.position - shotAt).magnitude < 1f);
            RunSeconds(0.1f);
            // Within 0.1 s of the explosion, the helicopter is gone from the enemies manager's
            // list.
            Assert.DoesNotContain(heli, World.EnemiesManager.Units);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheRocketeerFiresARocketThatFliesToThePlayerAndExplodes(bool inCover)
        {
            StartMission("c1_m2");
            Unit rocketeer = Spawn("Rocketeer", "Attack_4a");
            int explosions = 0;
            float atExplosion = 0;
            // The handler records the player's HP when the explosion event fires. Comparing it
            // with HP after later frames measures only the damage dealt after the event.
            World.Instance.ExplosionEvent += () => { explosions++; atExplosion = Singleton.Player.HP; };
            World.Instance.AlertAllEnemies();
            if (!inCover)
            {
                // Switching the view takes the player out of cover, as the IsInCover assert
                // further down confirms.
                World.PlayerController.SwitchView();
            }
            GameObject rocket = null;
            // Steps frame by frame, for at most 300 frames, so the rocket is caught just after it
            // is created.
            for (int i = 0; i < 300 && rocket == null; i++)
            {
                EngineLoop.Frame();
                rocket = GameObject.Find("Rocket");
            }
            Assert.True(rocketeer.GetMind().GetExecutorWithType<NAI.AttackSpecialExecutor>().IsShooting());
            float hp = Singleton.Player.HP;
            Vector3 target = World.PlayerController.GetHeadTransform().position, start = rocket.transform.position;
            RunSeconds(0.2f);
            // The rocket is measured against the player's head. After 0.2 s it is closer to the
            // head than where it started.
            Assert.True(Vector3.Distance(rocket.transform.position, target) < Vector3.Distance(start, target));
            for (int i = 0; i < 150 && explosions == 0; i++)
            {
                EngineLoop.Frame();
            }
            // The HP drop after the explosion is 0 in cover. In the open it is the rocketeer
            // weapon's Damage.
            Assert.Equal(inCover ? 0 : rocketeer.GetProp().Weapon.Damage, atExplosion - Singleton.Player.HP);
            RunSeconds(5);
            // A destroyed Unity object compares equal to null, so this checks that the rocket was
            // destroyed.
            Assert.True(rocket == null);
            Assert.Equal(1, explosions);
            Assert.Contains(Object.FindObjectsOfType(typeof(GameObject)), o => o.name == "Explosion_big(Clone)");
            Assert.Equal(inCover, World.PlayerController.IsInCover());
            // In cover, the player's HP is the same as when the rocket first appeared.
            Assert.True(!inCover || hp == Singleton.Player.HP);
        }

        [Fact]
        public void TheSniperAimsAWobblingLaserForTwoSecondsShootsAndRepeats()
        {
            StartMission("c1_m2");
            Unit sniper = Spawn("Commando", "Attack_4a");
            World.Instance.AlertAllEnemies();
            NAI.AttackSniperExecutor attack = null;
            // Waits at most 600 frames for the sniper executor to reach its state whose name ends
            // in "SniperWaiting", when the laser shows.
            for (int i = 0; i < 600 && !(attack != null && attack.GetName().EndsWith("SniperWaiting")); i++)
            {
                EngineLoop.Frame();
                attack = sniper.GetMind().GetExecutorWithType<NAI.AttackSniperExecutor>();
            }
            BulletTrail laser = System.Array.Find((BulletTrail[])Object.FindObjectsOfType(typeof(BulletTrail)), t => t.gameObject.active && t.name.StartsWith("BulletTrailLaser"));
            LineRenderer line = laser.GetComponent<LineRenderer>();
            List<float> ends = new List<float>();
            // Samples the laser's end point four times, 0.3 s apart.
            for (int i = 0; i < 4; i++)
            {
                RunSeconds(0.3f);
                ends.Add(line.GetPosition(1).x);
            }
            // At least one sample differs from the first by more than 0.05 along x, so the laser
            // wobbles instead of staying fixed.
            Assert.True(ends.Exists(x => System.Math.Abs(x - ends[0]) > 0.05f));
            Assert.False(sniper.DidShot);
            RunSeconds(1);
            // No shot by 1.2 s, a shot by 2.2 s, and the laser is hidden after the shot.
            Assert.True(sniper.DidShot);
            Assert.False(laser.gameObject.active);
            RunSeconds(15);
            // 15 s later the sniper is still run by the same executor object, so it repeats its
            // aim-and-shoot cycle.
            Assert.Same(attack, sniper.GetMind().GetExecutorWithType<NAI.AttackSniperExecutor>());
        }

        [Fact]
        public void AWavesCommandoSpawnsOnTheSniperNodeAndSnipesFromASniperFireNode()
        {
            StartMission("c1_choke");
            World.Instance.AlertAllEnemies();
            Unit commando = KillUntilUp(UnitMindType.Commando);
            // The commando of the second wave appears on the Sniper_4 node.
            Assert.Equal("Sniper_4", commando.GetNavi().CurrentNode.name);
            Assert.Equal(2, World.EnemiesManager.WavesSpawned);
            for (int i = 0; i < 600 && !commando.GetMind().HasExecutorOfType<NAI.AttackSniperExecutor>(); i++)
            {
                EngineLoop.Frame();
            }
            // Within 600 frames it moves to a node that is both a sniper node and a Fire node.
            Assert.True(commando.GetNavi().CurrentNode.Sniper && commando.GetNavi().CurrentNode.Type == NavigationNode.NodeType.Fire);
            for (int i = 0; i < 30 && !commando.DidShot; i++)
            {
                RunSeconds(0.5f);
            }
            Assert.True(commando.DidShot);
        }

        [Fact]
        public void KillingSpreeKeepsAtMostFiveCorpsesAndRemovesTheOldestFirst()
        {
            BootToMenu();
            KillingSpreeTests.StartStage("Assault");
            // Written false here and in the frag test, unlike the bonus-target test, which leaves
            // this value unset and sees the game pause for its popup.
            StorageManagerCached.WriteCached("Endless.FirstBonusTarget", false);
            // Waits at most 900 frames until four enemies are live, so the first kill step below
            // takes a batch of four.
            for (int i = 0; i < 900 && Live().Count < 4; i++)
            {
                EngineLoop.Frame();
            }
            List<Unit> dead = new List<Unit>();
            // Every live enemy is killed on each frame until six kills are recorded.
            for (int i = 0; i < 150 && dead.Count < 6; i++)
            {
                // There are never more than five neutralized units in Units at any step.
                Assert.True(World.EnemiesManager.Units.FindAll(u => u != null && u.IsNeutralized()).Count <= 5);
                foreach (Unit unit in Live())
                {
                    Hit(unit, HitTargetHuman.HitZone.Killed, 1000);
                    dead.Add(unit);
                }
                EngineLoop.Frame();
            }
            Assert.Equal(6, dead.Count);
            // Exactly one recorded corpse has been destroyed, which reads as null, and it comes
            // from the first batch of four, so the oldest corpse goes first.
            Assert.Single(dead.FindAll(u => u == null));
            Assert.True(dead.GetRange(0, 4).Exists(u => u == null));
        }

        static string ClosePopup()
        {
            // Takes the first PopupWindow found, reads its title, presses its OKButton and waits 1
            // s, so tests can compare the title with a localized string and then see the game
            // resume.
            PopupWindow popup = (PopupWindow)Object.FindObjectOfType(typeof(PopupWindow));
            string title = popup.transform.Find("Title/TitleText").GetComponent<SpriteText>().Text;
            Utils.FindComponent<UIButton>(popup.gameObject, "OKButton").Press();
            RunSeconds(1);
            return title;
        }

        // The second Assault stage: the first stage's roll puts its bonus target past the last wave's start, where none is marked.
        [Fact]
        public void KillingSpreeMarksABonusTargetThatHidesInCoverAndPausesForItsFirstPopup()
        {
            BootToMenu(() => StorageManagerCached.WriteCached("EndLess", new EndLessMissionTemplateManager.SaveableData { groundProgress = 1 }));
            KillingSpreeTests.StartStage("Assault");
            Unit bonus = null;
            int before = 0;
            for (int i = 0; i < 240 && bonus == null; i++)
            {
                RunSeconds(0.5f);
                bonus = Live().Find(u => u.GetProp().MindType == UnitMindType.BonusTarget);
                // Counts the enemies spawned before the bonus target, leaving the bonus target
                // itself out, so the value is the bonus target's index in spawn order.
                before = World.EnemiesManager.EnemiesSpawned - (bonus != null ? 1 : 0);
                // Everyone except the bonus target is killed at every step, so the waves keep
                // coming until the bonus target appears.
                Live().FindAll(u => u != bonus).ForEach(u => Hit(u, HitTargetHuman.HitZone.Killed, 1000));
            }
            Assert.InRange(before, Singleton.CommonConfig.BonusTargetIndexMin, Singleton.CommonConfig.BonusTargetIndexMax);
            // The first bonus target pauses the game for its popup, and closing the popup resumes
            // play.
            Assert.True(World.IsPaused);
            Assert.Equal(Zenmetor.Localization.Strings.GetString("Bonus Targets"), ClosePopup());
            Assert.False(World.IsPaused);
            RunSeconds(10);
            // Within 10 s the bonus target heads for a node with cover.
            Assert.NotEqual(NavigationNode.NodeCoverType.None, bonus.GetNavi().TargetNode.CoverType);
            Hit(bonus, HitTargetHuman.HitZone.Killed, 1000);
            // Reading with a default of true passes only if the key was stored as false, which
            // this test expects after the bonus target's death.
            Assert.False(StorageHelper.ReadBool("Endless.FirstOrbitalStrike", true));
        }

        // A thrower on its wave's node throws its frag straight at the player's head, where it blows up and hurts him.
        [Fact]
        public void InKillingSpreeEnemiesThrowFragsAtAPlayerLongInCoverAndTheFirstOneShowsItsPopup()
        {
            BootToMenu();
            KillingSpreeTests.StartStage("Assault");
            StorageManagerCached.WriteCached("Endless.FirstBonusTarget", false);
            World.Instance.AlertAllEnemies();
            // Waits at most 1800 frames for the pause that the frag popup brings.
            for (int i = 0; i < 1800 && !World.IsPaused; i++)
            {
                EngineLoop.Frame();
            }
            // The throw comes only after the player has been in cover for at least
            // InCoverTimerGrenadeSec.
            Assert.True(World.PlayerController.GetInCoverTimeSec() >= Singleton.CommonConfig.InCoverTimerGrenadeSec);
            // The thrower is found as the unit that cannot start a throw animation now, which is
            // the unit in the middle of its throw.
            Unit thrower = Live().Find(u => !u.GetBodyHuman().CanPlayThrowGrenadeAnimation());
            Assert.Contains(thrower.GetProp().MindType, new[] { UnitMindType.Grunt, UnitMindType.Sergeant });
            Assert.True((thrower.transform.position - World.PlayerControllerTransform.position).magnitude > 10f);
            // While this frag is in the air, no enemy may use a grenade.
            Assert.False(Live().Exists(u => u.CanUseGrenade()));
            Assert.Equal(Zenmetor.Localization.Strings.GetString("Enemy Frag Grenades"), ClosePopup());
            Assert.False(World.IsPaused);
            bool exploded = false;
            for (int i = 0; i < 150 && !exploded; i++)
            {
                EngineLoop.Frame();
                foreach (Transform effect in World.Explosions.transform)
                {
                    // Any active effect in the explosions pool counts as the frag's explosion.
                    exploded |= effect.gameObject.active;
                }
            }
            Assert.True(exploded);
            // The player has lost exactly ThrowGrenadeDamage, to three decimal places.
            Assert.Equal(Player.MAX_HP - Singleton.CommonConfig.ThrowGrenadeDamage, Singleton.Player.HP, 3);
            // Waits for a second throw. The game stays unpaused, so only the first frag shows a
            // popup.
            for (int i = 0; i < 1800 && Live().TrueForAll(u => u.GetBodyHuman().CanPlayThrowGrenadeAnimation()); i++)
            {
                EngineLoop.Frame();
            }
            Assert.False(World.IsPaused);
        }

        // A scene car: "Glass" and a "Body" hit target under a Car; its shatter sound prefab carries a clip.
        static Car Car()
        {
            ((GameObject)Resources.Load("Car/GlassShatterSound")).GetComponent<AudioSource>().clip = (AudioClip)Resources.Load("Car/glass_shatter", typeof(AudioClip));
            GameObject car = new GameObject("Car");
            // Unity calls Awake on a component of an inactive object only when that object becomes
            // active. Car therefore wakes only after its Glass and Body children exist.
            car.SetActive(false);
            new GameObject("Glass").transform.parent = car.transform;
            new GameObject("Body").AddComponent<HitTarget>().transform.parent = car.transform;
            Car component = car.AddComponent<Car>();
            car.SetActive(true);
            return component;
        }

        [Theory]
        [InlineData("ADULT", true, "hit_effect_critical_blood(Clone)")]
        [InlineData("TEEN", true, "hit_effect_critical_blood_green(Clone)")]
        [InlineData("NONE", true, null)]
        [InlineData("ADULT", false, null)]
        public void BloodFollowsTheViolenceOptionEffectsNeedQualityAndCarGlassBreaksOnTheThirdHit(string violence, bool high, string blood)
        {
            // High quality uses DROID_N1 and low quality uses FASTEST. Effects appear only in the
            // high runs, as the rows with high false show.
            AndroidQualitySettings.OverrideQualitySetting(high ? AndroidQuality.DROID_N1 : AndroidQuality.FASTEST);
            StartMission("c1_m2", null, () =>
            {
                // The violence option is written into the local dynamic config, saved to the
                // configs cache path, and loaded again before the mission begins.
                XmlDocument config = Utils.LoadDynamicContentXmlDocument(DynamicConfig.LOCAL_FILENAME);
                config.SelectSingleNode("dynamicConfig/vars/violence/@value").Value = violence;
                config.Save(Utils.GetConfigsCachePath(DynamicConfig.LOCAL_FILENAME));
                DynamicConfig.Load();
            });
            Unit unit = Live()[0];
            World.Instance.PlayerWasHitSomethingWithKnife(unit, new HitParams { Damage = 1 });
            System.Predicate<Object> isBlood = o => o.name.Contains("blood");
            // ADULT gives red blood, TEEN gives green blood, NONE gives none, and low quality
            // gives none whatever the option.
            Assert.Equal(blood, System.Array.Find(Object.FindObjectsOfType(typeof(GameObject)), isBlood)?.name);
            RunSeconds(1.1f);
            // After 1.1 s no blood object is left.
            Assert.False(System.Array.Exists(Object.FindObjectsOfType(typeof(GameObject)), isBlood));

            Car car = Car();
            Transform glass = car.transform.Find("Glass");
            for (int hit = 1; hit <= 4; hit++)
            {
                EngineLoop.Frame();
                // On high quality the glass exists before hits 1 to 3 and is destroyed after the
                // third. On low quality it is already gone at the first check.
                Assert.Equal(high && hit <= 3, glass != null);
                car.GetComponentInChildren<HitTarget>().OnHit(new HitParams());
                // The shatter sound plays only right after the third hit, and only on high
                // quality.
                Assert.Equal(high && hit == 3, System.Array.Exists(car.GetComponentsInChildren<AudioSource>(), a => a.isPlaying));
            }
        }

        [Fact]
        public void ExplosionsUseTheTenPooledEffectsAndDropTheEleventh()
        {
            StartMission("c1_m2");
            ExplosionsPool pool = World.Explosions;
            for (int i = 0; i < 11; i++)
            {
                // Eleven explosions are placed at x = 0 to 10, so the one that was dropped can be
                // recognized by its x.
                pool.Explode(new Vector3(i, 0, 10), Vector3.zero);
            }
            List<Transform> effects = new List<Transform>();
            foreach (Transform effect in pool.transform)
            {
                effects.Add(effect);
            }
            // The pool holds 10 effects, all of them active, and none is at x = 10, so the
            // eleventh explosion was dropped instead of reusing a busy effect.
            Assert.Equal(10, effects.Count);
            Assert.True(effects.TrueForAll(e => e.gameObject.active));
            Assert.DoesNotContain(effects, e => e.position.x == 10);
            RunSeconds(1);
            // After 1 s every pooled effect is inactive again.
            Assert.True(effects.TrueForAll(e => !e.gameObject.active));
        }

        static NavigationNode Node(Transform parent, string name, float x, float z, NavigationNode.NodeType type, int front)
        {
            // The root passed in is inactive, so the NavigationNode added here wakes only when the
            // root is activated.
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
            // Makes sure Singleton.Objective exists before the path is set up.
            if (Singleton.Objective == null)
            {
                Singleton.ObjectiveManager.CreateDefaultObjective();
            }
            GameObject root = new GameObject("EnemyPoints");
            // The root stays inactive until all nodes are created and linked, so the nodes and the
            // path wake with the full graph.
            root.SetActive(false);
            NavigationPath path = root.AddComponent<NavigationPath>();
            NavigationNode a = Node(root.transform, "a", 0, 0, NavigationNode.NodeType.Spawn, 3);
            NavigationNode b = Node(root.transform, "b", 0, 5, NavigationNode.NodeType.Walk, 2);
            NavigationNode c = Node(root.transform, "c", 5, 5, NavigationNode.NodeType.Fire, 1);
            NavigationNode d = Node(root.transform, "d", 20, 20, NavigationNode.NodeType.Walk, 1);
            NavigationNode e = Node(root.transform, "e", 30, 30, NavigationNode.NodeType.Fire, 1);
            // Links a to b, b to c, and a to d, while e has no link at all.
            a.AddLinkedNode(b);
            b.AddLinkedNode(c);
            a.AddLinkedNode(d);
            root.SetActive(true);
            path.Init();

            List<NavigationNode> route = a.GetPath(c);
            // The route takes the links a, b, c. The linked but off-route node d is not part of
            // it.
            Assert.Equal(new[] { a, b, c }, route);
            // Asking for a node that no link reaches gives null instead of a partial route.
            Assert.Null(a.GetPath(e));
        }
    }
}
