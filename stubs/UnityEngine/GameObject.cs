// Stand-in for UnityEngine.GameObject: a named, tagged, activatable holder of components in the running scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal readonly Transform _transform;
        internal bool _activeSelf = true;
        internal bool _inScene;
        internal bool _dontDestroyOnLoad;
        internal bool _placeholder;
        private string _tag = "Untagged";

        /// <summary>
        /// Any int can be stored as the layer here, whereas Unity keeps a layer within 0 to 31 and
        /// reports a value outside that range.
        /// </summary>
        public int layer;
        public bool isStatic;

        public GameObject()
            : this("New Game Object", true)
        {
        }

        public GameObject(string name)
            : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name, true)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (inScene)
            {
                EngineLoop.RegisterGameObject(this);
            }
        }

        // A blank placeholder grows each child the code looks up by name, itself a placeholder.
        internal Transform GrowPlaceholderChild(string childName)
        {
            GameObject child = new GameObject(childName, _inScene);
            child._placeholder = true;
            child.layer = layer;
            child._transform._parent = _transform;
            _transform._children.Add(child._transform);
            return child._transform;
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return _transform; } }

        public string tag
        {
            get { return _tag; }
            // Any string is kept here as the tag, whereas Unity rejects a tag that is not defined
            // in the project.
            set { _tag = value ?? "Untagged"; }
        }

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf)
                {
                    return false;
                }
                Transform parent = _transform._parent;
                return ReferenceEquals(parent, null) || parent._gameObject.activeInHierarchy;
            }
        }

        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed)
            {
                return;
            }
            _activeSelf = value;
            EngineLoop.RefreshHierarchy(this);
        }

        public void SetActiveRecursively(bool state)
        {
            if (_destroyed)
            {
                return;
            }
            SetFlagsRecursively(_transform, state);
            EngineLoop.RefreshHierarchy(this);
        }

        private static void SetFlagsRecursively(Transform t, bool state)
        {
            t._gameObject._activeSelf = state;
            foreach (Transform child in t._children)
            {
                SetFlagsRecursively(child, state);
            }
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return _transform;
            }
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            foreach (object attribute in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent require = (RequireComponent)attribute;
                // Only the first two required types are read here, whereas Unity's
                // RequireComponent also carries a third required type and adds it as well.
                foreach (Type required in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component._gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour behaviour && _inScene)
            {
                EngineLoop.RegisterBehaviour(behaviour);
                EngineLoop.Refresh(behaviour);
            }
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            if (type == null)
            {
                return null;
            }
            foreach (Component component in _components)
            {
                if (!component._destroyed && type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            // With no match, Unity returns null; here a placeholder object instead adds a
            // component of that type and returns the new one.
            return GrowPlaceholderComponent(type);
        }

        // A blank placeholder (missing prefab or model) has none of the art's components: it grows each one the code asks for, but a collider, as art without one.
        internal Component GrowPlaceholderComponent(Type type)
        {
            if (!_placeholder || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform) || typeof(Collider).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
            {
                return null;
            }
            return AddComponent(type);
        }

        public Component GetComponent(string type)
        {
            foreach (Component component in _components)
            {
                if (component._destroyed)
                {
                    continue;
                }
                for (Type t = component.GetType(); t != null; t = t.BaseType)
                {
                    if (t.Name == type || t.FullName == type)
                    {
                        return component;
                    }
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in _components)
            {
                if (!component._destroyed && component is T found)
                {
                    return found;
                }
            }
            Component grown = GrowPlaceholderComponent(typeof(T));
            return grown is T grownComponent ? grownComponent : default(T);
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> result = new List<Component>();
            foreach (Component component in _components)
            {
                if (!component._destroyed && type.IsInstanceOfType(component))
                {
                    result.Add(component);
                }
            }
            return result.ToArray();
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component component in _components)
            {
                if (!component._destroyed && component is T found)
                {
                    result.Add(found);
                }
            }
            return result.ToArray();
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return null;
            }
            if (typeof(MonoBehaviour).IsAssignableFrom(type))
            {
                List<Component> existing = new List<Component>();
                CollectInChildren(type, includeInactive, existing);
                if (existing.Count > 0)
                {
                    return existing[0];
                }
            }
            Component own = GetComponent(type);
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in _transform._children)
            {
                Component found = child._gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            object found = GetComponentInChildren(typeof(T), includeInactive);
            return found == null ? default(T) : (T)found;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, found);
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                result[i] = (T)(object)found[i];
            }
            return result;
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !_activeSelf)
            {
                return;
            }
            foreach (Component component in _components)
            {
                if (!component._destroyed && type.IsInstanceOfType(component))
                {
                    result.Add(component);
                }
            }
            foreach (Transform child in _transform._children)
            {
                child._gameObject.CollectInChildren(type, includeInactive, result);
            }
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = EngineLoop.SendMessageTo(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

        public static GameObject Find(string name)
        {
            return EngineLoop.FindGameObject(name);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] found = EngineLoop.FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }
    }
}
