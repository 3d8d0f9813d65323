/*
 * Combines BasicCondition assets with logical OR, caches the result and notifies listeners only
 * when it changes. Awake computes the first value, and each child change causes a full new
 * evaluation.
 */
using System;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Conditions
{
    [CreateAssetMenu(fileName = "new OrCondition", menuName = "Conditions/OrCondition")]
    public class OrCondition : Condition
    {
        public override event Action<bool> OnConditionChanged = delegate { };

        /// <summary>
        /// Only BasicCondition is accepted here, unlike AndCondition, so AND or OR conditions
        /// cannot be placed inside.
        /// </summary>
        [SerializeField] private BasicCondition[] _orConditions;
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
            foreach (var condition in _orConditions)
            {
                condition.OnConditionChanged += OrConditions_OnConditionChanged;
            }
        }

        private void OnDisable()
        {
            foreach (var condition in _orConditions)
            {
                condition.OnConditionChanged -= OrConditions_OnConditionChanged;
            }
        }

        private bool EvaluateState()
        {
            var newState = false;

            // Returns on the first true child, so for [false, true, false] the third is never
            // read; an empty list gives false.
            foreach (var condition in _orConditions)
            {
                newState |= condition.GetState();
                if (newState) { return true; }
            }

            return newState;
        }

        private void OrConditions_OnConditionChanged(bool state)
        {
            // The incoming state is ignored, and all children are read again.
            var newState = EvaluateState();
            if (newState != _currentState)
            {
                _currentState = newState;
                OnConditionChanged(_currentState);
            }
        }
    }
}
