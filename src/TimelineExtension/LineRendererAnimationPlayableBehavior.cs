/*
 * Data for each clip: the position that the mixer weights and writes to the line's second point.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace SYNEDOR.Dorvarel.TimelineExtension
{
    // A behaviour that is attached to a playable.
    [Serializable]
    public class LineRendererAnimationPlayableBehavior : PlayableBehaviour
    {
        public Vector3 position = Vector3.zero;
    }
}
