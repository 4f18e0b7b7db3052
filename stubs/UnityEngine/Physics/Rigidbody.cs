// Stand-in for UnityEngine.Rigidbody (Unity is not on this machine): a body holds its settings and
// velocity; forces change the velocity at once, and nothing is simulated.
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public bool isKinematic;
        public bool useGravity = true;
        public bool detectCollisions = true;
        public int solverIterations = 6;
        public float maxDepenetrationVelocity = 1e32f;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 centerOfMass;

        public Vector3 velocity { get; set; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) force /= mass;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) force *= Time.fixedDeltaTime;
            velocity += force;
        }

        // Turning is not tracked, so a force away from the centre of mass changes only the velocity.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);

        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity;

        // Unity's default sleep threshold: kinetic energy per unit of mass.
        public bool IsSleeping() => 0.5f * velocity.sqrMagnitude < 0.005f;

        // Sweeps the bounds of the body's own colliders; what they overlap at the start is hit at distance 0.
        public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var own = GetComponentsInChildren<Collider>().Where(c => c.enabled && c.attachedRigidbody == this).ToArray();
            if (own.Length == 0) return false;
            Bounds b = own[0].bounds;
            foreach (var c in own) b.Encapsulate(c.bounds);
            var hits = Physics.Cast(b.center, direction, b.extents, maxDistance, Physics.DefaultRaycastLayers, queryTriggerInteraction, true,
                c => c.attachedRigidbody == this);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }
    }
}
