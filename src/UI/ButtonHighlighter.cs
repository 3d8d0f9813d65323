/*
 * Makes an object pulse while it is highlighted. Every frame its scale factor is lerped between
 * the lower and upper bounds over _scaleTime seconds, and then the direction reverses. The factor
 * multiplies the scale captured in Awake, and StopHighlighting restores that scale.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.UI
{
    public class ButtonHighlighter : MonoBehaviour
    {
        [Header("Scale Options")]
        [SerializeField, Range(0.1f, 1.0f)] private float _lowerScaleFactor = 0.9f;
        [SerializeField, Range(1.0f, 2.0f)] private float _upperScaleFactor = 1.1f;
        [SerializeField, Range(0.1f, 10.0f)] private float _scaleTime = 2.0f;

        private Vector3 _defaultScale;

        private bool _highlight;
        private bool _increasing;
        private float _progress;

        private void Awake()
        {
            _defaultScale = transform.localScale;
            _highlight = false;
        }

        private void Update()
        {
            if (_highlight)
            {
                UpdateScale();
            }
        }

        private void UpdateScale()
        {
            // With _scaleTime 2 at 60 fps the step is about 0.0083, so each sweep from 0.9 to 1.1
            // or back takes about two seconds.
            float step = Time.deltaTime / _scaleTime;
            _progress += step;

            float lerpFactor;

            if (_increasing)
            {
                lerpFactor = Mathf.Lerp(_lowerScaleFactor, _upperScaleFactor, _progress);
            }
            else
            {
                lerpFactor = Mathf.Lerp(_upperScaleFactor, _lowerScaleFactor, _progress);
            }

            transform.localScale = _defaultScale * lerpFactor;

            if (_progress >= 1.0f)
            {
                _progress = 0.0f;
                _increasing = !_increasing;
            }
        }

        public void StartHighlighting()
        {
            // Calls made while already pulsing are ignored, so progress is not reset in the middle
            // of a pulse.
            if (_highlight)
            {
                return;
            }

            _highlight = true;
            _increasing = true;
            // Reads the current x scale, relative to the default, as a factor between the bounds,
            // which is clamped to 0..1. At the default scale and bounds of 0.9 and 1.1, the first
            // sweep starts halfway, at 0.5.
            _progress = Mathf.InverseLerp(_lowerScaleFactor, _upperScaleFactor, transform.localScale.x / _defaultScale.x);
        }

        public void StopHighlighting()
        {
            _highlight = false;
            transform.localScale = _defaultScale;
        }
    }
}
