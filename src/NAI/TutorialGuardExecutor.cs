namespace NAI
{
    public class TutorialGuardExecutor : IdleExecutor
    {
        public TutorialGuardExecutor(UnitMind mind, float timeSec) : base(mind, -1, timeSec)
        {
        }

        public override void OnStart()
        {
            _mind.GetUnit().GetNavi().Stop();
            base.OnStart();
        }

        public override string GetName()
        {
            return "TutorialGuardExecutor";
        }
    }
}
