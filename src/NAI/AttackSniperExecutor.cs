/*
 * Sniper variant of the cover attack. It has no repeat limit (-1) and ignores front changes, so
 * the repeat and cancel checks in ChangeState never end it. Its cycle adds a two-second
 * SniperWaiting state between aiming and firing, during which a laser sweeps sideways across the
 * player before the shot. Unlike the base cover cycle, it neither clears IsNearCover nor triggers
 * idle gestures.
 */
using UnityEngine;

namespace NAI
{
    public class AttackSniperExecutor : AttackSafeExecutor
    {
        public AttackSniperExecutor(UnitMind mind) : base(mind, -1)
        {

        }

        public override string GetName()
        {
            return "AttackSniperExecutor: " + _thisState.ToString();
        }

        public override void OnNeedToChangeFront(int front) { }

        protected override void ChooseNextState()
        {
            switch (_thisState)
            {
            case AttackState.Uncover:
                _thisState = AttackState.AimingToPlayer;
                break;
                case AttackState.AimingToPlayer:
                    _thisState = AttackState.SniperWaiting;
                    // The laser starts as the timed wait begins and is hidden just before the
                    // series.
                    StartLaserAiming();
                    break;
                case AttackState.SniperWaiting:
                    StopLaserAiming();
                StartShotState();
                    break;
                case AttackState.Shot:
                _reloadSkip += 1;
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
                    if (_idleCount < 0 && _canShoot)
                    {
                    _thisState = AttackState.Uncover;
                    }
                    break;
                default:
                    break;
                }
            }

        protected override void UpdateLaser()
        {
            Vector3 fromPos = new Vector3();
            Vector3 toPos = new Vector3();
            float height = 0f;
            GetSniperCoord(ref fromPos, ref toPos, ref height);

            Vector3 dir = Vector3.Normalize(toPos - fromPos);
            // Horizontal axis perpendicular to the aim direction.
            Vector3 right = Vector3.Cross(Vector3.up, dir);

            // Sideways sweep for timer progress p: sin makes one full swing, while cos(π(1 − p/4))
            // moves from -1 to about -0.71. At p = 0.25 the offset is 1 × 0.5 × -0.98 ≈ -0.49
            // along right, and at p = 0, 0.5 and 1 the laser is on target.
            float sin = Mathf.Sin(_timer.GetProgress() * Mathf.PI * 2);
            float cos = Mathf.Cos(Mathf.PI * (1 - _timer.GetProgress() * 0.25f));
            toPos += right * sin * 0.5f * cos;

            toPos.y += height;
            _sniperTrail.SetPos(fromPos, toPos);
        }
    }
}
