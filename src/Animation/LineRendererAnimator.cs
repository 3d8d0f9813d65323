/*
 * Moves the end point, index 1, of a LineRenderer through a list of positions over time.
 * StartAnimation resets to the first segment. Update then calls Animate each frame, which
 * interpolates between two neighbouring steps, moves to the next segment when enough time has
 * passed and stops after the last step. The same positions are drawn as a red gizmo path in the
 * editor.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.Animation
{
    [RequireComponent(typeof(LineRenderer))]
    public class LineRendererAnimator : MonoBehaviour
    {
        [SerializeField] private AnimationData[] _animationDataSteps;

        private LineRenderer _lineRenderer;
        private bool _isPlaying;
        private int _nextIdx;
        private float _timePassed;

        private void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
        }

        // Update is called once per frame
        void Update()
        {
            if (!_isPlaying) { return; }
            Animate();
        }

        public void StartAnimation()
        {
            _isPlaying = true;
            // Playback begins on the segment from step 0 toward step 1.
            _nextIdx = 1;
            _timePassed = 0.0f;
        }

        public void StopAnimation()
        {
            _isPlaying = false;
        }

        private void Animate()
        {
            if (_animationDataSteps == null || _animationDataSteps.Length == 0) 
            { 
                Debug.LogWarning("Cannot animate LineRenderer: no animation data available."); 
                return; 
            }

            // With one step there is nothing to interpolate; the end point is set to it every
            // frame, and playback never stops by itself.
            if (_animationDataSteps.Length == 1)
            {
                _lineRenderer.SetPosition(1, _animationDataSteps[0].TargetPosition);
                return;
            }

            if (_timePassed >= _animationDataSteps[_nextIdx].AnimationTime)
            {
                // Subtracting keeps leftover time: with steps timed 0, 1 and 2 seconds, reaching
                // 1.1 s moves on toward the third step with 0.1 s already spent.
                _timePassed -= _animationDataSteps[_nextIdx].AnimationTime;
                _nextIdx++;
                if (_nextIdx >= _animationDataSteps.Length) 
                {
                    // Stopping here leaves the end point where the last interpolation put it.
                    _isPlaying = false;
                    return;
                }
            }

            var newPosition = Vector3.Lerp(_animationDataSteps[_nextIdx - 1].TargetPosition, _animationDataSteps[_nextIdx].TargetPosition, _timePassed / _animationDataSteps[_nextIdx].AnimationTime);
            _lineRenderer.SetPosition(1, newPosition);
            _timePassed += Time.deltaTime;
        }

        private void OnDrawGizmosSelected()
        {
            if (_animationDataSteps == null || _animationDataSteps.Length <= 1) { return; }

            Gizmos.color = Color.red;
            
            for (var i = 1; i < _animationDataSteps.Length; i++)
            {
                // Positions go through this object's local-to-world matrix, so they are authored
                // in local space.
                Gizmos.DrawLine(transform.localToWorldMatrix.MultiplyPoint(_animationDataSteps[i - 1].TargetPosition), transform.localToWorldMatrix.MultiplyPoint(_animationDataSteps[i].TargetPosition));
            }

        }

        [System.Serializable]
        private class AnimationData
        {
            public Vector3 TargetPosition;
            public float AnimationTime;
        }
    }
}
