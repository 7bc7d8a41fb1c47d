// Stand-in for Zenmetor.AssetBundles.AssetBundleInfo: one downloadable item of the content index and how its download went.
namespace Zenmetor.AssetBundles
{
    public class AssetBundleInfo
    {
        public string name;
        public UnityEngine.Object assetBundle;
        public DownloadInfo downloadInfo = new DownloadInfo();

        public AssetBundleInfo(string name)
        {
            this.name = name;
        }
    }
}
