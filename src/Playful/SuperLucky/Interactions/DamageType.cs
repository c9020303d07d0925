using System;

namespace Playful.SuperLucky.Interactions
{
	[Flags]
	public enum DamageType
	{
		/// <summary>
		/// Each type is its own bit so several can combine, e.g. Thrown | Projectile is 8704.
		/// </summary>
		Default = 1 << 0,
		Water = 1 << 1,
		Lava = 1 << 2,
		Slime = 1 << 3,
		BottomlessPit = 1 << 4,
		Bonked = 1 << 5,
		BouncedOn = 1 << 6,
		TailSwiped = 1 << 7,
		Squished = 1 << 8,
		Thrown = 1 << 9,
		Burrowed = 1 << 10, //Used to detect after a burrow for ice cubes and other effects.
		BurrowedJump = 1 << 11,
		Kicked = 1 << 12,
		Projectile = 1 << 13,
		Stomped = 1 << 14,
		DiveIntoEnemy = 1 << 15,
		Detonation = 1 << 16,
		Burrow = 1 << 17,
	}
}
