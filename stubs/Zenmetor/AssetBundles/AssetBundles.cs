// Stand-in for Zenmetor.AssetBundles.AssetBundles: loads "Assets/..." paths from the project folder; text files as TextAssets, prefabs from their description file (PrefabFile), other art as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Zenmetor.AssetBundles
{
    public static class AssetBundles
    {
        private static readonly string[] _textExtensions = { ".xml", ".txt", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml" };
        private static readonly string[] _prefabExtensions = { ".prefab", ".fbx", ".obj", ".dae", ".blend", ".max", ".ma", ".mb" };
        private static readonly string[] _audioExtensions = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };
        private static readonly string[] _textureExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif", ".tif", ".tiff", ".exr" };
        private static readonly string[] _materialExtensions = { ".mat" };
        private const string GroupExtension = ".asset";

        private static readonly Dictionary<string, UnityEngine.Object> _placeholders = new Dictionary<string, UnityEngine.Object>();

        public static string ProjectFolder
        {
            get { return Path.GetFullPath(Path.Combine(Application.dataPath, "..")); }
        }

        public static string GetFullPath(string assetPath)
        {
            if (Path.IsPathRooted(assetPath))
            {
                return assetPath;
            }
            return Path.Combine(ProjectFolder, assetPath.Replace('/', Path.DirectorySeparatorChar));
        }

        public static bool Contains(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (File.Exists(GetFullPath(path)))
            {
                return true;
            }
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (extension == GroupExtension)
            {
                return File.Exists(GetFullPath(Path.ChangeExtension(path, ".xml")));
            }
            return ArtType(extension) != null;
        }

        public static UnityEngine.Object Load(string path)
        {
            return Load(path, null);
        }

        public static UnityEngine.Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (type == null || type == typeof(UnityEngine.Object))
            {
                if (Array.IndexOf(_textExtensions, extension) >= 0)
                {
                    return LoadText(path);
                }
                type = ArtType(extension);
                if (type == null)
                {
                    return null;
                }
            }
            if (typeof(TextAsset).IsAssignableFrom(type))
            {
                return LoadText(path);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !Contains(path))
            {
                return null;
            }
            // Art that is neither text nor a prefab with a description file comes back as a blank
            // placeholder in this stub, not a real texture, clip or material from a bundle.
            return GetPlaceholder(path, type);
        }

        private static TextAsset LoadText(string path)
        {
            string file = GetFullPath(path);
            if (!File.Exists(file))
            {
                Debug.Log("AssetBundles: no asset at " + path);
                return null;
            }
            return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
        }

        private static UnityEngine.Object GetPlaceholder(string path, Type type)
        {
            string key = type.FullName + "|" + path;
            UnityEngine.Object placeholder;
            if (_placeholders.TryGetValue(key, out placeholder) && placeholder != null)
            {
                return placeholder;
            }
            string file = GetFullPath(path);
            if (PrefabFile.Exists(file) && (type.IsAssignableFrom(typeof(GameObject)) || type == typeof(Transform)))
            {
                GameObject prefab = PrefabFile.Build(file, Path.GetFileNameWithoutExtension(path), Load);
                placeholder = type == typeof(Transform) ? (UnityEngine.Object)prefab.transform : prefab;
            }
            else
            {
                placeholder = Resources.Placeholder(path, type);
            }
            if (placeholder != null)
            {
                if (!(placeholder is GameObject) && !(placeholder is Component))
                {
                    placeholder.name = Path.GetFileNameWithoutExtension(path);
                }
                _placeholders[key] = placeholder;
            }
            return placeholder;
        }

        private static Type ArtType(string extension)
        {
            if (Array.IndexOf(_prefabExtensions, extension) >= 0)
            {
                return typeof(GameObject);
            }
            if (Array.IndexOf(_audioExtensions, extension) >= 0)
            {
                return typeof(AudioClip);
            }
            if (Array.IndexOf(_textureExtensions, extension) >= 0)
            {
                return typeof(Texture2D);
            }
            if (Array.IndexOf(_materialExtensions, extension) >= 0)
            {
                return typeof(Material);
            }
            return null;
        }
    }
}
