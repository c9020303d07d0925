/*
 * Timeline behaviour that applies its TraumaProfile once when the clip starts, lasting for the
 * clip's duration.
 */
using UnityEngine;
using UnityEngine.Playables;
using Playful.SuperLucky.Effects;

namespace Playful.SuperLucky.Timeline
{
    public class PlayTraumaBehaviour : PlayableBehaviour
    {
        public TraumaProfile Trauma;
        public Vector3 AudioLocation;

        public override void OnBehaviourPlay( Playable playable, FrameData info )
        {
            base.OnBehaviourPlay( playable, info );

            // The duration comes in seconds as a double and is narrowed to float.
            TraumaUtility.ApplyTrauma( Trauma, (float)playable.GetDuration(), AudioLocation, float.MaxValue );
        }
    }
}
