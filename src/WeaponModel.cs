/*
 * Loads one weapon's 3D model from asset bundles, attaches its muzzle flash, scope, silencer,
 * magazine and an optional grenade trajectory, and drives its animations and zoom camera. The
 * constructor registers each EAnimation by id and by clip name. PlayAnimation turns an enum value
 * into a clip name and sends it to an AnimationTracker while the model is active, or to an
 * AnimationEmulator while it is inactive; both report finished clips back through
 * OnAnimationFinished. LoadResources must run before most other members, because they dereference
 * the model and its Animation component. Update must run every frame to advance the tracker, the
 * emulator and the zoom camera interpolators, and LateUpdate redraws the trajectory.
 */
using UnityEngine;


using System.Collections.Generic;

/// <summary>
/// Logger singleton that registers itself under the name set in its constructor.
/// </summary>
public class WeaponLogger : LoggerSingleton<WeaponLogger>
{
    public WeaponLogger()
    {
        SetLoggerName("App.Weapon");
    }
};


public class WeaponModel
{
	/// <summary>
	/// Hidden renderers are moved to the first layer; the weapon cameras cull to the second.
	/// </summary>
	public const string HIDDEN_LAYER_NAME = "NearMiss";
	public const string WEAPON_LAYER_NAME = "PlayerWeapon";

    /// <summary>
    /// Raised by PlayAnimation when the requested clip is missing from the model's Animation
    /// component.
    /// </summary>
    public delegate void AnimationNotFound();

	public enum EAnimation
	{
		IDLE = 0,
		RELOAD,
		SHOT,
		ZOOM_SHOT,
		DRAW,
		DRAW_OUT,
		ZOOM_IN,
		ZOOM_OUT,
		ZOOM_IDLE,
	};
	
    /// <summary>
    /// Raised when a tracked clip ends, with the enum value found by looking up the clip name.
    /// </summary>
    public delegate void WeaponAnimationFinished(EAnimation anim);

    /// <summary>
    /// Links an enum id to a clip name; isReverse marks an entry that plays a clip backwards, as
    /// DRAW_OUT does with the draw clip.
    /// </summary>
    private class WeaponAnimation
    {
        public int id;
        public string name;
		public bool isReverse = false;
    };

	GameObject		    _model = null;
	string              _modelName = null;
	Transform			_modelTransform = null;
	Transform		    _scopeDummy = null;
	Transform		    _scopeDummy2 = null;
	Transform		    _silencerDummy = null;
	MuzzleFlash		    _muzzleFlash = null;
	/// <summary>
	/// Created only for grenades on the full-detail model, so it is otherwise null and every use
	/// checks it.
	/// </summary>
	BallisticTrajectory _trajectory;
	
	Animation           _animation = null;
	Magazine            _magazineAttachment = null;	
	Scope               _scopeAttachment = null;
	Scope               _decorativeScopeAttachment = null;
	Silencer            _silencerAttachment = null;
    Transform           _parent = null;
    /// <summary>
    /// Stands in for the Animation component while the model is inactive, so clip timing and finish
    /// events still run for a hidden weapon.
    /// </summary>
    AnimationEmulator   _animationEmulator = null;

    WeaponAnimationFinished _animationFinishedDelegate = null;
    AnimationNotFound   _animationNotFoundDelegate = null;
	Transform		    _magazinesRoot = null;
	Transform		    _muzzleDummy = null;

	Camera				_eyeCamera;
	Transform			_eyeCameraTransform;

	Weapon _weapon = null;

	/// <summary>
	/// The non-scope camera is the hip-view pose; _mainCameraTransform is a separate generated
	/// camera that is moved between this pose and the scope eye camera during zoom.
	/// </summary>
	Transform _nonScopeCameraTransform = null;
	Camera _nonScopeEyeCamera = null;
	Transform _mainCameraTransform = null;
	/// <summary>
	/// Built by PlayAnimation for ZOOM_IN and ZOOM_OUT, cleared on draw, and stepped in Update.
	/// </summary>
	LinearMover _linearMover;
	Rotator _rotator;
	FovInterpolatorBase _fovLerper;
	/// <summary>
	/// While true, the eye cameras found on the model stay disabled and the generated main camera
	/// renders the weapon.
	/// </summary>
	readonly bool USE_CONFIGURABLE_CAMERA = true;

