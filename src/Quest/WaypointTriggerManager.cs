/*
 * Maps waypoints to timeline sequences and starts the mapped sequence when
 * WaypointMovementController reports that a waypoint was reached. Quest states add and remove
 * mappings through the Instance singleton, which finds an existing manager in the scene or creates
 * one.
 */
using System.Collections.Generic;
using SYNEDOR.Dorvarel.Navigation;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Quest
{
    public class WaypointTriggerManager : MonoBehaviour
    {
        private readonly Dictionary<Waypoint, TimelineSequenceController> _triggerMap = new();

        private static WaypointTriggerManager _instance;

        public static WaypointTriggerManager Instance
        {
            get
            {
                // The instance is found or created on first use, so callers do not need to place
                // one in the scene.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<WaypointTriggerManager>();
                    if (_instance == null)
                    {
                        GameObject obj = new("Waypoint Trigger Manager");
                        _instance = Instantiate(obj).AddComponent<WaypointTriggerManager>();
                    }
                }

                return _instance;
            }
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else if (_instance != this)
            {
                Debug.LogWarning("Found multiple instances of WaypointTriggerManager.");
                // Destroys only this duplicate component, not its GameObject.
                Destroy(this);
            }
        }

        private void OnEnable()
        {
            WaypointMovementController.OnTargetWaypointReached += OnWaypointReached;
        }

        private void OnDisable()
        {
            WaypointMovementController.OnTargetWaypointReached -= OnWaypointReached;
        }

        private void OnWaypointReached(Waypoint waypoint)
        {
            // A trigger fires once and is removed after starting. Entries whose controller is null
            // are left in place and start nothing.
            if (_triggerMap.TryGetValue(waypoint, out TimelineSequenceController controller) && controller != null)
            {
                controller.StartSequence();
                _triggerMap.Remove(waypoint);
            }
        }

        public void SetWaypointTrigger(Waypoint waypoint, TimelineSequenceController controller)
        {
            // Overwrites any earlier controller on the same waypoint.
            _triggerMap[waypoint] = controller;
        }

        public void ResetWaypointTrigger(Waypoint waypoint)
        {
            // Waypoints with no mapping are ignored.
            if (_triggerMap.ContainsKey(waypoint))
            {
                _triggerMap.Remove(waypoint);
            }
        }

        public void ClearAllTriggers()
        {
            _triggerMap.Clear();
        }
    }
}
