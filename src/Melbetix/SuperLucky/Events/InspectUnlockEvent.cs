/*
 * Event object carrying a single ShouldInspect flag set at construction.
 */
namespace Playful.SuperLucky.Events
{
    public class InspectUnlockEvent
    {
        public bool ShouldInspect;

        public InspectUnlockEvent(bool shouldInspect)
        {
            ShouldInspect = shouldInspect;
        }
    }
}
