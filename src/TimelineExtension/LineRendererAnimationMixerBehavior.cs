/*
 * A Timeline mixer that moves the second point of the LineRenderer bound to its track. Each frame
 * it adds up the clip positions weighted by their input weights and writes the result to point
 * index 1. When the binding changes or the playable is destroyed, that point goes back to the
 * position saved when the renderer was bound.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace SYNEDOR.Dorvarel.TimelineExtension
{
    public class LineRendererAnimationMixerBehavior : PlayableBehaviour
    {
        private Vector3 _defaultPosition;
        private LineRenderer _trackBinding;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            SetDefaults(playerData as LineRenderer);

            if (_trackBinding == null)
            {
                return;
            }

            var inputCount = playable.GetInputCount();
            if (inputCount == 0)
            {
                return;
            }

            // For example, overlapping clips at weights 0.25 and 0.75 with positions (0,0,0) and
            // (4,0,0) give (3,0,0). Where every weight is zero, the point goes to the origin.
            Vector3 resultPos = Vector3.zero;
            for (int i = 0; i < inputCount; i++)
            {
                float inputWeight = playable.GetInputWeight(i);
                // The cast relies on every input being a clip of this track, and the track's clip
                // type limits it to LineRendererAnimationPlayableAsset.
                ScriptPlayable<LineRendererAnimationPlayableBehavior> inputPlayable = (ScriptPlayable<LineRendererAnimationPlayableBehavior>)playable.GetInput(i);
                LineRendererAnimationPlayableBehavior input = inputPlayable.GetBehaviour();

                resultPos += inputWeight * input.position;
            }

            _trackBinding.SetPosition(1, resultPos);
        }

        public override void OnPlayableDestroy(Playable playable)
        {
            RestoreDefaults();
        }

        private void SetDefaults(LineRenderer lineRenderer)
        {
            // Returning early for an unchanged binding stops an animated position from replacing
            // the saved default.
            if (lineRenderer == _trackBinding)
            {
                return;
            }

            RestoreDefaults();
            _trackBinding = lineRenderer;

            if (_trackBinding != null)
            {
                // Forcing exactly two points makes sure index 1 exists before it is read or
                // written.
                if (_trackBinding.positionCount != 2)
                {
                    _trackBinding.positionCount = 2;
                }

                _defaultPosition = _trackBinding.GetPosition(1);
            }
        }

        private void RestoreDefaults()
        {
            if (_trackBinding == null)
            {
                return;
            }

            _trackBinding.SetPosition(1, _defaultPosition);
        }
    }


}
