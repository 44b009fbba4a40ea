// Engine stand-in: physics as axis-aligned bounds. Colliders give world bounds; each frame the
// stand-in sends trigger and collision enter/stay/exit messages, and Raycast tests rays against them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool _enabled = true;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger;
        public Material sharedMaterial;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        protected virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        /// <summary>The local bounds moved, rotated and scaled into the world, as an axis-aligned box.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds l = LocalBounds; Vector3 e = l.extents;
                var b = new Bounds(transform.TransformPoint(l.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(l.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
        public Vector3 ClosestPoint(Vector3 p) { Bounds b = bounds; return Vector3.Max(b.min, Vector3.Min(b.max, p)); }
        internal bool Live => enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy && !gameObject.isPrefab;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        protected override Bounds LocalBounds => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        /// <summary>
        /// A sphere is held as its enclosing cube, so overlaps and ray hits are box tests, unlike
        /// Unity, which tests the sphere itself.
        /// </summary>
        protected override Bounds LocalBounds => new Bounds(center, Vector3.one * radius * 2f);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f, height = 2f;
        protected override Bounds LocalBounds => new Bounds(center, new Vector3(radius * 2f, height, radius * 2f));
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        protected override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    /// <summary>A capsule that moves by Move; it counts as a body for trigger and collision messages.</summary>
    public class CharacterController : CapsuleCollider
    {
        /// <summary>
        /// Always true in this stub, while Unity sets it from contact below during the last Move.
        /// </summary>
        public bool isGrounded => true;
        public Vector3 velocity { get; private set; }
        public float stepOffset = 0.3f, slopeLimit = 45f;
        /// <summary>
        /// Moves straight through colliders and always reports no contact, unlike Unity, which
        /// stops at colliders and returns the sides touched.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            velocity = Time.deltaTime > 0 ? motion / Time.deltaTime : Vector3.zero;
            return CollisionFlags.None;
        }
        /// <summary>
        /// Moves by the full speed vector with no gravity, while Unity's ignores the y part and
        /// applies gravity itself.
        /// </summary>
        public bool SimpleMove(Vector3 speed) { Move(speed * Time.deltaTime); return true; }
    }
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126 }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public class Rigidbody : Component
    {
        public bool isKinematic, useGravity = true;
        public float mass = 1f, drag, angularDrag = 0.05f;
        public Vector3 velocity, angularVelocity;
        public RigidbodyConstraints constraints;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            velocity += mode == ForceMode.Impulse ? force / mass : mode == ForceMode.VelocityChange ? force : force * Time.fixedDeltaTime / (mode == ForceMode.Force ? mass : 1f);
        }
        /// <summary>
        /// The position is ignored, so an off-center push adds no torque as it would in Unity.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 pos, ForceMode mode = ForceMode.Force) => AddForce(force, mode);
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;
    }

    public struct ContactPoint { public Vector3 point, normal; public Collider thisCollider, otherCollider; }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider?.gameObject;
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
        /// <summary>
        /// Send never sets it, so it stays zero, unlike Unity, which gives the two bodies' relative
        /// speed.
        /// </summary>
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint GetContact(int i) => contacts[i];
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float d) => origin + direction * d;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        /// <summary>
        /// Gives all layers for any names in this stub, while Unity builds the mask from the named
        /// layers.
        /// </summary>
        public static int GetMask(params string[] names) => -1;
        /// <summary>
        /// Always layer 0 in this stub, while Unity gives the named layer, or -1 if no layer has
        /// that name.
        /// </summary>
        public static int NameToLayer(string name) => 0;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        internal static readonly List<Collider> colliders = new List<Collider>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers = true;
        public const int DefaultRaycastLayers = -5, AllLayers = -1, IgnoreRaycastLayer = 4;

        internal static void Reset() { colliders.Clear(); touching.Clear(); }

        static bool Body(Collider c, Rigidbody rb) => rb != null || c is CharacterController;

        /// <summary>Moves bodies by their velocity, then sends the enter/stay/exit messages of overlapping pairs.</summary>
        internal static void Simulate()
        {
            // Gravity and drag are never applied in this loop, unlike Unity, which pulls a body
            // with useGravity set.
            foreach (Rigidbody rb in colliders.Where(c => c.Live).Select(c => c.attachedRigidbody).Where(r => r != null && !r.isKinematic).Distinct().ToArray())
                if (rb.constraints != RigidbodyConstraints.FreezeAll && (rb.constraints & RigidbodyConstraints.FreezePosition) == 0)
                    rb.transform.position += rb.velocity * Time.deltaTime;

            Collider[] live = colliders.Where(c => c.Live).ToArray();
            // Each collider's bounds and body are worked out once a frame, not once a pair.
            Bounds[] boxes = live.Select(c => c.bounds).ToArray();
            Rigidbody[] bodies = live.Select(c => c.attachedRigidbody).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Length; i++)
                for (int j = i + 1; j < live.Length; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (a.gameObject == b.gameObject || (!Body(a, bodies[i]) && !Body(b, bodies[j]))) continue;
                    if (bodies[i] != null && bodies[i] == bodies[j]) continue;
                    if (boxes[i].Intersects(boxes[j])) now.Add(Key(a, b));
                }
            foreach (var p in now) Send(p, touching.Contains(p) ? "Stay" : "Enter");
            foreach (var p in touching.ToArray()) if (!now.Contains(p)) Send(p, "Exit");
            touching = now;
        }

        static (Collider, Collider) Key(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        static void Send((Collider a, Collider b) p, string phase)
        {
            bool trigger = p.a.isTrigger || p.b.isTrigger;
            foreach (var (self, other) in new[] { (p.a, p.b), (p.b, p.a) })
            {
                if (self.destroyed || self.gameObject == null || !self.gameObject.activeInHierarchy) continue;
                object arg = trigger ? other : (object)new Collision { collider = other, contacts = new[] { new ContactPoint { point = other.ClosestPoint(self.transform.position), thisCollider = self, otherCollider = other } } };
                foreach (Component c in self.gameObject.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed && (phase == "Exit" || mb.enabled))
                        Engine.Call(mb, (trigger ? "OnTrigger" : "OnCollision") + phase, arg);
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, q);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Raycast(origin, direction, out _, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        /// <summary>Hits sorted by distance. A collider that the ray starts inside is skipped.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 dir = direction.normalized;
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var hits = new List<RaycastHit>();
            foreach (Collider c in colliders.Where(c => c.Live).ToArray())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !triggers)) continue;
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                float tmin = 0f, tmax = maxDistance; int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Math.Abs(dir[i]) < 1e-8f) { if (origin[i] < b.min[i] || origin[i] > b.max[i]) miss = true; continue; }
                    float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tmin) { tmin = t1; axis = i; }
                    tmax = Math.Min(tmax, t2);
                    if (tmin > tmax) miss = true;
                }
                if (miss || axis < 0) continue;
                Vector3 n = Vector3.zero; n[axis] = -Math.Sign(dir[axis]);
                hits.Add(new RaycastHit { collider = c, distance = tmin, point = origin + dir * tmin, normal = n });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            colliders.Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();
    }
}
