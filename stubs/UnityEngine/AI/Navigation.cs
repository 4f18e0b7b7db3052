// Stand-in for UnityEngine.AI's navigation (Unity is not on this machine): the walkable surface is the top
// of every solid collider that is not on a moving body or an agent; paths are straight lines over it.
using System.Linq;

namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2,
        GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4
    }

    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] corners = new Vector3[0];
    }

    public static class NavMesh
    {
        // How far above or below the surface a point may be and still count as on it.
        internal const float reach = 1f;

        /// <summary>
        /// areaMask is ignored in this stub, so every surface counts; Unity samples only the areas
        /// in the mask.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            var hits = Physics.Cast(sourcePosition + Vector3.up * maxDistance, Vector3.down, Vector3.zero, 2f * maxDistance, -1,
                QueryTriggerInteraction.Ignore, false, c => c.attachedRigidbody != null || c.GetComponent<NavMeshAgent>() != null);
            if (hits.Length == 0 || Vector3.Distance(hits[0].point, sourcePosition) > maxDistance) return false;
            hit = new NavMeshHit { position = hits[0].point, distance = Vector3.Distance(hits[0].point, sourcePosition), hit = true };
            return true;
        }

        internal static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshPath path)
        {
            bool found = SamplePosition(sourcePosition, out var from, reach, -1) & SamplePosition(targetPosition, out var to, reach, -1);
            path.corners = found ? new[] { from.position, to.position } : new Vector3[0];
            return found;
        }
    }

    /// <summary>
    /// This obstacle has no effect on sampling, paths or agents in this stub, unlike Unity, where
    /// it blocks agents.
    /// </summary>
    public sealed class NavMeshObstacle : Behaviour { }

    // Moves straight along its path at Unity's default agent speed. Unity steps agents every frame; the
    // frame loop sends messages to scripts only, so the agent catches up with the clock when asked.
    public sealed class NavMeshAgent : Behaviour
    {
        const float speed = 3.5f;
        Vector3[] corners = new Vector3[0];
        int next;
        float last;
        Vector3 vel;

        public bool updateRotation = true;
        /// <summary>
        /// Never read in this stub; Unity uses it to steer agents around one another.
        /// </summary>
        public ObstacleAvoidanceType obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;

        // Paths are worked out at once.
        public bool pathPending => false;
        public bool hasPath { get { Update(); return next < corners.Length; } }
        public Vector3 nextPosition { get { Update(); return transform.position; } }
        public Vector3 pathEndPosition => corners.Length > 0 ? corners[corners.Length - 1] : transform.position;
        public bool isOnNavMesh => isActiveAndEnabled && NavMesh.SamplePosition(transform.position, out _, NavMesh.reach, -1);

        public Vector3 velocity
        {
            get { Update(); return vel; }
            // A velocity set here is replaced on the next read, which moves the agent along its
            // path only; in Unity a set velocity moves the agent.
            set => vel = value;
        }

        public NavMeshPath path
        {
            set
            {
                corners = value.corners.ToArray();
                next = corners.Length > 1 ? 1 : corners.Length;
                last = Time.time;
            }
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(transform.position, targetPosition, path);

        public bool SetDestination(Vector3 target)
        {
            var p = new NavMeshPath();
            if (!isOnNavMesh || !CalculatePath(target, p)) return false;
            path = p;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            if (!NavMesh.SamplePosition(newPosition, out var hit, NavMesh.reach, -1)) return false;
            transform.position = hit.position;
            corners = new Vector3[0];
            vel = Vector3.zero;
            return true;
        }

        void Update()
        {
            float step = Mathf.Max(0f, Time.time - last) * speed;
            last = Time.time;
            if (!isActiveAndEnabled) corners = new Vector3[0];
            if (next >= corners.Length) { vel = Vector3.zero; return; }
            Vector3 pos = transform.position;
            while (next < corners.Length)
            {
                Vector3 to = corners[next] - pos;
                float d = to.magnitude;
                if (d > step)
                {
                    vel = to / d * speed;
                    pos += to / d * step;
                    break;
                }
                pos = corners[next++];
                step -= d;
            }
            if (next >= corners.Length) vel = Vector3.zero;
            var flat = new Vector3(vel.x, 0f, vel.z);
            if (updateRotation && flat.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(flat);
            transform.position = pos;
        }
    }
}
