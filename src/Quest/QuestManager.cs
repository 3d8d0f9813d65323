/*
 * Drives the current quest as a chain of QuestState components, starting from _startState at
 * Start. Only one state is active at a time. When that state reports that a transition is
 * possible, the manager exits it and enters the target, which updates the quest text and raises
 * the static OnQuestStateChanged.
 */
using System;
using SYNEDOR.Dorvarel.Conditions;
using SYNEDOR.Dorvarel.Navigation;
using SYNEDOR.Dorvarel.UI;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Quest
{
    public class QuestManager : MonoBehaviour
    {
        [Header("Quests")]
        [SerializeField] private QuestState _startState;

        [Header("Scene Elements")]
        [SerializeField] private TextAudioDistributer _questTextDistributer;
        
        private QuestState _activeState;

        public static event Action OnQuestStateChanged;

        private void Start()
        {
            EnterNewQuestState(_startState);
        }

        private void ExitActiveState()
        {
            _activeState.OnQuestStateChangePossible -= QuestState_OnQuestStateChangePossible;
            _activeState.ExitState();
            _activeState = null;
        }

        private void EnterNewQuestState(QuestState state)
        {
            _activeState = state;
            state.OnQuestStateChangePossible += QuestState_OnQuestStateChangePossible;

            // A state without text leaves the previous quest text displayed.
            if (state.UIText != null)
            {
                _questTextDistributer.ChangeTextContainer(state.UIText);
            }

            state.EnterState();
            OnQuestStateChanged?.Invoke();
        }

        private void QuestState_OnQuestStateChangePossible(QuestState state)
        {
            // Exiting first clears the old state's waypoint triggers before the new state sets its
            // own. As a result, a waypoint used by both states keeps the new trigger.
            ExitActiveState();
            EnterNewQuestState(state);
        }

        public Waypoint GetFirstWaypointWithTriggerForCurrentState()
        {
            // Start must have run first, since _activeState is null before then.
            return _activeState.GetFirstWaypointWithTrigger();
        }
    }
}
