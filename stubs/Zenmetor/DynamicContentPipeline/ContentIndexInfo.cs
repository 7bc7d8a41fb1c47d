// Stand-in for the Zenmetor content index: where the content came from and the state of each downloadable item.
using System.Collections.Generic;
using Zenmetor.AssetBundles;

namespace Zenmetor.DynamicContentPipeline
{
    public class ContentIndexInfo
    {
        public string source;
        public IEnumerable<AssetBundleInfo> assetBundleInfo;

        public ContentIndexInfo(string source, IEnumerable<AssetBundleInfo> assetBundleInfo)
        {
            this.source = source;
            this.assetBundleInfo = assetBundleInfo;
        }
    }
}
