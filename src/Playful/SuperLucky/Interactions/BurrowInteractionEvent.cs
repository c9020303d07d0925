/*
 * Interaction event that carries a burrow interaction type along with the source component given
 * to the base event.
 */
namespace Playful.SuperLucky.Interactions
{
    public class BurrowInteractionEvent : InteractionEvent
    {
        public BurrowInteractionType Type { get; private set; }

        public BurrowInteractionEvent(UnityEngine.Component sourceComponent, BurrowInteractionType type) : base(sourceComponent)
        {
            Type = type;
        }
    }
}
