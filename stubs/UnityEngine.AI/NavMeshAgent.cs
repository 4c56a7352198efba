// Stand-in for the engine's UnityEngine.AI.NavMeshAgent: no navigation mesh; SetDestination points
// desiredVelocity and velocity straight at the destination at speed, zero within stoppingDistance.
// It does not move its transform: the scripts copy its velocity to their bodies.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public Vector3 velocity;
        public Vector3 desiredVelocity { get; private set; }
        public Vector3 destination { get; private set; }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            Vector3 d = target - transform.position;
            desiredVelocity = d.magnitude <= stoppingDistance ? Vector3.zero : d.normalized * speed;
            velocity = desiredVelocity;
            return true;
        }

        public void ResetPath() { desiredVelocity = Vector3.zero; velocity = Vector3.zero; }
    }
}
