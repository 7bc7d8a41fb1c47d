// Stand-in for UnityEngine.Component and Behaviour: parts attached to a GameObject, forwarding to it.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }

        internal virtual void CopyStateFrom(Component source)
        {
        }
        public Transform transform { get { return ReferenceEquals(_gameObject, null) ? null : _gameObject._transform; } }

        /// <summary>
        /// With no GameObject the name is kept on the component itself; in Unity a component always
        /// belongs to a GameObject and its name is that GameObject's.
        /// </summary>
        public override string name
        {
            get { return ReferenceEquals(_gameObject, null) ? base.name : _gameObject.name; }
            set
            {
                if (ReferenceEquals(_gameObject, null))
                {
                    base.name = value;
                }
                else
                {
                    _gameObject.name = value;
                }
            }
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Component GetComponent(string type) { return _gameObject.GetComponent(type); }
        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component[] GetComponents(Type type) { return _gameObject.GetComponents(type); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { _gameObject.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (this is MonoBehaviour behaviour)
                {
                    EngineLoop.Refresh(behaviour);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return _enabled && !ReferenceEquals(_gameObject, null) && _gameObject.activeInHierarchy; }
        }
    }
}
