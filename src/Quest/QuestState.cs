/*
 * Represents one step of a quest: its text, the waypoints that launch timeline sequences while it
 * is active, and transitions to other steps guarded by Condition objects. EnterState registers the
 * waypoint triggers and subscribes to every transition's condition. Any condition change
 * re-evaluates all transitions and reports the first that passes through
 * OnQuestStateChangePossible. QuestManager answers that event by calling ExitState here and
 * EnterState on the target.
 */
using System;
using SYNEDOR.Dorvarel.Conditions;
using SYNEDOR.Dorvarel.Navigation;
using SYNEDOR.Dorvarel.UI;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Quest
{
    public class QuestState : MonoBehaviour
    {
        [SerializeField] private Transition[] _transitions;

        [SerializeField] private TextContainer _UIText;
        public TextContainer UIText => _UIText;

        [SerializeField] private WaypointTrigger[] _waypointTriggers;

        /// <summary>
        /// The event starts with an empty handler, so Invoke needs no null check.
        /// </summary>
        public event Action<QuestState> OnQuestStateChangePossible = x => { };

        /// <summary>
        /// Lets OnEnable and OnDisable detach and reattach condition subscriptions only while this
        /// is the active state, so disabling its GameObject pauses transitions.
        /// </summary>
        private bool _isActiveState;

        private void OnEnable()
        {
            if (_isActiveState)
            {
                SubscribeToConditions();
            }
        }

        private void OnDisable()
        {
            if (_isActiveState)
            {
                UnsubscribeFromConditions();
            }
        }

        public void EnterState()
        {
            foreach (WaypointTrigger trigger in _waypointTriggers)
            {
                WaypointTriggerManager.Instance.SetWaypointTrigger(trigger.Waypoint, trigger.TimelineController);
            }

            SubscribeToConditions();

            _isActiveState = true;
        }

        public void ExitState()
        {
            UnsubscribeFromConditions();

            foreach (WaypointTrigger trigger in _waypointTriggers)
            {
                // Removes the mapping for each of this state's waypoints, including a mapping
                // another state set on the same waypoint.
                WaypointTriggerManager.Instance.ResetWaypointTrigger(trigger.Waypoint);
            }

            _isActiveState= false;
        }

        public Waypoint GetFirstWaypointWithTrigger()
        {
            // Returns null when no triggers are configured.
            return _waypointTriggers == null || _waypointTriggers.Length == 0 ? null : _waypointTriggers[0].Waypoint;
        }

        private void SubscribeToConditions()
        {
            foreach (Transition transition in _transitions)
            {
                transition.Condition.OnConditionChanged += Transition_OnConditionChanged;
            }
        }

        private void UnsubscribeFromConditions()
        {
            foreach (Transition transition in _transitions)
            {
                transition.Condition.OnConditionChanged -= Transition_OnConditionChanged;
            }
        }

        /// <summary>
        /// The new value is ignored. Every transition is re-checked, so a change to one condition
        /// can select an earlier transition whose condition already holds.
        /// </summary>
        private void Transition_OnConditionChanged(bool state)
        {
            if (ShouldTransitionToState(out QuestState nextState))
            {
                OnQuestStateChangePossible.Invoke(nextState);
            }
        }

        public bool ShouldTransitionToState(out QuestState nextQuestState)
        {
            foreach (Transition transition in _transitions)
            {
                if (transition.CanTransition())
                {
                    nextQuestState = transition.TargetState;
                    return true;
                }
            }
            nextQuestState = null;
            return false;
        }

        [Serializable]
        private struct Transition
        {
            public Condition Condition;
            public bool RequiredState;
            public QuestState TargetState;

            /// <summary>
            /// Passes when the condition's current state equals RequiredState. For example, a
            /// transition with RequiredState false passes while the condition is false.
            /// </summary>
            public bool CanTransition()
            {
                return Condition.GetState() == RequiredState;
            }
        }

        [Serializable]
        private struct WaypointTrigger
        {
            public Waypoint Waypoint;
            public TimelineSequenceController TimelineController;
        }
    }
}
