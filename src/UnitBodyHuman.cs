/*
 * Builds and drives the visible human body of a unit. Init creates the model, copies animation
 * clips from a shared source, finds or fakes the bones, attaches headset and weapon, and puts hit
 * zones on head, chest and pelvis. The Play methods pick clip names from the cover type of the
 * current navigation node and cross-fade to them; Update counts down the single non-looping clip
 * being tracked and reports its end to the unit's UnitMind. Update also applies queued body turns
 * and a sideways model shift, and LateUpdate layers a yaw offset on the chest after animation has
 * posed it. OnDeath stops this and releases the model's rigidbodies to physics.
 */
using UnityEngine;

public class UnitBodyHuman : UnitBody
{
    /// <summary>
    /// Fallback duration in seconds when a clip has zero or unknown length, so a non-looping clip
    /// still reports completion.
    /// </summary>
    private const float DEFAULT_CLIP_LENGTH = 1.0f;
    /// <summary>
    /// Seconds each Play cross-fades from the previous pose to the new clip.
    /// </summary>
    private const float CROSS_FADE_TIME = 0.2f;
    /// <summary>
    /// Maximum body turn per second in Update; a queued 90-degree turn takes 0.25 s.
    /// </summary>
    private const float ROTATION_SPEED_DEG = 360.0f;
    /// <summary>
    /// Maximum chest yaw change per second, used to move the current chest angle toward its target.
    /// </summary>
    private const float CHEST_ROTATION_SPEED_DEG = 180.0f;
    /// <summary>
    /// Speed at which the model's local x moves toward the side-step target, in units per second.
    /// </summary>
    private const float SIDE_STEP_SPEED = 2.0f;
    /// <summary>
    /// Height added above the head bone for the head tag position.
    /// </summary>
    private const float HEAD_TAG_HEIGHT = 0.35f;
    /// <summary>
    /// Name under which a melee victim stores the borrowed clip in its own Animation, replacing any
    /// earlier one.
    /// </summary>
    private const string MELEE_CLIP_NAME = "melee";

    /// <summary>
    /// Bones are looked up by exact name; any that are missing are replaced by dummy transforms at
    /// fixed positions.
    /// </summary>
    private const string HEAD_BONE = "Bip01 Head";
    private const string CHEST_BONE = "Bip01 Spine2";
    private const string PELVIS_BONE = "Bip01 Pelvis";
    private const string LEFT_HAND_BONE = "Bip01 L Hand";
    private const string RIGHT_HAND_BONE = "Bip01 R Hand";
    private const string MUZZLE_DUMMY = "muzzle_dummy";

    private GameObject _model;
    private Animation _animation;
    private GameObject _weaponModel;
    private UnitWeaponAnimation _weaponAnimation;

    private Transform _head;
    private Transform _chest;
    private Transform _pelvis;
    private Transform _leftHand;
    private Transform _rightHand;
    /// <summary>
    /// Starts as the right hand and is replaced by the weapon's muzzle dummy once a weapon is
    /// attached.
    /// </summary>
    private Transform _muzzle;

    private VisionCone _visionCone;

    /// <summary>
    /// Name of the non-looping clip whose end is awaited, or null when nothing is tracked; only one
    /// is tracked at a time.
    /// </summary>
    private string _playingClip;
    /// <summary>
    /// Seconds left until _playingClip is reported finished; counted down in Update.
    /// </summary>
    private float _clipTimeLeft;
    private bool _hasGrenadeClips;
    /// <summary>
    /// Set when a grenade throw starts and cleared when a grenade clip finishes or the unit dies;
    /// blocks a second throw.
    /// </summary>
    private bool _isThrowingGrenade;

    /// <summary>
    /// Signed yaw in degrees still to apply to the unit's transform, used up by Update at
    /// ROTATION_SPEED_DEG.
    /// </summary>
    private float _rotationLeft;
    /// <summary>
    /// Current and target chest yaw offsets in degrees, relative to the animated pose.
    /// </summary>
    private float _chestAngle;
    private float _chestTargetAngle;
    /// <summary>
    /// Current and target sideways shift of the model's local x, used when leaning out of cover.
    /// </summary>
    private float _sideOffset;
    private float _sideOffsetTarget;
    /// <summary>
    /// LateUpdate remembers what it last wrote to the chest so it can tell whether animation has
    /// since replaced the bone's pose.
    /// </summary>
    private bool _chestRotated;
    private Quaternion _chestBaseRotation = Quaternion.identity;
    private Quaternion _chestWrittenRotation = Quaternion.identity;

