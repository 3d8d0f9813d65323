/*
 * Stands in for Unity's navigation (UnityEngine.AI.NavMeshAgent), not Unity's code, and plain:
 * there is no navigation mesh; the agent walks straight to its destination at its speed each
 * frame unless stopped.
 */
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        private bool _hasPath;
        private Vector3 _destination;

        public float speed = 3.5f;
        public bool isStopped;
        public bool updateRotation = true;

        public Vector3 destination
        {
            get => _hasPath ? _destination : transform.position;
            set
            {
                _destination = value;
                _hasPath = true;
            }
        }

        public bool pathPending => false;

        /// <summary>Unknown, so infinite, while the agent has no destination.</summary>
        public float remainingDistance => _hasPath ? Vector3.Distance(transform.position, _destination) : float.PositiveInfinity;

        public Vector3 steeringTarget => _hasPath ? _destination : transform.position;

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            _hasPath = false;
            return true;
        }

        internal override void EngineFrame()
        {
            if (_hasPath && !isStopped)
            {
                transform.position = Vector3.MoveTowards(transform.position, _destination, speed * Time.deltaTime);
            }
        }
    }
}
