/*
 * Holds a unit still as a guard: on start it stops the unit's navigation and plays idle, and plays
 * idle again whenever the animation it started finishes.
 */
namespace NAI
{
    public class TutorialGuardExecutor : Executor
    {
        public TutorialGuardExecutor(UnitMind mind, float timeSec) : base(mind)
        {
            _timeLeftSec = timeSec;
        }

        public override void OnStart()
        {
            _mind.GetUnit().GetNavi().Stop();
            PlayIdle();
        }

        public override void OnAnimationComplete(bool isReverse, string animName)
        {
            if (_activeAnimation == animName)
                PlayIdle();
        }

        public override string GetName()
        {
            return "TutorialGuardExecutor";
        }
    }
}