	/// <summary>
	/// Adds a Camera to the 'eyecam' child that renders only the weapon layer and clears depth
	/// only, so it draws over the scene. For a layer index of 8 the mask is 1 &lt;&lt; 8 = 256. It
	/// is disabled at once and serves as the template for the main camera and as the zoom-out
	/// target.
	/// </summary>
	void LoadNonScopeCamera()
	{
		_nonScopeCameraTransform = _model.transform.FindTransform("eyecam");
		if (_nonScopeCameraTransform != null)
		{
			_nonScopeCameraTransform.gameObject.AddComponent<Camera>();
			_nonScopeEyeCamera = _nonScopeCameraTransform.camera;
			_nonScopeEyeCamera.near = 0.01f;
			_nonScopeEyeCamera.far = 100.0f;
			_nonScopeEyeCamera.fieldOfView = 42.0f;
			_nonScopeEyeCamera.clearFlags = CameraClearFlags.Depth;
			_nonScopeEyeCamera.cullingMask = 1 << LayerMask.NameToLayer(WEAPON_LAYER_NAME);
			if(USE_CONFIGURABLE_CAMERA || HasSight)
				_nonScopeEyeCamera.enabled = false;
		}
	}

    /// <summary>
    /// Both maps hold the same objects. By-name keys get a '_reverse' suffix so DRAW is keyed
    /// 'draw' and DRAW_OUT 'draw_reverse', while both keep the name 'draw'.
    /// </summary>
    Dictionary<string, WeaponAnimation> _animationsByName = new Dictionary<string, WeaponAnimation>();
    Dictionary<int, WeaponAnimation> _animationsById = new Dictionary<int, WeaponAnimation>();

    /// <summary>
    /// Dictionary.Add throws on a duplicate, so each id and each name/reverse pair can be
    /// registered only once.
    /// </summary>
    private void RegisterAnimation(int id, string name, bool reverse)
    {
        WeaponAnimation a = new WeaponAnimation();
        a.id = id;
        a.name = name;
		a.isReverse = reverse;

        string anim_name = a.name;
        if (reverse)
            anim_name += "_reverse";

        _animationsByName.Add(anim_name, a);
        _animationsById.Add(id, a);
    }

	/// <summary>
	/// Plays clips on the active model and reports finished tracks; LoadResources wires its
	/// callback.
	/// </summary>
	AnimationTracker at = new AnimationTracker();

	/// <summary>
	/// Stores only the weapon and the model name and fills the animation tables; nothing is loaded
	/// until LoadResources.
	/// </summary>
	public WeaponModel(Weapon weapon, string modelName)
	{
		_weapon = weapon;
		_modelName = modelName;

        RegisterAnimation(((int)EAnimation.DRAW), "draw", false);
        RegisterAnimation(((int)EAnimation.DRAW_OUT), "draw", true);
        RegisterAnimation(((int)EAnimation.IDLE), "idle", false);
        RegisterAnimation(((int)EAnimation.RELOAD), "reload", false);
        RegisterAnimation(((int)EAnimation.SHOT), "shoot", false);
        RegisterAnimation(((int)EAnimation.ZOOM_SHOT), "zoom_shoot", false);
        RegisterAnimation(((int)EAnimation.ZOOM_IN), "zoom_in", false);
        RegisterAnimation(((int)EAnimation.ZOOM_OUT), "zoom_out", false);
        RegisterAnimation(((int)EAnimation.ZOOM_IDLE), "zoom_idle", false);
	}

    public bool IsSilencerAttached
    {
        get { return _silencerAttachment != null; }
    }

	/// <summary>
	/// False when no scope is attached or the scope has no sight; when true, Update skips the zoom
	/// interpolators.
	/// </summary>
	public bool HasSight
	{ 
		get {return _scopeAttachment != null && _scopeAttachment.HasSight; }
	}
    
	public WeaponAnimationFinished AnimationFinishedDelegate
    {
        set
        {
            _animationFinishedDelegate = value;
        }
    }

    public AnimationNotFound AnimationNotFoundDelegate
    {
        set
        {
            _animationNotFoundDelegate = value;
        }
    }
	
