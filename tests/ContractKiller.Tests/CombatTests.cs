/*
 * Plays combat missions end to end through the HUD and checks how the game responds. Play starts a
 * mission with a chosen saved primary weapon, taps the intro away and lets a few frames run. The
 * helpers then press HUD buttons, send pointer events either straight to a button or through the
 * HUD's UI manager, and move enemies onto the camera's forward line so that a ray or a shot is
 * sure to meet them. The game is advanced with RunSeconds or EngineLoop.Frame, and the tests then
 * read the shared World and Singleton state: player, stats, weapons, HUD sprites and time scale.
 * Tests that shoot call Aim first, which moves the player out of cover into first-person view.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ContractKiller.Tests
{
    public class CombatTests : EngineTest
    {
        // The contract started with the saved primary weapon `weaponId` (or the starting one), its intro tapped away.
        static void Play(string id = "c1_m2", int weaponId = Player.DEFAULT_PRIMARY_WEAPON_ID)
        {
            // The weapon id is written under "Player.PrimaryWeaponId" by the callback StartMission
            // takes; the auto-aim, gauss and launcher tests pass 17, 25 and 26 this way.
            StartMission(id, () => StorageManagerCached.WriteCached("Player.PrimaryWeaponId", weaponId));
            SkipIntro();
            Assert.False(World.PlayerInputLocked);
            // A few frames pass before the test acts, after the unlock has been checked.
            RunSeconds(0.2f);
        }

        internal static UIButton Button(string name)
        {
            // The button is looked up by name under the current HUD on every call, so no reference
            // is kept between tests.
            return Utils.FindComponent<UIButton>(World.HUD.transform, name, true);
        }

        internal static void Send(UIButton button, POINTER_INFO.INPUT_EVENT evt)
        {
            POINTER_INFO ptr = new POINTER_INFO { evt = evt, targetObj = button };
            // OnInput is called directly on the button, skipping the UI manager; Tap and Drag go
            // through SendPointer instead.
            button.OnInput(ref ptr);
        }

        internal static void Fire(float seconds)
        {
            Send(Button("FireButton"), POINTER_INFO.INPUT_EVENT.PRESS);
            // The number of shots fired depends on how long the button is held and on the weapon's
            // fire rate.
            RunSeconds(seconds);
            Send(Button("FireButton"), POINTER_INFO.INPUT_EVENT.RELEASE);
            // After the release, hits and stats are given 0.2 s to settle before the caller
            // asserts.
            RunSeconds(0.2f);
        }

        internal static void Aim()
        {
            // SwitchCoverButton moves the player out of cover; the one-second wait lets that
            // transition finish before the view is checked.
            Button("SwitchCoverButton").Press();
            RunSeconds(1f);
            Assert.True(World.PlayerController.InFirstPersonView);
        }

        // An enemy brought onto the crosshair line `distance` ahead of the camera, as an aim would place it: its chest (or head) on the line.
        internal static Unit EnemyAhead(float distance, bool head = false, int index = 0)
        {
            // Picks the index-th enemy that is still alive and is not the mission target, so the
            // target is never used as an ordinary victim.
            return OnLine(World.EnemiesManager.LiveUnits.Where(u => !u.IsNeutralized() && !u.IsTarget).ElementAt(index), distance, head);
        }

        internal static Unit OnLine(Unit unit, float distance, bool head = false)
        {
            Transform camera = Camera.main.transform;
            Vector3 aimed = head ? unit.GetBody().HeadTransform.position : unit.GetBody().ChestPosition;
            unit.transform.rotation = Quaternion.identity;
            // The whole unit is shifted so that the aimed point lands on the line. For example,
            // with the camera at (0,1.5,0) looking along +z, a distance of 12 and a chest at
            // (3,1.2,20), the shift is (-3,0.3,-8) and the chest ends at (0,1.5,12).
            unit.transform.position += camera.position + camera.forward * distance - aimed;
            return unit;
        }

        internal static void Tap(Vector3 world)
        {
            UIButton screen = World.HUD.FullScreenButton;
            // The screen position comes from WorldToScreenPoint, so the HUD sees a tap exactly
            // where the world point is drawn.
            POINTER_INFO ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP, targetObj = screen, devicePos = Camera.main.WorldToScreenPoint(world) };
            World.HUD.Manager.SendPointer(ptr);
        }

        static UIButton KillButton(string prefab)
        {
            // Searches every UIButton in the scene and matches on the name's start, so a suffixed
            // name still matches; it gives null when none exists.
            return UnityEngine.Object.FindObjectsOfType(typeof(UIButton)).Cast<UIButton>().FirstOrDefault(b => b.name.StartsWith(prefab));
        }

        [Fact]
        public void MissionLoadsTheHudAndUnlocksInputOnceTheIntroIsTapped()
        {
            StartMission();
            Assert.True(World.Ready);
            Assert.NotNull(World.HUD);
            // Input is locked until the intro is tapped, so the Medkit press that follows must not
            // open the store and pause.
            Assert.True(World.PlayerInputLocked);
            Button("MedkitButton").Press();
            Assert.False(World.IsPaused);

            // A tap with no target or position is enough to dismiss the intro.
            World.HUD.Manager.SendPointer(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
            RunSeconds(3f);
            Assert.False(World.PlayerInputLocked);
            // After three seconds the player stands unlocked in cover.
            Assert.True(World.PlayerController.IsInCover());
        }

        [Fact]
        public void ReactixButtonSlowsTimeAndOpensTheStoreWhenNoneIsLeft()
        {
            Play();
            // Passing 1 minus the current count leaves exactly one reactix: a count of 3 changes
            // by -2.
            Singleton.Player.ChangeReactixCount(1 - Singleton.Player.GetReactixAmount());

            Button("ReactixButton").Press();
            Assert.True(Singleton.Player.IsReactixMode);
            Assert.Equal(Player.REACTIX_TIME_SCALE, Time.timeScale);
            // The only reactix is spent on the press itself.
            Assert.Equal(0, Singleton.Player.GetReactixAmount());

            HUD_TimerPanel timer = Utils.FindComponent<HUD_TimerPanel>(World.HUD.transform, "Timer", true);
            Assert.True(timer.gameObject.active);
            RunSeconds(1f);
            Assert.True(Singleton.Player.IsReactixMode);

            // One second has already passed, so running the full configured duration on top of it
            // is sure to reach the end of the mode.
            RunSeconds(Singleton.CommonConfig.ReactixDuration);
            // At least one enemy still lives, which shows that the mode ended because its time ran
            // out, not because the mission ended.
            Assert.Contains(World.EnemiesManager.LiveUnits, u => !u.IsNeutralized());
            Assert.False(Singleton.Player.IsReactixMode);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(timer.gameObject.active);

            // With none left, the press opens the store instead, which pauses the game and sets
            // the time scale to 0.
            Button("ReactixButton").Press();
            Assert.True(World.IsPaused);
            Assert.Equal(0f, Time.timeScale);
        }

        // The crosshair ray finds the enemy on its line; its tag's health bar and the aimed enemy's bar follow the Fire button's hits, the tag goes with its death, and the corpse held on the line past its removal raises no error.
        [Fact]
        public void ATaggedEnemyGetsARegularIconAndAHealthBarThatFollowsItsHealth()
        {
            Play();
            Aim();
            Transform tags = World.HUD.UnitTags.transform;
            // The bar width in the tag prefab gives the reference for full health.
            float full = tags.GetComponent<HUD_UnitTags>().SymbolPrefab.transform.Find("HealthBar/Bar").GetComponent<PackedSprite>().width;
            PackedSprite aimedBar = Utils.FindComponent<PackedSprite>(Utils.FindTransform(World.HUD.transform, "EnemyHealthBar", true), "Bar", true);
            float aimedFull = aimedBar.width;
            // The count of existing tags is the index at which the new enemy's tag will appear.
            int tagged = tags.childCount;
            Unit unit = EnemyAhead(12f);
            RunSeconds(0.2f);
            Assert.Same(unit, World.Instance.HitTarget);
            Assert.Equal(tagged + 1, tags.childCount);
            Transform tag = tags.GetChild(tagged);
            Fire(0.1f);
            float health = unit.HealthNormalized();
            Assert.InRange(health, 0.01f, 0.99f);
            // The tag bar scales with health: a full width of 40 at 0.6 health gives 24, checked
            // to two decimals.
            Assert.Equal(full * health, tag.Find("HealthBar/Bar").GetComponent<PackedSprite>().width, 2);
            Assert.True(aimedBar.gameObject.active);
            Assert.Equal(aimedFull * health, aimedBar.width, 2);
            // Both full widths must be positive, or the width checks above would pass at zero.
            Assert.True(full > 0f && aimedFull > 0f);
            Assert.True(tag.Find("SymbolRegular").gameObject.active);
            Assert.False(tag.Find("SymbolTarget").gameObject.active);
            Assert.False(tag.Find("UnitName").gameObject.active);

            Fire(2f);
            Assert.True(unit.IsNeutralized());
            RunSeconds(0.5f);
            // Half a second after the kill, the number of tags with a health bar is back to the
            // count taken before.
            Assert.Equal(tagged, tags.Cast<Transform>().Count(t => t.Find("HealthBar") != null));
            OnLine(unit, 12f);
            // The dead unit is put back on the line, and six seconds of frames must log no
            // "Error:" line.
            Assert.DoesNotContain("Error:", LogOf(() => RunSeconds(6f)));
        }

        [Fact]
        public void MedkitButtonHealsOnlyAWoundedPlayerAndOpensTheStoreWithoutMedkits()
        {
            Play();
            Singleton.Player.AddMedkits(1 - Singleton.Player.MedkitsAmount);

            Button("MedkitButton").Press();
            // A press at full HP heals nothing and keeps the medkit.
            Assert.Equal(1, Singleton.Player.MedkitsAmount);

            // At 40 HP the press restores MAX_HP and spends the medkit.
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
            // Without armor only the cover rule changes the damage.
            Singleton.Player.CurrArmor = null;
            PlayerController player = World.PlayerController;
            PackedSprite healthBar = Utils.FindComponent<PackedSprite>(World.HUD.transform, "HealthBar");
            float fullHealthBar = healthBar.width;
            Assert.True(fullHealthBar > 0f);

            // With the last argument false, the 20-point shot leaves HP untouched.
            player.TryToShotPlayer(20f, Vector3.forward * 10f, false);
            Assert.Equal(Player.MAX_HP, Singleton.Player.HP);

            // With it true, half the damage is taken, 10 of 20.
            player.TryToShotPlayer(20f, Vector3.forward * 10f, true);
            Assert.Equal(Player.MAX_HP - 10f, Singleton.Player.HP, 3);
            // One frame lets the HUD redraw; the 10 points lost show as a tenth off the bar.
            EngineLoop.Frame();
            Assert.Equal(fullHealthBar * 0.9f, healthBar.width, 3);

            Armor armor = Singleton.Player.GetComponent<ArmorManager>().GetArmorById("1");
            Singleton.Player.CurrArmor = armor;
            int uses = armor.UsesCount;
            PackedSprite armorBar = Utils.FindComponent<PackedSprite>(World.HUD.transform, "ArmorBar", true);
            float fullArmorBar = armorBar.width;
            Assert.True(fullArmorBar > 0f);
            player.TryToShotPlayer(20f, Vector3.forward * 10f, true);
            // Armor takes its resist share of the halved 10: a resist of 30 leaves 7 to be taken,
            // so HP falls to MAX_HP - 17.
            Assert.Equal(Player.MAX_HP - 10f - 10f * (1f - armor.Resist / 100f), Singleton.Player.HP, 3);
            Assert.Equal(uses - 1, armor.UsesCount);
            // The armor bar scales with the uses left: 5 uses dropping to 4 leave four fifths of
            // the width.
            Assert.Equal(fullArmorBar * (uses - 1) / uses, armorBar.width, 3);

            player.TryToShotPlayer(1000f, Vector3.forward * 10f, true);
            // An overwhelming hit stops HP at 0.
            Assert.Equal(0f, Singleton.Player.HP);
        }

        // A tap on a cover's tag runs the player there, but not while shooting.
        [Fact]
        public void CoverRunReachesTheChosenCoverButNotWhileShooting()
        {
            Play();
            PlayerController player = World.PlayerController;
            PlayerPoint cover = World.PlayerPointsController.GetPointWithName("Cover_1a");
            // The cover must start reachable, or the refusal checked below would prove nothing.
            Assert.Equal(PlayerPoint.EReachableType.Reachable, cover.ReachableType);

            Send(Button("FireButton"), POINTER_INFO.INPUT_EVENT.PRESS);
            RunSeconds(0.5f);
            Tap(cover.transform.position);
            // While the Fire button is held, the tap starts no run.
            Assert.False(player.IsMoving);
            Send(Button("FireButton"), POINTER_INFO.INPUT_EVENT.RELEASE);
            // After the release, one second passes before the second tap is accepted.
            RunSeconds(1f);

            Tap(cover.transform.position);
            RunSeconds(5f);
            Assert.Same(cover, player.CurrentPlayerPoint);
            // The run ends exactly on the point's position, not merely near it.
            Assert.Equal(cover.transform.position, player.transform.position);
            Assert.True(player.IsInCover());
        }

        [Fact]
        public void AnUnreachableCoverRefusesItsTag()
        {
            Play();
            PlayerPoint cover = World.PlayerPointsController.GetPointWithName("Cover_1a");
            // The same cover is forced unreachable, so the tap must leave the player at the spawn
            // point.
            cover.ReachableType = PlayerPoint.EReachableType.Unreachable;
            Tap(cover.transform.position);
            RunSeconds(2f);
            Assert.Equal("PlayerSpawn", World.PlayerController.CurrentPlayerPoint.name);
            Assert.False(World.PlayerController.IsMoving);
        }

        [Fact]
        public void TheCrosshairTurnsRedOnAnEnemyOutOfRangeAndWhiteAgainOnOneInRange()
        {
            Play();
            Aim();
            PackedSprite left = Utils.FindComponent<PackedSprite>(UnityEngine.Object.FindObjectOfType<HUD_Crosshair>().transform, "Left");
            // Placing the enemy 10 units beyond the weapon's range must turn the crosshair's Left
            // sprite red.
            Unit unit = EnemyAhead(World.PlayerController.ActiveWeapon.Range + 10f);
            RunSeconds(0.2f);
            Assert.Equal(Color.red, left.Color);

            // Moved to 8 units, inside range, the same enemy turns it white again.
            OnLine(unit, 8f);
            RunSeconds(0.2f);
            Assert.Equal(Color.white, left.Color);
        }

        [Fact]
        public void FireButtonSpendsTheClipEndsPeaceTimeAndAnEmptyClipReloadsItself()
        {
            Play();
            Weapon weapon = World.PlayerController.ActiveWeapon;
            // The mission starts in peace time; the unsilenced shots below end it.
            Assert.True(World.PeaceTime);

            Fire(1f);
            Assert.True(World.PlayerController.InFirstPersonView);
            // One second of fire spends at least 5 rounds and leaves at least 15.
            Assert.InRange(weapon.BulletsRemain, 15, weapon.ClipSize - 5);
            // Every bullet gone from the clip counts as one mission shot.
            Assert.Equal(weapon.ClipSize - weapon.BulletsRemain, Singleton.Stats.ShotsCountInMission);
            Assert.False(World.PeaceTime);

            Fire(3f);
            // Three more seconds empty the clip, and reloading starts without a button press.
            Assert.True(weapon.IsReloading);
            RunSeconds(4f);
            // Four seconds are enough for the reload to refill the clip.
            Assert.Equal(weapon.ClipSize, weapon.BulletsRemain);
        }

        // A single shot through the head takes the head-shot share more than one through the chest; a shot that crosses no one is a miss.
        [Fact]
        public void AShotThroughTheHeadHurtsMoreThanOneThroughTheChest()
        {
            Play();
            Aim();
            Unit chest = EnemyAhead(8f);
            Fire(0.05f);
            Assert.Equal(1, Singleton.Stats.ShotsCountInMission);
            Assert.Equal(0, Singleton.Stats.MissesCountInMission);
            // The single chest hit wounds but does not kill.
            Assert.InRange(chest.HealthNormalized(), 0.01f, 0.99f);
            RunSeconds(1f);

            // Moving the first enemy 5 units aside takes it off the line before the second one,
            // picked with index 1, is brought on by its head.
            chest.transform.position += Vector3.right * 5f;
            Unit head = EnemyAhead(8f, true, 1);
            Fire(0.05f);
            // Loss in HP points is the missing fraction times max HP: 0.8 health of 100 gives 20,
            // so a HeadShotCoef of 2 requires the head target to have lost 40.
            float chestLoss = (1f - chest.HealthNormalized()) * chest.GetProp().HP;
            Assert.Equal(Singleton.CommonConfig.HeadShotCoef * chestLoss, (1f - head.HealthNormalized()) * head.GetProp().HP, 2);
            RunSeconds(1f);

            foreach (Unit unit in World.EnemiesManager.LiveUnits)
            {
                // With every enemy 50 units to the right, the third shot meets no one.
                unit.transform.position += Vector3.right * 50f;
            }
            Fire(0.05f);
            Assert.Equal(3, Singleton.Stats.ShotsCountInMission);
            // Three shots in all, and only the last one counts as a miss.
            Assert.Equal(1, Singleton.Stats.MissesCountInMission);
        }

        // Stepping out of cover, the first-person camera turns to what the cover view's centre ray finds.
        [Fact]
        public void TheFirstPersonCameraLooksAtTheEnemyTheCoverViewCentres()
        {
            Play();
            // The enemy is placed while the player is still in cover, before Aim turns the view.
            Unit enemy = EnemyAhead(12f);
            Vector3 chest = enemy.GetBody().ChestPosition;
            Aim();
            Transform camera = Camera.main.transform;
            // The camera must point within 1 degree of the enemy's chest.
            Assert.InRange(Vector3.Angle(camera.forward, chest - camera.position), 0f, 1f);
        }

        // A drag on the screen turns the aim by its length in its direction, and no further than the point's bound (120 degrees).
        [Fact]
        public void ADragTurnsTheAimALittleAndALongOneStopsAtTheBound()
        {
            Play();
            Aim();
            // Maps the 0 to 360 yaw into -180 to 180: 350 becomes (530 % 360) - 180 = -10.
            Func<float> yaw = () => (Camera.main.transform.rotation.eulerAngles.y + 180f) % 360f - 180f;
            float start = yaw();
            Drag(10f, 1);
            // A 10-pixel drag turns the aim by at least 0.5 and at most 10 degrees.
            Assert.InRange(yaw() - start, 0.5f, 10f);
            float right = yaw();
            Drag(-5f, 1);
            Assert.InRange(right - yaw(), 0.2f, 5f);

            // 2000 pixels over 40 frames is 50 per frame, far past the bound.
            Drag(2000f, 40);
            Assert.Equal(120f, yaw(), 1);
            Drag(-10f, 1);
            // From the bound, a reverse drag moves the aim back at once.
            Assert.InRange(120f - yaw(), 0.5f, 10f);
        }

        // A finger pressed on the screen and moved `dx` (and `dy`) pixels over `frames` frames, then lifted; the UI manager sends its events every frame.
        internal static void Drag(float dx, int frames, float dy = 0f)
        {
            POINTER_INFO ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS, targetObj = World.HUD.FullScreenButton, devicePos = new Vector3(400f, 300f, 0f) };
            // origPos is set to the press point, so the drag is measured from where the finger
            // went down.
            ptr.origPos = ptr.devicePos;
            World.HUD.Manager.SendPointer(ptr);
            // One frame passes between the press and the first drag event.
            EngineLoop.Frame();
            ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
            // The move is split evenly per frame: dx 2000 over 40 frames gives 50 per event.
            ptr.inputDelta = new Vector3(dx / frames, dy / frames, 0f);
            for (int i = 0; i < frames; i++)
            {
                // The position advances by the same delta that is reported, so the two stay
                // consistent.
                ptr.devicePos += ptr.inputDelta;
                World.HUD.Manager.SendPointer(ptr);
                EngineLoop.Frame();
            }
            ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
            World.HUD.Manager.SendPointer(ptr);
            RunSeconds(0.2f);
        }

        [Fact]
        public void AmmoPanelRefusesAFullClipRefillsAnOpenOneAndBlocksTheWeaponSwitch()
        {
            Play();
            Aim();
            Weapon weapon = World.PlayerController.ActiveWeapon;
            // With a full clip the panel starts no reload.
            Button("AmmoPanel").Press();
            Assert.False(weapon.IsReloading);

            Fire(0.5f);
            Button("AmmoPanel").Press();
            // After half a second of fire the clip is open, so the panel starts reloading.
            Assert.True(World.PlayerController.Reloading);
            // The switch pressed during the reload is ignored; after it ends the same weapon is
            // held with a full clip.
            Button("SwitchWeaponButton").Press();
            RunSeconds(4f);
            Assert.Same(weapon, World.PlayerController.ActiveWeapon);
            Assert.Equal(weapon.ClipSize, weapon.BulletsRemain);

            Weapon rifle = Singleton.WeaponManager.GetWeaponById(16);
            // Magazine 5 sets weapon 16's clip to 11 and fills it, and stores the choice, with -1
            // read back only if nothing was stored.
            rifle.SetMagazine(5);
            Assert.Equal(11, rifle.ClipSize);
            Assert.Equal(11, rifle.BulletsRemain);
            Assert.Equal(5, StorageHelper.ReadInt("Weapon16.CurrentMagazineId", -1));
        }

        [Fact]
        public void ZoomButtonZoomsInAndOutAndNoShotHurtsWhileZooming()
        {
            Play();
            Aim();
            Weapon weapon = World.PlayerController.ActiveWeapon;
            Button("ZoomButton").Press();
            Assert.True(weapon.IsZooming);
            // A shot taken while zooming leaves HP at max.
            World.PlayerController.TryToShotPlayer(20f, Vector3.forward * 10f, true);
            Assert.Equal(Player.MAX_HP, Singleton.Player.HP);
            ZoomedToThenBack(weapon, 45f);
        }

        // The zoom pressed a second ago: the camera holds `fov` until the zoom button turns it back to the default 60.
        static void ZoomedToThenBack(Weapon weapon, float fov)
        {
            // The caller pressed zoom just before, so one more second lets the zoom finish.
            RunSeconds(1f);
            Assert.True(weapon.Zoomed);
            Assert.Equal(fov, Camera.main.fieldOfView);
            Button("ZoomButton").Press();
            RunSeconds(1f);
            Assert.False(weapon.Zoomed);
            Assert.Equal(60f, Camera.main.fieldOfView);
        }

        [Fact]
        public void ARedDotScopeStretchesTheRangeAndZoomsTheCameraToItsFov()
        {
            Play();
            Weapon weapon = World.PlayerController.ActiveWeapon;
            // Scope 2 lengthens the range by 5 percent, rounded: 60 * 1.05 gives 63, and the scope
            // id is stored per weapon.
            Assert.True(weapon.IsScopeAviable(2));
            weapon.SetScope(2);
            Assert.Equal(Mathf.RoundToInt(60 * 1.05f), weapon.Range);
            Assert.Equal(2, StorageHelper.ReadInt("Weapon" + weapon.Id + ".CurrentScopeId", -1));
            Assert.True(weapon.IsLaserScope);
            Aim();
            Button("ZoomButton").Press();
            // This scope zooms to a field of view of 40 instead of the 45 seen without it.
            ZoomedToThenBack(weapon, 40f);
        }

        // An auto-aim scope marks the enemy the crosshair ray finds, and the shot goes to that enemy's chest.
        [Fact]
        public void AnAutoAimScopeMarksTheEnemyOnTheCrosshairAndTheShotFindsIt()
        {
            Play("c1_m2", 17);
            Weapon rifle = Singleton.Player.PrimaryWeapon;
            // Scope 12 is fitted on weapon 17, the primary weapon chosen through Play.
            rifle.SetScope(12);
            Aim();
            int tagged = World.HUD.UnitTags.transform.childCount;
            Unit enemy = EnemyAhead(20f);
            RunSeconds(0.2f);
            Assert.Same(enemy, World.Instance.AutoAimUnit);
            // Marking the enemy adds two tags to the HUD, not one.
            Assert.Equal(tagged + 2, World.HUD.UnitTags.transform.childCount);

            Button("ZoomButton").Press();
            RunSeconds(1f);
            Fire(0.1f);
            Assert.True(enemy.GetRole().GetRelativeHP() < 1f);
            // The zoomed shot hurts the marked enemy and counts no miss.
            Assert.Equal(0, Singleton.Stats.MissesCountInMission);
        }

        [Fact]
        public void AGaussShotHitsTheEnemyNearTheShotLineOnly()
        {
            Play("c1_m2", 25);
            Weapon gauss = Singleton.Player.PrimaryWeapon;
            // Weapon 25 is of type CHAIN and is the active weapon from the start.
            Assert.Equal(Weapon.EType.CHAIN, gauss.Type);
            Assert.Same(gauss, World.PlayerController.ActiveWeapon);
            Aim();
            Transform camera = Camera.main.transform;
            Unit[] enemies = World.EnemiesManager.LiveUnits.Take(2).ToArray();
            for (int i = 0; i < 2; i++)
            {
                // Both chests sit 10 units ahead; the second is 3 units to the right of the line.
                Vector3 spot = camera.position + camera.forward * 10f + camera.right * (i * 3f);
                enemies[i].transform.position += spot - enemies[i].GetBody().ChestPosition;
            }

            Fire(0.1f);
            Assert.True(enemies[0].GetRole().GetRelativeHP() < 1f);
            // Only the enemy on the line is hurt; the one 3 units off keeps full HP.
            Assert.Equal(1f, enemies[1].GetRole().GetRelativeHP());
            Assert.Equal(0, Singleton.Stats.MissesCountInMission);
        }

        // The rocket flies by its rigidbody, blows up on the enemy it meets and hurts those around; one that meets only the ground is a miss.
        [Fact]
        public void TheGrenadeLauncherFiresOneRocketThatBlowsUpOnTheEnemyItMeets()
        {
            Play("c1_m2", 26);
            Weapon launcher = Singleton.Player.PrimaryWeapon;
            Assert.True(launcher.IsGrenade);
            Aim();
            Unit enemy = EnemyAhead(8f);
            Send(Button("FireButton"), POINTER_INFO.INPUT_EVENT.PRESS);
            // Press and release one frame apart fire exactly one rocket.
            EngineLoop.Frame();
            Send(Button("FireButton"), POINTER_INFO.INPUT_EVENT.RELEASE);
            Assert.Equal(launcher.ClipSize - 1, launcher.BulletsRemain);
            Assert.Equal(1, Singleton.Stats.ShotsCountInMission);
            GameObject rocket = ((GrenadeBehaviour)UnityEngine.Object.FindObjectOfType(typeof(GrenadeBehaviour))).gameObject;
            Vector3 from = rocket.transform.position;
            EngineLoop.Frame();
            // Over one frame the rocket moves forward by velocity times frame step: 20 times 0.02
            // gives 0.4, checked to one decimal.
            Assert.Equal(RocketGrenade.DEFAULT_VELOCITY * EngineLoop.FrameStep, Vector3.Dot(rocket.transform.position - from, Camera.main.transform.forward), 1);

            RunSeconds(1f);
            Assert.False(rocket.active);
            // The spent rocket is kept inactive under World.Grenades rather than being destroyed.
            Assert.Same(World.Grenades.transform, rocket.transform.parent);
            Assert.True(enemy.GetRole().GetRelativeHP() < 1f);
            Assert.Equal(0, Singleton.Stats.MissesCountInMission);

            // All units, not only the live ones, move 50 units aside, so the second rocket meets
            // only the ground.
            foreach (Unit unit in World.EnemiesManager.Units)
            {
                unit.transform.position += Vector3.right * 50f;
            }
            Fire(0.1f);
            RunSeconds(2f);
            Assert.Equal(2, Singleton.Stats.ShotsCountInMission);
            Assert.Equal(1, Singleton.Stats.MissesCountInMission);
            // FindObjectOfType skips inactive objects, so after the blast no active rocket is left
            // to find.
            Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(GrenadeBehaviour)));
        }

        [Fact]
        public void SilencedShotsKeepPeaceTime()
        {
            Play();
            // Silencer 1 is fitted before firing.
            World.PlayerController.ActiveWeapon.SetSilencer(1);
            Assert.True(World.PlayerController.ActiveWeapon.IsSilencerAttached);
            Fire(0.5f);
            Assert.True(Singleton.Stats.ShotsCountInMission > 0);
            // Shots were fired, yet peace time holds, unlike in the unsilenced test.
            Assert.True(World.PeaceTime);
        }

        [Fact]
        public void SwitchWeaponButtonTakesTheSecondaryWeaponAndBack()
        {
            Play();
            Button("SwitchWeaponButton").Press();
            RunSeconds(1f);
            Assert.Same(Singleton.Player.SecondaryWeapon, World.PlayerController.ActiveWeapon);
            Button("SwitchWeaponButton").Press();
            RunSeconds(1f);
            Assert.Same(Singleton.Player.PrimaryWeapon, World.PlayerController.ActiveWeapon);
        }

        // A switch pressed while zoomed zooms out first, then switches; a zoom pressed while the new weapon is drawn is ignored.
        [Fact]
        public void ASwitchWhileZoomedZoomsOutThenSwitchesAndHoldsTheZoomUntilTheWeaponIsDrawn()
        {
            Play();
            Aim();
            Button("ZoomButton").Press();
            RunSeconds(1f);
            Button("SwitchWeaponButton").Press();
            // Zooming out first makes the switch time vary, so frames are run until the swap
            // happens, up to 300.
            for (int frame = 0; frame < 300 && World.PlayerController.ActiveWeapon != Singleton.Player.SecondaryWeapon; frame++)
            {
                EngineLoop.Frame();
            }
            Assert.Same(Singleton.Player.SecondaryWeapon, World.PlayerController.ActiveWeapon);
            Button("ZoomButton").Press();
            // A zoom pressed straight after the switch starts nothing.
            Assert.False(World.PlayerController.ActiveWeapon.IsZooming);
        }

        // The knife button opens knife mode only with an enemy in sight; its kill button on that enemy throws the knife.
        [Fact]
        public void AThrownKnifeKillsTheEnemyAndItsXpLabelFlies()
        {
            Play();
            PlayerController player = World.PlayerController;
            // Two knives are given, so one is left after the throw.
            Singleton.Player.ThrowingKnivesAmount = 2;
            Button("ThrowingKnivesButton").Press();
            RunSeconds(0.5f);
            // With no enemy in sight the button does not open knife mode.
            Assert.False(player.IsInKnifeMode);

            Unit enemy = EnemyAhead(10f);
            RunSeconds(0.2f);
            // With one enemy in sight, exactly one knife attack button position is offered.
            Assert.Single(World.Instance.KnifeAttackButtonsPos);
            Button("ThrowingKnivesButton").Press();
            RunSeconds(1f);
            Assert.True(player.IsInKnifeMode);
            Send(KillButton("KnifeKillButton"), POINTER_INFO.INPUT_EVENT.PRESS);
            // The knife is spent on the press, before it flies.
            Assert.Equal(1, Singleton.Player.ThrowingKnivesAmount);
            RunSeconds(3f);
            Assert.True(enemy.IsNeutralized());
            SpriteText label = World.HUD.UnitTags.GetComponentsInChildren<SpriteText>(true).First(t => t.transform.parent.name.StartsWith("XPSymbolTag"));
            // The XP label reads "+" followed by the unit's XpReward and " XP".
            Assert.Equal("+" + enemy.GetProp().XpReward + " XP", label.Text);
        }

        // The frag's kill button on an enemy in sight throws it; it flies by its rigidbody and blows where it lies after its delay.
        [Fact]
        public void AFragIsSpentAndEndsPeaceAndAFlashbangStunsTheEnemies()
        {
            Play();
            PlayerController player = World.PlayerController;
            Assert.Equal("1", Singleton.Player.CurrentGrenade.ID);
            // Adding 2 minus the current count leaves exactly two frags.
            Singleton.Player.AddGrenades("1", 2 - Singleton.Player.GetCurrentGrenadesCount());
            Unit enemy = EnemyAhead(10f);
            RunSeconds(0.2f);
            Button("GrenadeButton").Press();
            RunSeconds(1f);
            Assert.True(player.IsInGrenadeMode);
            Send(KillButton("GrenadeKillButton"), POINTER_INFO.INPUT_EVENT.PRESS);
            Assert.Equal(1, Singleton.Player.GetCurrentGrenadesCount());
            RunSeconds(4f);
            Assert.False(World.PeaceTime);
            Assert.True(enemy.IsNeutralized());

            Singleton.Player.AddGrenades("0", 1);
            // A single flashbang, id "0", is added and made the current grenade.
            Singleton.Player.CurrentGrenade = Singleton.GrenadesManager.GetGrenadeTypeByID("0");
            Button("GrenadeButton").Press();
            bool stunned = false;
            for (int frame = 0; frame < 150 && !stunned; frame++)
            {
                EngineLoop.Frame();
                // Polls up to 150 frames until every live enemy runs a StunExecutor; All is also
                // true when no enemy is alive.
                stunned = World.EnemiesManager.LiveUnits.All(u => u.GetMind().HasExecutorWithName("StunExecutor"));
            }
            Assert.True(stunned);
            Assert.True(World.PlayerController.IsPlayerStunned);
            // Once the only flashbang is thrown, the current grenade is frag "1" again.
            Assert.Equal("1", Singleton.Player.CurrentGrenade.ID);
            RunSeconds(5f);
            Assert.True(World.PlayerController.IsPlayerStunned);
            RunSeconds(1.5f);
            // The player's own stun outlasts 5 seconds and ends within 6.5.
            Assert.False(World.PlayerController.IsPlayerStunned);
        }

        [Fact]
        public void MeleeKillInTheSafeZoneKillsAndRewardsAndAMissHurtsThePlayer()
        {
            Play();
            PlayerController player = World.PlayerController;
            HUD_MeleeKill ring = World.HUD.GetComponentInChildren<HUD_MeleeKill>();
            // The ring's private _angle is read through reflection, because the safe zone is
            // judged against it.
            System.Reflection.FieldInfo angle = typeof(HUD_MeleeKill).GetField("_angle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Func<bool> inZone = () => (float)angle.GetValue(ring) >= ring.CurrentModeParams.MinAngle && (float)angle.GetValue(ring) <= ring.CurrentModeParams.MaxAngle;

            Unit enemy = EnemyAhead(3f);
            RunSeconds(0.2f);
            Assert.True(World.Instance.MeleeKillButtonVisible);
            // Frames are run until the angle enters the zone, up to 300.
            for (int frame = 0; frame < 300 && !inZone(); frame++)
            {
                EngineLoop.Frame();
            }
            int softCurrency = Singleton.Player.SoftCurrency;
            Button("MeleeKillButton").Press();
            Assert.True(player.MeleeKillInProgress);
            // Firing stays locked while the melee kill plays and is unlocked again afterwards.
            Assert.True(World.HUD.isButtonLocked("FireButton"));
            RunSeconds(4f);
            Assert.True(enemy.IsNeutralized());
            // The reward label shows "+" and the soft currency gained from the kill.
            Assert.Equal("+" + (Singleton.Player.SoftCurrency - softCurrency), Utils.FindComponent<SpriteText>(World.HUD.GetComponentInChildren<HUD_MeleeKillReward>(true).transform, "SCValue").Text);
            Assert.False(World.HUD.isButtonLocked("FireButton"));

            EnemyAhead(3f);
            RunSeconds(0.2f);
            // Here frames are run until the angle leaves the zone, so the press fails.
            for (int frame = 0; frame < 300 && inZone(); frame++)
            {
                EngineLoop.Frame();
            }
            Button("MeleeKillButton").Press();
            Assert.True(player.MeleeFailInProgress);
            RunSeconds(5f);
            // A failed melee costs exactly MeleeFailPlayerDamage HP.
            Assert.Equal(Player.MAX_HP - Singleton.CommonConfig.MeleeFailPlayerDamage, Singleton.Player.HP, 3);
        }

        // Each enemy of c1_m2 shot as it appears; only the kill that ends the mission gets the bullet camera, then the WIN.
        [Fact]
        public void KillingEachEnemyAsItAppearsLeavesTheBulletCameraToTheLastAndWins()
        {
            Play();
            // Each pass either steps out of cover, shoots the next enemy through the head, or
            // waits for spawns, up to 600 passes or until the bullet camera starts.
            for (int i = 0; i < 600 && !World.IsBulletCameraActive(); i++)
            {
                if (!World.PlayerController.InFirstPersonView)
                {
                    Button("SwitchCoverButton").Press();
                    RunSeconds(1f);
                }
                else if (World.EnemiesManager.LiveUnits.Count > 0)
                {
                    EnemyAhead(10f, true);
                    Fire(0.1f);
                }
                else
                {
                    RunSeconds(0.2f);
                }
            }
            Assert.True(World.IsBulletCameraActive());
            // When the bullet camera starts, no enemy is left to spawn.
            Assert.True(World.EnemiesManager.IsSpawnQueueEmpty());
            RunSeconds(10f);
            // Ten seconds later the mission records a WIN.
            Assert.Equal(ObjectiveResult.WIN, Singleton.MissionManager.LastMissionObjectiveResult);
        }

        // Mission "1": the first (stealth) wave killed in peace time brings the target's special wave; the target is then shot with
        // the gauss gun of Weapons.xml (its shot reaches units near the line without a physics ray). Its Sight Lines tutorial keeps the
        // other buttons locked until the switch button is tapped (twice here, back to the gauss gun).
        [Fact]
        public void ShootingTheAssassinateTargetStartsTheBulletCameraThatSlowsTimeShieldsThePlayerAndFinishesIt()
        {
            Play("1", 25);
            // The live list is copied with ToArray, so units dropping out of it as they die do not
            // disturb the loop.
            foreach (Unit unit in World.EnemiesManager.LiveUnits.ToArray())
            {
                unit.OnHit(new HitParams { Damage = 100000 });
            }
            Unit target = null;
            // The target unit appears only after the first wave dies, so frames are run until it
            // exists, up to 300.
            for (int frame = 0; frame < 300 && target == null; frame++)
            {
                EngineLoop.Frame();
                target = Singleton.Objective.GetTargetUnit();
            }
            Assert.NotNull(target);
            for (int i = 0; i < 2; i++)
            {
                Button("SwitchWeaponButton").Press();
                RunSeconds(2f);
            }
            Aim();
            Transform camera = Camera.main.transform;
            // The target gets the same shift OnLine applies, without the rotation reset.
            target.transform.position += camera.position + camera.forward * 10f - target.GetBody().ChestPosition;

            Send(Button("FireButton"), POINTER_INFO.INPUT_EVENT.PRESS);
            // Fire is held until the bullet camera starts, up to 30 frames.
            for (int frame = 0; frame < 30 && !World.IsBulletCameraActive(); frame++)
            {
                EngineLoop.Frame();
            }
            Send(Button("FireButton"), POINTER_INFO.INPUT_EVENT.RELEASE);
            Assert.True(World.IsBulletCameraActive());
            Assert.True(World.PlayerInputLocked);
            // The bullet camera slows time to 0.01.
            Assert.Equal(0.01f, Time.timeScale, 3);
            World.PlayerController.TryToShotPlayer(20f, Vector3.forward * 10f, true);
            // A shot taken during the bullet camera does not hurt the player.
            Assert.Equal(Player.MAX_HP, Singleton.Player.HP);

            // Time runs at 0.01, so up to 3000 frames are allowed for the bullet to finish the
            // target.
            for (int frame = 0; frame < 3000 && !target.IsNeutralized(); frame++)
            {
                EngineLoop.Frame();
            }
            Assert.True(target.IsNeutralized());
            RunSeconds(8f);
            Assert.Equal(ObjectiveResult.WIN, Singleton.MissionManager.LastMissionObjectiveResult);
        }
    }
}
