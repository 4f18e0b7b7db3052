// Stand-in for UnityEngine.Physics and RaycastHit (Unity is not on this machine): queries test rays and
// shapes against the world bounds of the enabled colliders on active objects; nothing is simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance, int triangleIndex)
        {
            this.collider = collider; this.point = point; this.normal = normal; this.distance = distance; this.triangleIndex = triangleIndex;
        }

        public Collider collider { get; }
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public float distance { get; }
        public int triangleIndex { get; }
        public Transform transform => collider == null ? null : collider.transform;
        public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// UseGlobal acts as Collide here, since this stub has no queriesHitTriggers setting. In
        /// Unity, UseGlobal follows that setting, which is true by default.
        /// </summary>
        internal static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction query)
        {
            foreach (var go in GameObject.all.ToArray())
                if (go.activeInHierarchy && (mask & (1 << go.layer)) != 0)
                    foreach (var c in go.components.OfType<Collider>().ToArray())
                        if (c.enabled && !(c.isTrigger && query == QueryTriggerInteraction.Ignore)) yield return c;
        }

        // A ray (extents zero, sweep false) skips colliders it starts inside; a swept box reports them at
        // distance 0, as Unity does.
        internal static RaycastHit[] Cast(Vector3 origin, Vector3 direction, Vector3 extents, float maxDistance, int mask,
            QueryTriggerInteraction query, bool sweep, Func<Collider, bool> skip = null)
        {
            var d = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(mask, query))
            {
                if (skip != null && skip(c)) continue;
                Bounds b = c.bounds;
                b.extents += extents;
                float dist;
                Vector3 n;
                int tri = -1;
                if (sweep && b.Contains(origin)) hits.Add(new RaycastHit(c, Vector3.zero, -d, 0f, -1));
                else if ((sweep ? RayBox(b, origin, d, out dist, out n) : c.Raycast(origin, d, out dist, out n, out tri)) && dist <= maxDistance)
                    hits.Add(new RaycastHit(c, sweep ? c.bounds.ClosestPoint(origin + d * dist) : origin + d * dist, n, dist, tri));
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        internal static bool RayBox(Bounds b, Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            Vector3 lo = b.min, hi = b.max;
            normal = Vector3.zero;
            dist = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    normal = Vector3.zero;
                    normal[i] = -Mathf.Sign(d[i]);
                }
                far = Mathf.Min(far, t2);
            }
            dist = near;
            return near >= 0f && near <= far;
        }

        // The world box that holds a box of the given extents turned by m.
        internal static Bounds Box(Matrix4x4 m, Vector3 center, Vector3 extents)
        {
            var e = Vector3.zero;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++) e[i] += Mathf.Abs(m[i, j]) * extents[j];
            return new Bounds(m.MultiplyPoint3x4(center), e * 2f);
        }

        /// <summary>
        /// Each collider is tested against its world bounding box, except non-convex mesh
        /// colliders. So a sphere or capsule can be hit at its box corners, unlike Unity, which
        /// tests the true shape. Only the nearest hit is returned.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction, false);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// A turned box is widened to the axis-aligned box that holds it, and every collider is
        /// swept as its bounding box. So hits can come earlier than in Unity. The results are
        /// sorted by distance, which Unity does not guarantee.
        /// </summary>
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(center, direction, Box(Matrix4x4.Rotate(orientation), Vector3.zero, halfExtents).extents, maxDistance, layerMask, queryTriggerInteraction, true);

        /// <summary>
        /// Overlap is judged between axis-aligned bounding boxes, so it can report colliders that
        /// Unity, which tests exact shapes, would not.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var box = Box(Matrix4x4.TRS(center, orientation, Vector3.one), Vector3.zero, halfExtents);
            return Colliders(layerMask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)).ToArray();
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int mask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(OverlapBox(center, halfExtents, orientation, mask, queryTriggerInteraction), results);

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results) =>
            OverlapBoxNonAlloc(center, halfExtents, results, Quaternion.identity);

        /// <summary>
        /// The sphere is tested against each collider's bounding box, not its true shape as in
        /// Unity.
        /// </summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Colliders(layerMask, queryTriggerInteraction).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray(), results);

        static int Fill(Collider[] found, Collider[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            OverlapBox(center, halfExtents, orientation, layermask, queryTriggerInteraction).Length > 0;

        // Works on the world bounds moved to the given positions; the rotations are those the bounds already have.
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB,
            Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            Bounds a = colliderA.bounds, b = colliderB.bounds;
            a.center += positionA - colliderA.transform.position;
            b.center += positionB - colliderB.transform.position;
            direction = Vector3.zero;
            distance = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float up = b.max[i] - a.min[i], down = a.max[i] - b.min[i];
                if (up < distance) { distance = up; direction = Vector3.zero; direction[i] = 1f; }
                if (down < distance) { distance = down; direction = Vector3.zero; direction[i] = -1f; }
            }
            if (distance > 0f) return true;
            direction = Vector3.zero;
            distance = 0f;
            return false;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
            else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
        }

        internal static bool Ignored(Collider a, Collider b) => ignored.Contains((a, b));
    }
}
