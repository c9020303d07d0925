/*
 * Kinds of jump the player can make; None is zero, which is the default value of any unset field
 * of this type.
 */
namespace Playful.SuperLucky.Gameplay.Player
{
	public enum PlayerJumpType
	{
		None,
		Normal,
		Double,
		ClimbingWall,
		Knockback, //enemy hit
		CreatureBounce,
		PlatformBounce,
		BurrowBounce,
		ForcedJump,
		Fan,
		WallLedgeJump,
		Throw,
		ClimbUp,
		ClimbHorizontal,
		ClimbDown,
		LedgeJump,
		SpinJump,
		PerchJump,
		PerchRecovery,
		BurrowJump,
		DashJump,
		Muddy,
		AirStunJump
	}
}