	/// <summary>
	/// Deactivates this magazine's dummy subtree; a missing dummy is ignored.
	/// </summary>
	public void HideMagazine(Magazine magazine)
	{
	    Transform dummy = _model.transform.FindTransform(magazine.DummyName);
		if(dummy != null){dummy.gameObject.SetActiveRecursively(false);}
	}
	
	public void LoadResources(bool lowDetailModel)
	{
        _model = Utils.LoadAndInstantiateFromAssetBundles(_modelName);

		_animation = _model.animation;
		_animation.Stop();
		
		_modelTransform = _model.transform;
		if(_animation["shoot"] != null)
		{
			// Makes one play of the shoot clip last one shot interval: speed = length × FireRate /
			// 60. With a 0.5 s clip and FireRate 600, speed is 0.5 × 10 = 5, so one play takes 0.1
			// s. Slower rates are clamped to speed 1.
			_animation["shoot"].speed = _animation["shoot"].length * (_weapon.FireRate / 60.0f);
			if (_animation["shoot"].speed < 1.0f)
				_animation["shoot"].speed = 1.0f;
		}

		Utils.SetLayerToRenderers(_model, WEAPON_LAYER_NAME);
		Utils.UseLightProbes(_model);

		_silencerDummy = _model.transform.FindTransform("silencerDummy");
		
		AttachMuzzleFlash();
		if(_weapon.IsGrenade && lowDetailModel == false) AttachBallisticTrajectory();
		
		at.InitFromAnimation(_model.animation);
		at.OnFinish = OnAnimationFinished;

		// For invisible weapon state
		_animationEmulator = new AnimationEmulator(_model.animation);
		_animationEmulator.OnFinish = OnAnimationFinished;

		// Magazine
		_magazinesRoot = _model.transform.FindTransform("magazines");
		// Hides every magazine variant; SetMagazine enables only the chosen one.
		if(_magazinesRoot != null) {_magazinesRoot.gameObject.SetActiveRecursively(false);}
		else
		{
			Debug.Log("No magazines root for " + _modelName);
		}

		// A scope set before loading had no model to bind to, so SetScope recreates it and places
		// it on the loaded model's dummies.
		if (_scopeAttachment != null)
		{
			SetScope(_scopeAttachment.Id, null);

			// Scope camera
			if(_animation["shoot"] != null)
			{
				GameObject co = Utils.FindObject(_model, _scopeAttachment.EyeCameraName);
				_eyeCameraTransform = co.transform;
				_eyeCamera = co.camera;
				_eyeCamera.enabled = false;
			}	
		}

		// The main camera is cloned from the non-scope camera. Without an 'eyecam' child no main
		// camera exists, and Update's target-texture sync and the trajectory update are skipped.
		LoadNonScopeCamera();
		if (_nonScopeEyeCamera != null)
		{
			CreateMainCamera(_model.transform, _nonScopeEyeCamera);
			if(USE_CONFIGURABLE_CAMERA && !HasSight)
				_nonScopeEyeCamera.enabled = false;
		}
	}

	/// <summary>
	/// Copies the template's projection, clear flags, mask and world pose into a new object under
	/// the template's parent, so the copy can move without disturbing the template.
	/// </summary>
	void CreateMainCamera(Transform parent, Camera initCam)
	{
		GameObject go = new GameObject("mainCamera");
		_mainCameraTransform = go.transform;
		go.transform.parent = initCam.transform.parent;

			Camera newCam = go.gameObject.AddComponent<Camera>();
			newCam.near = initCam.near;
			newCam.far = initCam.far;
			newCam.fieldOfView = initCam.fieldOfView;
			newCam.clearFlags = initCam.clearFlags;
			newCam.cullingMask = initCam.cullingMask;
			newCam.transform.position = initCam.transform.position;
			newCam.transform.rotation = initCam.transform.rotation;
	}
	
	void OnAnimationNotFound(string name)
	{
        if (this._animationNotFoundDelegate != null)
            this._animationNotFoundDelegate();
	}
	
	/// <summary>
	/// Maps the clip name back to its enum through the by-name table. Unregistered clips such as
	/// shoot_start or shoot_stop raise no event.
	/// </summary>
	void OnAnimationFinished(AnimationTracker.Track track)
	{
		if(_animationFinishedDelegate != null)
        {
            WeaponAnimation anim;
            if ((anim = this.GetAnimation(track._animName)) != null)
            {
                this._animationFinishedDelegate((EAnimation)anim.id);
            }
        }
	}	

