/*
 * Timeline behaviour that counts down a door's remaining shamrock requirement on the bound
 * DoorInfo's text. The count animates from the collected count the door last recorded toward the
 * current region total. ProcessFrame binds the DoorInfo on the first frame, PrepareFrame
 * recomputes the text from clip progress each frame, and OnGraphStop has the door record the new
 * collected count so the next playback starts from there.
 */
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Audio;
using Playful.Unity.Config;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace Playful.SuperLucky.Timeline
{
    public class DoorShamrockCountBehaviour : PlayableBehaviour
    {
        /// <summary>
        /// TimedCount is listed first, so it is the value a newly serialized clip starts with.
        /// </summary>
        public enum ShowState
        {
            TimedCount,
            PreCount,
            PostCount
        }

        private DoorInfo _doorInfo;
        private TextMeshPro _progressText;
        private bool _isFirstFrame = true;

        private ShowState _showState;

        private string _countTickAudioEvent;

        public override void ProcessFrame( Playable playable, FrameData info, object playerData )
        {
            base.ProcessFrame( playable, info, playerData );

            if( _isFirstFrame )
            {
                _isFirstFrame = false;
                _doorInfo = playerData as DoorInfo;

                if( _doorInfo != null )
                {
                    _progressText = _doorInfo.ProgressText;
                }
                else
                {
                    Playful.Unity.Debug.DebugPlayful.LogError( "_doorInfo is not bound to a DoorInfo" );
                }
            }
        }

        /// <summary>
        /// Does nothing until ProcessFrame has bound a door with a progress text.
        /// </summary>
        private void UpdateText( float progress )
        {
            if( _progressText == null )
            {
                return;
            }

            // Set any progress values for special cases.
            if( _showState == ShowState.PreCount)
            {
                progress = 0f;
            }
            else if( _showState == ShowState.PostCount )
            {
                progress = 1f;
            }

            // Example: 10 required, 4 recorded at start, 7 collected now. countRequired is 6 and
            // countCollected is 3. At progress 0.5, RoundToInt(1.5) is 2, so 4 shows; at progress
            // 1, 3 shows. A result of zero or less shows empty text.
            int numRequired = GetShamrocksRequired();
            int countRequired = numRequired - GetStartingShamrocksCollected();
            int countCollected = GetShamrocksCollected() - GetStartingShamrocksCollected();

            int neededToCollect = countRequired - Mathf.RoundToInt( countCollected * progress );
            string oldText = _progressText.text;
            string newText = neededToCollect > 0 ? neededToCollect.ToString() : string.Empty;
            _progressText.text = newText;

            // The tick sound plays only when the visible number actually changes during a timed
            // count.
            if( oldText != newText && _showState == ShowState.TimedCount )
            {
                PlayfulAudio.PostEvent( _countTickAudioEvent );
            }
        }

        public void Initialize( ShowState showState, string countTickAudioEvent )
        {
            _showState = showState;
            _countTickAudioEvent = countTickAudioEvent;
        }

        private int GetStartingShamrocksCollected()
        {
            if( _doorInfo == null)
            {
                return 0;
            }

            return _doorInfo.LastRecordedCollectedShamrockCount;
        }

        private int GetShamrocksCollected()
        {
            // Returns 0 when no IWorldMapManager is registered.
            IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();

            if( worldMap == null)
            {
                return 0;
            }

            return worldMap.GetCurrentRegionCollectedShamrockCount();
        }

        private int GetShamrocksRequired()
        {
            if( _doorInfo == null )
            {
                return 0;
            }

            return _doorInfo.NumShamrocksRequired;
        }

        // Per frame logic!
        public override void PrepareFrame( Playable playable, FrameData info )
        {
            UpdateText( (float)( playable.GetTime() / playable.GetDuration() ) );
        }

        /// <summary>
        /// Moves the door's baseline forward once the graph stops, so a replay counts only
        /// shamrocks collected after this one.
        /// </summary>
        public override void OnGraphStop( Playable playable )
        {
            if( _doorInfo != null )
            {
                _doorInfo.UpdateLastRecordedCollectedShamrockCount();
            }
       }
    }
}
