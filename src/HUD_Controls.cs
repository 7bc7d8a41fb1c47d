/*
 * Runs the in-mission HUD by finding its child objects by name in Awake. It wires the on-screen
 * buttons to player actions and keeps HUD counters, bars and messages in step with player state.
 * Awake looks up each panel and button, routes most buttons through RegisterButton and the shared
 * ProcessEvent gate, and subscribes label refreshers to player amount-changed delegates, which
 * OnDestroy removes again. Every object under the HUD camera goes into a visibility registry, so
 * Show(bool) can hide the whole HUD and later restore only what was visible. Update refreshes the
 * health bar, crosshair and grenade indicator, drains the message queues one at a time, and fires
 * delayed sound and reactix actions. _sound is assigned only in Init, which Awake calls only in
 * the dev scene, so the sound helpers rely on Init having run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Zenmetor.Localization;

public class HUD_Controls : MonoBehaviour
{
    /// <summary>
    /// Registry of HUD objects with their remembered visibility, filled from the HUD camera
    /// hierarchy in Awake and by RegisterElement; name lookups first prune entries whose object has
    /// been destroyed.
    /// </summary>
    List<HUDElementState> _hudElementState = new List<HUDElementState>();
    /// <summary>
    /// Set by Show(bool); while false, newly registered elements are deactivated unless a tutorial
    /// is in progress, and Update keeps the crosshair hidden.
    /// </summary>
    private bool _totalVisibility = true;

    /// <summary>
    /// Lock set keyed by GameObject name, so a lock applies to every button with that name; locked
    /// buttons skip their press actions.
    /// </summary>
    HashSet<string> _lockedButtons = new HashSet<string>();
	
	
	/// <summary>
	/// Seconds of real time between a melee kill press that changes the equipped melee weapon and
	/// the destroyed sound that Update plays.
	/// </summary>
	private const float _meleeWeaponDamageSoundTimeout = 1.0f;
	
    private HUD_MissionTime _missionTime;
    public HUD_MissionTime MissionTime
    {
        get { return _missionTime; }
    }
	
    private HUD_MissionObjects _missionObjects;
    public HUD_MissionObjects MissionObjects
    {
        get { return _missionObjects; }
    }
	
	public HUD_UnitTags UnitTags { get; private set; }
	
	private HUD_SpecialTimer _specialTimer;
    public HUD_SpecialTimer SpecialTimer
    {
        get { return _specialTimer; }
    }
	
	private HUD_Weapon _weaponLabel;
    private HUD_Fader _fader;
    public HUD_Fader Fader {
        get {
            return _fader;
        }
    }
	
	private HUD_Flasher _flasher;
    public HUD_Flasher Flasher {
        get {
            return _flasher;
        }
    }
	
    private HUD_ChallengeCompleteMessage _challengeCompleteMessage;
    private HUD_InGameMessage _inGameMessage;
    private HUD_MeleeKillReward _meleeKillReward;

    private HUD_Score _scorePanel;
    public HUD_Score Score
    {
        get { return _scorePanel; }
    }
	
	private HUD_BonusPanel _bonusPanel;
	public HUD_BonusPanel BonusPanel
	{
		get { return _bonusPanel; }
	}
	
	private HUD_Revive _revive;
	
	public HUD_Revive Revive {
		get {
			return _revive;
		}
	}
    private GameObject _throwGrenadeButtonObject;
    private GameObject _throwKnifeButtonObject;
    private GameObject _plantBombButtonObject;
    /// <summary>
    /// Static, so it holds the component found by the most recently awakened HUD.
    /// </summary>
    public static HUD_ThrowAttack AttackButtonsManager { get; private set; }
    private GameObject _defuseButtonObject;
	
	private GameObject _phone;
	/// <summary>
	/// Write-only; does nothing when Awake found no object named "Phone".
	/// </summary>
	public bool PhoneVisible
	{
		set
		{
			if(null != _phone)
			{
				_phone.active = value;
			}
		}
	}
	
	public bool IsTotallyVisible()
	{
		return _totalVisibility;
	}
	
	private GameObject _grenadeIndicatorObject;

	/// <summary>
	/// Because a HashSet is used, locking a name twice or unlocking a name that is not locked has
	/// no further effect.
	/// </summary>
	public void SetButtonLocked(string buttonName, bool isLock)
	{
		if(isLock)
		{
			_lockedButtons.Add(buttonName);
		}
		else
		{
			if( _lockedButtons.Contains(buttonName) )
				_lockedButtons.Remove(buttonName);
		}
	}

	public bool isButtonLocked(UIButton button)
	{
		return isButtonLocked(button.name);
	}
	
	public bool isButtonLocked(string buttonName)
	{
		return _lockedButtons.Contains(buttonName);
	}
	
	private UIButton _fireButton;
	private UIButton _switchWeaponButton;
	private UIButton _switchCoverButton;
	private UIButton _zoomButtonButton;
	private UIButton _ammoPanelButton;
	
	/// <summary>
	/// Has an empty body, so the string overload below currently changes nothing on screen.
	/// </summary>
	public void SetButtonBrighness(UIButton button, bool brightness)
	{
		
	}
	
	/// <summary>
	/// Maps five known button names to their cached buttons; any other name is ignored.
	/// </summary>
	public void SetButtonBrighness(string buttonName, bool brightness)
	{
		if ("FireButton" == buttonName)
		{
		SetButtonBrighness(this._fireButton, brightness);
		}
		if ( "SwitchWeaponButton" == buttonName)
		{
			SetButtonBrighness(this._switchWeaponButton, brightness);
		}
		if ( "ZoomButton" == buttonName)
		{
			SetButtonBrighness(this._zoomButtonButton, brightness);
		}
		if ( "SwitchCoverButton" == buttonName)
		{
			SetButtonBrighness(this._switchCoverButton, brightness);
		}
		if ( "AmmoPanel" == buttonName)
		{
			SetButtonBrighness(this._ammoPanelButton, brightness);
		}
	}
	
	private SpriteText _grenadesCountLabel;
	private SpriteText _knifeCountLabel;
    private UIButton _meleeKillButton;
    private HUD_MeleeKill _meleeKill;
	
	private GameObject _redDotCursor;
	
	private HUD_HitDirection _hitDirectionIcon;
	
	private PackedSprite _healthIcon;
	public PackedSprite HealthIcon
	{
		get { return _healthIcon; }
	}
	
	private PackedSprite _healthBar;
	/// <summary>
	/// Captured in Awake before any resize; UpdateHealth scales this width by the player's
	/// normalized HP.
	/// </summary>
	private float _healthBarFullWidth;
	
	private PackedSprite _armorBar;
	private float _armorBarFullWidth;
    /// <summary>
    /// Last non-null armor seen by UpdateArmor, kept so the destroyed message can name it after
    /// CurrArmor becomes null; cleared once that message is queued.
    /// </summary>
    private Armor wasArmor;
    GameObject _armorIcon;
    GameObject _noArmorIcon;
	
	private SpriteText _reactixSpriteText;
	private SpriteText _medkitsSpriteText;
	private HUD_TimerPanel _reactixTimer;
	
	/// <summary>
	/// True during a cut scene; the two flags below remember requested plant and defuse visibility
	/// so ChangeButtonsStateForCutScene can restore it afterwards.
	/// </summary>
	private bool _isCutSceneEnable = false;
	private bool _isNeedPlantBombButton = false;
	private bool _isNeedDefuseButton = false;

    /// <summary>
    /// True only when the loaded level is named "HUD"; then Update does nothing, Awake calls Init
    /// itself and adds an AudioListener.
    /// </summary>
    private bool _devMode = false;
	
	private HUD_Crosshair _crosshair;
	
    private HUD_GestureRecognizer _gestureRecognizer;
    public HUD_GestureRecognizer InputController
    { 
        get
        {
            return _gestureRecognizer;
        }
    }
	
	private UIManager _manager;
	public UIManager Manager
	{
		get { return _manager; }
	}
	
    public UIButton FullScreenButton { get; private set; }
    public UIButton FullScreenButtonForward { get; private set; }
	
	private Camera _camera;
    public Camera Camera
    {
        get { return _camera; }
    }
	
	private Sound _sound;

    public void PlaySound(AudioClip sound)
    {
        PlaySound(sound, false);
    }

    public void PlaySound(AudioClip sound, bool looped)
    {
        _sound.Play(sound, looped);
    }

    public void StopSound(AudioClip sound)
    {
        _sound.Stop(sound);
    }

    public bool IsSoundPlaying(AudioClip sound)
    {
        return _sound.IsPlaying(sound);
    }
	
	public void DoRevive()
	{
		_revive.Reset();
		// Sniper missions hide the grenade and knife buttons again after a revive.
		bool isSniperMission = Singleton.MissionManager.ActiveMission.IsSniper();
		if (isSniperMission)
		{
			HideControlsForSniperMission();
		}
	}
	
	public void HideControlsForSniperMission()
	{
		SetGrenadeButtonVisible(false);
		SetThrowKnifeButtonVisible(false);
	}
	
	public AudioClip ButtonPressSound;
	public AudioClip CoverButtonSound;
	public AudioClip FireButtonReleasedSound;
	public AudioClip MoveToCoverSound;
	public AudioClip OnBuySound;
	public AudioClip OnUseMedkitSound;
    public AudioClip[] OnMeleeWeaponDestroyedSounds;
    public AudioClip[] OnArmorDestroyedSounds;
	
	/// <summary>
	/// Set when reactix is pressed while the weapon is zooming; Update retries the press on the
	/// first frame zooming has ended.
	/// </summary>
	bool _defferedReactixAwaiting = false;
	
	bool _alwaysShowCrosshair = false;
	
	/// <summary>
	/// Setting true forces the crosshair on at once; setting false only hands control back to
	/// Update's crosshair rules.
	/// </summary>
	public bool AlwaysShowCrosshair
	{
		set
		{
			if ( value ) _crosshair.Visible = true;
			_alwaysShowCrosshair = value;
		}
	}
	
    GameObject _hudCameraObject;
	public GameObject _thirdPersonViewCursor;

	private bool _needToShowMeleeKillMessage = false;
	private bool _needToShowMeleeFailMessage = false;

    /// <summary>
    /// Messages are queued here and Update shows at most one new message per frame, in arrival
    /// order.
    /// </summary>
    Queue<string> _finishedChallengeNames = new Queue<string>();
    Queue<string> _inGameMessageTexts = new Queue<string>();
    string _wasMeleeKillWeaponMessage = string.Empty;
    /// <summary>
    /// A negative value means no sound is scheduled; otherwise it is the realtimeSinceStartup
    /// deadline for the melee weapon destroyed sound.
    /// </summary>
    float _timeToPlayMeleWeaponDamageSound = -1f;

	/// <summary>
	/// One flag shared by all buttons that go through the press gate: while any press is
	/// unreleased, presses on other buttons are ignored.
	/// </summary>
	bool _buttonPressed = false;
	/// <summary>
	/// When true, ChangeButtonsStateForCutScene still locks the action buttons but leaves the other
	/// buttons' visibility alone.
	/// </summary>
	public bool DoNotChangeButtonsVisibilityInCutScene = false;
    
    public void SetThrowKnifeButtonVisible(bool visible)
    {
        // The object is assigned in Awake only when "ThrowingKnivesButton" exists.
        _throwKnifeButtonObject.SetActiveRecursively(visible);
    }

    public void SetGrenadeButtonVisible(bool visible)
    {
        _throwGrenadeButtonObject.SetActiveRecursively(visible);
    }
	
	public void SetPlantBombButtonVisible(bool visible)
	{
		// The request is stored before the cut-scene check, so a request made during a cut scene
		// takes effect when the cut scene ends.
		_isNeedPlantBombButton = visible;
		
		if (_isCutSceneEnable == true)
		{
			return;
		}
		
		if (null != _plantBombButtonObject)
		{
			_plantBombButtonObject.SetActiveRecursively(visible);
		}
	}
	
	public void SetDefuseButtonVisible(bool visible)
	{
		_isNeedDefuseButton = visible;
		
		if (_isCutSceneEnable == true)
		{
			return;
		}

		if (null != _defuseButtonObject)
		{
			_defuseButtonObject.SetActiveRecursively(visible);
		}
	}

    /// <summary>
    /// Projects a point ten units along the player's forward, starting from the player position
    /// with y set to 0, into HUD space through pos2.
    /// </summary>
    private void UpdateThrowGrenadeButton()
    {
        Vector3 pos1 = World.PlayerControllerTransform.position;
        pos1.y = 0;
        Vector3 pos2 = new Vector3(0, 0, 150);
        if (HUD_Utils.WorldToHUD(pos1 + World.PlayerController.GlobalForward * 10, ref pos2) == false)
            return;
    }

    private void Awake()
    {
        Input.multiTouchEnabled = true;
		
		this._phone = GameObject.Find("Phone");
		this.PhoneVisible = false;
		
        _devMode = Application.loadedLevelName.Equals("HUD");

        _hudCameraObject = GameObject.Find("HUD_Camera");

        if (!_devMode)
        {
            // Outside the dev scene the HUD camera clears only depth, so it draws over the game
            // camera's image.
            _hudCameraObject.camera.clearFlags = CameraClearFlags.Depth;
        }
        else
        {
            _hudCameraObject.AddComponent<AudioListener>();
        }

        // Both properties resolve to the same child "FullScreenButton" component.
        FullScreenButton = transform.FindChild("FullScreenButton").GetComponent<UIButton>();
        FullScreenButtonForward = transform.FindChild("FullScreenButton").GetComponent<UIButton>();
		
		this._camera = this.camera;
		this._manager = this.GetComponent<UIManager>();
        _gestureRecognizer = GetComponent<HUD_GestureRecognizer>();
        _gestureRecognizer.Init(FullScreenButton);

        _redDotCursor = transform.FindChild("RedDotCursor").gameObject;
        HideRedDotCursor();

        // Searches for the component under the child named "HUD_Camera".
        AttackButtonsManager = Utils.FindComponent<HUD_ThrowAttack>(transform, "HUD_Camera");

        _missionTime = Utils.FindComponent<HUD_MissionTime>(transform, "TimerPanel");
        _missionObjects = transform.FindChild("MissionObjectTags").GetComponent<HUD_MissionObjects>();
		UnitTags = transform.FindChild("UnitTags").GetComponent<HUD_UnitTags>();

        UIButton pauseButton = Utils.FindComponent<UIButton>(transform, "PauseButton");
        pauseButton.SetInputDelegate(PauseButton_InputDelegate);

        // The fire button gets its own delegate so a press starts and a release stops shooting,
        // instead of the one-shot action used by RegisterButton.
        UIButton _shootButton = Utils.FindComponent<UIButton>(transform, "FireButton");
        _shootButton.SetInputDelegate(FireButton_InputDelegate);
		_fireButton = _shootButton;

        _switchWeaponButton = RegisterButton("SwitchWeaponButton", OnSwitchWeaponPress);
		
		_zoomButtonButton = RegisterButton("ZoomButton", OnZoomPress);
		_switchCoverButton = RegisterButton("SwitchCoverButton", OnSwitchCoverPress);

		_ammoPanelButton = RegisterButton("AmmoPanel", OnReloadPress);
		
        _specialTimer = new HUD_SpecialTimer(transform);
		
		this._scorePanel = new HUD_Score(transform);
		
		this._revive = new HUD_Revive(transform);

        _healthIcon = Utils.FindComponent<PackedSprite>(transform, "HealthIcon");
        _healthBar = Utils.FindComponent<PackedSprite>(transform, "HealthBar");
        // Full widths are read before any SetSize call, so they are the unscaled widths the bars
        // are later scaled from.
        this._healthBarFullWidth = this._healthBar.width;
		
		this._armorBar = Utils.FindComponent<PackedSprite>(this.transform, "ArmorBar", true);
		this._armorBarFullWidth = this._armorBar.width;
		
		this._armorIcon = Utils.FindObject(this.gameObject, "ArmorIcon", true);
		this._noArmorIcon = Utils.FindObject(this.gameObject, "NoArmorIcon");

        var reactixLabel = Utils.FindObject(this.gameObject, "ReactixNumberLabel");
        _reactixSpriteText = reactixLabel.GetComponent<SpriteText>();
        // Each label is filled once here and then refreshed through the player's change delegates.
        UpdateReactixLabel();

        Singleton.Player.AddReactixAmountChangedDelegate(this.UpdateReactixLabel);
		
		this._reactixTimer = Utils.FindComponent<HUD_TimerPanel>(this.transform, "Timer", true);
		
        _medkitsSpriteText = Utils.FindComponent<SpriteText>(transform, "MedkitNumberLabel");
        UpdateMedkitsLabel();

        Singleton.Player.AddMedkitsAmountChangeDelegate(this.UpdateMedkitsLabel);
		
        _hitDirectionIcon = Utils.FindComponent<HUD_HitDirection>(transform, "HitDirection");
        // Message panels start inactive; their active state is what the message queue logic tests
        // to decide whether a panel is busy.
        _hitDirectionIcon.gameObject.SetActiveRecursively(false);

        _challengeCompleteMessage = Utils.FindComponent<HUD_ChallengeCompleteMessage>(transform, "ChallengeCompleteMessage");
        _challengeCompleteMessage.gameObject.SetActiveRecursively(false);

        _inGameMessage = Utils.FindComponent<HUD_InGameMessage>(transform, "InGameMessage");
        _inGameMessage.gameObject.SetActiveRecursively(false);
		
		this._meleeKillReward = Utils.FindComponent<HUD_MeleeKillReward>(transform, "MeleeKillRewardMessage");
		this._meleeKillReward.gameObject.SetActiveRecursively(false);

        RegisterButton("ThrowingKnivesButton", OnKnifePress);

        RegisterButton("GrenadeButton", OnGrenagePress);
        RegisterButton("MedkitButton", OnMedkitButtonPress);
        RegisterButton("ReactixButton", OnReactixButtonPress);
        
		RegisterButton("PlantBombButton", OnPlantBombPressed);
        RegisterButton("DefuseButton", OnDefusePressed);
        
        _meleeKill = transform.FindChild("MeleeKill").GetComponent<HUD_MeleeKill>();
        RegisterButton("MeleeKillButton", OnMeleeKillPress);
		
		this._thirdPersonViewCursor = Utils.FindObject(this.gameObject, "ThirdPersonViewCursor");
		this._thirdPersonViewCursor.SetActiveRecursively(false);
		
		_crosshair = Utils.FindComponent<HUD_Crosshair>(this.transform, "Crosshair");

        _knifeCountLabel = Utils.FindComponent<SpriteText>(transform, "KnifeNumberLabel");
        UpdateKnivesLabel();

        Singleton.Player.AddThrowingKnivesAmountChangedDelegate(this.UpdateKnivesLabel);
        _grenadesCountLabel = Utils.FindComponent<SpriteText>(transform, "GrenadeNumberLabel");
        UpdateGrenadesLabel();

        Singleton.Player.AddGrenadesAmountChangedDelegate(this.UpdateGrenadesLabel);

        // The weapon panel and the grenade and knife button objects are optional here; when
        // missing, their fields stay null.
        Transform wTransform = Utils.FindTransform(transform, "WeaponPanel");
        if (wTransform != null)
        {
            _weaponLabel = wTransform.gameObject.GetComponent<HUD_Weapon>();
        }

        Transform button1 = Utils.FindTransform(transform, "GrenadeButton");
        if (button1 != null)
        {
            _throwGrenadeButtonObject = button1.gameObject;
        }

        Transform button2 = Utils.FindTransform(transform, "ThrowingKnivesButton");
        if (button2 != null)
        {
            _throwKnifeButtonObject = button2.gameObject;
        }

        Transform button_plantBomb = Utils.FindTransform(transform, "PlantBombButton", true);
        _plantBombButtonObject = button_plantBomb.gameObject;

        Transform indicatorTransform = Utils.FindTransform(transform, "GrenadeIndicatorIcon", true);
        _grenadeIndicatorObject = indicatorTransform.gameObject;
        _grenadeIndicatorObject.active = false;

        Transform button_DefuseBomb = Utils.FindTransform(transform, "DefuseButton", true);
        _defuseButtonObject = button_DefuseBomb.gameObject;

        _fader = Utils.FindTransform(transform, "Fader", true).GetComponent<HUD_Fader>();
        _flasher = Utils.FindTransform(transform, "Flasher", true).GetComponent<HUD_Flasher>();

        // Walks everything under the HUD camera; the root itself is not registered because its
        // parent is null, and the "fader" subtree is skipped, so Show(false) never hides the
        // fader.
        InitHudElementState( _hudCameraObject,null );
        if ( _devMode ) 
		{
			Init();
		}
		
		// Only in endless mode is the multiplier prefab added under the progress bar offset and
		// the bonus panel created; otherwise BonusPanel returns null.
		if ( null != Singleton.Objective && Singleton.Objective.Type == ObjectiveType.EndLess )
		{
			Transform progressBar = Utils.FindTransform(transform, "EndlessModeProgressBarOffset");
			GameObject bonusMultiply = Utils.LoadAndInstantiateFromAssetBundles("Assets/HUD/BundledPrefabs/EndlessMultiplyProgress.prefab");
			bonusMultiply.transform.parent = progressBar;
			bonusMultiply.transform.localPosition = Vector3.zero;
			
			_bonusPanel = new HUD_BonusPanel(transform);
		}
    }
	
	public void SetGrenadeIndicatorVisible(bool visible)
	{
		_grenadeIndicatorObject.active = visible;
	}
	
	/// <summary>
	/// Pulses the indicator once per cycle at 1.3 cycles per second. Sin*5+5 runs from 0 to 10, and
	/// clamping to 0..1 leaves scale at 1 whenever sin is at least -0.8. At sin = -0.9 the clamp
	/// gives 0.5 and scale 1.15; at sin = -1 it gives 0 and scale 1.3. Real time is used, so the
	/// pulse does not depend on Time.timeScale.
	/// </summary>
	private void UpdateGrenadeIndicator()
	{
		if(!_grenadeIndicatorObject.active)
		{
			return;
		}
		
		// scaling
		const float scaling_freq = 1.3f; // frequency of cycle, e.g. 1 means that function is between 0 and 1 one time in second
		const float scaling_amplitude = 0.3f; // scaling_min_value = 1.0f + scaling_amplitude
		float delta_scale = scaling_amplitude * 
			(1.0f - Mathf.Clamp01(
				(Mathf.Sin(Time.realtimeSinceStartup * Mathf.PI * 2.0f * scaling_freq) * 5.0f + 5.0f)));
		float scale = 1.0f + delta_scale;
		
		_grenadeIndicatorObject.transform.localScale = new Vector3(scale, scale, 1);
	}
	
	public void RegisterElement(GameObject obj)
	{
		if(null == obj)
		{
			return;
		}
		
		HUDElementState elem = new HUDElementState();
		elem.obj = obj;
		// Snapshots the current active state as the visibility that Show(true) will restore.
		elem.isVisible = obj.active;
		
		// When the HUD is hidden, a new element is deactivated at once, but its remembered flag
		// keeps its earlier state so Show(true) can bring it back.
		if(!Singleton.Tutorial.InProgress && !_totalVisibility)
		{
			obj.active = false;
		}
		// Duplicates are not checked, so an object registered twice has two entries.
		_hudElementState.Add(elem);
	}
	
	public void UnregisterElement(GameObject obj)
	{
		// Removes every entry for the object, including duplicates.
		_hudElementState.RemoveAll(state => {return obj == state.obj;});
	}
	
	public GameObject ElementByName(string elementName)
	{
        // Returns the first entry with that name; with no match Find yields null and reading obj
        // throws, so callers must pass a registered name.
        return _hudElementState.Find(t => t.obj.name.Equals(elementName)).obj;
	}
	
	private void InitHudElementState(GameObject thisObject,GameObject parent)
	{
		if( null == thisObject  )
		{
			return ;
		}
		
		// The comparison is case-insensitive and skips the fader's whole subtree.
		if ( thisObject.name.ToLower().Equals("fader") )
		{
			return;
		}
		
		if ( null != parent )
		{
			RegisterElement( thisObject );
		}
		
		foreach ( Transform tr in thisObject.transform )
		{
			InitHudElementState( tr.gameObject ,thisObject );
		}
	}
	
	private void DeleteRemovedElements()
	{
		// Unity objects that were destroyed compare equal to null, so their entries are dropped
		// here.
		_hudElementState.RemoveAll(state => {return null == state.obj;});
	}
	
	/// <summary>
	/// Changes only the first match and leaves its remembered flag untouched, so a later Show(true)
	/// restores the remembered state rather than this one.
	/// </summary>
	public void SetActive( string name , bool isActive )
	{
		DeleteRemovedElements();
		
		foreach ( HUDElementState report in _hudElementState )
		{
			if( name == report.obj.name )
			{
				report.obj.active = isActive;
				break;
			}
				
		}
	}
	
	/// <summary>
	/// Updates the first matching entry's remembered flag and sets the whole subtree active or
	/// inactive.
	/// </summary>
	public void Show( string name , bool isVisible = true )
	{
		DeleteRemovedElements();
		
		foreach ( HUDElementState report in _hudElementState )
		{
			if( name == report.obj.name )
			{
				report.isVisible = isVisible;
				report.obj.SetActiveRecursively( isVisible );
				break;
			}			
		}
		
		// Showing the weapon panel reinitialises it; this uses _weaponLabel, which stays null if
		// Awake found no "WeaponPanel".
		if(isVisible && name.Equals("WeaponPanel"))
		{
			_weaponLabel.InitWeaponPanel();
		}
	}
	
	/// <summary>
	/// Hiding records each object's current active state and then deactivates it; showing
	/// reactivates only those recorded as active. Only each object's own active flag changes, never
	/// its children's. Calling Show(false) twice in a row records false everywhere, so the next
	/// Show(true) reactivates nothing.
	/// </summary>
	public void Show(bool isVisible = true)
	{
		this._totalVisibility = isVisible;
		
		DeleteRemovedElements();
		
		// this logic means to set visibility of all children to isVisible value
		// but keep in mind that they SHOULD BE ALREADY ACTIVATED
		
		if ( !isVisible )
		{
			foreach ( HUDElementState report in _hudElementState )
			{
				report.isVisible = report.obj.active;
				report.obj.active = false;
			}
		}
		else
		{
			foreach ( HUDElementState report in _hudElementState )
			{
				if ( report.isVisible )
				{
					report.obj.active = true ;
				}
			}
		}
	}
    
    public void ShowRedDotCursor()
    {
        _redDotCursor.SetActiveRecursively(true);
        // Update may turn the crosshair back on in a later frame when its first-person rules hold.
        _crosshair.Visible = false;
    }
    
    public void HideRedDotCursor()
    {
        _redDotCursor.SetActiveRecursively(false);
    }
	
    public void Start()
    {
        FullScreenButton.renderer.enabled = false;
        FullScreenButtonForward.renderer.enabled = false;
		
        // The armor delegate is added here rather than in Awake; the first refresh runs only when
        // armor is already equipped.
        Singleton.Player.AddOnArmorCountChangeDelegate(this.UpdateArmor);
        
        if ( Singleton.Player.CurrArmor != null )
        {
            UpdateArmor();
        }
    }
	
	public void Init()
	{
		// Sound helpers read _sound, so they need this call to have run.
		_sound = Singleton.Sound;
		_missionObjects.Init();
	}
	
	private Dictionary<UIButton, Action> _buttons = new Dictionary<UIButton, Action>();
	
	public UIButton RegisterButton( string buttonName , Action pressedDelegate )
	{
		// Debug.Break only pauses the editor; it does not stop this method.
		UIButton button = Utils.FindComponent<UIButton>(transform, buttonName , true);
		if(button == null)
		{
			Debug.Break();
		}
		button.SetInputDelegate(TypicalButton_InputDelegate);
		// Dictionary.Add throws if the same button is registered twice.
		_buttons.Add(button, pressedDelegate);
		RegisterElement(button.gameObject);

		return button;
	}
	
	private bool IsButoonPressAllowed()
	{
		return !_buttonPressed;
	}
	
	private void ButtonPressed()
	{
		this._buttonPressed = true;
	}
	
	private void ButtonReleased()
	{
		this._buttonPressed = false;
	}
	
	/// <summary>
	/// Shared gate for all pointer events that pass through it. Presses are dropped while another
	/// press is pending. Any release-type event clears the shared flag, whichever button it came
	/// from.
	/// </summary>
	private void ProcessEvent(POINTER_INFO ptr, Action onPress, Action onRelease)
	{
		if(!World.Ready || World.PlayerInputLocked)
		{
			// does not recieve end event under android!
			_buttonPressed = false;
			return;
		}
		
		switch(ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS: 
			{
				if(!IsButoonPressAllowed())
				{
					return;
				}
				ButtonPressed();
				onPress();
				break;
			}
			
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			{
				ButtonReleased();
				onRelease();
				break;
			}
		}
	}
	
	private void TypicalButton_CommonInputDelegate(ref POINTER_INFO ptrRef)
	{
		// Copied to a local because a lambda cannot capture a ref parameter.
		POINTER_INFO ptr = ptrRef;
		ProcessEvent(ptr, 
			() => {
				// The pressed flag is already set by ProcessEvent, so a locked button still
				// releases the gate normally; it just does nothing and plays no sound.
				if(isButtonLocked(ptr.targetObj as UIButton))
				{
					return;
				}
                PlaySound(ButtonPressSound);
				
				// The target is always a key here, since this delegate is installed only by
				// RegisterButton, which also adds the dictionary entry.
				var action = _buttons[ptr.targetObj as UIButton];
				if(action != null)
				{
					action();
				}
				
			},
			() => {
					
			}
			);
	}
	
    private void TypicalButton_InputDelegate(ref POINTER_INFO ptrRef)
	{
		TypicalButton_CommonInputDelegate(ref ptrRef);
	}

    /// <summary>
    /// Handles events without ProcessEvent, so pause still reacts when the world is not ready or
    /// player input is locked; it shares the same pressed flag.
    /// </summary>
    private void PauseButton_InputDelegate(ref POINTER_INFO ptrRef)
    {
        switch ( ptrRef.evt )
        {
        case POINTER_INFO.INPUT_EVENT.PRESS:
            if(!IsButoonPressAllowed())
			{
				return;
			}
			if(isButtonLocked(ptrRef.targetObj as UIButton))
			{
				return;
			}
			ButtonPressed();
			OnPausePress();
            PlaySound(ButtonPressSound);    
            break;
			
		case POINTER_INFO.INPUT_EVENT.RELEASE:
		case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
				case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			ButtonReleased();
            break;
        }
    }

    private void FireButton_InputDelegate(ref POINTER_INFO ptrRef)
    {
		POINTER_INFO ptr = ptrRef;
		
		ProcessEvent(ptr, 
			() => {
				if(isButtonLocked(ptr.targetObj as UIButton))
				{
					return;
				}
                
				World.ShootStart();
			},
			() => {
                // A stop is sent only if the button is unlocked at release time.
                if(!isButtonLocked(ptr.targetObj as UIButton))
                {
				    World.ShootStop();
                }
			}
			);
    }
	
    void Update()
    {
        if(_devMode)
        {
            return;
        }
        if(!World.Ready)
        {
            return;
        }
		
		this._revive.Update();
		
        UpdateHealth();
        UpdateGrenadeIndicator();
        this.Score.DoUpdate();
		
		var player = World.PlayerController;
		if( player != null )
		{
			bool isFirst = player.InFirstPersonView;
			// Assumes the player always has an active weapon.
			bool isZoom = player.ActiveWeapon.Zoomed;
			bool isLaser = player.ActiveWeapon.IsLaserScope;
			
			if(!_alwaysShowCrosshair)
			{
				// Hides the crosshair in third person or when zoomed; shows it only in first
				// person, unzoomed, without a laser scope and outside the zooming state.
				if(!isFirst || isZoom)
				{
					if(_crosshair.Visible || player.InZoomingState)
					{
						_crosshair.Visible = false;
					}
				}
				else if(isFirst && ! isZoom && !_crosshair.Visible && !isLaser && !player.InZoomingState)
				{
					_crosshair.Visible = true;
				}
			}
			
			// A hidden HUD overrides AlwaysShowCrosshair.
			if ( ! _totalVisibility ) _crosshair.Visible = false;
			
			if(player.IsInGrenadeMode)
            {
                UpdateThrowGrenadeButton();
            }
		}
        
        ShowInGameMessages();
		
		// delayed playing of melee weapon destroyed sound
		if(_timeToPlayMeleWeaponDamageSound > 0 && Time.realtimeSinceStartup > _timeToPlayMeleWeaponDamageSound)
		{
			_timeToPlayMeleWeaponDamageSound = -1;
			// The sound is picked with GetRandomArrayElementNum, so the array must not be empty.
			_sound.Play(OnMeleeWeaponDestroyedSounds[GetRandomArrayElementNum(OnMeleeWeaponDestroyedSounds.Length)]); 
		}
		
        if(_defferedReactixAwaiting && !World.PlayerController.ActiveWeapon.IsZooming)
        {
            _defferedReactixAwaiting = false;
            OnReactixButtonPress();
        }
    }

    /// <summary>
    /// Melee fail has priority, then the melee kill reward, then completed challenges, then plain
    /// texts; both melee cases wait until the fader is idle. A time-limited message still on screen
    /// blocks everything, while an unlimited one can be displaced.
    /// </summary>
    private void ShowInGameMessages()
    {
        // Is something shows already? Break loop and wait for free place.
        if (IsAnySimpleInGameMessageActive() && _inGameMessage.IsLimitedTime == true)
        {
            return;
        }

        if (_needToShowMeleeFailMessage == true)
        {
            if (this.Fader.InProgress == false)
            {
                this.CheckToMeleeWeaponBroken();
            }
        }
        else if (_needToShowMeleeKillMessage == true)
        {
            if (this.Fader.InProgress == false)
            {
                this.RewardForMeleeKillImpl();
                this.HideUnlimitedMessage();
                this.CheckToMeleeWeaponBroken();
            }
        }
        else if (IsAnyInGameMessageActive() == false)
        {
            if (_finishedChallengeNames.Count > 0)
            {
                var challengeName = _finishedChallengeNames.Dequeue();
                _challengeCompleteMessage.gameObject.SetActiveRecursively(true);
                _challengeCompleteMessage.SetChallengeName(challengeName);
                this.HideUnlimitedMessage();
            }
            else if (_inGameMessageTexts.Count > 0)
            {
                string messageText = _inGameMessageTexts.Dequeue();
                _inGameMessage.gameObject.SetActiveRecursively(true);
                _inGameMessage.SetMessageText(messageText);
            }
        }
    }

	/// <summary>
	/// If the visible message is unlimited, it is hidden and the text queue is replaced with only
	/// its last text, so it returns after the new message; other queued texts are dropped.
	/// </summary>
	private void HideUnlimitedMessage()
	{
		if (_inGameMessage.IsLimitedTime == false)
		{
			_inGameMessage.gameObject.SetActiveRecursively(false);
			string messageText = _inGameMessage.GetLastText();
			_inGameMessageTexts.Clear();
			_inGameMessageTexts.Enqueue(messageText);
		}
	}

    private bool IsAnySimpleInGameMessageActive()
    {
        return _challengeCompleteMessage.gameObject.active == true || _inGameMessage.gameObject.active == true;
    }

    public bool IsAnyInGameMessageActive()
    {
        // Counts a pending melee kill reward as active, so queued challenges and texts wait for
        // it.
        return IsAnySimpleInGameMessageActive() == true || _meleeKillReward.gameObject.active == true || _needToShowMeleeKillMessage == true;
    }

    /// <summary>
    /// The pending melee fail flag is left as it is.
    /// </summary>
    public void ClearInGameMessageQueue()
    {
        _challengeCompleteMessage.gameObject.SetActiveRecursively(false);
        _finishedChallengeNames.Clear();
        _inGameMessage.gameObject.SetActiveRecursively(false);
        _inGameMessageTexts.Clear();
        _meleeKillReward.gameObject.SetActiveRecursively(false);
        _needToShowMeleeKillMessage = false;
    }
    
    private void UpdateHealth()
    {
        // Width scales with normalized HP; for example, a full width of 200 at 0.25 HP gives 50.
        _healthBar.SetSize(_healthBarFullWidth * Singleton.Player.HPNormalized, _healthBar.height);
    }
	
	/// <summary>
	/// Index from the current game time in milliseconds, modulo the length; for example, Time.time
	/// 3.2047 gives 3204 % 3 = 0. A length of zero throws.
	/// </summary>
	private int GetRandomArrayElementNum(int arrayLength)
	{
		return (int)(Time.time * 1000) % arrayLength;
	}
	
	/// <summary>
	/// The armor bar's own active state serves as the previous state: activating it marks newly
	/// equipped armor, and deactivating it marks destroyed armor. The fill is uses over max uses;
	/// for example, 3 of 5 gives 60% of the full width.
	/// </summary>
	private void UpdateArmor()
	{
		var playerArmor = Singleton.Player.CurrArmor;
        if(playerArmor != null)
        {
            this.wasArmor = playerArmor;
        }
		bool hasArmor = (playerArmor != null);
		
		int usesCount = hasArmor ? playerArmor.UsesCount : 0;
		
		// first use, armor equipped
		if(!_armorBar.gameObject.active && usesCount > 0)
		{
			this._armorBar.gameObject.SetActiveRecursively(true);
            this._noArmorIcon.SetActiveRecursively(false);
            this._armorIcon.SetActiveRecursively(true);
		}
		// armor destroyed
		else if(_armorBar.gameObject.active && usesCount <= 0)
		{
			this._armorBar.gameObject.SetActiveRecursively(false);
            this._noArmorIcon.SetActiveRecursively(true);
            this._armorIcon.SetActiveRecursively(false);

            // The destroyed message and sound fire only when wasArmor is set, so they are not
            // repeated for the same armor.
            if (this.wasArmor != null)
            {
                string message = string.Format(Zenmetor.Localization.Strings.GetString("Your {0} Armor is destroyed - BUY more in Store"), Zenmetor.Localization.Strings.GetString(this.wasArmor.NameId));
                this.ShowInGameMessage(message);

                this.wasArmor = null;
                _sound.Play(OnArmorDestroyedSounds[GetRandomArrayElementNum(OnArmorDestroyedSounds.Length)]); 
            }
		}
		
		float percent = hasArmor ? usesCount*1f/playerArmor.MaxUsesCount : 0f;
        
		_armorBar.SetSize(_armorBarFullWidth*percent, _armorBar.height);
	}
	
	public void OnWeaponSwitched()
	{
		_weaponLabel.OnWeaponChanged();
	}
	
	private void OnSwitchWeaponPress()
	{
		World.SwitchWeapon();
	}
	
    private void OnApplicationPause(bool pause)
    {
        // The revive panel is told about every application pause, before the world checks.
        this._revive.OnApplicationPause(pause);
		
        if(World.Instance == null || !World.Ready)
        {
            return;
        }
        
        // Opens the pause menu when the world is not paused yet or a revive is showing, unless the
        // mission result is already set; OnPausePress ignores repeats while the menu is open.
        if(!World.IsPaused || this._revive.IsActive)
		{
			if(!Singleton.Objective.WasMissionResultSetted )
            {
			    OnPausePress();
            }
		}
    }
	
	public void ChangeButtonsStateForCutScene(bool isCutSceneEnable)
	{
		this._isCutSceneEnable = isCutSceneEnable;
		
		// These five buttons stay visible but locked, so their presses do nothing during the cut
		// scene.
		SetButtonLocked("FireButton", isCutSceneEnable);
		SetButtonLocked("SwitchWeaponButton", isCutSceneEnable);
		SetButtonLocked("ZoomButton", isCutSceneEnable);
		SetButtonLocked("SwitchCoverButton", isCutSceneEnable);
		SetButtonLocked("AmmoPanel", isCutSceneEnable);
		
		if(false == this.DoNotChangeButtonsVisibilityInCutScene)
		{
			Show("MedkitButton", !isCutSceneEnable);
			Show("ReactixButton", !isCutSceneEnable);
			
			if(!isCutSceneEnable)
			{
				// After a cut scene the reactix timer decides its own visibility.
				_reactixTimer.CheckVisibility();
			}

            Show("ThrowingKnivesButton", !isCutSceneEnable);
			Show("GrenadeButton", !isCutSceneEnable);
            // Plant and defuse reappear only if they were requested while the cut scene ran or
            // before it.
            Show("PlantBombButton", !isCutSceneEnable && _isNeedPlantBombButton);
            Show("DefuseButton", !isCutSceneEnable && _isNeedDefuseButton);
		}
	}
	
	bool _isPauseOptionsActive = false;
	
    private void OnPausePress()
    {
		// Blocks opening a second options menu until OnResumeGame clears this flag.
		if ( _isPauseOptionsActive == true ) return;
		
		World.IsPaused = true;
        World.PlayerController.PauseSounds();
        
		_revive.OnWorldPause( true );
		this.PauseSound();
		var options = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Options/Settings.prefab");
		Options component = options.GetComponent<Options>();
        // The options menu calls OnResumeGame when it closes.
        component.Init(OnResumeGame);
		
		_isPauseOptionsActive = true;
    }

	private void OnResumeGame(bool _isForfeited)
	{
        // Keeps the world paused while a revive is active; this method does not set IsPaused to
        // false itself.
        if(_revive.IsActive)
        {
		    World.IsPaused = true;
        }
		
		_revive.OnWorldPause( false );
		this.ResumeSound();
		
		_isPauseOptionsActive = false;
	}

	private void PauseSound()
	{
		if(null != Singleton.Sound)
		{
			Singleton.Sound.SetPause(true);
		}
		if(null != Singleton.GlobalSound)
		{
			Singleton.GlobalSound.SetPause(true);
		}
	}

	private void ResumeSound()
	{
		if(null != Singleton.Sound)
		{
			Singleton.Sound.SetPause(false);
		}
		if(null != Singleton.GlobalSound)
		{
			Singleton.GlobalSound.SetPause(false);
		}
	}
	
    private void OnZoomPress()
    {
        World.Zoom();
    }
	
	private void OnReloadPress()
	{
		World.Reload();
	}
	
    private void OnSwitchCoverPress()
    {
		this.PlaySound(CoverButtonSound);
		
        World.SwitchView();
    }
	
	public void SwitchCoverButton( bool isInCover )
	{
		Transform tr = Utils.FindTransform( transform , "SwitchCoverButton" );
		
		GameObject up = tr.FindChild("IconUp").gameObject;
		GameObject down = tr.FindChild("IconDown").gameObject;
		
		up.active = isInCover;
		down.active = !isInCover;
	}

    private void OnMeleeKillPress()
    {
        // The melee weapon name is read before the press; if it differs afterwards, the weapon is
        // taken as destroyed.
        string killWeaponName = Singleton.Player.CurrMeleeKillWeapon.NameId;

        if (World.Instance.MeleeKillButtonVisible == true)
        {
            _meleeKill.OnPress();
        }

        if (killWeaponName.Equals(Singleton.Player.CurrMeleeKillWeapon.NameId) == false)
        {
            // Schedules the destroyed sound after the timeout and keeps the old name for the
            // message built in CheckToMeleeWeaponBroken.
            _timeToPlayMeleWeaponDamageSound = Time.realtimeSinceStartup + _meleeWeaponDamageSoundTimeout;
            _wasMeleeKillWeaponMessage = killWeaponName;
        }
    }

    private void OnPlantBombPressed()
    {
        World.PlantBomb();
    }
	
	private void OnDefusePressed()
	{
		// The defuse button is hidden before the world starts defusing.
		this.SetDefuseButtonVisible(false);
		
        World.Defuse();
	}

	public void SetThirdPersonCursorVisible(bool isVisible)
	{
		_thirdPersonViewCursor.SetActiveRecursively( isVisible );
	}
	
	public void OnDestroy()
	{
		Singleton.Player.RemoveOnArmorCountChangedDelegate(this.UpdateArmor);
		Singleton.Player.RemoveThrowingKnivesAmountChangedDelegate(this.UpdateKnivesLabel);
		Singleton.Player.RemoveGrenadesAmountChangedDelegate(this.UpdateGrenadesLabel);
		Singleton.Player.RemoveMedkitsAmountChangedDelegate(this.UpdateMedkitsLabel);
		Singleton.Player.RemoveReactixAmountChangedDelegate(this.UpdateReactixLabel);
	}
	
	public void StartReactixTimer(int seconds)
	{
		_reactixTimer.StartTimer(seconds);
	}
	
	public void StopReactixTimer()
	{
		_reactixTimer.StopTimer();
		_reactixTimer.gameObject.SetActiveRecursively(false);
	}

    private void OnKnifePress()
    {
        // With none left, pauses the world and its sound and opens the in-mission store for
        // knives.
        if (Singleton.Player.ThrowingKnivesAmount == 0)
        {
            World.IsPaused = true;
			this.PauseSound();
			
			var storeProfab = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Common/InMissionStore.prefab");
			var storeObj = storeProfab.GetComponent<InMissionStore>();
			storeObj.Init(Singleton.Player.FindConsumableInfo("knives"));
			
			Analytics.IngameStoreConsumableClicked("knife");
        }
        else if (World.PlayerController.IsInKnifeMode == true || World.Instance.KnifeAttackButtonsPos.Count > 0)
        {
            World.SwitchKnifeMode();
        }
    }

    private void OnGrenagePress()
    {
        if (Singleton.Player.GetCurrentGrenadesCount() == 0)
        {
            World.IsPaused = true;
			this.PauseSound();
			
			var storeProfab = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Common/InMissionStore.prefab");
			var storeObj = storeProfab.GetComponent<InMissionStore>();
			storeObj.Init(Singleton.Player.FindConsumableInfo("grenades"));
			
			Analytics.IngameStoreConsumableClicked("grenade");
        }
        else
        {
            // A grenade with ID "0" lets the press toggle grenade mode regardless of the other
            // conditions.
            bool isNoneGrenade = Singleton.Player.CurrentGrenade.ID == "0";

            if (isNoneGrenade == true ||
                World.PlayerController.IsInGrenadeMode == true ||
                World.Instance.GrenadeAttackButtonsPos.Count > 0)
            {
                World.SwitchGrenadeMode();
            }
        }
    }

    private void OnMedkitButtonPress()
    {
        if (Singleton.Player.MedkitsAmount == 0)
        {
            World.IsPaused = true;
			this.PauseSound();
			
			var storeProfab = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Common/InMissionStore.prefab");
			var storeObj = storeProfab.GetComponent<InMissionStore>();
			storeObj.Init(Singleton.Player.FindConsumableInfo("medkits"));
			
			Analytics.IngameStoreConsumableClicked("medkit");
        }
        else
        {
            // A medkit is used only below 99% health.
            if (Singleton.Player.HPNormalized < 0.99f)
            {
                Singleton.Player.UseMedkit();
                this.PlaySound(OnUseMedkitSound);
            }
        }
    }
    private void OnReactixButtonPress()
    {
        if (Singleton.Player.GetReactixAmount() > 0)
        {
            // While zooming, the press is deferred and Update retries it once zooming ends.
            if(World.PlayerController.ActiveWeapon.IsZooming)
            {
                _defferedReactixAwaiting = true;
            }
            else
            {
                World.Instance.StartUsingReactix(
                    Singleton.CommonConfig.ReactixDuration,
                    false);
            }
        }
        else
        {
            World.IsPaused = true;

			this.PauseSound();
			var storeProfab = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Common/InMissionStore.prefab");
			var storeObj = storeProfab.GetComponent<InMissionStore>();
			
			storeObj.Init(Singleton.Player.FindConsumableInfo("reactix"));
			
			Analytics.IngameStoreConsumableClicked("reactix");
        }
    }

    public void UpdateKnivesLabel()
    {
        int knivesCount = Singleton.Player.ThrowingKnivesAmount;
        // Shows "+" instead of a count when the amount is zero or below; the three labels below
        // follow the same rule.
        _knifeCountLabel.Text = knivesCount > 0 ? knivesCount.ToString() : "+";
    }

    public void UpdateGrenadesLabel()
    {
        int grenadesCount = Singleton.Player.GetCurrentGrenadesCount();

        _grenadesCountLabel.Text = grenadesCount > 0 ? grenadesCount.ToString() : "+";
    }

    public void UpdateMedkitsLabel()
    {
        int medkitsCount = Singleton.Player.MedkitsAmount;
        _medkitsSpriteText.Text = medkitsCount > 0 ? medkitsCount.ToString() : "+";
    }

    private void UpdateReactixLabel()
    {
        int reactixCount = Singleton.Player.GetReactixAmount();
        _reactixSpriteText.Text = reactixCount > 0 ? reactixCount.ToString() : "+";
    }
	
    public void PlayerHasRecievedDamage(float damage, Vector3 damagePos)
    {
        // The hit direction icon is activated and pointed at the damage position.
        _hitDirectionIcon.gameObject.SetActiveRecursively(true);  
        _hitDirectionIcon.SetDirection(damagePos);
    }

    public void ShowChallengeCompleteMessage(string challengeName)
    {
        _finishedChallengeNames.Enqueue(challengeName);
    }

    public void ShowInGameMessage(string message)
    {
        _inGameMessageTexts.Enqueue(message);
    }

    public void SetInGameMessageTimeLimited(bool limited)
    {
        _inGameMessage.IsLimitedTime = limited;
    }
	
	public void RewardForMeleeKill()
	{
        _needToShowMeleeKillMessage = true;
	}

	public void MessageForMeleeFail()
	{
		_needToShowMeleeFailMessage = true;
	}
	
	public void CheckToMeleeWeaponBroken()
	{
        // Acts only when a melee weapon was recorded as destroyed. The first break ever sets a
        // stored flag and opens the item store. Later breaks queue two messages instead.
        if (string.IsNullOrEmpty(_wasMeleeKillWeaponMessage) == false)
        {
            if (!StorageHelper.ReadBool("firstMeleeWeaponBreak", false))
            {
                StorageManagerCached.WriteCached("firstMeleeWeaponBreak", true);
                InMissionItemsStore.Instantiate("meleeweapon");
            }
            else
            {
                string message = string.Format(Strings.GetString("Your {0} is destroyed - BUY more in Store"), Strings.GetString(_wasMeleeKillWeaponMessage));
                ShowInGameMessage(message);
                ShowInGameMessage(Strings.GetString("You are now equipped with Neck Breaker Melee attack"));
            }

            _wasMeleeKillWeaponMessage = string.Empty;
        }

		// The fail flag is cleared on every call, whether or not a weapon was broken.
		_needToShowMeleeFailMessage = false;
	}

	private void RewardForMeleeKillImpl()
	{
        World.PlayerController.Sound.PlayMeleeSuccessSound();
		_meleeKillReward.gameObject.SetActiveRecursively(true);
		_meleeKillReward.Init();
		// Clearing the flag lets ShowInGameMessages move on to challenges and texts.
		this._needToShowMeleeKillMessage = false;
	}
	
	/// <summary>
	/// Calls to this method are compiled only when HUD_DISABLED is defined; a culling mask of 0
	/// makes the HUD camera render no layers.
	/// </summary>
	[System.Diagnostics.ConditionalAttribute("HUD_DISABLED")]
	private void DisableHUD()
	{
		camera.cullingMask = 0;
	}
	
	/// <summary>
	/// One registry entry: the HUD object and whether it should be active when the HUD is shown.
	/// </summary>
	private class HUDElementState
	{
		public GameObject obj;
		public bool isVisible = true;
	}
}
