/*
 * Stages the start of a mission scene and then drives its per-frame gameplay loop as a scene
 * singleton reached through static accessors. Awake stores the instance, builds the raycast mask,
 * starts loading the HUD scene additively and swaps in a fresh main camera. Each Update first runs
 * the UpdateLoading state machine: once the HUD is loaded and a few frames have passed, it calls
 * LateAwake to create every manager, and after more waiting frames it calls OnFirstWorkingUpdate.
 * From then on, Update ticks the managers in a fixed order and recomputes the melee, knife,
 * grenade and auto-aim targets each frame. Peace time, pause, cover fire and reactix mode are
 * shared state, and their setters switch music, time scale and sound effects.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenmetor.AssetBundles;
using Zenmetor.Localization;

public class World : MonoBehaviour
{
	// ============================================================
	// Public fields

	public const float KNIFE_KILL_DISTANCE     = 15f;
	/// <summary>
	/// Squared so range checks can compare against sqrMagnitude without a square root; 15 * 15
	/// gives 225.
	/// </summary>
	public const float KNIFE_KILL_DISTANCE_SQR = KNIFE_KILL_DISTANCE * KNIFE_KILL_DISTANCE;

	/// <summary>
	/// Number of Update frames each waiting loading state lasts; the counter is pre-decremented, so
	/// a value of 3 reaches 0 on the third frame.
	/// </summary>
	const int LOADING_STATE_SWITCH_TIME = 3;

	public AudioClip AmbientSoundClip    = null;
	public AudioClip PeaceTimeSoundClip  = null;
	public AudioClip WarTimeSoundClip 	 = null;
	/// <summary>
	/// Static so other code can reach it without the instance; InitSounds assigns it and OnDestroy
	/// sets it back to null.
	/// </summary>
	public static AudioClip	GunshotTailSound = null;
	AudioClip	_reactixStartSound	 = null;
	AudioClip	_reactixStopSound	 = null;
	/// <summary>
	/// Raised by Explosion() when it has subscribers.
	/// </summary>
	public event System.Action ExplosionEvent;

	/// <summary>
	/// Update shows the grenade attack buttons only while this flag and grenade mode are both on;
	/// SwitchGrenadeMode and ThrowGrenade(int) change it.
	/// </summary>
	public static bool ShowGrenadeKillButton = false;
	/// <summary>
	/// Update shows the knife attack buttons only while this flag and knife mode are both on;
	/// SwitchKnifeMode and KnifeKill change it.
	/// </summary>
	public static bool ShowKnifeKillButton = false;

	// ============================================================
	// Static methods and fields

	static World _instance;

	/// <summary>
	/// This manager and the ones that follow are created in LateAwake, so they stay null during the
	/// first loading states.
	/// </summary>
	GameplayManager				_gameplay;
	PlayerPointsController		_playerPointController;
	VisualCharacterManager		_visualCharacterManager;
	EnemiesManager				_enemiesManager;
	NavNodeManager				_navNodeManager;
	UnitScheduler				_unitScheduler;
	UnitScoreManager			_unitScoreManager;
	BulletTrailManager			_trailManager;
	HitEffectsManager			_hitEffects;
	Location					_location;
	EmotionMusic				_emotionMusic;
	HUD_Controls				_hudControls;
	UnitModelsCache				_unitModelsCache;
	KillingSpreeBonusesManager	_killingSpreeManager;
	ReviveManager				_reviveManager;
	ExplosionsPool				_explosions;
	GrenadesPool				_grenades;
	CameraShaker				_cameraShaker;
	MainCameraScript			_mainCameraScript;
	PlayerController			_playerController;
	Transform					_playerTransform;
	PostProcessManager			_postProcessManager;

	/// <summary>
	/// These four are created together with the component, so they exist before LateAwake runs.
	/// </summary>
	MissionIntro				_missionIntro		= new MissionIntro();
	BulletCamera				_bulletCamera		= new BulletCamera();
	ManualTimer					_coverFireTimer		= new ManualTimer();
	LocationSounds				_locationSounds		= new LocationSounds();

	/// <summary>
	/// Rebuilt every frame by UpdateThrowModes; each unit list runs parallel to its button-position
	/// list, so index i in one matches index i in the other.
	/// </summary>
	List<Unit>		_enemiesForKnifeAttack		= new List<Unit>();
	List<Unit>		_enemiesForGrenadeAttack	= new List<Unit>();
	List<Vector3>	_knifeAttackButtonsPos		= new List<Vector3>();
	List<Vector3>	_grenadeAttackButtonsPos	= new List<Vector3>();

	public static World Instance {get {return _instance;} }
	public static GameplayManager			Gameplay 			{ get { return _instance._gameplay; } }
	public static PlayerPointsController	PlayerPointsController {get {return _instance._playerPointController;}}
	public static VisualCharacterManager	VisualCharacterManager {get {return _instance._visualCharacterManager;}}
	public static EnemiesManager			EnemiesManager		{ get { return _instance._enemiesManager; } }
	public static NavNodeManager			NavNodeManager		{ get { return _instance._navNodeManager; } }
	public static UnitScheduler				UnitScheduler		{ get { return _instance._unitScheduler; } }
	public static UnitScoreManager			UnitScore			{ get { return _instance._unitScoreManager;}}
	public static BulletTrailManager		BulletTrailManager	{ get { return _instance._trailManager;}}
	public static HitEffectsManager			HitEffects			{ get { return _instance._hitEffects;}}
	public static Location					Location			{ get { return _instance._location;}}
	public static EmotionMusic				EmotionMusic		{ get { return _instance._emotionMusic; } }
	public static HUD_Controls				HUD					{ get { return _instance._hudControls;}}
	public static MissionIntro				MissionIntro		{ get { return _instance._missionIntro;}}
	public static UnitModelsCache			UnitModelsCache		{ get { return _instance._unitModelsCache; } }
	public static LocationSounds			LocationSounds		{ get { return _instance._locationSounds;}}
	public static KillingSpreeBonusesManager KillingSpreeManager { get { return Instance._killingSpreeManager; } }
	public static ReviveManager				Revive				{ get { return Instance._reviveManager; }}
	public static ExplosionsPool			Explosions			{ get { return Instance._explosions; } }
	public static GrenadesPool				Grenades			{ get { return Instance._grenades; } }
	public static CameraShaker				Shaker				{ get { return Instance._cameraShaker; } }

	public MainCameraScript MainCameraScriptObject { get { return _mainCameraScript; } }
	/// <summary>
	/// Set by MakeRaycast when the crosshair hits an enemy while an auto-aim scope is equipped;
	/// Update clears it once the unit is neutralized, the scope changes or a throw mode is active.
	/// </summary>
	public Unit AutoAimUnit { get; private set; }

	public static PlayerController PlayerController { get { return _instance._playerController; } }
	public static Transform PlayerControllerTransform { get { return _instance._playerTransform; } }

	public PostProcessManager PostProcessManager {get{return _postProcessManager;} set { _postProcessManager = value; }}
	public List<Vector3> KnifeAttackButtonsPos {get{return _knifeAttackButtonsPos;}}
	public List<Vector3> GrenadeAttackButtonsPos { get { return _grenadeAttackButtonsPos; } }
	public Color NormalCoverColor		= new Color(0.93359375f, 0.34375f, 0.0625f, 0.796875f);
	public Color BlockedCoverColor		= new Color(0.72f, 0.72f, 0.72f, 0.8f);
	public Color ObjevtiveCoverColor	= new Color(0, 1, 1, 0.796875f);
	public Color MiddleCoverColor		= Color.black;
	public float CoverColorBlendTime	= 2.0f;
	public float MaxHelicopterGunShotPeriod = 0.05f;
	public float MinHelicopterGunShotPeriod = 0.049f;

	/// <summary>
	/// The start and fail flags make a melee action run exclusively, and the fade flag keeps the
	/// fade-in from starting twice; UpdateMelee resets all three when the cutscene ends.
	/// </summary>
	bool _meleeFadeStarted = false;
	bool _meleeKillStarted = false;
	bool _meleeFailStarted = false;
	Unit _enemyForMeleeKill = null;

	public bool		MeleeKillButtonVisible;
	public Vector3	MeleeKillButtonPos;
	public Vector3	GrenadeThrowButtonPos;

	public IHitTargetHuman _hitTarget;


	// ============================================================
	// Public methods

	public RaycastHit HitInfo { get; private set; }
	public Collider EnemyCollider { get; private set; }

	/// <summary>
	/// Every non-null assignment calls OnTagged; MakeRaycast clears this and then reassigns it, so
	/// OnTagged fires on each frame that an enemy stays under the crosshair.
	/// </summary>
	public IHitTargetHuman HitTarget { get { return _hitTarget; } private set {
		_hitTarget = value;
		if (null != _hitTarget) {
			_hitTarget.OnTagged();
		}
	}}

	/// <summary>
	/// Increases in Update by Time.deltaTime, but not while paused, and goes back to zero in
	/// RegisterUnitGrenadeThrowing.
	/// </summary>
	float _timeSinceLastUnitGrenadeThrowing = 0f;

	/// <summary>
	/// Becomes true only after UpdateLoading reaches DONE.
	/// </summary>
	public static bool Ready {get {return _instance._loadingState ==LoadingState.DONE;}}
	public float GetTimeSinceLastUnitGrenadeThrowing() { return _timeSinceLastUnitGrenadeThrowing; }
	public void RegisterUnitGrenadeThrowing() { _timeSinceLastUnitGrenadeThrowing = 0f; }

	/// <summary>
	/// Does nothing when there is no melee candidate; otherwise it fades out, starts the player's
	/// kill cutscene and sets the flag that freezes candidate search until UpdateMelee sees the
	/// cutscene end.
	/// </summary>
	public void StartMeleeKill() {
		if (null == _enemyForMeleeKill) {
			return;
		}
		List<Unit> units = _instance._enemiesManager.Units;
		foreach (Unit unit in units) {
			if (unit == _enemyForMeleeKill) {
				continue;
			}
		}
		HUD.Fader.FadeOut();
		PlayerController.MakeMeleeKill(_enemyForMeleeKill);

		_meleeKillStarted = true;

		Analytics.LogMeleeUsed(Singleton.Player.CurrMeleeKillWeapon.NameId, true);
	}

	/// <summary>
	/// Mirrors StartMeleeKill for the failed outcome and sets the fail flag that UpdateMelee waits
	/// on.
	/// </summary>
	public void MeleeKillFailed() {
		if (null == _enemyForMeleeKill) {
			return;
		}
		HUD.Fader.FadeOut();
		PlayerController.MeleeKillFailed(_enemyForMeleeKill);

		_meleeFailStarted = true;

		Analytics.LogMeleeUsed(Singleton.Player.CurrMeleeKillWeapon.NameId, false);
	}

	/// <summary>
	/// Scans the live units for the smallest squared distance to the player, which keeps the
	/// ordering of real distances without needing sqrt; with no live units, nothing is alerted.
	/// </summary>
	public void AlertClosestEnemy() {
		float minSqrMag = float.MaxValue;
		Unit closest = null;
		foreach (Unit unit in EnemiesManager.LiveUnits) {
			float sqrMag = Vector3.SqrMagnitude(Singleton.Player.transform.position - unit.transform.position);
			if (sqrMag < minSqrMag) {
				minSqrMag = sqrMag;
				closest = unit;
			}
		}
		if (null != closest) {
			closest.GetMind().OnSeePlayer();
		}
	}
	/// <summary>
	/// Passing false to the PeaceTime setter switches to war music and notifies the objective and
	/// the location sounds.
	/// </summary>
	public void AlertAllEnemies() {
		PeaceTime = false;
	}

	void Awake()
	{
		// Set first because the PlayerInputLocked setter just below goes through _instance.
		_instance = this;
		PlayerInputLocked = true;
		// Integer division happens before conversion, so a 1024x768 screen gives (512, 384);
		// MakeRaycast casts its ray from this point.
		_screenCenter = new Vector3(Screen.width/2, Screen.height/2, 0);
		_enemyLayer = LayerMask.NameToLayer("Enemy");

		// One bit is set for the Location layer and one for the Enemy layer; & 31 keeps each shift
		// in 0..31, and a missing layer name (-1) maps to bit 31.
		_layerMask = 0;
		_layerMask |= 1 << (LayerMask.NameToLayer("Location") & 31);
		_layerMask |= 1 << (_enemyLayer & 31);

		AdjustQuality();

		// These values are captured before play so that they can be compared with the values after
		// the mission.
		Singleton.Player.OldLevel = Singleton.Player.Level;
		Singleton.FrequentKillerClub.RankBeforeGameplay = Singleton.FrequentKillerClub.GetCurrentRank();
		Singleton.FrequentKillerClub.StarsCountBeforeGameplay = Singleton.FrequentKillerClub.StarsCount;

		// The callback is wired before any StartCoverFireMode call can start the timer.
		_coverFireTimer.OnTimerFinished = OnCoverFireFinished;
		_loadingState = LoadingState.LOADING_HUD;
		// LateAwake needs this scene loaded because it finds HUD_Controls with FindObjectOfType.
		_hudLoadingAsyncOp = Application.LoadLevelAdditiveAsync("HUD");

		// Any existing camera is destroyed and replaced by one from Resources, which is renamed so
		// that later lookups by the name "MainCamera" find it.
		var oldCam = GameObject.Find("MainCamera");
		if (null != oldCam) {
			GameObject.Destroy(oldCam);
		}

		GameObject newCam = Utils.LoadAndInstantiateFromResources("Camera/MainCamera");
		newCam.name = "MainCamera";
		MainCamera = newCam.camera;
	}

	/// <summary>
	/// Called once from UpdateLoading after the HUD scene has loaded. The order matters: HUD
	/// controls are found first, the player controller exists before Spawn, and _emotionMusic
	/// exists before the PeaceTime setter uses it.
	/// </summary>
	void LateAwake() {
		// The list is static and outlives World instances, so entries from an earlier gameplay are
		// dropped here.
		_challengesCompletedInGameplay.Clear();
		Singleton.Challenges.AddChallengeCompletedAction(OnChallengeCompleted);
		_hudControls = FindObjectOfType(typeof(HUD_Controls)) as HUD_Controls;

		_gameplay = new GameplayManager();
		_gameplay.Init();

		_playerPointController = FindObjectOfType(typeof(PlayerPointsController)) as PlayerPointsController;
		_playerPointController.Init();
		
		InitPlayerController();
		_visualCharacterManager = new VisualCharacterManager();

		_unitScheduler = new UnitScheduler();
		_unitScoreManager = new UnitScoreManager();
		_trailManager = new BulletTrailManager();
		_hitEffects = new HitEffectsManager();
		_hitEffects.LoadPrefabs();

		_unitModelsCache = new UnitModelsCache();
		_unitModelsCache.Init();

		_enemiesManager = new EnemiesManager();
		_enemiesManager.Init();

		_navNodeManager = new NavNodeManager();
		_navNodeManager.Init();

		_reviveManager = new ReviveManager();

		_explosions = ExplosionsPool.Create();
		_grenades = GrenadesPool.Create();
		
		_location = new Location();
		_location.Init(AmbientSoundClip);
		_location.Start();
		_emotionMusic = new EmotionMusic();
		_emotionMusic.Init(PeaceTimeSoundClip, WarTimeSoundClip);

		// The player is spawned after the location and music are set up and before the camera
		// script is initialised.
		PlayerController.Spawn();

		// This resolves to the camera that Awake instantiated.
		_mainCameraScript = Camera.mainCamera.GetComponent<MainCameraScript>();
		_mainCameraScript.Init();
		_cameraShaker = CameraShaker.Create(MainCamera);

		MeleeKillButtonVisible = false;

		// Although the flag already starts true, the setter still calls _emotionMusic.PeaceTime(),
		// which starts the peace music here.
		PeaceTime = true;

		HUD.Init();

		if (null != Singleton.Objective) {
			if (Singleton.Objective.Type == ObjectiveType.EndLess) {
				KillingSpreeAnalytics.LogStageStarted();
				AnalyticsUtils.SaveLastMissionPlayed("KS " + AnalyticsUtils.GetEndlessStageString());
			} else {
				if (Singleton.MissionManager.ActiveMission.IsTryBeforeBuy)
					TBBAnalyticsKontagent.LogStart();

				Analytics.LogMissionStart(Singleton.MissionManager.ActiveMission.ZoneNum);

				AnalyticsUtils.SaveLastMissionPlayed(AnalyticsUtils.GetMissionID());
			}

			Singleton.Objective.OnWorldLoaded();
			Singleton.Objective.Start();
			Singleton.Objective.DisableFinalPoint();
		}

		InitSounds();
		
		// The killing-spree manager exists only in endless missions; Update null-checks it before
		// ticking it.
		if (Singleton.Objective.Type == ObjectiveType.EndLess) {
			_killingSpreeManager = new KillingSpreeBonusesManager();
			_killingSpreeManager.Init();
		}
	
		// Removed again in OnDestroy so that the player does not keep calling into a destroyed
		// World.
		Singleton.Player.AddOnStopUsingReactixDelegate(StopUsingReactix);

		bool isSniperMission = Singleton.MissionManager.ActiveMission.IsSniper();
		if (isSniperMission)
		{
			HUD.HideControlsForSniperMission();
		}
		if (Singleton.Tutorial.InProgress || Singleton.Tutorial.IsSpecialMission)
		{
			Singleton.Tutorial.Init();
		}		

		RegisterWeaponUsing();
		_postProcessManager = new PostProcessManager();
	}

	/// <summary>
	/// Instantiates the player prefab, attaches and initialises the controller, and caches its
	/// transform for distance checks.
	/// </summary>
	void InitPlayerController()
	{
		GameObject player = Utils.LoadAndInstantiateFromResources("PlayerController");
		_playerController = player.AddComponent<PlayerController>();
		_playerController.Init();
		_playerTransform = _playerController.transform;
	}

	void RegisterWeaponUsing() {
		Singleton.Player.PrimaryWeapon.RegisterWeaponInGameplay();
		Singleton.Player.SecondaryWeapon.RegisterWeaponInGameplay();
	}

	/// <summary>
	/// Runs in Awake and strips scene objects according to the quality flags. With sun flares off,
	/// every light loses its flare, and if halos are off too the whole light object is destroyed.
	/// With halos off, halo components are removed, and each halo manager object loses its renderer
	/// parts and its particle child.
	/// </summary>
	private void AdjustQuality()
	{
		if (!Singleton.Quality.FX)
		{
			GameObject FX = GameObject.Find("FX");
			if (FX != null)
			{
				Destroy(FX);
			}
		}
		if (!Singleton.Quality.SunFlares)
		{
			bool removeLights = !Singleton.Quality.LightHalos;
			foreach (Light l in FindObjectsOfType(typeof(Light)))
			{
				l.flare = null;
				if (removeLights)
				{
					Destroy(l.gameObject);
				}
			}
		}
		if (!Singleton.Quality.LightHalos)
		{
			foreach (CKHalo halo in FindObjectsOfType(typeof(CKHalo)))
			{
				Destroy(halo);
			}
			
			foreach (CKHaloManager halos in FindObjectsOfType(typeof(CKHaloManager)))
			{
				GameObject halosobj = halos.gameObject;
				Destroy(halosobj.GetComponent<CKHaloManager>());
				Destroy(halosobj.GetComponent<MeshFilter>());
				Destroy(halosobj.GetComponent<MeshRenderer>());
				Destroy(Utils.FindObject(halosobj, "HalosParticleSystem(Clone)"));
			}
		}
	}

	/// <summary>
	/// Runs once, on the frame that loading reaches DONE, and starts the objective and the mission
	/// intro.
	/// </summary>
	void OnFirstWorkingUpdate() {
		if (null != Singleton.Objective) {
			Singleton.Objective.OnFirstWorkingUpdate();
		}
		_missionIntro.Start();
	}

	/// <summary>
	/// Preloads the reactix start, stop and use clips from asset bundles, along with the gunshot
	/// tail clip of the active mission's location.
	/// </summary>
	void InitSounds()
	{
		InitBulletHitSound();
		_reactixStartSound 	= AssetBundles.Load("Assets/Sounds/Player/reactix_effect_start.wav") as AudioClip;
		_reactixStopSound	= AssetBundles.Load("Assets/Sounds/Player/reactix_effect_end.wav") as AudioClip;
		_useReactixSound.Preload();

		string missionLocationGunshotTailSoundPath = Singleton.MissionManager.GetActiveMissionLocationInfo().GunshotTailSoundPath;
		GunshotTailSound = AssetBundles.Load(missionLocationGunshotTailSoundPath) as AudioClip;
	}

	// ============================================================
	// Melee Kill

	private bool CheckUnitForMelee(Unit unit) {
		// Returns true only for a live unit within MeleeKillDistance that is not running a
		// MovementExecutor and passes the facing test below.
		if (null == unit) {
			return false;
		}
		if (unit.IsNeutralized() || unit.IsDuringNeutralization) {
			return false;
		}
		Vector3 playerToEnemy = unit.transform.position - _playerTransform.position;
		// The distance is squared so that it can be compared with sqrMagnitude.
		float meleeKillDistanceSqr = Singleton.CommonConfig.MeleeKillDistance * Singleton.CommonConfig.MeleeKillDistance;
		bool isInRange = playerToEnemy.sqrMagnitude <= meleeKillDistanceSqr;
		if (!isInRange) {
			return false;
		}

		if (unit.GetMind().HasExecutorWithName("MovementExecutor")) {
			return false;
		}

		// unit can't be so close and with back to player
		Vector3 unitDirection = unit.transform.forward;
		// Both vectors are flattened so that height differences do not affect the facing test.
		unitDirection.y = 0;
		playerToEnemy.y = 0;
		// The dot is positive when the unit's forward points along the player-to-unit direction;
		// for example, a player at the origin and a unit at (0,0,1) facing +z give a dot of 1 and
		// a result of true.
		float dot = Vector3.Dot(playerToEnemy, unitDirection);
		bool isUnitLooksAtMe = dot > 0;

		return isUnitLooksAtMe;
	}

	/// <summary>
	/// While a kill or fail is running, the candidate stays frozen. Without a candidate, it takes
	/// the first eligible unit, but only in peace time. With one, it keeps the unit while
	/// CheckUnitForMelee still passes, and otherwise clears it so the next frame searches again.
	/// </summary>
	void CheckForMeleeEnemy() {
		if (_meleeKillStarted || _meleeFailStarted) {
			return;
		}
		if (null == _enemyForMeleeKill) {
			List<Unit> units = _enemiesManager.Units;
			foreach (Unit unit in units) {
				if (unit.IsNeutralized()) {
					continue;
				}
				if (!unit.GetProp().CanBeKilledByMelee) {
					continue;
				}
				if (CheckUnitForMelee(unit)) {
					if (!_isPeaceTime) {
						continue;
					}
					_enemyForMeleeKill = unit;
					break;
				}
			}
		} else {
			if (!CheckUnitForMelee(_enemyForMeleeKill)) {
				_enemyForMeleeKill = null;
			}
		}
	}

	/// <summary>
	/// The button appears only when every condition holds, and showing or hiding happens only on a
	/// change. While visible, it follows a point 0.3 units above the enemy's body, projected into
	/// HUD space each frame.
	/// </summary>
	void UpdateMeleeKillButtonPos() {
		bool isMeleeEnemyExists = null != _enemyForMeleeKill;
		bool isFirstPersonView = PlayerController.InFirstPersonView;
		bool isKillingNow = _meleeKillStarted || _meleeFailStarted;
		bool canShowMeleeKillButton =
				PeaceTime &&
				!PlayerController.ThrowingGrenade &&
				!ShowKnifeKillButton &&
				isMeleeEnemyExists &&
				PlayerController.IsInCover() &&
				!isFirstPersonView &&
				!isKillingNow &&
				!PlayerController.IsInKnifeMode &&
				!PlayerController.PlantingBombInProgress &&
				!PlayerController.DefuseBombInPregress &&
				!PlayerController.DetonateBombInProgress &&
				!PlayerController.BombExplosed &&
				Singleton.Objective.IsObjectiveStateInGame;

		if (!canShowMeleeKillButton) {
			if (MeleeKillButtonVisible) {
				HideMeleeKillButton();
			}
			return;
		}
		if (!MeleeKillButtonVisible) {
			ShowMeleeKillButton();
		}
		Vector3 wPos = _enemyForMeleeKill.GetBody().BodyTransform.position;
		wPos.y += 0.3f;
		HUD_Utils.WorldToHUD(wPos, ref MeleeKillButtonPos);
	}

	void ShowMeleeKillButton() {
		MeleeKillButtonVisible = true;
		// The third-person cursor is hidden so that it does not overlap the melee button.
		HUD.SetThirdPersonCursorVisible(false);
	}
	
	void HideMeleeKillButton() {
		MeleeKillButtonVisible = false;
		bool isFirstPersonView = PlayerController.InFirstPersonView;
		if (!isFirstPersonView) {
			if (!_meleeKillStarted) {	// когда начинается анимация убийства, то курсор уже был скрыт (надо вернуть на место)
				HUD.SetThirdPersonCursorVisible(true);
			}
		}
	}

	// ============================================================
	// Throwing

	void UpdateThrowModes(float knifeSqrRange, float grenadeSqrRange) {
		_enemiesForKnifeAttack.Clear();
		_enemiesForGrenadeAttack.Clear();
		_knifeAttackButtonsPos.Clear();
		_grenadeAttackButtonsPos.Clear();

		foreach (Unit unit in _enemiesManager.Units) {
			if (null == unit) {
				continue;
			}
			if (unit.IsNeutralized() || unit.IsDuringNeutralization) {
				continue;
			}
			Vector3	playerToEnemy = unit.transform.position - _playerTransform.position;

			if (unit.GetProp().CanBeKilledByKnife && playerToEnemy.sqrMagnitude <= knifeSqrRange) {
				Vector3 worldPos = unit.GetBody().ChestPosition;
				Vector3 huePos = Vector3.zero;
				if (PlayerController.CanSeeEnemy(worldPos) && HUD_Utils.WorldToHUD(worldPos, ref huePos)) {
					_enemiesForKnifeAttack.Add(unit);
					_knifeAttackButtonsPos.Add(huePos);
				}
			}

			if (playerToEnemy.sqrMagnitude <= grenadeSqrRange) {
				Vector3 worldPos = unit.GetBody().ChestPosition;
				Vector3 hudPos = Vector3.zero;
				if (PlayerController.CanSeeEnemy(worldPos) && HUD_Utils.WorldToHUD(worldPos, ref hudPos)) {
					_enemiesForGrenadeAttack.Add(unit);
					_grenadeAttackButtonsPos.Add(hudPos);
				}
			}
		}
	}

	/// <summary>
	/// The fade-in starts once less than 1 second of the melee cutscene remains. After the cutscene
	/// ends, it fades out, clears all melee flags and makes every surviving enemy body visible
	/// again.
	/// </summary>
	void UpdateMelee() {
		CheckForMeleeEnemy();
		UpdateMeleeKillButtonPos();

		// Fading
		if (!_meleeFadeStarted) {
			if ((PlayerController.MeleeFailInProgress && PlayerController.GetTimeToFinishCutScene(PlayerModel.CutSceneType.MeleeFail) < 1.0f) ||
				(PlayerController.MeleeKillInProgress && PlayerController.GetTimeToFinishCutScene(PlayerModel.CutSceneType.MeleeKill) < 1.0f)) {
					_meleeFadeStarted = true;
					HUD.Fader.FadeIn();
			}
		}

		bool isKillingNow = _meleeKillStarted && !PlayerController.MeleeKillInProgress;
		bool isFailingNow = _meleeFailStarted && !PlayerController.MeleeFailInProgress;
		if (!isKillingNow && !isFailingNow) {
			return;
		}

		HUD.Fader.FadeOut();
		_meleeKillStarted = false;
		_meleeFailStarted = false;
		_meleeFadeStarted = false;
		List<Unit> units = _enemiesManager.Units;
		foreach (Unit unit in units) {
			if (!unit.IsNeutralized() && !unit.IsDuringNeutralization) {
				unit.GetBody().SetVisible(true);
			}
		}
	}

	void UpdateThrowGrenadeButton() {
	}

	// ============================================================

	Vector3 _screenCenter;

	LayerMask _layerMask;
	int _enemyLayer;

	/// <summary>
	/// Clears the targets first, so they stay null when nothing or a non-enemy is hit; HitInfo is
	/// stored even on a miss, in which case it holds the default struct.
	/// </summary>
	void MakeRaycast() {
		EnemyCollider = null;
		HitTarget = null;
		Ray ray = MainCamera.ScreenPointToRay(_screenCenter);
		RaycastHit info;
		if (Physics.Raycast(ray, out info, Mathf.Infinity, _layerMask)) {
			bool itIsEnemy = info.transform.gameObject.layer == _enemyLayer;
			bool itIsNewCollider = info.collider != EnemyCollider;
			// EnemyCollider was just cleared, so any enemy hit counts as new, and the HitTarget
			// comparison below runs against null.
			if (itIsEnemy && itIsNewCollider) {
				EnemyCollider = info.collider;
				IHitTargetHuman enemyBase = EnemyCollider.GetComponent<HitTargetHuman>().Base as IHitTargetHuman;
				if (enemyBase != HitTarget && IsAutoAimScopeEquiped() && enemyBase != null) {
					AutoAimUnit = Utils.FindComponentInParents<Unit>(EnemyCollider.transform);
					HUD.UnitTags.AddAutoAimSymbol(AutoAimUnit);
				}
				HitTarget = enemyBase;
			}
		}
		HitInfo = info;
	}

	/// <summary>
	/// A paused frame returns before the grenade timer advances. Loading frames and frames after
	/// the mission result skip the gameplay ticks. The remaining managers update in the fixed order
	/// below.
	/// </summary>
	void Update() {

		if (IsPaused) {
			return;
		}

		_timeSinceLastUnitGrenadeThrowing += Time.deltaTime;

		bool doingLoading = UpdateLoading();
		if (doingLoading) {
			return;
		}

		if (Singleton.Objective == null || Singleton.Objective.WasMissionResultSetted) {
			return;
		}

		bool	cutScene 			= PlayerController.IsCutSceneInProgress();
		// Only the grenade whose ID is "1" can trigger the grenade attack buttons.
		bool	isMeleeGrenade		= Singleton.Player.CurrentGrenade.ID == "1";
		bool	knifeKillButton		= !cutScene	&& PlayerController.IsInKnifeMode		&& ShowKnifeKillButton		&& !PlayerController.UnfetchingKnife;
		bool	grenadeKillButton	= !cutScene	&& isMeleeGrenade && PlayerController.IsInGrenadeMode	&& ShowGrenadeKillButton	&& !PlayerController.UnfetchingGrenade;
		bool	attackButton		= knifeKillButton || grenadeKillButton;

		bool	attackButtonVisible = HUD_Controls.AttackButtonsManager.IsVisible;
		// The attack buttons are shown or hidden only on a change; when shown, knife mode takes
		// priority over grenade mode.
		if (attackButton && !attackButtonVisible) {
			HUD_Controls.AttackButtonsManager.Mode = knifeKillButton ?
				HUD_ThrowAttack.EMode.KNIFE : HUD_ThrowAttack.EMode.FRAG_GRENADE;
			HUD_Controls.AttackButtonsManager.Show();
		}
		else if (!attackButton && attackButtonVisible) {
			HUD_Controls.AttackButtonsManager.Hide();
		}

		_coverFireTimer.Update(Time.deltaTime);

		MakeRaycast();
		_missionIntro.Update();

		_bulletCamera.Update();

		PlayerController.UpdateImpl();

		_enemiesManager.Update();

		_navNodeManager.Update();

		_unitScheduler.Update();

		_trailManager.DoUpdate();

		_unitScoreManager.Update();

		UpdateMelee();

		UpdateThrowModes(KNIFE_KILL_DISTANCE_SQR, Singleton.CommonConfig.ThrowGrenadeRangeSqr);

		LocationSounds.Update();

		// The auto-aim unit is dropped when it is neutralized, when the scope loses auto-aim, or
		// when a knife or grenade attack mode or throw is active.
		if (null != AutoAimUnit) {
			bool unitIsStillInBounds = true;

			//если у юнита уже нет auto-aim картинки - то автоматически подумать, что его и не было
			unitIsStillInBounds &= !AutoAimUnit.IsNeutralized();

			//ограничение на прицел, если прицел сменили - нет символов
			unitIsStillInBounds &= IsAutoAimScopeEquiped();

			//ограничения на режим атаки - переключение режимов предмета/ гранаты - нет символов
			unitIsStillInBounds &= !knifeKillButton && !PlayerController.IsThrowingKnife();
			unitIsStillInBounds &= !grenadeKillButton && !PlayerController.ThrowingGrenade;

			if (!unitIsStillInBounds)
				AutoAimUnit = null;
		}

		if (_killingSpreeManager != null) _killingSpreeManager.Update();
	}

	/// <summary>
	/// Waits for Ready because the player controller exists only after LateAwake.
	/// </summary>
	void LateUpdate() {
		if (Ready) {
			PlayerController.LateUpdateImpl();
		}
	}
	
	bool IsAutoAimScopeEquiped() {
		Weapon weapon = PlayerController.ActiveWeapon;
		bool result = weapon.CurrentScope != null && weapon.CurrentScope.IsAutoAim;
		return result;
	}

	public bool NeedToShowAutoAimOn(Unit unit) {
		bool result = unit == AutoAimUnit;
		return result;
	}
	
	LoadingState _loadingState;
	int _loadingStateFrameCounter;
	AsyncOperation _hudLoadingAsyncOp;
	public UnityEngine.Camera MainCamera { get; private set; }

	/// <summary>
	/// Returns true while Update should skip gameplay. For example, once the HUD is done,
	/// WAITING_HUD lasts 3 frames and then calls LateAwake, and WAITING_WORLD waits 3 more.
	/// WAITING_UPDATES returns false, so gameplay runs for its 3 frames even though Ready is still
	/// false.
	/// </summary>
	bool UpdateLoading() {
		switch (_loadingState) {
			case LoadingState.LOADING_HUD: {
				if (_hudLoadingAsyncOp.isDone) {
					_hudLoadingAsyncOp = null;

					_loadingState = LoadingState.WAITING_HUD;
					_loadingStateFrameCounter = LOADING_STATE_SWITCH_TIME;
				}
				return true;
			}
			case LoadingState.WAITING_HUD: {
				if (--_loadingStateFrameCounter <= 0) {
					LateAwake();
					_loadingState = LoadingState.WAITING_WORLD;
					_loadingStateFrameCounter = LOADING_STATE_SWITCH_TIME;
				}
				return true;
			}
			case LoadingState.WAITING_WORLD: {
				if (--_loadingStateFrameCounter <= 0) {
					_loadingState = LoadingState.WAITING_UPDATES;
					_loadingStateFrameCounter = LOADING_STATE_SWITCH_TIME;
				}
				return true;
			}
			case LoadingState.WAITING_UPDATES: {
				if (--_loadingStateFrameCounter <= 0) {
					_loadingState = LoadingState.DONE;
					OnFirstWorkingUpdate();
				}
				return false;
			}
			default: {
				return false;
			}
		}
	}

	// ============================================================

	public void Reset()
	{
		IsPaused = false;
		PeaceTime = true;

		Singleton.ObjectiveManager.Reset();

		PlayerController.Reset();

		Singleton.MissionManager.LoadActiveMission();
	}

	#region Fast Set and Get

	float _timeSpeed = 1f;
	bool _isPeaceTime = true;
	bool _isPaused;
	bool _isPlayerInputLocked;
	bool _isCoverFire;

	public static float TimeSpeed { get { return _instance._timeSpeed; } set { _instance._timeSpeed = value; } }
	public static bool PeaceTime{
		get {
			return _instance._isPeaceTime;
		}
		// Setting true always calls the peace music, even when the value is unchanged. The war
		// music, objective and location notifications run only on a change from true to false.
		set {
			if (value) {
				_instance._emotionMusic.PeaceTime();
			}
			if (_instance._isPeaceTime == value) {
				return;
			}
			_instance._isPeaceTime = value;
			if (!value) {
				_instance._emotionMusic.WarTime();

				Singleton.Objective.OnPeaceTimeEnded();
				World.LocationSounds.OnPeaceTimeEnded();
			}
		}
	}
	public static bool IsCoverFire() { return _instance._isCoverFire; }

	/// <summary>
	/// Cover fire lasts 3 seconds of Update delta time; the timer callback registered in Awake then
	/// clears the flag.
	/// </summary>
	public static void StartCoverFireMode() {
		_instance._isCoverFire = true;
		_instance._coverFireTimer.Start(3f);
	}

	void OnCoverFireFinished() {
		_instance._isCoverFire = false;
	}

	/// <summary>
	/// The getter tolerates a missing instance. The setter uses a time scale of 0 while paused, 0.2
	/// in reactix mode and 1 otherwise, and in reactix mode it also mutes or restores the camera
	/// sound effects.
	/// </summary>
	public static bool IsPaused { get { return (_instance != null) ? _instance._isPaused : false;}
		set {
			_instance._isPaused = value;
			Time.timeScale = value ? 0f : (Singleton.Player.IsReactixMode ? 0.2f : 1.0f);

			if (IsInReactixMode()) {
				if (value) { // Turn off sound effects if game is in pause
					Instance._mainCameraScript.SetSoundEffectsEnabled(false);
				}
				else if(!Singleton.MissionManager.ActiveMission.IsForfeited)
				{
				Instance._mainCameraScript.SetSoundEffectsEnabled(true);
				}
			}
		}
	}

	public static bool PlayerInputLocked { get { return _instance._isPlayerInputLocked; } set { _instance._isPlayerInputLocked = value; } }

	public static void ShootStart()	{ PlayerController.StartShooting(); }
	public static void ShootStop() { PlayerController.StopShooting(); }
	public static void SwitchWeapon() { PlayerController.SwitchWeapon(); }
	public static void WeaponSwitched() {HUD.OnWeaponSwitched();}
	public static void Zoom() { Shaker.StopShaking(); PlayerController.Zoom(); }
	public static void Reload() { PlayerController.Reload(); }
	public static void SwitchView() { PlayerController.SwitchView(); }
	/// <summary>
	/// After switching, the knife button flag is set to the opposite of the new knife mode, and the
	/// melee button is hidden.
	/// </summary>
	public static void SwitchKnifeMode() {
		PlayerController.SwitchKnifeMode();
		World.ShowKnifeKillButton = !PlayerController.IsInKnifeMode;
		Instance.MeleeKillButtonVisible = false;
	}

	public static void SwitchGrenadeMode()	{
		PlayerController.SwitchGrenadeMode();
		World.ShowGrenadeKillButton = !PlayerController.IsInGrenadeMode;
		Instance.MeleeKillButtonVisible = false;
	}
	
	public static void ThrowGrenade()	{
		if (PlayerController.IsCutSceneInProgress()) {
			return;
		}
		Instance.MeleeKillButtonVisible = false;
	}

	public static void PlantBomb()
	{
		// The casts assume that the current objective has the matching type for this button.
		ObjectiveBomber bomberObjective = (ObjectiveBomber)Singleton.Objective;
		bomberObjective.OnPlantBombButtonPressed();
	}

	public static void Defuse()
	{
		ObjectiveDefuse defuseObjective = (ObjectiveDefuse)Singleton.Objective;
		defuseObjective.OnDefuseButtonPressed();
	}

	/// <summary>
	/// The index refers to the lists built by the most recent UpdateThrowModes; the Unity bool
	/// check is false for a destroyed unit.
	/// </summary>
	public void KnifeKill(int unitId) {
		Unit unit = _enemiesForKnifeAttack[unitId];
		if (unit) {
			PlayerController.ThrowKnife(unit);
			ShowKnifeKillButton = false;
		}
	}

	public void ThrowGrenade(int unitId) {
		Unit unit = _enemiesForGrenadeAttack[unitId];
		if (unit) {
			PlayerController.ThrowGrenade(unit);
			ShowGrenadeKillButton = false;
		}
	}

	public void PlayerWasHitSomethingWithKnife(Unit target, HitParams hitParams) {
		target.OnKnifeHit(hitParams);
		HUD.SetThirdPersonCursorVisible(true);

		HitEffect blood = HitEffects.AttachHitEffect(target.GetBody().BodyTransform.gameObject, HitEffectsManager.EHitEffects.BLOOD_BIG);
		if(blood != null)
			blood.OnHit(hitParams);
	}

	/// <summary>
	/// Only bullets numbered 0 and 1 are processed, so BulletNumber 2 returns at once. With an
	/// auto-aim scope and a live AutoAimUnit, the hit is redirected to that unit's auto-aim target
	/// at its chest; otherwise the struck collider is used. The effect is skipped while the bullet
	/// camera holds back blood.
	/// </summary>
	public static void PlayerWasHitSomething(HitParams hitParams) {
		if (hitParams.BulletNumber >= 2) {
			return;
		}

		HitTarget hitTarget = null;
		HitEffect hitEffect = null;
		if (Instance.IsAutoAimScopeEquiped()) {
			Unit unit = Instance.AutoAimUnit;
			if (null != unit && !unit.IsNeutralized()) {
				hitTarget = unit.GetBody().AutoAimHitTarget;
				hitEffect = hitTarget.GetComponent<HitEffect>();
				hitParams.HitInfo.point = unit.GetBody().ChestPosition;
			}
		}
		if (null == hitTarget) {
			hitTarget = hitParams.HitInfo.collider.GetComponent<HitTarget>();
		}
		if (null != hitTarget) {
			hitTarget.OnHit(hitParams);
		}
		if (null == hitEffect) {
			hitEffect = hitParams.HitInfo.collider.GetComponent<HitEffect>();
		}
		if (null != hitEffect && !IsBloodStopedByBulletCamera()) {	// если включена кинокамера, то ничего не делаем (при этом всегда есть Hit Target))
			hitEffect.OnHit(hitParams);
		}
	}

	static bool IsBloodStopedByBulletCamera()
	{
		return _instance._bulletCamera.IsBloodStoped();
	}

	/// <summary>
	/// Tears down the managers and unregisters callbacks; nulling _instance makes IsPaused and
	/// StopEmotionMusic return early afterwards.
	/// </summary>
	public void OnDestroy() {
		_gameplay.Destroy();
		_gameplay = null;
		if (null != _location) { _location.Destroy(); }
		_location = null;
		if (null != _emotionMusic) { _emotionMusic.Destroy(); }
		_emotionMusic = null;

		Singleton.Player.RemoveOnStopUsingReactixDelegate(StopUsingReactix);

		Singleton.Challenges.RemoveChallengeCompletedAction(OnChallengeCompleted);

		GunshotTailSound = null;

		_instance = null;
	}
	#endregion Fast Set and Get

	#region Bullet Camera

	public static bool IsBulletCameraActive() { return _instance._bulletCamera.IsActive(); }
	public static void StartBulletCamera(Unit target, HitParams info) { _instance._bulletCamera.Start(target, info); }

	#endregion Bullet Camera

	/// <summary>
	/// Checks the player's active weapon, and any shot without a silencer ends peace time.
	/// </summary>
	public static void ShotOccured(Weapon weapon) {
		Weapon activeWeapon = PlayerController.ActiveWeapon;
		if (!activeWeapon.IsSilencerAttached && !activeWeapon.IsOriginalySilent) {
			PeaceTime = false;
		}
	}

	// ============================================================
	// Reactix here

	public static bool IsInReactixMode()
	{
		return Singleton.Player.IsReactixMode;
	}
	
	SoundNameSet _useReactixSound = new SoundNameSet(new string[]{"Assets/Sounds/Player/use_reactix_1.wav", "Assets/Sounds/Player/use_reactix_2.wav"});

	/// <summary>
	/// The player's state changes first. The timer starts if the player is now in reactix mode, and
	/// the start sounds, blur, music stop and camera sound effects run only on entering the mode,
	/// not on extending it.
	/// </summary>
	public void StartUsingReactix(int seconds, bool isBonus)
	{
		bool wasInReactixMode = IsInReactixMode();
		Singleton.Player.StartUsingReactix(seconds, isBonus);

		if(IsInReactixMode())
			HUD.StartReactixTimer(seconds);

		if (!wasInReactixMode)
		{
			Singleton.Sound.Play(_useReactixSound.GetRandomClip());
			Singleton.Sound.Play(_reactixStartSound);
			_postProcessManager.StartFX(PostEffectsProcess.PostEffect.HitBlur);
			_emotionMusic.StopMusic();
			
			_mainCameraScript.SetSoundEffectsEnabled(true);
		}
	}

	/// <summary>
	/// Registered as the player's stop delegate in LateAwake. A stunned player keeps the post
	/// effect and time scale, and the music resumes according to the current peace state.
	/// </summary>
	public void StopUsingReactix()
	{
		Singleton.Player.StopUsingReactix();
		HUD.StopReactixTimer();
		Singleton.Sound.Play(_reactixStopSound);
		if (!_playerController.IsPlayerStunned)
		{
			_postProcessManager.StopFX();
			
			Time.timeScale = 1;
			_mainCameraScript.SetSoundEffectsEnabled(false);
		}

		if (PeaceTime)
			_emotionMusic.PeaceTime();
		else
			_emotionMusic.WarTime();
	}
	
	// End of reactix
	// ============================================================
		
	void OnChallengeCompleted(Challenge challenge) {
		HUD.ShowChallengeCompleteMessage(challenge.NameLocalized);
		_challengesCompletedInGameplay.Add(challenge);
		PlayerController.Sound.PlayChallengeCompletedSound();
	}

	/// <summary>
	/// Static, so it survives the World and can be read after gameplay; LateAwake clears it.
	/// </summary>
	static List<Challenge> _challengesCompletedInGameplay = new List<Challenge>();
	public static List<Challenge> GetChallengesCompletedInGameplay() {
		return _challengesCompletedInGameplay;
	}
	// ==========
	public void Explosion() {
		if (ExplosionEvent != null)
			ExplosionEvent();
	}
	// ==========

	SoundNameSet _bulletHitSounds = new SoundNameSet(
		new string[] {
			"Assets/Sounds/BulletHit/Bullet_impact_concrete_rev2_2.wav",
			"Assets/Sounds/BulletHit/Bullet_impact_concrete_rev2_3.wav",
			"Assets/Sounds/BulletHit/Bullet_impact_concrete_rev2_6.wav",
			"Assets/Sounds/BulletHit/bullet_ricochet_2.wav",
			"Assets/Sounds/BulletHit/guns_bullet_shot_ricochet_4.wav",
			"Assets/Sounds/BulletHit/guns_bullet_shot_ricochet_10.wav",
			"Assets/Sounds/BulletHit/guns_bullet_shot_ricochet_17.wav"});

	AudioSource _bulletHitAudio;
	Transform _bulletHitAudioTransform;

	/// <summary>
	/// A single AudioSource, parented to the World, is reused for all impacts, with linear rolloff
	/// from 1 to 10 units.
	/// </summary>
	void InitBulletHitSound() {
		GameObject obj = new GameObject("BulletHitSound");
		_bulletHitAudio = obj.AddComponent<AudioSource>();
		_bulletHitAudio.playOnAwake = false;
		_bulletHitAudio.rolloffMode = AudioRolloffMode.Linear;
		_bulletHitAudio.minDistance = 1f;
		_bulletHitAudio.maxDistance = 10f;
		_bulletHitAudioTransform = obj.transform;
		_bulletHitAudioTransform.parent = this.transform;
		_bulletHitSounds.Preload();
	}

	/// <summary>
	/// Moves the shared source to the hit point and picks a random clip, so a new hit cuts off the
	/// one still playing.
	/// </summary>
	public void PlayBulletHitSound(Vector3 pos) {
		_bulletHitAudioTransform.position = pos;
		_bulletHitAudio.clip = _bulletHitSounds.GetRandomClip();
		_bulletHitAudio.volume = Singleton.GameOptions.SoundVolume.Get();
		_bulletHitAudio.Play();
	}

	/// <summary>
	/// Returns quietly when no World exists.
	/// </summary>
	public static void StopEmotionMusic() {
		if (null == _instance) {
			return;
		}
		_instance._emotionMusic.StopMusic();
		_instance._location.Stop();
	}

	#region UI Tutorial

	/// <summary>
	/// The stored flag defaults to true, so the popup is shown once. It pauses the game, stores
	/// false, and unpauses when the popup closes.
	/// </summary>
	public static void CheckFirstUnitGrenadeThrowing()
	{
		bool firstTime = StorageHelper.ReadBool("World.FirstUnitGrenadeThrowing", true);
		if (firstTime)
		{
			IsPaused = true;
			StorageManagerCached.WriteCached("World.FirstUnitGrenadeThrowing", false);
			
			string path = "Assets/GUI/Prefabs/Endless/EnemyFragGrenadesPopup.prefab";
			GameObject popup = Utils.LoadAndInstantiateFromAssetBundles(path);
			PopupWindow pw = PopupsManager.CreateOKPopupWindow(Strings.GetString("Enemy Frag Grenades"), popup);
			pw.RemoveCurrency();
			pw.AddOnCloseDelegate( () =>
			                      {
				IsPaused = false;
			});
		}
	}

	#endregion UI Tutorial

	/// <summary>
	/// The states are passed through in declaration order by UpdateLoading, ending in DONE.
	/// </summary>
	enum LoadingState
	{
		LOADING_HUD,
		WAITING_HUD,
		WAITING_WORLD,
		WAITING_UPDATES,
		DONE
	}
}
