/*
 * Moves a NavMeshAgent from one Waypoint to the next and reports each arrival through static
 * events. Start warps the agent to the start point and reports that point as reached one frame
 * later. MoveToPosition sets a new destination and clears _wasWaypointTriggered, and Update then
 * polls the remaining distance until the agent arrives. On arrival the controller may turn the
 * body on the spot to the waypoint's forward, and only then raises OnMoveStatusChanged(false).
 * While the agent walks, a steering target far off to the side makes a coroutine stop the agent
 * and turn the body itself; _handlingRotation keeps a second such coroutine from starting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace SYNEDOR.Dorvarel.Navigation
{
    [RequireComponent(typeof(NavMeshAgent))]
    public class WaypointMovementController : MonoBehaviour
    {
        [SerializeField]
        private Waypoint _startPoint;

        [SerializeField]
        private float _maxAutoRotationAngleDegree = 40f;

        [SerializeField]
        private float _maxRotationAnglePerSecondDegree = 30f;

        /// <summary>
        /// Starts as an empty handler so it can be invoked without a null check: true when a move
        /// begins, false once arrival and any final turn are done.
        /// </summary>
        public event Action<bool> OnMoveStatusChanged = (x) => { };


        public Waypoint StartPoint
        {
            get
            {
                return _startPoint;
            }
        }


        /// <summary>
        /// Static, so listeners hear arrivals from every instance of this controller.
        /// </summary>
        public static event Action<Waypoint> OnTargetWaypointReached;

        public static event Action<Waypoint> OnTargetWaypointChanged;


        private NavMeshAgent _agent;


        private Waypoint _targetWaypoint;

        /// <summary>
        /// Set once the current target's arrival has been reported; it stops both the distance
        /// polling and the large-turn check until MoveToPosition clears it.
        /// </summary>
        private bool _wasWaypointTriggered = false;

        /// <summary>
        /// True while a coroutine, not the agent, owns rotation.
        /// </summary>
        private bool _handlingRotation = false;

        private const float c_breakpointDistanceToTarget = 0.001f;

        [Header("Additional Action Controller")]
        [SerializeField]
        private PlayerMoveActionController[] _additionalActionControllers;


        private void Start()
        {
            _agent = GetComponent<NavMeshAgent>();

            StartCoroutine(InitPosition());

            foreach (var element in _additionalActionControllers)
            {
                element.SetMoveController(this);
            }
        }

        private IEnumerator InitPosition()
        {
            // Only x and z come from the start point; the body keeps its own height.
            _agent.Warp(new Vector3(_startPoint.transform.position.x, transform.position.y, _startPoint.transform.position.z));
            transform.rotation = _startPoint.transform.rotation;

            _targetWaypoint = _startPoint;

            // The event is raised on the next frame, after the Start methods of that frame have
            // run.
            yield return null;

            OnTargetWaypointReached?.Invoke(_startPoint);
            _wasWaypointTriggered = true;
        }

        private void Update()
        {
            CheckDistanceAndNotifyListeners();

            // Example: with a 40° limit and a steering target 90° to the side, the turn coroutine
            // starts; below 40° the agent turns by itself while walking.
            if (!_wasWaypointTriggered && !_handlingRotation && (_maxAutoRotationAngleDegree < Mathf.Abs(CalculateAngleToSteeringTarget())))
            {
                StartCoroutine(HandleLargeRotation());
            }
        }

        private void CheckDistanceAndNotifyListeners()
        {
            if (_wasWaypointTriggered)
            {
                return;
            }

            // remainingDistance is only checked once the path has been computed, so the
            // pathPending test comes first.
            if (!_agent.pathPending && (_agent.remainingDistance < c_breakpointDistanceToTarget))
            {
                OnTargetWaypointReached?.Invoke(_targetWaypoint);
                _wasWaypointTriggered = true;

                if (_targetWaypoint.EnforceForwardVector)
                {
                    // Movement is reported as finished only when HandleStandingRotation ends, not
                    // here.
                    StartCoroutine(HandleStandingRotation(_targetWaypoint.transform.forward));
                }
                else
                {
                    OnMoveStatusChanged.Invoke(false);
                }
            }
        }

        private IEnumerator HandleLargeRotation()
        {
            ToggleRotationResponsibility(false);

            var angleToTarget = CalculateAngleToSteeringTarget();
            // The turn per frame is capped by the remaining angle so it never overshoots. Example:
            // 90° off, 40° limit, 30°/s: the body turns for about 1.7 s until 40° remain, then the
            // agent resumes.
            while (Mathf.Abs(angleToTarget) > _maxAutoRotationAngleDegree)
            {
                gameObject.transform.Rotate(Vector3.up, Mathf.Sign(angleToTarget) * Mathf.Min(_maxRotationAnglePerSecondDegree * Time.deltaTime, Mathf.Abs(angleToTarget)));
                yield return null;
                angleToTarget = CalculateAngleToSteeringTarget();
            }

            ToggleRotationResponsibility(true);
        }

        private IEnumerator HandleStandingRotation(Vector3 target)
        {
            ToggleRotationResponsibility(false);

            var targetRotation = Quaternion.LookRotation(target);
            // RotateTowards lands exactly on targetRotation once the remaining angle is smaller
            // than one step, which ends the loop; a new move (the flag cleared) ends it as well.
            while (_wasWaypointTriggered && transform.rotation != targetRotation)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, _maxRotationAnglePerSecondDegree * Time.deltaTime);
                yield return null;
            }

            ToggleRotationResponsibility(true);

            if (_wasWaypointTriggered) { OnMoveStatusChanged.Invoke(false); }
        }

        /// <summary>
        /// Keeps the three fields in step: while the script turns the body, the agent stands still
        /// and does not rotate it.
        /// </summary>
        private void ToggleRotationResponsibility(bool isAgentResponsible)
        {
            _agent.isStopped = !isAgentResponsible;
            _agent.updateRotation = isAgentResponsible;
            _handlingRotation = !isAgentResponsible;
        }

        private float CalculateAngleToSteeringTarget()
        {
            var vecToSteeringTarget = _agent.steeringTarget - transform.position;
            // Height is dropped so only the turn around the up axis counts.
            vecToSteeringTarget.y = 0;

            // At the steering target the direction is zero and has no angle, so 0 is returned,
            // which never triggers a turn.
            if (vecToSteeringTarget == Vector3.zero)
            {
                return 0;
            }

            // Positive means a turn to the right seen from above, matching the Mathf.Sign used in
            // HandleLargeRotation.
            return Vector3.SignedAngle(transform.forward, vecToSteeringTarget, Vector3.up);
        }

        public void MoveToPosition(Waypoint targetWaypoint)
        {
            _agent.destination = targetWaypoint.transform.position;
            _targetWaypoint = targetWaypoint;

            OnTargetWaypointChanged?.Invoke(_targetWaypoint);
            // Clearing the flag lets Update poll the distance and check large turns again for the
            // new target.
            _wasWaypointTriggered = false;

            OnMoveStatusChanged.Invoke(true);
        }
    }
}
