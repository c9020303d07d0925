namespace Playful.SuperLucky.Interactions
{
    using UnityEngine;

	/// <summary>
	/// Given when an upgrade or something else causes the player to knock enemies around.
	/// </summary>
    public class KnockbackInteractionEvent : InteractionEvent
    {
        /// <summary>
        /// These fields stay public and writable so receivers can change them while handling.
        /// </summary>
        public float DeathDuration;
		public DeathType DeathType;
        public Vector3 Direction;
        public int ComboCount;

		/// <summary>
		/// Left false by the constructor, so only handlers set it.
		/// </summary>
		public bool IsReflected = false;

		public KnockbackInteractionEvent(Component source, int comboCount, Vector3 direction = default(Vector3), DeathType deathType = DeathType.Damage, float deathDuration = 0) : base(source)
        {
            ComboCount = comboCount;
            DeathDuration = deathDuration;
            Direction = direction;
			DeathType = deathType;
        }
    }
}
