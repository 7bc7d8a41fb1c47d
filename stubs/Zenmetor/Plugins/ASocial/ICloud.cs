// Stand-in for Zenmetor.Plugins.ASocial.ICloud: iCloud is not supported on this machine.
namespace Zenmetor.Plugins.ASocial
{
    public class ICloud
    {
        public bool IsSupported
        {
            get { return false; }
        }

        public bool IsAvailable
        {
            get { return false; }
        }

        public void Update()
        {
        }
    }
}
