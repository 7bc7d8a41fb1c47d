// Stand-in for UnityEngine physics: rays and sphere queries against the enabled sphere, box and capsule colliders of active objects,
// and non-kinematic rigidbodies moved by velocity and gravity that stop on what they meet, with collision and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        private const float StepLength = 0.05f;
        private const float ContactSkin = 0.1f;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        private static readonly HashSet<KeyValuePair<Collider, Collider>> _contacts = new HashSet<KeyValuePair<Collider, Collider>>();
        private static readonly HashSet<KeyValuePair<Collider, Collider>> _passing = new HashSet<KeyValuePair<Collider, Collider>>();
        private static HashSet<Rigidbody> _moving = new HashSet<Rigidbody>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            return Raycast(ray, out hitInfo, distance, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider collider in Colliders(layerMask))
            {
                float t;
                Vector3 normal;
                if (collider.Distance(ray.origin) > 0f && collider.RaycastShape(ray, out t, out normal) && t <= distance && (!found || t < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit(collider, ray.GetPoint(t), normal, t);
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return OverlapSphere(position, radius, AllLayers);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Colliders(layerMask).Where(c => c.Distance(position) <= radius).ToArray();
        }

        private static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (GameObject go in EngineLoop.LiveGameObjects.ToArray())
            {
                if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component component in go._components)
                {
                    if (component is Collider collider && collider.enabled && !collider._destroyed)
                    {
                        yield return collider;
                    }
                }
            }
        }

        // Each frame: every non-kinematic rigidbody moves by its velocity (and gravity), in short steps; its colliders that meet another
        // collider send OnCollisionEnter (OnTriggerEnter when either is a trigger) to both objects once, and a solid meeting stops the body.
        // What a body already overlaps when it starts to move (the hand or the muzzle it leaves) is not met until they have parted.
        internal static void Step(float deltaTime)
        {
            List<Collider> all = Colliders(AllLayers).ToList();
            HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();
            HashSet<Rigidbody> moving = new HashSet<Rigidbody>();
            foreach (Rigidbody body in EngineLoop.LiveGameObjects.Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<Rigidbody>()).Where(b => !b.isKinematic).ToArray())
            {
                bool launched = !_moving.Contains(body);
                moving.Add(body);
                if (body.useGravity)
                {
                    body.velocity += gravity * deltaTime;
                }
                Collider[] own = body.GetComponents<Collider>().Where(c => c.enabled).ToArray();
                Vector3 move = body.velocity * deltaTime;
                int steps = Math.Max(1, Mathf.CeilToInt(move.magnitude / StepLength));
                Vector3 start = body.position;
                for (int i = launched ? 0 : 1; i <= steps && !body.isKinematic && body.gameObject.activeInHierarchy; i++)
                {
                    Vector3 free = body.position;
                    body.position = start + move * ((float)i / steps);
                    bool stopped = false;
                    foreach (Collider self in own)
                    {
                        foreach (Collider other in all)
                        {
                            if (other.gameObject == body.gameObject || other._destroyed || !other.enabled || !other.gameObject.activeInHierarchy)
                            {
                                continue;
                            }
                            // The moving collider is tested as a sphere of WorldRadius around its
                            // centre, so a box counts as the sphere through its corners and a
                            // capsule only by its radius, not its length; Unity uses the exact
                            // shapes.
                            float gap = other.Distance(self.WorldCenter) - self.WorldRadius;
                            KeyValuePair<Collider, Collider> pair = new KeyValuePair<Collider, Collider>(self, other);
                            if (gap > 0f)
                            {
                                _passing.Remove(pair);
                                if (gap <= ContactSkin && _contacts.Contains(pair))
                                {
                                    touching.Add(pair);
                                }
                                continue;
                            }
                            if (i == 0)
                            {
                                _passing.Add(pair);
                            }
                            if (_passing.Contains(pair))
                            {
                                continue;
                            }
                            touching.Add(pair);
                            bool solid = !self.isTrigger && !other.isTrigger;
                            stopped |= solid;
                            if (_contacts.Add(pair))
                            {
                                Meet(self, other, solid, body.velocity);
                            }
                        }
                    }
                    if (stopped && body.gameObject.activeInHierarchy)
                    {
                        // The body goes back to its last free position with zero velocity, where
                        // Unity would bounce or slide it and push the other body.
                        body.position = free;
                        body.velocity = Vector3.zero;
                        break;
                    }
                }
            }
            _moving = moving;
            _contacts.RemoveWhere(pair => !touching.Contains(pair));
            _passing.RemoveWhere(pair => !moving.Contains(pair.Key.attachedRigidbody));
        }

        private static void Meet(Collider self, Collider other, bool solid, Vector3 velocity)
        {
            if (!solid)
            {
                EngineLoop.SendMessageTo(self.gameObject, "OnTriggerEnter", other);
                EngineLoop.SendMessageTo(other.gameObject, "OnTriggerEnter", self);
                return;
            }
            Vector3 point = other.ClosestPoint(self.WorldCenter);
            Vector3 normal = (self.WorldCenter - point).normalized;
            // relativeVelocity is only the moving body's own velocity, with the other body's
            // motion ignored, and each side gets a single contact point rather than Unity's full
            // contact set.
            EngineLoop.SendMessageTo(self.gameObject, "OnCollisionEnter", new Collision(other, point, normal, self, velocity));
            EngineLoop.SendMessageTo(other.gameObject, "OnCollisionEnter", new Collision(self, point, -normal, other, -velocity));
        }
    }

    public struct RaycastHit
    {
        private Collider _collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            _collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Vector3 point;
        public Vector3 normal;
        public float distance;

        public Collider collider { get { return _collider; } }
        public Transform transform { get { return ReferenceEquals(_collider, null) ? null : _collider.transform; } }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names are fixed here, whereas Unity reads them from the project's tag and layer
        /// settings.
        /// </summary>
        private static readonly string[] _layerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "GUI", "HUD", "Invisible", "PlayerWeapon", "WeaponSight", "Enemy", "NearMiss", "Location",
            "PlayerPositionTag", "DetailsPropsBig", "DetailsPropsMedium", "DetailsPropsSmall", "", "", "", "",
            "", "", "", "", "", "", "", ""
        };

        private int _mask;

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            return Array.IndexOf(_layerNames, layerName);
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

        /// <summary>
        /// Only a Rigidbody on the collider's own GameObject is found, unlike Unity, which also
        /// attaches a collider to a Rigidbody on a parent object.
        /// </summary>
        public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }

        public Bounds bounds
        {
            // The box is centred on the transform's position, ignoring the collider's center
            // offset and its rotation, whereas Unity gives the world-axis box around the rotated
            // shape.
            get { return new Bounds(transform.position, Vector3.Scale(LocalSize, transform.lossyScale)); }
        }

        internal virtual Vector3 LocalSize { get { return Vector3.zero; } }

        internal virtual Vector3 WorldCenter { get { return transform.position; } }

        internal virtual float WorldRadius { get { return 0f; } }

        // The point of the shape nearest to the given one (the point itself when inside).
        internal virtual Vector3 ClosestPoint(Vector3 position)
        {
            return WorldCenter;
        }

        internal float Distance(Vector3 position)
        {
            return (ClosestPoint(position) - position).magnitude;
        }

        // Where a ray from outside enters the shape.
        internal virtual bool RaycastShape(Ray ray, out float distance, out Vector3 normal)
        {
            return RaySphere(ray, WorldCenter, WorldRadius, out distance, out normal);
        }

        internal static bool RaySphere(Ray ray, Vector3 center, float radius, out float distance, out Vector3 normal)
        {
            Vector3 m = ray.origin - center;
            float b = Vector3.Dot(m, ray.direction);
            float disc = b * b - (m.sqrMagnitude - radius * radius);
            distance = -b - Mathf.Sqrt(Math.Max(disc, 0f));
            normal = (ray.GetPoint(distance) - center).normalized;
            return disc >= 0f && distance >= 0f;
        }

        internal static float MaxAbs(Vector3 v)
        {
            return Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 LocalSize { get { return size; } }

        internal override Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        internal override float WorldRadius { get { return Vector3.Scale(size, transform.lossyScale).magnitude * 0.5f; } }

        internal override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            Vector3 min = center - size * 0.5f;
            Vector3 max = center + size * 0.5f;
            return transform.TransformPoint(Vector3.Max(min, Vector3.Min(max, local)));
        }

        internal override bool RaycastShape(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 origin = transform.InverseTransformPoint(ray.origin);
            Vector3 direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
            float near = 0f;
            float far = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float lo = center[i] - size[i] * 0.5f - origin[i];
                float hi = center[i] + size[i] * 0.5f - origin[i];
                if (Math.Abs(direction[i]) < 1E-07f)
                {
                    if (lo > 0f || hi < 0f)
                    {
                        far = -1f;
                    }
                    continue;
                }
                float t0 = (direction[i] > 0f ? lo : hi) / direction[i];
                float t1 = (direction[i] > 0f ? hi : lo) / direction[i];
                if (t0 > near)
                {
                    near = t0;
                    axis = i;
                }
                far = Math.Min(far, t1);
            }
            distance = near;
            Vector3 side = Vector3.zero;
            if (axis >= 0)
            {
                side[axis] = direction[axis] > 0f ? -1f : 1f;
            }
            normal = transform.TransformDirection(side).normalized;
            return axis >= 0 && near <= far;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 LocalSize { get { return Vector3.one * (radius * 2f); } }

        internal override Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        internal override float WorldRadius { get { return radius * MaxAbs(transform.lossyScale); } }

        internal override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 offset = position - WorldCenter;
            return offset.magnitude <= WorldRadius ? position : WorldCenter + offset.normalized * WorldRadius;
        }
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

        internal override Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        internal override float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                scale[direction] = 0f;
                return radius * MaxAbs(scale);
            }
        }

        // The segment between the centres of the two end spheres.
        private void Segment(out Vector3 from, out Vector3 axis, out float length)
        {
            Vector3 local = Vector3.zero;
            local[direction] = 1f;
            axis = transform.TransformDirection(local).normalized;
            length = Math.Max(0f, height * Math.Abs(transform.lossyScale[direction]) - 2f * WorldRadius);
            from = WorldCenter - axis * (length * 0.5f);
        }

        internal override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 from, axis;
            float length;
            Segment(out from, out axis, out length);
            Vector3 onAxis = from + axis * Mathf.Clamp(Vector3.Dot(position - from, axis), 0f, length);
            Vector3 offset = position - onAxis;
            return offset.magnitude <= WorldRadius ? position : onAxis + offset.normalized * WorldRadius;
        }

        internal override bool RaycastShape(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 from, axis;
            float length;
            Segment(out from, out axis, out length);
            bool found = false;
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            foreach (Vector3 end in new[] { from, from + axis * length })
            {
                float t;
                Vector3 n;
                if (RaySphere(ray, end, WorldRadius, out t, out n) && t < distance)
                {
                    found = true;
                    distance = t;
                    normal = n;
                }
            }
            Vector3 m = ray.origin - from;
            Vector3 mr = m - axis * Vector3.Dot(m, axis);
            Vector3 dr = ray.direction - axis * Vector3.Dot(ray.direction, axis);
            float a = dr.sqrMagnitude;
            float b = Vector3.Dot(mr, dr);
            float disc = b * b - a * (mr.sqrMagnitude - WorldRadius * WorldRadius);
            if (a > 1E-07f && disc >= 0f)
            {
                float t = (-b - Mathf.Sqrt(disc)) / a;
                float along = Vector3.Dot(ray.GetPoint(t) - from, axis);
                if (t >= 0f && along >= 0f && along <= length && t < distance)
                {
                    found = true;
                    distance = t;
                    normal = (mr + dr * t).normalized;
                }
            }
            return found;
        }
    }

    public sealed class Rigidbody : Component
    {
        public float mass = 1f;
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
                // The velocity changes at once and the position adds no torque, unlike Unity,
                // which also spins the body when the force is off its centre of mass.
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
        internal Collision(Collider collider, Vector3 point, Vector3 normal, Collider thisCollider, Vector3 relativeVelocity)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            contacts = new[] { new ContactPoint { point = point, normal = normal, thisCollider = thisCollider, otherCollider = collider } };
        }

        public ContactPoint[] contacts = new ContactPoint[0];
        public Collider collider;
        public Vector3 relativeVelocity;
    }
}
