/*
 * Base for movement components. A subclass reads input in EvaluateInput, moves in ApplyMotor, and
 * sets up or tears down in OnMotorEnabled and OnMotorDisabled. TakeDamage forwards the event to
 * DamageFeedback only when a handler is assigned.
 */
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Motors
{
    public abstract class Motor : Element
    {
        [field: SerializeField] protected float Speed { get; set; }

        protected Quaternion CurrentRotation;

        protected delegate void DamageTaken(HealthStateChangeEvent e);
        protected DamageTaken DamageFeedback;
        
        public abstract void EvaluateInput();
        public abstract bool ApplyMotor();
        public abstract void OnMotorEnabled();
        public abstract void OnMotorDisabled();

        public virtual void TakeDamage(HealthStateChangeEvent e)
        {
            if (DamageFeedback != null)
                DamageFeedback(e);
        }

    }
}