    public UnitBodyHuman()
    {
    }

    public VisionCone VisionCone
    {
        get { return _visionCone; }
    }

    public Transform LeftHandTransform
    {
        get { return _leftHand; }
    }

    public override Transform HeadTransform
    {
        get { return _head; }
    }

    public override Transform BodyTransform
    {
        get { return _pelvis; }
    }

    public override Vector3 ChestPosition
    {
        // Needs _chest, so it is only valid after Init.
        get { return _chest.position; }
    }

    public override Transform GetMuzzleDummyTransform()
    {
        return _muzzle;
    }

    public override Vector3 GetHeadPositionForTag()
    {
        // The head tag floats HEAD_TAG_HEIGHT above the head bone in world space.
        return _head.position + Vector3.up * HEAD_TAG_HEIGHT;
    }

    public override Vector3 GetChestPositionForTag()
    {
        return ChestPosition;
    }

    public override Vector3 GetPositionForAutoAimTag()
    {
        return ChestPosition;
    }

    // ---------------------------------------------------------------
    // Init

    public override void Init(Unit host, bool initWeapon)
    {
        // Init must run before any other member; the steps depend on each other's results.
        _unit = host;
        UnitProp prop = _unit.GetProp();

        _model = InstantiateModel(prop.Model);
        _model.name = "Model";
        _model.transform.parent = _unit.transform;
        _model.transform.localPosition = Vector3.zero;
        _model.transform.localRotation = Quaternion.identity;
        // The model's uniform scale comes from the unit's properties, e.g. Scale 1.2 scales all
        // three axes by 1.2.
        _model.transform.localScale = Vector3.one * prop.Scale;

        _animation = _model.GetComponent<Animation>();
        // A model without an Animation gets an empty one, so clip lookups and Play never see a
        // null component.
        if (_animation == null)
        {
            _animation = _model.AddComponent<Animation>();
        }
        InitAnimations(prop.Anim);

        // Bones must exist before the weapon is parented to the right hand and before hit zones
        // are put on head, chest and pelvis.
        InitBones();
        AttachHeadSet(prop.HeadSet);
        if (initWeapon)
        {
            AttachWeapon(prop.Weapon);
        }
        CreateColliders();

        Utils.SetLayerToRenderers(_model, "Enemy");
        _model.AddComponent<UnitAnimListener>().Init(_unit);

        _visionCone = new VisionCone(_unit);
    }

    private static GameObject InstantiateModel(string path)
    {
        // An empty or unknown path yields a bare empty GameObject instead of null, so callers can
        // always set its name and parent.
        GameObject prefab = string.IsNullOrEmpty(path) ? null : World.UnitModelsCache.GetModel(path) as GameObject;
        if (prefab == null)
        {
            return new GameObject();
        }
        return Object.Instantiate(prefab) as GameObject;
    }

    private void InitAnimations(string animPath)
    {
        // Every clip of the shared animation source is copied under its own state name; copying is
        // skipped when the source is this model's own component.
        if (!string.IsNullOrEmpty(animPath))
        {
            GameObject source = World.UnitModelsCache.GetModel(animPath) as GameObject;
            Animation sourceAnimation = source != null ? source.GetComponent<Animation>() : null;
            if (sourceAnimation != null && sourceAnimation != _animation)
            {
                foreach (AnimationState state in sourceAnimation)
                {
                    _animation.AddClip(state.clip, state.name);
                }
            }
        }

        // Grenade throws are allowed only when both the standing and sitting grenade clips exist
        // after copying.
        _hasGrenadeClips = _animation.GetClip("grenade_stand") != null && _animation.GetClip("grenade_sit") != null;
    }

    private void InitBones()
    {
        Transform root = _model.transform;
        float scale = _unit.GetProp().Scale;

        // Fallback positions are local to the scaled model root, so a missing head becomes a dummy
        // 1.7 above the root times the model's scale.
        _head = FindOrCreateBone(root, HEAD_BONE, new Vector3(0.0f, 1.7f, 0.0f));
        _chest = FindOrCreateBone(root, CHEST_BONE, new Vector3(0.0f, 1.35f, 0.0f));
        _pelvis = FindOrCreateBone(root, PELVIS_BONE, new Vector3(0.0f, 1.0f, 0.0f));
        _leftHand = FindOrCreateBone(root, LEFT_HAND_BONE, new Vector3(-0.3f, 1.2f, 0.3f));
        _rightHand = FindOrCreateBone(root, RIGHT_HAND_BONE, new Vector3(0.3f, 1.2f, 0.3f));
        // Until AttachWeapon finds a muzzle, shots originate at the right hand.
        _muzzle = _rightHand;
    }

