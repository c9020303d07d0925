/*
 * Timeline track holding DoorShamrockCountClip clips and bound to a DoorInfo.
 */
using Playful.SuperLucky.Ui;
using UnityEngine.Timeline;

namespace Playful.SuperLucky.Timeline
{
    [TrackClipType( typeof( DoorShamrockCountClip ) )]
    [TrackBindingType( typeof( Ui.DoorInfo ) )]
    public class DoorShamrockCountTrack : PlayableTrack
    {
    }
}
