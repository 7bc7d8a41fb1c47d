/*
 * Keeps a unit standing in place, playing idle animations. After a set number of completed idle
 * cycles, it turns the unit to glance aside, or back to its starting facing.
 */
using UnityEngine;

namespace NAI
{
    public class GuardExecutor : Executor
    {
        private const float LOOK_AROUND_ANGLE_MIN = 20.0f;
        private const float LOOK_AROUND_ANGLE_MAX = 60.0f;

        private readonly int _idleCyclesBeforeTurn;
        private int _idleCyclesLeft;
        private float _lookAngle;

        public GuardExecutor(UnitMind mind, int idleCyclesBeforeTurn) : base(mind)
        {
            // At least one cycle between turns, so 0 or a negative input becomes 1.
            _idleCyclesBeforeTurn = Mathf.Max(1, idleCyclesBeforeTurn);
            _idleCyclesLeft = _idleCyclesBeforeTurn;
        }

        public override void OnStart()
        {
            _mind.GetUnit().GetNavi().Stop();
            PlayIdle();
        }

        public override void OnAnimationComplete(bool isReverse, string animName)
        {
            // Completions of any animation other than the current idle one are ignored.
            if (_activeAnimation != animName)
                return;

            _idleCyclesLeft--;
            if (_idleCyclesLeft <= 0)
            {
                _idleCyclesLeft = _idleCyclesBeforeTurn;
                LookAround();
            }
            PlayIdle();
        }

        private void LookAround()
        {
            float newAngle = 0.0f;
            // Turns alternate: from straight ahead it picks a random 20 to 60 degree turn to
            // either side, and otherwise it returns to zero. The rotation applied is the
            // difference between the angles, e.g. 35 out and then -35 back.
            if (Mathf.Approximately(_lookAngle, 0.0f))
            {
                newAngle = Random.Range(LOOK_AROUND_ANGLE_MIN, LOOK_AROUND_ANGLE_MAX);
                if (Utils.TossUp())
                    newAngle = -newAngle;
            }

            _mind.GetUnit().GetBodyHuman().Rotate(newAngle - _lookAngle, true);
            _lookAngle = newAngle;
        }

        private void PlayIdle()
        {
            _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayIdleAnimation();
        }

        public override string GetName()
        {
            return "GuardExecutor";
        }
    }
}