	public Scope ScopeAttachment
	{
		get{return _scopeAttachment;}
	}
	
	public Silencer SilencerAttachment
	{
		get {return _silencerAttachment;}
	}

	/// <summary>
	/// Afterwards Loaded is false and the scope fields are null, so a later LoadResources starts
	/// with no scope.
	/// </summary>
	public void ReleaseResources()
	{
		GameObject.Destroy(_model);
		_model = null;
		_animation = null;
        _parent = null;

		RemoveScope();
		RemoveDecorativeScope();
	}
	
	/// <summary>
	/// Creates the new silencer before releasing the old one and loads it only if the model exists.
	/// Before LoadResources, the silencer dummy it binds to is still null.
	/// </summary>
	public void SetSilencer(int id)
	{
		Silencer sil = Singleton.SilencerManager.CreateSilencer(id);
		if(_silencerAttachment != null) _silencerAttachment.ReleaseResources();
		if(Loaded)
			sil.LoadResources();
			
		sil.BindTo(_silencerDummy);
		_silencerAttachment = sil;
	}

	/// <summary>
	/// The magazine is stored even without a model, so Show can apply it again later. Its dummy is
	/// enabled only while the model is active; Show calls this again after activation.
	/// </summary>
	public void SetMagazine(Magazine magazine)
	{
		_magazineAttachment = magazine;
		
		if(_model == null){return;}
		
		if(_magazinesRoot != null)
		{
			_magazinesRoot.gameObject.SetActiveRecursively(false);
		}
		
		string dummyName = magazine.DummyName;
		Transform dummy = _model.transform.FindTransform(dummyName, true);
		if(dummy != null)
		{
			if(_model.active == true)
				dummy.gameObject.SetActiveRecursively(true);
		}
	}

	bool Loaded
	{
		get	{return _model != null;}
	}

	public void RemoveSilencer()
	{
		if(_silencerAttachment != null)
		{
			_silencerAttachment.ReleaseResources();
			_silencerAttachment = null;
		}
	}
	
	public void RemoveScope()
	{
		if(_scopeAttachment != null)
		{
			_scopeAttachment.ReleaseResources();
			_scopeAttachment = null;
		}
	}

	/// <summary>
	/// Binds to the dummy named by the scope and to a second dummy with '2' appended; for 'X' that
	/// is 'X2'. Returns null if the manager creates no scope.
	/// </summary>
	Scope LoadAndPlaceScope(int id)
	{
		Scope scope = Singleton.ScopeManager.CreateScope(id);
		if (scope != null)
		{
			scope.LoadResources();
			if (_model != null)
			{
				_scopeDummy = _model.transform.FindTransform(scope.ParentDummyName, true);
				_scopeDummy2 = _model.transform.FindTransform(scope.ParentDummyName + "2", true);
				scope.BindTo(_scopeDummy, _scopeDummy2);
			}
		}
		return scope;
	}

    /// <summary>
    /// Always releases the current scope first, so passing the same id reloads it. The scope's eye
    /// camera is deactivated so it never renders on its own.
    /// </summary>
    public void SetScope(int id, Transform sightParent)
	{
		RemoveScope();

		_scopeAttachment = LoadAndPlaceScope(id);

		if (_model != null && _scopeAttachment != null)
		{
			if (_animation["shoot"] != null)
			{
				GameObject go = Utils.FindObject(_model, _scopeAttachment.EyeCameraName, true);
				_eyeCamera = go.camera;
				_eyeCameraTransform = go.transform;
				if(_eyeCamera != null)
				{
					_eyeCamera.gameObject.SetActiveRecursively(false);
					_eyeCamera.enabled = false;
				}
			}	
		}

		if(sightParent != null && _scopeAttachment != null)
			_scopeAttachment.BindSightTo(sightParent);
	}

	public void RemoveDecorativeScope()
	{
		if(_decorativeScopeAttachment != null)
		{
			_decorativeScopeAttachment.ReleaseResources();
			_decorativeScopeAttachment = null;
		}
	}

