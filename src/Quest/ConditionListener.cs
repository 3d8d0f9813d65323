/*
 * Calls one of two UnityEvents whenever the named quest condition in QuestConditionManager becomes
 * true or false.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SYNEDOR.Dorvarel.Quest
{
    public class ConditionListener : MonoBehaviour
    {
        [SerializeField] private string _conditionName;
        [SerializeField] private UnityEvent onConditionTrue;
        [SerializeField] private UnityEvent onConditionFalse;

        private void OnEnable()
        {
            QuestConditionManager.OnQuestConditionChanged += OnQuestConditionChanged;
            // The check runs after subscribing, so an object enabled after the condition was
            // registered still fires the event for its current value. Unregistered names fire
            // nothing.
            CheckCondition();
        }

        private void OnDisable()
        {
            QuestConditionManager.OnQuestConditionChanged -= OnQuestConditionChanged;
        }

        private void OnQuestConditionChanged(string conditionName, bool state)
        {
            if (conditionName.Equals(_conditionName))
            {
                if (state)
                {
                    onConditionTrue?.Invoke();
                }
                else
                {
                    onConditionFalse?.Invoke();
                }
            }
        }

        private void CheckCondition()
        {
            // With a target of true, the result is the stored value itself, or null when the name
            // is unknown.
            bool? conditionMet = QuestConditionManager.IsConditionMet(_conditionName, true);
            if (conditionMet != null)
            {
                OnQuestConditionChanged(_conditionName, (bool)conditionMet);
            }
        }
    }
}
