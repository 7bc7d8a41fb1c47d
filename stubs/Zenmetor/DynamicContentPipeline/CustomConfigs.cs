// Stand-in for Zenmetor.DynamicContentPipeline.CustomConfigs: the registry of A/B-tested config files the content update fetches.
using System.Collections.Generic;

namespace Zenmetor.DynamicContentPipeline
{
    public static class CustomConfigs
    {
        private static readonly List<DownloadableFile> _files = new List<DownloadableFile>();

        public static IList<DownloadableFile> Files
        {
            get { return _files.AsReadOnly(); }
        }

        public static void RegisterABTestedDownloadableFile(string abKey, string cachePath, string defaultAssetPath)
        {
            _files.RemoveAll(f => f.AbKey == abKey);
            _files.Add(new DownloadableFile(abKey, cachePath, defaultAssetPath));
        }

        public class DownloadableFile
        {
            public readonly string AbKey;
            public readonly string CachePath;
            public readonly string DefaultAssetPath;

            public DownloadableFile(string abKey, string cachePath, string defaultAssetPath)
            {
                AbKey = abKey;
                CachePath = cachePath;
                DefaultAssetPath = defaultAssetPath;
            }
        }
    }
}
