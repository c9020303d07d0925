/*
 * Timeline behaviour that drives a TextMeshPro coin counter as "shown/300", where the shown figure
 * is the level's coin total scaled by clip progress. CoinCounterStateClip creates it and passes in
 * the text and a ShowState through Initialize; PrepareFrame then refreshes the text every frame.
 */
using Playful.SuperLucky.Records;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace Playful.SuperLucky.Timeline
{
    public class CoinCounterStateBehaviour : PlayableBehaviour
    {
        public enum ShowState
        {
            PreCount,
            TimedCount,
            PostCount
        }

        private TMP_Text _text;
        private ShowState _showState;

        /// <summary>
        /// PreCount pins progress at 0 and PostCount at 1, so only TimedCount animates. Example:
        /// with 120 coins at progress 0.5, 60 is rounded and the text shows "60/300".
        /// </summary>
        private void UpdateText( float progress )
        {
            if( _text == null )
            {
                return;
            }

            if( _showState == ShowState.PreCount )
            {
                progress = 0f;
            }
            else if( _showState == ShowState.PostCount )
            {
                progress = 1f;
            }

            // Update text.
            _text.text = string.Format( "{0}/{1}", Mathf.RoundToInt( GetCoinTotal() * progress ), 300 );
        }

        public void Initialize(TMP_Text text, ShowState showState)
        {
            _text = text;
            _showState = showState;
        }

        /// <summary>
        /// Returns 0 when no record manager exists, so the counter then shows 0/300.
        /// </summary>
        private int GetCoinTotal()
        {
            if( SuperLuckyRecordManager.Instance == null )
            {
                return 0;
            }

            return SuperLuckyRecordManager.Instance.LevelStats.TotalCoins.GetIntValue();
        }

        // Per frame logic!
        public override void PrepareFrame( Playable playable, FrameData info )
        {
            UpdateText( (float)(playable.GetTime() / playable.GetDuration()) );
        }

        /// <summary>
        /// Shows the full total when the clip pauses or ends, except in PreCount, which still
        /// forces 0.
        /// </summary>
        public override void OnBehaviourPause( Playable playable, FrameData info )
        {
            UpdateText( 1f );
        }
    }
}
