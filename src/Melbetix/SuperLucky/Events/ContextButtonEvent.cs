using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Events
{
    /// <summary>
    /// Asks the context button to scale in or out.
    /// </summary>
    public class ContextButtonEvent : InteractionEvent
    {
        public bool ScaleIn = true;

        /// <summary>
        /// True to scale this in/out immediately instead of animating it.
        /// This is helpful when a transition is necessary and it's not specific to the button (e.g. playing level music or moving cameras).
        /// </summary>
        public bool Immediate;

        public ContextButtonEvent(Component sourceComponent, bool scaleIn, bool immediate = false)
            : base(sourceComponent)
        {
            ScaleIn = scaleIn;
            Immediate = immediate;
        }
    }
}
