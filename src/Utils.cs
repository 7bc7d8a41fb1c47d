/*
 * Shared static helpers for Unity code. They search transform hierarchies by name or component
 * type, load and instantiate assets, load XML configs, give the time and format numbers, do random
 * and angle math, and apply bulk changes to renderers, layers and skinned-mesh bones. The methods
 * are independent of one another. Several lookups build on FindTransform, and both instantiate
 * helpers go through InstantiateLoaded for a single null check and log message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;
using Zenmetor.AssetBundles;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static class Utils
{
    /// <summary>
    /// List wrapper whose GetItem never reads outside the range of a non-empty list.
    /// </summary>
    public class StoredList<T>
    {
        private readonly List<T> _items = new List<T>();

        public int Count
        {
            get { return _items.Count; }
        }

        public void Add(T item)
        {
            _items.Add(item);
        }

        public T GetItem(int index)
        {
            // Out-of-range indices clamp to the ends: with four items, -3 reads item 0 and 10
            // reads item 3.
            return _items[Mathf.Clamp(index, 0, _items.Count - 1)];
        }

        public T Find(Predicate<T> match)
        {
            return _items.Find(match);
        }
    }

    public static Transform FindTransform(this Transform root, string name, bool includeInactive = false)
    {
        // The search covers root itself and all its descendants and returns the first name match
        // in hierarchy order.
        foreach (Transform child in root.gameObject.GetComponentsInChildren<Transform>(includeInactive))
        {
            if (child.name == name)
            {
                return child;
            }
        }
        // Falls back to Transform.Find, which also resolves slash-separated paths below root.
        return root.Find(name);
    }

    public static GameObject FindObject(GameObject root, string name, bool includeInactive = false)
    {
        Transform found = FindTransform(root.transform, name, includeInactive);
        return found != null ? found.gameObject : null;
    }

    public static T FindComponent<T>(Transform root, string name, bool includeInactive = false) where T : Component
    {
        Transform found = FindTransform(root, name, includeInactive);
        return found != null ? found.GetComponent<T>() : null;
    }

    public static T FindComponent<T>(GameObject root, string name, bool includeInactive = false) where T : Component
    {
        return FindComponent<T>(root.transform, name, includeInactive);
    }

    public static T FindComponentInParents<T>(Transform transform) where T : Component
    {
        // The starting transform is checked before its parents, so the nearest component wins.
        for (; transform != null; transform = transform.parent)
        {
            T[] components = transform.GetComponents<T>();
            if (components.Length > 0)
            {
                return components[0];
            }
        }
        return null;
    }

    public static Transform FindTransformInParents(Transform transform, string name)
    {
        // Returns null when neither the transform nor any ancestor has the name.
        while (transform != null && transform.name != name)
        {
            transform = transform.parent;
        }
        return transform;
    }

    public static T FindObjectOfType<T>() where T : Object
    {
        return Object.FindObjectOfType(typeof(T)) as T;
    }

    public static GameObject LoadAndInstantiateFromAssetBundles(string path)
    {
        return InstantiateLoaded(AssetBundles.Load(path), path);
    }

    public static GameObject LoadAndInstantiateFromResources(string path)
    {
        return InstantiateLoaded(Resources.Load(path), path);
    }

    private static GameObject InstantiateLoaded(Object original, string path)
    {
        if (original == null)
        {
            Debug.LogError("Utils: can't load " + path);
            return null;
        }
        // The cast yields null when the loaded asset is not a GameObject.
        return Object.Instantiate(original) as GameObject;
    }

    public static string GetConfigsCachePath(string name)
    {
        // Downloaded configs live in a Configs folder under the persistent data path, one name.xml
        // file per config.
        return Path.Combine(Application.persistentDataPath, "Configs", name + ".xml");
    }

    public static XmlDocument LoadXMLConfigFromAssetBundleAsXML(string name)
    {
        return LoadDynamicContentXmlDocument(name);
    }

    public static XmlDocument LoadDynamicContentXmlDocument(string name)
    {
        XmlDocument document = new XmlDocument();
        string cachePath = GetConfigsCachePath(name);
        // A downloaded copy takes precedence over the bundled file in the Configs/XML folder under
        // the data path; XmlDocument.Load throws if the bundled file is missing too.
        if (File.Exists(cachePath))
        {
            document.Load(cachePath);
            Debug.Log("Config " + name + " loaded from the downloaded content " + cachePath);
            return document;
        }
        string path = Path.Combine(Application.dataPath, "Configs", "XML", name + ".xml");
        document.Load(path);
        Debug.Log("Config " + name + " loaded from " + path);
        return document;
    }

    public static string LoadStringAttributeFromNode(XmlNode node, string name)
    {
        return XmlHelper.GetStringAttribute(node, name);
    }

    public static DateTime GetCurrentLocalDateTime()
    {
        return DateTime.Now;
    }

    public static DateTime GetCurrentUTCDateTime()
    {
        return DateTime.UtcNow;
    }

    public static int UnixTime()
    {
        // Seconds since the Unix epoch in UTC, narrowed to int.
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static bool IsNetworkReachable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public static string SplitWithCommas(this int value)
    {
        // The invariant culture keeps comma group separators whatever the device locale: 1234567
        // becomes "1,234,567" and -1500 becomes "-1,500".
        return value.ToString("#,0", CultureInfo.InvariantCulture);
    }

    public static bool TossUp()
    {
        // The integer range excludes 2, so 0 and 1 come out with equal chance.
        return Random.Range(0, 2) == 0;
    }

    public static float GetAngleH(Vector3 direction, Vector3 forward)
    {
        // Each Atan2(x, z) is a heading around the vertical axis, zero along +Z. Direction (1,0,0)
        // against forward (0,0,1) gives 90 minus 0, so 90 degrees before CorrectAngle.
        return AngleController.CorrectAngle((Mathf.Atan2(direction.x, direction.z) - Mathf.Atan2(forward.x, forward.z)) * Mathf.Rad2Deg);
    }

    public static float GetAngleV(Vector3 direction)
    {
        // Elevation above the horizontal plane: (0,1,1) gives Atan2(1, 1) = 45 degrees, and a
        // downward vector gives a negative angle.
        return Mathf.Atan2(direction.y, new Vector2(direction.x, direction.z).magnitude) * Mathf.Rad2Deg;
    }

    public static void SetLayerToRenderers(GameObject root, string layer)
    {
        int layerId = LayerMask.NameToLayer(layer);
        // Only objects that carry a Renderer change layer, inactive ones included.
        foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
        {
            renderer.gameObject.layer = layerId;
        }
    }

    public static void SetLayerToTransforms(GameObject root, string layer)
    {
        int layerId = LayerMask.NameToLayer(layer);
        // Every object in the hierarchy changes layer, root and inactive objects included.
        foreach (Transform transform in root.GetComponentsInChildren<Transform>(true))
        {
            transform.gameObject.layer = layerId;
        }
    }

    public static void UseLightProbes(GameObject root)
    {
        foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
        {
            renderer.useLightProbes = true;
        }
    }

    public static void ReplaceBonesByRootBones(GameObject model, GameObject rootBones, bool includeInactive = false)
    {
        Transform root = rootBones.transform;
        foreach (SkinnedMeshRenderer skin in model.GetComponentsInChildren<SkinnedMeshRenderer>(includeInactive))
        {
            Transform[] bones = skin.bones;
            for (int i = 0; i < bones.Length; ++i)
            {
                // Each bone is matched by name anywhere under rootBones, inactive objects
                // included; null or unmatched bones keep their old transform.
                Transform bone = bones[i] != null ? root.FindTransform(bones[i].name, true) : null;
                if (bone != null)
                {
                    bones[i] = bone;
                }
            }
            // The array is written back so that the renderer uses the remapped bones.
            skin.bones = bones;
        }
    }
}
