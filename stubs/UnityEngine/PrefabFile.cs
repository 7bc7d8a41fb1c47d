// Stand-in for a prefab's serialized data: a plain XML file at the prefab's path describing its objects, components and inspector fields, built into a blank placeholder prefab.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace UnityEngine
{
    // <prefab tag="" layer="" active=""> holds <object name="" tag="" layer="" active=""> children and <component type="TypeName"> parts;
    // a component's <field name=""> takes value="..." (number, bool, string, enum, Color "r,g,b,a", Vector2/3 "x,y[,z]"),
    // ref="Child/Path" (that object, or the component of the field's type on it; "" is the root) or asset="path" (loaded by the same loader),
    // and arrays or lists take repeated <item .../> children.
    internal static class PrefabFile
    {
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public static bool Exists(string file)
        {
            return file != null && string.Equals(Path.GetExtension(file), ".prefab", StringComparison.OrdinalIgnoreCase) && File.Exists(file);
        }

        public static GameObject Build(string file, string name, Func<string, Type, Object> loadAsset)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            GameObject prefab = new GameObject(name, false);
            prefab._placeholder = true;
            List<KeyValuePair<Component, XmlElement>> components = new List<KeyValuePair<Component, XmlElement>>();
            BuildObject(document.DocumentElement, prefab, components);
            foreach (KeyValuePair<Component, XmlElement> pair in components)
            {
                foreach (XmlElement field in pair.Value.SelectNodes("field"))
                {
                    SetField(pair.Key, field, prefab, loadAsset, file);
                }
            }
            return prefab;
        }

        private static void BuildObject(XmlElement node, GameObject go, List<KeyValuePair<Component, XmlElement>> components)
        {
            if (node.HasAttribute("tag"))
            {
                go.tag = node.GetAttribute("tag");
            }
            if (node.HasAttribute("layer"))
            {
                go.layer = int.Parse(node.GetAttribute("layer"), CultureInfo.InvariantCulture);
            }
            if (node.HasAttribute("active"))
            {
                go._activeSelf = bool.Parse(node.GetAttribute("active"));
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element == null)
                {
                    continue;
                }
                if (element.Name == "object")
                {
                    GameObject childObject = new GameObject(element.GetAttribute("name"), false);
                    childObject._placeholder = true;
                    childObject.layer = go.layer;
                    childObject._transform._parent = go._transform;
                    go._transform._children.Add(childObject._transform);
                    BuildObject(element, childObject, components);
                }
                else if (element.Name == "component")
                {
                    Type type = FindType(element.GetAttribute("type"));
                    if (type == null)
                    {
                        Debug.LogError("Prefab " + go.name + ": no component type " + element.GetAttribute("type"));
                        continue;
                    }
                    components.Add(new KeyValuePair<Component, XmlElement>(go.AddComponent(type), element));
                }
            }
        }

        private static Type FindType(string name)
        {
            Type type;
            if (!_types.TryGetValue(name, out type))
            {
                type = name == "Transform" ? typeof(Transform) : EngineLoop.FindTypeByName(name);
                _types[name] = type;
            }
            return type;
        }

        private static void SetField(Component component, XmlElement node, GameObject prefab, Func<string, Type, Object> loadAsset, string file)
        {
            string name = node.GetAttribute("name");
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, InstanceMembers);
                if (field != null)
                {
                    field.SetValue(component, Value(node, field.FieldType, prefab, loadAsset));
                    return;
                }
                PropertyInfo property = type.GetProperty(name, InstanceMembers);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(component, Value(node, property.PropertyType, prefab, loadAsset));
                    return;
                }
            }
            Debug.LogError(file + ": " + component.GetType().Name + " has no field " + name);
        }

        private static object Value(XmlElement node, Type type, GameObject prefab, Func<string, Type, Object> loadAsset)
        {
            if (node.HasAttribute("ref"))
            {
                return Reference(prefab, node.GetAttribute("ref"), type);
            }
            if (node.HasAttribute("asset"))
            {
                Object asset = loadAsset(node.GetAttribute("asset"), typeof(Component).IsAssignableFrom(type) ? typeof(GameObject) : type);
                GameObject go = asset as GameObject;
                return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : asset;
            }
            if (node.HasAttribute("value"))
            {
                return Parse(node.GetAttribute("value"), type);
            }
            Type itemType = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (itemType == null)
            {
                return null;
            }
            IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            foreach (XmlElement item in node.SelectNodes("item"))
            {
                items.Add(Value(item, itemType, prefab, loadAsset));
            }
            if (!type.IsArray)
            {
                return items;
            }
            Array array = Array.CreateInstance(itemType, items.Count);
            items.CopyTo(array, 0);
            return array;
        }

        private static object Reference(GameObject prefab, string path, Type type)
        {
            Transform target = path.Length == 0 ? prefab.transform : prefab.transform.Find(path);
            if (target == null)
            {
                return null;
            }
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return target.gameObject;
            }
            return target.gameObject.GetComponent(type);
        }

        private static object Parse(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(Color) || type == typeof(Vector3) || type == typeof(Vector2))
            {
                string[] parts = text.Split(',');
                float[] v = new float[4];
                for (int i = 0; i < parts.Length && i < 4; i++)
                {
                    v[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
                }
                if (type == typeof(Color))
                {
                    return new Color(v[0], v[1], v[2], parts.Length > 3 ? v[3] : 1f);
                }
                return type == typeof(Vector3) ? (object)new Vector3(v[0], v[1], v[2]) : new Vector2(v[0], v[1]);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
