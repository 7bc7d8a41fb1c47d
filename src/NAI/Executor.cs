/*
 * Base for unit AI behaviours that belong to a UnitMind. Subclasses override handlers for start,
 * ticks, animation completion, front changes, shot permission, cancelling and player movement.
 * Finish hands the executor and its result to the mind's OnExecutorFinished. An optional timeout
 * in _timeLeftSec finishes the executor with OK when it runs out.
 */
namespace NAI
{
    public abstract class Executor
    {
        protected UnitMind _mind;
        protected string _activeAnimation;
        /// <summary>
        /// A negative value means no timeout, in which case the base OnTick does nothing.
        /// </summary>
        protected float _timeLeftSec = -1.0f;

        protected Executor(UnitMind mind)
        {
            _mind = mind;
        }

        public void Finish(ExecutorResult result)
        {
            _mind.OnExecutorFinished(this, result);
        }

        protected void PlayIdle()
        {
            _activeAnimation = _mind.GetUnit().GetBodyHuman().PlayIdleAnimation();
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnTick(float deltaTimeSec)
        {
            if (_timeLeftSec < 0.0f)
                return;

            _timeLeftSec -= deltaTimeSec;
            // For example, a 1.0 s timeout with 0.4 s ticks finishes on the third tick.
            if (_timeLeftSec <= 0.0f)
            {
                Finish(ExecutorResult.OK);
            }
        }

        public virtual void OnAnimationComplete(bool isReverse, string animName)
        {
        }

        public virtual void OnNeedToChangeFront(int front)
        {
        }

        public virtual void OnShotAllowed()
        {
        }

        public virtual void OnShotForbidden()
        {
        }

        public virtual void OnCancel()
        {
        }

        public virtual void OnPlayerMovementCompleted()
        {
        }

        public virtual string GetName()
        {
            return GetType().Name;
        }
    }
}
