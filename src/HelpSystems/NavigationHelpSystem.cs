/*
 * Highlights the navigation button that leads one step toward the quest's next target waypoint
 * once the player has been idle too long. Update adds frame time to two timers: one resets when a
 * waypoint is reached, the other when the quest state changes. When either passes its limit,
 * ShowHelp asks QuestManager for the target and finds a path from the current waypoint. It then
 * lights the button whose index matches the first neighbour on that path. Either event clears the
 * highlight.
 */
using SYNEDOR.Dorvarel.Navigation;
using SYNEDOR.Dorvarel.Quest;
using SYNEDOR.Dorvarel.UI;
using UnityEngine;

namespace SYNEDOR.Dorvarel.HelpSystems
{
    public class NavigationHelpSystem : MonoBehaviour
    {
        [Header("Help System Settings")]
        [SerializeField, Range(0, 3600)] private float _helpTimePerWaypoint = 30;
        [SerializeField, Range(0, 3600)] private float _helpTimePerQuest = 60;

        [Header("Buttons")]
        [SerializeField] private ButtonHighlighter[] _navigationButtonHighlighters;

        private QuestManager _questManager = null;
        private Waypoint _currentWaypoint = null;
        private ButtonHighlighter _currentlyHighlighted = null;
        private float _currentWaypointTime, _currentQuestTime;

        private void Awake()
        {
            _questManager = FindAnyObjectByType<QuestManager>();
            _currentWaypointTime = 0.0f;
            _currentQuestTime = 0.0f;
        }

        private void Update()
        {
            // Timers pause while a button is lit and continue from their old values after it is
            // hidden.
            if (_currentlyHighlighted != null) { return; }

            _currentWaypointTime += Time.deltaTime;
            _currentQuestTime += Time.deltaTime;

            if (_currentWaypointTime >= _helpTimePerWaypoint || _currentQuestTime >= _helpTimePerQuest)
            {
                Debug.Log($"{_currentWaypointTime}/{_helpTimePerWaypoint}; {_currentQuestTime}/{_helpTimePerQuest}");
  
                ShowHelp();
            }
        }


        private void OnEnable()
        {
            WaypointMovementController.OnTargetWaypointReached += WaypointMovementController_OnWaypointReached;
            QuestManager.OnQuestStateChanged += QuestManager_OnQuestStateChanged;
        }

        private void OnDisable()
        {
            WaypointMovementController.OnTargetWaypointReached -= WaypointMovementController_OnWaypointReached;
            QuestManager.OnQuestStateChanged -= QuestManager_OnQuestStateChanged;
        }

        private void WaypointMovementController_OnWaypointReached(Waypoint waypoint)
        {
            _currentWaypoint = waypoint;
            _currentWaypointTime = 0.0f;
            HideHelp();
        }

        private void QuestManager_OnQuestStateChanged()
        {
            // Only the quest timer resets here, so if the waypoint timer has already run out, help
            // can appear again on the next frame.
            _currentQuestTime = 0.0f;
            HideHelp();
        }

        private void HideHelp()
        {
            if (_currentlyHighlighted == null) { return; }

            _currentlyHighlighted.StopHighlighting();
            _currentlyHighlighted = null;
        }

        private void ShowHelp()
        {
            Waypoint target = _questManager.GetFirstWaypointWithTriggerForCurrentState();
            if (target == null || _currentWaypoint == null || _currentWaypoint == target) { return; }
            
            if (!_currentWaypoint.FindPathToTarget(target, new(), out var path)) {return;}

            // The path ends with the current waypoint, so the element before it is the next step;
            // for [target, B, current], Count - 2 picks B.
            var neighbourIndex = _currentWaypoint.GetNeighbourIndex(path[path.Count - 2]);
            if (neighbourIndex < 0) {return;}

            if (neighbourIndex >= _navigationButtonHighlighters.Length) { return; }
            
            _currentlyHighlighted = _navigationButtonHighlighters[neighbourIndex];

            // An inactive button leaves nothing highlighted, so Update keeps calling ShowHelp
            // every frame until a button can be lit or a timer resets.
            if (!_currentlyHighlighted.isActiveAndEnabled)
            {
                _currentlyHighlighted = null;
                return;
            }

            _currentlyHighlighted.StartHighlighting();
        }
    }
}
