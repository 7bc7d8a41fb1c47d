/*
 * Drives the third-person player body: it swaps the skinned model between per-weapon, knife,
 * grenade, tutorial and cut-scene animation rigs, plays named clips through an AnimationTracker
 * and turns clip completions into game events. Requests such as SwitchWeapon, FetchKnife,
 * ThrowGrenade or Reload start a clip and set a flag in _state. OnModelAnimationComplete then
 * reads those flags and the finished clip's name to run the next step, until the chain ends by
 * clearing the flag and invoking OnAnimationComplete. Cut scenes run on a separate path:
 * PlayCutScene moves the model onto a cut-scene rig, locks input and drives Camera.main, and
 * UpdateCutScene polls each frame until the clip stops and CanStopCutScene puts the normal rig
 * back. Load must run before any of this, and BindWeapon or SetPrimaryWeapon must run before any
 * animation is played.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ThirdPersonPlayerModel : PlayerModel
{
	/// <summary>
	/// Receives the logical animation or action that just finished. For ordinary clips this is
	/// mapped back from the clip name.
	/// </summary>
	public delegate void AnimaionCompleteDelegate(ThirdPersonPlayerModel.EAnimation anim);

	/// <summary>
	/// Flags for multi-clip sequences that are still running. The values are distinct powers of
	/// two; SWITCH_WEAPON_OUT takes 2 implicitly.
	/// </summary>
	private enum EState
	{
		SWITCH_WEAPON_IN = 1,
		SWITCH_WEAPON_OUT,
		GRENADE_THROW = 4,
		FETCH_KNIFE = 8,
		UNFETCH_KNIFE = 16,
		KNIFE_THROW = 32,
		FETCH_GRENADE = 64,
		UNFETCH_GRENADE = 128
	}

	/// <summary>
	/// The numeric values are the ids registered in Load. For example, 12 (COVER_IN) and 13
	/// (COVER_OUT) both map to the clip "transition".
	/// </summary>
	public enum EAnimation
	{
		NONE,
		IDLE,
		RUN,
		FETCH_KNIFE,
		UNFETCH_KNIFE,
		THROW_KNIFE_RELEASED,
		THROW_KNIFE,
		HIDE_WEAPON,
		COVER_SIDE_RUN_IN,
		COVER_SIDE_RUN_IN_SAME_TYPE,
		COVER_RUN_IN,
		COVER_RUN_OUT,
		COVER_IN,
		COVER_OUT,
		IDLE_ALT,
		IDLE_ALT_SNIPER,
		FETCH_GRENADE,
		UNFETCH_GRENADE,
		THROW_GRENADE,
		SWITCH_WEAPON,
		TURN
	}

	/// <summary>
	/// Selects the pose suffix that AppendAnimationSuffix adds to a clip name. NONE adds nothing.
	/// </summary>
	public enum AnimationType
	{
		NONE,
		SEAT_LEFT,
		SEAT_RIGHT,
		STAND_LEFT,
		STAND_RIGHT
	}

	/// <summary>
	/// Elevation above the horizontal, in degrees, that CalcThrowVelocity uses for every grenade
	/// throw.
	/// </summary>
	private const float THROWING_ANGLE = 30f;

	/// <summary>
	/// Set only by PlayTutorialHitting and never cleared, so once it is set it is also invoked when
	/// later cut scenes end.
	/// </summary>
	private PlayerModel.CutSceneCompleteDelegate _onCutSceneCompletedDelegate;

	/// <summary>
	/// NONE disables the alternative idle in Update.
	/// </summary>
	private ThirdPersonPlayerModel.EAnimation _altIdleAnimation;

	/// <summary>
	/// Child object created under the rig's Bip01 by SetAnimation, so it follows the animated root.
	/// Rotation and BodyRotation read from it.
	/// </summary>
	private Transform _forward;

	/// <summary>
	/// None while no cut scene runs. UpdateCutScene does nothing while it is None.
	/// </summary>
	private PlayerModel.CutSceneType _cutSceneType;

	/// <summary>
	/// Camera dummy inside the cut-scene rig. UpdateCutScene copies its pose to Camera.main every
	/// frame.
	/// </summary>
	private Transform _cutSceneCameraTransform;

	private Vector3 _cutScenePlayerForward = Vector3.zero;

	/// <summary>
	/// Seconds spent in the idle clip, added up until it reaches AlternativeIdleDelay.
	/// </summary>
	private float _idleDuration;

	/// <summary>
	/// The visible skinned mesh. Its own Animation is kept stopped, because motion comes from
	/// whichever rig is current in _animationObject.
	/// </summary>
	private GameObject _model;

	private Animation _animation;

	/// <summary>
	/// Prop such as the C4 that is attached to a bomb cut-scene rig.
	/// </summary>
	private GameObject _handObject;

	private bool _mirrorCutSceneCamera;

	private Transform _knifeDummy;

	private Transform _weaponDummy;

	private Transform _weaponStorageDummy;

	/// <summary>
	/// Pose of the storage dummy captured in Load. SetAnimation and BindWeapon restore it after
	/// reparenting, which discards any earlier StorageRotation turn.
	/// </summary>
	private Vector3 _weaponStorageDummyLocalPos = Vector3.zero;

	private Quaternion _weaponStorageDummyLocalRot = Quaternion.identity;

	private Weapon _currentWeapon;

	/// <summary>
	/// Weapon carried on the storage dummy rather than in the hand.
	/// </summary>
	private Weapon _storedWeapon;

	/// <summary>
	/// Target of a two-step animated switch. It is applied when the "switch_in" clip finishes.
	/// </summary>
	private Weapon _nextWeapon;

	/// <summary>
	/// Holds the EState flags read by OnModelAnimationComplete. PlayCutScene resets it so pending
	/// sequences cannot act during a cut scene.
	/// </summary>
	private State _state = new State("ThirdPlayerModel");

	/// <summary>
	/// Pose last requested. Completion steps reuse it to build suffixed clip names.
	/// </summary>
	private ThirdPersonPlayerModel.AnimationType _animType;

	private bool _isReloading;

	private List<string> _animationQueue = new List<string>();

	private Transform _bipTransform;

	private Transform _headTransform;

	/// <summary>
	/// Last clip started without queueing. BindWeapon replays it on the new rig so a weapon change
	/// keeps the current pose.
	/// </summary>
	private string _currAnimationName;

	private GameObject _tutorialHittingAnimationObject;

	private GameObject _meleeKillFailedAnimationObject;

	/// <summary>
	/// Counts down the cut-scene clip length in unscaled time. GetTimeToFinishCutScene reports its
	/// remaining time.
	/// </summary>
	private ManualTimer _currentAnimationObjectTimer;

	private Transform _currentAnimationBip;

	private GameObject _currentAnimationObject;

	private GameObject _plantingBombAnimationObject;

	/// <summary>
	/// Rig currently driving the model. SetAnimation replaces it.
	/// </summary>
	private GameObject _animationObject;

	private GameObject _tutorialAnimationObject;

	/// <summary>
	/// Rig that was active before the tutorial rig was switched in. It is restored when
	/// UseCustomAnimationForTutorial is called with false.
	/// </summary>
	private GameObject _savedAnimationObject;

	private GameObject _playerDeathAnimationObject;

	private GameObject _playerWasExplodedAnimationObject;

	private GameObject _timerExpiredAnimationObject;

	private GameObject _timerExpiredAnimationObjectEnemy;

	private AnimationList _animationList = new AnimationList();

	private GameObject _knifeAnim;

	private GameObject _grenadeAnim;

	private HandGrenade _grenade;

	private Vector3 _grenadeDest = Vector3.zero;

	private Knife _knife;

	private bool _isVisible;

	private AnimationTracker _at;

	/// <summary>
	/// Unit the thrown knife flies to once "knife_throw_in" completes.
	/// </summary>
	private Unit _knifeDest;

	/// <summary>
	/// Enemy position before a melee cut scene moved it. A failed melee restores it.
	/// </summary>
	private Vector3 _unitPosBeforeMeleeKill;

	private Unit _unitForMeleeKill;

	/// <summary>
	/// Whether the knife was showing before a cut scene hid it. CanStopCutScene uses it to show the
	/// knife again.
	/// </summary>
	private bool _knifeVisible;

	/// <summary>
	/// The getter is private, so only this class invokes it. Several completion branches invoke it
	/// without a null check, so it must be assigned before weapon switches, fetches or throws.
	/// </summary>
	public ThirdPersonPlayerModel.AnimaionCompleteDelegate OnAnimationComplete
	{
		private get;
		set;
	}

	/// <summary>
	/// Compared with _idleDuration, which adds Time.deltaTime, so it is measured in scaled seconds.
	/// </summary>
	public float AlternativeIdleDelay
	{
		get;
		set;
	}

	public Quaternion Rotation
	{
		get
		{
			return this._forward.rotation;
		}
	}

	/// <summary>
	/// These flags stay set from the start of each sequence until its final clip completes in
	/// OnModelAnimationComplete.
	/// </summary>
	public bool IsGrenadeThrowing
	{
		get
		{
			return this._state.IsInState((int)ThirdPersonPlayerModel.EState.GRENADE_THROW);
		}
	}

	public bool IsGrenadeFetching
	{
		get
		{
			return this._state.IsInState((int)ThirdPersonPlayerModel.EState.FETCH_GRENADE);
		}
	}

	public bool IsGrenadeUnfetching
	{
		get
		{
			return this._state.IsInState((int)ThirdPersonPlayerModel.EState.UNFETCH_GRENADE);
		}
	}

	public bool IsKnifeThrowing
	{
		get
		{
			return this._state.IsInState((int)ThirdPersonPlayerModel.EState.KNIFE_THROW);
		}
	}

	public bool IsKnifeFetching
	{
		get
		{
			return this._state.IsInState((int)ThirdPersonPlayerModel.EState.FETCH_KNIFE);
		}
	}

	public bool IsKnifeUnfetching
	{
		get
		{
			return this._state.IsInState((int)ThirdPersonPlayerModel.EState.UNFETCH_KNIFE);
		}
	}

	public override void Init()
	{
	}

	/// <summary>
	/// Identity until SetAnimation has created _forward.
	/// </summary>
	public Quaternion BodyRotation
	{
		get
		{
			if (this._forward == null)
			{
				return Quaternion.identity;
			}
			return this._forward.rotation;
		}
	}

	/// <summary>
	/// The right axis of the Bip01 child, or zero before any rig is set.
	/// </summary>
	public Vector3 BodyDirection
	{
		get
		{
			if (this._forward == null)
			{
				return Vector3.zero;
			}
			return this._forward.right;
		}
	}

	/// <summary>
	/// Registers the clip names for each EAnimation id and loads the model and the optional
	/// cut-scene and weapon rigs. Which rigs exist depends on the tutorial, the objective type and
	/// whether the mission is a sniper mission, so fields for rigs that were not loaded stay null.
	/// </summary>
	public override void Load()
	{
		// The third argument is the reverse flag. It lets two ids share one clip, as with
		// "transition" played forward for COVER_IN (12) and backward for COVER_OUT (13).
		this._animationList.Add(1, "idle", false);
		this._animationList.Add(2, "run", false);
		this._animationList.Add(10, "cover_in", false);
		this._animationList.Add(11, "cover_out", false);
		this._animationList.Add(7, "switch_in", false);
		this._animationList.Add(4, "knife_unfetch", false);
		this._animationList.Add(12, "transition", false);
		this._animationList.Add(13, "transition", true);
		this._animationList.Add(14, "idle_alt", false);
		this._animationList.Add(8, "cover_in_side", false);
		this._animationList.Add(9, "cover_in_side_same", false);
		this._animationList.Add(15, "idle_alt_sniper", false);
		this._animationList.Add(20, "turn", false);
		this._model = Utils.LoadAndInstantiateFromAssetBundles("Assets/Characters/Player/Player.fbx");
		// Keeps each skinned mesh lit by probes and skinning even when off screen, because the
		// mesh follows bones of another rig.
		SkinnedMeshRenderer[] componentsInChildren = this._model.GetComponentsInChildren<SkinnedMeshRenderer>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			SkinnedMeshRenderer skinnedMeshRenderer = componentsInChildren[i];
			skinnedMeshRenderer.useLightProbes = true;
			skinnedMeshRenderer.updateWhenOffscreen = true;
		}
		this._model.animation.Stop();
		this._headTransform = Utils.FindTransform(this._model.transform, "Bip01 Head");
		this._weaponStorageDummy = Utils.FindTransform(this._model.transform, "StorageDummy");
		// Saves the storage dummy's authored local pose before it is reparented onto each rig's
		// spine.
		this._weaponStorageDummyLocalPos = this._weaponStorageDummy.localPosition;
		this._weaponStorageDummyLocalRot = this._weaponStorageDummy.localRotation;
		// The tutorial hitting rig is only loaded in the tutorial. Outside it, the scene's
		// tutorial cut-scene objects are destroyed, so PlayPlayerCutScene can only run in the
		// tutorial.
		if (Singleton.Tutorial.InProgress)
		{
			this._tutorialHittingAnimationObject = Utils.LoadAndInstantiateFromAssetBundles("Assets/Characters/Models/PlayerTutorial_01/PlayerTutorial_01.fbx");
			this._tutorialHittingAnimationObject.SetActiveRecursively(false);
		}
		else
		{
			GameObject gameObject = GameObject.Find("TutorialHittingCutScene");
			UnityEngine.Object.Destroy(gameObject);
			GameObject tutorialBossCamera = GameObject.Find("TutorialBossCamera");
			UnityEngine.Object.Destroy(tutorialBossCamera);
		}
		if (!Singleton.Tutorial.InProgress)
		{
			this._playerDeathAnimationObject = Utils.LoadAndInstantiateFromAssetBundles("Assets/Characters/Models/PlayerDeath/PlayerDeath.fbx");
			this._playerDeathAnimationObject.SetActiveRecursively(false);
			// The endless objective loads the knock rigs from the folder with the "_endless"
			// suffix; every other objective uses the folder without it.
			bool isEndless = Singleton.Objective.Type == ObjectiveType.EndLess;
			string path = "Assets/Characters/Models/implement_player_knock" + ((!isEndless) ? string.Empty : "_endless") + "/";
			this._timerExpiredAnimationObject = Utils.LoadAndInstantiateFromAssetBundles(path + "player.fbx");
			this._timerExpiredAnimationObject.SetActiveRecursively(false);
			this._timerExpiredAnimationObjectEnemy = Utils.LoadAndInstantiateFromAssetBundles(path + "enemy.fbx");
			this._timerExpiredAnimationObjectEnemy.SetActiveRecursively(false);
		}
		// Bomb rigs exist only for Bomber and Defuse objectives, which are the ones that can reach
		// the bomb cut scenes.
		if (Singleton.Objective.Type == ObjectiveType.Bomber || Singleton.Objective.Type == ObjectiveType.Defuse)
		{
			this._plantingBombAnimationObject = Utils.LoadAndInstantiateFromAssetBundles("Assets/Characters/Models/bombPlant/bombPlant.fbx");
			this._plantingBombAnimationObject.SetActiveRecursively(false);
			this._playerWasExplodedAnimationObject = Utils.LoadAndInstantiateFromAssetBundles("Assets/Characters/Models/PlayerDeath_02/PlayerDeath_02.fbx");
			this._playerWasExplodedAnimationObject.SetActiveRecursively(false);
		}
		// Sniper missions get no melee-fail, knife or grenade rigs, so _knife stays null and the
		// knife calls below check for it.
		if (!Singleton.MissionManager.ActiveMission.IsSniper())
		{
			this._meleeKillFailedAnimationObject = Utils.LoadAndInstantiateFromAssetBundles("Assets/Characters/Models/MeleeFail/player_animation.fbx");
			this._meleeKillFailedAnimationObject.SetActiveRecursively(false);
			this._knifeAnim = Utils.LoadAndInstantiateFromAssetBundles("Assets/Weapons/Animations/Knife/Knife.fbx");
			this._knifeAnim.SetActiveRecursively(false);
			this._knife = new Knife();
			this._knife.Load();
			this._knife.Hide();
			this._grenadeAnim = Utils.LoadAndInstantiateFromAssetBundles("Assets/Weapons/Animations/Grenade/Grenade.fbx");
			this._grenadeAnim.SetActiveRecursively(false);
		}
		this._knifeVisible = false;
	}

	/// <summary>
	/// Plays the pose-suffixed reload clip scaled to last exactly the weapon's ReloadTime, then
	/// queues idle. The flag is cleared in Update when the weapon stops reloading.
	/// </summary>
	public void Reload(ThirdPersonPlayerModel.AnimationType type)
	{
		string animationName = "reload";
		this.AppendAnimationSuffix(type, ref animationName);
		AnimationState animationState = this._animation[animationName];
		// The speed is the clip length divided by the reload time. For example, a 2 s clip with
		// ReloadTime 1 plays at speed 2 and ends after 1 s.
		this._at.Play(animationName, animationState.length / this._currentWeapon.ReloadTime, false);
		this.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, type, true);
		this._isReloading = true;
		this._currentWeapon.Reload();
	}

	private void FinishReload()
	{
		this._isReloading = false;
	}

	public void StopReloading()
	{
		this._currentWeapon.StopReloading();
		this._isReloading = false;
	}

	public void SetAlternativeIdleAnimation(ThirdPersonPlayerModel.EAnimation anim)
	{
		this._altIdleAnimation = anim;
	}

	/// <summary>
	/// Runs each frame. It handles the alternative idle, the cut-scene camera, reload completion
	/// and the knife, then advances the tracker and the cut-scene timer in unscaled time.
	/// </summary>
	public override void Update()
	{
		// Time only counts while the idle clip for the current pose is playing. It is not reset
		// when another clip plays, so the count picks up again on the next idle.
		if (this.IsAnimationPlaying(ThirdPersonPlayerModel.EAnimation.IDLE, this._animType) && this._altIdleAnimation != ThirdPersonPlayerModel.EAnimation.NONE)
		{
			this._idleDuration += Time.deltaTime;
			if (this._idleDuration >= this.AlternativeIdleDelay)
			{
				this.PlayAnimation(this._altIdleAnimation, this._animType, false);
				// Queued behind the alternative clip, so idle resumes once that clip ends.
				this.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, this._animType, true);
				this._idleDuration = 0f;
			}
		}
		this.UpdateCutScene();
		// The weapon owns the reload timing; the model only mirrors its end.
		if (this._isReloading && !this._currentWeapon.IsReloading)
		{
			this.FinishReload();
		}
		if (this._knife != null)
		{
			this._knife.Update();
		}
		// Dividing by timeScale undoes Unity's scaling of deltaTime. For example, timeScale 0.5
		// and deltaTime 0.01 pass 0.02 and 2. The guard avoids dividing by zero while paused.
		if (this._at != null && Time.timeScale > 0f)
		{
			this._at.Update(Time.deltaTime / Time.timeScale, 1f / Time.timeScale);
		}
		if (this._currentAnimationObjectTimer != null && Time.timeScale > 0.0001f)
		{
			this._currentAnimationObjectTimer.Update(Time.deltaTime / Time.timeScale);
		}
	}

	/// <summary>
	/// While a cut scene is active it keeps input locked and lets CanStopCutScene finish it when
	/// the clip stops. Until then it slaves Camera.main to the rig's camera dummy.
	/// </summary>
	private void UpdateCutScene()
	{
		if (this._cutSceneType == PlayerModel.CutSceneType.None)
		{
			return;
		}
		// Input is locked again every frame, so other code cannot unlock it while a cut scene is
		// running.
		if (!World.PlayerInputLocked)
		{
			World.PlayerInputLocked = true;
		}
		// Each type-specific check runs only for its own type. When the clip is still playing it
		// falls through to the general check, which also returns false, and the camera update
		// runs.
		if (this._cutSceneType == PlayerModel.CutSceneType.MeleeKill && this.CanStopCutScene(this._currentAnimationObject))
		{
			return;
		}
		if (this._cutSceneType == PlayerModel.CutSceneType.MeleeFail && this.CanStopCutScene(this._currentAnimationObject))
		{
			// CanStopCutScene has already restored the player. A failed melee also puts the enemy
			// back where it stood and applies the configured damage.
			this._unitForMeleeKill.transform.position = this._unitPosBeforeMeleeKill;
			World.PlayerController.ReceiveDamage(Singleton.CommonConfig.MeleeFailPlayerDamage);
			return;
		}
		if (this._cutSceneType == PlayerModel.CutSceneType.TimerExpired && this.CanStopCutScene(this._currentAnimationObject))
		{
			this._timerExpiredAnimationObjectEnemy.SetActiveRecursively(false);
			return;
		}
		// Covers every other type. A true result means the cut scene has ended and the camera is
		// no longer driven.
		if (this.CanStopCutScene(this._currentAnimationObject))
		{
			return;
		}
		// The camera is turned half a turn about its own up axis after copying the dummy's pose.
		Camera.main.transform.position = this._cutSceneCameraTransform.position;
		Camera.main.transform.rotation = this._cutSceneCameraTransform.rotation;
		Camera.main.transform.Rotate(0f, 180f, 0f);
		if (this._mirrorCutSceneCamera)
		{
			// Orbits by twice the angle between the camera's view and the player's forward to
			// mirror the shot. For example, a 40° difference swings the camera 80° around the
			// animated root.
			float turnAngle = 2f * Vector3.Angle(Camera.main.transform.forward, this._cutScenePlayerForward);
			Camera.main.transform.RotateAround(this._currentAnimationBip.position, Vector3.up, turnAngle);
		}
	}

	/// <summary>
	/// Returns 0 when the asked-for type is not running or no timer was started. Otherwise it
	/// returns the timer's remaining unscaled seconds.
	/// </summary>
	public float GetTimeToFinishCutScene(PlayerModel.CutSceneType type)
	{
		if (!this.IsCutSceneInProgress(type))
		{
			return 0f;
		}
		if (this._currentAnimationObjectTimer == null)
		{
			return 0f;
		}
		return this._currentAnimationObjectTimer.RemainTime;
	}

	/// <summary>
	/// Returns false while the rig's clip still plays. Once it has stopped, it notifies the
	/// listener, restores the normal rig, weapon, HUD, tags and input, reports to the objective
	/// manager and sets the type back to None.
	/// </summary>
	private bool CanStopCutScene(GameObject obj)
	{
		if (obj == null)
		{
			return false;
		}
		if (obj.animation.isPlaying)
		{
			return false;
		}
		if (this._onCutSceneCompletedDelegate != null)
		{
			this._onCutSceneCompletedDelegate.Invoke(this._cutSceneType);
		}
		// The tutorial hitting scene only clears its type. The rig, weapon, HUD and input lock are
		// left as they are for the tutorial to handle.
		if (this._cutSceneType == PlayerModel.CutSceneType.TutorialHitting)
		{
			this._cutSceneType = PlayerModel.CutSceneType.None;
			return true;
		}
		// Hands the model back to the rig that was active before the cut scene.
		obj.SetActiveRecursively(false);
		Utils.ReplaceBonesByRootBones(this._model, this._animationObject);
		this._currentWeapon.Show();
		World.PlayerInputLocked = false;
		if (null != World.HUD)
		{
			World.HUD.ChangeButtonsStateForCutScene(false);
		}
		World.PlayerController.PointTagsController.ShowReacheableTags();
		Singleton.ObjectiveManager.OnPlayerCutSceneCompleted(this._cutSceneType);
		this._currentAnimationObjectTimer = null;
		this._cutSceneType = PlayerModel.CutSceneType.None;
		// Shows the knife again only if it was out when the cut scene began.
		if (this._knifeVisible && this._knife != null)
		{
			this._knife.Show();
		}
		// Detaches the bomb prop from the inactive rig so it stays visible in the world.
		if (null != this._handObject)
		{
			this._handObject.transform.parent = null;
			this._handObject.SetActiveRecursively(true);
		}
		return true;
	}

	public override void BindTo(Transform parent)
	{
		this._model.transform.parent = parent;
		this._model.transform.localPosition = Vector3.zero;
		this._model.transform.localRotation = Quaternion.identity;
	}

	public void Unbind()
	{
		if (this._model == null)
		{
			return;
		}
		this._model.transform.parent = null;
	}

	/// <summary>
	/// Adds the pose suffix in place, for example "reload" with STAND_LEFT becomes
	/// "reload_stand_left". NONE leaves the name unchanged.
	/// </summary>
	private void AppendAnimationSuffix(ThirdPersonPlayerModel.AnimationType type, ref string animationName)
	{
		switch (type)
		{
		case ThirdPersonPlayerModel.AnimationType.SEAT_LEFT:
			animationName += "_knee_left";
			break;
		case ThirdPersonPlayerModel.AnimationType.SEAT_RIGHT:
			animationName += "_knee_right";
			break;
		case ThirdPersonPlayerModel.AnimationType.STAND_LEFT:
			animationName += "_stand_left";
			break;
		case ThirdPersonPlayerModel.AnimationType.STAND_RIGHT:
			animationName += "_stand_right";
			break;
		}
	}

	public void FlushAnimationQueue()
	{
		this._animationQueue.Clear();
	}

	/// <summary>
	/// Returns false for ids not registered in Load. RUN is looked up without a pose suffix,
	/// matching PlayAnimation.
	/// </summary>
	public bool IsAnimationPlaying(ThirdPersonPlayerModel.EAnimation animation, ThirdPersonPlayerModel.AnimationType type)
	{
		AnimationDesc animationDesc = this._animationList.GetAnimationDesc((int)animation);
		if (animationDesc == null)
		{
			return false;
		}
		string animationName = animationDesc.name;
		if (animation != ThirdPersonPlayerModel.EAnimation.RUN)
		{
			this.AppendAnimationSuffix(type, ref animationName);
		}
		return this._animation.IsPlaying(animationName);
	}

	/// <summary>
	/// Knife and grenade fetch and unfetch start state-driven sequences instead of a single clip.
	/// Other ids play their registered clip, adding the pose suffix for every id except RUN, and do
	/// nothing if the id is unregistered.
	/// </summary>
	public void PlayAnimation(ThirdPersonPlayerModel.EAnimation animation, ThirdPersonPlayerModel.AnimationType type, bool queue)
	{
		switch (animation)
		{
		case ThirdPersonPlayerModel.EAnimation.FETCH_KNIFE:
			this.FetchKnife(type);
			return;
		case ThirdPersonPlayerModel.EAnimation.UNFETCH_KNIFE:
			this.UnfetchKnife(type);
			return;
		case ThirdPersonPlayerModel.EAnimation.FETCH_GRENADE:
			this.FetchGrenade(type);
			return;
		case ThirdPersonPlayerModel.EAnimation.UNFETCH_GRENADE:
			this.UnfetchGrenade(type);
			return;
		}
		AnimationDesc animationDesc = this._animationList.GetAnimationDesc((int)animation);
		if (animationDesc == null)
		{
			return;
		}
		string animationName = animationDesc.name;
		// Stored before playing so completion handlers can rebuild suffixed names for the same
		// pose.
		this._animType = type;
		if (animation != ThirdPersonPlayerModel.EAnimation.RUN)
		{
			this.AppendAnimationSuffix(type, ref animationName);
		}
		bool crossfade = animation == ThirdPersonPlayerModel.EAnimation.RUN;
		this.PlayAnimation(animationName, queue, animationDesc.isReverse, crossfade);
	}

	/// <summary>
	/// Queued clips go straight to the tracker and are not recorded. A direct play is remembered in
	/// _currAnimationName before the null checks.
	/// </summary>
	private void PlayAnimation(string animationName, bool queue, bool isReverse, bool crossfade)
	{
		if (queue)
		{
			this._at.PlayQueued(animationName, 1f, isReverse);
			return;
		}
		this._currAnimationName = animationName;
		if (animationName == null || this._animation == null)
		{
			return;
		}
		this._at.Play(animationName, 1f, isReverse);
	}

	private void PlayAnimation(string animationName, bool queue, bool isReverse)
	{
		this.PlayAnimation(animationName, queue, isReverse, false);
	}

	/// <summary>
	/// Moves the current weapon to the back, turning the storage dummy by the new weapon's
	/// StorageRotation, then makes the given weapon current through BindWeapon. The weapon is only
	/// shown while the model is visible.
	/// </summary>
	private void SetWeapon(Weapon weapon)
	{
		if (this._currentWeapon != null)
		{
			this._storedWeapon = this._currentWeapon;
			this._weaponStorageDummy.Rotate((float)weapon.StorageRotation, 0f, 0f);
			this._currentWeapon.BindTo(this._weaponStorageDummy, Weapon.View.THIRD_PERSON);
		}
		this.BindWeapon(weapon);
		if (this._isVisible)
		{
			weapon.SetView(Weapon.View.THIRD_PERSON);
			weapon.Show();
		}
	}

	/// <summary>
	/// Tracker callback for every finished clip. The EState flags are checked in a fixed priority
	/// order, and the first one that is set owns the event. Knife-throw names and finally a generic
	/// id lookup are handled only when no flag matches.
	/// </summary>
	private void OnModelAnimationComplete(AnimationTracker.Track track)
	{
		string animName = track._animName;
		// The hand-out clip ("switch_in", started by RemoveWeapon) has ended. The weapon swap
		// happens here, and then GetWeapon plays the hand-in clip.
		if (this._state.IsInState((int)ThirdPersonPlayerModel.EState.SWITCH_WEAPON_OUT))
		{
			this.SetWeapon(this._nextWeapon);
			this._nextWeapon = null;
			this.GetWeapon();
			this._state.ClearState((int)ThirdPersonPlayerModel.EState.SWITCH_WEAPON_OUT);
			return;
		}
		// The hand-in clip ended, which completes a SwitchWeapon started by RemoveWeapon.
		if (this._state.IsInState((int)ThirdPersonPlayerModel.EState.SWITCH_WEAPON_IN))
		{
			this.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, this._animType, false);
			this._state.ClearState((int)ThirdPersonPlayerModel.EState.SWITCH_WEAPON_IN);
			this.OnAnimationComplete(ThirdPersonPlayerModel.EAnimation.SWITCH_WEAPON);
			return;
		}
		// A throw plays "grenade_throw_in" (release point) and then "grenade_throw_out". Ending
		// the out clip starts the unfetch sequence and reports THROW_GRENADE.
		if (this._state.IsInState((int)ThirdPersonPlayerModel.EState.GRENADE_THROW))
		{
			if (animName.Contains("grenade_throw_in"))
			{
				this.ThrowGrenade();
			}
			else if (animName.Contains("grenade_throw_out"))
			{
				// UnfetchGrenade sets UNFETCH_GRENADE before GRENADE_THROW is cleared on the next
				// lines. Because GRENADE_THROW is checked first, clearing it lets the following
				// grenade_unfetch completion reach its own branch.
				this.UnfetchGrenade(this._animType);
				this.OnAnimationComplete(ThirdPersonPlayerModel.EAnimation.THROW_GRENADE);
				this._state.ClearState((int)ThirdPersonPlayerModel.EState.GRENADE_THROW);
			}
			else if (animName.Contains("switch_in"))
			{
				this._currentWeapon.Hide();
			}
			else if (animName.Contains("switch_out"))
			{
				this._state.ClearState((int)ThirdPersonPlayerModel.EState.GRENADE_THROW);
				this.OnAnimationComplete(ThirdPersonPlayerModel.EAnimation.THROW_GRENADE);
			}
			return;
		}
		// Fetch order: the hide clip ends, then the grenade rig plays fetch_start, fetch_end and
		// idle. Only the end of fetch_end completes the fetch.
		if (this._state.IsInState((int)ThirdPersonPlayerModel.EState.FETCH_GRENADE))
		{
			if (animName.Contains("switch_in"))
			{
				this._currentWeapon.Hide();
				// The grenade rig is swapped in before BindGrenadeToHand, because the grenade is
				// bound to a finger bone of the current rig.
				this.PlayFetchGrenadeAnimation(this._animType);
				this.BindGrenadeToHand();
			}
			else if (!animName.Contains("grenade_fetch_start"))
			{
				if (animName.Contains("grenade_fetch_end"))
				{
					this._state.ClearState((int)ThirdPersonPlayerModel.EState.FETCH_GRENADE);
					this.OnAnimationComplete(ThirdPersonPlayerModel.EAnimation.FETCH_GRENADE);
				}
			}
			return;
		}
		// After grenade_unfetch, the weapon rig comes back and its "switch_out" clip plays. In the
		// tutorial, "switch_in" plays in reverse on the tutorial rig instead. Either clip
		// completing finishes the unfetch.
		if (this._state.IsInState((int)ThirdPersonPlayerModel.EState.UNFETCH_GRENADE))
		{
			if (animName.Contains("grenade_unfetch"))
			{
				// Suffixed names still contain the base name, which is why these tests use
				// Contains.
				if (!this._currentWeapon.WeaponHidedForTutorial)
				{
					this.UnbindGrenadeFromHand();
					this.BindWeapon(this._currentWeapon);
					this._currentWeapon.Show();
					this.PlayShowWeaponAnimation(this._animType);
				}
				else
				{
					// The tutorial keeps the weapon hidden, so the tutorial rig plays "switch_in"
					// backwards.
					this.SetAnimation(this._tutorialAnimationObject);
					string animationName = "switch_in";
					this.AppendAnimationSuffix(this._animType, ref animationName);
					this._at.Play(animationName, 1f, true);
				}
				if (this._knife != null)
				{
					this._knife.Hide();
				}
				this._knifeVisible = false;
				this.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, this._animType, true);
			}
			if (animName.Contains("switch_out") || animName.Contains("switch_in"))
			{
				this._state.ClearState((int)ThirdPersonPlayerModel.EState.UNFETCH_GRENADE);
				this.OnAnimationComplete(ThirdPersonPlayerModel.EAnimation.UNFETCH_GRENADE);
			}
			return;
		}
		// The knife is shown and bound only when knife_fetch_start ends, after the knife rig has
		// been swapped in by the hide-clip step.
		if (this._state.IsInState((int)ThirdPersonPlayerModel.EState.FETCH_KNIFE))
		{
			if (animName.Contains("switch_in"))
			{
				this._currentWeapon.Hide();
				this.PlayFetchKnifeAnimation(this._animType);
			}
			else if (animName.Contains("knife_fetch_start"))
			{
				this.ShowKnife();
			}
			else if (animName.Contains("knife_fetch_end"))
			{
				this._state.ClearState((int)ThirdPersonPlayerModel.EState.FETCH_KNIFE);
				this.OnAnimationComplete(ThirdPersonPlayerModel.EAnimation.FETCH_KNIFE);
			}
			return;
		}
		// Mirrors the grenade unfetch branch. The knife is hidden and the weapon rig restored when
		// knife_unfetch ends, and the state clears on the following switch clip.
		if (this._state.IsInState((int)ThirdPersonPlayerModel.EState.UNFETCH_KNIFE))
		{
			if (animName.Contains("knife_unfetch"))
			{
				if (!this._currentWeapon.WeaponHidedForTutorial)
				{
					this.BindWeapon(this._currentWeapon);
					this._currentWeapon.Show();
					this.PlayShowWeaponAnimation(this._animType);
				}
				else
				{
					this.SetAnimation(this._tutorialAnimationObject);
					string animationName = "switch_in";
					this.AppendAnimationSuffix(this._animType, ref animationName);
					this._at.Play(animationName, 1f, true);
				}
				if (this._knife != null)
				{
					this._knife.Hide();
				}
				this._knifeVisible = false;
				this.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, this._animType, true);
			}
			if (animName.Contains("switch_out") || animName.Contains("switch_in"))
			{
				this._state.ClearState((int)ThirdPersonPlayerModel.EState.UNFETCH_KNIFE);
				this.OnAnimationComplete(ThirdPersonPlayerModel.EAnimation.UNFETCH_KNIFE);
			}
			return;
		}
		// Knife throws are matched by name only. ThrowKnife clears FETCH_KNIFE beforehand so the
		// fetch branch above does not take these events.
		if (animName.Contains("knife_throw_in"))
		{
			if (this._knife != null)
			{
				this._knife.Unbind();
				this._knife.ThrowTo(this._knifeDest);
			}
			this.OnAnimationComplete(ThirdPersonPlayerModel.EAnimation.THROW_KNIFE_RELEASED);
			return;
		}
		// The weapon rig is rebound even in the tutorial, where the weapon stays hidden.
		if (animName.Contains("knife_throw_out"))
		{
			this.BindWeapon(this._currentWeapon);
			if (!this._currentWeapon.WeaponHidedForTutorial)
			{
				this._currentWeapon.Show();
				this.PlayShowWeaponAnimation(this._animType);
			}
			this.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, this._animType, true);
			this.OnAnimationComplete(ThirdPersonPlayerModel.EAnimation.THROW_KNIFE);
			this._state.ClearState((int)ThirdPersonPlayerModel.EState.KNIFE_THROW);
			return;
		}
		// Maps a plain clip back to its EAnimation by stripping the pose suffix and using the
		// playback direction.
		if (this.OnAnimationComplete != null)
		{
			string suffix = string.Empty;
			this.AppendAnimationSuffix(this._animType, ref suffix);
			string baseAnimationName = animName.Replace(suffix, string.Empty);
			// For example, "transition_knee_left" ending with negative speed gives "transition"
			// reversed, which is id 13, COVER_OUT.
			AnimationDesc animationDesc = this._animationList.GetAnimationDesc(baseAnimationName, this._animation[animName].speed < 0f);
			if (animationDesc != null)
			{
				this.OnAnimationComplete((ThirdPersonPlayerModel.EAnimation)animationDesc.id);
			}
		}
	}

	public void SetCustomAnimationForTutorial(GameObject _customAnimation)
	{
		this._tutorialAnimationObject = _customAnimation;
	}

	/// <summary>
	/// Does nothing until SetCustomAnimationForTutorial has supplied a rig. Turning it off restores
	/// the rig saved when it was turned on, so calls must come in on/off order.
	/// </summary>
	public void UseCustomAnimationForTutorial(bool on, ThirdPersonPlayerModel.AnimationType type)
	{
		if (this._tutorialAnimationObject == null)
		{
			return;
		}
		if (on)
		{
			this._savedAnimationObject = this._animationObject;
			this._tutorialAnimationObject.SetActiveRecursively(true);
			this.SetAnimation(this._tutorialAnimationObject);
			this.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, type, false);
		}
		else
		{
			this._savedAnimationObject.SetActiveRecursively(true);
			this.SetAnimation(this._savedAnimationObject);
			this.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, type, false);
		}
	}

	public void SetPrimaryWeapon(Weapon weapon)
	{
		this.BindWeapon(weapon);
	}

	/// <summary>
	/// Puts the weapon on the storage dummy and turns the dummy by the weapon's StorageRotation
	/// about its local z axis.
	/// </summary>
	public void SetSecondaryWeapon(Weapon weapon)
	{
		this._storedWeapon = weapon;
		weapon.BindTo(this._weaponStorageDummy, Weapon.View.THIRD_PERSON);
		this._weaponStorageDummy.Rotate(0f, 0f, (float)this._storedWeapon.StorageRotation);
	}

	/// <summary>
	/// Binds to the knifeHandler of the current rig, so the knife rig must already be active.
	/// </summary>
	private void BindKnife()
	{
		if (this._knife != null)
		{
			this._knifeDummy = Utils.FindTransform(this._animationObject.transform, "knifeHandler");
			this._knife.BindTo(this._knifeDummy);
		}
	}

	/// <summary>
	/// Makes the given object the current rig: places it where the model's parent is and points
	/// _forward, the storage dummy and a new AnimationTracker at it. Replacing the tracker drops
	/// anything queued on the previous one.
	/// </summary>
	private void SetAnimation(GameObject animationObject)
	{
		this._animationObject = animationObject;
		this._animationObject.transform.parent = this._model.transform.parent;
		this._animationObject.transform.localPosition = Vector3.zero;
		this._animationObject.transform.localRotation = Quaternion.identity;
		this._bipTransform = Utils.FindTransform(this._animationObject.transform, "Bip01");
		// A new "forward" object is created under Bip01 on every call.
		GameObject gameObject = new GameObject("forward");
		this._forward = gameObject.transform;
		this._forward.parent = this._bipTransform;
		this._forward.localPosition = Vector3.zero;
		this._forward.localRotation = Quaternion.identity;
		this._animation = this._animationObject.animation;
		this._animation.Stop();
		Transform parent = Utils.FindTransform(this._animationObject.transform, "Bip01 Spine2");
		// The storage dummy moves to the new rig's spine and takes back its authored local pose.
		this._weaponStorageDummy.parent = parent;
		this._weaponStorageDummy.localPosition = this._weaponStorageDummyLocalPos;
		this._weaponStorageDummy.localRotation = this._weaponStorageDummyLocalRot;
		this._at = new AnimationTracker();
		this._at.InitFromAnimation(this._animation);
		// All completions of this rig's clips flow into OnModelAnimationComplete.
		this._at.OnFinish = new AnimationTracker.OnAnimationFinished(this.OnModelAnimationComplete);
		// Called last, once the rig is in place.
		Utils.ReplaceBonesByRootBones(this._model, this._animationObject);
	}

	/// <summary>
	/// Makes the weapon current and switches to its third-person rig. It replays the last directly
	/// played clip if the rig has one of that name, and puts the weapon at the hand dummy and any
	/// stored weapon at the spine.
	/// </summary>
	public override void BindWeapon(Weapon weapon)
	{
		this._model.animation.Stop();
		this._currentWeapon = weapon;
		GameObject thirdPersonAnimation = weapon.ThirdPersonAnimation;
		this.SetAnimation(thirdPersonAnimation);
		// The clip is replayed only when the new rig has a clip of the same name.
		if (this._currAnimationName != null && this._animation[this._currAnimationName] != null)
		{
			this._at.Play(this._currAnimationName, 1f, false);
		}
		this._weaponDummy = Utils.FindTransform(this._animationObject.transform, "AP_handpos", true);
		Transform parent = Utils.FindTransform(this._animationObject.transform, "Bip01 Spine2");
		this._weaponStorageDummy.parent = parent;
		this._weaponStorageDummy.localPosition = this._weaponStorageDummyLocalPos;
		this._weaponStorageDummy.localRotation = this._weaponStorageDummyLocalRot;
		// SetAnimation reset the storage pose, so the stored weapon's turn is applied again here.
		if (this._storedWeapon != null)
		{
			this._weaponStorageDummy.Rotate(0f, 0f, (float)this._storedWeapon.StorageRotation);
		}
		weapon.BindTo(this._weaponDummy, Weapon.View.THIRD_PERSON);
		// A weapon hidden for the tutorial switches the body to the tutorial rig in the
		// kneeling-right pose.
		if (weapon.WeaponHidedForTutorial)
		{
			weapon.Hide();
			this.UseCustomAnimationForTutorial(true, ThirdPersonPlayerModel.AnimationType.SEAT_RIGHT);
		}
	}

	public override void Show()
	{
		this._model.SetActiveRecursively(true);
		if (this._currentWeapon != null)
		{
			// Each weapon is hidden in third-person view and switched to it before being shown, so
			// only its third-person form appears.
			this._currentWeapon.Hide(Weapon.View.THIRD_PERSON);
			this._currentWeapon.SetView(Weapon.View.THIRD_PERSON);
			this._currentWeapon.Show();
		}
		if (this._storedWeapon != null)
		{
			this._storedWeapon.Hide(Weapon.View.THIRD_PERSON);
			this._storedWeapon.SetView(Weapon.View.THIRD_PERSON);
			this._storedWeapon.Show();
		}
		this._isVisible = true;
	}

	/// <summary>
	/// Also clears _isVisible, which makes SwitchWeapon swap at once and SetWeapon leave the new
	/// weapon hidden.
	/// </summary>
	public override void Hide()
	{
		this._model.SetActiveRecursively(false);
		if (this._currentWeapon != null)
		{
			this._currentWeapon.Hide(Weapon.View.THIRD_PERSON);
		}
		if (this._storedWeapon != null)
		{
			this._storedWeapon.Hide(Weapon.View.THIRD_PERSON);
		}
		this._isVisible = false;
	}

	public GameObject Model
	{
		get
		{
			return this._model;
		}
	}

	/// <summary>
	/// Shared path for the melee and knock-type cut scenes. It moves the model onto the rig at the
	/// given position, keeping the model's rotation, parks the enemy at the rig's EnemyPos dummy,
	/// then aims the camera and starts the clip.
	/// </summary>
	private void PlayCutScene(Unit enemy, GameObject animObject, Vector3 playerPosition, Vector3 enemyRotate, string cameraName, string animationName)
	{
		// Clears every pending switch, fetch or throw flag so no late completion acts during the
		// cut scene.
		this._state.Reset();
		this.PrepareModelToCutScene(animObject, playerPosition, this._model.transform.rotation);
		if (enemy != null)
		{
			Transform transform = Utils.FindTransform(animObject.transform, "EnemyPos");
			// Saved so a failed melee can put the enemy back.
			this._unitPosBeforeMeleeKill = enemy.transform.position;
			enemy.transform.position = transform.transform.position;
			enemy.transform.rotation = transform.transform.rotation;
			enemy.transform.Rotate(enemyRotate);
		}
		this._unitForMeleeKill = enemy;
		this.ApplyCutSceneCamera(animObject, cameraName);
		this.PlayCutSceneAnimation(animObject, animationName, null);
	}

	/// <summary>
	/// Needs the scene object TutorialHittingCutScene, which Load destroys outside the tutorial.
	/// </summary>
	private void PlayPlayerCutScene(GameObject animObject)
	{
		GameObject gameObject = GameObject.Find("TutorialHittingCutScene");
		this.PrepareModelToCutScene(animObject, gameObject.transform.position, gameObject.transform.rotation);
		this.ApplyCutSceneCamera(animObject, "Camera01");
		this.PlayCutSceneAnimation(animObject, "attack", null);
		this._currentWeapon.Hide(Weapon.View.THIRD_PERSON);
		this._cutSceneType = PlayerModel.CutSceneType.TutorialHitting;
		World.PlayerInputLocked = true;
	}

	/// <summary>
	/// Chooses the rig, clip, camera and player position for the cut-scene type and starts it.
	/// Types without a case return without starting anything, although the weapons have already
	/// been hidden. Bomb types use the bomb rig path and skip the enemy handling.
	/// </summary>
	public void PlayCutScene(Unit enemy, PlayerModel.CutSceneType type, bool mirrorCamera, Vector3 offset)
	{
		GameObject gameObject = null;
		Vector3 playerPosition = Vector3.zero;
		Vector3 enemyRotate = Vector3.zero;
		string str = string.Empty;
		string animationName = string.Empty;
		// Defaults for the non-bomb cases: enemies are turned 90° on each axis and the camera
		// dummy "Camera08" is used.
		enemyRotate = new Vector3(90f, 90f, 90f);
		str = "Camera08";
		this._cutScenePlayerForward = World.PlayerController.GetThirdPersonForward();
		this._mirrorCutSceneCamera = mirrorCamera;
		// Needs both a current and a stored weapon, since both are dereferenced.
		this.HideUnwantedObjectsForCutScene();
		switch (type)
		{
		case PlayerModel.CutSceneType.MeleeFail:
			// Melee scenes are placed at the enemy plus the offset; the death and timer scenes use
			// the model's own position plus the offset.
			playerPosition = enemy.transform.position + offset;
			animationName = "attack";
			gameObject = this._meleeKillFailedAnimationObject;
			break;
		case PlayerModel.CutSceneType.MeleeKill:
			playerPosition = enemy.transform.position + offset;
			animationName = "attack";
			gameObject = Singleton.Player.CurrMeleeKillWeapon.AnimationObject;
			Utils.UseLightProbes(gameObject);
			break;
		case PlayerModel.CutSceneType.PlayerDeath:
			playerPosition = this._model.transform.position + offset;
			animationName = "Take 001";
			gameObject = this._playerDeathAnimationObject;
			// The death scene is never mirrored, whatever the caller asked.
			this._mirrorCutSceneCamera = false;
			break;
		case PlayerModel.CutSceneType.TimerExpired:
			playerPosition = this._model.transform.position + offset;
			animationName = "Take 001";
			gameObject = this._timerExpiredAnimationObject;
			break;
		case PlayerModel.CutSceneType.PlayerWasExploded:
			playerPosition = this._model.transform.position + offset;
			animationName = "Take 001";
			gameObject = this._playerWasExplodedAnimationObject;
			break;
		case PlayerModel.CutSceneType.DefuseBomb:
			this.PlayBombAnimationImpl("Camera04", "defuse", "Assets/Weapons/C4/C4.FBX", "playerPosPnt");
			this._cutSceneType = type;
			return;
		case PlayerModel.CutSceneType.PlantingBomb:
			// Random.Range with ints excludes the upper bound, so this picks Camera01, Camera02 or
			// Camera03.
			str = "Camera0" + UnityEngine.Random.Range(1, 4);
			this.PlayBombAnimationImpl(str, "planting", "Assets/Weapons/C4/C4.FBX", "playerPosPnt");
			this._cutSceneType = type;
			return;
		case PlayerModel.CutSceneType.DetonateBomb:
			// Detonation shows no prop, so any C4 left from planting is removed first.
			if (null != this._handObject)
			{
				UnityEngine.Object.Destroy(this._handObject);
			}
			this.PlayBombAnimationImpl("Camera04", "detonate", null, "PlayerPntPos_2");
			this._cutSceneType = type;
			return;
		default:
			return;
		}
		this.PlayCutScene(enemy, gameObject, playerPosition, enemyRotate, str, animationName);
		this._cutSceneType = type;
	}

	/// <summary>
	/// Passing None returns true exactly when no cut scene is running.
	/// </summary>
	public bool IsCutSceneInProgress(PlayerModel.CutSceneType type)
	{
		return type == this._cutSceneType;
	}

	public bool IsCutSceneInProgress()
	{
		return this._cutSceneType != PlayerModel.CutSceneType.None;
	}

	/// <summary>
	/// The delegate is stored before the scene starts and is called by CanStopCutScene when the
	/// clip ends.
	/// </summary>
	public void PlayTutorialHitting(PlayerModel.CutSceneCompleteDelegate cutSceneCompleteDelgate)
	{
		this._cutScenePlayerForward = World.PlayerController.GetThirdPersonForward();
		this._onCutSceneCompletedDelegate = cutSceneCompleteDelgate;
		this.PlayPlayerCutScene(this._tutorialHittingAnimationObject);
	}

	/// <summary>
	/// Runs a bomb scene on the shared bomb rig. The rig starts at the current rig's pose turned
	/// half a turn, optionally spawns a prop at its Point01 dummy, then jumps to the pose of the
	/// given child dummy.
	/// </summary>
	private void PlayBombAnimationImpl(string cameraName, string animationName, string handObjectName, string playerNewPosDummy)
	{
		GameObject gameObject = this._plantingBombAnimationObject;
		this.PrepareModelToCutScene(gameObject, this._animationObject.transform.position, this._animationObject.transform.rotation);
		gameObject.transform.Rotate(0f, 180f, 0f);
		// The camera dummy is captured before the rig moves. UpdateCutScene re-reads it every
		// frame, so the camera follows the rig to its new place.
		this.ApplyCutSceneCamera(gameObject, cameraName);
		if (handObjectName != null)
		{
			// The prop is parented to the rig's dummy so it moves with the animation.
			// CanStopCutScene detaches it afterwards.
			this._handObject = Utils.LoadAndInstantiateFromAssetBundles(handObjectName);
			Transform transform = Utils.FindTransform(gameObject.transform, "Point01", true);
			this._handObject.transform.position = transform.position;
			this._handObject.transform.rotation = transform.rotation;
			this._handObject.transform.parent = transform;
			Renderer[] componentsInChildren = this._handObject.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				Renderer renderer = componentsInChildren[i];
				renderer.useLightProbes = true;
			}
		}
		if (playerNewPosDummy != null)
		{
			// The dummy is a child of the rig, so its world pose is read before the rig moves onto
			// it.
			Transform playerNewPos = Utils.FindTransform(gameObject.transform, playerNewPosDummy, true);
			gameObject.transform.position = playerNewPos.position;
			gameObject.transform.rotation = playerNewPos.rotation;
		}
		// The timer callback destroys the prop when the clip's length has passed.
		this.PlayCutSceneAnimation(gameObject, animationName, new Action(this.OnBombCutSceneComplete));
	}

	private void HideUnwantedObjectsForCutScene()
	{
		this._currentWeapon.HideTrajectory();
		this._storedWeapon.HideTrajectory();
		this._currentWeapon.Hide(Weapon.View.THIRD_PERSON);
		this._storedWeapon.Hide(Weapon.View.THIRD_PERSON);
		if (null != World.HUD)
		{
			World.HUD.ChangeButtonsStateForCutScene(true);
		}
		if (this._knife != null)
		{
			this._knife.Hide();
		}
	}

	/// <summary>
	/// Activates the rig, stops both its clip and the model's own animation, places the rig, then
	/// hands the model to its bones.
	/// </summary>
	private void PrepareModelToCutScene(GameObject animObject, Vector3 position, Quaternion rotation)
	{
		animObject.SetActiveRecursively(true);
		animObject.animation.Stop();
		this._model.animation.Stop();
		animObject.transform.position = position;
		animObject.transform.rotation = rotation;
		Utils.ReplaceBonesByRootBones(this._model, animObject);
	}

	/// <summary>
	/// Snaps Camera.main to the dummy and keeps the dummy for per-frame updates in UpdateCutScene.
	/// </summary>
	private void ApplyCutSceneCamera(GameObject animObject, string cameraName)
	{
		Transform transform = Utils.FindTransform(animObject.transform, cameraName);
		Camera.main.transform.position = transform.position;
		Camera.main.transform.rotation = transform.rotation;
		this._cutSceneCameraTransform = transform;
	}

	private void PlayCutSceneAnimation(GameObject animObject, string animationName, Action OnFinishAnimatonDelegate)
	{
		// Unity scales Animation playback by timeScale, so speed 1/timeScale plays the clip at
		// real-time rate. For example, timeScale 0.5 gives speed 2.
		animObject.animation[animationName].speed = 1f / Time.timeScale;
		animObject.animation.Play(animationName);
		this._currentAnimationBip = Utils.FindTransform(animObject.transform, "Bip01");
		this._currentAnimationObject = animObject;
		// The timer is fed unscaled time in Update, so it runs out when the clip does.
		this._currentAnimationObjectTimer = new ManualTimer();
		this._currentAnimationObjectTimer.Start(animObject.animation[animationName].length);
		this._currentAnimationObjectTimer.OnTimerFinished = OnFinishAnimatonDelegate;
	}

	private void OnBombCutSceneComplete()
	{
		UnityEngine.Object.Destroy(this._handObject);
	}

	public override void SwitchWeapon(Weapon weapon)
	{
	}

	/// <summary>
	/// Despite its name, "switch_out" is the clip that brings a weapon into the hands.
	/// SWITCH_WEAPON_IN marks that it is running.
	/// </summary>
	private void GetWeapon()
	{
		string animationName = "switch_out";
		this.AppendAnimationSuffix(this._animType, ref animationName);
		this._at.Play(animationName, 1f, false);
		this._state.SetState((int)ThirdPersonPlayerModel.EState.SWITCH_WEAPON_IN);
	}

	/// <summary>
	/// Plays the hand-out clip. Its completion performs the actual swap.
	/// </summary>
	private void RemoveWeapon()
	{
		string animationName = "switch_in";
		this.AppendAnimationSuffix(this._animType, ref animationName);
		this._at.Play(animationName, 1f, false);
		this._state.SetState((int)ThirdPersonPlayerModel.EState.SWITCH_WEAPON_OUT);
	}

	public Transform GetHeadTransform()
	{
		return this._headTransform;
	}

	/// <summary>
	/// Swaps immediately, without animation, when the pose is NONE or the model is hidden.
	/// Otherwise the swap waits for the hand-out clip.
	/// </summary>
	public void SwitchWeapon(Weapon weapon, ThirdPersonPlayerModel.AnimationType type)
	{
		this._nextWeapon = weapon;
		this._animType = type;
		if (type == ThirdPersonPlayerModel.AnimationType.NONE || !this._isVisible)
		{
			this.SetWeapon(weapon);
		}
		else
		{
			this.RemoveWeapon();
		}
	}

	private void ShowKnife()
	{
		if (this._knife != null)
		{
			this._knife.Show();
			this.BindKnife();
			this._knifeVisible = true;
		}
	}

	private void PlayShowWeaponAnimation(ThirdPersonPlayerModel.AnimationType type)
	{
		string animationName = "switch_out";
		this.AppendAnimationSuffix(type, ref animationName);
		this._at.Play(animationName, 1f, false);
	}

	/// <summary>
	/// Clears the opposing grenade flags so a fetch can interrupt an unfetch or throw. The hide
	/// clip starts the chain handled in OnModelAnimationComplete.
	/// </summary>
	private void FetchGrenade(ThirdPersonPlayerModel.AnimationType type)
	{
		this._state.ClearState((int)ThirdPersonPlayerModel.EState.UNFETCH_GRENADE);
		this._state.ClearState((int)ThirdPersonPlayerModel.EState.GRENADE_THROW);
		this._animType = type;
		this.PlayAnimation(ThirdPersonPlayerModel.EAnimation.HIDE_WEAPON, type, false);
		this._state.SetState((int)ThirdPersonPlayerModel.EState.FETCH_GRENADE);
	}

	/// <summary>
	/// Sets UNFETCH_GRENADE. The weapon comes back when the grenade_unfetch clip completes.
	/// </summary>
	private void UnfetchGrenade(ThirdPersonPlayerModel.AnimationType type)
	{
		this._state.ClearState((int)ThirdPersonPlayerModel.EState.FETCH_GRENADE);
		this._animType = type;
		string animationName = "grenade_unfetch";
		this.AppendAnimationSuffix(type, ref animationName);
		this.PlayAnimation(animationName, false, false);
		this._state.SetState((int)ThirdPersonPlayerModel.EState.UNFETCH_GRENADE);
	}

	private void FetchKnife(ThirdPersonPlayerModel.AnimationType type)
	{
		this._state.ClearState((int)ThirdPersonPlayerModel.EState.UNFETCH_KNIFE);
		this._state.ClearState((int)ThirdPersonPlayerModel.EState.KNIFE_THROW);
		this._animType = type;
		this.PlayAnimation(ThirdPersonPlayerModel.EAnimation.HIDE_WEAPON, type, false);
		this._state.SetState((int)ThirdPersonPlayerModel.EState.FETCH_KNIFE);
	}

	/// <summary>
	/// Sets UNFETCH_KNIFE. The weapon comes back when the knife_unfetch clip completes.
	/// </summary>
	private void UnfetchKnife(ThirdPersonPlayerModel.AnimationType type)
	{
		this._state.ClearState((int)ThirdPersonPlayerModel.EState.FETCH_KNIFE);
		this._animType = type;
		string animationName = "knife_unfetch";
		this.AppendAnimationSuffix(type, ref animationName);
		this.PlayAnimation(animationName, false, false);
		this._state.SetState((int)ThirdPersonPlayerModel.EState.UNFETCH_KNIFE);
	}

	/// <summary>
	/// A null target is ignored. The knife is released toward the target when "knife_throw_in"
	/// ends, and the weapon returns after the queued "knife_throw_out".
	/// </summary>
	public void ThrowKnife(ThirdPersonPlayerModel.AnimationType type, Unit target)
	{
		if (null == target)
		{
			return;
		}
		this._state.ClearState((int)ThirdPersonPlayerModel.EState.FETCH_KNIFE);
		this._state.SetState((int)ThirdPersonPlayerModel.EState.KNIFE_THROW);
		this._animType = type;
		string inAnimationName = "knife_throw_in";
		this.AppendAnimationSuffix(type, ref inAnimationName);
		this.PlayAnimation(inAnimationName, false, false);
		string outAnimationName = "knife_throw_out";
		this.AppendAnimationSuffix(type, ref outAnimationName);
		this.PlayAnimation(outAnimationName, true, false);
		this._knifeDest = target;
	}

	/// <summary>
	/// Expects a grenade already fetched into the hand. The release at "grenade_throw_in" reads
	/// _grenade and the destination stored here.
	/// </summary>
	public void ThrowGrenade(ThirdPersonPlayerModel.AnimationType type, Vector3 throwDest)
	{
		this._animType = type;
		this.OnStartGrenageThrow();
		this._state.SetState((int)ThirdPersonPlayerModel.EState.GRENADE_THROW);
		this._grenadeDest = throwDest;
	}

	/// <summary>
	/// Activates the grenade rig, makes it current, then plays the fetch start and queues the end
	/// and a holding idle.
	/// </summary>
	private void PlayFetchGrenadeAnimation(ThirdPersonPlayerModel.AnimationType type)
	{
		this._grenadeAnim.SetActiveRecursively(true);
		this.SetAnimation(this._grenadeAnim);
		string animationName = "grenade_fetch_start";
		this.AppendAnimationSuffix(type, ref animationName);
		this.PlayAnimation(animationName, false, false);
		string animationName2 = "grenade_fetch_end";
		this.AppendAnimationSuffix(type, ref animationName2);
		this.PlayAnimation(animationName2, true, false);
		string animationName3 = "grenade_idle";
		this.AppendAnimationSuffix(type, ref animationName3);
		this.PlayAnimation(animationName3, true, false);
	}

	private void PlayFetchKnifeAnimation(ThirdPersonPlayerModel.AnimationType type)
	{
		this._knifeAnim.SetActiveRecursively(true);
		this.SetAnimation(this._knifeAnim);
		string animationName = "knife_fetch_start";
		this.AppendAnimationSuffix(type, ref animationName);
		this.PlayAnimation(animationName, false, false);
		string animationName2 = "knife_fetch_end";
		this.AppendAnimationSuffix(type, ref animationName2);
		this.PlayAnimation(animationName2, true, false);
		string animationName3 = "knife_idle";
		this.AppendAnimationSuffix(type, ref animationName3);
		this.PlayAnimation(animationName3, true, false);
	}

	/// <summary>
	/// Reuses a grenade still held from an earlier fetch. After a throw the reference is null, so a
	/// new one is created for the player's current grenade id ("0" flashbang, "1" frag) and bound
	/// to the right-hand finger bone.
	/// </summary>
	private void BindGrenadeToHand()
	{
		if (this._grenade != null)
		{
			this._grenade.Show();
			return;
		}
		Transform transform = Utils.FindTransform(this._animationObject.transform, "Bip01 R Finger0");
		switch (Singleton.Player.CurrentGrenade.ID)
		{
		case "0":
			this._grenade = new Flashbang();
			break;
		case "1":
			this._grenade = new FragGrenade();
			break;
		}
		this._grenade.Load();
		this._grenade.BindTo(transform);
	}

	private void UnbindGrenadeFromHand()
	{
		if (this._grenade == null)
		{
			return;
		}
		this._grenade.Hide();
	}

	private void OnStartGrenageThrow()
	{
		string inAnimationName = "grenade_throw_in";
		this.AppendAnimationSuffix(this._animType, ref inAnimationName);
		this.PlayAnimation(inAnimationName, false, false);
		string outAnimationName = "grenade_throw_out";
		this.AppendAnimationSuffix(this._animType, ref outAnimationName);
		this.PlayAnimation(outAnimationName, true, false);
	}

	/// <summary>
	/// Releases the held grenade at the velocity needed to land on _grenadeDest, then drops the
	/// reference so the next fetch makes a new one.
	/// </summary>
	private void ThrowGrenade()
	{
		Vector3 velocity = ThirdPersonPlayerModel.CalcThrowVelocity(this._grenade.transform.position, this._grenadeDest, THROWING_ANGLE);
		this._grenade.ThrowWithVelocity(velocity);
		this._grenade = null;
	}

	/// <summary>
	/// Speed for a projectile launched at alpha degrees above the horizontal from p1 to land on p2,
	/// ignoring drag. With horizontal distance d, launch height above target h and gravity g, it
	/// gives v² = g·d² / (2h·cos²α + 2d·sinα·cosα).
	/// </summary>
	private static Vector3 CalcThrowVelocity(Vector3 p1, Vector3 p2, float alpha)
	{
		// Positive when the start is above the target. A solution exists only while h + d·tanα is
		// positive.
		float height = p1.y - p2.y;
		p1.y = (p2.y = 0f);
		Vector3 vector = p2 - p1;
		float distance = vector.magnitude;
		// The axis is horizontal and perpendicular to the throw direction. Rotating by -alpha
		// about it tilts the direction upward.
		Vector3 axis = Vector3.Cross(Vector3.up, vector);
		vector = Quaternion.AngleAxis(-alpha, axis) * vector;
		float gravity = Physics.gravity.magnitude;
		float sinAlpha = Mathf.Sin(alpha * Mathf.Deg2Rad);
		float cosAlpha = Mathf.Cos(alpha * Mathf.Deg2Rad);
		// For example, h = 0, d = 10, g = 9.81 and α = 30° give v² ≈ 113.3 and v ≈ 10.6, and the
		// range v²·sin2α/g comes back to 10.
		float d = Mathf.Sqrt(gravity * distance * distance / (2f * height * cosAlpha * cosAlpha + 2f * distance * sinAlpha * cosAlpha));
		return d * Vector3.Normalize(vector);
	}

	public GameObject GetTimerExpiredAnimationObjectEnemy()
	{
		return this._timerExpiredAnimationObjectEnemy;
	}
}
