/*
 * Attack cycle for a unit holding cover: it uncovers, aims with an optional laser, fires a series,
 * then takes cover, sometimes after a reload, and idles until the countdown runs out and shot
 * permission has been granted. The unit is marked as in cover and starts from Cover instead of
 * Idle when it is near cover, while repeats are still counted on Idle. Once the unit's node shares
 * the player's front, the body turns to the player a single time, and from then on TurnBody skips
 * the turn toward cover.
 */
using UnityEngine;

namespace NAI
{
    public class AttackSafeExecutor : AttackExecutor
    {
        private bool _didRotateToPlayer;
        
        public AttackSafeExecutor(UnitMind mind, int repeatTimes) : base(mind, repeatTimes)
        {
            _mind.GetUnit().IsInCover = true;

            if (_mind.GetUnit().IsNearCover)
                _thisState = AttackState.Cover;

            _isSafe = true;
        }
        
        public override void OnTick(float deltaTimeSec)
        {
            // bug fix for isNearCover field
            if (!_didRotateToPlayer 
              && _mind.GetUnit().GetNavi().CurrentNode.Front == World.PlayerController.Front
              && !World.PlayerController.IsMoving)
            {
                _mind.GetUnit().GetBodyHuman().TurnBodyToPlayer();
                _didRotateToPlayer = true;
            }
            
            base.OnTick(deltaTimeSec);
        }

        public override void OnPlayerMovementCompleted()
        {
            // bug fix for isNearCover field
            if (_mind.GetUnit().GetNavi().CurrentNode.Front == World.PlayerController.Front)
            {
                _mind.GetUnit().GetBodyHuman().TurnBodyToPlayer();
                _didRotateToPlayer = true;
            }
        }
        
        public override string GetName()
        {
            return "AttackSafeExecutor: " + _thisState.ToString();
        }
        
        protected override bool IsOnCover()
        {
            // Only the Reload state counts as being behind cover here.
            return (AttackState.Reload == _thisState);
        }

        protected override void ChooseNextState()
        {
            // The gesture flag lasts for at most one Idle play after ShowGestureByChange sets it.
            _showGesture = false;

            switch (_thisState)
            {
            case AttackState.Uncover:
                _thisState = AttackState.AimingToPlayer;
                if (_isLaserAiming)
                    StartLaserAiming();
                break;
            case AttackState.AimingToPlayer:
                StartShotState();
                StopLaserAiming();
                break;
            case AttackState.Shot:
                _reloadSkip += 1;
                // When _reloadSkip starts at 0, the third series triggers Reload; when it starts
                // at 1, the second does. It is then randomized again.
                if (_reloadSkip > _reloadSkipCount) {
                    ResetReloadSkip();
                    _thisState = AttackState.Reload;
                } else {
                    _thisState = AttackState.Cover;
                }
                break;
            case AttackState.Reload:
                _thisState = AttackState.Cover;
                break;
            case AttackState.Cover:
                // Clearing IsNearCover here and on Uncover means a later AttackSafeExecutor on
                // this unit starts in Idle unless the flag is set again.
                _mind.GetUnit().IsNearCover = false;
                SetIdleState();
                break;
            case AttackState.Idle:
                // Uncover needs both a used-up idle countdown and granted permission; otherwise
                // Idle repeats.
                if (_idleCount < 0 && _canShoot)
                {
                    _thisState = AttackState.Uncover;
                    _mind.GetUnit().IsNearCover = false;
                }
                else {
                    ShowGestureByChange();
                }
                break;
            default:
                break;
            }
        }

        protected override void TurnBody()
        {
            // bug fix #6774
            if (_didRotateToPlayer) 
            { 
                return;
            }
            
            // Turns toward the cover angle only until the body has been turned to the player.
            float angle = _mind.GetUnit().GetBodyHuman().GetAngleToCover();
            _mind.GetUnit().GetBodyHuman().Rotate(angle, true);
        }
    }
}
