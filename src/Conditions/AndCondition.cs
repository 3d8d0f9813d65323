/*
 * Combines several conditions with logical AND and reports only changes of the combined result.
 * The state is computed once in Awake. It is computed again in full whenever any child raises
 * OnConditionChanged, and listeners hear about it only when the result flips.
 */
using System;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Conditions
{
    [CreateAssetMenu(fileName = "new AndCondition", menuName = "Conditions/AndCondition")]
    public class AndCondition : Condition
    {
        /// <summary>
        /// Has no default handler, so it is raised with ?.Invoke.
        /// </summary>
        public override event Action<bool> OnConditionChanged;

        [SerializeField] private Condition[] _AndConditions;
        private bool _currentState;

        public override bool GetState()
        {
            return _currentState;
        }

        public override bool HasState(bool targetState)
        {
            return _currentState == targetState;
        }

        private void Awake()
        {
            _currentState = EvaluateState();
        }

        private void OnEnable()
        {
            foreach (var condition in _AndConditions)
            {
                if (condition == null) { continue; }
                condition.OnConditionChanged += AndConditions_OnConditionChanged;
            }
        }

        private void OnDisable()
        {
            foreach (var condition in _AndConditions)
            {
                if (condition == null) { continue; }
                condition.OnConditionChanged -= AndConditions_OnConditionChanged;
            }
        }

        private bool EvaluateState()
        {
            var newState = true;

            // An empty or unassigned list counts as true, and null entries are skipped, so [null,
            // true] is true as well.
            if (_AndConditions == null ||  _AndConditions.Length == 0) { return true; }

            foreach (var condition in _AndConditions)
            {
                if (condition == null) { continue; }

                newState &= condition.GetState();

                // Stops at the first false child: for [true, false, true], the third is never
                // read.
                if (!newState) {  break; }
            }

            return newState;
        }

        private void AndConditions_OnConditionChanged(bool state)
        {
            var newState = EvaluateState();
            if (newState != _currentState)
            {
                _currentState = newState;
                OnConditionChanged?.Invoke(newState);
            }
        }
    }
}
