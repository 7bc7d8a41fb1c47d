namespace NAI
{
    public class TutorialGuardExecutor : Executor
    {
        private float _timeLeftSec;

        public TutorialGuardExecutor(UnitMind mind, float timeSec) : base(mind)
        {
            _timeLeftSec = timeSec;
        }

        public override void OnStart()
        {
            _mind.GetUnit().GetNavi().Stop();
            PlayIdle();
        }

        public override void OnTick(float deltaTimeSec)
        {
            TickTimeLimit(ref _timeLeftSec, deltaTimeSec);
        }

        public override void OnAnimationComplete(bool isReverse, string animName)
        {
            if (_activeAnimation != animName)
                return;

            PlayIdle();
        }

        public override string GetName()
        {
            return "TutorialGuardExecutor";
        }
    }
}
