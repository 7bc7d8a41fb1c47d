/*
 * Models one player weapon: its XML config, its saved shop state, its first- and third-person
 * visuals, and its shooting, reloading and zooming rules. Init reads the weapon node and restores
 * saved attachment and purchase ids from storage under keys built from "Weapon" plus Id.
 * LoadResources and LoadLowDetailModel then build the two WeaponModel instances, and SetView picks
 * which one becomes _currentModel. Per-frame work runs through Update and LateUpdate and is driven
 * by the bit flags in _state. The first-person model reports animation ends back through
 * OnAnimationFinished, and that callback moves zoom, reload and draw transitions to their next
 * step.
 */
using System;
using System.Xml;
using UnityEngine;
using System.Collections.Generic;

public class Weapon
{
    /// <summary>
    /// Init reads the "type" attribute with Enum.Parse, so the XML text must match one of these
    /// names exactly or Init throws. The value decides IsSniper, the tracer-bullet interval, the
    /// chain-gun firing path and crossbow reload handling.
    /// </summary>
    public enum EType
    {
        SNIPER = 0,
        AUTOMATIC,
        SHOTGUN,
        EXOTIC,
        CROSSBOW,
        MINIGUN,
        CHAIN,
        CHAIN_RED,
        GRENADELAUNCHER
    }

    /// <summary>
    /// UNDEFINED is the value after construction and after Reset; SetView sets one of the other
    /// two, and zoom and reload logic branch on it.
    /// </summary>
    public enum View
    {
        UNDEFINED = 0,
        FIRST_PERSON,
        THIRD_PERSON
    }

    /// <summary>
    /// Owns two AudioSource children: one plays shot sounds and the other plays reload and zoom
    /// sounds. Play replaces the clip on its source and restarts it, so having two sources lets a
    /// reload or zoom sound start without cutting off a shot sound.
    /// </summary>
    class WeaponSound
    {
        // Sound scource
        AudioSource _audioSource = null;
        AudioSource _shotAudioSource = null;

        // Weapon sounds
        string      _reloadSoundPath;
        AudioClip   _reloadSound;

        string      _shootSoundPath;
        AudioClip   _shootSound;

        string      _zoomSoundPath;
        AudioClip   _zoomSound;

        /// <summary>
        /// Holds every clip assigned through SilencedShootSound; PlaySilencedShootSound picks one
        /// of them at random for each shot.
        /// </summary>
        List<AudioClip> _silencedShootSoundList = new List<AudioClip>();

        /// <summary>
        /// Both sources are created as new child GameObjects under the given parent, so the sounds
        /// play from that transform's position.
        /// </summary>
        public WeaponSound(Transform audioSourceParent)
        {
            _shotAudioSource = CreateAudioSource("WeaponSound", audioSourceParent);
            _audioSource = CreateAudioSource("WeaponReloadSound", audioSourceParent);
        }

        AudioSource CreateAudioSource(string name, Transform audioSourceParent)
        {
            // The object initializer sets the parent in the same expression that creates the
            // GameObject.
            var sourceGameObject = new GameObject(name) {transform = {parent = audioSourceParent}};
            var audioSource = sourceGameObject.AddComponent<AudioSource>();
            
            // playOnAwake is turned off so the source stays silent until Play assigns a clip.
            audioSource.playOnAwake = false;
            audioSource.bypassEffects = true;
            return audioSource;
        }

        /// <summary>
        /// Drops the clip references and destroys the two AudioSource components; the owner nulls
        /// its WeaponSound afterwards and does not use it again.
        /// </summary>
        public void OnDestroy()
        {
            _reloadSound = null;
            _shootSound = null;
            _zoomSound = null;

            for (int i = 0; i < _silencedShootSoundList.Count; i++)
                _silencedShootSoundList[i] = null;

            GameObject.Destroy(_audioSource);
            GameObject.Destroy(_shotAudioSource);
        }

        AudioClip CreateAudioClip(string path)
        {
            // The asset loader returns a general object; the "as" cast turns anything that is not
            // an AudioClip into null.
            AudioClip audioClip = Zenmetor.AssetBundles.AssetBundles.Load(path) as AudioClip;
            return audioClip;
        }

        void CreateAudioClips(ref List<AudioClip> clips, string paths) 
        {
            // Paths are separated by ';', and each piece becomes its own clip, added in order to
            // the end of the given list.
            string[] pathes = paths.Split(';');
            foreach (string path in pathes)
            {            
                clips.Add(CreateAudioClip(path));
            }
        }

        void Play(AudioSource source, AudioClip audioClip)
        {
            source.clip = audioClip;
            // The volume is read from the game options on every play, so a changed volume applies
            // from the next sound onward.
            source.volume = Singleton.GameOptions.SoundVolume.Get();
            source.Play();
        } 

        void PlayRandomSound(AudioSource source, List<AudioClip> sounds)
        {
            // Random.Range with int arguments excludes the upper bound, so the index runs from 0
            // to Count-1. With an empty list the index is 0 and the lookup throws.
            int id = UnityEngine.Random.Range(0, sounds.Count);
            var clip = sounds[id];
            Play(source, clip);
        }

        /// <summary>
        /// The setter loads the reload clip from the given asset path at once.
        /// </summary>
        public string ReloadSoundPath
        {
            set
            {
                _reloadSound = Zenmetor.AssetBundles.AssetBundles.Load(value) as AudioClip;
            }

            get
            {
                return _reloadSoundPath;
            }
        }
                
        /// <summary>
        /// Write-only. Each assignment appends the parsed clips to the existing list and does not
        /// replace it.
        /// </summary>
        public string SilencedShootSound
        {
            set
            {                
                CreateAudioClips(ref _silencedShootSoundList, value);                
            }
        }

        /// <summary>
        /// Stores both the loaded clip and its path. SetScope compares against the path through the
        /// getter, so the same clip is not loaded again.
        /// </summary>
        public string ShootSound
        {
            set {
                _shootSound = Zenmetor.AssetBundles.AssetBundles.Load(value) as AudioClip;
                _shootSoundPath = value;
            }

            get
            {
                return _shootSoundPath;
            }
        }

        /// <summary>
        /// Loads the clip and keeps its path. Assignments come from SetScope, using the zoom sound
        /// of the attached scope.
        /// </summary>
        public string ZoomSound
        {
            set { 
                _zoomSound = Zenmetor.AssetBundles.AssetBundles.Load(value) as AudioClip;
                _zoomSoundPath = value;
            }

            get
            {
                return _zoomSoundPath;
            }
        }

        /// <summary>
        /// Zoom and reload sounds share the non-shot source, so whichever of them starts later cuts
        /// off the earlier one.
        /// </summary>
        public void PlayZoomSound()
        {
            Play(_audioSource, _zoomSound);      
        }

        /// <summary>
        /// Silenced shots pick a random clip each time, while unsilenced shots always use the
        /// single _shootSound.
        /// </summary>
        public void PlaySilencedShootSound()
        {
            PlayRandomSound(_shotAudioSource, _silencedShootSoundList);
        }

        public void PlayShootSound()
        {
            Play(_shotAudioSource, _shootSound);
        }

        public void PlayReloadSound()
        {
            Play(_audioSource, _reloadSound);
        }
    };
	
	/// <summary>
	/// Only the state machine is created here; every config value comes later from Init, and every
	/// asset from LoadResources.
	/// </summary>
	public Weapon()
	{
        _state = new State("Weapon");
    }

    public EType Type
    {
        get { return _type; }
    }

