/*
 * Drives the game through boot, the main menu and missions inside the engine test host, checking
 * boot popups, the save store, popup windows, the menu background, music and sound, downloaded
 * configs, pause windows and in-mission voices. The constructor resets the static state that tests
 * share, so every test starts from the saved file with no forced update and no simulated content
 * failure. Tests then use the inherited BootToMenu or StartMission and advance time with
 * EngineLoop.Frame or RunSeconds. The small static helpers find scene objects by name to press
 * buttons and read texts, sprites and playing clips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.AssetMapping;
using Zenmetor.DynamicContentPipeline;
using Zenmetor.Localization;

namespace ContractKiller.Tests
{
    public class StartJobsTests : EngineTest
    {
        /// <summary>
        /// Save data, the forced-update state and the simulated content failure are static, so they
        /// are reset before each test or values left by the previous test would change its result.
        /// </summary>
        public StartJobsTests()
        {
            // Reloads the cached save from disk, dropping any writes a previous test kept only in
            // memory.
            StorageManagerCached.Reload();
            ForcedUpdate.State = ForcedUpdateState.None;
            DynamicContent.SimulatedFailure = "";
        }

        /// <summary>
        /// Throws a NullReferenceException if no object named BootPopup exists, which also fails
        /// the test.
        /// </summary>
        static Popup BootPopup()
        {
            return GameObject.Find("BootPopup").GetComponent<Popup>();
        }

        static SpriteText Text(string objectName)
        {
            return GameObject.Find(objectName).GetComponent<SpriteText>();
        }

        /// <summary>
        /// The extra frame lets the button's handlers and any popup or scene change they start run
        /// before the caller asserts.
        /// </summary>
        static void Press(string objectName)
        {
            GameObject.Find(objectName).GetComponent<UIButton>().Press();
            EngineLoop.Frame();
        }

        [Fact]
        public void ContentFailureShowsNoSpaceOrConnectionPopupAndClosingItRetriesTheBoot()
        {
            // A "nospace" failure from the content download should stop the boot; BootToMenu
            // returning false means the menu was not reached.
            DynamicContent.SimulatedFailure = "nospace";
            Assert.False(BootToMenu());
            Assert.Equal("NO SPACE", Text("TitleText").Text);
            // The error popup has no close button, so the only way out is OK, which retries the
            // boot.
            Assert.Null(GameObject.Find("CloseButton"));

            DynamicContent.SimulatedFailure = "";
            // Clearing the failure while the network is unreachable makes the retry fail again
            // with a different popup, while the game stays on the Boot scene.
            Application.internetReachability = NetworkReachability.NotReachable;
            Press("OKButton");
            RunSeconds(0.5f);
            Assert.Equal("Boot", Application.loadedLevelName);
            Assert.Equal("INTERNET CONNECTION IS LOST", Text("TitleText").Text);

            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Press("OKButton");
            // Polls for up to 60 frames so a boot that never reaches the menu fails the assertion
            // below instead of hanging the test.
            for (int frame = 0; frame < 60 && Application.loadedLevelName != "GUI"; frame++)
            {
                EngineLoop.Frame();
            }
            Assert.Equal("GUI", Application.loadedLevelName);
            // Reaching the GUI scene is expected to also create the game's singletons.
            Assert.True(Singleton.Created);
        }

        [Fact]
        public void ObsoleteVersionStopsTheBootBehindAPopupThatOnlyOpensTheStore()
        {
            // Obsolete is the hard block: the popup cannot be closed and OK only opens the store
            // address.
            ForcedUpdate.State = ForcedUpdateState.Obsolete;
            Assert.False(BootToMenu());
            Assert.Equal("NEW UPDATE AVAILABLE!", Text("TitleText").Text);
            Assert.Null(GameObject.Find("CloseButton"));

            Press("OKButton");
            // After a second the game must still be on Boot with no singletons, so pressing OK
            // does not go on into the game.
            RunSeconds(1f);
            Assert.Equal(ForcedUpdate.GetUpdateURL(), EngineLoop.LastOpenedUrl);
            Assert.Equal("Boot", Application.loadedLevelName);
            Assert.False(Singleton.Created);
        }

        [Fact]
        public void DeprecatedVersionRemindsFirstThenAfterThreeAndFourDaysAndNeverAfterThreeRejections()
        {
            // Deprecated is the soft case: the popup has both OK, which opens the store, and
            // Close, which lets the boot go on.
            ForcedUpdate.State = ForcedUpdateState.Deprecated;
            Assert.False(BootToMenu());
            Assert.Equal("UPDATE", Text("Caption").Text);
            Press("OKButton");
            Assert.Equal(ForcedUpdate.GetUpdateURL(), EngineLoop.LastOpenedUrl);
            Assert.Equal("Boot", Application.loadedLevelName);

            // Closing counts one rejection and stores the time of the reminder, so both must
            // survive a reload of the save from disk.
            Press("CloseButton");
            Assert.True(BootToMenu());
            Assert.Equal(1, StorageHelper.ReadInt("DeprecatedUpdate.NumRemindsRejected"));
            StorageManagerCached.Reload();
            Assert.Equal(1, StorageHelper.ReadInt("DeprecatedUpdate.NumRemindsRejected"));
            // The stored reminder date must fall within the last minute, meaning it was written by
            // this boot.
            Assert.True(StorageHelper.ReadXml<DateTime?>("DeprecatedUpdate.LastRemindDate") > DateTime.Now.AddMinutes(-1));

            // Each tuple is (rejections so far, days since the last reminder, reminder expected).
            // With 1 rejection 3 days are enough; with 2 rejections 3 days are too few; with 3
            // rejections even 30 days bring no reminder.
            foreach (var (rejected, daysAgo, reminds) in new[] { (1, 3, true), (2, 3, false), (3, 30, false) })
            {
                // Resets the engine so each case boots from scratch with only the two stored
                // values changed.
                EngineLoop.Reset();
                StorageManagerCached.Write("DeprecatedUpdate.NumRemindsRejected", rejected);
                // Subtracting one more minute puts the last reminder just past the whole-day mark,
                // so "3 days ago" is not missed by seconds.
                StorageManagerCached.Write("DeprecatedUpdate.LastRemindDate", (DateTime?)DateTime.Now.AddDays(-daysAgo).AddMinutes(-1));
                // A reminder stops the boot behind its popup, so BootToMenu returns false exactly
                // when a reminder is expected.
                Assert.True(BootToMenu() != reminds, rejected + " rejections, " + daysAgo + " days");
            }
        }

        [Fact]
        public void TheLocalizationGroupFallsBackToEnglish()
        {
            // An unknown locale should make the asset mapping load the English localization group
            // and no group named after that locale.
            Strings.Locale = "xx";
            try
            {
                Assert.True(BootToMenu());
                Assert.True(ExternalComponents.IsAssetMappingInitialized);
                Assert.Contains(AssetMapper.Instance.Groups, g => g.AssetPath == "Assets/Localization/en.asset");
                Assert.DoesNotContain(AssetMapper.Instance.Groups, g => g.AssetPath.Contains("xx"));
            }
            finally
            {
                // Restores the locale even when an assertion fails, because the locale is static
                // and would leak into later tests.
                Strings.Locale = "en";
            }
        }

        [Fact]
        public void SaveKeepsWritesInMemoryUntilAFlushAndReadsThemBackFromTheFile()
        {
            string save = Path.Combine(Application.persistentDataPath, StorageManagerCached.SAVE_FILENAME);
            // Starts with no save file on disk so the assertion below shows that WriteCached alone
            // does not create one.
            File.Delete(save);
            StorageManagerCached.Reload();
            StorageManagerCached.WriteCached("Test.Cached", 5);
            Assert.False(File.Exists(save));

            // Write also flushes, so after it the file holds both the cached value and the list,
            // which the reload then reads back.
            StorageManagerCached.Write("Test.List", new List<string> { "a", "b" });
            StorageManagerCached.Reload();
            Assert.Equal(5, StorageHelper.ReadInt("Test.Cached"));
            Assert.Equal(new List<string> { "a", "b" }, StorageHelper.ReadXml<List<string>>("Test.List"));
            // A missing key returns the default passed in.
            Assert.Equal(7, StorageHelper.ReadInt("Test.Missing", 7));
            // Reads the raw file as a string dictionary to check the version entry written into
            // the saved data.
            Assert.Equal("0.1.0", ((XmlDictionary<string, string>)StorageManager.ReadXmlFromLocation(save, typeof(XmlDictionary<string, string>)))["save_file_version"]);
            // The in-memory byte image must match the file byte for byte, so what was flushed is
            // exactly what is held in memory.
            Assert.Equal(File.ReadAllBytes(save), StorageManagerCached.getByteArray());
        }

        [Fact]
        public void SaveThatCannotBeWrittenRaisesTheSaveErrorAlert()
        {
            // A regular file used as the persistent data path makes any save under it fail, since
            // a file cannot contain other files.
            string blocker = Path.Combine(Path.GetTempPath(), "ck2-blocker-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(blocker, "");
            EngineLoop.PersistentDataPath = blocker;
            // Counts earlier alerts so the test checks only the one this failed write raises.
            int alerts = AJavaTools.UI.Alerts.Count;

            StorageManagerCached.Write("Test.Value", 1);

            Assert.Equal(alerts + 1, AJavaTools.UI.Alerts.Count);
            Assert.Equal("Save Error", AJavaTools.UI.Alerts[alerts].Title);
            // The alert text must contain the support address shown here.
            Assert.Contains("http://support.example/support", AJavaTools.UI.Alerts[alerts].Message);
            File.Delete(blocker);
        }

        [Fact]
        public void CloudButtonOfTheGooglePlayPopupReportsThatCloudSaveIsUnsupported()
        {
            StorageManagerCached.Write("DONATES_AllDonates", "gift_1*medkit_gift*0"); // a returning player already told of the gift
            Assert.True(BootToMenu());
            // Lets the menu settle and records the analytics event count so only events from the
            // presses below are searched.
            RunSeconds(0.1f);
            int events = Zenmetor.Kontagent.Kontagent.Events.Count;

            Press("GPO");
            Press("CButton");
            RunSeconds(0.2f);

            // Only the events added after the presses are examined; the button press must be
            // logged with these two fields.
            Assert.Contains(Zenmetor.Kontagent.Kontagent.Events.GetRange(events, Zenmetor.Kontagent.Kontagent.Events.Count - events), e => e.Name == "PRESSED" && e.St1 == "HOMESCREEN" && e.St2 == "ICLOUD");
            Assert.Null(GameObject.Find("CButton"));
            PopupWindow[] popups = (PopupWindow[])UnityEngine.Object.FindObjectsOfType(typeof(PopupWindow));
            // The pressed popup closes and leaves a single popup with the CLOUD title.
            Assert.Single(popups);
            Assert.Equal("CLOUD", Utils.FindComponent<SpriteText>(popups[0].gameObject, "TitleText").Text);
        }

        [Fact]
        public void PopupsStackAndTakeOkOrCloseOnlyOnceOpen()
        {
            Assert.True(BootToMenu());
            int oks = 0;
            int closes = 0;
            // Two OK popups are opened; only the first counts its OK, and the second counts closes
            // through its close delegate.
            PopupWindow first = PopupsManager.CreateOKPopupWindow("First", "text", () => oks++);
            PopupWindow second = PopupsManager.CreateOKPopupWindow("Second", "text", null);
            second.AddOnCloseDelegate(() => closes++);
            // Both popups hang under the same shared parent, and the newer one has a smaller z
            // than the older one.
            Assert.Same(first.transform.parent, second.transform.parent);
            Assert.Equal("Popup parent", second.transform.parent.name);
            Assert.True(second.transform.localPosition.z < first.transform.localPosition.z);

            bool ready = false;
            // The second popup opens only once the predicate returns true, sliding in from the
            // bottom.
            second.SetDefferedOpening(() => ready, PopupWindow.MoveingType.BottomToTop);
            // A close pressed while the popup is still waiting to open must be ignored.
            Utils.FindComponent<UIButton>(second.gameObject, "CloseButton").Press();
            EngineLoop.Frame();
            Assert.False(second.IsOpen());
            ready = true;
            // One second covers the slide, after which the popup rests at y = 0.
            RunSeconds(1f);
            Assert.True(second.IsOpen());
            Assert.Equal(0f, second.transform.localPosition.y);

            Utils.FindComponent<UIButton>(second.gameObject, "CloseButton").Press();
            Utils.FindComponent<UIButton>(first.gameObject, "OKButton").Press();
            EngineLoop.Frame();
            // Each callback runs once, and both popups are destroyed after their buttons.
            Assert.Equal(1, closes);
            Assert.Equal(1, oks);
            // Unity's overloaded == treats destroyed objects as null, which Assert.Null on the
            // references would not.
            Assert.True(first == null && second == null);
        }

        [Fact]
        public void PopupOpensAtOnceWithoutGuiEffects()
        {
            // The fastest quality turns off GUI effects, so the popup is expected to open in a
            // single frame with no slide.
            AndroidQualitySettings.OverrideQualitySetting(AndroidQuality.FASTEST);
            Assert.True(BootToMenu());
            PopupWindow popup = PopupsManager.CreatePopupWindow("Title", "text", false);
            popup.SetDefferedOpening(null, PopupWindow.MoveingType.LeftToRight);
            EngineLoop.Frame();
            Assert.True(popup.IsOpen());
            // Only x and y are compared; z is set to zero because it carries the stacking depth.
            Assert.Equal(Vector3.zero, new Vector3(popup.transform.localPosition.x, popup.transform.localPosition.y, 0));
        }

        [Fact]
        public void PopupCurrencyWidgetFollowsThePlayersMoney()
        {
            Assert.True(BootToMenu());
            PopupWindow popup = PopupsManager.CreatePopupWindow("Title", "text", false);
            popup.gameObject.AddComponent<PopupCurrencyHandler>();
            // The frame lets the added component start and attach its currency widget before money
            // changes.
            EngineLoop.Frame();

            // The widget found inside the popup must show the player's new soft and hard totals
            // without being refreshed by the test.
            Singleton.Player.AddSoftCurrency(120, Player.CurrencySource.None, "test", "test", null);
            MulticurrencyWidget widget = Utils.FindComponent<MulticurrencyWidget>(popup.transform, "Currency");
            Assert.Equal(Singleton.Player.SoftCurrency, widget.Soft);
            Assert.Equal(Singleton.Player.HardCurrency, widget.Hard);
        }

        static string SafehousePicture()
        {
            // Reads the name of the texture on SHPlane1, which is the picture chosen for the menu
            // background.
            Transform plane = Utils.FindTransform(GameObject.Find("SafeHouseScene").transform, "SHPlane1");
            return plane.GetComponent<MeshRenderer>().material.mainTexture.name;
        }

        [Fact]
        public void MenuBackgroundPicksAnEnabledPictureOtherThanTheLastOne()
        {
            Assert.True(BootToMenu());
            string last = SafehousePicture();
            Assert.NotNull(Utils.FindTransform(GameObject.Find("SafeHouseScene").transform, "Particle System front"));
            for (int i = 0; i < 4; i++)
            {
                // Every chosen picture must be one of the three safehouse textures, and each
                // reload must choose a different one from the last.
                Assert.Matches("^safehouse_[123]$", last);
                Application.LoadLevel("GUI");
                // Waits a little longer on each pass so the scene reload has time to finish.
                RunSeconds(0.1f * (i + 1));
                string next = SafehousePicture();
                Assert.NotEqual(last, next);
                last = next;
            }
        }

        [Fact]
        public void MenuBackgroundDropsSmokeAndShadowWithoutGuiEffects()
        {
            // Without GUI effects the smoke particles and the plane shadow are removed while the
            // main plane stays active.
            AndroidQualitySettings.OverrideQualitySetting(AndroidQuality.FASTEST);
            Assert.True(BootToMenu());
            Transform scene = GameObject.Find("SafeHouseScene").transform;
            Assert.Null(Utils.FindTransform(scene, "Particle System front"));
            Assert.Null(Utils.FindTransform(scene, "PlanesShadowPosition"));
            Assert.True(Utils.FindTransform(scene, "PlanesPosition").gameObject.activeSelf);
        }

        [Fact]
        public void MenuMusicPlaysAtTheMenuVolumeAndFollowsItsChanges()
        {
            Assert.True(BootToMenu());
            AudioSource track = GameObject.Find("Music").GetComponent<AudioSource>();
            Assert.True(track.isPlaying && track.loop);
            // Menu music must loop at the saved menu volume and follow changes to it at once; a
            // volume of zero stops playback.
            Assert.Equal(Singleton.GameOptions.MenuMusicVolume.Get(), track.volume);

            Singleton.GameOptions.MenuMusicVolume.Set(0.4f);
            Assert.Equal(0.4f, track.volume);
            Singleton.GameOptions.MenuMusicVolume.Set(0f);
            Assert.False(track.isPlaying);

            Music music = GameObject.Find("Music").GetComponent<Music>();
            // The test expects the volume to move to 0.8 over about one second: between 0.3 and
            // 0.5 after 0.5 s, and exactly 0.8 after 1.1 s.
            music.SetMusic(0, 0.8f, 1f);
            RunSeconds(0.5f);
            Assert.InRange(track.volume, 0.3f, 0.5f);
            RunSeconds(0.6f);
            Assert.Equal(0.8f, track.volume);
        }

        [Fact]
        public void GlobalSoundPlaysItsQueueQuietlyAndResumesAfterAPause()
        {
            Assert.True(BootToMenu());
            GlobalSound sound = Singleton.GlobalSound;
            // The base sound volume is read before the queue plays so the test can check it is
            // back afterwards.
            float volume = Singleton.GameOptions.SoundVolume.GetBaseValue();

            // The empty middle entry must never become the playing file; the queue goes straight
            // from a.wav to b.wav.
            sound.Play(new[] { "Assets/Sounds/a.wav", "", "Assets/Sounds/b.wav" });
            Assert.Equal("Assets/Sounds/a.wav", sound.PlayingFilename);
            // Pausing must not drop the current file; the next frame still reports a.wav before
            // the queue moves on.
            sound.SetPause(true);
            EngineLoop.Frame();
            Assert.Equal("Assets/Sounds/a.wav", sound.PlayingFilename);
            EngineLoop.Frame();
            Assert.Equal("Assets/Sounds/b.wav", sound.PlayingFilename);
            RunSeconds(0.6f);
            Assert.Null(sound.PlayingFilename);
            // After the queue ends the sound volume must be back at its base value.
            Assert.Equal(volume, Singleton.GameOptions.SoundVolume.Get());
        }

        [Fact]
        public void AMissionsVoiceOverQuietsTheGameByTheDownloadedMultiplierAndShowsTheHudPhone()
        {
            const string intro = "Assets/Story/Sounds/ck2_sm_1_2_pre_sammy_angela_1.wav";
            // Sets the intro clip length to two seconds so the test can time the voice-over
            // exactly; the finally block removes it because the table is static.
            Resources.ClipLengths[intro] = 2f;
            try
            {
                StartMission("1", null, () =>
                {
                    string common = Utils.GetConfigsCachePath("CommonConfigs");
                    // Rewrites the downloaded common config from a quiet multiplier of 0.3 to 0.5,
                    // then Awake reloads it, while the mission is being started.
                    File.WriteAllText(common, File.ReadAllText(common).Replace("<soundQuietMultiplier value=\"0.3\"/>", "<soundQuietMultiplier value=\"0.5\"/>"));
                    Singleton.CommonConfig.Awake();
                });
                GameOptions.VolumeOption music = Singleton.GameOptions.GameMusicVolume;
                GameObject phone = World.HUD.transform.Find("Phone").gameObject;
                RunSeconds(0.6f);
                Assert.Equal(intro, Singleton.GlobalSound.PlayingFilename);
                // During the voice-over game music is base × 0.5, compared to three decimals; a
                // base of 0.8 gives 0.4.
                Assert.Equal(0.5f * music.GetBaseValue(), music.Get(), 3);
                Assert.True(phone.activeSelf);
                // Once the two-second clip ends, music returns to its base value and the HUD phone
                // hides.
                RunSeconds(2f);
                Assert.Equal(music.GetBaseValue(), music.Get());
                Assert.False(phone.activeSelf);
            }
            finally
            {
                Resources.ClipLengths.Remove(intro);
            }
        }

        static Options OpenMenuSettings()
        {
            Assert.True(BootToMenu());
            Press("OptionsButton");
            return (Options)UnityEngine.Object.FindObjectOfType(typeof(Options));
        }

        /// <summary>
        /// The settings window opens on the settings tab, the About tab replaces that tab and shows
        /// the version name, and Privacy opens the legal page.
        /// </summary>
        [Fact]
        public void MenuSettingsOpenOnTheSettingsTabSwitchTabsAndFlushTheSaveOnClose()
        {
            Options options = OpenMenuSettings();
            Assert.Equal(Strings.GetString("SETTINGS"), Utils.FindComponent<SpriteText>(options.transform, "TitleText").Text);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(OptionsTab)));

            Press("AboutButton");
            Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(OptionsTab)));
            Assert.Contains(AJavaTools.GameInfo.GetVersionName(), Utils.FindComponent<SpriteText>(options.transform, "Text", true).Text);
            Press("PrivacyButton");
            Assert.Equal("http://www.publisher.example/legal", EngineLoop.LastOpenedUrl);

            // A value written only to memory must reach the file when the window closes, which the
            // reload below proves.
            StorageManagerCached.WriteCached("Test.Unsaved", 3);
            Utils.FindComponent<UIButton>(options.transform, "OKButton").Press();
            RunSeconds(0.1f);
            Assert.True(options == null);
            StorageManagerCached.Reload();
            Assert.Equal(3, StorageHelper.ReadInt("Test.Unsaved"));
        }

        [Fact]
        public void SettingsTabSlidersAndNotificationsButtonChangeTheSavedOptions()
        {
            OpenMenuSettings();
            AudioSource menuMusic = GameObject.Find("Music").GetComponent<AudioSource>();
            // The menu slider starts at full volume on a fresh save.
            Assert.Equal(1f, GameObject.Find("MenuSlider").GetComponent<UISlider>().Value);

            GameObject.Find("MenuSlider").GetComponent<UISlider>().Slide(0.25f);
            GameObject.Find("SoundSlider").GetComponent<UISlider>().Slide(0.5f);
            GameObject.Find("GameplaySlider").GetComponent<UISlider>().Slide(0.75f);
            // The menu slider drives the music source at once; the other two sliders are checked
            // only through the saved options.
            Assert.Equal(0.25f, menuMusic.volume);
            Press("NotificationsButton");
            Assert.False(ANotificationManager.IsEnabled);
            Assert.False(GameObject.Find("NotificationsButton").transform.FindChild("ON").gameObject.activeSelf);
            Assert.True(GameObject.Find("NotificationsButton").transform.FindChild("OFF").gameObject.activeSelf);

            // A new GameOptions after the reload reads only from the save, so the slider values
            // and the notifications flag must have been written to disk.
            StorageManagerCached.Reload();
            GameOptions saved = new GameOptions();
            Assert.Equal(new[] { 0.5f, 0.25f, 0.75f }, new[] { saved.SoundVolume.Get(), saved.MenuMusicVolume.Get(), saved.GameMusicVolume.Get() });
            Assert.False(saved.NotificationsEnable.Get());
            // Pressing the button a second time turns notifications back on.
            Press("NotificationsButton");
            Assert.True(ANotificationManager.IsEnabled);
        }

        /// <summary>
        /// Starts a mission, skips its intro and finds the HUD pause button, including it if
        /// inactive.
        /// </summary>
        static UIButton StartMissionAndFindPause(string id = "c1_m2")
        {
            StartMission(id);
            SkipIntro();
            return Utils.FindComponent<UIButton>(World.HUD.transform, "PauseButton", true);
        }

        [Fact]
        public void PauseInAMissionOpensOneWindowAndClosingItResumesTheGame()
        {
            UIButton pause = StartMissionAndFindPause();
            pause.Press();
            EngineLoop.Frame();
            Assert.True(World.IsPaused);
            // A second press while paused, followed by an application pause, must still leave
            // exactly one pause window.
            pause.Press();
            EngineLoop.Pause(true);
            EngineLoop.Frame();
            Options[] windows = UnityEngine.Object.FindObjectsOfType<Options>();
            Assert.Single(windows);
            Assert.Equal(Strings.GetString("PAUSE"), Utils.FindComponent<SpriteText>(windows[0].transform, "TitleText").Text);

            Utils.FindComponent<UIButton>(windows[0].transform, "OKButton").Press();
            RunSeconds(0.2f);
            Assert.False(World.IsPaused);
            // OK closes the window and resumes without forfeiting the mission.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Options>());
            Assert.False(Singleton.MissionManager.ActiveMission.IsForfeited);
        }

        [Fact]
        public void ConfigsComeFromTheDownloadedCopyElseFromTheDefaultFile()
        {
            Assert.True(BootToMenu());
            // These values come from the configs loaded at boot, and the weapons config must have
            // been cached to disk.
            Assert.Equal(0.3f, Singleton.CommonConfig.PlayerHitPointThreshold);
            Assert.Equal(5f, DynamicConfig.ReviveTimerSec);
            Assert.True(File.Exists(Utils.GetConfigsCachePath("Weapons")));
            string cached = Utils.GetConfigsCachePath(DynamicConfig.LOCAL_FILENAME);
            string text = File.ReadAllText(cached);
            try
            {
                // Raises the revive timer in the cached copy from 5 to 7 seconds; once the copy is
                // deleted, loading falls back to the default file's 5.
                File.WriteAllText(cached, text.Replace("<reviveTimerSec value=\"5\"/>", "<reviveTimerSec value=\"7\"/>"));
                DynamicConfig.Load();
                Assert.Equal(7f, DynamicConfig.ReviveTimerSec);
                File.Delete(cached);
                DynamicConfig.Load();
                Assert.Equal(5f, DynamicConfig.ReviveTimerSec);
            }
            finally
            {
                // Restores the cached copy and reloads so the changed timer does not leak into
                // later tests.
                File.WriteAllText(cached, text);
                DynamicConfig.Load();
            }
            string common = Utils.GetConfigsCachePath("CommonConfigs");
            // Raises the base win reward from 100 to 150 in the cached common config; Awake
            // reloads it, so the new value must show.
            File.WriteAllText(common, File.ReadAllText(common).Replace("<baseRewardWinSC value=\"100\"/>", "<baseRewardWinSC value=\"150\"/>"));
            Singleton.CommonConfig.Awake();
            Assert.Equal(150f, Singleton.CommonConfig.BaseRewardWinSC);
        }

        [Fact]
        public void TutorialPauseHasNoForfeitButton()
        {
            StartMissionAndFindPause("tutorial_2").Press();
            EngineLoop.Frame();
            Options options = UnityEngine.Object.FindObjectOfType<Options>();
            // The tutorial mission's pause window hides the forfeit button and carries the
            // settings title instead of the pause title.
            Assert.False(Utils.FindComponent<UIButton>(options.transform, "ForfeitButton", true).gameObject.activeSelf);
            Assert.Equal(Strings.GetString("SETTINGS"), Utils.FindComponent<SpriteText>(options.transform, "TitleText").Text);
        }

        static string[] SoundsPlaying()
        {
            // Returns the clip names of the sound sources on the sound object that are playing at
            // this moment.
            return Singleton.Sound.GetComponents<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).ToArray();
        }

        [Fact]
        public void MissionMusicCrossfadesPeaceAndWarAndStopsForReactixAndAtTheEnd()
        {
            StartMissionAndFindPause();
            // In peace the first emotion track plays at 0.6 × music volume and the second, war
            // track is silent; with music at 1.0 that is 0.6.
            float music = Singleton.GameOptions.GameMusicVolume.Get();
            AudioSource ambient = GameObject.Find("Ambient").GetComponent<AudioSource>();
            AudioSource[] emotion = GameObject.Find("Emotion").GetComponents<AudioSource>();
            RunSeconds(2f);
            Assert.True(ambient.isPlaying && ambient.loop);
            Assert.Equal(Singleton.GameOptions.SoundVolume.Get(), ambient.volume);
            // Ambient sound follows the sound volume option at once.
            Singleton.GameOptions.SoundVolume.Set(0.5f);
            Assert.Equal(0.5f, ambient.volume);
            Assert.Equal(0.6f * music, emotion[0].volume, 3);
            Assert.False(emotion[1].isPlaying);

            // Alerting the enemies starts a crossfade: after 0.5 s both tracks play with war still
            // below its 0.9 × music target, and after 1.1 s peace has stopped.
            World.Instance.AlertAllEnemies();
            RunSeconds(0.5f);
            Assert.True(emotion[0].isPlaying && emotion[1].isPlaying && emotion[1].volume < 0.9f * music);
            RunSeconds(0.6f);
            Assert.False(emotion[0].isPlaying);
            Assert.Equal(0.9f * music, emotion[1].volume, 3);

            // Using reactix silences both emotion tracks; after it stops, war is back at its
            // target within 1.1 s.
            World.Instance.StartUsingReactix(5, true);
            Assert.False(emotion[0].isPlaying || emotion[1].isPlaying);
            World.Instance.StopUsingReactix();
            RunSeconds(1.1f);
            Assert.Equal(0.9f * music, emotion[1].volume, 3);

            // A failed objective plays the failure sound, stops war music and ambient, and clears
            // the head-shot set.
            Singleton.Objective.SetObjectiveResult(ObjectiveResult.PLAYER_KILLED);
            Assert.Contains("mission_failure", SoundsPlaying());
            Assert.False(emotion[1].isPlaying || ambient.isPlaying);
            Assert.Null(World.LocationSounds.GetSoundNameSet(UnitAudioChannel.HeadShot));
        }

        /// <summary>
        /// Each row gives the mission, the quality, the gang whose voices are expected and the
        /// expected clip counts for the target-arrives, suspicious and stunned channels; injured
        /// has 2 clips when a gang is given and 0 otherwise.
        /// </summary>
        [Theory]
        [InlineData("1", AndroidQuality.DROID_N2, "triad", 1, 2, 2)]
        [InlineData("c1_m3", AndroidQuality.DROID_N2, "triad", 0, 2, 0)]
        [InlineData("c1_bonus", AndroidQuality.DROID_N2, "cartel", 0, 0, 2)]
        [InlineData("c1_m2", AndroidQuality.FASTEST, null, 0, 0, 0)]
        public void EnemyVoicesComeFromTheLocationWithinTheMissionsLimitsAndQuality(string id, AndroidQuality quality, string gang, int targetArrives, int suspicious, int stunned)
        {
            AndroidQualitySettings.OverrideQualitySetting(quality);
            StartMissionAndFindPause(id);
            LocationSounds sounds = World.LocationSounds;
            // A channel with no sound set counts as zero clips.
            Func<UnitAudioChannel, int> count = channel => sounds.GetSoundNameSet(channel) == null ? 0 : sounds.GetSoundNameSet(channel).GetClipsCount();
            Assert.Equal(new[] { targetArrives, suspicious, stunned, gang == null ? 0 : 2 }, new[] { count(UnitAudioChannel.TargetArrives), count(UnitAudioChannel.Suspicious), count(UnitAudioChannel.Stunned), count(UnitAudioChannel.Injured) });
            if (gang != null)
            {
                SoundNameSet injured = sounds.GetSoundNameSet(UnitAudioChannel.Injured);
                // Both injured clips must be among the gang's two injured voice files.
                Assert.All(new[] { 0, 1 }, i => Assert.Contains(injured.GetClipByIndex(i), new[] { 1, 2 }.Select(n => Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/VoiceOver/" + gang + "/injured_" + n + ".wav"))));
            }
            Assert.Equal(3, count(UnitAudioChannel.HeadShot));
            World.PlayerController.Sound.PlayEnterCoverSound();
            // Every mission but c1_m3 is expected to play the cover-entry sound.
            Assert.Equal(id != "c1_m3", SoundsPlaying().Contains("cover_enter"));
            World.Instance.AlertAllEnemies();
            // Once enemies are alerted the suspicious channel has no clips left.
            Assert.Equal(0, count(UnitAudioChannel.Suspicious));
        }

        [Fact]
        public void UnitHitsSoundByZoneWithoutRepeatingAVoiceWithinFourSeconds()
        {
            StartMissionAndFindPause("1");
            // Uses the first unit that is not neutralized, so the hits below reach a live target.
            Unit unit = UnityEngine.Object.FindObjectsOfType<Unit>().First(u => !u.IsNeutralized());
            string heard = null;
            // Each hit zone maps to its own voice: regular to a leg shot, vital to a body shot and
            // killed to a head shot.
            foreach (var (zone, clip) in new[] { (HitTargetHuman.HitZone.Regular, "legshot"), (HitTargetHuman.HitZone.Vital, "bodyshot"), (HitTargetHuman.HitZone.Killed, "headshot") })
            {
                unit.OnHit(new HitParams { Damage = 0.01f, HitZone = zone });
                // Exactly one matching clip must play, and Assert.Single returns it, so heard ends
                // as the head-shot clip just used.
                heard = Assert.Single(SoundsPlaying(), c => c.StartsWith(clip));
                EngineLoop.Frame();
            }

            // The head-shot set has 3 clips and heard was used within the last four seconds, so
            // three plays give only the other two; the third play adds nothing.
            for (int i = 0; i < 3; i++)
            {
                unit.GetSound().Play(UnitAudioChannel.HeadShot);
            }
            string[] heads = SoundsPlaying().Where(c => c.StartsWith("headshot")).ToArray();
            Assert.Equal(2, heads.Distinct().Count());
            Assert.Equal(2, heads.Length);
            Assert.DoesNotContain(heard, heads);
            // After more than four seconds the earlier voices may repeat, and one head-shot play
            // gives exactly one clip.
            RunSeconds(4.1f);
            unit.GetSound().Play(UnitAudioChannel.HeadShot);
            Assert.Single(SoundsPlaying(), c => c.StartsWith("headshot"));
        }
    }
}
