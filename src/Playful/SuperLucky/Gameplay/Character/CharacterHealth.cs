/*
 * Keeps integer health between 0 and MaxHealth and routes heals and damage through ChangeHealth.
 * ChangeHealth announces each change as a HealthStateChangeEvent on this element's events and
 * commits it only if the event comes back accepted. Invulnerability comes from a flag or from a
 * time window, which is set at Start, after accepted non-lethal damage, or by MakeInvulnerable.
 * OnDamageInteraction is the damage entry point and accepts the incoming event when the change is
 * committed.
 */
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Interactions;
using UnityEngine;
using UnityEngine.Events;

namespace Playful.SuperLucky.Gameplay.Character
{
    /// <summary>
    /// Responses to damage events the player or npc's come into contact with
    /// </summary>
    public class CharacterHealth : Element
    {
        public int CurrentHealth = 1;
        public int MaxHealth = 1;

        public float InvulnerableTimeAfterDamage = 0f;
        public float InvulnerableTimeAfterSpawn = 0f;

        bool _invulnerable = false;
        float _nextVulnerableTime;

        public bool Invulnerable
        {
            get
            {
                // True if the flag is set or the current time is still inside the window.
                return _invulnerable || (Time.time < _nextVulnerableTime);
            }

            set
            {
                _invulnerable = value;
            }
        }

        public void MakeInvulnerable(float duration)
        {
            // Overwrites the window end, so this can also shorten a longer window that is still
            // running.
            _nextVulnerableTime = Time.time + duration;
        }

        public bool IsDamaged()
        {
            return CurrentHealth != MaxHealth;
        }

        public bool AddHealth(int amount = 1)
        {
            // Zero and negative amounts are refused, so AddHealth can never deal damage.
            if (amount <= 0)
            {
                return false;
            }

            return ChangeHealth(amount);
        }

        public void OnDamageInteraction(DamageInteractionEvent e)
        {
            // Once health is 0, all damage is ignored, including instant kills.
            if (CurrentHealth <= 0)
            {
                return;
            }

            int damage = e.Damage;

            if (e.Damage < 0)    // Negative damage denotes instant kill
            {
                // An instant kill skips the invulnerability check. Example: health 3 becomes
                // damage 3, leaving 0.
                damage = CurrentHealth;
            }
            else if (Invulnerable)      
            {
                return;
            }

            // Check if health state change not rejected by any listeners
            if (ChangeHealth(-damage, e))
            {
                e.Accept();
            }
        }

        bool ChangeHealth(int amount, DamageInteractionEvent damageInteractionEvent = null)
        {
            if (amount == 0)
            {
                return false;
            }

            // A heal at full health is refused before any event is sent.
            if (amount > 0 && CurrentHealth >= MaxHealth)
            {
                return false;
            }

            int newHealth = CurrentHealth + amount;

            // Guard addition to health so it doesn't exceed the max
            if (newHealth > MaxHealth)
            {
                newHealth = MaxHealth;
                // Example: health 2, max 3, heal +5 gives a new health of 3 and a committed amount
                // of +1.
                amount = MaxHealth - CurrentHealth;
            }

            // Guard damage so health doesn't go below zero
            if (newHealth < 0)
            {
                newHealth = 0;
                // Example: health 2 with 5 damage gives a new health of 0 and an amount of -2.
                amount = -CurrentHealth;
            }

            // Credits the damage source when there is one, passes whether health was above zero
            // before the change, and adds the post-damage invulnerability time only for losses.
            HealthStateChangeEvent changeEvent = new HealthStateChangeEvent(damageInteractionEvent != null ? damageInteractionEvent.SourceComponent : this, CurrentHealth, newHealth, CurrentHealth > 0, amount < 0 ? InvulnerableTimeAfterDamage : 0f, damageInteractionEvent);
            Events.SendEvent(changeEvent);

            // If no listener accepts the event, health stays unchanged and false is returned.
            if (changeEvent.IsAccepted)
            {
                CurrentHealth += amount;

                if(amount < 0)
                {
                    Events.SendEvent(new TookDamageEvent(changeEvent.SourceComponent, CurrentHealth));

                    if(CurrentHealth > 0)
                    {
                        // Lethal damage opens no invulnerability window.
                        _nextVulnerableTime = Time.time + InvulnerableTimeAfterDamage;
                    }
                }

                return true;
            }

            return false;
        }

        void Start()
        {
            // The spawn window is measured from Start, not from enabling.
            _nextVulnerableTime = Time.time + InvulnerableTimeAfterSpawn;
        }
    }
}