    private static Transform FindOrCreateBone(Transform root, string boneName, Vector3 localPosition)
    {
        // Inactive children are searched too; the first transform with a matching name in
        // hierarchy order wins.
        foreach (Transform bone in root.GetComponentsInChildren<Transform>(true))
        {
            if (bone.name == boneName)
                return bone;
        }

        GameObject dummy = new GameObject(boneName);
        dummy.transform.parent = root;
        dummy.transform.localPosition = localPosition;
        dummy.transform.localRotation = Quaternion.identity;
        return dummy.transform;
    }

    private void AttachHeadSet(string headSetPath)
    {
        if (string.IsNullOrEmpty(headSetPath))
            return;

        GameObject headSet = InstantiateModel(headSetPath);
        headSet.name = "HeadSet";

        SkinBakerQueue bakerQueue = World.EnemiesManager != null ? World.EnemiesManager.SkinBakerQueue : null;
        // With an enemies manager present, the headset is queued for baking into the model;
        // otherwise it is handed to SkinBakerQueue.Bake at once.
        if (bakerQueue != null)
        {
            bakerQueue.Enqueue(_model, headSet);
        }
        else
        {
            SkinBakerQueue.Bake(_model, headSet);
        }
    }

    private void AttachWeapon(UnitWeaponProp weapon)
    {
        // With no weapon or no model name, _weaponModel stays null and the muzzle stays at the
        // right hand.
        if (weapon == null || string.IsNullOrEmpty(weapon.Model))
            return;

        // The cache path is the weapon's model name with ".fbx" appended.
        _weaponModel = InstantiateModel(weapon.Model + ".fbx");
        _weaponModel.name = weapon.Name;
        _weaponModel.transform.parent = _rightHand;
        _weaponModel.transform.localPosition = Vector3.zero;
        _weaponModel.transform.localRotation = Quaternion.identity;

        Transform muzzle = Utils.FindTransform(_weaponModel.transform, MUZZLE_DUMMY);
        // A weapon animation component is added only when the muzzle dummy exists and the weapon's
        // Animation has a "shoot" state.
        if (muzzle != null)
        {
            _muzzle = muzzle;
            Animation weaponAnimation = _weaponModel.GetComponent<Animation>();
            if (weaponAnimation != null && weaponAnimation["shoot"] != null)
            {
                _weaponAnimation = _weaponModel.AddComponent<UnitWeaponAnimation>();
            }
        }
        else
        {
            // Without a muzzle dummy, one is created 0.6 along the weapon's local forward axis.
            _muzzle = FindOrCreateBone(_weaponModel.transform, MUZZLE_DUMMY, new Vector3(0.0f, 0.0f, 0.6f));
        }
    }

    private void CreateColliders()
    {
        // Head is a Killed zone of radius 0.15; chest is Vital and pelvis Regular, both 0.3.
        CreateHitZone(_head.gameObject, HitTargetHuman.HitZone.Killed, HitTargetHuman.HitAnimationType.Head, 0.15f);
        HitTargetHuman chestHit = CreateHitZone(_chest.gameObject, HitTargetHuman.HitZone.Vital, HitTargetHuman.HitAnimationType.Body, 0.3f);
        CreateHitZone(_pelvis.gameObject, HitTargetHuman.HitZone.Regular, HitTargetHuman.HitAnimationType.Body, 0.3f);
        // The chest hit zone is the auto-aim target.
        AutoAimHitTarget = chestHit;
    }

    private HitTargetHuman CreateHitZone(GameObject bone, HitTargetHuman.HitZone zone, HitTargetHuman.HitAnimationType animationType, float radius)
    {
        // A bone that already has a collider keeps it and the radius is ignored; only bare bones
        // get a sphere.
        if (bone.GetComponent<Collider>() == null)
        {
            SphereCollider collider = bone.AddComponent<SphereCollider>();
            collider.radius = radius;
        }

        HitTargetHuman hitTarget = bone.GetComponent<HitTargetHuman>();
        if (hitTarget == null)
        {
            hitTarget = bone.AddComponent<HitTargetHuman>();
        }
        hitTarget.Base = _unit;
        hitTarget.Zone = zone;
        hitTarget.HitAnimation = animationType;
        // Hit zones use the body layer until OnDeath moves them to Default.
        bone.layer = UnitBody.BodyLayer;

        World.HitEffects.AttachHitEffect(bone, HitEffectsManager.EHitEffects.BLOOD);
        return hitTarget;
    }

