/*
 * Shows damage stages on an NPC by swapping pairs of objects. Each TookDamageEvent triggers the
 * first untriggered HitPointPair in list order. Healing untriggers the last triggered pairs, one
 * per point of health gained, and entering the Dying state triggers every pair. Start subscribes
 * its own two handlers, then calls base.Start, which is how healing reaches HealthResponseHandler.
 */
using Playful.SuperLucky.Interactions;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
    public class NpcEnableDisableDamageResponse : NpcDamageResponse
    {
        [Serializable]
        public class HitPointPair
        {
            public GameObject ToEnable;
            public GameObject ToDisable;
            [NonSerialized]
            public bool Triggered;

            public void Trigger()
            {
                if (Triggered) return;
                Triggered = true;

                if (ToEnable != null)
                {
                    ToEnable.SetActive(true);
                }

                if (ToDisable != null)
                {
                    ToDisable.SetActive(false);
                }
            }

            public void Untrigger()
            {
                if (!Triggered) return;
                Triggered = false;

                if (ToEnable != null)
                {
                    ToEnable.SetActive(false);
                }

                if (ToDisable != null)
                {
                    ToDisable.SetActive(true);
                }
            }
        }

        public List<HitPointPair> HitPoints = new List<HitPointPair>();

        protected void OnTookDamage(TookDamageEvent e)
        {
            for (int i = 0; i < HitPoints.Count; i++)
            {
                HitPointPair hitPoint = HitPoints[i];
                if (!hitPoint.Triggered)
                {
                    hitPoint.Trigger();
                    break;
                }
            }
        }

        protected override void HealthResponseHandler(HealthStateChangeEvent e)
        {
            if (!e.IsDamaging)
            {
                // check if this is healing, or some other type of event (like activated/deactived)
                int healthChange = (e.NewState - e.CurrentState);

                for (int i = HitPoints.Count - 1; i >= 0; i--)
                {
                    if (healthChange == 0) break;
                    HitPointPair hitPoint = HitPoints[i];
                    if (hitPoint.Triggered)
                    {
                        hitPoint.Untrigger();
                        healthChange--;
                    }
                }
            }
        }

        private void OnStateChanged(NPCStateChangedEvent e)
        {
            // On death every pair is triggered, so the last damage stage shows however many hits
            // were counted.
            if (e.NPC.State == NPCState.Dying)
            {
                for (int i = 0; i < HitPoints.Count; i++)
                {
                    HitPoints[i].Trigger();
                }
            }
        }

        private void Start()
        {
            Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChanged);
            Events.RegisterEventHandler<TookDamageEvent>(OnTookDamage);
            base.Start();
        }
    }
}
