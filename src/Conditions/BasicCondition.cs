/*
 * Holds a single true/false value that other code sets, starting from _initialState. It raises
 * OnConditionChanged to listeners such as AND and OR conditions.
 */
using System;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Conditions
{
    [CreateAssetMenu(fileName = "new BasicCondition", menuName = "Conditions/BasicCondition")]
    public class BasicCondition : Condition
    {
        /// <summary>
        /// The empty default handler lets the event be invoked without a null check.
        /// </summary>
        public override event Action<bool> OnConditionChanged = delegate { };

        [SerializeField] private bool _initialState;

        private bool _currenState;

        private void Awake()
        {
            _currenState = _initialState;
        }

        public void SetState(bool targetState)
        {
            if (_currenState != targetState)
            {
                _currenState = targetState;
                OnConditionChanged(_currenState);
            }
        }

        /// <summary>
        /// Always raises the event, since flipping always changes the value.
        /// </summary>
        public void ToggleState()
        {
            _currenState = !_currenState;
            OnConditionChanged(_currenState);
        }

        /// <summary>
        /// Raises the event only if the current value differs from _initialState.
        /// </summary>
        public void ResetState()
        {
            SetState(_initialState);
        }

        public override bool GetState()
        {
            return _currenState;
        }

        public override bool HasState(bool targetState)
        {
            return _currenState == targetState;
        }
    }
}
