namespace NAI
{
    public abstract class Executor
    {
        protected UnitMind _mind;
        protected string _activeAnimation;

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

        protected void TickTimeLimit(ref float timeLeftSec, float deltaTimeSec)
        {
            if (timeLeftSec < 0.0f)
                return;

            timeLeftSec -= deltaTimeSec;
            if (timeLeftSec <= 0.0f)
            {
                Finish(ExecutorResult.OK);
            }
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnTick(float deltaTimeSec)
        {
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
