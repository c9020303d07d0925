/*
 * Event from a source component carrying dialogue state: a completion flag, the next dialogue
 * term, and an optional move flag with a target transform.
 */
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Events
{
    public class TextBubbleEvent : InteractionEvent
    {
        public bool IsSingleDialogueCompleted;
        public string NextDialogueTerm = string.Empty;
        public bool IsMoveEvent = false;
        public Transform MoveToTransform;

        /// <summary>
        /// An omitted nextDialogueTerm becomes an empty string and an omitted moveToTransform
        /// becomes null.
        /// </summary>
        public TextBubbleEvent(Component sourceComponent, bool isSingleDialogueCompleted, string nextDialogueTerm = "", bool isMoveEvent = false, Transform moveToTransform = null)
            : base(sourceComponent)
        {
            IsSingleDialogueCompleted = isSingleDialogueCompleted;
            NextDialogueTerm = nextDialogueTerm;
            IsMoveEvent = isMoveEvent;
            MoveToTransform = moveToTransform;
        }
    }
}
