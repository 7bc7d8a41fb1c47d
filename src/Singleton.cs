/*
 * Persistent game root object that creates itself on first access and builds the global managers,
 * as components on itself or as separate kept-alive objects, in a fixed order. Static accessors
 * then expose them. Awake loads the shop config, then the player and mission systems, and only
 * after the mission manager exists does it apply the endless special event. MainReset tears down
 * the root and its companion objects and rebuilds everything before reloading the GUI scene.
 * Static flags carry requests between scenes, and the static Play helpers start endless or special
 * event missions through the mission and objective managers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.Plugins.ASocial;

public class Singleton : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared by OnDestroy or MainReset. Created and Instance read only this
    /// field.
    /// </summary>
    private static Singleton _instance;

    public static Action GUIInitializationAction { get; set; }
    public static bool ShouldContinueEndlessGameplay { get; set; }
    public static bool ShouldLoadGlobalTopList { get; set; }
    public static bool ShouldTryAgainSpecialEvent { get; set; }
    public static bool FBlogin { get; set; }

    public static List<PlayGameServices.RetrievedTopLeaderboard> as_leaderboards;
    public static List<PlayGameServices.RetrievedTopLeaderboard> ss_leaderboards;
    public static List<PlayGameServices.RetrievedTopLeaderboard> cs_leaderboards;

    public event Action test;

    public ShopConfig shopConfig;
    public string SkypeName { get; set; }

    private GameOptions _gameOptions;
    private Quality _quality;
    private RealTime _realTime;
    private Sound _sound;
    private GlobalSound _globalSound;
    private CommonConfig _commonConfig;
    private DifficultyManager _difficulty;
    private ProgressSystem _progress;
    private MagazineManager _magazineManager;
    private ScopeManager _scopeManager;
    private SilencerManager _silencerManager;
    private GrenadesManager _grenadesManager;
    private WeaponManager _weaponManager;
    private MeleeKillRewardManager _meleeKill;
    private Player _player;
    private GameStats _stats;
    private FrequentKillerClub _frequentKillerClub;
    private ObjectiveManager _objectiveManager;
    private ScriptSequenceManager _ss;
    private TutorialController _tutorial;
    private MissionManager _missionManager;
    private ChallengeManager _challenges;
    private IAPLoading _iapLoading;

    public static Singleton Instance
    {
        // Unity runs Awake while AddComponent is executing, so Create returns an instance that is
        // already built and registered.
        get { return Created ? _instance : Create(); }
    }

    public static bool Created
    {
        get { return _instance != null; }
    }

    public static Singleton Create()
    {
        GameObject go = new GameObject("Singleton");
        // DontDestroyOnLoad keeps the root alive across scene loads. RealTime and the challenge
        // manager live on their own objects and need their own calls.
        DontDestroyOnLoad(go);
        return go.AddComponent<Singleton>();
    }

    public static GameOptions GameOptions { get { return Instance._gameOptions; } }
    public static Quality Quality { get { return Instance._quality; } }
    public static RealTime RealTime { get { return Instance._realTime; } }
    public static Sound Sound { get { return Instance._sound; } }
    public static GlobalSound GlobalSound { get { return Instance._globalSound; } }
    public static CommonConfig CommonConfig { get { return Instance._commonConfig; } }
    public static DifficultyManager Difficulty { get { return Instance._difficulty; } }
    public static ProgressSystem Progress { get { return Instance._progress; } }
    public static MagazineManager MagazineManager { get { return Instance._magazineManager; } }
    public static ScopeManager ScopeManager { get { return Instance._scopeManager; } }
    public static SilencerManager SilencerManager { get { return Instance._silencerManager; } }
    public static GrenadesManager GrenadesManager { get { return Instance._grenadesManager; } }
    public static WeaponManager WeaponManager { get { return Instance._weaponManager; } }
    public static MeleeKillRewardManager MeleeKill { get { return Instance._meleeKill; } }
    /// <summary>
    /// Returns null while shopConfig is unset or holds a config that is not an InventoryShopConfig.
    /// </summary>
    public static InventoryShopConfig ShopConfig { get { return Instance.shopConfig as InventoryShopConfig; } }
    public static Player Player { get { return Instance._player; } }
    public static GameStats Stats { get { return Instance._stats; } }
    public static FrequentKillerClub FrequentKillerClub { get { return Instance._frequentKillerClub; } }
    public static ObjectiveManager ObjectiveManager { get { return Instance._objectiveManager; } }
    /// <summary>
    /// Unlike the other accessors, this one tolerates a missing objective manager and returns null.
    /// </summary>
    public static Objective Objective { get { return ObjectiveManager != null ? ObjectiveManager.Objective : null; } }
    public static ScriptSequenceManager SS { get { return Instance._ss; } }
    public static TutorialController Tutorial { get { return Instance._tutorial; } }
    public static MissionManager MissionManager { get { return Instance._missionManager; } }
    public static ChallengeManager Challenges { get { return Instance._challenges; } }
    public static IAPLoading IAPLoading { get { return Instance._iapLoading; } }

    private void Awake()
    {
        // Assigned before any component is added, because components such as Sound read Singleton
        // members in their own Awake. Without this, Instance would see no instance and recursively
        // create a second root.
        _instance = this;

        // GameOptions must exist before Sound is added, since Sound subscribes to its volume event
        // in Awake.
        _gameOptions = new GameOptions();
        _quality = new Quality();
        _realTime = RealTime.Create();
        DontDestroyOnLoad(_realTime.gameObject);
        _sound = gameObject.AddComponent<Sound>();
        _globalSound = gameObject.AddComponent<GlobalSound>();

        _commonConfig = gameObject.AddComponent<CommonConfig>();
        _difficulty = gameObject.AddComponent<DifficultyManager>();
        _progress = gameObject.AddComponent<ProgressSystem>();
        _magazineManager = gameObject.AddComponent<MagazineManager>();
        _scopeManager = gameObject.AddComponent<ScopeManager>();
        _silencerManager = gameObject.AddComponent<SilencerManager>();
        _grenadesManager = gameObject.AddComponent<GrenadesManager>();
        _weaponManager = gameObject.AddComponent<WeaponManager>();
        gameObject.AddComponent<ArmorManager>();
        _meleeKill = gameObject.AddComponent<MeleeKillRewardManager>();
        LoadShopConfig();

        _player = gameObject.AddComponent<Player>();
        _stats = gameObject.AddComponent<GameStats>();
        _frequentKillerClub = gameObject.AddComponent<FrequentKillerClub>();
        _objectiveManager = gameObject.AddComponent<ObjectiveManager>();
        _ss = gameObject.AddComponent<ScriptSequenceManager>();
        _tutorial = gameObject.AddComponent<TutorialController>();

        DynamicConfig.Load();
        EndlessSpecial.Load();
        _missionManager = gameObject.AddComponent<MissionManager>();
        ByEventOffer.Create(transform);
        Donates.Create(transform);
        // This call needs the mission manager added just above and the special events loaded by
        // EndlessSpecial.Load. It must come after both.
        RequiredAfterShopConfigLoading();

        // The challenge manager is a separate object. MainReset destroys it explicitly along with
        // RealTime.
        _challenges = ChallengeManager.Create();
        DontDestroyOnLoad(_challenges.gameObject);
        _challenges.Init();
        _iapLoading = gameObject.AddComponent<IAPLoading>();
    }

    private void OnApplicationPause(bool pause)
    {
        OtOffer.RaisePause(pause);
    }

    private void OnDestroy()
    {
        // After MainReset, Unity destroys the old root later, once the new root has already set
        // _instance. The check keeps the old OnDestroy from clearing the new instance.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// The field is assigned only after Load returns. If Load throws, the previous config stays in
    /// place.
    /// </summary>
    public void LoadShopConfig()
    {
        InventoryShopConfig config = new InventoryShopConfig();
        config.Load();
        shopConfig = config;
    }

    public void RequiredAfterShopConfigLoading()
    {
        // When no special event is set, the first event whose CanShow is true is chosen. If none
        // qualifies, Find returns null and the discount and mission steps are skipped. OtOffer is
        // notified in every case.
        EndLessMissionTemplateManager endless = _missionManager.EndLessManager;
        if (endless.SpecialEvent == null && EndlessSpecial.Events != null)
        {
            endless.SpecialEvent = EndlessSpecial.Events.Find(e => e.CanShow());
        }
        if (endless.SpecialEvent != null)
        {
            endless.SpecialEvent.ApplyDiscounts();
            endless.CreateSpecialMission();
        }
        OtOffer.RaiseShopConfigLoaded();
    }

    public void MainReset()
    {
        // _instance is cleared first so that Create builds a fresh root instead of returning this
        // one. The Destroy calls only take effect later, so the old objects briefly coexist with
        // the new ones.
        _instance = null;
        Destroy(_challenges.gameObject);
        Destroy(_realTime.gameObject);
        Destroy(gameObject);
        Create();
        Loading.Load("GUI");
    }

    public IEnumerator LoadFromICloud(int attempts, Action<bool> onLoaded)
    {
        ICloud cloud = new ICloud();
        // The loop polls at most attempts times, once per second, and stops as soon as iCloud is
        // supported and available. For example, with attempts 3 and iCloud never available, it
        // calls Update three times, waits about three seconds and reports false. With attempts 0
        // it checks once without waiting.
        for (int i = 0; i < attempts && !(cloud.IsSupported && cloud.IsAvailable); ++i)
        {
            cloud.Update();
            yield return new WaitForSeconds(1.0f);
        }
        bool loaded = cloud.IsSupported && cloud.IsAvailable;
        if (loaded)
        {
            // Storage is reloaded only on success. onLoaded is invoked either way and must not be
            // null.
            StorageManagerCached.Reload();
        }
        onLoaded(loaded);
    }

    /// <summary>
    /// Matches the onLoaded signature of LoadFromICloud. On success it rebuilds the whole game from
    /// the reloaded storage through MainReset, and on failure it shows a popup.
    /// </summary>
    public void LoadICloudResult(bool loaded)
    {
        if (loaded)
        {
            MainReset();
            return;
        }
        PopupsManager.CreateOKPopupWindow(Strings.GetString("iCloudLoadFailed(title)"), Strings.GetString("iCloudLoadFailed(text)"), null);
    }

    public static void OnGameplayEnd()
    {
        ObjectiveManager.OnGameplayEnd();
    }

    public static void ContinueEndlessGameplay()
    {
        // The flag is cleared before starting, so the continue request is consumed once.
        ShouldContinueEndlessGameplay = false;
        PlayEndless(MissionManager.LastMissionEndlessType);
    }

    public static void StartSpecialEvent()
    {
        ShouldTryAgainSpecialEvent = false;
        SpecialAnalyticsKontagent.LogStart();
        PlayEndless(EndLessMissionType.Special);
    }

    /// <summary>
    /// The order matters: the mission is marked active first, so that ActiveMission supplies the
    /// objective name, and then the mission loads.
    /// </summary>
    private static void PlayEndless(EndLessMissionType type)
    {
        MissionManager.EndLessManager.SetMissionAsActive(type);
        ObjectiveManager.CreateObjectiveByName(MissionManager.ActiveMission.Objective);
        MissionManager.LoadActiveMission();
    }
}