    public override void CacheTextures()
    {
        TexturesPreloader.Preload(_model);
    }

    // ---------------------------------------------------------------
    // Animation

    public AnimationClip GetClip(string name)
    {
        // Never returns null: a missing clip is replaced by an empty clip under that name, whose
        // zero length makes Play use DEFAULT_CLIP_LENGTH.
        AnimationClip clip = _animation.GetClip(name);
        if (clip == null)
        {
            clip = new AnimationClip();
            clip.name = name;
            _animation.AddClip(clip, name);
        }
        return clip;
    }

    private string Play(string name, bool loop)
    {
        // Ensures a clip and state exist before the state is fetched.
        GetClip(name);

        AnimationState state = _animation[name];
        float length = 0.0f;
        if (state != null)
        {
            state.wrapMode = loop ? WrapMode.Loop : WrapMode.Once;
            state.time = 0.0f;
            // Duration is clip length over absolute speed, with speed floored at 0.01; a 2 s clip
            // at speed 0.5 lasts 4 s.
            length = state.length / Mathf.Max(Mathf.Abs(state.speed), 0.01f);
        }
        _animation.CrossFade(name, CROSS_FADE_TIME);

        // Looping clips are never tracked, so they never reach OnClipFinished; a new non-looping
        // clip replaces any tracked one, whose end is then not reported.
        _playingClip = loop ? null : name;
        _clipTimeLeft = length > 0.0f ? length : DEFAULT_CLIP_LENGTH;
        return name;
    }

    /// <summary>
    /// None when the unit has no navigation or no current node.
    /// </summary>
    private NavigationNode.NodeCoverType CoverType
    {
        get
        {
            UnitNavi navi = _unit.GetNavi();
            if (navi == null || navi.CurrentNode == null)
                return NavigationNode.NodeCoverType.None;
            return navi.CurrentNode.CoverType;
        }
    }

    private string HidePose
    {
        get
        {
            // All four sit cover types hide sitting; every other type, including None, hides
            // standing.
            switch (CoverType)
            {
                case NavigationNode.NodeCoverType.SitLeft:
                case NavigationNode.NodeCoverType.SitRight:
                case NavigationNode.NodeCoverType.SitStandLeft:
                case NavigationNode.NodeCoverType.SitStandRight:
                    return "sit";
                default:
                    return "stand";
            }
        }
    }

    private string ShotPose
    {
        get
        {
            // Only pure sit covers shoot sitting; SitStand covers hide low but rise to shoot.
            switch (CoverType)
            {
                case NavigationNode.NodeCoverType.SitLeft:
                case NavigationNode.NodeCoverType.SitRight:
                    return "sit";
                default:
                    return "stand";
            }
        }
    }

    private bool IsLeftCover
    {
        get
        {
            NavigationNode.NodeCoverType type = CoverType;
            // Only the three left types count as left; every other type, including None, is
            // treated as right.
            return type == NavigationNode.NodeCoverType.SitLeft ||
                   type == NavigationNode.NodeCoverType.SitStandLeft ||
                   type == NavigationNode.NodeCoverType.StandLeft;
        }
    }

    private string CoverSide
    {
        get { return IsLeftCover ? "left" : "right"; }
    }

    private bool HasCover
    {
        get { return CoverType != NavigationNode.NodeCoverType.None; }
    }

    /// <summary>
    /// Signed side step for leaning out, negative on left covers; a SitLeft node with SideStepSitL
    /// 0.5 gives -0.5, applied to the model's x in Update.
    /// </summary>
    private float SideStep
    {
        get
        {
            UnitProp prop = _unit.GetProp();
            bool isSit = ShotPose == "sit";
            if (IsLeftCover)
                return -(isSit ? prop.SideStepSitL : prop.SideStepStandL);
            return isSit ? prop.SideStepSitR : prop.SideStepStandR;
        }
    }

    public string Alert()
    {
        _sideOffsetTarget = 0.0f;
        return Play("alert", false);
    }

