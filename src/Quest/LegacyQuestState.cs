/*
 * Describes one step of a legacy quest track. It holds the quest text to show, the waypoints that
 * start a timeline sequence while the step is active, and transitions keyed on a named condition
 * reaching a given value.
 */
using System;
using SYNEDOR.Dorvarel.Navigation;
using SYNEDOR.Dorvarel.UI;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Quest
{
    public class LegacyQuestState : MonoBehaviour
    {
        [SerializeField] private Transition[] _transitions;

        [SerializeField] private TextContainer _UIText;
        public TextContainer UIText => _UIText;

        [SerializeField] private WaypointTrigger[] _waypointTriggers;

        public void EnterState()
        {
            foreach (WaypointTrigger trigger in _waypointTriggers)
            {
                // Registering a trigger overwrites any trigger already set on the same waypoint.
                WaypointTriggerManager.Instance.SetWaypointTrigger(trigger.Waypoint, trigger.TimelineController);
            }
        }

        public bool ShouldTransitionToState(string conditionName, bool newConditionState, out LegacyQuestState nextQuestState)
        {
            // Transitions are checked in array order, and the first one whose condition name and
            // configured State both match the change wins. nextQuestState is null when none match.
            foreach (Transition transition in _transitions)
            {
                if (transition.Condition.ConditionName.Equals(conditionName) && transition.Condition.State == newConditionState)
                {
                    nextQuestState = transition.TargetState;
                    return true;
                }
            }
            nextQuestState = null;
            return false;
        }

        [Serializable]
        public struct Transition
        {
            public QuestConditionContainer Condition;
            public LegacyQuestState TargetState;
        }

        [Serializable]
        public struct WaypointTrigger
        {
            public Waypoint Waypoint;
            public TimelineSequenceController TimelineController;
        }
    }
}
