/*
 * Base for the player's motors. Start finds the PlayerController below the entity and registers
 * this motor for each listed controller state. Damage goes through the DamageFeedback delegate,
 * which is set to the default handler while enabled and cleared when disabled. The default handler
 * phases the player's layer, plays effect and sound, and freezes the player unless the damage came
 * from a bottomless pit. The virtual hooks return neutral defaults (false, true or zero) for
 * subclasses to override.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.Audio;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Motors.Player
{
    public abstract class PlayerMotor : Motor
    {
        protected const float PlayerMovementFixedDeltaTime = 0.03333f;
        
        public float AnimSpeedOverride { get; protected set; }
        [HideInInspector]
        protected PlayerController Controller;

        public const float DamageFreezeDuration = 0.4f;


        protected float _timeMotorEnabled;
        protected float _timeMotorDisabled;

        [SerializeField]
        protected List<PlayerControllerState> StatesForMotor = new List<PlayerControllerState>();

        [SerializeField]
        bool _shouldCameraShake = true;

        [SerializeField]
        [Tooltip("Range [0,1]")]
        float _cameraShakeIntensity = 0.15f;

        [SerializeField]
        float _cameraShakeDuration = 0.25f;

        public virtual void Start()
        {
            // With no controller found the error is logged and no state is registered.
            Controller = gameObject.GetComponentInChildren<PlayerController>();
            if (Controller == null)
            {
                DebugPlayful.LogError($"{GetType()} attached to Entity {transform.name} does not have a PlayerController!");
            }
            else
            {
                foreach (var playerState in StatesForMotor)
                {
                    Controller.AddMotor(playerState, this);
                }
            }
        }

        public virtual bool CanEnterState()
        {
            return true;
        }

        /// <summary>
        /// With a null delegate, before enable or after disable, the default feedback still runs.
        /// </summary>
        public override void TakeDamage(HealthStateChangeEvent e)
        {
            //If the player has a custom implementation of TakeDamage
            if (DamageFeedback == null)
            {
                DefaultDamageFeedback(e);
            }
            else
            {
                //Override the default with the player's Take Damage
                DamageFeedback(e);
            }
        }
        
        public virtual void HandleContact(Collider hitCollider, Vector3 point, Vector3 normal, Vector3 moveDirection)
        {
            
        }
        
        
        public void DefaultDamageFeedback(HealthStateChangeEvent e)
        {
            // Puts the player on the PlayerPhased layer for the invulnerable duration, passing a
            // mask built from the Player layer.
            TemporaryLayerToggle.ApplyToObject(gameObject, LayerMask.NameToLayer("PlayerPhased"),
                e.InvulnerableDuration, 1 << LayerMask.NameToLayer("Player"));
            var damageEffect = EffectUtil.PlayEffectAt(gameObject.transform, "Player/DamageTaken",
                transform.position + new Vector3(0, 1, 0), true);
            
            PlayfulAudio.PostEventAt("Vox_Hurt", transform.position);
            // The effect may be null, so the component is added only when it exists.
            if (damageEffect != null) damageEffect.AddComponent<UnscaledTimeParticleSystem>();
            // A missing interaction event still freezes; only a bottomless pit skips it.
            if (e.DamageInteractionEvent == null ||
                e.DamageInteractionEvent.DamageType != DamageType.BottomlessPit)
            {
                StartCoroutine(FreezeForDuration(DamageFreezeDuration));
            }
        }

        /// <summary>
        /// The camera shakes only when both the controller and this motor allow it.
        /// </summary>
        public IEnumerator FreezeForDuration(float duration)
        {
            if (Controller.AllowCameraShake && _shouldCameraShake)
            {
                CameraManager.Instance.SetCameraShake();
            }

            Controller.Frozen = true;
            Controller.VisualController.Hurt();
            // WaitForSecondsRealtime keeps the 0.4 s freeze independent of Time.timeScale.
            yield return new WaitForSecondsRealtime(duration);
            Controller.VisualController.UnHurt();
            Controller.Frozen = false;
        }

        public override void OnMotorEnabled()
        {
            // Registration here is paired with removal in OnMotorDisabled, so only an enabled
            // motor hears move-state changes.
            Events.RegisterEventHandler<PlayerMoveStateChangeEvent>(OnMoveStateChanged);

            DamageFeedback = DefaultDamageFeedback;

            // Enable and disable times are recorded for subclasses to measure time spent in the
            // motor.
            _timeMotorEnabled = Time.time;
        }

        public override void OnMotorDisabled()
        {
            Events.RemoveEventHandler<PlayerMoveStateChangeEvent>(OnMoveStateChanged);
            DamageFeedback = null;
            _timeMotorDisabled = Time.time;
        }

        /// <summary>
        /// Override this to do state resetting when leaving the state.
        /// </summary>
        protected virtual void OnMoveStateChanged(PlayerMoveStateChangeEvent e)
        {
        }
        
        public virtual bool UseAnimSpeedOverride()
        {
            return false;
        }
        
        /// <summary>
        /// Gets the best position for targeting orb transfer
        /// </summary>
        /// <param name="targetPosition">where we should be aiming on this frame</param>
        public virtual bool GetBestTargetingPosition(out Vector3 targetPosition)
        {
            // The default motor offers no targeting point; false tells the caller to ignore the
            // zero vector.
            targetPosition = Vector3.zero;
            return false;
        }

        public virtual bool UseGravityOverride()
        {
            return false;
        }
        
        public virtual bool OnPlayerControllerColliderHit(ControllerColliderHit collision)
        {
            return false;
        }

        public virtual bool OnBounceInteraction(BounceInteractionEvent e)
        {
            return false;
        }
    }
}
