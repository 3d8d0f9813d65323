/*
 * Spins a target object at set degrees per second on each axis while animation is on. It can also
 * hide the object whenever it is not spinning. Awake takes the starting state from _rotateOnAwake,
 * and StartRotation and StopRotation switch it later.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.Animation
{
    public class ContinousRotation : MonoBehaviour
    {

        [SerializeField] GameObject _targetObject;
        [Header("Options")]
        [SerializeField] bool _rotateOnAwake;
        [SerializeField] bool _disableWhileInactive;
        [SerializeField] float _xRotationDegreesPerSecond;
        [SerializeField] float _yRotationDegreesPerSecond;
        [SerializeField] float _zRotationDegressPerSecond;

        private bool _animate;

        private void Awake()
        {
            _animate = _rotateOnAwake;
            if (!_animate && _disableWhileInactive)
            {
                _targetObject.SetActive(false);
            }
        }

        private void FixedUpdate()
        {
            if (!_animate) { return; }
            // Rates are scaled by the fixed step: 90 degrees per second with a 0.02 s step turns
            // 1.8 degrees per physics tick, around the object's local axes.
            _targetObject.transform.Rotate(_xRotationDegreesPerSecond * Time.fixedDeltaTime, _yRotationDegreesPerSecond * Time.fixedDeltaTime, _zRotationDegressPerSecond * Time.fixedDeltaTime);
        }

        public void StartRotation()
        {
            _animate = true;
            if (_disableWhileInactive)
            {
                _targetObject.SetActive(true);
            }
        }

        public void StopRotation()
        {
            _animate = false;
            if (_disableWhileInactive)
            {
                _targetObject.SetActive(false);
            }
        }

    }
}
