/*
 * Moves a UI hierarchy away from its default active state when a target waypoint is reported
 * reached. It restores the default whenever a new target waypoint is set. With no waypoint
 * assigned, every arrival triggers it; otherwise only the assigned one does. SetStateManual holds
 * until the next event.
 */
using UnityEngine;
using SYNEDOR.Dorvarel.Navigation;

namespace SYNEDOR.Dorvarel.UI
{
    public class WaypointUISwitch : MonoBehaviour
    {
        [Tooltip("The waypoint this scipt should react to when reached or left. Set to null to react to every Waypoint.")]
        [SerializeField]
        private Waypoint _targetWaypoint;

        [Tooltip("The uppermost parent GameObject to be (de-)activated by this script.")]
        [SerializeField]
        private GameObject _UIParent;

        [Tooltip("Whether or not the default (= un-triggered) state of UIParent should be active.")]
        [SerializeField]
        private bool _defaultState;

        private void Start()
        {
            _UIParent.SetActive(_defaultState);
        }

        private void OnEnable()
        {
            WaypointMovementController.OnTargetWaypointReached += OnWaypointReached;
            WaypointMovementController.OnTargetWaypointChanged += OnWaypointLeft;
        }

        private void OnDisable()
        {
            WaypointMovementController.OnTargetWaypointReached -= OnWaypointReached;
            WaypointMovementController.OnTargetWaypointChanged -= OnWaypointLeft;
        }

        private void OnWaypointReached(Waypoint waypoint)
        {
            // A null report is ignored and leaves the UI as it is.
            if (waypoint == null)
            {
                return;
            }

            if (_targetWaypoint == null || waypoint == _targetWaypoint)
            {
                _UIParent.SetActive(!_defaultState);
            }
        }

        private void OnWaypointLeft(Waypoint waypoint)
        {
            // Any change of target restores the default, whichever waypoint this switch is tied
            // to.
            _UIParent.SetActive(_defaultState);
        }

        public void SetStateManual(bool setActive)
        {
            _UIParent.SetActive(setActive);
        }
    }
}
