/*
 * Plays idle animations for a number of cycles, with the base timeout as an optional second limit;
 * whichever runs out first finishes the executor.
 */
namespace NAI
{
    public class IdleExecutor : Executor
    {
        private int _cyclesLeft;

        public IdleExecutor(UnitMind mind, int cycles, float timeSec) : base(mind)
        {
            _cyclesLeft = cycles;
            _timeLeftSec = timeSec;
        }

        public override void OnStart()
        {
            // Zero cycles finish at once. A negative count never counts down, so only the timeout
            // can end the executor.
            if (_cyclesLeft == 0)
            {
                Finish(ExecutorResult.OK);
                return;
            }
            PlayIdle();
        }

        public override void OnAnimationComplete(bool isReverse, string animName)
        {
            if (_activeAnimation != animName)
                return;

            if (_cyclesLeft > 0)
            {
                _cyclesLeft--;
                if (_cyclesLeft == 0)
                {
                    Finish(ExecutorResult.OK);
                    return;
                }
            }
            PlayIdle();
        }

        public override string GetName()
        {
            return "IdleExecutor";
        }
    }
}
