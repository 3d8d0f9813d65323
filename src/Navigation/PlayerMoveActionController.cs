/*
 * Base for components that react through SetWalk when a WaypointMovementController starts or stops
 * moving. SetMoveController assigns the owner at runtime. After that, OnEnable and OnDisable keep
 * the subscription in step with this component's enabled state.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.Navigation
{
    public abstract class PlayerMoveActionController : MonoBehaviour
    {
        private WaypointMovementController _owner;

        public abstract void SetWalk(bool walking);

        protected virtual void OnEnable()
        {
            if (_owner == null)
            {
                return;
            }

            _owner.OnMoveStatusChanged += SetWalk;
        }

        protected virtual void OnDisable()
        {
            if (_owner == null)
            {
                return;
            }

            _owner.OnMoveStatusChanged -= SetWalk;
        }

        public void SetMoveController(WaypointMovementController owner)
        {
            if (_owner != null) { _owner.OnMoveStatusChanged -= SetWalk; }
            _owner = owner;
            // Subscribes at once instead of waiting for the next OnEnable; a disabled component
            // subscribes when it is enabled.
            if (isActiveAndEnabled) { owner.OnMoveStatusChanged += SetWalk; }
        }
    }
}
