/*
 * Timeline clip asset that creates a DoorShamrockCountBehaviour with the clip's ShowState and tick
 * audio event name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace Playful.SuperLucky.Timeline
{
    public class DoorShamrockCountClip : PlayableAsset
    {
        [SerializeField]
        private DoorShamrockCountBehaviour.ShowState _showState;

        /// <summary>
        /// Audio event posted on each count change; it can be changed per clip in the inspector.
        /// </summary>
        [SerializeField]
        private string _countTickAudioEvent = "IGC_Boss_Door_CountDown_Tally";

        public override Playable CreatePlayable( PlayableGraph graph, UnityEngine.GameObject owner )
        {
            var playable = ScriptPlayable<DoorShamrockCountBehaviour>.Create( graph );
            playable.GetBehaviour().Initialize( _showState, _countTickAudioEvent );
            return playable;
        }
    }
}
