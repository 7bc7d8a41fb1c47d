/*
 * An unsafe attack executor that can also report whether the unit is currently in its shot state.
 */
namespace NAI
{
    public class AttackSpecialExecutor : AttackUnsafeExecutor
    {
        public AttackSpecialExecutor(UnitMind mind, int repeatTimes) : base(mind, repeatTimes)
        {
        }

        public bool IsShooting()
        {
            return _thisState == AttackState.Shot;
        }

        public override string GetName()
        {
            return "AttackSpecialExecutor: " + _thisState.ToString();
        }
    }
}