    public string PlayCoverAnimation()
    {
        _sideOffsetTarget = 0.0f;
        // IsSit follows the hide pose; a SitStandRight node plays "sit_cover_right".
        _unit.IsSit = HidePose == "sit";
        if (!HasCover)
            return Play("stand_aim_end", false);
        return Play(HidePose + "_cover_" + CoverSide, false);
    }

    public string PlayUncoverAnimation()
    {
        // IsSit follows the shot pose, so SitStand covers report standing while leaning out even
        // though the clip name uses the hide pose.
        _unit.IsSit = ShotPose == "sit";
        if (!HasCover)
            return Play("stand_aim_start", false);
        // The model starts sliding sideways toward the lean-out offset while the uncover clip
        // plays.
        _sideOffsetTarget = SideStep;
        return Play(HidePose + "_uncover_" + CoverSide, false);
    }

    public string PlayIdleInCoverAnimation()
    {
        _unit.IsSit = HidePose == "sit";
        if (!HasCover)
            return Play("stand_idle", false);
        return Play(HidePose + "_idle_" + CoverSide, false);
    }

    public string PlayGestureAnimation()
    {
        if (!HasCover)
            return Play("stand_gesture", false);
        return Play(HidePose + "_gesture_" + CoverSide, false);
    }

    public override string PlayShotAnimation()
    {
        // The weapon's own shot animation starts before the body clip.
        PlayWeaponShotAnimation();
        return Play(ShotPose + "_shot", false);
    }

    public override void PlayWeaponShotAnimation()
    {
        if (_weaponAnimation != null)
        {
            _weaponAnimation.Shoot();
        }
    }

    public string PlayReloadAnimation()
    {
        _sideOffsetTarget = 0.0f;
        // Without cover the hide pose is "stand", so "stand_reload" plays.
        return Play(HidePose + "_reload", false);
    }

    public bool CanPlayThrowGrenadeAnimation()
    {
        return _hasGrenadeClips && !_isThrowingGrenade;
    }

    public string PlayThrowGrenadeAnimation()
    {
        // The flag is set before Play so CanPlayThrowGrenadeAnimation refuses further throws until
        // the clip ends.
        _isThrowingGrenade = true;
        World.Instance.RegisterUnitGrenadeThrowing();
        World.CheckFirstUnitGrenadeThrowing();
        return Play(ShotPose == "sit" ? "grenade_sit" : "grenade_stand", false);
    }

    public string PlayIdleAnimation()
    {
        // The cover idle plays only when the unit is flagged in cover and its node has a cover
        // type.
        if (_unit.IsInCover && HasCover)
            return PlayIdleInCoverAnimation();

        UnitNavi navi = _unit.GetNavi();
        bool idleInsteadGuard = navi != null && navi.CurrentNode != null && navi.CurrentNode.PlayIdleInsteadGuard;
        // In war, or where the node asks for it, the unit idles standing; otherwise it plays the
        // guard idle.
        if (_unit.IsInWar || idleInsteadGuard)
            return Play("stand_idle", false);
        return Play("guard_idle", false);
    }

    public string PlayMoveAnimation(UnitNavi.MoveMode mode)
    {
        // Movement clips loop, so they are not tracked and never report completion.
        _sideOffsetTarget = 0.0f;
        switch (mode)
        {
            case UnitNavi.MoveMode.Walk: return Play("walk0", true);
            case UnitNavi.MoveMode.FastRun: return Play("run_fast", true);
            case UnitNavi.MoveMode.MoveBack: return Play("move_back", true);
            case UnitNavi.MoveMode.SquatWalk: return Play("squat_walk", true);
            // Run and any unlisted mode play "run".
            default: return Play("run", true);
        }
    }

    public string PlayStunAnimation()
    {
        _sideOffsetTarget = 0.0f;
        return Play("stunned", false);
    }

