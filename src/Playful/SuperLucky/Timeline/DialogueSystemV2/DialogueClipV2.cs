/*
 * Timeline clip and track for dialogue. DialogueClipV2 builds a DialogueBehaviourV2 from its
 * serialized lines and input setting, and DialogueTrackV2 binds such clips to an NpcSpeaker, which
 * the behaviour receives as playerData.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using Playful.SuperLucky.DialogueSystemV2;
using UnityEngine.Timeline;
using Playful.SuperLucky.EditorHelpers;

namespace Playful.SuperLucky.Timeline.DialogueSystemV2
{
    /// <summary>
    /// Clip for a timeline.
    /// </summary>
    public class DialogueClipV2 : PlayableAsset
    {
        [DialogueLine]
        public List<string> Lines;
        /// <summary>
        /// The clip's value is copied onto the behaviour, so this true default overrides the
        /// behaviour's own false default.
        /// </summary>
        public bool RequirePlayerInput = true;

        /// <summary>
        /// Create playable for this clip.
        /// </summary>
        public override Playable CreatePlayable( PlayableGraph graph, GameObject owner )
        {
            DialogueBehaviourV2 behaviour = new DialogueBehaviourV2();
            behaviour.RequirePlayerInput = RequirePlayerInput;
            // Assigns the list reference; the lines themselves are not duplicated.
            behaviour.Lines = Lines;

            var playable = ScriptPlayable<DialogueBehaviourV2>.Create( graph, behaviour, 0);
            
            return playable;
        }

    }

    /// <summary>
    /// Track that uses clips of type DialogueClipV2.
    /// </summary>
	[TrackClipType(typeof(DialogueClipV2))]
    [TrackBindingType(typeof(NpcSpeaker))]
    public class DialogueTrackV2 : PlayableTrack
    {
    }
}
