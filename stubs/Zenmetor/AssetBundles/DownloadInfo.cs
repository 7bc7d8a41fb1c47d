// Stand-in for Zenmetor.AssetBundles.DownloadInfo: how the download of one content item went.
namespace Zenmetor.AssetBundles
{
    public class DownloadInfo
    {
        public string LatestError = string.Empty;
    }
}
