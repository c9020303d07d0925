/*
 * Base for NPC modifiers that react to health changes. Start subscribes OnHealthStateChange, which
 * ignores events for destroyed or disabled components and for NPCs that were already dead. It
 * sends damage-caused changes whose type matches DamageMask to DamageResponseHandler, and accepts
 * any other change before passing it to HealthResponseHandler.
 */
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
    public class NpcDamageResponse : NPCModifier
    {
        [HideInInspector]
        public int DamageMask;

        protected bool DamageTypeResponseEnabled(DamageType damageType)
        {
            return (damageType & (DamageType)DamageMask) != 0;
        }

        protected virtual void DamageEventHandler(DamageInteractionEvent e)
        {
        }

        protected virtual void DamageResponseHandler(HealthStateChangeEvent e)
        {
        }

        protected virtual void HealthResponseHandler(HealthStateChangeEvent e)
        {
        }

        protected void OnHealthStateChange(HealthStateChangeEvent e)
        {
            // this == null catches a destroyed Unity object whose handler is still registered.
            if (this == null || !enabled || NPC == null)
            {
                return;
            }

            // once dead, the response becomes illegal
            if (!e.WasAlive)
            {
                return;
            }

            if (e.DamageInteractionEvent != null)
            {
                if (!DamageTypeResponseEnabled(e.DamageInteractionEvent.DamageType))
                {
                    return;
                }

                DamageResponseHandler(e);
            }
            else
            {
                e.Accept();
                HealthResponseHandler(e);
            }
        }

        protected void Start()
        {
            if (NPC != null)
            {
                Events.RegisterEventHandler<HealthStateChangeEvent>(OnHealthStateChange);
                Events.RegisterEventHandler<DamageInteractionEvent>(DamageEventHandler);
            }
        }
    }
}
