/*
 * Executor for a unit reacting to an alert: construction marks the unit as alerted, start stops
 * navigation and plays the body's alert animation, and completion of that same animation finishes
 * with PeaceTimeEnded.
 */
using UnityEngine;

namespace NAI
{
	public class AlertExecutor : Executor
	{
        public AlertExecutor(UnitMind mind) : base(mind)
        {
            _mind.GetUnit().MarkAsAlerted();
        }
        
        public override void OnAnimationComplete(bool isReverse, string animName)
        {
            if (_activeAnimation != animName)
                return;

            Finish(ExecutorResult.PeaceTimeEnded);
        }
        
        public override void OnStart()
        {
            _mind.GetUnit().GetNavi().Stop();
            _activeAnimation = _mind.GetUnit().GetBodyHuman().Alert();
        }

        public override string GetName()
        {
            return "AlertExecutor";
        }
    }
}
