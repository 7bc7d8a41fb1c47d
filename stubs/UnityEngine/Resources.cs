// Stand-in for UnityEngine.Resources: text assets read from Assets/Resources/, prefabs built from their description file there (PrefabFile), blank placeholders for other prefabs, clips, textures and materials.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Loads resolve a path under Resources to a file. That file becomes a text asset or a prefab
    /// built from its file; where neither applies, the result is a blank object of the requested
    /// type. Each non-null result is cached by type name and path until ClearCache runs.
    /// </summary>
    public class TextAsset : Object
    {
        private readonly string _text;

        public TextAsset()
            : this("")
        {
        }

        public TextAsset(string text)
        {
            _text = text ?? "";
        }

        public string text { get { return _text; } }

        public override string ToString()
        {
            return _text;
        }
    }

    public static class Resources
    {
        private static readonly string[] _textExtensions = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml" };
        private static readonly string[] _assetExtensions = { ".prefab", ".fbx", ".wav", ".mp3", ".ogg", ".png", ".jpg", ".tga", ".psd", ".mat", ".asset", ".anim" };
        private const int PlaceholderTextureSize = 64;
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        private static string _assetsFolder;

        // Lengths in seconds of the sound clips that the art would hold, by path; the host (or a test) fills it, and a placeholder clip reads it.
        public static readonly Dictionary<string, float> ClipLengths = new Dictionary<string, float>();

        public static string AssetsFolder
        {
            get
            {
                if (_assetsFolder == null || !Directory.Exists(_assetsFolder))
                {
                    _assetsFolder = Environment.GetEnvironmentVariable("CK2_ASSETS") ?? FindAssetsFolder(Directory.GetCurrentDirectory()) ?? FindAssetsFolder(AppContext.BaseDirectory) ?? Path.Combine(Directory.GetCurrentDirectory(), "Assets");
                }
                return _assetsFolder;
            }
        }

        private static string FindAssetsFolder(string start)
        {
            for (DirectoryInfo dir = string.IsNullOrEmpty(start) ? null : new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "Assets");
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
            return null;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                return null;
            }
            Type type = systemTypeInstance ?? typeof(Object);
            string key = type.FullName + "|" + path;
            Object cached;
            if (_cache.TryGetValue(key, out cached) && cached != null)
            {
                return cached;
            }
            Object asset = Create(path, type);
            if (asset != null)
            {
                _cache[key] = asset;
            }
            return asset;
        }

        private static Object Create(string path, Type type)
        {
            string file = FindFile(path);
            bool isText = file != null && Array.IndexOf(_textExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0;
            if (type.IsAssignableFrom(typeof(TextAsset)) && isText)
            {
                return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
            }
            if (type == typeof(TextAsset) || typeof(TextAsset).IsAssignableFrom(type))
            {
                return null;
            }
            if (PrefabFile.Exists(file) && (type.IsAssignableFrom(typeof(GameObject)) || type == typeof(Transform)))
            {
                GameObject prefab = PrefabFile.Build(file, LastSegment(path), Load);
                return type == typeof(Transform) ? (Object)prefab.transform : prefab;
            }
            return Placeholder(path, type);
        }

        /// <summary>
        /// Unity's Load returns null when nothing exists at the path. This stub instead returns a
        /// fresh blank object for game objects, transforms, clips, textures, materials and other
        /// Object types with a parameterless constructor.
        /// </summary>
        public static Object Placeholder(string path, Type type)
        {
            type = type ?? typeof(Object);
            if (type.IsAssignableFrom(typeof(GameObject)) || type == typeof(Transform))
            {
                GameObject prefab = new GameObject(LastSegment(path), false);
                prefab._placeholder = true;
                return type == typeof(Transform) ? (Object)prefab.transform : prefab;
            }
            if (type == typeof(AudioClip))
            {
                AudioClip clip = AudioClip.Create(path, 0, 1, 44100, false, false);
                clip._placeholderPath = path;
                return clip;
            }
            if (type == typeof(Texture) || type == typeof(Texture2D))
            {
                return new Texture2D(PlaceholderTextureSize, PlaceholderTextureSize) { name = path };
            }
            if (type == typeof(Material))
            {
                return new Material((Shader)null) { name = path };
            }
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Component).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                Object placeholder = (Object)Activator.CreateInstance(type);
                placeholder.name = path;
                return placeholder;
            }
            return null;
        }

        private static string LastSegment(string path)
        {
            string trimmed = path.TrimEnd('/');
            int slash = trimmed.LastIndexOf('/');
            string segment = slash < 0 ? trimmed : trimmed.Substring(slash + 1);
            string extension = Path.GetExtension(segment).ToLowerInvariant();
            return Array.IndexOf(_assetExtensions, extension) >= 0 ? segment.Substring(0, segment.Length - extension.Length) : segment;
        }

        private static string FindFile(string path)
        {
            string full = Path.Combine(AssetsFolder, "Resources", path.Replace('/', Path.DirectorySeparatorChar));
            string directory = Path.GetDirectoryName(full);
            if (directory == null || !Directory.Exists(directory))
            {
                return null;
            }
            string fileName = Path.GetFileName(full);
            foreach (string candidate in Directory.GetFiles(directory, fileName + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(candidate) == fileName && !candidate.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Ignored here, and the cached entry stays, whereas Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        internal static void ClearCache()
        {
            _cache.Clear();
        }
    }
}
