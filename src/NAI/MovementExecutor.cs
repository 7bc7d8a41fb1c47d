/*
 * Sends a unit to a navigation node in the given move mode, and finishes once navigation reports
 * that it is no longer moving.
 */
namespace NAI
{
    public class MovementExecutor : Executor
    {
        private readonly NavigationNode _destination;
        private readonly UnitNavi.MoveMode _mode;

        public MovementExecutor(UnitMind mind, NavigationNode destination, UnitNavi.MoveMode mode) : base(mind)
        {
            _destination = destination;
            _mode = mode;
        }

        public override void OnStart()
        {
            Unit unit = _mind.GetUnit();
            // The cover, near-cover and sitting flags and the chest rotation are cleared before
            // the move starts.
            unit.IsInCover = false;
            unit.IsNearCover = false;
            unit.IsSit = false;
            unit.GetBodyHuman().ResetChestRotation();

            unit.GetNavi().MoveTo(_destination, _mode);
            _activeAnimation = unit.GetBodyHuman().PlayMoveAnimation(_mode);
        }

        public override void OnTick(float deltaTimeSec)
        {
            if (!_mind.GetUnit().GetNavi().IsMoving)
            {
                Finish(ExecutorResult.OK);
            }
        }

        public override void OnCancel()
        {
            // Cancelling stops navigation, so the unit doesn't keep walking once the executor is
            // cancelled.
            _mind.GetUnit().GetNavi().Stop();
        }

        public override string GetName()
        {
            return "MovementExecutor";
        }
    }
}
