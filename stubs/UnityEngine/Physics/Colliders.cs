// Stand-in for UnityEngine's colliders and CharacterController (Unity is not on this machine): each holds
// its shape and gives its world bounds; the character controller moves its transform and stops on ground.
using System;

namespace UnityEngine
{
    /// <summary>
    /// CharacterController.Move never returns Sides or Above, because sideways and upward motion
    /// pass through colliders here, unlike in Unity.
    /// </summary>
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Bounds bounds => WorldBounds();

        // The shape in local space as a box (center, size).
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.zero);

        internal virtual Bounds WorldBounds() => Physics.Box(transform.localToWorldMatrix, LocalBox.center, LocalBox.extents);

        internal virtual bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal, out int triangle)
        {
            triangle = -1;
            return Physics.RayBox(bounds, origin, direction, out distance, out normal);
        }

        internal static Bounds Capsule(Vector3 center, float radius, float height) =>
            new Bounds(center, new Vector3(2f * radius, Mathf.Max(height, 2f * radius), 2f * radius));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        /// <summary>
        /// The bounds always centre on the transform position, since this stub has no center field;
        /// Unity's SphereCollider offsets its bounds by its center.
        /// </summary>
        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(transform.position, Vector3.one * (2f * r));
        }
    }

    public class CapsuleCollider : Collider
    {
        /// <summary>
        /// Radius and height are private here, while Unity exposes them as public properties. The
        /// capsule always stands along local y, while Unity's capsule has a direction setting.
        /// </summary>
        float radius = 0.5f, height = 2f;

        internal override Bounds LocalBox => Capsule(Vector3.zero, radius, height);
    }

    // Rays hit the triangles of the mesh (front faces only, as in Unity), or its bounds when convex; other
    // queries use its bounds.
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        internal override Bounds LocalBox => sharedMesh == null ? base.LocalBox : sharedMesh.bounds;

        internal override bool Raycast(Vector3 o, Vector3 d, out float distance, out Vector3 normal, out int triangle)
        {
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            triangle = -1;
            if (convex) return base.Raycast(o, d, out distance, out normal, out triangle);
            if (sharedMesh == null) return false;
            Vector3[] v = sharedMesh.vertices;
            int[] t = sharedMesh.triangles;
            Matrix4x4 m = transform.localToWorldMatrix;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = m.MultiplyPoint3x4(v[t[i]]), e1 = m.MultiplyPoint3x4(v[t[i + 1]]) - a, e2 = m.MultiplyPoint3x4(v[t[i + 2]]) - a;
                Vector3 n = Vector3.Cross(e1, e2), p = Vector3.Cross(d, e2), s = o - a, q = Vector3.Cross(s, e1);
                float det = Vector3.Dot(e1, p);
                if (Vector3.Dot(n, d) >= 0f || det == 0f) continue;
                float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(d, q) / det, k = Vector3.Dot(e2, q) / det;
                if (u < 0f || w < 0f || u + w > 1f || k < 0f || k >= distance) continue;
                distance = k;
                normal = n.normalized;
                triangle = i / 3;
            }
            return triangle >= 0;
        }
    }

    /// <summary>
    /// It has no members of its own here, while Unity's WheelCollider has wheel settings such as
    /// radius and suspension.
    /// </summary>
    public class WheelCollider : Collider { }

    public class CharacterController : Collider
    {
        const float skinWidth = 0.08f;
        public Vector3 center;
        public float height = 2f;
        /// <summary>
        /// The radius is private here and the skin width is fixed at 0.08, while Unity lets both be
        /// set.
        /// </summary>
        float radius = 0.5f;
        public bool detectCollisions = true;

        public bool isGrounded { get; private set; }

        internal override Bounds LocalBox => Capsule(center, radius, height);

        // Moves by motion; a downward move stops where a ray down from the centre meets a solid collider.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled) return CollisionFlags.None;
            var flags = CollisionFlags.None;
            float half = bounds.extents.y, fall = -motion.y;
            Vector3 c = bounds.center + new Vector3(motion.x, 0f, motion.z);
            RaycastHit[] hits;
            if (fall >= 0f && (hits = Physics.Cast(c, Vector3.down, Vector3.zero, half + fall + skinWidth, Physics.DefaultRaycastLayers,
                QueryTriggerInteraction.Ignore, false, x => x == this || Physics.Ignored(this, x))).Length > 0)
            {
                motion.y = half - hits[0].distance;
                flags = CollisionFlags.Below;
            }
            transform.position += motion;
            isGrounded = flags == CollisionFlags.Below;
            return flags;
        }
    }
}
