/*
 * Registers a list of quest conditions with QuestConditionManager at Start and can flip them all
 * at once. When a condition already exists, RegisterConditionIfNew returns its stored state and
 * that value is copied back, so each local copy matches the manager. ToggleConditions then inverts
 * each copy and pushes the result with UpdateCondition.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.Quest
{
    public class ConditionsModifier : MonoBehaviour
    {
        [SerializeField] private QuestConditionContainer[] _initialQuestConditions;

        private void Start()
        {
            RegisterConditions();
        }

        private void RegisterConditions()
        {
            for (int i = 0; i < _initialQuestConditions.Length; i++)
            {
                _initialQuestConditions[i].State = QuestConditionManager.RegisterConditionIfNew(ref _initialQuestConditions[i]);
            }
        }

        public void ToggleConditions()
        {
            for (int i = 0; i < _initialQuestConditions.Length; i++)
            {
                _initialQuestConditions[i].State = !_initialQuestConditions[i].State;
                QuestConditionManager.UpdateCondition(ref _initialQuestConditions[i]);
            }
        }
    }
}
