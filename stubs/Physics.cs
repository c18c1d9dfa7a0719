// Stand-in for the engine's physics: rays and overlaps against box colliders by layer, and a rigid
// body that falls, bounces on static colliders and comes to rest. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Raycast, OverlapBox and Rigidbody.Step all work on the enabled BoxColliders from Engine.All.
    /// Raycast keeps the nearest slab-test hit within range, OverlapBox tests nine sample points,
    /// and Step pushes the body's box corners out of colliders that have no Rigidbody above them.
    /// </summary>
    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point, normal;
    }

    public class Collision { public Collider collider; }

    public class Collider : Behaviour { public bool isTrigger; }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        Vector3 Local(Vector3 world) => transform.InverseTransformPoint(world) - center;

        internal bool Contains(Vector3 world)
        {
            var l = Local(world);
            return Math.Abs(l.x) <= size.x / 2 && Math.Abs(l.y) <= size.y / 2 && Math.Abs(l.z) <= size.z / 2;
        }

        /// <summary>The nearest point on the box's surface to a point inside it, and that face's normal.</summary>
        internal Vector3 Surface(Vector3 world, out Vector3 normal)
        {
            var l = Local(world);
            int axis = 0;
            for (int i = 1; i < 3; i++)
                if (size[i] / 2 - Math.Abs(l[i]) < size[axis] / 2 - Math.Abs(l[axis])) axis = i;
            var n = Vector3.zero;
            n[axis] = l[axis] < 0 ? -1 : 1;
            l[axis] = n[axis] * size[axis] / 2;
            normal = transform.rotation * n;
            return transform.TransformPoint(l + center);
        }

        internal bool Hit(Ray ray, out float distance, out Vector3 normal)
        {
            var o = Local(ray.origin);
            var d = Local(ray.origin + ray.direction) - o;
            float near = 0, far = float.MaxValue;
            int axis = -1;
            distance = 0;
            normal = -ray.direction;
            // A box with no volume (a scale of zero) is never hit.
            if (!float.IsFinite(o.x + o.y + o.z + d.x + d.y + d.z)) return false;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (Math.Abs(o[i]) > size[i] / 2) return false;
                    continue;
                }
                float a = (-size[i] / 2 - o[i]) / d[i], b = (size[i] / 2 - o[i]) / d[i];
                if (a > b) (a, b) = (b, a);
                if (a > near) (near, axis) = (a, i);
                far = Math.Min(far, b);
                if (near > far) return false;
            }
            distance = near;
            if (axis < 0) return true;
            var n = Vector3.zero;
            n[axis] = d[axis] > 0 ? -1 : 1;
            normal = transform.rotation * n;
            return true;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Only BoxColliders are seen here, while Unity tests every collider type. A ray that
        /// starts inside a box hits it here at distance zero, while Unity does not report a
        /// collider that holds the ray's origin.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit { distance = maxDistance };
            foreach (var c in Colliders(layerMask))
                if (c.Hit(ray, out var d, out var n) && d <= hit.distance)
                    hit = new RaycastHit { collider = c, distance = d, point = ray.origin + ray.direction * d, normal = n };
            return hit.collider != null;
        }

        /// <summary>Colliders that hold the box's centre or one of its corners.</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask) =>
            Colliders(layerMask).Where(c => Enumerable.Range(0, 9).Any(i => c.Contains(center + orientation * Corner(halfExtents, i)))).ToArray();

        static IEnumerable<BoxCollider> Colliders(int mask) => Engine.All<BoxCollider>().Where(c => c.enabled && (mask & 1 << c.gameObject.layer) != 0);

        internal static Vector3 Corner(Vector3 half, int i) => i > 7 ? Vector3.zero :
            new((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
    }

    /// <summary>
    /// Falls and turns; each corner of its box that enters a static collider is pushed out, bounces
    /// and is slowed. Slow and touching, it rests with both velocities exactly zero.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity, angularVelocity;
        readonly HashSet<Collider> contacts = new();

        /// <summary>
        /// Gravity is a fixed 9.81 downward and only box corners are tested. OnCollisionEnter goes
        /// only to this body's behaviours, for static colliders, while Unity also reports contacts
        /// with other bodies and tells both sides.
        /// </summary>
        internal void Step(float dt)
        {
            if (contacts.Count > 0 && linearVelocity.magnitude < 0.1f && angularVelocity.magnitude < 0.1f)
            {
                linearVelocity = angularVelocity = Vector3.zero;
                return;
            }
            linearVelocity += new Vector3(0, -9.81f, 0) * dt;
            transform.position += linearVelocity * dt;
            transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
            var box = GetComponent<BoxCollider>();
            var touched = new HashSet<Collider>();
            foreach (var c in Engine.All<BoxCollider>().Where(c => c.enabled && !c.isTrigger && IsStatic(c)))
                for (int i = 0; i < 8; i++)
                {
                    var corner = transform.TransformPoint(box.center + Physics.Corner(box.size / 2, i));
                    if (!c.Contains(corner)) continue;
                    transform.position += c.Surface(corner, out var normal) - corner;
                    float into = Vector3.Dot(linearVelocity, normal);
                    if (into < 0) linearVelocity -= normal * into * (into < -1 ? 1.4f : 1);
                    linearVelocity *= 0.9f;
                    angularVelocity *= 0.8f;
                    touched.Add(c);
                }
            foreach (var c in touched.Where(c => !contacts.Contains(c)))
                foreach (var b in gameObject.components.OfType<MonoBehaviour>().ToList())
                    Engine.Call(b, "OnCollisionEnter", new Collision { collider = c });
            contacts.Clear();
            contacts.UnionWith(touched);
        }

        static bool IsStatic(Collider c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                if (t.GetComponent<Rigidbody>() != null) return false;
            return true;
        }
    }
}
