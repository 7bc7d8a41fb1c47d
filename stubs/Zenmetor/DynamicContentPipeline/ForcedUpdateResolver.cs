// Stand-in for Zenmetor.DynamicContentPipeline.ForcedUpdateResolver: the game's answer to a forced-update notice: stop or go on.
namespace Zenmetor.DynamicContentPipeline
{
    public class ForcedUpdateResolver
    {
        private bool _isResolved;
        private bool _isStopped;

        public bool IsResolved
        {
            get { return _isResolved; }
        }

        public bool IsStopped
        {
            get { return _isStopped; }
        }

        public void StopPipeline()
        {
            if (_isResolved)
            {
                return;
            }
            _isResolved = true;
            _isStopped = true;
        }

        public void ResumePipeline()
        {
            if (_isResolved)
            {
                return;
            }
            _isResolved = true;
        }
    }
}