    /// <summary>
    /// Four types count as sniper-class here: SNIPER, CROSSBOW, CHAIN and CHAIN_RED.
    /// </summary>
    public bool IsSniper
    {
        get
        {
            switch(Type)
            {
                case EType.SNIPER:
                case EType.CROSSBOW:
                case EType.CHAIN:
                case EType.CHAIN_RED:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Set by Shot() from _zoomed just before the shot is fired, so it reflects the zoom state at
    /// the moment of firing.
    /// </summary>
    public bool WasLastShotFromScopeMode { get; private set; }

    public bool HasBulletCameraEffect
    {
        get{ return _hasBulletEffect; }
    }

    public bool IsGrenade
    {
        get { return _isGrenade; }
    }

    /// <summary>
    /// MaxHeat is read from "heatMax". A value of 0 turns heat tracking off completely in
    /// UpdateHeat.
    /// </summary>
    public float MaxHeat { get; private set; }
    public float CurrentHeat { get; private set; }
    public int FireRate { get{ return _fireRate; } }

    /// <summary>
    /// Only the first-person model's scope is checked, so with no first-person model loaded this is
    /// false.
    /// </summary>
    public bool IsLaserScope
    {
        get
        {
            if (_firstPersonModel == null) return false;
            return _firstPersonModel.ScopeAttachment != null && _firstPersonModel.ScopeAttachment.IsLaserPointer;
        }
    }

    public int GUIAccuracy { get; private set; }
    /// <summary>
    /// Adds the Power of each attachment that is present to the base power. Example: base 10,
    /// magazine 3, scope 2, no silencer gives 15.
    /// </summary>
    public int Power
    {
        get
        {
            var resultPower = ((int)_power);

            if (CurrentMagazine != null) resultPower += CurrentMagazine.Power;
            if (CurrentScope != null) resultPower += CurrentScope.Power;
            if (CurrentSilencer != null) resultPower += CurrentSilencer.Power;
            
            return resultPower;
        }
    }

    public int StorageRotation { get; private set; }

    /// <summary>
    /// The silencer coefficient applies whenever a silencer is attached; the scope coefficient
    /// applies only while Zoomed. Example: 2.0 recoil with silencer 0.8 and zoomed scope 0.5 gives
    /// 0.8. This reads _currentModel, so SetView must have run first.
    /// </summary>
    public float RecoilAngleY
    {
        get
        {
            float val = _recoilAngleY;

            if (_currentModel.SilencerAttachment != null)
                val *= _currentModel.SilencerAttachment.RecoilCoef;

            if (_currentModel.ScopeAttachment != null && Zoomed)
                val *= _currentModel.ScopeAttachment.RecoilCoef;

            return val;
        }
    }

    /// <summary>
    /// Scales the configured range by the first-person scope's DistanceCoef and rounds the result.
    /// Example: 100 with coefficient 1.25 gives 125. CalculateDamage and the damage falloff in Shot
    /// use this value.
    /// </summary>
    public int Range
    {
        get
        {
            float val = _range;
            if(_firstPersonModel != null && _firstPersonModel.ScopeAttachment != null)
                val *= _firstPersonModel.ScopeAttachment.DistanceCoef;

            return Mathf.RoundToInt(val);
        }
    }

    public int GUIRange { get; private set; }

    public float MuzzleFlashScale { get; private set; }
    public string MuzzleFlashPrefab { get; private set; }

    public int ShotsAtOnce
    {
        get
        {
            return _shotsAtOnce;
        }
    }

    public int Damage
    {
        get { return _damage; }
    }

    public string NameId { get; private set; }
    public string FullPrefab { get; private set; }
    public string ReducedPrefab { get; private set; }
    public string StorePrefab { get; private set; }
    public string HudPrefab { get; private set; }
    public string HUDImage { get; private set; }

    /// <summary>
    /// Update adds this value multiplied by real elapsed seconds to the shooting rect width each
    /// frame. While INITIAL_ACCURACY_SET is on, it returns -600 per second, so after Show the rect
    /// narrows quickly to the MaxAccuracy bound, and reaching that bound clears the flag.
    /// </summary>
    float AccuracyDeltaIdle
    {
        get { return _state.IsInState( (int)EState.INITIAL_ACCURACY_SET ) ? INITIAL_ACCURACY_DELTA : _accuracyDeltaIdle; }
    }

    public int               CurrentMagazineId { get; private set; }
    /// <summary>
    /// The magazine object is cached and fetched again from the manager only when the cached one is
    /// missing or its Id no longer matches CurrentMagazineId.
    /// </summary>
    public Magazine          CurrentMagazine
    {
        get
        {
            if (_currentMagazine == null || _currentMagazine.Id != CurrentMagazineId)
                _currentMagazine = Singleton.MagazineManager.GetMagazine(CurrentMagazineId);

            return _currentMagazine;
        }
    }

    public int CurrentScopeId { get; private set; }
    /// <summary>
    /// Works like CurrentMagazine, but the cache is refilled by asking ScopeManager to create a new
    /// Scope.
    /// </summary>
    public Scope CurrentScope
    {
        get
        {
            if (_currentScope == null || _currentScope.Id != CurrentScopeId)
                _currentScope = Singleton.ScopeManager.CreateScope(CurrentScopeId);

            return _currentScope;
        }
    }
    
    public int CurrentSilencerId { get; private set; }
    public Silencer CurrentSilencer
    {
        get
        {
            if (_currentSilencer == null || _currentSilencer.Id != CurrentSilencerId)
                _currentSilencer = Singleton.SilencerManager.CreateSilencer(CurrentSilencerId);

            return _currentSilencer;
        }
    }

    /// <summary>
    /// Counts shop items in one group that this weapon could still buy. Items are skipped when
    /// hidden, not upgrade items, above the player's level, or priced at zero. An item is counted
    /// when its id is in this weapon's available list and not in its purchased list. gameId must
    /// parse as an int or int.Parse throws.
    /// </summary>
    int GetAvailableUpgradesCountInGroup(ShopConfigGroup scg)
    {
        if (scg == null)
            return 0;

        var count = 0;

        foreach (ShopConfigGroup.Reference reference in scg.itemRefs)
        {
            if (reference.visible.HasValue && !reference.visible.Value)
                continue;

            var upgradeShopItem = reference.item as WeaponUpgradeShopItem;
            if (upgradeShopItem == null)
                continue;

            if (upgradeShopItem.unlockLevel > Singleton.Player.Level)
                continue;

            if (upgradeShopItem.price == 0)
                continue;

            var itemId = int.Parse(upgradeShopItem.gameId);

            if (upgradeShopItem is ScopeShopItem)
            {
                if (_availableScopeIds.Contains(itemId) && !_purchasedScopeIds.Contains(itemId))
                    ++count;
            }
            else if (upgradeShopItem is MagazineShopItem)
            {
                if (_magazinesId.Contains(itemId) && !_purchasedMagazinesId.Contains(itemId))
                    ++count;
            }
            else if (upgradeShopItem is SilencerShopItem)
            {
                if (_availableSilencerIds.Contains(itemId) && !_purchasedSilencerIds.Contains(itemId))
                    ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// Sums the counts from the "scopes", "silencers" and "magazines" groups; a group that is not
    /// found adds 0.
    /// </summary>
    public int GetAvailableUpgradesCount()
    {
        var scopesCount = GetAvailableUpgradesCountInGroup(Singleton.ShopConfig.FindGroup("scopes"));
        var silencersCount = GetAvailableUpgradesCountInGroup(Singleton.ShopConfig.FindGroup("silencers"));
        var magazinesCount = GetAvailableUpgradesCountInGroup(Singleton.ShopConfig.FindGroup("magazines"));

        return scopesCount + silencersCount + magazinesCount;
    }

    public bool CanReduceAIAccuracy
    {
        get
        {
            return _canReduceAIAccuracy;
        }
    }


    public bool DrawingOut
    {
        get { return _state.IsInState( (int)EState.DRAW_OUT ); }
    }

	public string StringId
	{
		get { return _stringId; }
	}

    public int Id
    {
        get { return _id; }
    }

    public float ReloadTime
    {
        get { return _reloadTime; }
    }

    public WeaponActionListener ActionListener
    {
        set
        {
            _weaponListener = value;
        }
    }

    /// <summary>
    /// Clears both zoom flags, every state bit and the view. Call SetView again before Update,
    /// because several paths branch on _currentView.
    /// </summary>
    public void Reset()
    {
        _zoomed = false;
		_isReallyZoomed = false;
        _state.Reset();
        _currentView = View.UNDEFINED;
    }

	public bool IsInZoomState 
	{
		get { return _isReallyZoomed; }
	}

    /// <summary>
    /// Reading this property has side effects. ZoomIn and ZoomOut set their transition flags only
    /// in first person, so a flag still set while in third person means the view changed
    /// mid-transition; reading the property completes that transition immediately, which also
    /// notifies the listener.
    /// </summary>
    public bool Zoomed
    {
        get {
            if(_currentView == View.THIRD_PERSON && _state.IsInState( (int)EState.ZOOMING_IN ))
                ZoomInFinished();

            if(_currentView == View.THIRD_PERSON && _state.IsInState( (int)EState.ZOOMING_OUT ))
                ZoomOutFinished();
            
            return _zoomed; 
        }
    }

    /// <summary>
    /// With a scope attached, the scope's own FOV is used; otherwise the current main camera FOV is
    /// returned, and zooming then leaves the FOV unchanged.
    /// </summary>
    public float ZoomedFov
    {
        get
        {
            if (_currentModel.ScopeAttachment != null)
                return _currentModel.ScopeAttachment.Fov;

            return Camera.main.fov;
        }
    }

    public GameObject ThirdPersonAnimation
    {
        get { return _thirdPersonAnimationObject; }
    }

    /// <summary>
    /// -1 is the "no silencer" id throughout this class.
    /// </summary>
    public bool IsSilencerAttached
    {
        get
        {
            return CurrentSilencerId != -1;
        }
    }

    /// <summary>
    /// Crossbow shots count as silent, so StopShooting plays no gunshot tail sound for them.
    /// </summary>
    public bool IsOriginalySilent
    {
        get { return _type == EType.CROSSBOW; }
    }

    public bool IsScopeAttached
    {
        get
        {
            return _currentModel.HasSight;
        }
    }

    /// <summary>
    /// Returns 1 when there is no model or no scope, so callers dividing touch movement by this
    /// value leave it unchanged.
    /// </summary>
    public float GetScopeTouchDevider()
    {
        if (_currentModel == null || _currentModel.ScopeAttachment == null)
            return 1.0f;

        return _currentModel.ScopeAttachment.TouchMovementDevider;
    }

    /// <summary>
    /// This is the widest allowed rect width; ChangeShootingRect clamps the upper end to it. During
    /// the initial-accuracy phase it is 300. With a laser scope, or while zoomed with a scope, it
    /// is scaled by the first-person scope's AccuracyCoef.
    /// </summary>
    float MinAccuracy
    {
        get
        {
            if (_state.IsInState((int)EState.INITIAL_ACCURACY_SET))
                return INITIAL_MIN_ACCURACY;

            if (IsLaserScope || (Zoomed && _currentModel.ScopeAttachment != null))
                return _minAccuracy * _firstPersonModel.ScopeAttachment.AccuracyCoef;

            return _minAccuracy;
        }
    }

    /// <summary>
    /// This is the narrowest allowed width. ChangeShootingRect clamps the lower end to it, and
    /// reaching it ends the initial-accuracy phase.
    /// </summary>
    float MaxAccuracy
    {
        get
        {
            if (IsLaserScope || (Zoomed && _currentModel.ScopeAttachment != null))
                return _maxAccuracy * _firstPersonModel.ScopeAttachment.AccuracyCoef;

            return _maxAccuracy;
        }
    }

    /// <summary>
    /// The amount each shot widens the rect by. It is scaled by the scope's AccuracyCoef only while
    /// zoomed with a scope attached.
    /// </summary>
    float AccuracyDeltaShot
    {
        get
        {
            if (Zoomed && IsScopeAttached)
            {
                return _accuracyDeltaShot * _firstPersonModel.ScopeAttachment.AccuracyCoef;
            }

            return _accuracyDeltaShot;
        }
    }

    /// <summary>
    /// Frees both models, the third-person animation object and the sound sources, then calls
    /// Reset. LoadResources and LoadLowDetailModel must run again before the weapon is shown or
    /// updated.
    /// </summary>
    public void Release()
    {
        if(_firstPersonModel != null)
        {
            _firstPersonModel.ReleaseResources();
            _firstPersonModel = null;
        }

        if(_thirdPersonModel != null)
        {
            _thirdPersonModel.ReleaseResources();
            _thirdPersonModel = null;
        }

        if(_thirdPersonAnimationObject != null)
        {
            GameObject.Destroy(_thirdPersonAnimationObject);
        }

        if(_sounds != null)
        {
            _sounds.OnDestroy();
            _sounds = null;
        }

        _scopeCamera = null;

        Reset();
    }

    // shooting rect
    Rect _shootingRect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// Width and height are in screen pixels. Shot() centres a copy of this rect on the screen and
    /// picks random pellet points inside it.
    /// </summary>
    public Rect ShootingRect
    {
        get { return _shootingRect; }
    }

    /// <summary>
    /// Adds the delta to the width, then clamps it between MaxAccuracy (narrow) and MinAccuracy
    /// (wide). Example with Min 80 and Max 20: width 70 plus 15 is clamped to 80, and width 70
    /// minus 60 is clamped to 20 and ends the initial phase. The height always copies the width, so
    /// the rect stays square.
    /// </summary>
    void ChangeShootingRect(float deltaX)
    {
        _shootingRect.width += deltaX;

        float minAccuracy = MinAccuracy;
        float maxAccuracy = MaxAccuracy;

        if (_shootingRect.width > minAccuracy)
        {
            _shootingRect.width = minAccuracy;
        }
        else if (_shootingRect.width < maxAccuracy)
        {
            _shootingRect.width = maxAccuracy;

            // disable idle state
            _state.ClearState((int)EState.INITIAL_ACCURACY_SET);
        }

        _shootingRect.height = _shootingRect.width;
    }

    /// <summary>
    /// Only horizontal rotation matters. Any nonzero angleX widens the rect by |angleX *
    /// accuracyDeltaMove| and ends the initial-accuracy phase.
    /// </summary>
    public void WeaponRotated(float angleX, float angleY)
    {
        if (Mathf.Abs(angleX) > 0)
        {
            float deltaX = Mathf.Abs(angleX * _accuracyDeltaMove);
            ChangeShootingRect(deltaX);
            _state.ClearState((int)EState.INITIAL_ACCURACY_SET);
        }
    }

    void ParseMuzzleFlash(XmlNode weaponNode)
    {
        MuzzleFlashPrefab = XmlHelper.GetStringAttribute(weaponNode, "muzzleFlash");
        MuzzleFlashScale = XmlHelper.GetFloatAttribute(weaponNode, "muzzleFlashScale");
    }

    /// <summary>
    /// The "scopes" id list is appended to _availableScopeIds. The decorative scope id is what
    /// SetScope shows when a laser pointer is attached.
    /// </summary>
    void ParseScopes(XmlNode weaponNode)
    {
        XmlHelper.GetIntList(weaponNode, "scopes", _availableScopeIds);
        _decorativeScopeId = XmlHelper.GetIntAttribute(weaponNode, "decorativeScope");
    }

    /// <summary>
    /// When scopes exist and none is equipped, the first listed scope becomes current and is marked
    /// purchased. The id is assigned directly, so no event fires and the current-scope storage key
    /// is not written.
    /// </summary>
    void PurchaseDefaultScope()
    {
        if(_availableScopeIds.Count > 0 && CurrentScopeId == -1)
        {
            CurrentScopeId = _availableScopeIds[0];
            PurchaseScope(CurrentScopeId);
        }
    }

    void ParseSilencers(XmlNode weaponNode)
    {
        XmlHelper.GetIntList(weaponNode, "silencers", _availableSilencerIds);
    }

    /// <summary>
    /// Acts only when more than one silencer id is listed, none is equipped, and the first listed
    /// id is not -1.
    /// </summary>
    void PurchaseDefaultSilencer()
    {
        if (_availableSilencerIds.Count > 1 && CurrentSilencerId == -1)
        {
            int silencerId = _availableSilencerIds[0];
            if (silencerId != -1)
            {
                CurrentSilencerId = silencerId;
                PurchaseSilencer(CurrentSilencerId);
            }
        }
    }

    /// <summary>
    /// The "magazines" attribute is split on commas, and int.Parse runs on each piece, throwing on
    /// blank or non-numeric entries. Ids are appended, which is why ResetPurchaseEquip clears the
    /// list before calling this again.
    /// </summary>
    void ParseMagazines(XmlNode weaponNode)
    {
        string magazines = XmlHelper.GetStringAttribute(weaponNode, "magazines");
        string[] magazinesId = magazines.Split(new Char [] {','});
        foreach(string id in magazinesId)
        {
            _magazinesId.Add(int.Parse(id));
        }

    }

    /// <summary>
    /// ParseMagazines either adds at least one id or throws, so _magazinesId[0] exists whenever
    /// this runs after it.
    /// </summary>
    void PurchaseDefaultMagazine()
    {
        if(CurrentMagazineId == -1)
        {
            CurrentMagazineId = _magazinesId[0];
            PurchaseMagazine(CurrentMagazineId);
        }
    }

    public bool IsScopeAviable(int scopeId)
    {
        return _availableScopeIds.Contains(scopeId);
    }

    public bool IsSilencerAviable(int silencerId)
    {
        return _availableSilencerIds.Contains(silencerId);
    }

    public bool IsMagazineAviable(int silencerId)
    {
        return _magazinesId.Contains(silencerId);
    }

    #region Init
    /// <summary>
    /// The order matters here. _id is set first because the storage keys use Id. The three
    /// attachment lists are parsed before LoadSave, because LoadSave drops saved ids that are not
    /// listed. Default attachments are bought after LoadSave, so saved choices win over defaults.
    /// </summary>
    public void Init(XmlNode weaponNode)
    {
        _weaponNode = weaponNode;

        // parse all fields
        _stringId       = XmlHelper.GetStringAttribute(_weaponNode, "id");
        _id             = int.Parse(_stringId);

        ParseSilencers(_weaponNode);
        ParseMagazines(_weaponNode);
        ParseScopes(_weaponNode);

        LoadSave(_id);

        _weaponModelName    = XmlHelper.GetStringAttribute(_weaponNode, "model");
        _lowDetailModelName = XmlHelper.GetStringAttribute(_weaponNode, "low_detail");
        _thirdPersonAnimationName = XmlHelper.GetStringAttribute(_weaponNode, "thirdPersonAnimation");
        _reloadTime         = XmlHelper.GetFloatAttribute(_weaponNode, "reload_speed");
        _damage             = XmlHelper.GetIntAttribute(_weaponNode, "damage");
        _bulletsRemain		= 0;
        _power              = XmlHelper.GetIntAttribute(_weaponNode, "power");
        _baseGUIAccuracy    = XmlHelper.GetIntAttribute(_weaponNode, "accuracy");
        GUIAccuracy         = _baseGUIAccuracy;
        HUDImage            = XmlHelper.GetStringAttribute(_weaponNode, "hudImage");

        _maxAccuracy = XmlHelper.GetFloatAttribute(_weaponNode, "accuracyMax");
        // The rect starts at the narrowest bound; Show later moves it to the midpoint through
        // InitAccuracy.
        float myAccuracy = _maxAccuracy;
        _shootingRect.height = myAccuracy;
        _shootingRect.width = myAccuracy;

        _minAccuracy        = XmlHelper.GetFloatAttribute(_weaponNode, "accuracyMin");
        _accuracyDeltaShot  = XmlHelper.GetFloatAttribute(_weaponNode, "accuracyDeltaShot");
        _accuracyDeltaMove  = XmlHelper.GetFloatAttribute(_weaponNode, "accuracyDeltaMove");
        _accuracyDeltaIdle  = XmlHelper.GetFloatAttribute(_weaponNode, "accuracyDeltaIdle");
        _bulletsPerShot     = XmlHelper.GetIntAttribute(_weaponNode, "bulletsPerShot");
        _range              = XmlHelper.GetIntAttribute(_weaponNode, "range");
        _shotsAtOnce        = XmlHelper.GetIntAttribute(_weaponNode, "shotsAtOnce");
        _bulletForce        = XmlHelper.GetFloatAttribute(_weaponNode, "bulletForce");
        // An upward vector scaled by "bulletForceUp" that is passed to every hit as extra force.
        _hitForceAddition   = Vector3.up * XmlHelper.GetFloatAttribute(_weaponNode, "bulletForceUp");

        NameId              = XmlHelper.GetStringAttribute(_weaponNode, "nameId");
        StorageRotation     = XmlHelper.GetIntAttribute(_weaponNode, "storageRotationZ");
        FullPrefab          = XmlHelper.GetStringAttribute(_weaponNode, "fullPrefab");
        ReducedPrefab       = XmlHelper.GetStringAttribute(_weaponNode, "reducedPrefab");
        StorePrefab         = XmlHelper.GetStringAttribute(_weaponNode, "storePrefab");
        HudPrefab			= XmlHelper.GetStringAttribute(_weaponNode, "hudPrefab");

        _critChance         = XmlHelper.GetIntAttribute(_weaponNode, "critChance");
        _recoilAngleY       = XmlHelper.GetFloatAttribute(_weaponNode, "recoil");
        _hasMuzzleEffect    = XmlHelper.GetBoolAttribute(_weaponNode, "hasMuzzleEffect");
        _hasBulletEffect    = XmlHelper.GetBoolAttribute(_weaponNode, "hasBulletEffect");

        string typeString   = XmlHelper.GetStringAttribute(_weaponNode, "type");
        _type               = (EType)Enum.Parse(typeof(EType), typeString);

        string bulletTrailTypeString = XmlHelper.GetStringAttribute(_weaponNode, "bulletTrailType");
        _bulletTrailType = (BulletTrailManager.TrailType)Enum.Parse(typeof(BulletTrailManager.TrailType), bulletTrailTypeString);

        // One "wander" value sets the sway amplitude for both axes.
        _wanderMaxDeltaY = _wanderMaxDeltaX = XmlHelper.GetFloatAttribute(_weaponNode, "wander");

        MaxHeat = XmlHelper.GetIntAttribute(_weaponNode, "heatMax");
        _heatDecreasePerSecond = XmlHelper.GetIntAttribute(_weaponNode, "heatDecrease");
        _heatIncreasePerSecond = XmlHelper.GetIntAttribute(_weaponNode, "heatIncrease");

        PurchaseDefaultScope();
        PurchaseDefaultSilencer();
        PurchaseDefaultMagazine();

        ParseMuzzleFlash(_weaponNode);

        _isGrenade          = XmlHelper.GetIntAttribute(_weaponNode, "grenade") == 1;
        _explosionRadius    = XmlHelper.GetFloatAttribute(_weaponNode, "explosion_radius");
        _fireRate			= XmlHelper.GetIntAttribute(_weaponNode, "fireRate");
        // fireRate is in shots per minute, so 600 gives a 0.1 s delay between shots. A fireRate of
        // 0 makes this float division give infinity, and CanShoot then never passes its timing
        // check.
        _shotDelay			= 60f / _fireRate;
        // The body mask is used for the real hit raycast and the near mask for near-miss
        // detection. Both masks also include the Location layer and the three DetailsProps layers,
        // so walls and props block shots.
        _shootLayerMaskBody = (int)1 << UnitBody.BodyLayer;
        _shootLayerMaskNear = (int)1 << UnitBody.MissLayer;
        _shootLayerMaskBody |= 1 << LayerMask.NameToLayer("Location");
        _shootLayerMaskNear |= 1 << LayerMask.NameToLayer("Location");

        _shootLayerMaskBody |= 1 << LayerMask.NameToLayer("DetailsPropsBig");
        _shootLayerMaskBody |= 1 << LayerMask.NameToLayer("DetailsPropsMedium");
        _shootLayerMaskBody |= 1 << LayerMask.NameToLayer("DetailsPropsSmall");

        _shootLayerMaskNear |= 1 << LayerMask.NameToLayer("DetailsPropsBig");
        _shootLayerMaskNear |= 1 << LayerMask.NameToLayer("DetailsPropsMedium");
        _shootLayerMaskNear |= 1 << LayerMask.NameToLayer("DetailsPropsSmall");

        // CloneNode(false) keeps the element's attributes but not its children; LoadSounds reads
        // sound paths from this copy.
        _configNode = (XmlNode)_weaponNode.CloneNode(false);

        // A nonzero value N shows a tracer on every Nth shot, counted by _shotsPerformed; 0 turns
        // periodic tracers off.
        switch (Type)
        {
            case EType.AUTOMATIC:
                _traceBulletDelay = 5;
                break;
            case EType.MINIGUN:
                _traceBulletDelay = 1;
                break;
            case EType.SNIPER:
                _traceBulletDelay = 1;
                break;
            default:
                _traceBulletDelay = 0;
                break;
        }
    }

    /// <summary>
    /// Restores saved state for this weapon. Saved current ids that are no longer listed fall back
    /// to -1. The purchased lists are filtered by walking backward, so RemoveAt does not skip
    /// entries. Example: saved [1,4,7] with available [1,7] keeps 7, removes 4 and keeps 1. A
    /// missing key gives an empty list.
    /// </summary>
    void LoadSave(int id)
    {
        _isPurchased = StorageHelper.ReadBool("Weapon" + Id + ".Purchased", false);

        CurrentMagazineId = StorageHelper.ReadInt("Weapon" + Id + ".CurrentMagazineId", -1);
        if (!_magazinesId.Contains(CurrentMagazineId))
            CurrentMagazineId = -1;

        CurrentScopeId = StorageHelper.ReadInt("Weapon" + Id + ".CurrentScopeId", -1);
        if (!_availableScopeIds.Contains(CurrentScopeId))
            CurrentScopeId = -1;

        CurrentSilencerId = StorageHelper.ReadInt("Weapon" + Id + ".CurrentSilencerId", -1);
        if (!_availableSilencerIds.Contains(CurrentSilencerId))
            CurrentSilencerId = -1;

        _purchasedScopeIds = StorageHelper.ReadXml<List<int>>("Weapon" + Id + ".PurchasedScopes");
        if (_purchasedScopeIds == null)
            _purchasedScopeIds = new List<int>();
        else
        {
            for (int index = _purchasedScopeIds.Count - 1; index >= 0; --index)
                if (!_availableScopeIds.Contains(_purchasedScopeIds[index]))
                    _purchasedScopeIds.RemoveAt(index);
        }

        _purchasedSilencerIds = StorageHelper.ReadXml<List<int>>("Weapon" + Id + ".PurchasedSilencers");
        if (_purchasedSilencerIds == null)
            _purchasedSilencerIds = new List<int>();
        else
        {
            for (int index = _purchasedSilencerIds.Count - 1; index >= 0; --index)
                if (!_availableSilencerIds.Contains(_purchasedSilencerIds[index]))
                    _purchasedSilencerIds.RemoveAt(index);
        }

        _purchasedMagazinesId = StorageHelper.ReadXml<List<int>>("Weapon" + Id + ".PurchasedMagazines");
        if (_purchasedMagazinesId == null)
            _purchasedMagazinesId = new List<int>();
        else
        {
            for (int index = _purchasedMagazinesId.Count - 1; index >= 0; --index)
                if (!_magazinesId.Contains(_purchasedMagazinesId[index]))
                    _purchasedMagazinesId.RemoveAt(index);
        }

        _missionTimes = StorageHelper.ReadInt("Weapon" + Id + ".MissionTimes", 0);
    }

#endregion

    public int BulletsRemain { get { return _bulletsRemain; } }
    /// <summary>
    /// Crossbows and unlimited clips never warn. Example: clip 30 gives a threshold of 30 × 20% =
    /// 6, so 7 bullets left (7-1=6) already counts as critical.
    /// </summary>
    public bool IsCriticalAmmoLevel()
    {
        if (_type == EType.CROSSBOW || ClipSize == -1)
        {
            return false;
        }
        return (BulletsRemain - 1) <= ClipSize * BULLETS_WARNING_PERCENTAGE * 0.01f;
    }


    /// <summary>
    /// -1 means an unlimited clip, either from the killing-spree bonus or from having no magazine.
    /// Shot then skips the ammo decrement and CanShoot ignores the bullet count.
    /// </summary>
    public int ClipSize
    {
        get
        {
            // killing spree with unlimited ammo
            if (World.Instance != null && World.KillingSpreeManager != null && World.KillingSpreeManager.CurrentBonus == KillingSpreeBonusesManager.Type.UNLIMITED_AMMO)
            {
                return -1;
            }
            
            if (CurrentMagazine == null)
            {
                return -1;
            }

            return CurrentMagazine.Capacity;
        }
    }
    
    public bool IsOverheat
    {
        get { return _state.IsInState( (int)EState.CHILL_OUT ); }
    }

    public bool IsShooting
    {
        get { return _state.IsInState( (int)EState.SHOOTING ) || _state.IsInState( (int)EState.SINGLE_SHOT ); }
    }

    /// <summary>
    /// False while any shot, reload or zoom transition is in progress.
    /// </summary>
    public bool CanPerformAction
    {
        get { return !( IsShooting ||
                        _state.IsInState( (int)EState.SPECIAL_RELOADING ) ||
                        _state.IsInState( (int)EState.RELOADING ) ||
                        IsZooming);
            }
    }

    /// <summary>
    /// Overheat and drawing out block firing outright. Elapsed scaled time is divided by timeScale
    /// to get real seconds, so the fire rate stays the same in slow motion. Example: timeScale 0.5,
    /// 0.06 scaled seconds since the last shot is 0.12 real seconds, which beats a 0.1 s delay.
    /// </summary>
    public bool CanShoot
    {
        get
        {
            if (_state.IsInState((int)EState.CHILL_OUT) ||
                _state.IsInState((int)EState.DRAW_OUT))
                return false;

            bool infiniteClip = ClipSize == -1;

            return !_state.IsInState((int)EState.RELOADING) &&
                    (Time.time - _lastShotTime) / Time.timeScale > _shotDelay &&
                    (_bulletsRemain > 0 || infiniteClip);
        }
    }

    /// <summary>
    /// Falls off linearly beyond Range, with a floor of 5%. Example: range 100 at distance 150
    /// gives 100 - 50 = 50 percent, so half damage. At distance 200 it would be 0%, raised to 5%.
    /// </summary>
    float CalculateDamage(float damage, float distance)
    {
        // Calculate damage depending on distance and weapon range
        int range = Range;
        if (range >= distance)
            return damage;

        var diff = (distance - range);
        var percent = 100f - diff * 100f / range;
        if (percent < 5)
            percent = 5;

        return damage * percent / 100f;
    }

    HitParams.Type GetHitType()
    {
        return HitParams.Type.Default; 
    }

    /// <summary>
    /// Fires one pellet along the camera ray through the given screen point and returns whether it
    /// hit a human target. The shared _hitParams is filled in and passed on to World, so its fields
    /// describe only the current pellet.
    /// </summary>
    bool Shot(float x, float y, float damage, int bulletNumber)
    {
        Vector3 shootCoords = new Vector3(x, y, 0);
        Ray ray = Camera.mainCamera.ScreenPointToRay(shootCoords);

        float critChance    = _critChance;
        float bulletForce   = _bulletForce;

        if (IsSilencerAttached)
            critChance += _currentModel.SilencerAttachment.CritChanceBonus;

        // The integer Range(0,100) returns 0–99, so a crit chance of 25 succeeds on 25 of the 100
        // values. The silencer's bonus is added before the roll.
        bool isCrit = critChance > UnityEngine.Random.Range(0, 100);


        bool          endShootingRay  = true;
        bool          hitColliderFound = false;         

        // Chain types hand the hit to the gauss gun and return at once, without the crit, force or
        // raycast logic below.
        if(_type == EType.CHAIN || _type == EType.CHAIN_RED)
        {
            _hitParams.HitRay            = ray;           
            _hitParams.Damage            = damage;
            _hitParams.HitZone           = HitTargetHuman.HitZone.Vital;
            _hitParams.animType          = HitTargetHuman.HitAnimationType.Body;
            hitColliderFound = _gaussGun.Shot(_hitParams,_currentModel.MuzzleDummy, Singleton.CommonConfig.GaussGunDistanceFromRay);           
            return hitColliderFound;
        }

        _hitParams.HitForceAddition = _hitForceAddition;
        _hitParams.HitRay           = ray;
        _hitParams.IsCrit           = isCrit;
        _hitParams.Force            = bulletForce;
        _hitParams.DamageSourcePoint = _currentModel.GetMuzzleFlashPos();
        _hitParams.HitType          = GetHitType();
        _hitParams.BulletNumber     = bulletNumber;

	    // With an auto-aim scope and a live target, the raycast is skipped entirely. The target is
	    // hit directly, with damage falloff measured from the muzzle to its chest.
	    bool hasScopeWithAutoAim = CurrentScope != null && CurrentScope.IsAutoAim;
        bool autoAimFound = hasScopeWithAutoAim && World.Instance.AutoAimUnit != null && !World.Instance.AutoAimUnit.IsNeutralized();

        if (autoAimFound) 
        {
            float distance = (World.Instance.AutoAimUnit.GetBody().ChestPosition - _hitParams.DamageSourcePoint).magnitude;

            _hitParams.Damage = GetDamageByRange(damage, distance, Range);

            World.PlayerWasHitSomething( _hitParams );
        } 
        else
        {
            // The ray has no length limit and uses the body mask; hit details are written straight
            // into _hitParams.HitInfo.
            bool hitMade = Physics.Raycast(ray, out _hitParams.HitInfo, float.PositiveInfinity, _shootLayerMaskBody);

            if (hitMade)
            {
                _hitParams.Damage = GetDamageByRange(damage, _hitParams.HitInfo.distance, Range);

                World.PlayerWasHitSomething( _hitParams );
                HitTargetHuman target = _hitParams.HitInfo.collider.GetComponent<HitTargetHuman>();

                // A human body hit skips the near-miss pass below and counts as a hit for the miss
                // statistics.
                if (null != target)
                {
                    //reset sound emited trying to hit body
                    endShootingRay = false;
                    hitColliderFound = true;
                }
                else
                {
                    // Only pellets 0 and 1 play the surface impact sound, so a multi-pellet shot
                    // plays at most two.
                    if (bulletNumber < 2)
                    {
                        World.Instance.PlayBulletHitSound(_hitParams.HitInfo.point);
                    }
                }
            }
        }

        // Near-miss pass for the first two pellets when no human body was hit. A second ray on the
        // near mask tells any human it crosses that it was missed. This overwrites HitInfo after
        // World already received the hit.
        if (endShootingRay &&
            bulletNumber < 2 &&
            Physics.Raycast(ray, out _hitParams.HitInfo, float.PositiveInfinity, _shootLayerMaskNear))
        {
            HitTargetHuman target = _hitParams.HitInfo.collider.GetComponent<HitTargetHuman>();
            if (target != null)
            {
                target.OnHitMissed();
            }
        }

        return hitColliderFound;
    }

    /// <summary>
    /// Full damage inside range and 10% beyond 1.9× range; in between, a straight line from
    /// OutOfRangeDropCoef down to 0.1. Example: range 100 and coefficient 0.8 at distance 145 give
    /// 0.8 - 45 × (0.7 / 90) = 0.45, so 45% damage. At distance 190 this reaches exactly 0.1.
    /// </summary>
    float GetDamageByRange(float baseDamage, float distance, float range)
    {
        if (distance < range)
        {
            return baseDamage;
        }

        float rangeMax = range * 1.9f;        
        if (distance > rangeMax)
        {
            return baseDamage * 0.1f;
        }

        float clampedDistance = distance - range;

        float outOfRangeDropCoefForCalculation= Singleton.CommonConfig.OutOfRangeDropCoef - 0.1f;
        float valueConverter = outOfRangeDropCoefForCalculation  / (rangeMax - range);
        float outOfRangeDropCoefResult = Singleton.CommonConfig.OutOfRangeDropCoef - clampedDistance * valueConverter;

        return baseDamage * outOfRangeDropCoefResult;
    }

    /// <summary>
    /// TrailType.None means this weapon never draws trails.
    /// </summary>
    void PlayBulletTrailEffect(Vector3 shotSource, Vector3 shotDest, BulletTrailManager.TrailType type)
    {
        if (type == BulletTrailManager.TrailType.None)
        {
            return;
        }

        World.BulletTrailManager.Shoot(type, shotSource, shotDest);
    }

    /// <summary>
    /// CanShoot gates everything. Ammo use, rect widening, the projectile, effects, sound and the
    /// listener run only when the first-person model is ready. The zoom and crossbow reload
    /// handling below runs in either case.
    /// </summary>
    void Shot(Rect shootRect)
    {
        if (!CanShoot)
        {
            return;
        }

        if (_firstPersonModel.IsReadyForShot())
        {
			World.ShotOccured(this);

			++_shotsPerformed;

			// With an unlimited clip (-1), bullets are never used up.
			if( ClipSize != -1 )
				_bulletsRemain--;

            _lastShotTime = Time.time;
            ChangeShootingRect( AccuracyDeltaShot );
            _state.ClearState( (int)EState.INITIAL_ACCURACY_SET );

            if (_isGrenade)
            {
                ShootGrenadeWeapon();
            }
            else
            {
                ShootBulletWeapon(shootRect);
            }

            Singleton.Stats.RegisterShot();

			if ( _hasMuzzleEffect )
                _currentModel.PlayMuzzleFlashEffect();

            if (IsSilencerAttached)
            {
                _sounds.PlaySilencedShootSound();
            }
            else
            {
                _sounds.PlayShootSound();
            }

            if (_weaponListener != null)
            {
                _weaponListener.OnShot(this);
            }
		}

		// An empty crossbow reloads after each shot. With unlimited ammo it refills at once. When
		// zoomed, it zooms out, resets the FOV and marks a special reload to be continued by
		// ZoomOutFinished, then zooms back in after the RELOAD animation ends.
		if( Zoomed )
		{
            if (_type == EType.CROSSBOW && _bulletsRemain == 0)
            {
                if (ClipSize == -1)
                {
                    _bulletsRemain = CurrentMagazine.Capacity;
                }
                else
                {
                    RestoreZoomAfterReloading = true;
                    ZoomOut();
                    Camera.main.fov = PlayerView.ORIGINAL_FOV;
                    _state.SetState((int)EState.SPECIAL_RELOADING);
                }
            }
            else
            {
                _currentModel.PlayAnimation(WeaponModel.EAnimation.ZOOM_SHOT, false);
            }
		}
		else
		{
            // Hip fire cancels any pending zoom restore; an empty crossbow then queues RELOAD
            // after the SHOT animation.
            RestoreZoomAfterReloading = false;
			_currentModel.PlayAnimation(WeaponModel.EAnimation.SHOT, false);

            if (_type == EType.CROSSBOW && _bulletsRemain == 0)
            {
                if (ClipSize == -1)
                {
                    _bulletsRemain = CurrentMagazine.Capacity;
                }
                else
                {
                    _currentModel.PlayAnimation(WeaponModel.EAnimation.RELOAD, true);
                    _state.SetState((int)EState.SPECIAL_RELOADING);
                }
            }
		}
        
    }

    /// <summary>
    /// Damage is split evenly across pellets: 90 damage over 6 pellets gives 15 each, or 30 with
    /// the double-damage bonus. Each pellet lands at a uniformly random point inside the rect.
    /// </summary>
    void ShootBulletWeapon(Rect shootRect)
    {
        float damagePerBullet = (float)_damage / (float)_bulletsPerShot;

        // killing spree "double damage" bonus
        if (World.KillingSpreeManager != null && World.KillingSpreeManager.CurrentBonus == KillingSpreeBonusesManager.Type.DOUBLE_DAMAGE)
        {
            damagePerBullet *= 2;
        }

        bool hitFound = false;

        // shooting several bullets
        for (var bulletNumber = 0; bulletNumber < _bulletsPerShot; ++bulletNumber)
        {
            // calculating random coords of shot in shooting rect
            float shootX = UnityEngine.Random.Range(shootRect.x, shootRect.x + shootRect.width);
            float shootY = UnityEngine.Random.Range(shootRect.y, shootRect.y + shootRect.height);

            bool shot = Shot(shootX, shootY, damagePerBullet, bulletNumber);
            hitFound = hitFound || shot;
        }

        bool hasScopeWithAutoAim = CurrentScope != null && CurrentScope.IsAutoAim;

        // A miss is recorded only when no pellet hit a human and auto-aim was not both equipped
        // and targeting.
        if (!hitFound)
        {
            bool autoAimFound = World.Instance.AutoAimUnit != null;
            if (!hasScopeWithAutoAim || !autoAimFound)
                Singleton.Stats.RegisterMiss();
        }

        // Tracers require the quality setting. Example with an interval of 5: since
        // _shotsPerformed was already incremented, shots 5, 10, 15 and so on show one. An auto-aim
        // scope forces a tracer, and an active bullet camera suppresses all of them.
        if (Singleton.Quality.BulletTrails)
        {
            bool traceBullet = _traceBulletDelay > 0 && _shotsPerformed % _traceBulletDelay == 0;
            traceBullet |= hasScopeWithAutoAim;
            traceBullet &= !World.IsBulletCameraActive();

            if (traceBullet)
            {
                ShowBulletTrail(hasScopeWithAutoAim);
            }
        }
    }

    private void ShowBulletTrail(bool isAutoAim)
    {
        Vector3 trailBeginning = _currentModel.GetMuzzleFlashPos();
        Vector3 trailEnd = Vector3.zero;
        BulletTrailManager.TrailType trailType = _bulletTrailType;

        trailBeginning += _currentModel.GetCamerasDelta();

        bool autoAimFound = isAutoAim && World.Instance.AutoAimUnit != null && World.Instance.AutoAimUnit.GetBody() != null;
        if (!autoAimFound && Type == EType.CROSSBOW)
        {
            return;
        }
        if (autoAimFound)
        {
            trailType = BulletTrailManager.TrailType.Spline;
            trailEnd = World.Instance.AutoAimUnit.GetBody().GetPositionForAutoAimTag();
        }
        else
        {
            trailEnd = trailBeginning + Camera.main.transform.forward * 50f;
        }

        PlayBulletTrailEffect(trailBeginning, trailEnd, trailType);
    }

    /// <summary>
    /// A new grenade is created and loaded for each shot, then fired from the corrected muzzle
    /// along the camera's forward axis with the full damage value.
    /// </summary>
    void ShootGrenadeWeapon()
    {
        RocketGrenade rg = new RocketGrenade();
        rg.Load();
        rg.Fire(this._currentModel.GetCorrectedMuzzleDummyPosition(), Camera.main.transform.forward, this._explosionRadius, this._damage);
    }

    public void MakeSingleShot()
    {
        _state.SetState((int)EState.SINGLE_SHOT);
    }

    /// <summary>
    /// Copies the shooting rect and centres it on the screen. Example: on 1920×1080 with width 40,
    /// x = 960 - 20 = 940 and y = 540 - 20 = 520.
    /// </summary>
    public void Shot()
    {
		WasLastShotFromScopeMode = _zoomed;
        Rect shootRect = new Rect(_shootingRect);
        shootRect.x = Screen.width / 2 - shootRect.width / 2;
        shootRect.y = Screen.height / 2 - shootRect.height / 2;

        Shot(shootRect);
    }

    public void ShowTrajectory()
    {
        _firstPersonModel.ShowTrajectory();
    }

    public void HideTrajectory()
    {
        _firstPersonModel.HideTrajectory();
    }

    /// <summary>
    /// A shotsAtOnce of 1 fires a single shot. Any other value sets continuous SHOOTING, which
    /// Update fires until the burst count is reached, or until StopShooting when the count is -1.
    /// </summary>
    public void StartShooting()
    {
        if (!_zoomed)
        {
            ShowTrajectory();
        }

        if (_shotsAtOnce == 1)
        {
            MakeSingleShot();
        }
        else
        {
            _state.SetState((int)EState.SHOOTING);
            _state.ClearState((int)EState.SINGLE_SHOT);
        }
    }

    /// <summary>
    /// Clearing _shotsPerformed also restarts the burst count and the tracer cycle. A minigun
    /// zooming in keeps its animation, and a zoomed minigun stops its ZOOM_SHOT loop instead.
    /// </summary>
    void ForcedStopShooting()
    {
        Singleton.Stats.RegisterStopShooting();

        _state.ClearState((int)EState.SHOOTING);
        _state.ClearState((int)EState.SINGLE_SHOT);
        _shotsPerformed = 0;

        bool isMinigun = _type == EType.MINIGUN;
        if (!Zoomed)
        {
            if (!isMinigun || !_state.IsInState((int)EState.ZOOMING_IN))
                _firstPersonModel.PlayAnimation(WeaponModel.EAnimation.IDLE, true);
        }
        else if (isMinigun)
        {
            _firstPersonModel.StopAnimation(WeaponModel.EAnimation.ZOOM_SHOT);
        }
    }

    /// <summary>
    /// A burst that has not finished keeps its flags, so Update can still fire the remaining shots
    /// and call back here. The gunshot tail sound is skipped for silenced or silent weapons, and a
    /// minigun does not restart it while it is still playing.
    /// </summary>
    public void StopShooting()
    {
        Singleton.Stats.RegisterStopShooting();

        if (_shotsAtOnce <= _shotsPerformed || _shotsAtOnce == -1)
            ForcedStopShooting();

        if (!IsSilencerAttached && !IsOriginalySilent &&
            (Type != Weapon.EType.MINIGUN || !Singleton.Sound.IsPlaying(World.GunshotTailSound)))
        {
            Singleton.Sound.Play(World.GunshotTailSound);
        }
    }

    void HideMagazine(int id)
    {
        Magazine magazine = Singleton.MagazineManager.GetMagazine(id);

        if (_firstPersonModel != null)
        {
            _firstPersonModel.HideMagazine(magazine);
        }
    }

    /// <summary>
    /// Builds the third-person side. It creates the low-detail model, the animation object and an
    /// unparented container that BindTo attaches later. Every magazine is hidden first, then the
    /// current one is shown. Scope and silencer are applied to the third-person view only.
    /// </summary>
    public void LoadLowDetailModel()
    {
        _thirdPersonModel = new WeaponModel(this, _lowDetailModelName);
        _thirdPersonModel.LoadResources(true);
        _thirdPersonAnimationObject = Utils.LoadAndInstantiateFromAssetBundles(_thirdPersonAnimationName);

        GameObject weaponContainerObject = new GameObject("ThirdPersonWeaponContainer");
        _thirdPersonWeaponContainer = weaponContainerObject.transform;

        foreach (int i in _magazinesId)
        {
            if (_thirdPersonModel != null)
            {
                _thirdPersonModel.HideMagazine(Singleton.MagazineManager.GetMagazine(i));
            }
        }
        _thirdPersonModel.SetMagazine(CurrentMagazine);
        if (CurrentScopeId > -1)
        {
            SetScope(CurrentScopeId, View.THIRD_PERSON);
        }
        if (CurrentSilencerId > -1)
        {
            SetSilencer(CurrentSilencerId, View.THIRD_PERSON);
        }
    }

	/// <summary>
	/// Switching magazines refills the weapon to a full ClipSize, which is -1 when unlimited. The
	/// event fires twice, once with the old id and once with the new id, and the choice is saved.
	/// </summary>
	public void SetMagazine(int id)
    {
        if (CurrentMagazine != null)
        {
            HideMagazine(CurrentMagazineId);
        }

        int oldMagazineId = CurrentMagazineId;
        CurrentMagazineId = id;

        _bulletsRemain = ClipSize;

		if (_firstPersonModel != null)
		{
			_firstPersonModel.SetMagazine(CurrentMagazine);
		}

		if (_thirdPersonModel != null)
		{
			_thirdPersonModel.SetMagazine(CurrentMagazine);
		}

        if (OnMagazineEquipStateChanged != null)
        {
            OnMagazineEquipStateChanged.Invoke(oldMagazineId);
            OnMagazineEquipStateChanged.Invoke(CurrentMagazineId);
        }

        StorageManagerCached.Write("Weapon" + Id + ".CurrentMagazineId", CurrentMagazineId);
    }

	/// <summary>
	/// Applies the silencer to one view's model. The id change, event and storage write happen only
	/// on the first call that changes the id, so the two-view overload fires the event once.
	/// </summary>
	public void SetSilencer(int id, View view)
	{
		if(view == View.FIRST_PERSON && _firstPersonModel != null)
			_firstPersonModel.SetSilencer(id);
		else if(view == View.THIRD_PERSON && _thirdPersonModel != null)
			_thirdPersonModel.SetSilencer(id);

		if(CurrentSilencerId != id)
		{
            var oldSilencerId = CurrentSilencerId;
            CurrentSilencerId = id;

            if (OnSilencerEquipStateChanged != null)
            {
                OnSilencerEquipStateChanged.Invoke(oldSilencerId);
                OnSilencerEquipStateChanged.Invoke(CurrentSilencerId);
            }

            StorageManagerCached.Write("Weapon" + Id + ".CurrentSilencerId", CurrentSilencerId);
		}
	}

	public void SetSilencer(int id)
	{
		SetSilencer(id, View.FIRST_PERSON);
		SetSilencer(id, View.THIRD_PERSON);
	}
    public void SetScopeMode(bool scopeMode)
    {
    }
    /// <summary>
    /// Calls both models with no null checks, so both must be loaded; the event and storage write
    /// run only if a silencer was equipped.
    /// </summary>
    public void RemoveSilencer()
    {
        _firstPersonModel.RemoveSilencer();
        _thirdPersonModel.RemoveSilencer();

        if (CurrentSilencerId != -1)
        {
            var oldSilencerId = CurrentSilencerId;
            CurrentSilencerId = -1;

            if (OnSilencerEquipStateChanged != null)
            {
                OnSilencerEquipStateChanged.Invoke(oldSilencerId);
                OnSilencerEquipStateChanged.Invoke(CurrentSilencerId);
            }

            StorageManagerCached.Write("Weapon" + Id + ".CurrentSilencerId", CurrentSilencerId);
        }
    }

    /// <summary>
    /// Only the two models are changed; CurrentScopeId and the stored scope id stay as they are.
    /// </summary>
    public void RemoveScope()
    {
        _firstPersonModel.RemoveScope();
        _thirdPersonModel.RemoveScope();
    }

    /// <summary>
    /// The first-person path needs _scopeCamera, so CreateScopeCamera must have run. A laser
    /// pointer adds the decorative scope, and any other scope removes it. The zoom clip is reloaded
    /// only when its path differs. A changed id updates the GUI stats, fires the event with old
    /// then new id, and is saved.
    /// </summary>
    void SetScope(int scopeId, View view)
    {
        string zoomSound = null;
		if(view == View.FIRST_PERSON && _firstPersonModel != null)
		{
            _firstPersonModel.SetScope(scopeId, _scopeCamera.transform);
            if (_firstPersonModel.ScopeAttachment.IsLaserPointer)
            {
                _firstPersonModel.SetDecorativeScope(_decorativeScopeId);
            }
            else
            {
                _firstPersonModel.RemoveDecorativeScope();
            }

            zoomSound = _firstPersonModel.ScopeAttachment.ZoomSoundPath;
        }
		else if(view == View.THIRD_PERSON && _thirdPersonModel != null)
		{
            _thirdPersonModel.SetScope(scopeId, null);

            if (_thirdPersonModel.ScopeAttachment.IsLaserPointer)
            {
                // set decorative scope even if player has no actual scope
                _thirdPersonModel.SetDecorativeScope(_decorativeScopeId);
            }
            else
            {
                // remove decorative scope if player has scope (that isn't laser)
                _thirdPersonModel.RemoveDecorativeScope();
            }

            zoomSound = _thirdPersonModel.ScopeAttachment.ZoomSoundPath;
        }

        if (_sounds != null && zoomSound != null && zoomSound != _sounds.ZoomSound)
        {
            _sounds.ZoomSound = zoomSound;
        }

        if (CurrentScopeId != scopeId)
        {
            var oldScopeId = CurrentScopeId;
            CurrentScopeId = scopeId;

            RecalculateAccuracyAndRange();

            if (OnScopeEquipStateChanged != null)
            {
                OnScopeEquipStateChanged.Invoke(oldScopeId);
                OnScopeEquipStateChanged.Invoke(CurrentScopeId);
            }

            StorageManagerCached.Write("Weapon" + Id + ".CurrentScopeId", CurrentScopeId);
        }
    }  

    /// <summary>
    /// Both scope parameters are strings parsed as ints. Example: range 100 with RangeParam "25"
    /// gives floor(100 × 1.25) = 125, and accuracy is the base plus AccuracyParam.
    /// </summary>
    public void RecalculateAccuracyAndRange()
    {
        GUIAccuracy = _baseGUIAccuracy + int.Parse(CurrentScope.AccuracyParam);
        GUIRange = Mathf.FloorToInt(_range * (1 + int.Parse(CurrentScope.RangeParam) / 100f));
    }

    public void SetScope(int scopeId)
    {
        SetScope(scopeId, View.FIRST_PERSON);
        SetScope(scopeId, View.THIRD_PERSON);
    }

    /// <summary>
    /// With a sight, the first-person model is hidden and the orthographic scope camera draws the
    /// sight instead. Both zoom flags turn on here, which is the only place _isReallyZoomed becomes
    /// true.
    /// </summary>
    void ZoomInFinished()
    {
        if (_firstPersonModel.HasSight)
        {
            _firstPersonModel.Hide();
            _scopeCamera.gameObject.SetActiveRecursively(true);
        }

		_isReallyZoomed = true;
        _zoomed = true;
        _state.ClearState((int)EState.ZOOMING_IN);

        if(_weaponListener != null)
        {
            _weaponListener.ZoomInFinished();
        }

        if (IsScopeAttached)
        {
            _currentModel.Hide();
        }
    }

    /// <summary>
    /// Also continues a zoomed crossbow's special reload by playing RELOAD and the reload sound
    /// once zoom-out ends.
    /// </summary>
    void ZoomOutFinished()
    {
        _zoomed = false;
        _state.ClearState((int)EState.ZOOMING_OUT);

		_firstPersonModel.PlayAnimation(WeaponModel.EAnimation.IDLE, false);
        _currentModel.ShowTrajectory();

        if (_weaponListener != null)
        {
            _weaponListener.ZoomOutFinished();
        }

        if(_state.IsInState((int)EState.SPECIAL_RELOADING))
        {
            _currentModel.PlayAnimation(WeaponModel.EAnimation.RELOAD, false);
            _sounds.PlayReloadSound();
        }
    }

    /// <summary>
    /// Refills to ClipSize, returns to idle, notifies the listener and the model, then zooms back
    /// in through World if a zoomed reload asked for it.
    /// </summary>
    void ReloadFinished()
    {
        _state.ClearState((int)EState.RELOADING);

        _bulletsRemain = ClipSize;

        PlayIdleAnimation(false);

        if( _weaponListener != null )
        {
            _weaponListener.ReloadFinished();
        }

        _currentModel.OnReloadFinished(RestoreZoomAfterReloading);

        if (RestoreZoomAfterReloading)
        {
			RestoreZoomAfterReloading = false;
            World.Zoom();
        }
    }

    /// <summary>
    /// If a reload animation is missing, the reload is treated as finished at once, so the weapon
    /// never stays stuck in RELOADING.
    /// </summary>
    void OnAnimationMissing()
    {
        ReloadFinished();
    }   

    /// <summary>
    /// Dispatches animation-end callbacks from the first-person model. Checks run in a fixed order
    /// and each match returns, so SHOT and special-reload RELOAD are handled before ordinary zoom,
    /// reload and draw states.
    /// </summary>
    void OnAnimationFinished(WeaponModel.EAnimation anim)
    {
        if(anim == WeaponModel.EAnimation.SHOT)
        {
            if (_state.IsInState((int)EState.SPECIAL_RELOADING))
            {
                _sounds.PlayReloadSound();
            }

            return;
        }

        // Ends a crossbow special reload: zooms back in if requested, refills and counts the
        // reload.
        if (anim == WeaponModel.EAnimation.RELOAD && _state.IsInState((int)EState.SPECIAL_RELOADING))
        {
            if (RestoreZoomAfterReloading)
                ZoomIn();

            _state.ClearState((int)EState.SPECIAL_RELOADING);
			RestoreZoomAfterReloading = false;
			_bulletsRemain = ClipSize;
			Singleton.Stats.RegisterWeaponReloading();
            return;
        }

        // The FOV is set here only for weapons with a sight; other weapons have their FOV handled
        // by the FovLerper started in ZoomIn.
        if(_state.IsInState((int)EState.ZOOMING_IN) && anim == WeaponModel.EAnimation.ZOOM_IN)
        {
            if (_currentModel.HasSight)
            {
                Camera.main.fov = ZoomedFov;
            }
            ZoomInFinished();
            return;
        }

        if (_state.IsInState((int)EState.ZOOMING_OUT) && anim == WeaponModel.EAnimation.ZOOM_OUT)
        {
            ZoomOutFinished();
            return;
        }

        if (_state.IsInState((int)EState.RELOADING) && anim == WeaponModel.EAnimation.RELOAD)
        {
            ReloadFinished();
            return;
        }

		if (_state.IsInState((int)EState.DRAW_OUT) && anim == WeaponModel.EAnimation.DRAW)
		{
			_state.ClearState((int)EState.DRAW_OUT);

			if (_weaponListener != null)
			{
				_weaponListener.DrawingOutFinished();
			}
			return;
		}

		if (_state.IsInState((int)EState.DRAW_IN) && anim == WeaponModel.EAnimation.DRAW)
		{
			_state.ClearState((int)EState.DRAW_IN);

            _firstPersonModel.OnWeaponDrawedIn();

            if (_weaponListener != null)
			{
				_weaponListener.DrawingInFinished();
			}
			return;
		}
    }

    public void OnSwitchStarted()
    {
        _firstPersonModel.OnSwitchStarted();
    }

    /// <summary>
    /// The scope camera sits at y = -100, renders only the WeaponSight layer orthographically, and
    /// clears depth only at depth 5, so it draws over the main view. It stays inactive until
    /// ZoomInFinished turns it on.
    /// </summary>
    void CreateScopeCamera() 
    {
        GameObject scopeCameraGameObj = new GameObject( _weaponModelName + "scope_camera" );
        scopeCameraGameObj = UnityEngine.Object.Instantiate(scopeCameraGameObj) as GameObject;
        scopeCameraGameObj.AddComponent<Camera>();
        _scopeCamera = scopeCameraGameObj.camera;

        _scopeCamera.transform.position = new Vector3(0, -100, 0);
        _scopeCamera.far = 100;
        _scopeCamera.clearFlags = CameraClearFlags.Depth;
        _scopeCamera.cullingMask = 1 << LayerMask.NameToLayer("WeaponSight");
        _scopeCamera.orthographic = true;
        _scopeCamera.orthographicSize = 3;
        _scopeCamera.depth = 5;

        _scopeCamera.gameObject.active = false;
    }

    /// <summary>
    /// Corners of a unit quad centred on the origin, used by CreateGeometry.
    /// </summary>
    static Vector3 p0 = new Vector3( -0.5f, -0.5f, 0);
    static Vector3 p1 = new Vector3( 0.5f, -0.5f, 0);
    static Vector3 p2 = new Vector3( 0.5f, 0.5f, 0);
    static Vector3 p3 = new Vector3( -0.5f, 0.5f, 0);
    /// <summary>
    /// Writes one quad at the given offsets: 4 vertices and 6 indices forming triangles (0,1,2) and
    /// (0,2,3). The caller must size the arrays to fit. The first UV vertex gets v = 1, so the
    /// texture is mapped upside down relative to vertex y.
    /// </summary>
    static void CreateGeometry(Vector3[] vertices, Color[] colors, Vector2[] uvs, int[] triangles, int vertexPointer, int trianglePointer)
    {
        vertices[vertexPointer+0] = p0;
        vertices[vertexPointer+1] = p1;
        vertices[vertexPointer+2] = p2;
        vertices[vertexPointer+3] = p3;

        colors[vertexPointer+0] = Color.white;
        colors[vertexPointer+1] = Color.white;
        colors[vertexPointer+2] = Color.white;
        colors[vertexPointer+3] = Color.white;

        uvs[vertexPointer+0] = new Vector2(0, 1);
        uvs[vertexPointer+1] = new Vector2(1, 1);
        uvs[vertexPointer+2] = new Vector2(1, 0);
        uvs[vertexPointer+3] = new Vector2(0, 0);

        triangles[trianglePointer+0] = vertexPointer;
        triangles[trianglePointer+1] = vertexPointer + 1;
        triangles[trianglePointer+2] = vertexPointer + 2;

        triangles[trianglePointer+3] = vertexPointer;
        triangles[trianglePointer+4] = vertexPointer + 2;
        triangles[trianglePointer+5] = vertexPointer + 3;
    }

    /// <summary>
    /// Sound sources are parented to the first-person scope dummy, and paths come from the shallow
    /// config copy. The zoom sound is set later by SetScope.
    /// </summary>
    void LoadSounds(Transform audioSourceParent)
    {
        _sounds = new WeaponSound(audioSourceParent);

        //save config info
        _sounds.SilencedShootSound  = XmlHelper.GetStringAttribute(_configNode, "silencedShootSound");
        _sounds.ShootSound          = XmlHelper.GetStringAttribute(_configNode, "shootSound");
        _sounds.ReloadSoundPath     = XmlHelper.GetStringAttribute(_configNode, "reloadSound");
    }

    #region Resources
    /// <summary>
    /// The order matters here. Magazines are hidden before SetMagazine refills the ammo. The scope
    /// camera and sounds exist before SetScope uses them. Only first-person attachments are
    /// applied. State and heat are reset last, so the first UpdateHeat call counts no elapsed time.
    /// </summary>
    public void LoadResources()
    {
        _firstPersonModel = new WeaponModel(this, _weaponModelName);
        _firstPersonModel.LoadResources(false);

        _firstPersonModel.AnimationFinishedDelegate = new WeaponModel.WeaponAnimationFinished(OnAnimationFinished);
        _firstPersonModel.AnimationNotFoundDelegate = new WeaponModel.AnimationNotFound(OnAnimationMissing);

        foreach (int i in _magazinesId)
        {
            HideMagazine(i);
        }

        SetMagazine(CurrentMagazineId);

        CreateScopeCamera();

        LoadSounds(_firstPersonModel.ScopeDummyTransform);


        if (CurrentScopeId > -1)
        {
            SetScope(CurrentScopeId, View.FIRST_PERSON); // third person scope will initialised AFTER BindTo() method (in weapon store)
        }

        if (CurrentSilencerId > -1)
        {
            SetSilencer(CurrentSilencerId, View.FIRST_PERSON); // third person silencer will initialised AFTER BindTo() method (in weapon store)
        }
        
        if (Type == EType.CHAIN || Type == EType.CHAIN_RED)
        {
            _gaussGun = GaussGun.Create(Type);
        }

        _state.Reset();
        _lastHeatTime = 0.0f;
        CurrentHeat = 0.0f;
    }

    public void FreeResources()
    {
    }
    #endregion

    #region Animations

    /// <summary>
    /// In third person, zoom takes effect immediately without a transition flag. In first person,
    /// ZOOMING_IN waits for the ZOOM_IN animation callback. Without a sight, the FOV is lerped over
    /// the animation length in real seconds.
    /// </summary>
    public void ZoomIn()
    {
        if (_state.IsInState((int)EState.ZOOMING_IN))
        {
            return;
        }

        if (_currentView == View.THIRD_PERSON)
        {
            _zoomed = true;
        }
        else
        {
            _state.SetState((int)EState.ZOOMING_IN);
        }

        _firstPersonModel.PlayAnimation(WeaponModel.EAnimation.ZOOM_IN, false);
        if (!_currentModel.HasSight)
        {
            _fovLerper = new FovLerper(Camera.main, ZoomedFov, ZoomInAnimationLength / Time.timeScale);
        }

        _sounds.PlayZoomSound();
    }

    public float ZoomInAnimationLength { get { return _firstPersonModel.ZoomInAnimationLength; } }
    public float ZoomOutAnimationLength { get { return _firstPersonModel.ZoomOutAnimationLength; } }

    /// <summary>
    /// _isReallyZoomed is cleared before the early return, so a repeated ZoomOut still marks the
    /// camera as unzoomed.
    /// </summary>
    public void ZoomOut()
    {
        _isReallyZoomed = false;

        if (_state.IsInState((int)EState.ZOOMING_OUT))
        {
            return;
        }

        if (_currentView == View.THIRD_PERSON)
        {
            _zoomed = false;
        }
        else
        {
            _state.SetState((int)EState.ZOOMING_OUT);
        }

        if( _firstPersonModel.HasSight )
        {
            _firstPersonModel.Show();
            _firstPersonModel.PlayAnimation( WeaponModel.EAnimation.ZOOM_OUT, false );
            _scopeCamera.gameObject.SetActiveRecursively( false );
        }
        else
        {
            _fovLerper = new FovLerper(Camera.main, PlayerView.ORIGINAL_FOV, ZoomOutAnimationLength / Time.timeScale);
            _firstPersonModel.PlayAnimation( WeaponModel.EAnimation.ZOOM_OUT, false );
        }

        _currentModel.Show();
        _sounds.PlayZoomSound();
    }

    public bool IsReloading
    {
        get { return _state.IsInState( (int)EState.RELOADING ); }
    }

    /// <summary>
    /// Repeated calls are ignored. Any shooting is stopped. First-person completion comes from the
    /// RELOAD animation callback, and third-person completion comes from the timer in
    /// CheckForReloadFinished.
    /// </summary>
    public void Reload()
    {
        if (IsReloading)
        {
            return;
        }

        _state.SetState((int)EState.RELOADING);
        _sounds.PlayReloadSound();
        _currentModel.PlayAnimation(WeaponModel.EAnimation.RELOAD, false);
        _reloadStartTime = Time.time;
        Singleton.Stats.RegisterWeaponReloading();

        ForcedStopShooting();
    }

    /// <summary>
    /// Cancels without refilling; the bullet count stays as it was.
    /// </summary>
    public void StopReloading()
    {
        _state.ClearState((int)EState.RELOADING);
        _currentModel.StopAnimation(WeaponModel.EAnimation.RELOAD);

        if (!Zoomed)
        {
            _firstPersonModel.PlayAnimation(WeaponModel.EAnimation.IDLE, false);
        }
    }

    public void Hide()
    {
        Hide(View.FIRST_PERSON);
        Hide(View.THIRD_PERSON);        
    }

    /// <summary>
    /// Hiding either model turns off an active scope camera unless both models are still active,
    /// and clears _zoomed. A first-person special reload is cancelled with an immediate refill.
    /// </summary>
    public void Hide(View view)
    {
        if(view == View.FIRST_PERSON)
        {
            _firstPersonModel.Hide();
        }
        else if(view == View.THIRD_PERSON)
        {
            _thirdPersonModel.Hide();
        }

        bool bothModelsActive = _firstPersonModel.Active && _thirdPersonModel.Active;
        if (_scopeCamera != null && _scopeCamera.gameObject.active && !bothModelsActive)
        {
            _scopeCamera.gameObject.SetActiveRecursively(false);
            _zoomed = false;    // fixing problem with touch input blocking
        }

        if (_currentView == View.FIRST_PERSON &&
            _state.IsInState((int)EState.SPECIAL_RELOADING))
        {
            _state.ClearState((int)EState.SPECIAL_RELOADING);
            _bulletsRemain = ClipSize;
        }
    }

    /// <summary>
    /// Each Show re-enters the initial-accuracy phase, so the rect is reset every time the weapon
    /// reappears.
    /// </summary>
    public void Show()
    {
        //Tutorial staff
        if (WeaponHidedForTutorial)
            return;

        if (_currentModel != null)
            _currentModel.Show();

        InitAccuracy();

        if (_currentView == View.FIRST_PERSON && 
            _state.IsInState((int)EState.SPECIAL_RELOADING))
        {
            _state.ClearState((int)EState.SPECIAL_RELOADING);
            _bulletsRemain = ClipSize;
        }

        if (_zoomed && _firstPersonModel.HasSight)
        {
            _scopeCamera.gameObject.SetActiveRecursively(true);
        }
    }

    public void PlayIdleAnimation(bool queued)
    {
        if (_currentModel != null && _currentView == View.FIRST_PERSON && !Zoomed)
        {
            _firstPersonModel.PlayAnimation(WeaponModel.EAnimation.IDLE, queued);
        }
    }

    public bool ZoomAnimationPlaying
    {
        get { return _currentModel.ZoomAnimationPlaying; }
    }

    public void PlayDrawOutAnimation()
    {
        _currentModel.PlayAnimation(WeaponModel.EAnimation.DRAW_OUT, false);
        _state.SetState((int)EState.DRAW_OUT);
        _firstPersonModel.OnWeaponStartTodrawOut();
	}

	public void PlayDrawAnimation()
	{
		_currentModel.PlayAnimation(WeaponModel.EAnimation.DRAW, false);
		_state.SetState((int)EState.DRAW_IN);
	}

    /// <summary>
    /// The flag is set first so MinAccuracy returns 300. The width then jumps to the midpoint: with
    /// MaxAccuracy 20 the target is 160. At -600 per second it narrows back to 20 in about 0.23 s.
    /// </summary>
    void InitAccuracy()
    {
        _state.SetState( (int)EState.INITIAL_ACCURACY_SET );
        ChangeShootingRect( (MinAccuracy + MaxAccuracy) * 0.5f - _shootingRect.width );
    }
    #endregion

    /// <summary>
    /// Must run before Update, shooting or zooming, since they read _currentModel. Both models must
    /// exist, because the one not chosen is hidden.
    /// </summary>
    public void SetView(View view)
    {
        _currentView = view;

        if (view == View.FIRST_PERSON)
        {
            _thirdPersonModel.Hide();
            _currentModel = _firstPersonModel;
        }
        else if (view == View.THIRD_PERSON)
        {
            _firstPersonModel.Hide();
            _currentModel = _thirdPersonModel;
        }
    }

    /// <summary>
    /// The third-person model sits inside a container that is reset to the parent's origin and
    /// rotated (-90, 90, 0) before the model binds to it.
    /// </summary>
    public void BindTo(Transform parent, View view)
    {
        if (view == View.FIRST_PERSON)
        {
            _firstPersonModel.BindTo(parent);
        }
        else if (view == View.THIRD_PERSON)
        {
            _thirdPersonWeaponContainer.parent = parent;

            _thirdPersonWeaponContainer.localPosition = Vector3.zero;
            _thirdPersonWeaponContainer.localRotation = Quaternion.identity;
            _thirdPersonWeaponContainer.Rotate(-90, 90, 0);
            _thirdPersonModel.BindTo(_thirdPersonWeaponContainer);
        }
    }

    public GameObject GetHandBones()
    {
        return _firstPersonModel.GetBones();
    }

    #region Update

    /// <summary>
    /// Third person has no reload animation callback, so completion is timed. Example: reload time
    /// 2 at timeScale 1 finishes after 2 seconds.
    /// </summary>
    void CheckForReloadFinished()
    {
        if (_currentView == View.THIRD_PERSON)
        {
            if (Time.time - _reloadStartTime > _reloadTime * Time.timeScale)
            {
                ReloadFinished();
                _state.ClearState((int)EState.RELOADING);
            }
        }
    }

    void RayCast()
    {
    }

    /// <summary>
    /// Converts the frame's scaled delta to real seconds, so accuracy recovery keeps the same speed
    /// in slow motion.
    /// </summary>
    float GetScaledTime()
    {
        return Time.deltaTime / Time.timeScale;
    }

    /// <summary>
    /// Each axis cycles over 1.9 time units. The timers start at 4.7, so the first call picks a new
    /// amplitude, between 0.2× and 1.1× the max (0.1–0.55 for max 0.5). The offset follows one full
    /// sine wave per cycle, scaled by 0.05.
    /// </summary>
    void UpdateWander(float delta)
    {
        _wanderXCurTimeMs += delta;

        if(_wanderXCurTimeMs > _wanderXTimeMs)
        {
            _wanderXCurTimeMs = 0;
            _wanderDesiredDx = (UnityEngine.Random.Range(1f, 10f) + 1) * _wanderMaxDeltaX / 10f;
        }

        float angle = _wanderXCurTimeMs / _wanderXTimeMs * 360;
        float sin = Mathf.Sin(angle * Mathf.Deg2Rad);
        _wanderCurDeltaX = sin * _wanderDesiredDx * 0.05f;

        _wanderYCurTimeMs += delta;

        if(_wanderYCurTimeMs > _wanderYTimeMs)
        {
            _wanderYCurTimeMs = 0;
            _wanderDesiredDy= (UnityEngine.Random.Range(1f, 10f) + 1) * _wanderMaxDeltaY/ 10f;
        }

        angle = _wanderYCurTimeMs / _wanderYTimeMs * 360;
        sin = Mathf.Sin(angle * Mathf.Deg2Rad);
        _wanderCurDeltaY = sin * _wanderDesiredDy * 0.05f;
    }

    /// <summary>
    /// Sustained fire with a ready model adds heat per real second. Going over the max clamps heat,
    /// sets CHILL_OUT and forces a stop, and CanShoot stays false until heat decays below zero.
    /// Example: max 100, +50/s and -25/s overheats after 2 s and cools in 4 s.
    /// </summary>
    void UpdateHeat()
    {
        if (MaxHeat == 0)
        {
            //no need to heat
            return;
        }
        
        float timeDelta = Time.timeSinceLevelLoad - _lastHeatTime;
        // A zero _lastHeatTime marks the first call after LoadResources, so no elapsed time is
        // counted then.
        if (_lastHeatTime == 0)
        {
            timeDelta = 0.0f;
        }
        if (Time.timeScale > 0)
        {
            timeDelta /= Time.timeScale;
        }

        if (_state.IsInState((int)EState.SHOOTING) && _firstPersonModel.IsReadyForShot())
        {
            CurrentHeat += _heatIncreasePerSecond * timeDelta;
            if (CurrentHeat > MaxHeat)
            {
                CurrentHeat = MaxHeat;
                _state.SetState((int)EState.CHILL_OUT);
                ForcedStopShooting();
            }
        }
        else if (CurrentHeat > 0)
        {
            CurrentHeat -= _heatDecreasePerSecond * timeDelta;
            if (CurrentHeat < 0)
            {
                CurrentHeat = 0;
                _state.ClearState((int)EState.CHILL_OUT);
                _lastHeatTime = 0.0f;
            }
        }

        _lastHeatTime = Time.timeSinceLevelLoad;
    }
    
    /// <summary>
    /// Per-frame driver. While a shooting flag is set, a shot is attempted each frame, with
    /// CanShoot enforcing the fire rate. Example with shotsAtOnce 3: after the third counted shot,
    /// SINGLE_SHOT is cleared and StopShooting finishes the burst. For -1, SINGLE_SHOT drops after
    /// the first attempt and SHOOTING continues until released.
    /// </summary>
    public void Update()
    {
        if (_state.IsInState((int)EState.SHOOTING) || _state.IsInState((int)EState.SINGLE_SHOT))
        {
            if (_shotsAtOnce > _shotsPerformed || _shotsAtOnce == -1)
            {
                Shot();
                if (_shotsAtOnce == -1)
                {
                    _state.ClearState((int)EState.SINGLE_SHOT);
                }
            }
            else
            {
                _state.ClearState((int)EState.SINGLE_SHOT);
                StopShooting();
            }
        }

        if (_state.IsInState((int)EState.RELOADING))
        {
            CheckForReloadFinished();
        }

        // Passive accuracy change, scaled to real seconds; clamping keeps the width within bounds.
        ChangeShootingRect(GetScaledTime() * AccuracyDeltaIdle);
        UpdateWander( Time.deltaTime / Time.timeScale );

        // Sway rotates the main camera only while zoomed in first person and not zooming out,
        // scaled by the scope's WanderCoef.
        if (_currentView == View.FIRST_PERSON && Zoomed && !_state.IsInState((int)EState.ZOOMING_OUT))
        {
            float wanderCam = _wanderCurDeltaX;
            float wanderCamY = _wanderCurDeltaY;

            if (_currentModel.ScopeAttachment != null)
            {
                wanderCam *= _currentModel.ScopeAttachment.WanderCoef;
                wanderCamY *= _currentModel.ScopeAttachment.WanderCoef;
            }

            Transform camT = World.Instance.MainCamera.transform;
            camT.Rotate(Vector3.up, wanderCam);
            camT.Rotate(Vector3.right, wanderCamY);
        }

        _currentModel.Update();
        if (_fovLerper != null)
        {
            _fovLerper.Update();
        }

        UpdateHeat();
    }

    public void LateUpdate()
    {
        _currentModel.LateUpdate();
    }
    #endregion

    public bool IsZooming
    {
        get { return _state.IsInState( (int)EState.ZOOMING_IN) || _state.IsInState( (int)EState.ZOOMING_OUT); }
    }
    
    public bool Equiped
    {
        get { return _isEquiped; }
    }

    /// <summary>
    /// Only the in-memory flag changes here; listeners on OnEquipStateChanged are told.
    /// </summary>
    public void SetEquiped(bool isEquiped)
    {
        _isEquiped = isEquiped;

        if (OnEquipStateChanged != null)
        {
            OnEquipStateChanged();
        }
    }

    public bool Purchased
    {
        get { return _isPurchased; }
    }

    /// <summary>
    /// The purchase is saved right away, and the try-before-buy mission container is refreshed when
    /// a mission manager exists.
    /// </summary>
    public void Purchase()
    {
        _isPurchased = true;
        StorageManagerCached.Write("Weapon" + Id + ".Purchased", _isPurchased);

        if (Singleton.MissionManager != null)
            Singleton.MissionManager.TryBeforeBuy.UpdateMissionContainer();
    }

    /// <summary>
    /// Cycles through the available scopes, then removes the scope after the last one. Example with
    /// [3,5]: none → 3 → 5 → removed. With no scope attached and an empty list, the [0] lookup
    /// throws.
    /// </summary>
    public void ToggleScope()
    {
        if (_currentModel.ScopeAttachment == null)
            SetScope(_availableScopeIds[0]);

        else
        {
            int index = _availableScopeIds.IndexOf(_currentModel.ScopeAttachment.Id) + 1;
            if (index < _availableScopeIds.Count)
                SetScope(_availableScopeIds[index]);
            else
                RemoveScope();
        }
    }

    /// <summary>
    /// Same cycle as ToggleScope, but it returns early when no silencers are listed.
    /// </summary>
    public void ToggleSilencer()
    {
        if (_availableSilencerIds.Count == 0)
            return;

        if (!_currentModel.IsSilencerAttached)
            SetSilencer(_availableSilencerIds[0]);

        else
        {
            int index = _availableSilencerIds.IndexOf(_currentModel.SilencerAttachment.Id) + 1;
            if (index < _availableSilencerIds.Count)
                SetSilencer(_availableSilencerIds[index]);
            else
                RemoveSilencer();
        }
    }

    /// <summary>
    /// Wraps around to the first magazine; an id not in the list gives IndexOf -1, so it also
    /// selects index 0.
    /// </summary>
    public void ToggleMagazine()
    {
        int index = _magazinesId.IndexOf(CurrentMagazineId) + 1;
        if (index < _magazinesId.Count)
            SetMagazine(_magazinesId[index]);
        else
            SetMagazine(_magazinesId[0]);
    }

    public bool IsScopePurchased(int scopeId)
    {
        return _purchasedScopeIds.Contains(scopeId);
    }

    /// <summary>
    /// Only listed, not yet owned scopes are added, and the whole list is saved after each
    /// addition.
    /// </summary>
    public void PurchaseScope(int scopeId)
    {
        if (_availableScopeIds.Contains(scopeId) && !_purchasedScopeIds.Contains(scopeId))
        {
            _purchasedScopeIds.Add(scopeId);
            StorageManagerCached.Write("Weapon" + Id + ".PurchasedScopes", _purchasedScopeIds);
        }
    }

    public bool IsSilencerPurchased(int silencerId)
    {
        return _purchasedSilencerIds.Contains(silencerId);
    }

    public void PurchaseSilencer(int silencerId)
    {
        if (_availableSilencerIds.Contains(silencerId) && !_purchasedSilencerIds.Contains(silencerId))
        {
            _purchasedSilencerIds.Add(silencerId);
            StorageManagerCached.Write("Weapon" + Id + ".PurchasedSilencers", _purchasedSilencerIds);
        }
    }

    public bool IsMagazinePurchased(int magazineId)
    {
        return _purchasedMagazinesId.Contains(magazineId);
    }


    public void PurchaseMagazine(int magazineId)
    {
        if (_magazinesId.Contains(magazineId) && !_purchasedMagazinesId.Contains(magazineId))
        {
            _purchasedMagazinesId.Add(magazineId);
            StorageManagerCached.Write("Weapon" + Id + ".PurchasedMagazines", _purchasedMagazinesId);
        }
    }

    /// <summary>
    /// Sets the id directly, with no model change, event or storage write.
    /// </summary>
    public void ResetScopeForTutorial(int id, bool resetPurchased)
    {
        if (resetPurchased)
        {
            _purchasedScopeIds.Clear();
            _purchasedScopeIds.Add(id);
        }

        CurrentScopeId = id;
    }

    /// <summary>
    /// Rebuilds the attachment lists from the stored XML node and buys the defaults again, which
    /// saves the new purchased lists. The weapon's own purchased and equipped flags are reset only
    /// in memory.
    /// </summary>
    public void ResetPurchaseEquip()
    {
        _isPurchased = false;
        _isEquiped = false;

        _purchasedMagazinesId.Clear();
        _purchasedScopeIds.Clear();
        _purchasedSilencerIds.Clear();
        _availableScopeIds.Clear();
        _availableSilencerIds.Clear();
        _magazinesId.Clear();
        CurrentScopeId = -1;
        CurrentSilencerId = -1;
        CurrentMagazineId = -1;

        ParseSilencers(_weaponNode);
        ParseMagazines(_weaponNode);
        ParseScopes(_weaponNode);

        PurchaseDefaultScope();
        PurchaseDefaultSilencer();
        PurchaseDefaultMagazine();

        ParseMuzzleFlash(_weaponNode);
    }

    /// <summary>
    /// Counts and saves each match using this weapon. _canReduceAIAccuracy turns on when a
    /// hard-currency shop item refers to this weapon and the count after incrementing is 1 or 2.
    /// </summary>
    public void RegisterWeaponInGameplay()
    {
        ++_missionTimes;
        StorageManagerCached.WriteCached("Weapon" + Id + ".MissionTimes", _missionTimes);
        _canReduceAIAccuracy = false;

        foreach (ShopConfigItem item in Singleton.ShopConfig.items)
        {
            WeaponShopItem wsi = item as WeaponShopItem;
            if (wsi != null && wsi.CurrencyHard && wsi.Weapon == this && _missionTimes <= 2)
            {
                _canReduceAIAccuracy = true;
                return;
            }
        }
    }

    /// <summary>
    /// Builds "NameId; " followed by each attached silencer, scope and magazine as "label: NameId;
    /// ".
    /// </summary>
    public string GetAnalyticsString()
    {
        string message = string.Empty;
        message += NameId + "; ";
        if (_currentModel != null)
        {
            if (_currentModel.SilencerAttachment != null)
            {
                string additional = "slencer: " + _currentModel.SilencerAttachment.NameId;
                message += additional + "; ";
            }
            if (_currentModel.ScopeAttachment != null)
            {
                string additional = "scope: " + _currentModel.ScopeAttachment.NameId;
                message += additional + "; ";
            }
        }
        if (CurrentMagazine != null)
        {
            string additional = "magazine: " + CurrentMagazine.NameId;
            message += additional + "; ";
        }

        return message;
    }

    // xml node containing weapon configs
    XmlNode                 _weaponNode;
    /// <summary>
    /// Shallow copy of the weapon node kept for LoadSounds, so sound paths are read after Init
    /// without the child nodes.
    /// </summary>
    XmlNode                 _configNode;
    WeaponActionListener    _weaponListener;

    // custom weapon params (need to recreate resources)
    int     _id                 = 0;
    string  _weaponModelName;
    string  _lowDetailModelName;
    string  _thirdPersonAnimationName;
    GameObject _thirdPersonAnimationObject;
    Transform _thirdPersonWeaponContainer;
    string  _stringId           = string.Empty;
    EType   _type               = EType.AUTOMATIC;

    // standard weapon properties (doesn't need to recreate weapon)
    View    _currentView        = View.UNDEFINED;
    /// <summary>
    /// _zoomed is set immediately in third person and at the end of a first-person zoom;
    /// _isReallyZoomed becomes true only in ZoomInFinished.
    /// </summary>
    bool    _zoomed             = false;
    /// Использовать только чтобы определить, апрышена ли камера
    bool    _isReallyZoomed = false;
    /// <summary>
    /// Set when a zoomed crossbow reload has to zoom back in once the reload ends; ReloadFinished
    /// and the special-reload path clear it.
    /// </summary>
    public bool RestoreZoomAfterReloading = false;

    bool    _hasMuzzleEffect    = false;
    bool    _hasBulletEffect    = false;

    // in store params
    bool    _isPurchased        = false;
    bool    _isEquiped          = false;

    bool _isGrenade = false;
    float _explosionRadius;
	/// <summary>
	/// Started by ZoomIn or ZoomOut for weapons without a sight, and advanced in Update.
	/// </summary>
	FovLerper	_fovLerper = null;

    // heat
    float _lastHeatTime;
    float _heatIncreasePerSecond;
    float _heatDecreasePerSecond;

	int _fireRate;
    int _baseGUIAccuracy;
    int _power;
    float _recoilAngleY;
    float _shotDelay;
    /// <summary>
    /// Scaled time of the last fired shot, compared in CanShoot against _shotDelay.
    /// </summary>
    float _lastShotTime;

    float _reloadTime;
	int _bulletsRemain;
    int _range;
    float _bulletForce;
    int _bulletsPerShot;
    int _critChance;
    int _shotsAtOnce;
	/// <summary>
	/// Shots fired since shooting last started; it drives burst length and the tracer interval.
	/// </summary>
	int _shotsPerformed;
    float _reloadStartTime;
    int _damage;
    /// <summary>
    /// A set of EState bit flags; several can be on at once, such as SHOOTING during ZOOMING_IN.
    /// </summary>
    State _state;
    Vector3 _hitForceAddition = Vector3.zero;

    // unit visual
    WeaponModel _currentModel;
    WeaponModel _firstPersonModel;
    WeaponModel _thirdPersonModel;

    // accuracy params
    float _maxAccuracy;
    float _minAccuracy;
    float _accuracyDeltaShot;
    float _accuracyDeltaMove;
    float _accuracyDeltaIdle;
    /// <summary>
    /// One instance is reused for every pellet, so no reference to it should be kept beyond a
    /// single hit callback.
    /// </summary>
    readonly HitParams _hitParams = new HitParams();

    BulletTrailManager.TrailType _bulletTrailType;

    // magazines
    List<int> _magazinesId = new List<int>();
    Magazine _currentMagazine;
    List<int> _purchasedMagazinesId = new List<int>();

    // scopes
    List<int> _availableScopeIds = new List<int>();
    /// <summary>
    /// Null until LoadSave replaces it with the saved or an empty list, so Init must run before any
    /// purchase check.
    /// </summary>
    List<int> _purchasedScopeIds = null;
    Scope _currentScope;

    // silencers
    List<int> _availableSilencerIds = new List<int>();
    List<int> _purchasedSilencerIds = null;
    Silencer _currentSilencer;

    int _missionTimes;
    bool _canReduceAIAccuracy;

    // wander
    float _wanderMaxDeltaX     = 0.5f;
    float _wanderMaxDeltaY     = 0.5f;
    float _wanderXTimeMs       = 1.9f;
    float _wanderYTimeMs       = 1.9f;

    /// <summary>
    /// Starting above the 1.9 cycle length makes the first UpdateWander call pick a fresh amplitude
    /// at once.
    /// </summary>
    float _wanderXCurTimeMs    = 4.7f;
    float _wanderYCurTimeMs    = 4.7f;

    float _wanderCurDeltaX;
    float _wanderCurDeltaY;
    
    float _wanderDesiredDx;
    float _wanderDesiredDy;

    // tracer bullets
    int _traceBulletDelay;

    // weapon sound
    WeaponSound _sounds = null;

    // decorative scopes
    int _decorativeScopeId;

    /// <summary>
    /// Built in Init from layer indices; one bit per layer is set for raycasts.
    /// </summary>
    int _shootLayerMaskBody = 0;
    int _shootLayerMaskNear = 0;

    public System.Action OnEquipStateChanged;
    /// <summary>
    /// Each change invokes these twice, first with the old id and then with the new one.
    /// </summary>
    public GUIUtils.UpgradeEquipStateChangedDelegate OnScopeEquipStateChanged;
    public GUIUtils.UpgradeEquipStateChangedDelegate OnSilencerEquipStateChanged;
    public GUIUtils.UpgradeEquipStateChangedDelegate OnMagazineEquipStateChanged;

    GaussGun _gaussGun;
    Camera _scopeCamera;
    public bool WeaponHidedForTutorial = false;

    #region Private consts
    private const int LASER_POINTER_DECORATIVE_SCOPE = 1;
    private const int BULLETS_WARNING_PERCENTAGE = 20;

    /// <summary>
    /// During the initial-accuracy phase, the widest width is 300 and the width shrinks by 600 per
    /// real second.
    /// </summary>
    private const float INITIAL_MIN_ACCURACY = 300f;
    private const float INITIAL_ACCURACY_DELTA = -600f;
    #endregion

    /// <summary>
    /// Every value except NONE is a distinct single bit, so states combine in one integer; NONE
    /// itself uses bit 0.
    /// </summary>
    private enum EState
    {
        NONE                    = 1,
        ZOOMING_IN              = 1 << 1,
        ZOOMING_OUT             = 1 << 2,
        SHOOTING                = 1 << 5,
        RELOADING               = 1 << 6,
        DRAW_IN                 = 1 << 7,
        DRAW_OUT                = 1 << 8,
        INITIAL_ACCURACY_SET    = 1 << 9,
        SINGLE_SHOT             = 1 << 10,
        SPECIAL_RELOADING       = 1 << 11,
        CHILL_OUT               = 1 << 12
    }
};
