// Stand-in for Unity's physics: sphere, box and capsule colliders, the overlap and raycast queries
// (by signed distance, honouring layer masks and triggers), and trigger/collision messages from the
// overlaps of each frame. No dynamics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        bool enabledFlag = true;
        public bool isTrigger;
        public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }

        internal bool Live { get { return !destroyed && enabledFlag && gameObject.activeInHierarchy && !gameObject.isAsset; } }

        /// <summary>Signed distance from a world point to the surface (negative inside).</summary>
        internal virtual float Distance(Vector3 p) { return (p - transform.position).magnitude; }

        /// <summary>A segment and radius that cover the shape, for shape-against-shape tests.</summary>
        internal virtual void Core(out Vector3 a, out Vector3 b, out float r) { a = b = transform.position; r = 0f; }

        internal float MaxScale { get { var s = transform.lossyScale; return Mathf.Max(Mathf.Max(Math.Abs(s.x), Math.Abs(s.y)), Math.Abs(s.z)); } }

    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override float Distance(Vector3 p) { return (p - transform.TransformPoint(center)).magnitude - radius * MaxScale; }
        internal override void Core(out Vector3 a, out Vector3 b, out float r) { a = b = transform.TransformPoint(center); r = radius * MaxScale; }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override void Core(out Vector3 a, out Vector3 b, out float r)
        {
            r = radius * MaxScale;
            var axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float half = Mathf.Max(0f, height * 0.5f * MaxScale - r);
            var c = transform.TransformPoint(center);
            var dir = transform.TransformDirection(axis);
            a = c - dir * half; b = c + dir * half;
        }

        internal override float Distance(Vector3 p)
        {
            Vector3 a, b; float r;
            Core(out a, out b, out r);
            return (p - PhysicsWorld.ClosestOnSegment(a, b, p)).magnitude - r;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override float Distance(Vector3 p)
        {
            var s = transform.lossyScale;
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.TransformPoint(center));
            var q = new Vector3(Math.Abs(local.x) - Math.Abs(size.x * s.x) / 2, Math.Abs(local.y) - Math.Abs(size.y * s.y) / 2, Math.Abs(local.z) - Math.Abs(size.z * s.z) / 2);
            var outside = new Vector3(Math.Max(q.x, 0), Math.Max(q.y, 0), Math.Max(q.z, 0)).magnitude;
            return outside + Math.Min(Math.Max(q.x, Math.Max(q.y, q.z)), 0f);
        }

        internal override void Core(out Vector3 a, out Vector3 b, out float r)
        {
            var s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            var c = transform.TransformPoint(center);
            Vector3 axis; float half;
            if (s.x >= s.y && s.x >= s.z) { axis = Vector3.right; half = s.x; r = Mathf.Max(s.y, s.z); }
            else if (s.y >= s.z) { axis = Vector3.up; half = s.y; r = Mathf.Max(s.x, s.z); }
            else { axis = Vector3.forward; half = s.z; r = Mathf.Max(s.x, s.y); }
            var dir = transform.TransformDirection(axis);
            a = c - dir * Mathf.Max(0f, half - r); b = c + dir * Mathf.Max(0f, half - r);
        }
    }

    /// <summary>
    /// Holds only a flag and a stored velocity: nothing reads the velocity or moves the body,
    /// unlike Unity, which simulates a Rigidbody each physics step. Here a Rigidbody matters only
    /// as the marker that lets two non-trigger colliders report contact in Step.
    /// </summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;
    }

    /// <summary>
    /// Carries only the other collider, unlike Unity's Collision, which also gives the contact
    /// points, impulse and relative velocity.
    /// </summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static bool queriesHitTriggers = true;

        static bool Accept(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) return false;
            return true;
        }

        /// <summary>
        /// The layer mask defaults to DefaultRaycastLayers here, so colliders on layer 2 are left
        /// out unless a mask is passed, unlike Unity, whose overlap queries default to all layers.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.Colliders().Where(c => Accept(c, layerMask, q) && c.Distance(position) <= radius).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(OverlapSphere(position, radius, layerMask, q), results);
        }

        /// <summary>
        /// As with OverlapSphere, the mask defaults to DefaultRaycastLayers rather than to all
        /// layers as in Unity.
        /// </summary>
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.Colliders().Where(c => Accept(c, layerMask, q) && PhysicsWorld.SegmentDistance(c, point0, point1) <= radius).ToArray();
        }

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(OverlapCapsule(point0, point1, radius, layerMask, q), results);
        }

        static int Fill<T>(T[] found, T[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in PhysicsWorld.Colliders())
            {
                RaycastHit h;
                if (Accept(c, layerMask, q) && PhysicsWorld.March(c, ray, maxDistance, out h)) hits.Add(h);
            }
            return hits.ToArray();
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(RaycastAll(ray, maxDistance, layerMask, q).OrderBy(h => h.distance).ToArray(), results);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask, q);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit h;
            return Raycast(new Ray(origin, direction), out h, maxDistance, layerMask, q);
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit h;
            return Raycast(ray, out h, maxDistance, layerMask, q);
        }
    }

    internal static class PhysicsWorld
    {
        static HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();

        internal static IEnumerable<Collider> Colliders()
        {
            return EngineLoop.LiveObjects().SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Live).ToArray();
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            float len = ab.sqrMagnitude;
            if (len < 1e-8f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        /// <summary>Smallest signed distance from the collider to a segment (the distance is convex along it).</summary>
        internal static float SegmentDistance(Collider c, Vector3 a, Vector3 b)
        {
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (c.Distance(a + (b - a) * m1) < c.Distance(a + (b - a) * m2)) hi = m2; else lo = m1;
            }
            return c.Distance(a + (b - a) * ((lo + hi) / 2f));
        }

        internal static Vector3 Normal(Collider c, Vector3 p)
        {
            const float e = 1e-3f;
            var n = new Vector3(c.Distance(p + Vector3.right * e) - c.Distance(p - Vector3.right * e),
                c.Distance(p + Vector3.up * e) - c.Distance(p - Vector3.up * e),
                c.Distance(p + Vector3.forward * e) - c.Distance(p - Vector3.forward * e));
            return n.normalized;
        }

        /// <summary>Sphere-traces a ray against one collider.</summary>
        internal static bool March(Collider c, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float t = 0f;
            // An infinite maxDistance is cut to 10000 units here, and the march stops after 256
            // steps, so a far or grazing hit that Unity's exact raycast reports can be missed.
            float limit = float.IsInfinity(maxDistance) ? 10000f : maxDistance;
            if (c.Distance(ray.origin) <= 0f) return false;
            for (int i = 0; i < 256 && t <= limit; i++)
            {
                var p = ray.origin + ray.direction * t;
                float d = c.Distance(p);
                if (d < 1e-3f)
                {
                    hit = new RaycastHit { collider = c, point = p, distance = t, normal = Normal(c, p) };
                    return true;
                }
                t += d;
            }
            return false;
        }

        static bool Overlaps(Collider a, Collider b)
        {
            Vector3 p, q; float r;
            b.Core(out p, out q, out r);
            return SegmentDistance(a, p, q) <= r;
        }

        /// <summary>Sends OnTriggerEnter/Exit and OnCollisionEnter for pairs that began or stopped touching.</summary>
        internal static void Step()
        {
            var cols = Colliders().ToArray();
            var now = new HashSet<Tuple<Collider, Collider>>();
            for (int i = 0; i < cols.Length; i++)
                for (int j = i + 1; j < cols.Length; j++)
                {
                    var a = cols[i]; var b = cols[j];
                    if (a.gameObject == b.gameObject || a.transform.root == b.transform.root) continue;
                    // A pair that includes a trigger is tested even when neither side has a
                    // Rigidbody, unlike Unity, which needs a Rigidbody on at least one side for
                    // trigger messages too.
                    if (!a.isTrigger && !b.isTrigger && a.GetComponent<Rigidbody>() == null && b.GetComponent<Rigidbody>() == null) continue;
                    if (Overlaps(a, b)) now.Add(Tuple.Create(a, b));
                }
            foreach (var pair in now)
            {
                if (touching.Contains(pair)) continue;
                var a = pair.Item1; var b = pair.Item2;
                if (a.isTrigger || b.isTrigger)
                {
                    EngineLoop.SendMessage(a.gameObject, "OnTriggerEnter", b);
                    EngineLoop.SendMessage(b.gameObject, "OnTriggerEnter", a);
                }
                else
                {
                    EngineLoop.SendMessage(a.gameObject, "OnCollisionEnter", new Collision { collider = b });
                    EngineLoop.SendMessage(b.gameObject, "OnCollisionEnter", new Collision { collider = a });
                }
            }
            // Only enter messages and trigger exits are sent: there is no OnTriggerStay,
            // OnCollisionStay or OnCollisionExit, all of which Unity sends.
            foreach (var pair in touching)
            {
                if (now.Contains(pair) || !pair.Item1.Live || !pair.Item2.Live) continue;
                if (pair.Item1.isTrigger || pair.Item2.isTrigger)
                {
                    EngineLoop.SendMessage(pair.Item1.gameObject, "OnTriggerExit", pair.Item2);
                    EngineLoop.SendMessage(pair.Item2.gameObject, "OnTriggerExit", pair.Item1);
                }
            }
            touching = now;
        }

        internal static void Reset() { touching.Clear(); }
    }
}
