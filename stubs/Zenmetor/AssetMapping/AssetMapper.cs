// Stand-in for Zenmetor.AssetMapping.AssetMapper: logs the tagged (default) group and keeps the groups that replace its assets.
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.AssetMapping
{
    public class AssetMapper
    {
        private static readonly AssetMapper _instance = new AssetMapper();

        private readonly List<AssetBundleGroupLoader> _loaders = new List<AssetBundleGroupLoader>();

        public static AssetMapper Instance
        {
            get { return _instance; }
        }

        public IList<AssetBundleGroupLoader> Groups
        {
            get { return _loaders.AsReadOnly(); }
        }

        public void TagGroup(AssetGroup group)
        {
            Debug.Log("AssetMapper: tagged group " + (group != null ? group.name : "none"));
        }

        public void AddGroup(AssetBundleGroupLoader loader)
        {
            if (loader == null || _loaders.Exists(l => l.AssetPath == loader.AssetPath))
            {
                return;
            }
            _loaders.Add(loader);
            loader.Load();
        }
    }
}
