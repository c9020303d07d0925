/*
 * Accepts collision interactions that pass the base class filter and sends the colliding source a
 * damage event with the configured type, amount and death type; with DamageNpcOnTrigger set,
 * trigger overlaps with NPCElement colliders receive one as well.
 */
using Playful.Events;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    public class DamageInteractionSource : InteractionSource
    {
		public DamageType DamageType = DamageType.Default;
		public DeathType DeathType;
		public int Damage = 1;
        public bool DamageNpcOnTrigger;

		protected override void OnCollisionInteraction(CollisionInteractionEvent e)
		{
			e.Accept();
			e.SendBack(new DamageInteractionEvent(this, DamageType, Damage, DeathType));
		}

        void OnTriggerEnter(Collider col)
        {
            if (DamageNpcOnTrigger && col.GetComponent<NPCElement>())
            {
				col.SendEvent(new DamageInteractionEvent(this, DamageType, Damage, DeathType));
            }
        }
	}
}