	/// <summary>
	/// Placed like the real scope but not stored as ScopeAttachment, so it has no effect on
	/// HasSight or zoom; it does overwrite _scopeDummy and _scopeDummy2.
	/// </summary>
	public void SetDecorativeScope(int id)
	{
        if (_decorativeScopeAttachment != null)
        {
            RemoveDecorativeScope();
        }

		_decorativeScopeAttachment = LoadAndPlaceScope(id);
	}

    public bool Active
    {
        get { return _model.active; }
    }

	/// <summary>
	/// The layer is reset on every call, which undoes HideWithEnabledAnimation, since that leaves
	/// the model active. Only a real activation restarts idle, hides the flash, rebinds to the last
	/// parent and reapplies the magazine.
	/// </summary>
	public void Show()
	{
		Utils.SetLayerToRenderers(_model, WEAPON_LAYER_NAME);
		
		if (_model.active)
			return;

        _model.SetActiveRecursively(true);
        this.PlayIdleAnimation(false);

		if (_muzzleFlash != null)
			_muzzleFlash.SetVisible(false);

		BindTo(_parent);

		if(_magazinesRoot != null)
		{
			_magazinesRoot.gameObject.SetActiveRecursively(false);
		}
		
		if(_magazineAttachment != null)
		{
			SetMagazine(_magazineAttachment);
		}
	}

	/// <summary>
	/// Detaches the model and moves it to the hidden layer but leaves it active, so the Animation
	/// component and the tracker keep running.
	/// </summary>
	public void HideWithEnabledAnimation()
	{
		_model.transform.parent = null;
		_model.SetActiveRecursively(false);
		Utils.SetLayerToRenderers(_model, HIDDEN_LAYER_NAME);
		_model.SetActiveRecursively(true);
	}

	/// <summary>
	/// After this, PlayAnimation and the private IsAnimationPlaying use the emulator.
	/// </summary>
	public void Hide()
	{
		_model.transform.parent = null;
		_model.SetActiveRecursively(false);
		Utils.SetLayerToRenderers(_model, HIDDEN_LAYER_NAME);
		
		if (_muzzleFlash != null)
		if (_muzzleFlash.animation != null)
			_muzzleFlash.animation.Stop();
	}

	/// <summary>
	/// Each returns clip length times Time.timeScale; a 0.4 s clip at timeScale 0.5 gives 0.2.
	/// </summary>
	public float NonScaledZoomInAnimationLength{get{return _animation["zoom_in"].length * Time.timeScale;}}
	public float NonScaledZoomOutAnimationLength{get{return _animation["zoom_out"].length * Time.timeScale;}}

	public float ZoomInAnimationLength
	{
		get { 
			return _animation["zoom_in"].length * Time.timeScale;
		}
	}

	public float ZoomOutAnimationLength
	{
		get {
			return _animation["zoom_out"].length * Time.timeScale; 
		}
	}

	/// <summary>
	/// A missing clip raises the not-found delegate and nothing plays. On an inactive model the
	/// emulator is told whether the clip loops, and isReverse is not passed to it.
	/// </summary>
	private void PlayAnimation(string name, bool isReverse, bool queued)
	{
		if(_animation[name] == null)
		{
			OnAnimationNotFound(name);
			return;
		}

		if(_model.active == false)
		{
			_animationEmulator.Play(name, 1.0f, queued, _animation[name].wrapMode == WrapMode.Loop);
			return;
		}

		if (queued) at.PlayQueued(name, 1.0f, isReverse);
		else at.Play(name, 1.0f, isReverse);
	}

	private void PlayAnimation(string name)
	{
		PlayAnimation(name, false, false);
	}

	/// <summary>
	/// Plays idle at once through the tracker; a model without an idle clip plays nothing.
	/// </summary>
	private void PlayIdleAnimation(bool queued)
	{
		string name = "idle";

		if (_animation[name] == null)
			return;

		at.Play(name, 1.0f, false);
	}
	/// <summary>
	/// Requires LoadResources, which looks up the 'dummyBarrel01' transform.
	/// </summary>
	public Vector3 GetMuzzleFlashPos()
	{
		return _muzzleDummy.position;
	}

