/*
 * Timeline behaviour that plays a list of dialogue lines on the NpcSpeaker bound to its track. On
 * the first processed frame it opens the dialogue, forces the speaker's parent
 * DisableOutsideOfLongRange components active and disabled, and saves their enabled states. When
 * the clip pauses, it either closes the dialogue and restores those states at once, or, when
 * player input is required, freezes the timeline. In that case UnpauseOnTextBubbleProgress resumes
 * the timeline and restores the states once the dialogue finishes.
 */
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky;
using Playful.SuperLucky.DialogueSystemV2;
using Playful.SuperLucky.EditorHelpers;
using UnityEngine;
using UnityEngine.Playables;

namespace Playful.SuperLucky.Timeline
{
    public class DialogueBehaviourV2 : PlayableBehaviour
    {
        public List<string> Lines;
        public bool RequirePlayerInput = false;

        private bool _isFirstFrame = true;
        private NpcSpeaker _targetSpeaker;
        /// <summary>
        /// Root playable speed saved before the freeze and restored after the dialogue finishes.
        /// </summary>
        private float _prePauseSpeed = 1f;
        /// <summary>
        /// Enabled state of each disabler before this clip turned it off; it stays null when no
        /// speaker is bound.
        /// </summary>
        private Dictionary<DisableOutsideOfLongRange, bool> _initalDisablerStates;

        public override void ProcessFrame( Playable playable, FrameData info, object playerData )
        {
            base.ProcessFrame( playable, info, playerData );

            if( _isFirstFrame )
            {
                _isFirstFrame = false;
                _targetSpeaker = playerData as NpcSpeaker;

                if ( _targetSpeaker != null)
                {
                    // Searches parents, inactive ones included. Each disabler is forced active,
                    // its current enabled flag is saved, and then it is disabled until the saved
                    // states are restored.
                    DisableOutsideOfLongRange[] disablers = _targetSpeaker.GetComponentsInParent<DisableOutsideOfLongRange>( true );
                    _initalDisablerStates = new Dictionary<DisableOutsideOfLongRange, bool>();
                    foreach (DisableOutsideOfLongRange disabler in disablers)
                    {
                        disabler.SetActive( true, true );
                        _initalDisablerStates.Add( disabler, disabler.enabled );
                        disabler.enabled = false;
                    }

                    if( !_targetSpeaker.gameObject.activeInHierarchy)
                    {
                        Playful.Unity.Debug.DebugPlayful.LogError( "Npc speaker not active during timeline dialogue" );
                    }

                    // Clears any dialogue already showing before starting the new stack;
                    // ShowContinuePrompt mirrors RequirePlayerInput.
                    _targetSpeaker.ForceHideDialogue();
                    NpcSpeaker.ModalDialogueInfo d = new NpcSpeaker.ModalDialogueInfo();
                    d.Stack = new DialogueStackV2( Lines );
                    d.DialoguePlayMode = NpcSpeaker.PlayMode.AllValid;
                    d.ShowContinuePrompt = RequirePlayerInput;
                    
                    _targetSpeaker.DoDialogueStack( d );

                    if( RequirePlayerInput)
                    {
                        // The resolver is a PlayableDirector when a director drives this timeline;
                        // without one, no coroutine starts and the timeline is never resumed by
                        // this code.
                        PlayableDirector director = playable.GetGraph().GetResolver() as PlayableDirector;
                        if( director != null )
                        {
                            StaticCoroutine.Do( UnpauseOnTextBubbleProgress( director ) );
                        }
                    }
                }
            }
        }

        public override void OnBehaviourPause( Playable playable, FrameData info )
        {
            base.OnBehaviourPause( playable,  info );
            if( _targetSpeaker != null)
            {
                if( RequirePlayerInput )
                {
                    PlayableDirector director = playable.GetGraph().GetResolver() as PlayableDirector;
                    if( director != null )
                    {
                        // Freezes the whole timeline by setting the root playable's speed to 0,
                        // which is also the condition the coroutine waits for.
                        _prePauseSpeed = (float)director.playableGraph.GetRootPlayable( 0 ).GetSpeed();
                        director.playableGraph.GetRootPlayable( 0 ).SetSpeed( 0 );
                    }
                }
                else
                {
                    // Without player input, the dialogue is cut off when the clip ends and the
                    // disablers get their saved states back immediately.
                    _targetSpeaker.ForceHideDialogue();
                    foreach (KeyValuePair< DisableOutsideOfLongRange, bool> state in _initalDisablerStates)
                    {
                        state.Key.enabled = state.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Waits for both the dialogue finishing and this clip freezing the timeline, in that
        /// order, so dialogue that ends early still waits for the clip's end.
        /// </summary>
        private IEnumerator UnpauseOnTextBubbleProgress( PlayableDirector director )
        {
            //Wait for the dialogue to finish
            yield return new NpcSpeaker.WaitForDialogueFinish();

            //Wait for the dialogue to be paused from playable closing
            yield return new WaitUntil( () => director.playableGraph.GetRootPlayable( 0 ).GetSpeed() == 0 );

            //Resume timeline playback
            director.playableGraph.GetRootPlayable( 0 ).SetSpeed( _prePauseSpeed );
            // The saved disabler states are restored here in the player-input case.
            foreach (KeyValuePair< DisableOutsideOfLongRange, bool> state in _initalDisablerStates)
            {
                state.Key.enabled = state.Value;
            }
        }
    }
}
