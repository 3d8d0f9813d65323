/*
 * A node in the tour's navigation graph that holds a display name, its directly reachable
 * neighbours and a flag read through EnforceForwardVector. The order of the neighbour array is the
 * order in which navigation buttons are assigned. In the Editor it draws its links as gizmo lines,
 * green and slightly raised when selected. FindPathToTarget runs a recursive depth-first search
 * over these links.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Navigation
{
    public class Waypoint : MonoBehaviour
    {
        [SerializeField]
        private string _waypointName;
        [SerializeField]
        private Waypoint[] _neighborWaypoints;
        [SerializeField]
        private bool _enforceForwardVector;

        public string WaypointName => _waypointName;
        public Waypoint[] NeighborWaypoints => _neighborWaypoints;
        public bool EnforceForwardVector => _enforceForwardVector;

        #region GIZMOS

        #region DEBUG
        private void OnDrawGizmos()
        {
            if (_neighborWaypoints == null)
            {
                return;
            }

            Gizmos.color = Color.blue;

            foreach (Waypoint waypoint in _neighborWaypoints)
            {
                // Links are drawn from this side only, so a two-way link is drawn twice on top of
                // itself.
                Gizmos.DrawLine(transform.position, waypoint.transform.position);
            }
        }
        #endregion

        #region SELECTION
        private void OnDrawGizmosSelected()
        {
            if (_neighborWaypoints == null)
            {
                return;
            }

            Gizmos.color = Color.green;

            foreach (Waypoint waypoint in _neighborWaypoints)
            {
                Gizmos.DrawLine(transform.position + 0.1f * Vector3.up, waypoint.transform.position + 0.1f * Vector3.up);
            }
        }
        #endregion

        #endregion

        // Helper methods for graph search

        public bool FindPathToTarget(Waypoint target, HashSet<Waypoint> visitedWaypoints, out List<Waypoint> reversedPath)
        {
            // The list is built from the target back to the start, because each level of recursion
            // appends its own waypoint after the deeper result.
            if(this == target)
            {
                reversedPath = new List<Waypoint>();
                reversedPath.Add(this);
                return true;
            }

            // A direct neighbour ends the search without recursion. For example, searching A→B→C
            // from A for C returns [C, B, A].
            if (_neighborWaypoints.Contains(target))
            {
                reversedPath = new List<Waypoint>();
                reversedPath.Add(target);
                reversedPath.Add(this);
                return true;
            }

            // Marking a waypoint before recursing stops cycles. The caller must pass a non-null
            // set, shared by the whole search and never unmarked. The first path found is
            // returned, and it need not be the shortest.
            visitedWaypoints.Add(this);

            //check neighbors greedy...

            foreach (Waypoint waypoint in _neighborWaypoints)
            {
                if (!visitedWaypoints.Contains(waypoint) 
                    && waypoint.FindPathToTarget(target, visitedWaypoints, out reversedPath))
                {
                    reversedPath.Add(this);
                    return true;
                }
            }


            // No neighbour led to the target, and the waypoints explored stay marked in the
            // caller's set.
            reversedPath = null;
            return false;
        }

        public int GetNeighbourIndex(Waypoint waypoint)
        {
            for (int i = 0; i < _neighborWaypoints.Length; i++)
			{
                if(_neighborWaypoints[i] == waypoint)
                {
                    return i;
                }
			}
            // -1 means the waypoint is not a direct neighbour.
            return -1;
        }
    }
}
