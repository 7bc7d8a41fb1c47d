/*
 * Attack executor for a unit fighting out of cover. It clears the unit's cover flag at
 * construction, never counts as on cover, and turns the whole body to the player. Its own state
 * cycle runs uncover, aim, shot, an optional reload, cover, then idle.
 */
namespace NAI
{
    public class AttackUnsafeExecutor : AttackExecutor
    {
        public AttackUnsafeExecutor(UnitMind mind, int repeatTimes) : base(mind, repeatTimes)
        {
            _mind.GetUnit().IsInCover = false;
            _isSafe = false;
        }

        public override string GetName()
        {
            return "AttackUnsafeExecutor: " + _thisState.ToString();
        }

        protected override bool IsOnCover()
        {
            return false;
        }

        protected override void ChooseNextState()
        {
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
                // Reload comes only after more than _reloadSkipCount shots. For example, with a
                // count of 2 and the counter starting at 0, shots one and two go to Cover and the
                // third goes to Reload.
                if (_reloadSkip > _reloadSkipCount)
                {
                    ResetReloadSkip();
                    _thisState = AttackState.Reload;
                }
                else
                {
                    _thisState = AttackState.Cover;
                }
                break;
            case AttackState.Reload:
                _thisState = AttackState.Cover;
                break;
            case AttackState.Cover:
                SetIdleState();
                break;
            case AttackState.Idle:
                // Idle moves to Uncover only once _idleCount is negative and shooting is allowed;
                // otherwise the state stays Idle.
                if (_idleCount < 0 && _canShoot)
                {
                    _thisState = AttackState.Uncover;
                }
                break;
            default:
                break;
            }
        }

        protected override void TurnBody()
        {
            _mind.GetUnit().GetBodyHuman().TurnBodyToPlayer();
        }
    }
}
