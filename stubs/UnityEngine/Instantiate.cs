// Stand-in for Unity's Object.Instantiate: deep copy of a GameObject hierarchy and its components' fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject hierarchy, or shallow-clones any other object, by first creating the new
    /// objects, then setting component fields by reflection and mapping references to originals
    /// onto their copies, and finally registering the copies with EngineLoop.
    /// </summary>
    internal static class Cloner
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly MethodInfo _memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (ReferenceEquals(source, null) && original is Component component)
            {
                source = component._gameObject;
            }
            if (ReferenceEquals(source, null))
            {
                Object copy = original is Material material ? new Material(material) : (Object)_memberwiseClone.Invoke(original, null);
                copy.ResetIdentity();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<GameObject> created = new List<GameObject>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyHierarchy(source._transform, null, map, created, pairs);
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map);
                pair.Value.CopyStateFrom(pair.Key);
            }
            root.name = source.name + "(Clone)";
            root._transform.localPosition = position ?? source._transform.position;
            root._transform.localRotation = rotation ?? source._transform.rotation;
            root._transform.localScale = source._transform.localScale;

            foreach (GameObject go in created)
            {
                EngineLoop.RegisterGameObject(go);
            }
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject go in created)
            {
                foreach (Component c in go._components)
                {
                    if (c is MonoBehaviour behaviour)
                    {
                        EngineLoop.RegisterBehaviour(behaviour);
                        behaviours.Add(behaviour);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                EngineLoop.Refresh(behaviour);
            }
            if (original is Component originalComponent)
            {
                object mapped;
                return map.TryGetValue(originalComponent, out mapped) ? (Object)mapped : root;
            }
            return root;
        }

        private static GameObject CopyHierarchy(Transform source, Transform parent, Dictionary<object, object> map, List<GameObject> created, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject sourceObject = source._gameObject;
            GameObject copy = new GameObject(sourceObject.name, false);
            copy.tag = sourceObject.tag;
            copy.layer = sourceObject.layer;
            copy.isStatic = sourceObject.isStatic;
            copy._activeSelf = sourceObject._activeSelf;
            copy.hideFlags = sourceObject.hideFlags;
            copy._placeholder = sourceObject._placeholder;
            created.Add(copy);
            map[sourceObject] = copy;
            map[source] = copy._transform;

            Transform t = copy._transform;
            if (!ReferenceEquals(parent, null))
            {
                t._parent = parent;
                parent._children.Add(t);
            }
            t.localPosition = source.localPosition;
            t.localRotation = source.localRotation;
            t.localScale = source.localScale;

            foreach (Component component in sourceObject._components)
            {
                if (component is Transform || component._destroyed)
                {
                    continue;
                }
                Component clone = (Component)Activator.CreateInstance(component.GetType(), true);
                clone._gameObject = copy;
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)clone)._enabled = behaviour._enabled;
                }
                copy._components.Add(clone);
                map[component] = clone;
                pairs.Add(new KeyValuePair<Component, Component>(component, clone));
            }
            foreach (Transform child in source._children)
            {
                if (!child._destroyed)
                {
                    CopyHierarchy(child, t, map, created, pairs);
                }
            }
            return copy;
        }

        private static void CopyFields(Component source, Component target, Dictionary<object, object> map)
        {
            for (Type type = source.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component) && type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(InstanceFields))
                {
                    // Unlike Unity, whose Instantiate copies only serialized fields (public or
                    // marked SerializeField), this copies every non-readonly instance field,
                    // private ones included, and skips only NonSerialized and delegate fields.
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    field.SetValue(target, CopyValue(field.GetValue(source), map, 0));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object unityObject)
            {
                object mapped;
                return map.TryGetValue(unityObject, out mapped) ? mapped : value;
            }
            if (depth > 4)
            {
                return value;
            }
            Type type = value.GetType();
            if (value is Array array && array.Rank == 1)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)value;
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            // Other reference values, such as instances of Serializable classes, are shared by
            // original and clone here, whereas Unity gives the clone its own copy of them.
            return value;
        }
    }
}
