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
            _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayIdleAnimation();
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

            _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayIdleAnimation();
        }

        public override string GetName()
        {
            return "TutorialGuardExecutor";
        }
    }
}
