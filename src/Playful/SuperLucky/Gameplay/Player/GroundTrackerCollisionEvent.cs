/*
 * An empty event; receivers learn everything from its type alone.
 */
namespace Playful.SuperLucky.Gameplay.Player
{
	public class GroundTrackerCollisionEvent
	{
	}
}
