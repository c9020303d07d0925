/*
 * Timeline behaviour that, when its clip starts playing, toggles up to three GameObjects. Exactly
 * one of them is active: the one matching whether the collection happened on a previous run, newly
 * this run, or not at all. The objects and the collection type arrive through Initialize from
 * EnableForCollectionStateClip.
 */
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.Unity.Config;
using UnityEngine;
using UnityEngine.Playables;

namespace Playful.SuperLucky.Timeline
{
    [System.Serializable]
    public class EnableForCollectionStateBehaviour : PlayableBehaviour
    {
        CollectionStatusType _collectionType;

        private GameObject _beActiveIfAlreadyCollected;

        private GameObject _beActiveIfTrue;
        private GameObject _beActiveIfFalse;

        public override void OnBehaviourPlay( Playable playable, FrameData info )
        {
            // Skips edit-mode timeline previews, so scene objects are toggled only in play mode.
            if( !Application.isPlaying )
            {
                return;
            }

            bool alreadyCollected = TrinketRewardManager.HasCollectedOnPreviousRun( _collectionType );
            // A new collection excludes previous-run ones, so the three cases never overlap and
            // any object left null is simply skipped.
            bool newCollection = ( !alreadyCollected && TrinketRewardManager.HasCollected( _collectionType ) );

            if ( _beActiveIfAlreadyCollected != null )
            {
				_beActiveIfAlreadyCollected.SetActive( alreadyCollected );
            }

            if( _beActiveIfTrue != null )
            {
                _beActiveIfTrue.SetActive( newCollection );
            }

            if( _beActiveIfFalse != null )
            {
                _beActiveIfFalse.SetActive( !newCollection && !alreadyCollected );
            }
        }

        public void Initialize( CollectionStatusType collectionType, GameObject beActiveIfAlreadyCollected, GameObject beActiveIfTrue, GameObject beActiveIfFalse )
        {
            _collectionType = collectionType;
            _beActiveIfAlreadyCollected = beActiveIfAlreadyCollected;
            _beActiveIfTrue = beActiveIfTrue;
            _beActiveIfFalse = beActiveIfFalse;
        }
    }
}
