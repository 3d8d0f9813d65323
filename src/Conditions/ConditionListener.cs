/*
 * Turns a condition's change events into two inspector UnityEvents, one for true and one for
 * false, and listens only while enabled.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SYNEDOR.Dorvarel.Conditions
{
    public class ConditionListener : MonoBehaviour
    {
        [SerializeField] private Condition _condition;
        [SerializeField] private bool _invokeEventOnEnable = false;

        [SerializeField] private UnityEvent OnConditionTrue;
        [SerializeField] private UnityEvent OnConditionFalse;

        private void OnEnable()
        {
            _condition.OnConditionChanged += Condition_OnConditionChanged;

            // Applies the current state at once instead of waiting for the next change, for
            // example when the listener is enabled after the condition already turned true.
            if (_invokeEventOnEnable)
            {
                Condition_OnConditionChanged(_condition.GetState());
            }
        }

        private void OnDisable()
        {
            _condition.OnConditionChanged -= Condition_OnConditionChanged;
        }

        private void Condition_OnConditionChanged(bool newState)
        {
            if (newState)
            {
                OnConditionTrue?.Invoke();
            }
            else
            {
                OnConditionFalse?.Invoke();
            }
        }
    }
}
