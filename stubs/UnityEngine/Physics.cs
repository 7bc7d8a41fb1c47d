// Stand-in for UnityEngine physics: colliders and rigidbodies keep their settings; there is no physics world, so rays hit nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int IgnoreRaycastLayer = 4;
        public const int AllLayers = -1;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return new Collider[0];
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return new Collider[0];
        }
    }

    public struct RaycastHit
    {
        private Collider _collider;

        public Vector3 point;
        public Vector3 normal;
        public float distance;

        public Collider collider { get { return _collider; } }
        public Transform transform { get { return ReferenceEquals(_collider, null) ? null : _collider.transform; } }
        public Rigidbody rigidbody { get { return ReferenceEquals(_collider, null) ? null : _collider.attachedRigidbody; } }
    }

    public struct LayerMask
    {
        private static readonly string[] _layerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "GUI", "HUD", "Invisible", "PlayerWeapon", "WeaponSight", "Enemy", "NearMiss", "Location",
            "PlayerPositionTag", "DetailsPropsBig", "DetailsPropsMedium", "DetailsPropsSmall", "", "", "", "",
            "", "", "", "", "", "", "", ""
        };

        private int _mask;

        public int value
        {
            get { return _mask; }
            set { _mask = value; }
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            return Array.IndexOf(_layerNames, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < _layerNames.Length ? _layerNames[layer] : "";
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask._mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask._mask = intVal;
            return mask;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }

        public Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.Scale(LocalSize, transform.lossyScale)); }
        }

        internal virtual Vector3 LocalSize { get { return Vector3.zero; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 LocalSize { get { return size; } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 LocalSize { get { return Vector3.one * (radius * 2f); } }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override Vector3 LocalSize
        {
            get
            {
                Vector3 s = Vector3.one * (radius * 2f);
                s[direction] = Math.Max(height, radius * 2f);
                return s;
            }
        }
    }

    public sealed class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public CollisionDetectionMode collisionDetectionMode;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            if (!isKinematic)
            {
                velocity += force / Math.Max(mass, 1E-06f) * Time.fixedDeltaTime;
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider thisCollider;
        public Collider otherCollider;
    }

    public class Collision
    {
        public ContactPoint[] contacts = new ContactPoint[0];
        public Collider collider;
        public Vector3 relativeVelocity;

        public Transform transform { get { return ReferenceEquals(collider, null) ? null : collider.transform; } }
        public GameObject gameObject { get { return ReferenceEquals(collider, null) ? null : collider.gameObject; } }
        public Rigidbody rigidbody { get { return ReferenceEquals(collider, null) ? null : collider.attachedRigidbody; } }
    }
}
