/*
 * A Timeline track that holds line-animation clips, binds to a LineRenderer, and creates the mixer
 * that blends the clip positions into it. GatherProperties only calls the base implementation.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace SYNEDOR.Dorvarel.TimelineExtension
{
    [TrackClipType(typeof(LineRendererAnimationPlayableAsset))]
    [TrackBindingType(typeof(LineRenderer))]
    public class LineRendererAnimationTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            return ScriptPlayable<LineRendererAnimationMixerBehavior>.Create (graph, inputCount);
        }

        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            base.GatherProperties(director, driver);
        }
    }
}
