/*
 * Connects an NpcSpeaker to the CutsceneSequence that drives it. StartDialogue records the
 * sequence and turns on the speaker's dialogue stack. The other methods pass line completion, the
 * end of the cutscene and facing requests back to that recorded sequence, so StartDialogue has to
 * be called before any of them.
 */
using Playful.Events;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Sequences;
using UnityEngine;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.DialogueSystemV2
{
    public class NpcSpeakerLegacyCutsceneInterface : MonoBehaviour
    {
        public NpcSpeaker Speaker;
        
        private CutsceneSequence _cutsceneSource = null;

        public bool FaceInteractForward
        {
            get
            {
                // Stays false until StartDialogue has recorded a sequence.
                return _cutsceneSource != null && _cutsceneSource.LegacyFaceInteractForward;
            }
        }
        
        public void StartDialogue(CutsceneSequence source)
        {
            // If a second, different sequence arrives, it still replaces the first one after the
            // error is logged.
            if (_cutsceneSource != null && _cutsceneSource != source)
            {
                DebugPlayful.LogErrorFormat("Multiple legacy cutscenes referencing one npc speaker {0} {1}", _cutsceneSource, source);
            }
            
            _cutsceneSource = source;
            
            // Make sure the Speaker is on
            if (Speaker != null && !DialogueManager.Instance.DialogueShown)
            {
                // This is skipped while DialogueManager reports that a dialogue is already shown.
                Speaker.DoDialogueStack();
            }
        }

        /// <summary>
        /// This is called by a dialogue event - if the text bubble is showing, it'll deliver a complete event on it
        /// </summary>
        public void SendLineCompletionEvent()
        {
            _cutsceneSource.SendEvent(new TextBubbleEvent(this, true));
        }

        public void EndCutscene()
        {
            _cutsceneSource.EndCutscene();
        }

        public bool GetLegacyInteractForward(out Vector3 forward)
        {
            return _cutsceneSource.GetTeleportForward(out forward);
        }
    }
}
