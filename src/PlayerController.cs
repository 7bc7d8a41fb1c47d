/*
 * Drives the player character in a cover-to-cover shooter: running between PlayerPoints along a
 * path, swapping between a third-person cover view and a first-person aiming view, and handling
 * shooting, reloading, zooming, weapon swaps, knife and grenade throws, melee and bomb cut scenes,
 * damage, death and stun. Progress is tracked in two places: a bit-flag State (_state with EState
 * values), which can hold several flags at once, and a single CurrentAction. Most public requests
 * are refused unless CurrentAction is NONE. Completion callbacks from ThirdPersonPlayerModel
 * (OnModelAnimationComplete), from weapons (the WeaponActionListener methods such as
 * ZoomInFinished or DrawingOutFinished) and from the camera clear those flags and start the next
 * step. A request that needs a mode change first starts that change and queues an Action object,
 * which NextAction replays once the change finishes. Init must run before the externally called
 * UpdateImpl and LateUpdateImpl.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(SimpleInputController))]
public class PlayerController : MonoBehaviour, WeaponActionListener {

    /// <summary>
    /// Sideways distance handed to GetOffsetForMeleeKill when the failed-melee cut scene is placed.
    /// </summary>
    const float MELEE_FAIL_OFFSET = 1f;
    const float AUTO_ROTAION_SPEED = 400.0f;
    /// <summary>
    /// Angle threshold in degrees for IsPointAhead. A target 45 degrees off the cover's reversed
    /// forward counts as ahead, and one 70 degrees off does not.
    /// </summary>
    const float COVER_AHEAD_ANGLE = 60f;

    /// <summary>
    /// Only one Actions value is current at a time. Most inputs refuse to start while it is not
    /// NONE, and animation or weapon completion callbacks set it back to NONE.
    /// </summary>
    private enum Actions {
        NONE,
        ZOOM_IN,
        ZOOM_OUT,
        SWITCH_KNIFE_MODE,
        SWITCH_GRENADE_MODE,
        THROW_KNIFE,
        SWITCH_WEAPON,
        THROW_GRENADE,
        SWITCH_VIEW,
    }

    /// <summary>
    /// Each value is a distinct power of two, so several conditions can be set at once in _state,
    /// for example RELOAD together with ZOOMED. They are always cast to int before SetState,
    /// ClearState or IsInState.
    /// </summary>
    private enum EState {
        AUTOMATIC_RELOAD = 1,
        SCOPED_RELOAD = 2,
        RELOAD = 4,
        SET_COVER_CAMERA = 8,
        MOVING = 16,
        MELEE_KILL = 32,
        SWITCHING_TO_FIRST_PERSON = 64,
        SWITCHING_TO_THIRD_PERSON = 128,
        START_RUN_CAMERA_SETUP = 256,
        ZOOMED = 512,
        KNIFE_MODE = 1024,
        GRENADE_MODE = 2048,
        PLANT_BOMB_MODE = 4096,
        DETONATE_BOMB_MODE = 8192,
        THROWING_KNIFE_CAMERA_FLY = 16384,
        COVER_RUN_IN = 32768,
        COVER_IN = 65536,
        COVER_OUT = 131072,
        SHOT_FROM_COVER = 262144,
        MELEE_KILL_FAILED = 524288,
        GRENADE_THROW = 1048576,
        DEFUSE_BOMB_MODE = 2097152,
        SWITCHING_WEAPON = 4194304,
        TUTORIAL_HITTING = 8388608,
        BOMB_EXPLODED = 16777216,
        PLAYER_DEATH = 33554432,
    }

    PlayerSound _sound = null;
    public PlayerSound Sound {
        get {
            return _sound;
        }
    }

    public void Awake() {
        // Awake runs before Init, so _sound already exists when Init loads its configuration from
        // the player XML.
        _sound = new GameObject("Sound").AddComponent<PlayerSound>();
        _sound.transform.parent = transform;
    }

    /// <summary>
    /// Releases both weapon slots and clears shared HUD and player flags. Both slots are expected
    /// to have been assigned by Init.
    /// </summary>
    void OnDestroy() {
        _isLoaded = false;
        _primaryWeapon.Release();
        _secondaryWeapon.Release();
        Singleton.Player.StopUsingReactix();
        World.ShowKnifeKillButton = false;
        _pointTagsController = null;
        _sound = null;
    }

    Actions _currentActionVariable = Actions.NONE;
    Actions CurrentAction {
        get {
            return _currentActionVariable;
        }
        set {
            _currentActionVariable = value;
        }
    }

    public delegate void OnHardCurrencyChangedDelegate(int delta, int newCount);
    public static OnHardCurrencyChangedDelegate OnHardCurrencyChanged {
        private get;
        set;
    }

    public delegate void OnSoftCurrencyChangedDelegate(int delta, int newCount);
    public static OnSoftCurrencyChangedDelegate OnSoftCurrencyChanged {
        private get;
        set;
    }

    /// <summary>
    /// Set back to zero on every UpdateImpl frame while IsMoving is true. On unpaused frames
    /// deltaTime is then added to it, so it measures time spent since the player last stopped.
    /// </summary>
    float _inCoverTimeSec = 0f;
    public float GetInCoverTimeSec() {
        return _inCoverTimeSec;
    }

    public Transform MyTransform {
        get;
        private set;
    }

    public bool Moving {
        get {
            return _isMoving;
        }
    }

    PlayerPoint _currentPlayerPoint = null;
    public PlayerPoint CurrentPlayerPoint {
        get {
            return _currentPlayerPoint;
        }
        // Every assignment also makes the nav node manager recompute fire nodes for the new point,
        // so the current point has to be changed through this property and not through the field.
        private set {
            _currentPlayerPoint = value;
            World.NavNodeManager.CalcProperFireNodesForPlayerPoint();
        }
    }

    public bool InFirstPersonView {
        get {
            return _playerView.InFirstPersonView;
        }
    }

    public bool InThirdPersonView {
        get {
            return _playerView.InThirdPersonView;
        }
    }

    /// <summary>
    /// A melee kill is offered only in third-person view, outside a view switch, and with no
    /// CurrentAction in progress.
    /// </summary>
    public bool CanMakeMeleeKill() {
        return !SwitchingView && !InFirstPersonView && !HaveActiveActions();
    }

    public Transform MainCameraTransform {
        get {
            return _playerView.GetMainCameraTransform();
        }
    }

    public bool UnfetchingGrenade {
        get {
            return _thirdPersonModel.IsGrenadeUnfetching;
        }
    }

    public bool UnfetchingKnife {
        get {
            return _thirdPersonModel.IsKnifeUnfetching;
        }
    }

    public PlayerPoint FinalPoint {
        get {
            return _finishPlayerPoint;
        }
    }

    public PlayerPoint SpawnPoint {
        get {
            return _spawnPoint;
        }
    }

    public float Speed {
        get {
            return _speed;
        }
    }

    /// <summary>
    /// Waypoints still to be visited after the current leg. MoveByPath fills it and OnFinishMoving
    /// dequeues from it and sets it to null at the end of a path.
    /// </summary>
    Queue<PlayerPoint> _pathPoints = new Queue<PlayerPoint>();
    PlayerPoint _destPlayerPoint = null;
    PlayerPoint _finishPlayerPoint = null;
    Rotator _rotator = null;
    /// <summary>
    /// Run speed loaded from the "speed" entry of the player XML. MoveTo passes it to LinearMover,
    /// and CalculateMovingTime divides distances by it.
    /// </summary>
    public float _speed = 0;
    Weapon _activeWeapon = null;
    Weapon _primaryWeapon = null;
    Weapon _secondaryWeapon = null;

    /// <summary>
    /// Computed once per path in MoveByPath from the final point. It selects a front approach
    /// (COVER_RUN_IN and the cover camera) or a side approach with its own run-in distance.
    /// </summary>
    bool _isDestPlayerPointAhead = false;
    /// <summary>
    /// Set by FindPathAndMoveTo and cleared by OnFinishMoving. Combined with IsMoving it forms
    /// IsInStealthState.
    /// </summary>
    bool _isWayToCoverSafe = false;

    FirstPersonPlayer _firstPersonModel = null;
    ThirdPersonPlayerModel _thirdPersonModel = null;

    /// <summary>
    /// The model that is currently visible, either _firstPersonModel or _thirdPersonModel. Only
    /// SwitchModelTo changes it, by hiding the old model and showing the new one.
    /// </summary>
    PlayerModel _playerModel = null;

    /// <summary>
    /// Created by InitPlayerCollider as a child of the third-person transform at the model's head.
    /// Camera orbiting and the knife or grenade camera use its position as a pivot.
    /// </summary>
    Transform _headTransform = null;

    PlayerView _playerView = new PlayerView();
    LinearMover _mover = null;
    /// <summary>
    /// Compared in UpdateMovement against a squared distance, so the configured value is in squared
    /// units. A value of 4 triggers the run-in within 2 units of the final point.
    /// </summary>
    float _sideCoverRunInDistance = 0f;
    float _frontCoverRunInDistance = 0f;
    /// <summary>
    /// Set to true by SwitchView and cleared when the player drags on both axes in third-person
    /// view. SwitchCameraToFirstView restores the saved camera only if this is still true and a
    /// reload is under way.
    /// </summary>
    bool _restoreCameraTransform = false;
    bool _hasReachablePoints = false;
    bool _isMoving = false;
    bool _isShooting = false;

    Transform _thirdPersonTransform = null;

    bool _isLoaded = false;
    /// <summary>
    /// Set in Init to 15% and 30% of HP right after RestoreHP. With 200 HP the critical threshold
    /// is 30 and the low threshold is 60.
    /// </summary>
    float _criticalHp = 0;
    float _lowHp = 0;

    HitEffectCameraBehaviour _hitEffect = null;

    /// <summary>
    /// Set by Die and OnMissionTimeIsOver, and cleared by Revive. While it is true, Die cannot run
    /// again and ScopedZoomInFinished leaves the FOV unchanged.
    /// </summary>
    bool _wasDeathCutScenePlayed = false;
    PlayerPointsTags _pointTagsController = null;
    public PlayerPointsTags PointTagsController {
        get {
            return _pointTagsController;
        }
    }

    /// <summary>
    /// Set by MeleeKillFailed so that, once the fail cut scene ends, UpdateMovement can point the
    /// first-person camera at that enemy. It is cleared right after.
    /// </summary>
    Unit _enemyForMeleeKill = null;

    #region Player Stun Update
    bool _isPlayerStunned = false;
    float _playerStunTimeSec = 0f;
    /// <summary>
    /// Length of the stun clip, measured in InitSounds. It scales the total stun time and sets the
    /// length of the final volume fade.
    /// </summary>
    float _stunSoundDurationSec = 0f;
    AudioClip _stunSound = null;
    public bool IsPlayerStunned {
        get {
            return _isPlayerStunned;
        }
    }
    #endregion

    /// <summary>
    /// Deferred requests waiting for a mode change, such as leaving knife mode or switching view,
    /// to finish. NextAction runs them one at a time, in order.
    /// </summary>
    Queue<Action> _actions = new Queue<Action>();
    public bool HasActionsInQuery {
        get {
            return _actions.Count > 0;
        }
    }

    PlayerPoint _spawnPoint = null;
    /// <summary>
    /// Type of the most recently queued Action. AddAction uses it to drop an immediate repeat.
    /// </summary>
    System.Type _lastAddedActionType;

    State _state = new State("PlayerController");

    // Movement.
    bool _destPlayerPointAtBack;

    /// <summary>
    /// Facing saved before a knife or grenade throw turns the model toward the target. Once the
    /// throw is released, a Rotator turns the model back to it.
    /// </summary>
    Quaternion _prevThirdPersonModelRotation = Quaternion.identity;

    public Transform GetHeadTransform() {
        return _headTransform;
    }

    /// <summary>
    /// Read at every spawn from the forward of the object tagged "GlobalForward". SpawnInPoint
    /// therefore expects such an object to exist in the scene.
    /// </summary>
    public Vector3 GlobalForward {
        get;
        private set;
    }

    public bool MeleeKillInProgress {
        get {
            return _state.IsInState((int)EState.MELEE_KILL);
        }
    }

    public bool MeleeFailInProgress {
        get {
            return _state.IsInState((int)EState.MELEE_KILL_FAILED);
        }
    }

    public bool PlantingBombInProgress {
        get {
            return _state.IsInState((int)EState.PLANT_BOMB_MODE);
        }
    }

    public bool DetonateBombInProgress {
        get {
            return _state.IsInState((int)EState.DETONATE_BOMB_MODE);
        }
    }

    public bool DefuseBombInPregress {
        get {
            return _state.IsInState((int)EState.DEFUSE_BOMB_MODE);
        }
    }

    public bool BombExplosed {
        get {
            return _state.IsInState((int)EState.BOMB_EXPLODED);
        }
    }

    public bool PlayerDeathProgress {
        get {
            return _state.IsInState((int)EState.PLAYER_DEATH);
        }
    }

    public Weapon InactiveWeapon {
        get {
            // Whichever slot is not active. When the active weapon is neither slot, this returns
            // the primary.
            return _activeWeapon == _primaryWeapon ? _secondaryWeapon : _primaryWeapon;
        }
    }

    public Weapon ActiveWeapon {
        get {
            return _activeWeapon;
        }
    }

    public int Front {
        get {
            // Returns 0 when there is no current point. While moving it reports the Front value of
            // the final path point, not the point being left.
            if (CurrentPlayerPoint == null)
                return 0;
            return _isMoving ? _finishPlayerPoint.Front : _currentPlayerPoint.Front;
        }
    }

    public bool IsInCover() {
        // True when idle in the third-person view, which is the pose TryToShotPlayer treats as
        // protected unless the hit is flagged damageInCover.
        return !_isMoving && InThirdPersonView;
    }

    public bool IsWayToCoverSafe() {
        return _isWayToCoverSafe;
    }

    public bool IsInStealthState() {
        return IsMoving && _isWayToCoverSafe;
    }

    #region Actions queue
    void ClearActionQueue() {
        _actions.Clear();
        _lastAddedActionType = null;
    }

    /// <summary>
    /// Skips an action only when its type matches the type added just before it. Two
    /// SwitchWeaponAction requests in a row queue one, but Zoom, Switch, Zoom queues all three.
    /// Clearing the queue or dequeuing resets the check.
    /// </summary>
    void AddAction(Action action) {
        var type = action.GetType();
        if (type != _lastAddedActionType) {
            _actions.Enqueue(action);
            _lastAddedActionType = type;
        }
    }

    /// <summary>
    /// Runs the oldest queued action, if there is one. It is called from the UNFETCH_KNIFE,
    /// UNFETCH_GRENADE and COVER_IN completions and from MoveByPathAction. Resetting the last type
    /// afterwards lets the running action queue another action of its own type.
    /// </summary>
    void NextAction() {
        if (_actions.Count == 0)
            return;

        var action = _actions.Dequeue();
        if (action != null)
            action.Execute();
        _lastAddedActionType = null;
    }

    void OnActionCompleted(Action action) {
        NextAction();
    }
    #endregion

    /// <summary>
    /// A non-default objective picks only sniper points in sniper missions and only spawn points
    /// otherwise. The default objective draws from both lists combined.
    /// </summary>
    PlayerPoint GetSpawnPoint()
    {
        List<PlayerPoint> pointsList = null;

        if (!Singleton.ObjectiveManager.IsObjectiveDefault) {
            if (Singleton.MissionManager.ActiveMission.IsSniper())
                pointsList = World.PlayerPointsController.GetSniperPoints();
            else
                pointsList = World.PlayerPointsController.GetSpawnPoints();
        }
        else {
            pointsList = World.PlayerPointsController.GetSniperPoints();
            pointsList.AddRange(World.PlayerPointsController.GetSpawnPoints());
        }
        
        // The int overload of Random.Range excludes its upper bound, so the index falls between 0
        // and Count - 1.
        PlayerPoint randomPoint = pointsList[UnityEngine.Random.Range(0, pointsList.Count)];
        return randomPoint;
    }

    public void Spawn() {
        PlayerPoint spawnPoint = GetSpawnPoint();
        SpawnInPoint(spawnPoint);
    }

    /// <summary>
    /// Casts a ray from the main camera toward objectPos and returns true only if the first
    /// collider hit has a HitTarget component. Level geometry on the "Location" layer in front of
    /// the target therefore makes it return false.
    /// </summary>
    public bool CanSeeEnemy(Vector3 objectPos) {
        Vector3 camPosition = _playerView.GetMainCameraTransform().position;

        Vector3 camDirection = Vector3.Normalize(objectPos - camPosition);

        RaycastHit hit_;
        var ray = new Ray();

        ray.direction = camDirection;
        ray.origin = camPosition;

        // The mask has two bits set, the unit body layer and the "Location" layer. If those were
        // layers 8 and 9, the mask would be 256 | 512 = 768.
        int cameraMask = 1 << UnitBody.BodyLayer;
        cameraMask |= 1 << LayerMask.NameToLayer("Location");

        if (Physics.Raycast(ray, out hit_, float.PositiveInfinity, cameraMask)) {
            var target = hit_.collider.GetComponent<HitTarget>();
            if (target != null) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Set as the third-person model's OnAnimationComplete in Init. Each case finishes the step its
    /// animation belonged to and, where needed, starts the next one.
    /// </summary>
    private void OnModelAnimationComplete(ThirdPersonPlayerModel.EAnimation animation) {
        switch (animation) {
            case ThirdPersonPlayerModel.EAnimation.TURN:
                // Reached when the turn that MoveByPath starts for a destination behind the player
                // finishes, and continues into the run.
                OnSideMoveInitCameraFinised();
                break;
            case ThirdPersonPlayerModel.EAnimation.SWITCH_WEAPON:
                CurrentAction = Actions.NONE;
                break;
            case ThirdPersonPlayerModel.EAnimation.THROW_GRENADE:
                // The throw is over. The camera then moves forward under
                // THROWING_KNIFE_CAMERA_FLY, which OnMainCameraMoveFinished clears, while the
                // Rotator turns the model back to the facing saved before the throw.
                _state.ClearState((int)EState.GRENADE_THROW);
                CurrentAction = Actions.NONE;
                World.ShowGrenadeKillButton = false;
                World.HUD.SetThirdPersonCursorVisible(true);

                _state.SetState((int)EState.THROWING_KNIFE_CAMERA_FLY);
                _playerView.MoveMainCameraForward(1.5f);
                _rotator = new Rotator(_thirdPersonTransform, _thirdPersonTransform.rotation, _prevThirdPersonModelRotation, 1.0f);
                break;
            case ThirdPersonPlayerModel.EAnimation.FETCH_GRENADE:
                // The grenade is now in hand. When the current grenade ID is "0", it is thrown
                // straight away through the ThrowGrenade branch that aims along the camera and
                // does not use the unit argument.
                _state.SetState((int)EState.GRENADE_MODE);
                CurrentAction = Actions.NONE;

                if (Singleton.Player.CurrentGrenade.ID == "0") {
                    ThrowGrenade(null);
                }
                break;
            case ThirdPersonPlayerModel.EAnimation.UNFETCH_GRENADE:
                CurrentAction = Actions.NONE;
                // Grenade mode is left first, so a queued request such as SwitchViewAction finds
                // the player out of that mode when NextAction runs it.
                _state.ClearState((int)EState.GRENADE_MODE);
                World.ShowGrenadeKillButton = false;
                NextAction();
                break;
            case ThirdPersonPlayerModel.EAnimation.FETCH_KNIFE:
                _state.SetState((int)EState.KNIFE_MODE);
                CurrentAction = Actions.NONE;
                break;
            case ThirdPersonPlayerModel.EAnimation.UNFETCH_KNIFE:
                CurrentAction = Actions.NONE;
                // Knife mode is cleared before NextAction, so a queued action like
                // SwitchWeaponAction passes its KNIFE_MODE check.
                _state.ClearState((int)EState.KNIFE_MODE);
                World.ShowKnifeKillButton = false;
                NextAction();
                break;
            case ThirdPersonPlayerModel.EAnimation.THROW_KNIFE_RELEASED:
                _rotator = new Rotator(_thirdPersonTransform, _thirdPersonTransform.rotation, _prevThirdPersonModelRotation, 1.0f);
                break;
            case ThirdPersonPlayerModel.EAnimation.THROW_KNIFE:
                _playerView.MoveMainCameraForward(1.5f);
                CurrentAction = Actions.NONE;
                _state.ClearState((int)EState.KNIFE_MODE);
                World.ShowKnifeKillButton = false;
                _state.SetState((int)EState.THROWING_KNIFE_CAMERA_FLY);
                break;
            // A front approach has settled into the cover, and the cover idle for the current
            // point's type takes over.
            case ThirdPersonPlayerModel.EAnimation.COVER_RUN_IN:
                _state.ClearState((int)EState.COVER_RUN_IN);
                _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, GetCurrentCoverAnimationType(), false);
                break;
            case ThirdPersonPlayerModel.EAnimation.COVER_SIDE_RUN_IN:
            case ThirdPersonPlayerModel.EAnimation.COVER_SIDE_RUN_IN_SAME_TYPE:
                _state.ClearState((int)EState.COVER_RUN_IN);
                // Side approaches finish by snapping the model to face opposite the final point's
                // rotation, the same facing SpawnInPoint gives.
                _thirdPersonTransform.rotation = _finishPlayerPoint.transform.rotation * Quaternion.Euler(0f, 180f, 0f);
                _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, GetCurrentCoverAnimationType(), false);
                break;
            case ThirdPersonPlayerModel.EAnimation.COVER_RUN_OUT:
                // The run-out animation of a front approach finished. This ends the camera setup
                // and starts the actual LinearMover leg toward _destPlayerPoint.
                _state.ClearState((int)EState.START_RUN_CAMERA_SETUP);
                _playerView.OnStartRunCameraSetupFinished();
                MoveTo(_destPlayerPoint, _isDestPlayerPointAhead);
                break;
            case ThirdPersonPlayerModel.EAnimation.COVER_OUT:
                // Completes a third-to-first switch that SwitchView started. While the
                // timer-expired cut scene is running, the camera stays in third person.
                CurrentAction = Actions.NONE;
                _state.ClearState((int)EState.COVER_OUT);
                if (_thirdPersonModel.IsCutSceneInProgress(PlayerModel.CutSceneType.TimerExpired)) {
                    break;
                }
                SwitchCameraToFirstView();
                _firstPersonModel.PlayDrawAnimation();

                // Hack: Player's animation latency can make player in reload state.
                if (_state.IsInState((int)EState.RELOAD))
                    StartReload();

                // Resumes a fire request that StartShooting made from cover. A held touch, or a
                // minigun, continues firing; otherwise a single Shot fires.
                if (_state.IsInState((int)EState.SHOT_FROM_COVER)) {
                    if (_isShooting || _activeWeapon.Type == Weapon.EType.MINIGUN)
                        _activeWeapon.StartShooting();
                    else
                        _activeWeapon.Shot();
                    _activeWeapon.ShowTrajectory();
                    _state.ClearState((int)EState.SHOT_FROM_COVER);
                }
                break;
            case ThirdPersonPlayerModel.EAnimation.COVER_IN:
                // Completes a first-to-third switch. A pending automatic reload goes through
                // Reload, a manual one restarts its cover reload animation, and only then does the
                // queue advance.
                _state.ClearState((int)EState.COVER_IN);
                CurrentAction = Actions.NONE;
                if (_state.IsInState((int)EState.AUTOMATIC_RELOAD))
                    Reload();
                else if (_state.IsInState((int)EState.RELOAD))
                    StartReload();
                else _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, GetCurrentCoverAnimationType(), false);
                NextAction();
                break;
        }
    }

    /// <summary>
    /// A null point is ignored. Places the player at the point, refreshes reachable points, and
    /// turns the model 180 degrees from the point's rotation, the reversed forward that
    /// IsPointAhead measures from.
    /// </summary>
    public void SpawnInPoint(PlayerPoint point) {
        if (null == point)
            return;

        _spawnPoint = point;
        CurrentPlayerPoint = point;
        MyTransform.position = point.transform.position;
        RecalcReachablePoints(point);

        // Must set idle animation for correct torso rotation.
        _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, GetCurrentCoverAnimationType(), false);
        _thirdPersonTransform.rotation = CurrentPlayerPoint.transform.rotation;
        _thirdPersonTransform.Rotate(0f, 180f, 0f);
        _playerView.OnPlayerSpawn();
        var globalForward = GameObject.FindGameObjectWithTag("GlobalForward");
        GlobalForward = globalForward.transform.forward;
    }

    /// <summary>
    /// Refused while a move or melee kill is running, during a knife or grenade mode switch, or for
    /// an empty path. Any reload is stopped before the run starts.
    /// </summary>
    private void MoveByPath(List<PlayerPoint> pathPoints) {

        if (_state.IsInState((int)EState.MOVING) || _state.IsInState((int)EState.MELEE_KILL))
            return;

        if ((CurrentAction == Actions.THROW_KNIFE || CurrentAction == Actions.SWITCH_KNIFE_MODE || CurrentAction == Actions.SWITCH_GRENADE_MODE))
            return;

        if (pathPoints == null || pathPoints.Count == 0)
            return;

        // Stop reloading.
        if (_state.IsInState((int)EState.RELOAD) || _state.IsInState((int)EState.AUTOMATIC_RELOAD))
            StopReloading(true);

        _pathPoints = new Queue<PlayerPoint>();
        foreach (var point in pathPoints) {
            _pathPoints.Enqueue(point);
        }

        // The path may begin with the current point. With path [A, B, C] and current A, the first
        // leg goes to B and [C] remains. A one-point path [A] keeps A as the destination.
        PlayerPoint dest = _pathPoints.Dequeue();
        if (CurrentPlayerPoint == dest && _pathPoints.Count > 0) {
            dest = _pathPoints.Dequeue();
        }
        _destPlayerPoint = dest;

        // The final path point, not the next leg, decides the approach style and is where the
        // player ends up.
        _finishPlayerPoint = pathPoints[pathPoints.Count - 1];

        // Before we start moving, turn him to running direction.
        _isDestPlayerPointAhead = IsPointAhead(_finishPlayerPoint);

        // Side or rear approach. The camera is set up first, and OnSideMoveInitCameraFinised
        // starts the run once the camera reports back.
        if (!_isDestPlayerPointAhead) {
            // Jut started to move in new PlayerPoint. Let's find out if player started to run to direction where
            // we have to turn, so start turning.

            // Calc Forvard rotation.
            var currentPointV = CurrentPlayerPoint.transform.position;
            var destPointV = _finishPlayerPoint.transform.position;
            var p1 = CurrentPlayerPoint.transform.forward;

            var p2 = destPointV - currentPointV;
            // Sign of a 2D cross product in the XZ plane between the point's forward and the
            // direction to the final point. With forward (0,0,1) and the target at offset (1,0,0),
            // dot = 0*0 - 1*1 = -1.
            float dot = p1.x * p2.z - p1.z * p2.x;
            // The destination counts as behind when the side it lies on disagrees with the cover
            // side. A right cover with dot < 0, or any non-right cover with dot > 0, plays the
            // TURN animation first.
            _destPlayerPointAtBack = (IsRightCover() && (dot < 0)) || (!IsRightCover() && (dot > 0));
            if (_destPlayerPointAtBack) {
                _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.TURN, GetCurrentCoverAnimationType(), false);
            }
            _playerView.OnMoveDestPointNotAhead(OnSideMoveInitCameraFinised);
        }
        else {
            // LookAt computes the run facing. The Rotator then blends from the cover facing (the
            // point rotated 180 degrees) to that facing.
            _thirdPersonTransform.LookAt(_destPlayerPoint.transform.position);
            _rotator = new Rotator(_thirdPersonTransform, CurrentPlayerPoint.transform.rotation * Quaternion.Euler(0, 180, 0), _thirdPersonTransform.rotation, 0.4f);

            _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.COVER_RUN_OUT, GetCurrentCoverAnimationType(), false);
            _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.RUN, GetCurrentCoverAnimationType(), true);

            // (-f.z, 0, f.x) is the forward turned 90 degrees in the ground plane. With forward
            // (0,0,1) a right cover gives the offset (-2.1, 0, 0) and a left cover gives (2.1, 0,
            // 0), and the mover steps the player out to that spot before the run-out.
            var rightMul = IsRightCover() ? 1.0f : -1.0f;
            var forwCurr = CurrentPlayerPoint.transform.forward;
            Vector3 rightPosOffs = new Vector3(-forwCurr.z, 0, forwCurr.x) * rightMul * 2.1f;
            _mover = new LinearMover(MyTransform.position + rightPosOffs, 3.5f, MyTransform);

            _playerView.OnMoveDestPointAhead(rightPosOffs);
        }
        // While START_RUN_CAMERA_SETUP is set, IsMoving is true, which blocks shooting, zooming
        // and other moves until the run begins.
        _state.SetState((int)EState.START_RUN_CAMERA_SETUP);
    }

    /// <summary>
    /// Called both by the camera callback passed in MoveByPath and by the TURN completion. It faces
    /// the model toward the next leg and starts the run.
    /// </summary>
    void OnSideMoveInitCameraFinised() {
        _playerView.OnSideMoveInitCameraFinised();
        _thirdPersonTransform.LookAt(_destPlayerPoint.transform.position);
        _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.RUN, GetCurrentCoverAnimationType(), false);
        MoveTo(_destPlayerPoint, false);
        _state.ClearState((int)EState.START_RUN_CAMERA_SETUP);
    }

    /// <summary>
    /// True while any zoom, move, cover run-in, melee kill or reload is under way. Shot, Zoom,
    /// Reload and other actions use it as a shared blocker.
    /// </summary>
    private bool InActionBlockingState {
        get {
            return _activeWeapon.IsZooming || _state.IsInState((int)EState.MOVING) ||
                _state.IsInState((int)EState.COVER_RUN_IN) || _state.IsInState((int)EState.MELEE_KILL) ||
                    _activeWeapon.IsReloading || _state.IsInState((int)EState.RELOAD);
        }
    }

    public bool InZoomingState {
        get {
            return _activeWeapon.IsZooming;
        }
    }

    private void SwitchCameraToFirstView() {
        World.HUD.SwitchCoverButton(false);
        World.HUD.SetThirdPersonCursorVisible(false);
        SwitchModelTo(_firstPersonModel);
        _playerView.OnSwitchCameraToFirstView(_thirdPersonTransform);

        // The camera transform saved earlier is restored only when entering first person for a
        // reload and the player has not dragged the camera since SwitchView.
        bool restore = _state.IsInState((int)EState.AUTOMATIC_RELOAD) || _state.IsInState((int)EState.RELOAD);
        if (restore && _restoreCameraTransform) {
            _playerView.RestoreCameraTransform();
        }

        if (_activeWeapon != null && _activeWeapon.IsLaserScope) {
            World.HUD.ShowRedDotCursor();
        }
    }

    /// <summary>
    /// Uses _headTransform, so InitPlayerCollider has to run before the first call, as it does in
    /// Init.
    /// </summary>
    private void SwitchCameraToThirdView() {
        World.HUD.SwitchCoverButton(true);
        World.HUD.SetThirdPersonCursorVisible(true);
        SwitchModelTo(_thirdPersonModel);
        _playerView.OnSwitchCameraToThirdView(_headTransform.position);

        if (_activeWeapon != null) {
            World.HUD.HideRedDotCursor();
        }
    }

    /// <summary>
    /// _playerModel must already be set. Init sets it to the first-person model before its first
    /// switch, so that switch hides that model.
    /// </summary>
    private void SwitchModelTo(PlayerModel model) {
        _playerModel.Hide();
        _playerModel = model;
        _playerModel.Show();
    }

    /// <summary>
    /// Both weapons come from the shared player data, are reset, loaded and set to report to this
    /// controller. The primary starts active. Only the primary is bound to the first-person model,
    /// while the third-person model holds both.
    /// </summary>
    private void InitPlayerWeapon() {
        _primaryWeapon = Singleton.Player.PrimaryWeapon;
        _secondaryWeapon = Singleton.Player.SecondaryWeapon;

        _primaryWeapon.Reset();
        _secondaryWeapon.Reset();

        _primaryWeapon.LoadResources();
        _primaryWeapon.LoadLowDetailModel();
        _primaryWeapon.ActionListener = this;

        _secondaryWeapon.LoadResources();
        _secondaryWeapon.LoadLowDetailModel();
        _secondaryWeapon.ActionListener = this;

        _activeWeapon = _primaryWeapon;
        _primaryWeapon.Hide(Weapon.View.FIRST_PERSON);
        _secondaryWeapon.Hide(Weapon.View.FIRST_PERSON);

        _firstPersonModel.BindWeapon(_primaryWeapon);
        _thirdPersonModel.SetPrimaryWeapon(_primaryWeapon);
        _thirdPersonModel.SetSecondaryWeapon(_secondaryWeapon);

        SwitchCameraToThirdView();
    }

    /// <summary>
    /// If the stun clip fails to load, its duration stays 0, so StartStun computes a stun time of 0
    /// and UpdateStun ends the stun on the next frame.
    /// </summary>
    void InitSounds() {
        // Load final Sound for Killing Spree Stun.
        _stunSound = Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Weapons/flashbang_tinnitus_rev1_1.wav") as AudioClip;
        if (_stunSound != null) {
            _stunSoundDurationSec = _stunSound.length;
        }
    }

    /// <summary>
    /// Order matters here. The first-person model is bound to the camera created by
    /// _playerView.Init. _playerModel starts as the first-person model so that
    /// SwitchCameraToThirdView can hide it. InitPlayerCollider creates the head transform that
    /// SwitchCameraToThirdView uses. RestoreHP runs before the HP thresholds are derived.
    /// </summary>
    public void Init() {

        _pointTagsController = FindObjectOfType(typeof(PlayerPointsTags)) as PlayerPointsTags;
        MyTransform = transform;

        _playerView.Init();

        _firstPersonModel = new FirstPersonPlayer();
        _firstPersonModel.Load();
        _firstPersonModel.BindTo(_playerView.GetMainCameraTransform());

        var thirdPersonController = new GameObject("thirdPersonController");
        thirdPersonController.transform.parent = MyTransform;

        _thirdPersonModel = new ThirdPersonPlayerModel();
        _thirdPersonModel.OnAnimationComplete = OnModelAnimationComplete;
        _thirdPersonModel.Load();
        _thirdPersonTransform = thirdPersonController.transform;
        _thirdPersonTransform.localPosition = Vector3.zero;

        _thirdPersonModel.BindTo(_thirdPersonTransform);

        _playerModel = _firstPersonModel;

        Singleton.Player.RestoreHP();

        InitPlayerCollider();
        SwitchCameraToThirdView();

        InitPlayerWeapon();
        InitSounds();

        XmlDocument xmlDocument = Utils.LoadXMLConfigFromAssetBundleAsXML("Player");

        XmlNode playerSoundsNode = XmlHelper.FindTag(xmlDocument, "player/playerSounds");
        _sound.LoadFrom(playerSoundsNode);
        _sound.Init();

        // From here on, SetPrimaryWeapon and SetSecondaryWeapon load and bind a new weapon instead
        // of only storing it.
        _isLoaded = true;

        // The thresholds are fixed fractions of the HP value present at Init, for example 15 and
        // 30 when HP is 100.
        _criticalHp = Singleton.Player.HP / 100.0f * 15.0f;
        _lowHp = Singleton.Player.HP / 100.0f * 30.0f;

        XmlNode playerStateNode = XmlHelper.FindTag(xmlDocument, "player/playerStats");

        _sideCoverRunInDistance = XmlHelper.GetFloatAttribute(XmlHelper.FindTag(playerStateNode, "sideCoverRunDistance"), "value");
        _frontCoverRunInDistance = XmlHelper.GetFloatAttribute(XmlHelper.FindTag(playerStateNode, "frontCoverRunDistance"), "value");
        _thirdPersonModel.AlternativeIdleDelay = XmlHelper.GetFloatAttribute(XmlHelper.FindTag(playerStateNode, "alternativeIdleDelay"), "value");

        if (Singleton.MissionManager.ActiveMission.IsSniper()) {
            _thirdPersonModel.SetAlternativeIdleAnimation(ThirdPersonPlayerModel.EAnimation.IDLE_ALT_SNIPER);
        }
        else {
            _thirdPersonModel.SetAlternativeIdleAnimation(ThirdPersonPlayerModel.EAnimation.IDLE_ALT);
        }

        _speed = XmlHelper.GetFloatAttribute(XmlHelper.FindTag(playerStateNode, "speed"), "value");

        if (Singleton.Quality.ChromaticAberrations) {
            CreateHitEffect();
        }

        CreateCollisionPlane();

    }

    private void CreateCollisionPlane() {
    }

    /// <summary>
    /// Created only under the ChromaticAberrations quality setting. ReceiveDamage checks the same
    /// setting before calling _hitEffect.
    /// </summary>
    private void CreateHitEffect() {
        var go = new GameObject("HitEffect");
        _hitEffect = go.AddComponent<HitEffectCameraBehaviour>();
    }

    /// <summary>
    /// Adds up the travel time of each segment until the running total reaches time, and returns
    /// the index of that segment. The last segment is never counted. With four points and segment
    /// times 2 and 3, time 4 returns 1 and time 6 returns -1.
    /// </summary>
    private int GetCurrentPlayerPoint(List<PlayerPoint> points, float time, out float timeInCurrentPoint) {
        float timePassed = 0.0f;
        timeInCurrentPoint = 0.0f;

        for (int i = 0; i < points.Count - 2; ++i) { // way to last point is precalcucated
            float currentTime = CalculateMovingTime(points[i].transform.position, points[i + 1].transform.position);
            timePassed += currentTime;
            if (timePassed >= time) {
                timePassed -= currentTime;
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Distance divided by _speed: 10 units at speed 5 take 2 seconds.
    /// </summary>
    private float CalculateMovingTime(Vector3 startPos, Vector3 destPos) {
        float distanceBetweenPoints = (destPos - startPos).magnitude;

        return distanceBetweenPoints / _speed;
    }

    /// <summary>
    /// Refreshes reachable points, stops Reactix use, and cancels any zoom restore pending on the
    /// active weapon.
    /// </summary>
    public void Reset() {
        RecalcReachablePoints();
        Singleton.Player.StopUsingReactix();
        _activeWeapon.RestoreZoomAfterReloading = false;
        World.ShowKnifeKillButton = false;
    }

    public void RecalcReachablePoints() {
        RecalcReachablePoints(CurrentPlayerPoint);
    }

    /// <summary>
    /// A null point is ignored. Otherwise the reachable set is recomputed, the point tags are
    /// refreshed, and the result is cached in _hasReachablePoints.
    /// </summary>
    public void RecalcReachablePoints(PlayerPoint point) {
        if (point == null)
            return;

        World.PlayerPointsController.CalcReachablePoints(point);

        _pointTagsController.ShowReacheableTags();

        _hasReachablePoints = World.PlayerPointsController.HasReachablePoints();
    }

    public void OnKillEnemy() {
        RecalcReachablePoints();
    }

    public bool IsPointTypeAttack(PlayerPoint point) {
        return point != null && point.Type == PlayerPoint.EType.Attack;
    }

    /// <summary>
    /// A point with ForceRunAnimation is ahead exactly when its run animation type is Forward.
    /// Otherwise the angle is measured between the current point's reversed forward and the vector
    /// from the player to the point, and must be below COVER_AHEAD_ANGLE.
    /// </summary>
    public bool IsPointAhead(PlayerPoint point) {
        if (CurrentPlayerPoint == null || point == null)
            return false;

        if (point != null && point.ForceRunAnimation) {
            return point.RunAnimationType == PlayerPoint.EAnimationType.Forward;
        }

        float angle = Vector3.Angle(-CurrentPlayerPoint.transform.forward, (point.transform.position - MyTransform.position));
        return angle < COVER_AHEAD_ANGLE;
    }

    /// <summary>
    /// The center variants of sitting cover also count as left or right. With no current point both
    /// IsLeftCover and IsRightCover return false.
    /// </summary>
    public bool IsLeftCover() {
        if (CurrentPlayerPoint == null)
            return false;
        return CurrentPlayerPoint.CoverType == PlayerPoint.ECoverType.Sitting_left || CurrentPlayerPoint.CoverType == PlayerPoint.ECoverType.Standing_left || CurrentPlayerPoint.CoverType == PlayerPoint.ECoverType.Sitting_left_center;
    }

    public bool IsRightCover() {
        if (CurrentPlayerPoint == null)
            return false;
        return CurrentPlayerPoint.CoverType == PlayerPoint.ECoverType.Sitting_right || CurrentPlayerPoint.CoverType == PlayerPoint.ECoverType.Standing_right || CurrentPlayerPoint.CoverType == PlayerPoint.ECoverType.Sitting_right_center;
    }

    public bool CanShoot() {
        return InFirstPersonView;
    }

    public bool IsInKnifeModeOrFetchingOrUnfetching() {
        return IsInKnifeMode || UnfetchingKnife || _thirdPersonModel.IsKnifeFetching;
    }

    public void RotateCameraAroundPlayer(float deltaX, float deltaY, bool affectCamera) {
        // Orbiting is ignored while running, during any CurrentAction, and while the knife or
        // grenade camera is flying.
        if (_isMoving || CurrentAction != Actions.NONE || _state.IsInState((int)EState.THROWING_KNIFE_CAMERA_FLY))
            return;

        _playerView.RotateCameraAroundPlayer(deltaX, deltaY, affectCamera, _headTransform.position);
    }

    /// <summary>
    /// Started by name through Invoke in ZoomIn and cancelled by name in ZoomOut. The method name
    /// and those strings must stay the same.
    /// </summary>
    private void ScopedZoomInFinished() {
        if (!_wasDeathCutScenePlayed)
            _playerView.SetMainCameraFOV(_activeWeapon.ZoomedFov);
    }

    public void OnUseMedKit() {
        _sound.StopCriticalHpSound();
        _sound.StopLowHpSound();
    }

    public void PauseSounds() {
        _sound.StopRunSound();
        _sound.StopLowHpSound();
        _sound.StopCriticalHpSound();
        var mission = Singleton.MissionManager.ActiveMission;
        string[] introSoundIds = mission.SoundIntro;
        var globalSound = Singleton.GlobalSound;
        if (globalSound.IsSoundsPlaying(introSoundIds)) {
            globalSound.SetPause(true);
        }
        Singleton.Sound.Stop(_stunSound);       
    }

    /// <summary>
    /// The stun countdown runs even while paused, and cover time is reset on movement before the
    /// pause check. Both sounds and movement are skipped while paused.
    /// </summary>
    public void UpdateImpl() {
        
        UpdateStun();

        if (IsMoving) {
            _inCoverTimeSec = 0f;
        }

        if (World.IsPaused)
            return;

        _inCoverTimeSec += Time.deltaTime;

        if (!Singleton.Objective.WasMissionResultSetted)
            UpdateSounds();

        UpdateMovement();
    }

    /// <summary>
    /// The critical threshold is checked first because it is the lower one. With thresholds 15 and
    /// 30, HP 10 plays the critical sound, HP 25 the low sound, and HP 40 stops both.
    /// </summary>
    private void UpdateSounds() {
        if (_isMoving) {
            _sound.PlayRunSound();
        }

        if (IsCriticalHP()) {
            _sound.StopLowHpSound();
            _sound.PlayCriticalHpSound();
        }
        else if (IsLowHP()) {
            _sound.StopCriticalHpSound();
            _sound.PlayLowHpSound();
        }
        else {
            _sound.StopLowHpSound();
            _sound.StopCriticalHpSound();
        }
    }

    public void LateUpdateImpl() {

        _activeWeapon.LateUpdate();
    }

    public bool IsCriticalHP() {
        return Singleton.Player.HP <= _criticalHp;
    }

    public bool IsLowHP() {
        return Singleton.Player.HP <= _lowHp;
    }

    /// <summary>
    /// Total stun time is the clip duration times a configured multiplier. A 4-second clip with
    /// multiplier 2 stuns for 8 seconds while the clip loops.
    /// </summary>
    public void StartStun() {
        _isPlayerStunned = true;

        Singleton.GameOptions.SetQuiet(true);

        Singleton.Sound.Play(_stunSound, true);

        _playerStunTimeSec = _stunSoundDurationSec * Singleton.CommonConfig.PlayerGrenadeStunTimeSec;
        World.Instance.PostProcessManager.StartFX(PostEffectsProcess.PostEffect.HitBlur);
    }

    /// <summary>
    /// Counts down the stun. During the last clip-length of the stun the volume fades linearly:
    /// with a 4-second clip and 2 seconds left it plays at 0.5 times the sound option volume.
    /// </summary>
    private void UpdateStun() {
        if (!_isPlayerStunned)
            return;

        _playerStunTimeSec -= Time.deltaTime;
        if (_playerStunTimeSec <= 0.0f) {
            _playerStunTimeSec = 0.0f;
            _isPlayerStunned = false;

            Singleton.Sound.Stop(_stunSound);
            Singleton.GameOptions.SetQuiet(false);

            // The post effect is left running in Reactix mode, since that mode is still using the
            // post-process manager.
            if (!World.IsInReactixMode()) {
                World.Instance.PostProcessManager.StopFX();
            }

            return;
        }

        float volumeMul = 1.0f;

        if (_playerStunTimeSec < _stunSoundDurationSec) {
            volumeMul = _playerStunTimeSec / _stunSoundDurationSec;
        }

        volumeMul *= Singleton.GameOptions.SoundVolume.Get();

        Singleton.Sound.ChangeVolume(_stunSound, volumeMul);
    }

    public void SetCustomAnimationForTutorial(GameObject _customAnimation) {
        _thirdPersonModel.SetCustomAnimationForTutorial(_customAnimation);
    }

    public void UseCustomAnimationForTutorial(bool on) {
        _thirdPersonModel.UseCustomAnimationForTutorial(on, GetCurrentCoverAnimationType());
    }

    private bool IsLastPointBeforeFinish() {
        return (_pathPoints.Count == 0);
    }

    /// <summary>
    /// The per-frame core. It keeps held fire going, starts an automatic reload on an empty clip,
    /// updates the model, weapon and view, and handles the arrival at cover. It then advances the
    /// mover and rotator, applies touch input to the camera, and closes any cut scene that has
    /// ended.
    /// </summary>
    private void UpdateMovement() {
        float deltaTime = Time.deltaTime;

        if (_isShooting)
            Shot();

        // Weapons with ClipSize -1 and crossbows are never auto-reloaded here. Other weapons start
        // an automatic reload once empty, but not while running or while the cover camera is
        // settling.
        if (_activeWeapon.ClipSize != -1 && _activeWeapon.Type != Weapon.EType.CROSSBOW && _activeWeapon.BulletsRemain <= 0 && !_state.IsInState((int)EState.MOVING) && !_state.IsInState((int)EState.SET_COVER_CAMERA)) {
            AutomaticReload();
        }

        _playerModel.Update();
        _activeWeapon.Update();
        _playerView.Update();

        // The minigun keeps spinning only while the touch is held.
        if (!_isShooting && _activeWeapon.Type == Weapon.EType.MINIGUN) {
            _activeWeapon.StopShooting();
        }

        if (_isMoving) {

            float distanceToFinishQSqrt = (_finishPlayerPoint.transform.position - MyTransform.position).sqrMagnitude;

            var animationType = CoverTypeToAnimationType(_finishPlayerPoint.CoverType);
            // Compares the cover type of the current leg's destination with that of the point
            // being left. Matching types get the shorter side run-in animation, unless the player
            // turned around.
            bool samePointType = _destPlayerPoint.CoverType == CurrentPlayerPoint.CoverType;

            ThirdPersonPlayerModel.EAnimation animation = ThirdPersonPlayerModel.EAnimation.COVER_RUN_IN;
            if (!_isDestPlayerPointAhead) {
                if (samePointType && !_destPlayerPointAtBack) {
                    animation = ThirdPersonPlayerModel.EAnimation.COVER_SIDE_RUN_IN_SAME_TYPE;
                }
                else {
                    animation = ThirdPersonPlayerModel.EAnimation.COVER_SIDE_RUN_IN;
                }
            }

            // 30 is a squared distance, so the cover camera starts about 5.48 units from the final
            // point on front approaches. SetCoverCamera ignores repeat calls.
            if (distanceToFinishQSqrt < 30.0f && _isDestPlayerPointAhead) {
                SetCoverCamera();
            }

            // Both sides are squared distances. With a front value of 4, being 1.5 units away
            // (2.25 squared) sets cond_1 on a front approach.
            bool cond_1 = distanceToFinishQSqrt < _frontCoverRunInDistance && _isDestPlayerPointAhead;
            bool cond_2 = distanceToFinishQSqrt < _sideCoverRunInDistance && !_isDestPlayerPointAhead;

            // Fires only on the final leg, and only once, because the chosen run-in animation is
            // playing from then on.
            if ((cond_1 || cond_2) && !_thirdPersonModel.IsAnimationPlaying(animation, animationType) && IsLastPointBeforeFinish()) {

                // Stay at cover
                _thirdPersonModel.FlushAnimationQueue();

                _sound.PlayEnterCoverSound();

                // The end facing depends on the approach. A same-type side approach turns 90
                // degrees one way, a front approach faces opposite the point's rotation, and the
                // remaining side case turns 90 degrees the other way. Sitting right covers flip
                // the sign.
                if (samePointType && !_isDestPlayerPointAhead && !_destPlayerPointAtBack) {
                    bool rightCover = _finishPlayerPoint.CoverType == PlayerPoint.ECoverType.Sitting_right || _finishPlayerPoint.CoverType == PlayerPoint.ECoverType.Sitting_right_center;
                    Quaternion endRotation = _finishPlayerPoint.transform.rotation * Quaternion.Euler(0f, rightCover ? -90 : 90, 0f);
                    _rotator = new Rotator(_thirdPersonTransform, _thirdPersonTransform.rotation, endRotation, 0.1f);
                }
                else if (_isDestPlayerPointAhead) {
                    Quaternion endRotation = _finishPlayerPoint.transform.rotation * Quaternion.Euler(0, 180, 0);
                    _rotator = new Rotator(_thirdPersonTransform, _thirdPersonTransform.rotation, endRotation, 0.1f);
                }
                else {
                    bool rightCover = _finishPlayerPoint.CoverType == PlayerPoint.ECoverType.Sitting_right || _finishPlayerPoint.CoverType == PlayerPoint.ECoverType.Sitting_right_center;
                    Quaternion endRotation = _finishPlayerPoint.transform.rotation * Quaternion.Euler(0f, rightCover ? 90 : -90, 0f);
                    _rotator = new Rotator(_thirdPersonTransform, _thirdPersonTransform.rotation, endRotation, 0.1f);
                }

                _state.SetState((int)EState.COVER_RUN_IN);
                _thirdPersonModel.PlayAnimation(animation, animationType, false);
            }
        }

        // The mover and rotator advance after the arrival checks, so a Rotator created above
        // starts turning on this same frame.
        if (_mover != null) {
            _mover.Update(deltaTime);
        }

        if (_rotator != null) {
            _rotator.Update();
        }

        // For test.
        if (Input.GetKeyDown(KeyCode.Space))
            Shot();

        // Touch delta is scaled by 0.2 and Y is inverted. A delta of (10, 5) becomes (2, -1), and
        // half sensitivity makes that (1, -0.5). Locked input zeroes both.
        Vector3 tD = World.HUD.InputController.GetPrimaryTouchDelta();

        float deltaX = 0.2f * tD.x;
        float deltaY = -0.2f * tD.y;
        if (Singleton.Quality.HalfSensitivity) {
            deltaX /= 2.0f;
            deltaY /= 2.0f;
        }

        if (World.PlayerInputLocked) {
            deltaX = 0f;
            deltaY = 0f;
        }

        // Camera rotation in Third view.
        if (InThirdPersonView) {
            // During run-out setup the camera is left alone, and on a front approach it follows
            // the run until the cover camera takes over.
            if (_state.IsInState((int)EState.START_RUN_CAMERA_SETUP)) {
                // Do nothing.
            }
            else if (_isMoving && _isDestPlayerPointAhead && !_state.IsInState((int)EState.SET_COVER_CAMERA)) {
                _playerView.OnMovingAhead();
            }

            if (!_state.IsInState((int)EState.SET_COVER_CAMERA)) {
                RotateCameraAroundPlayer(deltaX, deltaY, true);
                // A drag on both axes means the player moved the camera, so the saved transform is
                // not restored on the next switch to first person.
                if (deltaX != 0f && deltaY != 0f)
                    _restoreCameraTransform = false;
            }
        }
        else if(InFirstPersonView && !_state.IsInState((int)EState.AUTOMATIC_RELOAD) && !_state.IsInState((int)EState.PLAYER_DEATH)) {
            // Dividing deltaTime by timeScale removes slow motion from the yaw step: at timeScale
            // 0.5 the halved deltaTime is doubled back.
            _activeWeapon.WeaponRotated(deltaX, deltaY);
            RotateFirstPersonCamera(deltaX * deltaTime / Time.timeScale, deltaY);

            // The scope divider is applied only to the orbit call below. RotateFirstPersonCamera
            // applies its own divider internally.
            if (_activeWeapon.Zoomed) {
                var divider = _activeWeapon.GetScopeTouchDevider();
                deltaX /= divider;
                deltaY /= divider;
            }

            RotateCameraAroundPlayer(deltaX, deltaY, false);
        }

        // Each cut-scene flag is polled here and cleared once the model reports that scene has
        // ended. StopCutScene restores the camera saved when the scene began.
        if (MeleeKillInProgress && !IsCutSceneInProgress(PlayerModel.CutSceneType.MeleeKill)) {
            StopCutScene((int)EState.MELEE_KILL);
            MeleeKillWeapon weapon = Singleton.Player.CurrMeleeKillWeapon;
            weapon.ReleaseResources();
            World.HUD.RewardForMeleeKill();
        }

        if (MeleeFailInProgress && !IsCutSceneInProgress(PlayerModel.CutSceneType.MeleeFail)) {
            StopCutScene((int)EState.MELEE_KILL_FAILED);
            _sound.PlayMeleeFailureSound();
            World.HUD.MessageForMeleeFail();

            // After a failed melee the player returns to first person, unless the weapon is hidden
            // for the tutorial or knife or grenade mode is active.
            if (_activeWeapon != null && !_activeWeapon.WeaponHidedForTutorial && !_state.IsInState((int)EState.GRENADE_MODE)
                && !_state.IsInState((int)EState.KNIFE_MODE)) {
                SwitchCameraToFirstView();
            }

            if (InFirstPersonView && _enemyForMeleeKill != null)
                _playerView.GetMainCameraTransform().LookAt(_enemyForMeleeKill.GetBody().BodyTransform);

            _enemyForMeleeKill = null;
        }

        // Weapons hidden for the bomb scenes are switched back to their third-person view.
        if (PlantingBombInProgress && !IsCutSceneInProgress(PlayerModel.CutSceneType.PlantingBomb)) {
            StopCutScene((int)EState.PLANT_BOMB_MODE);
            _primaryWeapon.SetView(Weapon.View.THIRD_PERSON);
            _secondaryWeapon.SetView(Weapon.View.THIRD_PERSON);
        }

        if (DefuseBombInPregress && !IsCutSceneInProgress(PlayerModel.CutSceneType.DefuseBomb)) {
            StopCutScene((int)EState.DEFUSE_BOMB_MODE);
            _primaryWeapon.SetView(Weapon.View.THIRD_PERSON);
            _secondaryWeapon.SetView(Weapon.View.THIRD_PERSON);
        }

        if (PlayerDeathProgress && !IsCutSceneInProgress(PlayerModel.CutSceneType.PlayerDeath)) {
            StopCutScene((int)EState.PLAYER_DEATH);
        }
    }

    /// <summary>
    /// Callback.
    /// </summary>
    public void OnMainCameraMoveFinished() {
        // When the cover camera has settled, the run is over and IsMoving becomes false.
        // OnFinishMoving clears MOVING, but SET_COVER_CAMERA keeps IsMoving true until this call.
        if (_state.IsInState((int)EState.SET_COVER_CAMERA)) {
            _state.ClearState((int)EState.SET_COVER_CAMERA);
            _playerView.CancelRotateAndMoveMainCamera();
            _isMoving = false;
        }

        if (_state.IsInState((int)EState.THROWING_KNIFE_CAMERA_FLY)) {
            _state.ClearState((int)EState.THROWING_KNIFE_CAMERA_FLY);
        }
    }

    /// <summary>
    /// Clears the given flag. Weapons are shown only in third-person view, and the camera goes back
    /// to the transform that PlayCutScene or the melee methods saved.
    /// </summary>
    private void StopCutScene(int state) {
        _state.ClearState(state);

        if (InThirdPersonView) {
            _primaryWeapon.Show();
            _secondaryWeapon.Show();
        }

        _playerView.RestoreCameraTransform();
        World.HUD.SetThirdPersonCursorVisible(true);
    }

    public bool HasReachablePoints {
        get {
            return _hasReachablePoints;
        }
    }

    /// <summary>
    /// Ignored while a zoom animation is running. While zoomed, both deltas are divided by the
    /// weapon's scope divider.
    /// </summary>
    private void RotateFirstPersonCamera(float deltaX, float deltaY) {
        if (_activeWeapon == null || _activeWeapon.IsZooming)
            return;

        if (_activeWeapon.Zoomed) {
            var divider = _activeWeapon.GetScopeTouchDevider();
            deltaX /= divider;
            deltaY /= divider;
        }

        _playerView.RotateFirstPersonCamera(deltaX, deltaY, _thirdPersonTransform);
    }

    /// <summary>
    /// Applies recoil by pitching the camera. With RecoilAngleY 2 and divider 4, the first-person
    /// call receives -2, which becomes -0.5 inside it when zoomed, and the orbit call also receives
    /// -0.5.
    /// </summary>
    public void OnShot(Weapon weapon) {
        float deltaYAngle = -weapon.RecoilAngleY;
        RotateFirstPersonCamera(0.0f, deltaYAngle);

        if (weapon.Zoomed) {
            var divider = _activeWeapon.GetScopeTouchDevider();
            deltaYAngle /= divider;
        }

        RotateCameraAroundPlayer(0.0f, deltaYAngle, false);
    }

    private enum EWeaponSlot {
        PRIMARY,
        SECONDARY,
    }

    /// <summary>
    /// Releases the instance held in the slot, fetches a weapon by ID from the manager, loads it,
    /// binds it to the model for that slot, then shows the weapon only in the view currently in
    /// use.
    /// </summary>
    private void SetWeapon(ref Weapon weapon, int newWeaponId, EWeaponSlot slot) {
        weapon.Release();
        weapon = Singleton.WeaponManager.GetWeaponById(newWeaponId);
        weapon.LoadResources();
        weapon.LoadLowDetailModel();
        weapon.ActionListener = this;
        if (slot == EWeaponSlot.PRIMARY) {
            _firstPersonModel.BindWeapon(weapon);
            _thirdPersonModel.SetPrimaryWeapon(weapon);
        }
        else {
            _thirdPersonModel.SetSecondaryWeapon(weapon);
        }

        if (InFirstPersonView) {
            weapon.Hide(Weapon.View.THIRD_PERSON);
            weapon.SetView(Weapon.View.FIRST_PERSON);
        }
        else {
            weapon.Hide(Weapon.View.FIRST_PERSON);
            weapon.SetView(Weapon.View.THIRD_PERSON);
        }
    }

    #region Weapon slots manipulation

    public bool IsWeaponEquiped(Weapon weapon) {
        return weapon == _primaryWeapon || weapon == _secondaryWeapon;
    }

    /// <summary>
    /// Ignores weapons already in either slot. Otherwise the secondary slot is replaced and the
    /// choice is written to the shared player data.
    /// </summary>
    public void SetStoredWeapon(Weapon weapon) {
        if (weapon == _primaryWeapon || weapon == _secondaryWeapon) {
            return;
        }

        SetSecondaryWeapon(weapon);

        Singleton.Player.SecondaryWeapon = weapon;
    }

    /// <summary>
    /// Ignores weapons already equipped. Otherwise the primary slot is replaced, made active, and
    /// written to the player data.
    /// </summary>
    public void SetActiveWeapon(Weapon weapon) {
        if (weapon == _primaryWeapon || weapon == _secondaryWeapon) {
            return;
        }

        SetPrimaryWeapon(weapon);

        _activeWeapon = _primaryWeapon;
        Singleton.Player.PrimaryWeapon = weapon;
    }

    /// <summary>
    /// If the primary was active, the new weapon becomes active. Before Init sets _isLoaded only
    /// the reference is stored. After it, SetWeapon loads the weapon and binds it to both models.
    /// </summary>
    public void SetPrimaryWeapon(Weapon weapon) {
        if (_activeWeapon == _primaryWeapon) {
            _activeWeapon = weapon;
        }

        if (_primaryWeapon != null) {
            _primaryWeapon.Release();
        }
        _primaryWeapon = weapon;
        if (_isLoaded) {
            SetWeapon(ref _primaryWeapon, weapon.Id, EWeaponSlot.PRIMARY);
        }
    }

    /// <summary>
    /// Same as SetPrimaryWeapon but for the secondary slot, which only the third-person model
    /// holds.
    /// </summary>
    public void SetSecondaryWeapon(Weapon weapon) {
        if (_activeWeapon == _secondaryWeapon) {
            _activeWeapon = weapon;
        }

        if (_secondaryWeapon != null) {
            _secondaryWeapon.Release();
        }
        _secondaryWeapon = weapon;

        if (_isLoaded) {
            SetWeapon(ref _secondaryWeapon, weapon.Id, EWeaponSlot.SECONDARY);
        }
    }

    #endregion

    /// <summary>
    /// An automatic reload started from first person returns there. A zoom that was on before the
    /// reload is restored. RELOAD is cleared last.
    /// </summary>
    public void ReloadFinished() {
        if (_state.IsInState((int)EState.AUTOMATIC_RELOAD)) {
            SwitchCameraToFirstView();
            _state.ClearState((int)EState.AUTOMATIC_RELOAD);
        }

        if (_state.IsInState((int)EState.ZOOMED)) {
            ZoomIn();
        }

        _state.ClearState((int)EState.RELOAD);
    }

    /// <summary>
    /// In cover, the third-person reload animation for the current cover type plays. In first
    /// person, the request goes through AutomaticReload, which moves the player into cover first.
    /// </summary>
    private void StartReload() {
        if (InThirdPersonView) {
            _state.SetState((int)EState.RELOAD);
            _thirdPersonModel.Reload(CoverTypeToAnimationType(CurrentPlayerPoint.CoverType));
        }
        else {
            AutomaticReload();
        }
    }

    /// <summary>
    /// With resetStates, all three reload flags are cleared. The reload animation of the current
    /// view is stopped, and a pending zoom restore is cancelled.
    /// </summary>
    private void StopReloading(bool resetStates) {
        if (resetStates) {
            _state.ClearState((int)EState.AUTOMATIC_RELOAD);
            _state.ClearState((int)EState.SCOPED_RELOAD);
            _state.ClearState((int)EState.RELOAD);
        }

        if (InThirdPersonView) {
            _thirdPersonModel.StopReloading();
            _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.IDLE, GetCurrentCoverAnimationType(), false);
        }
        else {
            _activeWeapon.StopReloading();
        }

        _activeWeapon.RestoreZoomAfterReloading = false;
    }

    /// <summary>
    /// Refused during an action, a manual reload, a zoom animation or a run, and never started
    /// twice. The weapon is switched to cover, where the COVER_IN completion calls Reload. A zoom
    /// active at that moment is restored afterwards.
    /// </summary>
    private void AutomaticReload() {

        if (CurrentAction != Actions.NONE)
            return;

        if (_state.IsInState((int)EState.RELOAD))
            return;

        if (_activeWeapon.IsZooming)
            return;

        if (IsMoving) {
            return;
        }

        if (_state.IsInState((int)EState.AUTOMATIC_RELOAD))
            return;

        if (_isShooting)
            StopShooting();

        Singleton.Stats.RegisterWeaponReloading();

        _state.SetState((int)EState.AUTOMATIC_RELOAD);
        StopShooting();

        if (_state.IsInState((int)EState.ZOOMED)) {
            _activeWeapon.RestoreZoomAfterReloading = true;
        }

        if (InFirstPersonView) {
            SwitchView();
        }
    }

    /// <summary>
    /// Runs every frame while fire is held. An empty clip triggers AutomaticReload. A weapon that
    /// reports shooting while the player is still in cover makes the view switch to first person.
    /// </summary>
    private void Shot() {

        if (_activeWeapon.BulletsRemain <= 0 && _activeWeapon.Type != Weapon.EType.CROSSBOW && _activeWeapon.ClipSize != -1) {
            AutomaticReload();
        }

        if (InActionBlockingState || !_activeWeapon.CanShoot) {
            return;
        }

        if (_activeWeapon.IsShooting && InThirdPersonView) {
            SwitchView();
        }
    }

    public void PlayCriticalAmmoSound() {
        _sound.PlayCriticalAmmoSound();
    }

    /// <summary>
    /// A pending weapon switch in first person is overridden. From cover the view switches first
    /// and SHOT_FROM_COVER makes the COVER_OUT completion fire. In first person, firing starts at
    /// once for multi-shot weapons or when CanShoot allows it.
    /// </summary>
    public void StartShooting() {

        if (_state.IsInState((int)EState.RELOAD))
            return;

        if (_isShooting)
            return;

        if (_activeWeapon.IsZooming)
            return;

        if (IsMoving)
            return;

        if (HasActionsInQuery)
            return;

        if (_state.IsInState((int)EState.SWITCHING_TO_THIRD_PERSON))
            return;

        if (InActionBlockingState || _state.IsInState((int)EState.COVER_RUN_IN)
                || _state.IsInState((int)EState.COVER_IN) || _state.IsInState((int)EState.COVER_OUT)) {
            return;
        }

        if (CurrentAction == Actions.SWITCH_WEAPON && InFirstPersonView)
            CurrentAction = Actions.NONE;
        else if (CurrentAction != Actions.NONE)
            return;

        if (InThirdPersonView) {
            SwitchView();
            _state.SetState((int)EState.SHOT_FROM_COVER);
        }
        else {
            if (_activeWeapon.ShotsAtOnce != 1 || _activeWeapon.CanShoot) {
                _activeWeapon.StartShooting();
            }
        }

        // Touch begin received -> player started shooting.
        _isShooting = true;
    }

    /// <summary>
    /// From knife or grenade mode the mode is left first and the switch is queued. While zoomed,
    /// the zoom is undone and SWITCHING_WEAPON makes ZoomOutFinished call this method again.
    /// Otherwise both models swap to the other slot and the red dot follows the new weapon.
    /// </summary>
    public void SwitchWeapon() {
        if (CurrentAction != Actions.NONE)
            return;
        if (_state.IsInState((int)EState.RELOAD))
            return;

        if (_isShooting)
            return;

        if (_activeWeapon.IsZooming)
            return;

        if (IsMoving)
            return;

        if (_activeWeapon.DrawingOut)
            return;

        if (InActionBlockingState || _state.IsInState((int)EState.COVER_IN) || _state.IsInState((int)EState.COVER_OUT)) {
            return;
        }

        if (_state.IsInState((int)EState.KNIFE_MODE)) {
            SwitchKnifeMode();
            AddAction(new SwitchWeaponAction(this));
            return;
        }
        else if (CurrentAction == Actions.SWITCH_WEAPON) {
            return;
        }

        if(_state.IsInState((int)EState.GRENADE_MODE)) {
            SwitchGrenadeMode();
            AddAction(new SwitchWeaponAction(this));
            return;
        }

        if (_activeWeapon.Zoomed) {
            Zoom();
            _state.SetState((int)EState.SWITCHING_WEAPON);
            return;
        }

        CurrentAction = Actions.SWITCH_WEAPON;

        _activeWeapon.OnSwitchStarted();

        Weapon newWeapon = null;
        if (_activeWeapon == _primaryWeapon) {
            newWeapon = _secondaryWeapon;
        }
        else {
            newWeapon = _primaryWeapon;
        }

        _firstPersonModel.SwitchWeapon(newWeapon);
        _thirdPersonModel.SwitchWeapon(newWeapon, GetCurrentCoverAnimationType());
        _activeWeapon = newWeapon;

        _sound.PlaySwitchWeaponSound();

        if (InFirstPersonView) {
            if (_activeWeapon.IsLaserScope) {
                World.HUD.ShowRedDotCursor();
            }
            else {
                World.HUD.HideRedDotCursor();
            }
        }

        World.WeaponSwitched();
    }

    public void SwitchView() {
        SwitchView(false);
    }

    public void SwitchViewForced() {
        SwitchView(true);
    }

    /// <summary>
    /// forced skips the input checks but not the second set, so a forced switch still waits out
    /// zoom, move, melee and cover animations. First to third runs the zoom-out and draw-out chain
    /// that ends in DrawingOutFinished. Third to first plays COVER_OUT, whose completion switches
    /// the camera.
    /// </summary>
    private void SwitchView(bool forced) {
        if (!forced) {
            if (CurrentAction != Actions.NONE)
                return;

            if (_state.IsInState((int)EState.RELOAD) || _state.IsInState((int)EState.COVER_RUN_IN) || _state.IsInState((int)EState.SWITCHING_TO_THIRD_PERSON)) {
                return;
            }

            if (_isShooting)
                return;

            if (_activeWeapon.IsZooming)
                return;

            if (IsMoving) {
                return;
            }
        }

        // Set before the blocking check, so a refused switch still marks the saved camera for
        // restoring.
        _restoreCameraTransform = true;

        if (_activeWeapon.IsZooming || _state.IsInState((int)EState.MOVING) || _state.IsInState((int)EState.MELEE_KILL) || _state.IsInState((int)EState.COVER_IN) || _state.IsInState((int)EState.COVER_OUT))
            return;

        if (_activeWeapon.IsReloading) {
            StopReloading(true);
            _state.ClearState((int)EState.SCOPED_RELOAD);
        }

        if (InFirstPersonView) {
            _state.SetState((int)EState.SWITCHING_TO_THIRD_PERSON);

            if (_activeWeapon.Zoomed) {
                Zoom();
            }
            else {
                _activeWeapon.PlayDrawOutAnimation();
            }
        }
        else {
            if (_state.IsInState((int)EState.KNIFE_MODE)) {
                SwitchKnifeMode();
                AddAction(new SwitchViewAction(this));
                return;
            }
            else if (_state.IsInState((int)EState.GRENADE_MODE)) {
                SwitchGrenadeMode();
                AddAction(new SwitchViewAction(this));
                return;
            }

            CurrentAction = Actions.SWITCH_VIEW;
            _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.COVER_OUT, GetCurrentCoverAnimationType(), false);
            _state.SetState((int)EState.COVER_OUT);
        }
    }

    /// <summary>
    /// Refused while running, in cover transitions, during any action, reload, fire, zoom
    /// animation, grenade or knife mode or bomb scene, for crossbows, and when the clip is already
    /// full.
    /// </summary>
    public void Reload() {
        if (IsMoving || _state.IsInState((int)EState.COVER_RUN_IN) || _state.IsInState((int)EState.SET_COVER_CAMERA) || _state.IsInState((int)EState.COVER_IN) || _state.IsInState((int)EState.SWITCHING_TO_THIRD_PERSON))
            return;

        if (_activeWeapon.Type == Weapon.EType.CROSSBOW)
            return;

        if (CurrentAction != Actions.NONE)
            return;

        if (_state.IsInState((int)EState.RELOAD))
            return;

        if (_isShooting)
            return;

        if (_activeWeapon.IsZooming)
            return;

        if (_state.IsInState((int)EState.GRENADE_MODE) || _state.IsInState((int)EState.GRENADE_THROW) || _state.IsInState((int)EState.KNIFE_MODE))
            return;

        if (_activeWeapon.IsReloading || InActionBlockingState) {
            return;
        }

        if (PlantingBombInProgress || DefuseBombInPregress || DetonateBombInProgress)
            return;

        if (_activeWeapon.BulletsRemain == _activeWeapon.ClipSize) {
            return;
        }

        StartReload();
    }

    /// <summary>
    /// Toggles the zoom: a zoomed weapon zooms out and an unzoomed one zooms in, after checks for
    /// actions, death, reloads, cover shots, camera flight, firing, movement and grenade unfetch.
    /// </summary>
    public void Zoom() {
        if (CurrentAction != Actions.NONE)
            return;

        if (_state.IsInState((int)EState.PLAYER_DEATH))
            return;

        if (_state.IsInState((int)EState.RELOAD))
            return;

        if (_state.IsInState((int)EState.SHOT_FROM_COVER) || _state.IsInState((int)EState.THROWING_KNIFE_CAMERA_FLY))
            return;

        if (_isShooting)
            return;

        if (!_activeWeapon.CanPerformAction || _activeWeapon.IsReloading || _activeWeapon.IsShooting)
            return;

        if (IsMoving)
            return;

        if (InActionBlockingState) {
            return;
        }

        if (UnfetchingGrenade)
            return;

        if (_activeWeapon.Zoomed)
            ZoomOut();
        else
            ZoomIn();
    }

    /// <summary>
    /// From knife mode the mode is left and ZoomInAction is queued. From cover the camera switches
    /// to first person before the weapon zooms. Scoped weapons get their zoomed FOV through
    /// ScopedZoomInFinished after the zoom-in animation length.
    /// </summary>
    private void ZoomIn() {
        if (_state.IsInState((int)EState.AUTOMATIC_RELOAD))
            return;

        if (CurrentAction != Actions.NONE)
            return;

        if (_state.IsInState((int)EState.RELOAD) || _state.IsInState((int)EState.AUTOMATIC_RELOAD) || _state.IsInState((int)EState.MOVING) || _state.IsInState((int)EState.SWITCHING_TO_THIRD_PERSON))
            return;

        if (_isShooting)
            return;

        if (!_activeWeapon.CanPerformAction)
            return;

        if (_state.IsInState((int)EState.GRENADE_MODE))
            return;

        if(_state.IsInState((int)EState.KNIFE_MODE)) {
            SwitchKnifeMode();
            AddAction(new ZoomInAction(this));
            return;
        }

        CurrentAction = Actions.ZOOM_IN;

        // While COVER_OUT is still playing, the method stops after claiming ZOOM_IN. The COVER_OUT
        // completion later sets the action back to NONE.
        if (_state.IsInState((int)EState.COVER_OUT)) {
            return;
        }

        if (InThirdPersonView) {
            SwitchCameraToFirstView();
        }

        _activeWeapon.ZoomIn();

        if (_activeWeapon.IsScopeAttached)
            Invoke("ScopedZoomInFinished", _activeWeapon.ZoomInAnimationLength);
    }

    /// <summary>
    /// Any pending scoped FOV change is cancelled, and scoped weapons have the view restored around
    /// the third-person transform.
    /// </summary>
    public void ZoomOut() {
        if (CurrentAction != Actions.NONE)
            return;

        if (_state.IsInState((int)EState.RELOAD))
            return;

        if (_isShooting)
            return;

        if (!_activeWeapon.CanPerformAction)
            return;

        CurrentAction = Actions.ZOOM_OUT;

        _activeWeapon.ZoomOut();

        CancelInvoke("ScopedZoomInFinished");

        if (_activeWeapon.IsScopeAttached) {
            _playerView.OnZoomOut(_thirdPersonTransform);
        }
    }

    public bool ThrowingGrenade {
        get { return _state.IsInState((int)EState.GRENADE_MODE) || _state.IsInState((int)EState.GRENADE_THROW); }
    }

    public bool SwitchingView {
        get { return CurrentAction == Actions.SWITCH_VIEW; }
    }

    public bool Reloading {
        get { return (_state.IsInState((int)EState.AUTOMATIC_RELOAD) || _state.IsInState((int)EState.SCOPED_RELOAD) || _state.IsInState((int)EState.RELOAD)); }
    }

    /// <summary>
    /// Wider than _isMoving: it also covers the run-out camera setup and the cover camera settling,
    /// so inputs stay blocked through the whole approach.
    /// </summary>
    public bool IsMoving {
        get {
            return _isMoving || _state.IsInState((int)EState.START_RUN_CAMERA_SETUP) || _state.IsInState((int)EState.MOVING) || _state.IsInState((int)EState.SET_COVER_CAMERA);
        }
    }

    public bool IsInGrenadeMode {
        get {
            return _state.IsInState((int)EState.GRENADE_MODE);
        }
    }

    public bool IsInKnifeMode {
        get {
            return _state.IsInState((int)EState.KNIFE_MODE);
        }
    }

    /// <summary>
    /// From first person, the toggle is queued and the view switches first. From grenade mode, it
    /// is queued and grenade mode is left first. Otherwise the knife is fetched or put away, and
    /// the FETCH_KNIFE or UNFETCH_KNIFE completion sets or clears KNIFE_MODE.
    /// </summary>
    public void SwitchKnifeMode() {
        if (CurrentAction != Actions.NONE)
            return;

        if(_state.IsInState((int)EState.RELOAD) || _state.IsInState((int)EState.COVER_RUN_IN)) {
            return;
        }

        if (_isShooting)
            return;

        if (_activeWeapon.IsZooming)
            return;

        if (IsMoving) {
            return;
        }

        if (_state.IsInState((int)EState.THROWING_KNIFE_CAMERA_FLY))
            return;

        if (_state.IsInState((int)EState.SWITCHING_TO_THIRD_PERSON))
            return;

        if (InFirstPersonView) {
            AddAction(new SwitchKnifeModeAction(this));
            SwitchView();
            return;
        }
        else if (_state.IsInState((int)EState.GRENADE_MODE)) {
            AddAction(new SwitchKnifeModeAction(this));
            SwitchGrenadeMode();
            return;
        }

        CurrentAction = Actions.SWITCH_KNIFE_MODE;

        bool readyToThrowKnife = !_thirdPersonModel.IsKnifeThrowing && !_thirdPersonModel.IsKnifeFetching && !_thirdPersonModel.IsKnifeUnfetching;

        if (!_state.IsInState((int)EState.KNIFE_MODE) && readyToThrowKnife) {
            _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.FETCH_KNIFE, GetCurrentCoverAnimationType(), false);
            World.HUD.SetThirdPersonCursorVisible(false);
            _sound.PlaySelectKnifeSound();
            _playerView.OnStartThrowKnifeOrGrenade(_headTransform.position);
        }
        else if (_state.IsInState((int)EState.KNIFE_MODE) && readyToThrowKnife) {
            _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.UNFETCH_KNIFE, GetCurrentCoverAnimationType(), false);
            World.HUD.SetThirdPersonCursorVisible(true);
            _sound.PlayFetchItemSound();
            _playerView.MoveMainCameraForward(2.5f);
        }

        // The camera-fly flag is set for either direction. Until OnMainCameraMoveFinished clears
        // it, orbiting and further mode switches are refused.
        _state.SetState((int)EState.THROWING_KNIFE_CAMERA_FLY);
    }

    /// <summary>
    /// Mirrors SwitchKnifeMode for grenades. Knife mode or first person is left first and the
    /// toggle is queued. The FETCH_GRENADE and UNFETCH_GRENADE completions set or clear
    /// GRENADE_MODE.
    /// </summary>
    public void SwitchGrenadeMode() {
        if (CurrentAction != Actions.NONE)
            return;

        if(_state.IsInState((int)EState.RELOAD) || _state.IsInState((int)EState.COVER_RUN_IN)) {
            return;
        }

        if (_isShooting)
            return;

        if (_activeWeapon.IsZooming)
            return;

        if(IsMoving) {
            return;
        }

        if (_state.IsInState((int)EState.THROWING_KNIFE_CAMERA_FLY))
            return;

        if (_state.IsInState((int)EState.SWITCHING_TO_THIRD_PERSON))
            return;

        if (_state.IsInState((int)EState.KNIFE_MODE)) {
            AddAction(new SwitchGrenadeModeAction(this));
            SwitchKnifeMode();
            return;
        }
        else if (InFirstPersonView) {
            AddAction(new SwitchGrenadeModeAction(this));
            SwitchView();
            return;
        }

        CurrentAction = Actions.SWITCH_GRENADE_MODE;

        World.HUD.SetThirdPersonCursorVisible(!_state.IsInState((int)EState.GRENADE_MODE));
        _sound.PlayFetchItemSound();

        bool readyToThrowGrenade = !_thirdPersonModel.IsGrenadeThrowing && !_thirdPersonModel.IsGrenadeFetching && !_thirdPersonModel.IsGrenadeUnfetching;

        if (!_state.IsInState((int)EState.GRENADE_MODE) && readyToThrowGrenade) {
            _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.FETCH_GRENADE, GetCurrentCoverAnimationType(), false);
            World.HUD.SetThirdPersonCursorVisible(false);
            _sound.PlaySelectKnifeSound();
            _playerView.OnStartThrowKnifeOrGrenade(_headTransform.position);
        }
        else if (_state.IsInState((int)EState.GRENADE_MODE) && readyToThrowGrenade) {
            _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.UNFETCH_GRENADE, GetCurrentCoverAnimationType(), false);
            World.HUD.SetThirdPersonCursorVisible(true);
            _sound.PlayFetchItemSound();
            _playerView.MoveMainCameraForward(2.5f);
        }

        _state.SetState((int)EState.THROWING_KNIFE_CAMERA_FLY);
    }

    /// <summary>
    /// Only in third person does a throw happen: the facing is saved, the model faces the unit, and
    /// one knife is consumed. The throw sound plays in either view.
    /// </summary>
    public void ThrowKnife(Unit unit) {

        if (CurrentAction != Actions.NONE)
            return;

        if (InThirdPersonView) {
            _prevThirdPersonModelRotation = _thirdPersonTransform.rotation;
            _thirdPersonTransform.LookAt(unit.transform.position);
            _thirdPersonModel.ThrowKnife(GetCurrentCoverAnimationType(), unit);
            Singleton.Player.ThrowingKnivesAmount--;
            CurrentAction = Actions.THROW_KNIFE;
            Analytics.LogConsumableUsed("knife", "consumable");
        }
        _sound.PlayKnifeThrowSound();
    }

    public bool IsThrowingKnife() {
        return CurrentAction == Actions.THROW_KNIFE;
    }


    public void StopShooting() {
        if (_isShooting) {
            _isShooting = false;
            _activeWeapon.StopShooting();
        }
    }

    /// <summary>
    /// Runs once per approach. The flag stays set until OnMainCameraMoveFinished, keeping IsMoving
    /// true in the meantime.
    /// </summary>
    private void SetCoverCamera() {
        if (_state.IsInState((int)EState.SET_COVER_CAMERA))
            return;

        _playerView.SetCoverCamera();
        _state.SetState((int)EState.SET_COVER_CAMERA);
    }

    /// <summary>
    /// This need to be called create rotator and subsequent LookAt() rotations.
    /// This funciton is needed after path finding in MoveByPath() or moving to a the new cover
    /// (although rotator shold be calculated prior to LookAt())
    /// </summary>
    public void OnFinishMoving() {

        // Called by the LinearMover that MoveTo sets up. If waypoints remain, the next leg starts
        // and nothing below runs.
        if (_pathPoints.Count > 0) {
            PlayerPoint nextPoint = _pathPoints.Dequeue();
            if (nextPoint != null) {
                MoveTo(nextPoint, false);
                return;
            }
        }

        World.EnemiesManager.OnPlayerMovementCompleted();

        _pathPoints = null;
        _rotator = null;
        _mover = null;
        // The last MoveTo target becomes the current point. The property setter also recomputes
        // fire nodes.
        CurrentPlayerPoint = _destPlayerPoint;
        _isWayToCoverSafe = false;

        _isMoving = false;

        RecalcReachablePoints();
        _state.ClearState((int)EState.MOVING);

        _playerView.OnFinishMoving();

        // An automatic reload started before or during the run resumes here.
        if (_state.IsInState((int)EState.AUTOMATIC_RELOAD)) {
            Reload();
        }

        World.HUD.SetThirdPersonCursorVisible(true);

        _sound.StopRunSound();
    }

    /// <summary>
    /// Finds the shortest PlayerPoint path from the current point. From first person the view
    /// switches and the move is queued after clearing any earlier queued request. From knife mode
    /// the mode is left first. Otherwise the run starts now.
    /// </summary>
    public void FindPathAndMoveTo(PlayerPoint point, bool isWaySafe) {

        if (CurrentAction != Actions.NONE)
            return;

        if (_state.IsInState((int)EState.RELOAD) || _state.IsInState((int)EState.AUTOMATIC_RELOAD))
            return;

        if (_isShooting)
            return;

        if (_activeWeapon.IsZooming)
            return;

        if (IsMoving)
            return;

        if (IsCutSceneInProgress())
            return;

        List<PlayerPoint> path = World.PlayerPointsController.GetDijkstraPath(CurrentPlayerPoint, point);
        _isWayToCoverSafe = isWaySafe;

        World.HUD.SetThirdPersonCursorVisible(false);

        if (InFirstPersonView) {
            SwitchView();
            ClearActionQueue();
            AddAction(new MoveByPathAction(this, path));
            return;
        }
        else if (_state.IsInState((int)EState.KNIFE_MODE)) {
            SwitchKnifeMode();
            AddAction(new MoveByPathAction(this, path));
            return;
        }

        MoveByPath(path);
    }

    /// <summary>
    /// Requires a current point, so it is only valid after spawning.
    /// </summary>
    private ThirdPersonPlayerModel.AnimationType GetCurrentCoverAnimationType() {
        return CoverTypeToAnimationType(CurrentPlayerPoint.CoverType);
    }

    /// <summary>
    /// Gets the target facing by calling LookAt and then restoring the old rotation, so the Rotator
    /// can blend from old to new instead of snapping. MOVING and _isMoving are set until
    /// OnFinishMoving.
    /// </summary>
    private void MoveTo(PlayerPoint point, bool syncParentPos) {
        if (_mover != null) {
            _mover = null;
        }

        Vector3 p = point.transform.position;
        _mover = new LinearMover(p, _speed, MyTransform);
        _mover.SetFinishMovingDelegate(OnFinishMoving);

        _destPlayerPoint = point;

        Quaternion oldRot = _thirdPersonTransform.rotation;
        _thirdPersonTransform.LookAt(p);
        Quaternion newRot = _thirdPersonTransform.rotation;
        _thirdPersonTransform.rotation = oldRot;

        _rotator = new Rotator(_thirdPersonTransform, oldRot, newRot, 0.2f);
        _playerView.ResetMainCameraFOV(0.5f);

        _isMoving = true;
        _state.SetState((int)EState.MOVING);

        _sound.PlayExitCoverSound();
        _sound.PlayRunSound();
    }

    /// <summary>
    /// Center sitting covers map like their side variants. Any cover type not listed falls back to
    /// SEAT_LEFT.
    /// </summary>
    private ThirdPersonPlayerModel.AnimationType CoverTypeToAnimationType(PlayerPoint.ECoverType coverType) {
        ThirdPersonPlayerModel.AnimationType animationType = ThirdPersonPlayerModel.AnimationType.SEAT_LEFT;

        switch (coverType) {
            case PlayerPoint.ECoverType.Sitting_left:
            case PlayerPoint.ECoverType.Sitting_left_center:
                animationType = ThirdPersonPlayerModel.AnimationType.SEAT_LEFT;
                break;
            case PlayerPoint.ECoverType.Sitting_right:
            case PlayerPoint.ECoverType.Sitting_right_center:
                animationType = ThirdPersonPlayerModel.AnimationType.SEAT_RIGHT;
                break;
            case PlayerPoint.ECoverType.Standing_left:
                animationType = ThirdPersonPlayerModel.AnimationType.STAND_LEFT;
                break;
            case PlayerPoint.ECoverType.Standing_right:
                animationType = ThirdPersonPlayerModel.AnimationType.STAND_RIGHT;
                break;
        }

        return animationType;
    }

    /// <summary>
    /// Leaves _headTransform null when the model has no head. Otherwise it adds a 0.15-radius
    /// sphere, offset -0.09 on x, at the model's head. The kinematic Rigidbody lets the collider
    /// follow the transform without physics moving it.
    /// </summary>
    private void InitPlayerCollider() {
        var head = _thirdPersonModel.GetHeadTransform();

        if (null == head)
            return;

        var go = new GameObject("PlayerHead");
        _headTransform = go.transform;
        _headTransform.parent = _thirdPersonTransform;
        _headTransform.position = head.position;
        _headTransform.rotation = head.rotation;       

        go.AddComponent<SphereCollider>();
        var collider = go.GetComponent("SphereCollider") as SphereCollider;
        collider.radius = 0.15f;

        Vector3 center = collider.center;
        center.x = -0.09f;
        collider.center = center;

        Rigidbody rigidBody = go.AddComponent<Rigidbody>();
        rigidBody.isKinematic = true;
    }

    /// <summary>
    /// "Shot" animation can be played only at second point in cover.
    /// Attention! If damage == 0 this will mean, that we should
    /// reveal this enemy! (silenced pistols..)
    /// </summary>
    /// <param name="damage"></param>
    /// <param name="damageFrom"></param>
    public void TryToShotPlayer(float damage, Vector3 damageFrom, bool damageInCover) {

        // Hits are ignored during the cover run-in, zoom actions and animations, the immunity
        // bonus, and the bullet camera. They are also ignored while idle in cover unless flagged
        // damageInCover.
        if (_state.IsInState((int)EState.COVER_RUN_IN)) {
            return;
        }

        if (CurrentAction == Actions.ZOOM_IN || CurrentAction == Actions.ZOOM_OUT)
            return;

        if (_activeWeapon.IsZooming)
            return;

        if (World.KillingSpreeManager != null && World.KillingSpreeManager.CurrentBonus == KillingSpreeBonusesManager.Type.IMMUNE_TO_DAMAGE)
            return;

        if (World.IsBulletCameraActive()) {
            return;
        }

        if (IsInCover() && !damageInCover) {
            return;
        }

        // Damage is scaled in sequence. Starting from 20 at healthy HP, an equipped weapon that
        // reduces AI accuracy gives 15, an in-cover hit gives 7.5, and armor with Resist 40
        // removes 3, leaving 4.5. Each armored hit also uses up one armor count.
        if (Singleton.Player.HPNormalized <= Singleton.CommonConfig.PlayerHitPointThreshold) {
            var divider = Singleton.CommonConfig.PlayerAccuracyCoef;
            damage *= divider;
        }

        // If enemies has a strong weapon, their damage should be decreased
        if (Singleton.Player.PrimaryWeapon.CanReduceAIAccuracy || Singleton.Player.SecondaryWeapon.CanReduceAIAccuracy) {
            damage *= 0.75f;
        }

        if (damageInCover) {
            damage *= 0.5f;
        }

        Singleton.Stats.RegisterPlayerRecieveHit();

        Armor armor = Singleton.Player.CurrArmor;
        if (armor != null) {
            damage -= damage * (armor.Resist / 100.0f);

            Singleton.Player.ChangeCurrentArmorCount(-1);
        }

        World.HUD.PlayerHasRecievedDamage(damage, damageFrom);
        ReceiveDamage(damage);
        _sound.PlayHitSound();
    }
    #region Cut scene
    public bool IsCutSceneInProgress(PlayerModel.CutSceneType type) {
        return _thirdPersonModel.IsCutSceneInProgress(type);
    }

    public bool IsCutSceneInProgress() {
        return _thirdPersonModel.IsCutSceneInProgress();
    }

    public float GetTimeToFinishCutScene(PlayerModel.CutSceneType type) {
        return _thirdPersonModel.GetTimeToFinishCutScene(type);
    }

    /// <summary>
    /// Clears every state flag, respawns at the last path target, and forces a view switch past the
    /// input guards. Clearing _wasDeathCutScenePlayed last lets damage kill the player again.
    /// </summary>
    public void Revive() {
        _state.Reset();
        SpawnInPoint(_finishPlayerPoint);
        _playerView.SetFirstPersonView();
        SwitchModelTo(_firstPersonModel);

        _isShooting = false;

        SwitchViewForced();
        World.EnemiesManager.RemoveDummyEnemy();
        ZoomOut();
        Singleton.Player.RestoreHP();
        World.Revive.RegisterRevive();

        _wasDeathCutScenePlayed = false;
    }

    #endregion
    /// <summary>
    /// In the tutorial, HP does not drop. HP is clamped at 0, and Die runs only once, as long as
    /// neither the death flag nor the death cut scene is active.
    /// </summary>
    public void ReceiveDamage(float damage) {
        if (Singleton.Quality.ChromaticAberrations) {
            _hitEffect.OnHit();
        }

        if (!Singleton.Tutorial.InProgress)
            Singleton.Player.HP -= damage;

        if (Singleton.Player.HP <= 0.0f) {
            Singleton.Player.HP = 0.0f;

            if (!IsDiedOrDying()) {
                Die();
            }
        }
    }

    private bool IsDiedOrDying() {
        return _wasDeathCutScenePlayed || _thirdPersonModel.IsCutSceneInProgress(PlayerModel.CutSceneType.PlayerDeath);
    }

    /// <summary>
    /// A player killed mid-run is moved onto the final cover point, so the death cut scene plays
    /// from cover. Left cover mirrors the scene.
    /// </summary>
    private void Die() {
        _wasDeathCutScenePlayed = true;
        Sound.StopCriticalHpSound();
        Sound.StopLowHpSound();

        Sound.PlayPlayerDeathSound();

        World.Instance.StopUsingReactix();

        World.HUD.Fader.FadeOut();
        World.HUD.HideRedDotCursor();

        if (_isMoving) {
            MyTransform.position = _finishPlayerPoint.transform.position;
            _thirdPersonTransform.rotation = _finishPlayerPoint.transform.rotation * Quaternion.Euler(0.0f, 180.0f, 0.0f);
            CurrentPlayerPoint = _finishPlayerPoint;
        }

        bool leftCover = IsLeftCover();
        PlayCutScene(PlayerModel.CutSceneType.PlayerDeath, EState.PLAYER_DEATH, leftCover);
    }

    /// <summary>
    /// Forces the third-person model, marks BOMB_EXPLODED, and spawns the explosion effect at the
    /// head, turned toward the main camera.
    /// </summary>
    public void PlayerWasExploded() {
        ForcedThirdView();
        _state.SetState((int)EState.BOMB_EXPLODED);

        GameObject fxDeath = Utils.LoadAndInstantiateFromAssetBundles("Assets/3D/Explosion/grenade_explosion/enemy_rocket_explosion_particle.prefab");
        fxDeath.transform.position = _thirdPersonModel.GetHeadTransform().position;
        fxDeath.transform.LookAt(Camera.main.transform.position);

        bool leftCover = IsLeftCover();
        _thirdPersonModel.PlayCutScene(null, PlayerModel.CutSceneType.PlayerWasExploded, leftCover, Vector3.zero);
        Sound.PlayPlayerExplosionSound();
    }

    /// <summary>
    /// Skipped after death and during a zoom animation. The player is put in third person and the
    /// timer-expired scene plays against the existing dummy enemy or a newly spawned one. Setting
    /// _wasDeathCutScenePlayed stops later damage from starting Die.
    /// </summary>
    public void OnMissionTimeIsOver() {
        if (_wasDeathCutScenePlayed)
            return;

        if (InZoomingState)
            return;

        _state.Reset();
        World.HUD.HideRedDotCursor();
        ForcedThirdView();
        var enemy = World.EnemiesManager.DummyUnit;
        if (enemy == null) {
            enemy = World.EnemiesManager.SpawnDummyEnemy();
        }
        enemy.GetNavi().Stop();

        _thirdPersonModel.PlayCutScene(enemy, PlayerModel.CutSceneType.TimerExpired, false, Vector3.zero);

        GameObject enemyObj = _thirdPersonModel.GetTimerExpiredAnimationObjectEnemy();
        enemyObj.gameObject.SetActiveRecursively(true);

        // HACK!!! Manually set reloaded serialized object for this anim!
        enemy.GetBodyHuman().PlayMelee(enemyObj, true, "Take 001");

        _wasDeathCutScenePlayed = true;
        Sound.PlayPlayerStockKillSound();
    }

    /// <summary>
    /// Saves the camera, hides both weapons, and plays the fail scene with the mirror flag opposite
    /// to MakeMeleeKill, shifted MELEE_FAIL_OFFSET to the side. UpdateMovement ends it when the
    /// scene stops.
    /// </summary>
    public void MeleeKillFailed(Unit enemy) {
        if (CurrentAction != Actions.NONE)
            return;

        _sound.PlayMeleeFiledSound();

        _playerView.SaveCameraTransform();

        _primaryWeapon.Hide();
        _secondaryWeapon.Hide();

        bool leftCover = !IsLeftCover();
        Vector3 offset = GetOffsetForMeleeKill(MELEE_FAIL_OFFSET);

        _thirdPersonModel.PlayCutScene(enemy, PlayerModel.CutSceneType.MeleeFail, leftCover, offset);

        MeleeKillWeapon weapon = Singleton.Player.CurrMeleeKillWeapon;
        enemy.GetMind().OnMeleeKilledFailed(weapon);

        _state.SetState((int)EState.MELEE_KILL_FAILED);
        World.HUD.SetThirdPersonCursorVisible(false);

        Singleton.Stats.RegisterMeleeFail();
        _enemyForMeleeKill = enemy;
    }

    /// <summary>
    /// Right cover shifts along the model's right vector and other covers along its left. With
    /// offset 1 and right (1,0,0), the result is (1,0,0) or (-1,0,0).
    /// </summary>
    private Vector3 GetOffsetForMeleeKill(float offset) {
        Vector3 meleeOffset;
        if (IsRightCover()) {
            meleeOffset = _thirdPersonTransform.transform.right * offset;
        }
        else {
            meleeOffset = -_thirdPersonTransform.transform.right * offset;
        }
        return meleeOffset;
    }

    public Vector3 GetThirdPersonForward() {
        return _thirdPersonTransform.transform.forward;
    }

    /// <summary>
    /// Loads the melee weapon, plays the kill scene shifted by that weapon's configured offset,
    /// notifies the enemy's mind, and hides both guns. UpdateMovement rewards the kill once the
    /// scene ends.
    /// </summary>
    public void MakeMeleeKill(Unit enemy) {
        if (CurrentAction != Actions.NONE)
            return;

        _playerView.SaveCameraTransform();

        MeleeKillWeapon currWeapon = Singleton.Player.CurrMeleeKillWeapon;
        currWeapon.LoadResources();

        Vector3 meleeOffset = GetOffsetForMeleeKill(currWeapon.MeleeKillInfo.Offset);

        bool leftCover = IsLeftCover();
        _thirdPersonModel.PlayCutScene(enemy, PlayerModel.CutSceneType.MeleeKill, leftCover, meleeOffset);

        enemy.GetMind().OnMeleeKilled(currWeapon);
        Singleton.Sound.Play(currWeapon.KillSound);

        _primaryWeapon.Hide();
        _secondaryWeapon.Hide();

        _state.SetState((int)EState.MELEE_KILL);
        World.HUD.SetThirdPersonCursorVisible(false);

        Analytics.LogConsumableUsed(currWeapon.NameId, "durable");
    }

    #region Bomb mechanix

    public void DefuseBomb() {
        if (CurrentAction != Actions.NONE)
            return;

        PlayCutScene(PlayerModel.CutSceneType.DefuseBomb, EState.DEFUSE_BOMB_MODE, false);
    }

    public bool CanPlantBomb() {
        return !HaveActiveActions();
    }

    public bool HaveActiveActions() {
        return !(CurrentAction == Actions.NONE);
    }

    /// <summary>
    /// Allowed only with no current action. Any reload is stopped before the planting scene starts.
    /// </summary>
    public void PlantBomb() {
        if (!CanPlantBomb())
            return;

        if (_state.IsInState((int)EState.RELOAD) || _state.IsInState((int)EState.AUTOMATIC_RELOAD) || _state.IsInState((int)EState.SCOPED_RELOAD)) {
            StopReloading(true);
        }

        PlayCutScene(PlayerModel.CutSceneType.PlantingBomb, EState.PLANT_BOMB_MODE, false);
    }

    /// <summary>
    /// Runs without the action check that the other bomb methods use, and hides every point tag.
    /// </summary>
    public void DetonateBomb() {
        PlayCutScene(PlayerModel.CutSceneType.DetonateBomb, EState.DETONATE_BOMB_MODE, false);
        _pointTagsController.HideAllTags();
        Sound.PlayCarsExplodeSound();
    }

    #endregion

    /// <summary>
    /// The camera is saved first so that StopCutScene can put it back. The state flag lets
    /// UpdateMovement detect the end of the scene.
    /// </summary>
    private void PlayCutScene(PlayerModel.CutSceneType type, EState state, bool mirrorCamera) {
        _playerView.SaveCameraTransform();

        ForcedThirdView();

        _thirdPersonModel.PlayCutScene(null, type, mirrorCamera, Vector3.zero);

        _state.SetState((int)state);
        World.HUD.SetThirdPersonCursorVisible(false);
    }

    /// <summary>
    /// Force to third view.
    /// </summary>
    public void ForcedThirdView() {

        // Any run in progress is abandoned: the mover is dropped and camera moves are cancelled
        // before the third-person model is forced on.
        if (IsMoving) {
            _isMoving = false;
            _mover = null;
            _playerView.CancelRotateAndMoveMainCamera();
        }

        SwitchModelTo(_thirdPersonModel);
        _primaryWeapon.Reset();
        _secondaryWeapon.Reset();
        _playerView.ResetMainCameraFOV();
    }

    /// <summary>
    /// The end of this scene is reported through the given delegate, not by the cut-scene polling
    /// in UpdateMovement.
    /// </summary>
    public void PlayTutorialHittingCutScene(PlayerModel.CutSceneCompleteDelegate cutSceneCompleteDelgate) {
        _playerView.SaveCameraTransform();

        ForcedThirdView();

        _thirdPersonModel.PlayTutorialHitting(cutSceneCompleteDelgate);

        _primaryWeapon.Hide();
        _secondaryWeapon.Hide();

        _state.SetState((int)EState.TUTORIAL_HITTING);
    }

    /// <summary>
    /// The weapon finished zooming in. ZOOMED makes ReloadFinished and DrawingInFinished zoom back
    /// in later.
    /// </summary>
    public void ZoomInFinished() {
        CurrentAction = Actions.NONE;

        _state.SetState((int)EState.ZOOMED);
    }

    /// <summary>
    /// After a weapon is drawn in, a zoom that was active is reapplied and a finished weapon switch
    /// releases the action.
    /// </summary>
    public void DrawingInFinished() {
        if (_state.IsInState((int)EState.ZOOMED)) {
            ZoomIn();
        }

        if (CurrentAction == Actions.SWITCH_WEAPON) {
            CurrentAction = Actions.NONE;
        }
    }

    /// <summary>
    /// Called from 3rd person model when anim finished.
    /// </summary>
    public void DrawingOutFinished() {
        // The draw-out began by SwitchView finished, so the camera moves to cover and COVER_IN
        // plays. Its completion releases SWITCH_VIEW and runs any queued action.
        if (_state.IsInState((int)EState.SWITCHING_TO_THIRD_PERSON)) {
            SwitchCameraToThirdView();
            _state.ClearState((int)EState.SWITCHING_TO_THIRD_PERSON);
            CurrentAction = Actions.SWITCH_VIEW;
            _thirdPersonModel.PlayAnimation(ThirdPersonPlayerModel.EAnimation.COVER_IN, GetCurrentCoverAnimationType(), false);
            _state.SetState((int)EState.COVER_IN);
        }
    }

    /// <summary>
    /// Continues whatever the zoom-out was part of: a switch to third person draws the weapon out,
    /// a scoped reload resumes, and a pending weapon switch runs again with the action freed.
    /// </summary>
    public void ZoomOutFinished() {
        if (_state.IsInState((int)EState.SWITCHING_TO_THIRD_PERSON)) {
            _activeWeapon.PlayDrawOutAnimation();
        }

        if (_state.IsInState((int)EState.SCOPED_RELOAD)) {
            Reload();
        }

        if (_state.IsInState((int)EState.SWITCHING_WEAPON)) {
            _state.ClearState((int)EState.SWITCHING_WEAPON);
            if (CurrentAction == Actions.ZOOM_OUT) {
                CurrentAction = Actions.NONE;
            }
            SwitchWeapon();
        }

        if (CurrentAction != Actions.SWITCH_WEAPON) {
            CurrentAction = Actions.NONE;
        }
        _state.ClearState((int)EState.ZOOMED);
    }

    #region Throwing grenade.

    /// <summary>
    /// A grenade whose ID is "0" is thrown at a point 25 units along the camera's forward from the
    /// player. Other grenades need a target unit and turn the model toward it. From first person
    /// this only switches to cover.
    /// </summary>
    public void ThrowGrenade(Unit unit) {
        if (CurrentAction != Actions.NONE)
            return;
        
        if (_state.IsInState((int)EState.RELOAD) || _state.IsInState((int)EState.COVER_RUN_IN))
            return;
        
        if(_isShooting) 
            return;
        
        if(_activeWeapon.IsZooming) 
            return;
        
        if(IsMoving) 
            return;

        if (HasActionsInQuery)
            return;

        if (_state.IsInState((int)EState.GRENADE_THROW))
            return;

        if (InThirdPersonView) {
            if (_state.IsInState((int)EState.KNIFE_MODE)) {
                // not used yet!
            }
            else if (Singleton.Player.CurrentGrenade.ID == "0") {
                if (CurrentAction != Actions.NONE)
                    return;

                _state.SetState((int)EState.GRENADE_THROW);
                _thirdPersonModel.ThrowGrenade(GetCurrentCoverAnimationType(), this.transform.position + _playerView.GetMainCameraTransform().forward * 25.0f);
                CurrentAction = Actions.THROW_GRENADE;
                _sound.PlayFetchItemSound();
                _sound.PlayGrenadeThrowSound();
                Singleton.Player.GrenadeUsed();
                _prevThirdPersonModelRotation = _thirdPersonTransform.rotation;
            }
            else {
                if (CurrentAction != Actions.NONE)
                    return;

                _state.SetState((int)EState.GRENADE_THROW);
                CurrentAction = Actions.THROW_GRENADE;
                _sound.PlayFetchItemSound();
                _sound.PlayGrenadeThrowSound();
                Singleton.Player.GrenadeUsed();

                _prevThirdPersonModelRotation = _thirdPersonTransform.rotation;
                _thirdPersonTransform.LookAt(unit.transform.position);
                _thirdPersonModel.ThrowGrenade(GetCurrentCoverAnimationType(), unit.transform.position);
            }
        }
        else if (InFirstPersonView) {
            SwitchView();
        }
    }

    #endregion

    #region action classes
    /// <summary>
    /// A deferred request. Subclasses call back into the controller's matching method when
    /// NextAction runs them.
    /// </summary>
    abstract class Action {
        public void Execute() {
            ExecuteImpl();
        }

        public abstract void ExecuteImpl();
    }

    class SwitchGrenadeModeAction : Action {
        PlayerController _player = null;
        public SwitchGrenadeModeAction(PlayerController player) : base() {
            _player = player;
        }

        public override void ExecuteImpl() {
            _player.SwitchGrenadeMode();
        }
    }

    class SwitchKnifeModeAction : Action {
        PlayerController _player = null;
        public SwitchKnifeModeAction(PlayerController player) : base() {
            _player = player;
        }

        public override void ExecuteImpl() {
            _player.SwitchKnifeMode();
        }
    }

    /// <summary>
    /// Movement has no completion path into the queue, so after starting the run this action
    /// advances the queue itself.
    /// </summary>
    class MoveByPathAction : Action {
        List<PlayerPoint> _pathPoints = null;
        PlayerController _player = null;
        public MoveByPathAction(PlayerController player, List<PlayerPoint> pathPoints) {
            _pathPoints = pathPoints;
            _player = player;
        }

        public override void ExecuteImpl() {
            _player.MoveByPath(_pathPoints);
            _player.OnActionCompleted(this);
        }
    }

    class ZoomInAction : Action {
        PlayerController _player = null;
        public ZoomInAction(PlayerController player) {
            _player = player;
        }

        public override void ExecuteImpl() {
            _player.ZoomIn();
        }
    }

    class SwitchViewAction : Action {
        PlayerController _player = null;
        public SwitchViewAction(PlayerController player) {
            _player = player;
        }

        public override void ExecuteImpl() {
            _player.SwitchView();
        }
    }

    class SwitchWeaponAction : Action {
        PlayerController _player = null;
        public SwitchWeaponAction(PlayerController player) {
            _player = player;
        }

        public override void ExecuteImpl() {
            _player.SwitchWeapon();
        }
    }

    #endregion
}
