/*
 * Shows or hides a target GameObject from UI events and keeps its own state flag. At Start the
 * flag comes from the configured start state or from the target's current activeSelf. Every change
 * writes the flag straight to the target.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.UI
{
    public class Toggle : MonoBehaviour
    {
        [SerializeField] 
        private bool _enforceStartState;

        [SerializeField]
        [Tooltip("Start state of target object, only applyed, if enforceStartState is true.")]
        private bool _startState;

        [SerializeField] 
        private GameObject _targetObject;
        
        private bool _state;

        private void Start()
        {
            if (_enforceStartState)
            {
                _state = _startState;
            }
            else
            {
                _state = _targetObject.activeSelf;
            }
            
            SetTargetActiveState();
        }

        public void ToggleState()
        {
            // Flips the stored flag, not the target's live state. If other code changed the target
            // in the meantime, that change is overwritten.
            _state = !_state;

            SetTargetActiveState();
        }

        public void ForceDisable()
        {
            _state = false;
            SetTargetActiveState();
        }

        public void ForceEnable()
        {
            _state = true;
            SetTargetActiveState();
        }
        
        private void SetTargetActiveState()
        {
            _targetObject.SetActive(_state);
        }
    }
}
