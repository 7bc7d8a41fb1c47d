/*
 * Keeps a unit stunned for a number of stun animation cycles. It stops the unit's movement and
 * plays the stun sound, then clears the stun flag and finishes.
 */
namespace NAI
{
    public class StunExecutor : Executor
    {
        private int _cyclesLeft;

        public StunExecutor(UnitMind mind, int cycles) : base(mind)
        {
            // At least one cycle, so 0 or a negative input becomes 1.
            _cyclesLeft = cycles < 1 ? 1 : cycles;
        }

        public override void OnStart()
        {
            Unit unit = _mind.GetUnit();
            unit.IsStunned = true;
            unit.GetSound().Play(UnitAudioChannel.Stunned);
            if (unit.GetNavi() != null)
                unit.GetNavi().Stop();
            unit.GetBodyHuman().ResetChestRotation();
            _activeAnimation = unit.GetBodyHuman().PlayStunAnimation();
        }

        public override void OnAnimationComplete(bool isReverse, string animName)
        {
            // Only completions of the current stun animation count toward the cycles.
            if (_activeAnimation != animName)
                return;

            _cyclesLeft--;
            if (_cyclesLeft <= 0)
            {
                _mind.GetUnit().IsStunned = false;
                Finish(ExecutorResult.OK);
                return;
            }
            _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayStunAnimation();
        }

        public override void OnCancel()
        {
            // The flag is cleared on cancel too, so an interrupted stun doesn't leave the unit
            // marked as stunned.
            _mind.GetUnit().IsStunned = false;
        }

        public override string GetName()
        {
            return "StunExecutor";
        }
    }
}