	/// <summary>
	/// An attached silencer replaces the weapon's flash with its own; if that is null, nothing
	/// flashes.
	/// </summary>
	public void PlayMuzzleFlashEffect()
	{
		MuzzleFlash mf = _muzzleFlash;
		if(IsSilencerAttached)
			mf = _silencerAttachment.MuzzleFlashObj;
		if (null != mf)
			mf.Flash();
	}

	public Transform MuzzleDummy
	{
		get{ return _muzzleDummy; }
	}

	/// <summary>
	/// Stores the parent so Show can rebind after Hide detaches the model.
	/// </summary>
	public void BindTo(Transform parent)
	{
		_model.transform.parent = parent;
		_model.transform.localPosition = Vector3.zero;
		_model.transform.localRotation = Quaternion.identity;

		_parent = parent;
	}

	/// <summary>
	/// Queries only the Animation component, so clips run by the emulator on an inactive model are
	/// not counted.
	/// </summary>
	public bool ZoomAnimationPlaying
	{
		get 
		{ 
			if (_animation == null)
				return false;

			return _animation.IsPlaying("zoom_in") || _animation.IsPlaying("zoom_out");
		}
	}

	public void Unbind()
	{
		_model.transform.parent = null;
	}

	public GameObject GetBones()
	{
		return _model;
	}
	
	private void OnMuzzleAnimationFinished()
	{
	}

	/// <summary>
	/// These hooks show the grenade arc once the weapon is drawn and hide it on draw-out and on
	/// switching. After a reload it stays hidden when zoom is being restored.
	/// </summary>
	public void OnWeaponDrawedIn()
	{
		ShowTrajectory();
	}

	public void OnWeaponStartTodrawOut()
	{
		HideTrajectory();
	}

	public void OnSwitchStarted()
	{
		HideTrajectory();
	}

	public void OnReloadFinished(bool restoringZoom)
	{
		if(restoringZoom == false)
		{
			ShowTrajectory();
		}
	}

	public void ShowTrajectory()
	{
		if(_trajectory != null) _trajectory.Visible = true;
	}
	
	public void HideTrajectory()
	{
		if(_trajectory != null) _trajectory.Visible = false;
	}

	/// <summary>
	/// The muzzle dummy is found before the quality check, so GetMuzzleFlashPos still works when
	/// the flash is turned off.
	/// </summary>
	void AttachMuzzleFlash()
	{
        _muzzleDummy = _model.transform.FindTransform("dummyBarrel01");
		
		if(Singleton.Quality.MuzzleFlashPlayer == false) return;

		_muzzleFlash = MuzzleFlash.Create(_muzzleDummy, _weapon.MuzzleFlashPrefab, _weapon.MuzzleFlashScale);
	}

	void AttachBallisticTrajectory()
	{
		_trajectory = BallisticTrajectory.Load("BallisticTrajectoryOrientedLine");
	}

    /// <summary>
    /// Returns the base name, so DRAW_OUT gives 'draw'; the constructor registers every enum value.
    /// </summary>
    string GetAnimationName(EAnimation anim)
    {
        WeaponAnimation a = _animationsById[(int)anim];
        a.name.Replace("_reverse", string.Empty);
        return a.name;
    }

    WeaponAnimation GetAnimation(string name)
    {
        if (!_animationsByName.ContainsKey(name))
            return null;

        return _animationsByName[name];
    }

    WeaponAnimation GetAnimation(EAnimation anim)
    {
        if (!_animationsById.ContainsKey((int)anim))
            return null;

        return _animationsById[(int)anim];
    }

	/// <summary>
	/// Chooses between the Animation component and the emulator the same way PlayAnimation does.
	/// </summary>
	private bool IsAnimationPlaying (string animName)
	{
		bool ret = false;
		if (_model.active)
			ret = _animation.IsPlaying(animName);
		else
			ret = _animationEmulator.IsAnimationPlaying(animName);
		return ret;
	}

