// Stand-in for Zenmetor.AssetBundles.DownloadManager: download settings; nothing is downloaded here.
namespace Zenmetor.AssetBundles
{
    public static class DownloadManager
    {
        private static int _threadCount = 4;

        public static int ThreadCount
        {
            get { return _threadCount; }
            set { _threadCount = value < 1 ? 1 : value; }
        }
    }
}
