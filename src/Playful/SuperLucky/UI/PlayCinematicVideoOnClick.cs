/*
 * A button click plays the linked video at once through PlayVideo; with no link set, clicking does
 * nothing.
 */
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class PlayCinematicVideoOnClick : UIButton
    {
        [SerializeField]
        private PlayCinematicVideo _playCinematicVideo;

        protected override void OnClick()
        {
            if (_playCinematicVideo != null)
            {
                _playCinematicVideo.PlayVideo();
            }
        }
    }
}
