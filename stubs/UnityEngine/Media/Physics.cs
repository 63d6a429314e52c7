// Stand-in for Unity's physics (3D and 2D queries, colliders, rigidbodies, joints), written for this project: it keeps its state and draws/plays/simulates nothing.
// Queries test against the world bounds of the enabled colliders on active objects; nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public Vector2 normal;
        public float distance;
        public Collider2D collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    /// <summary>Base of the 3D colliders: a local box that the queries test in world space.</summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        protected virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.one); } }

        public Bounds bounds { get { return Renderer.TransformBounds(transform, LocalBounds); } }

        /// <summary>Casts the ray against this collider only (false while it is disabled).</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float t;
            Vector3 n;
            // A ray that starts inside the box hits here at distance 0 with a zero normal, because
            // the entry distance never drops below 0; Unity does not report a collider that
            // contains the ray's origin.
            if (!enabled || !Physics.IntersectRay(bounds, ray.origin, ray.direction, out t, out n) || t > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.origin + ray.direction * t, normal = n, distance = t, collider = this };
            return true;
        }
    }

    /// <summary>
    /// Queries test this collider as a box with sides of twice the radius around center, so a ray
    /// that passes a corner of that box hits here; Unity tests the sphere itself.
    /// </summary>
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        protected override Bounds LocalBounds { get { return new Bounds(center, Vector3.one * (2f * radius)); } }
    }

    /// <summary>
    /// Tested as the mesh's bounding box, or as an empty box when there is no mesh, whereas Unity
    /// tests the mesh's triangles, so rays here can hit where Unity's miss.
    /// </summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        protected override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); } }
    }

    /// <summary>Scene queries against collider bounds; the simulation switches are kept.</summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool autoSimulation = true;
        public static bool queriesHitTriggers = true;

        /// <summary>Steps the simulation; there is none, so nothing moves.</summary>
        public static void Simulate(float step) { }

        /// <summary>Slab test of a ray against a box: the entry distance and face normal (0 from inside).</summary>
        internal static bool IntersectRay(Bounds b, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            float tmin = 0f, tmax = float.PositiveInfinity;
            normal = Vector3.zero;
            distance = 0f;
            Vector3 lo = b.min, hi = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-8f)
                {
                    if (origin[i] < lo[i] || origin[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - origin[i]) / dir[i], t2 = (hi[i] - origin[i]) / dir[i];
                float sign = -1f;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; sign = 1f; }
                if (t1 > tmin) { tmin = t1; normal = Vector3.zero; normal[i] = sign; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            distance = tmin;
            return true;
        }

        static bool Hits(int layer, int layerMask) { return ((1 << layer) & layerMask) != 0; }

        /// <summary>Enabled colliders on active objects within the layer mask.</summary>
        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction triggers)
        {
            bool withTriggers = triggers == QueryTriggerInteraction.Collide || (triggers == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c != null && c.enabled && c.gameObject.activeInHierarchy && Hits(c.gameObject.layer, layerMask) && (withTriggers || !c.isTrigger))
                    yield return c;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            var ray = new Ray(origin, direction);
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                RaycastHit h;
                if (c.Raycast(ray, out h, maxDistance)) hits.Add(h);
            }
            // Hits come back nearest first here, and Raycast relies on that to take the first one;
            // Unity's RaycastAll gives no fixed order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        /// <summary>The nearest collider hit along the ray.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit h;
            return Raycast(origin, direction, out h, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit h;
            return Raycast(ray.origin, ray.direction, out h, maxDistance, layerMask, queryTriggerInteraction);
        }
    }

    /// <summary>Base of the 2D colliders: a local rectangle that the queries test in world space.</summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        protected virtual Vector2 LocalSize { get { return Vector2.one; } }

        public Bounds bounds { get { return Renderer.TransformBounds(transform, new Bounds(offset, LocalSize)); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        protected override Vector2 LocalSize { get { return size; } }
    }

    /// <summary>2D queries against collider bounds; gravity, sleep time and the layer collision matrix are kept.</summary>
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        static readonly HashSet<int> _ignored = new HashSet<int>();
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static float timeToSleep = 0.5f;
        public static bool queriesHitTriggers = true;

        static int Pair(int a, int b) { return Math.Min(a, b) * 32 + Math.Max(a, b); }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) _ignored.Add(Pair(layer1, layer2)); else _ignored.Remove(Pair(layer1, layer2));
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return _ignored.Contains(Pair(layer1, layer2)); }

        static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
                if (c != null && c.enabled && c.gameObject.activeInHierarchy && ((1 << c.gameObject.layer) & layerMask) != 0 && (queriesHitTriggers || !c.isTrigger))
                    yield return c;
        }

        /// <summary>The nearest collider along the ray (a miss converts to false).</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D();
            float bestT = float.PositiveInfinity;
            Vector3 dir = ((Vector3)direction).normalized;
            foreach (var c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                b.extents = new Vector3(b.extents.x, b.extents.y, 1f);
                float t;
                Vector3 n;
                if (Physics.IntersectRay(b, new Vector3(origin.x, origin.y, b.center.z), dir, out t, out n) && t <= distance && t < bestT)
                {
                    bestT = t;
                    best = new RaycastHit2D { point = origin + (Vector2)(dir * t), normal = n, distance = t, collider = c };
                }
            }
            return best;
        }
    }

    /// <summary>A 3D body: keeps its settings; forces change its velocity, moves set the transform.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        static Vector3 Change(Vector3 v, ForceMode mode, float mass)
        {
            switch (mode)
            {
                case ForceMode.Force: return v * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
                case ForceMode.Impulse: return v / mass;
                default: return v;
            }
        }

        /// <summary>
        /// The velocity changes at once and never moves the body, since nothing is simulated; Unity
        /// applies Force and Acceleration in its next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Change(force, mode, mass); }
        public void Sleep() { velocity = angularVelocity = Vector3.zero; }
    }

    /// <summary>A 2D body: keeps its settings; forces change its velocity, moves set the transform.</summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public bool isKinematic;
        public bool simulated = true;
        public float gravityScale = 1f;
        public float mass = 1f;
        public float drag;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic || !simulated) return;
            // As with the 3D body, the velocity changes at once and never moves the transform.
            velocity += mode == ForceMode2D.Impulse ? force / mass : force * (Time.fixedDeltaTime / mass);
        }

        /// <summary>A body sleeps when it is not simulated or has come to rest.</summary>
        public bool IsSleeping() { return !simulated || (velocity.sqrMagnitude < 1e-6f && Math.Abs(angularVelocity) < 1e-3f); }
        public void Sleep() { velocity = Vector2.zero; angularVelocity = 0f; }
    }

    /// <summary>A 3D joint: keeps its bodies and anchors.</summary>
    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
    }

    public class FixedJoint : Joint { }

    /// <summary>A 2D joint: keeps its bodies, anchors and spring settings.</summary>
    public class Joint2D : Behaviour
    {
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor;
        public Vector2 connectedAnchor;
    }

    public class SpringJoint2D : AnchoredJoint2D
    {
        public float distance = 1f;
        public float frequency = 1f;
    }
}
