/*
 * What starts a clockwork event: a manual call, a player collision, a player trigger or a tick.
 */
namespace Playful.Unity.Events
{
    public enum ClockworkTriggerType
    {
        Manual, PlayerCollision, PlayerTrigger, Tick
    }
}
