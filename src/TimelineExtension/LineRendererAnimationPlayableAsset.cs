/*
 * A Timeline clip asset. CreatePlayable clones the template behaviour edited in the Inspector, so
 * each clip gives its own position to the track mixer.
 */
using System;
using Timeline.Samples;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace SYNEDOR.Dorvarel.TimelineExtension
{
    // A PlayableAsset holds all the data needed to create a Playable at runtime.
    [Serializable]
    public class LineRendererAnimationPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        [NoFoldOut]
        [NotKeyable]
        public LineRendererAnimationPlayableBehavior template = new LineRendererAnimationPlayableBehavior();

        /// <summary>
        /// Only blending is allowed, so overlapping clips crossfade their positions in the mixer.
        /// </summary>
        public ClipCaps clipCaps
        {
            get { return ClipCaps.Blending; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return ScriptPlayable<LineRendererAnimationPlayableBehavior>.Create(graph, template);
        }
    }
}