	/// <summary>
	/// Handles weapons with split start/loop/stop shooting clips. For SHOT, a running part of the
	/// sequence makes the call a no-op; otherwise shoot_start plays and the loop clip is queued
	/// behind it. IDLE during shooting plays shoot_stop first and queues idle. ZOOM_SHOT follows
	/// the SHOT pattern.
	/// </summary>
	public void PlayAnimation(EAnimation anim, bool queued)
	{
		if(anim == EAnimation.SHOT)
		{
			if(_animation["shoot_start"] != null)
			{
				if ( IsAnimationPlaying("shoot_start") || IsAnimationPlaying("shoot_stop") || IsAnimationPlaying("shoot") )
					return;

				PlayAnimation("shoot_start", false, false);
				queued = true;
			}
		}
		
		if(anim == EAnimation.IDLE)
		{
			if(_animation["shoot_stop"] != null)
			{
				if ( IsAnimationPlaying("shoot") || IsAnimationPlaying("shoot_start") )
				{
					PlayAnimation("shoot_stop", false, false);
					queued = true;
				}
			}
		}

		if(anim == EAnimation.ZOOM_SHOT)
		{
			if(_animation["zoom_shoot_start"] != null)
			{
				if ( IsAnimationPlaying("zoom_shoot_start") || IsAnimationPlaying("zoom_shoot_stop") || IsAnimationPlaying("zoom_shoot") )
                    return;

				PlayAnimation("zoom_shoot_start", false, false);
				queued = true;
			}
		}
		
        WeaponAnimation w = this.GetAnimation(anim);
		
        this.PlayAnimation(w.name, w.isReverse, queued);

		switch(anim)
		{
		case EAnimation.ZOOM_IN:
			// Distance to the eye camera divided by half the zoom-in length: a distance of 0.1
			// with a 0.4 s clip gives 0.1 / 0.2 = 0.5. Values below 0.1, including zero distance,
			// become 0.8.
			float swapTime = ((_eyeCameraTransform.position - _mainCameraTransform.position).magnitude)/((this.NonScaledZoomInAnimationLength / 2.0f));
			if (swapTime < 0.1f)
				swapTime = 0.8f;
			_linearMover = new LinearMover(_eyeCameraTransform.position, swapTime, _mainCameraTransform);
			// Rotation takes half the zoom-in length, while the FOV change spans all of it;
			// ACOG-style scopes use their own FOV interpolator.
			_rotator = new Rotator(_mainCameraTransform, _mainCameraTransform.rotation, _eyeCameraTransform.rotation, this.ZoomInAnimationLength / 2.0f);
			if (this.ScopeAttachment.AcogSpecialZoom)
				_fovLerper = new FovInterpolatorAcog(_mainCameraTransform.camera, _eyeCameraTransform.camera.fov, this.ZoomInAnimationLength);
			else
				_fovLerper = new FovLerper(_mainCameraTransform.camera, _eyeCameraTransform.camera.fov, this.ZoomInAnimationLength);
			HideTrajectory();
			break;
		case EAnimation.ZOOM_OUT:
			// Zoom-out targets the non-scope pose, and swapTime2 has no lower bound.
			float swapTime2 = ((_nonScopeCameraTransform.position - _mainCameraTransform.position).magnitude)/((this.NonScaledZoomOutAnimationLength / 2.0f));
			_linearMover = new LinearMover(_nonScopeCameraTransform.position, swapTime2, _mainCameraTransform);
			_rotator = new Rotator(_mainCameraTransform, _mainCameraTransform.rotation, _nonScopeCameraTransform.rotation, this.ZoomOutAnimationLength / 2.0f);
			_fovLerper = new FovLerper(_mainCameraTransform.camera, _nonScopeCameraTransform.camera.fov, this.ZoomOutAnimationLength);
			break;
		// Drawing drops any zoom interpolation in progress, so the main camera stays where it was.
		case EAnimation.DRAW:
		case EAnimation.DRAW_OUT:
			_linearMover = null;
			_rotator = null;
			_fovLerper = null;
			break;
		}
	}
	
	/// <summary>
	/// Stopping ZOOM_SHOT mid-sequence plays zoom_shoot_stop instead of cutting the clip off.
	/// </summary>
	public void StopAnimation(EAnimation anim)
	{
		if(anim == EAnimation.ZOOM_SHOT)
		{
			if(_animation["zoom_shoot_stop"] != null)
			{
				if( IsAnimationPlaying("zoom_shoot") || IsAnimationPlaying("zoom_shoot_start") )
				{
					PlayAnimation("zoom_shoot_stop", false, false);
					return;
				}
			}
		}

        string animName = this.GetAnimationName(anim);
		_animation.Stop(animName);
	}
	
