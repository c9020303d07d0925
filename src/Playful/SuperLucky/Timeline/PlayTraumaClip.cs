/*
 * Timeline clip asset that builds a PlayTraumaBehaviour from a serialized TraumaProfile and audio
 * position.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using Playful.SuperLucky.Effects;

namespace Playful.SuperLucky.Timeline
{
    public class PlayTraumaClip : PlayableAsset
    {
        [SerializeField]
        private TraumaProfile _traumaProfile;
        [SerializeField]
        private Vector3 _audioLocation;

        public override Playable CreatePlayable( PlayableGraph graph, UnityEngine.GameObject owner )
        {
            var behaviour = new PlayTraumaBehaviour();
            behaviour.Trauma = _traumaProfile;
            behaviour.AudioLocation = _audioLocation;

            // The prepared behaviour is passed to Create as a template, which carries these
            // serialized values into the playable.
            var playable = ScriptPlayable<PlayTraumaBehaviour>.Create( graph, behaviour );

            return playable;
        }
    }
}
