namespace NAI
{
    public class TutorialGuardExecutor : Executor
    {
        public TutorialGuardExecutor(UnitMind mind) : base(mind)
        {
        }

        public override void OnStart()
        {
            _mind.GetUnit().GetNavi().Stop();
            _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayIdleAnimation();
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