	public Vector3 Position
	{
		get{ return _modelTransform.position;} 
	}
	
	/// <summary>
	/// Unlike the private overload, this always queries the Animation component.
	/// </summary>
	public bool IsAnimationPlaying(EAnimation anim)
	{
		if(anim == EAnimation.SHOT)
		{
			if(_animation["shoot_start"] != null)
			{
				bool r = _animation.IsPlaying("shoot_start") || _animation.IsPlaying("shoot_stop") || _animation.IsPlaying("shoot");
				return r;
			}
		}

		if(anim == EAnimation.ZOOM_SHOT)
		{
			if(_animation["zoom_shoot_start"] != null)
			{
				bool r = _animation.IsPlaying("zoom_shoot_start") || _animation.IsPlaying("zoom_shoot_stop") || _animation.IsPlaying("zoom_shoot");
				return r;
			}
		}
		
        WeaponAnimation w;

        if ((w = this.GetAnimation(anim)) != null)
        {
            return _animation.IsPlaying(w.name);
        }

		return false;
	}
	
	/// <summary>
	/// Weapons without split shooting clips are always ready. With them, a shot counts only once
	/// the looping shoot or zoom_shoot clip is playing.
	/// </summary>
	public bool IsReadyForShot()
	{
		bool ret = true;
		if(_animation["shoot_start"] != null)
		{
			if (_model.active) {
				ret = _animation.IsPlaying("shoot") || _animation.IsPlaying("zoom_shoot");
			} else {
				ret = _animationEmulator.IsAnimationPlaying("shoot") || _animationEmulator.IsAnimationPlaying("zoom_shoot");
			}
		}
		return ret;
	}
	
	public Transform ScopeDummyTransform
	{
		get { return _scopeDummy; }
	}
	
	public void Update()
	{
		if(_mainCameraTransform != null)
		{
			// Keeps the main camera drawing into the same target texture as Camera.main.
			if(Camera.main.targetTexture != _mainCameraTransform.camera.targetTexture)
			{
				 _mainCameraTransform.camera.targetTexture = Camera.main.targetTexture;
			}
		}
		
		if(USE_CONFIGURABLE_CAMERA)
		{
			if (HasSight == false)
			{

				if (_linearMover != null)
					_linearMover.Update(Time.deltaTime);
				if (_rotator != null)
					_rotator.Update();
				if (_fovLerper != null)
					_fovLerper.Update();
			}
		}

		// Dividing by timeScale advances the tracker and emulator in unscaled time: at timeScale
		// 0.5, a 0.02 s frame advances them 0.04 s, and 2 is passed as the second argument.
		at.Update(Time.deltaTime / Time.timeScale, 1.0f / Time.timeScale);

		if (_animationEmulator != null) 
			_animationEmulator.Update(Time.deltaTime / Time.timeScale);
	}

	public void LateUpdate()
	{
		// Redraws only while the trajectory is visible.
		if(_trajectory != null) if(_trajectory.Visible == true) UpdateTrajectory();
	}

	void UpdateTrajectory()
	{
		if(_mainCameraTransform == null)
			return;

		// Launches along the view direction at a fixed 25 units: forward (0,0,1) gives (0,0,25).
		_trajectory.UpdateTrajectory(GetCorrectedMuzzleDummyPosition(), 25.0f * Camera.main.transform.forward);
	}

	public Vector3 GetCorrectedMuzzleDummyPosition()
	{
		return GetMuzzleFlashPos() + GetCamerasDelta();
	}

	/// <summary>
	/// The muzzle point is offset by the gap between Camera.main and the weapon's camera, plus 0.5
	/// units back along the view. With Camera.main 0.2 further along x and forward (0,0,1), the
	/// result is (0.2,0,-0.5).
	/// </summary>
	public Vector3 GetCamerasDelta()
	{
		if(_mainCameraTransform == null)
			return Vector3.zero;

		// Get camera delta		
		Vector3 cameraDelta = Camera.main.transform.position - _mainCameraTransform.position;
		Vector3 shift = (-0.5f) * Camera.main.transform.forward; // Shift behind the camera to avoid wrong parallax
		return cameraDelta + shift;
	}
};
