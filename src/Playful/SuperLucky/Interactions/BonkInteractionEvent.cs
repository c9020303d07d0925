/*
 * Interaction event for a bonk that carries only its source component.
 */
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    public class BonkInteractionEvent : InteractionEvent
    {
        public BonkInteractionEvent(Component source)
            : base(source)
        {
        }
    }
}