    /// <summary>
    /// The attacker hides its own model and plays the clip on the given object, tracking its
    /// length; the victim copies the clip into its own Animation and plays it.
    /// </summary>
    public void PlayMelee(GameObject animationObject, bool isAttacker, string clipName)
    {
        _sideOffsetTarget = 0.0f;
        ResetChestRotation();

        Animation source = animationObject != null ? animationObject.GetComponent<Animation>() : null;
        AnimationClip clip = source != null ? source.GetClip(clipName) : null;

        if (isAttacker)
        {
            // The attacker's body stays hidden until something calls SetVisible(true).
            SetVisible(false);
            float length = DEFAULT_CLIP_LENGTH;
            if (source != null)
            {
                source.Stop();
                source.Play(clipName);
                AnimationState state = source[clipName];
                if (state != null && state.length > 0.0f)
                    length = state.length;
            }
            // Setting the tracked clip directly lets Update report the attacker's clip end to the
            // mind like any other clip.
            _playingClip = clipName;
            _clipTimeLeft = length;
            return;
        }

        if (clip != null)
        {
            // The old melee clip is removed first so the name maps to the new clip; without a
            // clip, the previous or an empty melee clip plays.
            _animation.RemoveClip(MELEE_CLIP_NAME);
            _animation.AddClip(clip, MELEE_CLIP_NAME);
        }
        _animation.Stop();
        Play(MELEE_CLIP_NAME, false);
    }

    // ---------------------------------------------------------------
    // Rotation

    public void Rotate(float angle, bool smooth)
    {
        if (smooth)
        {
            // Smooth turns add up: two calls of 30 and 60 queue 90 degrees for Update.
            _rotationLeft += angle;
        }
        else
        {
            _unit.transform.Rotate(0.0f, angle, 0.0f);
        }
    }

    public void TurnBodyToPlayer()
    {
        // Replaces, not adds to, any pending turn with the signed angle toward the player.
        _rotationLeft = GetSignedAngle(_unit.transform.forward, GetDirectionToPlayer());
    }

    public void TurnChestToPlayer(bool smooth, int maxAngle)
    {
        float angle = GetSignedAngle(_unit.transform.forward, GetDirectionToPlayer());
        // The chest never turns past maxAngle either way; a player 70 degrees off with maxAngle 45
        // gives 45.
        _chestTargetAngle = Mathf.Clamp(angle, -maxAngle, maxAngle);
        if (!smooth)
        {
            _chestAngle = _chestTargetAngle;
        }
    }

    public void ResetChestRotation()
    {
        // The chest returns to zero gradually through Update, not at once.
        _chestTargetAngle = 0.0f;
    }

    public float GetAngleToCover()
    {
        UnitNavi navi = _unit.GetNavi();
        if (navi == null || navi.CurrentNode == null)
            return 0.0f;
        // Signed angle from the unit's facing to the cover node's facing, or 0 without a node.
        return GetSignedAngle(_unit.transform.forward, navi.CurrentNode.transform.forward);
    }

    private Vector3 GetDirectionToPlayer()
    {
        Transform player = World.PlayerControllerTransform;
        // Without a player transform, the direction is the unit's own forward, giving an angle of
        // 0.
        if (player == null)
            return _unit.transform.forward;
        return player.position - _unit.transform.position;
    }

    private static float GetSignedAngle(Vector3 from, Vector3 to)
    {
        // Only the horizontal plane counts; heights are dropped before measuring.
        from.y = 0.0f;
        to.y = 0.0f;
        // A near-zero vector has no direction, so the angle is 0.
        if (from.sqrMagnitude < 1e-6f || to.sqrMagnitude < 1e-6f)
            return 0.0f;

        from.Normalize();
        to.Normalize();
        // From (0,0,1) to (1,0,0): cross y is 1 and dot is 0, giving +90, which a yaw Rotate
        // applies as a turn to the right.
        float angle = Mathf.Atan2(Vector3.Cross(from, to).y, Vector3.Dot(from, to)) * Mathf.Rad2Deg;
        return angle;
    }

    // ---------------------------------------------------------------
    // Frame

    public override void Update(float deltaTime)
    {
        // Turns smaller than 0.01 degrees are left pending rather than applied.
        if (Mathf.Abs(_rotationLeft) > 0.01f)
        {
            // With 90 degrees left and deltaTime 0.1, the step is min(90, 36) = 36, leaving 54.
            float step = Mathf.Min(Mathf.Abs(_rotationLeft), ROTATION_SPEED_DEG * deltaTime) * Mathf.Sign(_rotationLeft);
            _unit.transform.Rotate(0.0f, step, 0.0f);
            _rotationLeft -= step;
        }

        _chestAngle = Mathf.MoveTowards(_chestAngle, _chestTargetAngle, CHEST_ROTATION_SPEED_DEG * deltaTime);

        // The model's local x is written only while it still differs from the target.
        if (!Mathf.Approximately(_sideOffset, _sideOffsetTarget))
        {
            _sideOffset = Mathf.MoveTowards(_sideOffset, _sideOffsetTarget, SIDE_STEP_SPEED * deltaTime);
            Vector3 localPosition = _model.transform.localPosition;
            localPosition.x = _sideOffset;
            _model.transform.localPosition = localPosition;
        }

        if (_playingClip != null)
        {
            _clipTimeLeft -= deltaTime;
            if (_clipTimeLeft <= 0.0f)
            {
                string finishedClip = _playingClip;
                // The clip is cleared before the callback, so a clip started by the mind inside
                // the callback stays tracked.
                _playingClip = null;
                OnClipFinished(finishedClip);
            }
        }
    }

