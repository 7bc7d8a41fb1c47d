/*
 * Base state machine for a unit's attack cycle of uncovering, aiming, shooting, reloading, taking
 * cover and idling, with the order of states left to subclasses through ChooseNextState. OnStart
 * checks that the unit stands at its node and then joins the scheduler's shot queue, and the first
 * OnShotAllowed or OnShotForbidden call starts the cycle. From then on ChangeState runs when the
 * active animation completes or, for timed states, when the ManualTimer ticked from OnTick
 * expires, and ProcessState starts the new state's animation or timer. Shot permission is
 * requested once per idle countdown and released after each full series, and both finish paths
 * clear the queue entry, the laser and the chest rotation.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NAI
{
    public abstract class AttackExecutor : Executor
    {
        /// <summary>
        /// Reload threshold: subclasses bump _reloadSkip once per finished series and reload when
        /// it goes above this value.
        /// </summary>
        protected const int _reloadSkipCount = 2;
        /// <summary>
        /// Seconds that AimingToPlayer lasts on the timer before the next state.
        /// </summary>
        protected const float _timeForAimingToPlayer = 0.5f;

        protected AttackState _prevState;
        protected AttackState _thisState = AttackState.Idle;
        /// <summary>
        /// Captured in the constructor; each return to this state counts one repeat and is the only
        /// point where a pending cancel takes effect. Subclass constructors that change _thisState
        /// afterwards do not move it.
        /// </summary>
        protected AttackState _initState;

        protected BulletTrail _sniperTrail;

        /// <summary>
        /// Shots still to fire in the current series; StartShotState sets it and Shot decrements
        /// it.
        /// </summary>
        private int _shotsInSeries;

        /// <summary>
        /// Idle plays left before shooting: permission is requested when it reaches 0, and
        /// subclasses allow Uncover once it is negative.
        /// </summary>
        protected int _idleCount;
        protected int _reloadSkip;
        /// <summary>
        /// Cycles through 0..6 so that every seventh ShowGestureByChange call flags a gesture.
        /// </summary>
        private int _idleGestureCount;

        protected ManualTimer _timer = new ManualTimer();
        /// <summary>
        /// True only while a timed state runs; OnTick advances the timer only then, and animation
        /// completion does not change state while it is set.
        /// </summary>
        private bool _useTimer;
        /// <summary>
        /// Set when the repeat budget reaches 0; the next ChangeState still processes one more
        /// state before finishing.
        /// </summary>
        private bool _needToFinishAfterNextState;

        protected bool _needToCancel;
        /// <summary>
        /// Set by CheckDistanceToNode so that the executor ends with OK on the next OnTick rather
        /// than inside OnStart.
        /// </summary>
        private bool _needToCancelImmediateBecauseOfTooFar;
        
        /// <summary>
        /// -1 means unlimited, because ChangeState only counts down positive values.
        /// </summary>
        private int _repeatTimes = -1;

        /// <summary>
        /// Limits AskForShootPermission to one queue request until ResetWaitForShootPermission
        /// re-arms it.
        /// </summary>
        private bool _isFirstPermissionRequest = true;

        /// <summary>
        /// True until the first of OnShotAllowed or OnShotForbidden runs; only that first call
        /// starts the cycle.
        /// </summary>
        private bool _isWaitForShotQueue = true;

        protected bool _isSafe;

        private bool _isLeftShot = true;

        protected bool _canShoot;
        protected bool _showGesture;

        protected readonly bool _isLaserAiming;

        protected enum AttackState
        {
            None,
            Uncover,
            AimingToPlayer,
            SniperWaiting,
            Shot,
            Reload,
            Cover,
            Idle,
        }
        
        /// <summary>
        /// _initState is captured here as Idle, the field default, before any subclass constructor
        /// runs. The constructor also flags the unit as attacking and routes timer expiry to
        /// OnTimerFinished.
        /// </summary>
        public AttackExecutor(UnitMind mind, int repeatTimes) : base(mind)
        {
            _repeatTimes = repeatTimes;
            _initState = _thisState;

            _mind.GetUnit().IsAttack = true;

            _timer.OnTimerFinished = OnTimerFinished;

            _isLaserAiming = _mind.GetUnit().GetProp().Weapon.IsLaserAiming;
            ResetReloadSkip();
        }
        
        protected void ResetReloadSkip()
        {
            // Random.Range with ints excludes the upper bound, so this gives 0 or 1.
            _reloadSkip = Random.Range(0, _reloadSkipCount);
        }

        private void OnTimerFinished()
        {
            // The timer is cleared before ChangeState so that a timed next state can start its own
            // timer.
            ResetTimer();
            ChangeState();
        }

        public override void OnTick(float deltaTimeSec)
        {
            // A failed distance check in OnStart becomes an OK finish here, on the first tick.
            if (_needToCancelImmediateBecauseOfTooFar)
            {
                FinishWithResult(ExecutorResult.OK);
                return;
            }
            // The laser follows the player on every tick, whether or not a timer is running.
            if (null != _sniperTrail) {
                UpdateLaser();
            }
            if (!_useTimer) return;

            _timer.Update(deltaTimeSec);
        }
        
        public override void OnNeedToChangeFront(int front) 
        {
            NavigationNode node = _mind.GetUnit().GetNavi().CurrentNode;
            // A unit with a finite repeat count that is the current target keeps attacking while
            // its node's Front is greater than the requested front. In every other case the attack
            // is marked for cancel, and ChangeState applies it when the cycle returns to
            // _initState.
            if (_repeatTimes != -1 && _mind.GetUnit().IsTarget && node != null && node.Front > front)
                return;
            
            _needToCancel = true;
        }
        
        public override void OnShotAllowed() 
        {
            _canShoot = true;
            // Only the first answer starts the cycle. It processes the current state directly
            // instead of choosing a new one, and the negative count lets an Idle state move on to
            // Uncover at its next change.
            if (_isWaitForShotQueue) {
                _idleCount = -1; // so unit immediately shots
                _isWaitForShotQueue = false;
                TurnBody();
                ProcessState();
            }
        }
        
        public override void OnShotForbidden() 
        {
            // A refusal as the first answer starts the normal idle countdown through
            // OnStartRoutine; later refusals change nothing.
            if (_isWaitForShotQueue) {
                _isWaitForShotQueue = false;
                OnStartRoutine();            
            }
        }
        
        public override void OnStart()
        {
            // Returns early when the unit is off its node, and OnTick then ends the executor.
            if (!CheckDistanceToNode())
                return;
            
            StartImpl();
        }

        protected virtual void StartImpl()
        {
            // Queues the unit for shot permission; the cycle does not start until OnShotAllowed or
            // OnShotForbidden runs.
            World.UnitScheduler.AddToShotQueue(_mind.GetUnit());
        }
        
        protected void OnStartRoutine()
        {
            TurnBody();
            _idleCount = _mind.GetUnit().GetProp().IdleInAttackCount;
            ChangeState();
        }

        public override void OnCancel()
        {
            FinishRoutine();
        }
        
        public override void OnAnimationComplete(bool isReverse, string animName)
        {
            // Completions of any animation other than the one this executor started last are
            // ignored.
            if (_activeAnimation != animName)
                return;

            
            if (_thisState == AttackState.Shot) {
                // Series example: with ShotsInSeries 3, StartShotState sets 3 and each Shot
                // decrements it. The third completion finds 0, releases the permission and moves
                // on.
                if (_shotsInSeries > 0) {
                    Shot();
                    return;
                } else {
                    ResetWaitForShootPermission();
                }
            } 
            
            // Timed states (AimingToPlayer, SniperWaiting) advance from OnTimerFinished instead.
            if (!_useTimer) 
                ChangeState();
        }

        protected void StartTimer(float timeSec)
        {
            _useTimer = true;
            _timer.Start(timeSec);
        }

        private void ResetTimer()
        {
            _timer.Reset();
            _useTimer = false;
        }

        private bool IsCloseEnough(Vector3 pos)
        {
            // A squared distance of 0.25 means within 0.5 world units, checked without a square
            // root.
            return (pos - _mind.GetUnit().transform.position).sqrMagnitude <= 0.25f;
        }
        
        protected bool CheckDistanceToNode()
        {
            // spin positions
            if (_mind.GetUnit().GetNavi().CurrentNode.CoverType >= NavigationNode.NodeCoverType.StandLeft)
            {
                // Cover types from StandLeft upward also accept either spin position beside the
                // node.
                Vector3 leftNodePos = _mind.GetUnit().GetNavi().CurrentNode.GetSpinPos(NavigationNode.SpinType.Left);
                Vector3 rightNodePos = _mind.GetUnit().GetNavi().CurrentNode.GetSpinPos(NavigationNode.SpinType.Right);
                if (IsCloseEnough(leftNodePos) || IsCloseEnough(rightNodePos)) 
                {
                    return true;
                }
            }

            // center position
            if (IsCloseEnough(_mind.GetUnit().GetNavi().CurrentNode.transform.position)) 
            {
                return true;
            }
            
            _needToCancelImmediateBecauseOfTooFar = true;
            return false;
        }
        
        protected void ShowGestureByChange()
        {
            // The counter runs 1..6 and then 0, so every seventh call sets _showGesture; clearing
            // the flag is left to subclasses.
            _idleGestureCount++;
            _idleGestureCount %= 7;
            
            if (_idleGestureCount == 0)
            {
                _showGesture = true;
            }
        }

        /// <summary>
        /// Order matters: the new state is processed, with its animation or timer started, before
        /// the finish checks, so a finishing executor still begins that state. With repeatTimes 1,
        /// entering Idle again drops it to 0 and sets the finish flag, and the following change
        /// processes one more state and then finishes with OK.
        /// </summary>
        private void ChangeState()
        {
            _prevState = _thisState;
            ChooseNextState();
            ProcessState();

            if (_needToFinishAfterNextState)
            {
                FinishWithResult(ExecutorResult.OK);
                return;
            }

            // A pending cancel ends the attack only once the cycle is back at _initState.
            if (_initState == _thisState && _needToCancel)
            {
                FinishWithResult(ExecutorResult.AttackWasCanceled);
                return;
            }

            if (_prevState != _thisState)
            {
                // Only real transitions into _initState count, so repeated Idle plays do not use
                // up repeats.
                if (_repeatTimes > 0 && _initState == _thisState)
                    _repeatTimes--;

                if (_repeatTimes == 0)
                    _needToFinishAfterNextState = true;
            }
        }
        
        private void ProcessState()
        {
            switch (_thisState)
            {
            case AttackState.Uncover:
                Uncover();
                break;
                case AttackState.AimingToPlayer:
                    AimToPlayer();
                    break;
            case AttackState.SniperWaiting:
                // The sniper wait lasts 2 seconds on the timer.
                StartTimer(2f);
                break; 
            case AttackState.Shot:
                Shot();
                break;
            case AttackState.Reload:
                Reload();
                break;
            case AttackState.Cover:
                Cover();
                break;
            case AttackState.Idle:
                Idle();
                break;
                default:
                    break;
            }
        }

        private void AskForShootPermission()
        {
            // Only the first call per series queues the unit.
            if (!_isFirstPermissionRequest)
                return;
            
            _isFirstPermissionRequest = false;
            World.UnitScheduler.AddToShotQueue(_mind.GetUnit());
        }

        /// <summary>
        /// Runs after a finished series and on finish. It drops the permission and leaves the
        /// queue, so the next idle countdown has to ask again.
        /// </summary>
        private void ResetWaitForShootPermission()
        {
            _isFirstPermissionRequest = true;
            _canShoot = false;
            World.UnitScheduler.RemoveFromShotQueue(_mind.GetUnit());
        }

        protected void StartShotState()
        {
            _thisState = AttackState.Shot;
            _shotsInSeries = _mind.GetUnit().GetProp().ShotsInSeries;
            // At least one shot per series, even when the property is 0 or negative.
            if (_shotsInSeries < 1)
                _shotsInSeries = 1;
        }
        
        protected void SetIdleState()
        {
            // Refills the idle countdown each time Idle is entered from another state.
            _idleCount = _mind.GetUnit().GetProp().IdleInAttackCount;
            _thisState = AttackState.Idle;
        }
        
        private void Shot()
        {
            _mind.GetUnit().MarkAsDidShot();
            // Any shot ends peace time for the whole world.
            World.PeaceTime = false;

            if (_mind.GetUnit().GetProp().Weapon.IsProjectile)
            {
                Vector3 playerPos = World.PlayerController.GetHeadTransform().position;
                // Rockets aim half a unit below the player's head.
                playerPos.y -= 0.5f;
                _activeAnimation = _mind.GetUnit().LaunchRocket(playerPos);
            }
            else if (_mind.GetUnit().CanUseGrenade())
            {
                _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayThrowGrenadeAnimation();
            }
            else 
            {
                _activeAnimation = _mind.GetUnit().Shot(_shotsInSeries, _isLeftShot);
            }

            // The count passed to Unit.Shot above is the value before this shot.
            _shotsInSeries--;
            if (_shotsInSeries == 0)
            {
                // A new side is tossed only when the series ends, so every shot in a series uses
                // the same side flag.
                _isLeftShot = Utils.TossUp();
            }
        }

        private void Cover()
        {
            _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayCoverAnimation();
            _mind.GetUnit().GetBodyHuman().ResetChestRotation();
        }

        private void Uncover()
        {
            TurnChestToPlayerImpl();
            _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayUncoverAnimation();
        }
        
        private void AimToPlayer()
        {
            TurnChestToPlayerImpl();
            // The chest turns now; the state then waits _timeForAimingToPlayer seconds on the
            // timer and has no animation of its own.
            StartTimer(_timeForAimingToPlayer);
        }

        private void Reload()
        {
            _mind.GetUnit().GetSound().Play(UnitAudioChannel.Reloading);
            _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayReloadAnimation();
        }
        
        protected void TurnChestToPlayerImpl()
        {
            _mind.GetUnit().GetBodyHuman().TurnChestToPlayer(true, 75);
        }

        protected void Idle()
        {
            // The decrement comes before the check. With IdleInAttackCount 3, the third Idle call
            // reaches 0 and asks for permission, and the fourth leaves -1 so the subclass can
            // uncover if permission was granted.
            _idleCount--;

            ResetChestRotation();
            
            if (_idleCount == 0) // ask a permission to shot but only 1 time
            {
                AskForShootPermission();
            }
            
            // A gesture needs both the flag and a node cover type of StandLeft or above; otherwise
            // the idle-in-cover animation plays.
            if (_showGesture && _mind.GetUnit().GetNavi().CurrentNode.CoverType >= NavigationNode.NodeCoverType.StandLeft) {
                _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayGestureAnimation();
            }
            else 
            {
                _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayIdleInCoverAnimation();
            }
        }

        // sniper
        
        protected void StartLaserAiming()
        {
            // Only one trail exists at a time; a second start is ignored.
            if (null != _sniperTrail)
                return;

            Vector3 fromPos = _mind.GetUnit().GetBody().GetMuzzleDummyTransform().position;
            Vector3 toPos = World.PlayerControllerTransform.position;

            _sniperTrail = World.BulletTrailManager.Show(BulletTrailManager.TrailType.Laser, fromPos, toPos);
        }
        
        protected void StopLaserAiming()
        {
            if (null == _sniperTrail)
                return;

            _sniperTrail.Hide();
            _sniperTrail = null;
        }

        /// <summary>
        /// Fills in the muzzle position, the player's view point (the main camera in first person,
        /// the head transform otherwise) and a vertical offset of -0.5 or -1.5, which callers add
        /// to toPos.y themselves.
        /// </summary>
        protected void GetSniperCoord(ref Vector3 fromPos, ref Vector3 toPos, ref float height)
        {
            bool _isFirstPersonView = World.PlayerController.InFirstPersonView;
            Transform playerHeadTransform = null;

            if (_isFirstPersonView)
            {
                playerHeadTransform = Camera.main.transform;
                height = -0.5f;
            }
            else
            {
                playerHeadTransform = World.PlayerController.GetHeadTransform();
                height = -1.5f;
            }

            fromPos = _mind.GetUnit().GetBody().GetMuzzleDummyTransform().position;
            toPos = playerHeadTransform.position;
        }

        protected virtual void UpdateLaser()
        {          
            Vector3 fromPos = new Vector3();
            Vector3 toPos = new Vector3();
            float height = 0f;
            GetSniperCoord(ref fromPos, ref toPos, ref height);

            // The base laser is a straight line from the muzzle to the lowered view point.
            toPos.y += height;
            _sniperTrail.SetPos(fromPos, toPos);
        }

        protected virtual void ResetChestRotation()
        {
            _mind.GetUnit().GetBodyHuman().ResetChestRotation();
        }
        
        protected abstract bool IsOnCover();
        protected abstract void ChooseNextState();
        protected abstract void TurnBody();
        
        /// <summary>
        /// Shared by cancel and finish: it leaves the shot queue, hides any laser, clears IsAttack
        /// and resets the chest.
        /// </summary>
        private void FinishRoutine()
        {
            ResetWaitForShootPermission();
            StopLaserAiming();
            _mind.GetUnit().IsAttack = false;
            _mind.GetUnit().GetBodyHuman().ResetChestRotation();
        }
        
        private void FinishWithResult(ExecutorResult result)
        {
            FinishRoutine();
            Finish(result);
        }
    }
}
