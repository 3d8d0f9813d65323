/*
 * Keeps a fixed set of navigation buttons in step with the current waypoint. Each button moves the
 * character to one neighbour and shows that neighbour's name, and buttons beyond the neighbour
 * count are hidden. The buttons are refreshed at Start from the mover's start point and whenever a
 * waypoint is reported reached. A missing or inactive mover is looked up again, so clicks go to
 * whichever controller is active.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace SYNEDOR.Dorvarel.Navigation
{
    public class WaypointViewController : MonoBehaviour
    {
        [SerializeField]
        private Button[] _navigationButtons;

        private TextMeshProUGUI[] _buttonTexts;
        [SerializeField]
        private WaypointMovementController _characterMover;

        void Start()
        {
            // Caches each button's label once, at the same index as its button.
            _buttonTexts = new TextMeshProUGUI[_navigationButtons.Length];
            for (int i = 0; i < _navigationButtons.Length; i++)
            {
                _buttonTexts[i] = _navigationButtons[i].GetComponentInChildren<TextMeshProUGUI>();
            }

            CheckMover();
            ChangeCurrentWaypoint(_characterMover.StartPoint);
            WaypointMovementController.OnTargetWaypointReached += ChangeCurrentWaypoint;
        }

        private void OnDestroy()
        {
            WaypointMovementController.OnTargetWaypointReached -= ChangeCurrentWaypoint;
        }

        public void ChangeCurrentWaypoint(Waypoint waypoint)
        {
            if(waypoint == null)
            {
                return;
            }

            CheckMover();

            for (int i = 0; i < _navigationButtons.Length; i++)
            {
                // Listeners are cleared on every button, hidden ones too, so a move left from the
                // previous waypoint cannot fire.
                _navigationButtons[i].onClick.RemoveAllListeners();

                if (waypoint.NeighborWaypoints.Length <= i)
                {
                    _navigationButtons[i].gameObject.SetActive(false);
                    continue;
                }

                _navigationButtons[i].gameObject.SetActive(true);
                // The local copy gives each closure its own target waypoint.
                Waypoint wp = waypoint.NeighborWaypoints[i];
                _navigationButtons[i].onClick.AddListener(() =>
                {
                    _characterMover.MoveToPosition(wp);
                });
                _buttonTexts[i].text = waypoint.NeighborWaypoints[i].WaypointName;
            }

            // Neighbours beyond the button count get no button and are only reported.
            if (_navigationButtons.Length < waypoint.NeighborWaypoints.Length)
            {
                Debug.LogWarning($"Waypoint {waypoint} has more than 4 neighbors. Add new waypoint buttons.");
            }
        }

        public void ChangeMover(WaypointMovementController newMover, bool setStartPoint = true)
        {
            _characterMover = newMover;

            if (setStartPoint)
            {
                ChangeCurrentWaypoint(newMover.StartPoint);
            }
        }

        private void CheckMover()
        {
            if (_characterMover != null && _characterMover.isActiveAndEnabled)
            {
                return;
            }
            // FindAnyObjectByType returns any active instance, in no guaranteed order.
            _characterMover = FindAnyObjectByType<WaypointMovementController>();
        }
    }
}