    private void OnClipFinished(string clipName)
    {
        // Finishing either grenade clip ends the throw and allows the next one.
        if (clipName == "grenade_stand" || clipName == "grenade_sit")
        {
            _isThrowingGrenade = false;
        }

        UnitMind mind = _unit.GetMind();
        if (mind != null)
        {
            // Always reported as played forward.
            mind.OnAnimationComplete(false, clipName);
        }
    }

    /// <summary>
    /// Runs after animation has posed the chest. If the bone differs from what was written last
    /// frame, animation set a fresh pose and it becomes the new base; otherwise the stored base is
    /// restored first, so the yaw is not stacked frame after frame.
    /// </summary>
    public override void LateUpdate()
    {
        if (_chest == null)
            return;

        Quaternion current = _chest.localRotation;
        if (!_chestRotated || current != _chestWrittenRotation)
        {
            _chestBaseRotation = current;
        }

        _chest.localRotation = _chestBaseRotation;
        if (Mathf.Abs(_chestAngle) > 0.01f)
        {
            // The yaw is applied in world space around the vertical axis, on top of the animated
            // pose.
            _chest.rotation = Quaternion.AngleAxis(_chestAngle, Vector3.up) * _chest.rotation;
        }
        _chestWrittenRotation = _chest.localRotation;
        _chestRotated = true;
    }

    public override void SetVisible(bool isVisible)
    {
        if (_model == null)
            return;

        // Only renderers on active objects are switched, since inactive children are skipped in
        // this search.
        foreach (Renderer r in _model.GetComponentsInChildren<Renderer>())
        {
            r.enabled = isVisible;
        }
    }

    // ---------------------------------------------------------------
    // Death

    public override void OnDeath(HitParams hitParams)
    {
        // Clearing the tracked clip and pending turns keeps Update from reporting or rotating
        // after death.
        _playingClip = null;
        _isThrowingGrenade = false;
        _rotationLeft = 0.0f;
        _chestTargetAngle = 0.0f;
        _chestAngle = 0.0f;
        _animation.Stop();

        // Hit zones, including inactive ones, leave the body layer.
        foreach (HitTargetHuman hitTarget in _model.GetComponentsInChildren<HitTargetHuman>(true))
        {
            hitTarget.gameObject.layer = LayerMask.NameToLayer("Default");
        }

        Rigidbody closest = null;
        float minDistSqr = float.MaxValue;
        // Every active rigidbody becomes physical, and the one nearest the hit point is chosen to
        // take the impulse.
        foreach (Rigidbody body in _model.GetComponentsInChildren<Rigidbody>())
        {
            body.isKinematic = false;
            float distSqr = (body.position - hitParams.HitInfo.point).sqrMagnitude;
            if (distSqr < minDistSqr)
            {
                minDistSqr = distSqr;
                closest = body;
            }
        }

        // No impulse is applied when no rigidbody exists or the force is not positive.
        if (closest != null && hitParams.Force > 0.0f)
        {
            Vector3 direction = hitParams.HitRay.direction;
            if (hitParams.HitType == HitParams.Type.Explosion)
            {
                // For explosions the push points away from the source and upward; a source
                // directly to the left gives (1,0,0) plus (0,1,0), i.e. (1,1,0).
                direction = (closest.position - hitParams.DamageSourcePoint).normalized + Vector3.up;
            }
            closest.AddForceAtPosition(direction * hitParams.Force + hitParams.HitForceAddition, hitParams.HitInfo.point);
        }
    }

    public override void OnRemove(bool removeModel)
    {
        // Tracking stops either way; the model is destroyed only when asked.
        _playingClip = null;
        if (removeModel && _model != null)
        {
            Object.Destroy(_model);
            _model = null;
        }
    }
}
