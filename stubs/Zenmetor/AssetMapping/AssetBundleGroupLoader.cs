// Stand-in for Zenmetor.AssetMapping.AssetBundleGroupLoader: loads the asset group stored at a path.
using UnityEngine;

namespace Zenmetor.AssetMapping
{
    public class AssetBundleGroupLoader
    {
        private readonly string _assetPath;
        private AssetGroup _group;

        public AssetBundleGroupLoader(string assetPath)
        {
            _assetPath = assetPath;
        }

        public string AssetPath
        {
            get { return _assetPath; }
        }

        public AssetGroup Load()
        {
            if (_group == null)
            {
                _group = Zenmetor.AssetBundles.AssetBundles.Load(_assetPath, typeof(AssetGroup)) as AssetGroup;
                if (_group == null)
                {
                    Debug.Log("AssetMapping: no asset group at " + _assetPath);
                }
            }
            return _group;
        }
    }
}
