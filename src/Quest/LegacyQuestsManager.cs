/*
 * Keeps several quest tracks running side by side, each held as one LegacyQuestState in
 * _activeStates. Start enters every track. Afterwards, each condition change from
 * QuestConditionManager is offered to every track. Any track with a matching transition is
 * replaced by its target state, which is entered and whose text is shown.
 */
using UnityEngine;
using SYNEDOR.Dorvarel.UI;

namespace SYNEDOR.Dorvarel.Quest
{
    public class LegacyQuestsManager : MonoBehaviour
    {
        [Header("Quests")]
        [SerializeField] private LegacyQuestState[] _activeStates;

        [Header("Scene Elements")]
        [SerializeField] private TextAudioDistributer _questTextDistributer;

        private void OnEnable()
        {
            QuestConditionManager.OnQuestConditionChanged += OnConditionChange;
        }

        private void OnDisable()
        {
            QuestConditionManager.OnQuestConditionChanged -= OnConditionChange;
        }

        private void Start()
        {
            foreach (LegacyQuestState state in _activeStates)
            {
                state.EnterState();
                // With several tracks, the text of the last one entered is the one that stays
                // displayed.
                _questTextDistributer.ChangeTextContainer(state.UIText);
            }
        }

        private void OnConditionChange(string conditionName, bool newState)
        {
            for (int i = 0; i < _activeStates.Length; i++)
            {
                if (_activeStates[i].ShouldTransitionToState(conditionName, newState, out LegacyQuestState nextState))
                {
                    // The slot is replaced in place, so the new state is first checked on the next
                    // condition change, not on this one.
                    _activeStates[i] = nextState;
                    nextState.EnterState();
                    _questTextDistributer.ChangeTextContainer(nextState.UIText);
                }
            }
        }
    }
}
