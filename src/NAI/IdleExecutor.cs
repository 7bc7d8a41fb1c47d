namespace NAI
{
    public class IdleExecutor : Executor
    {
        private int _cyclesLeft;
        private float _timeLeftSec;

        public IdleExecutor(UnitMind mind, int cycles, float timeSec) : base(mind)
        {
            _cyclesLeft = cycles;
            _timeLeftSec = timeSec;
        }

        public override void OnStart()
        {
            if (_cyclesLeft == 0)
            {
                Finish(ExecutorResult.OK);
                return;
            }
            PlayIdle();
        }

        public override void OnTick(float deltaTimeSec)
        {
            if (_timeLeftSec < 0.0f)
                return;

            _timeLeftSec -= deltaTimeSec;
            if (_timeLeftSec <= 0.0f)
            {
                Finish(ExecutorResult.OK);
            }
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

        private void PlayIdle()
        {
            _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayIdleAnimation();
        }

        public override string GetName()
        {
            return "IdleExecutor";
        }
    }
}
