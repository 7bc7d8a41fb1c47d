/*
 * Outcomes an executor passes to its mind when it finishes.
 */
namespace NAI
{
    public enum ExecutorResult
    {
        OK,
        AttackWasCanceled,
        PeaceTimeEnded
    }
}
