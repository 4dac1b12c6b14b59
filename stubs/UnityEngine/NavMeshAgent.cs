// Stand-in for UnityEngine.NavMeshAgent (Unity engine): no navigation mesh; the agent walks straight to its destination at its speed, each frame.
namespace UnityEngine
{
    // A MonoBehaviour here (Unity's is a built-in Behaviour) so that the frame loop moves it.
    public class NavMeshAgent : MonoBehaviour
    {
        private Vector3 target;
        private bool moving;

        public float speed = 3.5f;
        public float acceleration = 8f;
        public float angularSpeed = 120f;
        public float stoppingDistance;
        public float radius = 0.5f;
        public float height = 2f;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public bool autoBraking = true;
        public bool isStopped;
        public int avoidancePriority = 50;

        public Vector3 velocity { get; set; }
        public bool pathPending { get { return false; } }
        public bool hasPath { get { return moving; } }
        public bool isOnNavMesh { get { return true; } }

        public Vector3 destination
        {
            get { return moving ? target : transform.position; }
            set { SetDestination(value); }
        }

        public float remainingDistance { get { return moving ? Vector3.Distance(transform.position, target) : 0f; } }

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            moving = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            moving = false;
            velocity = Vector3.zero;
            return true;
        }

        public void ResetPath() { moving = false; velocity = Vector3.zero; }
        public void Stop() { isStopped = true; }
        public void Resume() { isStopped = false; }

        /// <summary>
        /// The agent moves at full speed from the first frame and turns at once to face the target,
        /// so acceleration, angularSpeed and autoBraking are never used; a Unity agent speeds up,
        /// slows and turns by those settings.
        /// </summary>
        void Update()
        {
            if (!moving || isStopped || !updatePosition) { velocity = Vector3.zero; return; }
            Vector3 to = target - transform.position;
            float step = speed * Time.deltaTime;
            if (to.magnitude <= Mathf.Max(step, stoppingDistance))
            {
                if (stoppingDistance <= 0f) transform.position = target;
                moving = false;
                velocity = Vector3.zero;
                return;
            }
            velocity = to.normalized * speed;
            transform.position += velocity * Time.deltaTime;
            if (updateRotation && to.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(new Vector3(to.x, 0f, to.z));
        }
    }
}
