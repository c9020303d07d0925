/*
 * Plays feedback when the player bumps this element from the burrow. A BurrowStateEvent handler
 * registered in Start accepts the event, unless the player is burrow-diving and the dive override
 * is off. It then calls DoCustomBurrowBumpFeedback, which plays default and custom effects at the
 * bump point, sets the player's back-flip flag and may send one point of burrow damage to the
 * player.
 */
using UnityEngine;
using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Gameplay.Burrow
{
    /// <summary>
    /// Specific visual effects that play in response to the player bumping us whilst in the burrow.
    /// </summary>
    public class BurrowBumpEffects : Element
    {
        [SerializeField]
        [FormerlySerializedAs("_shouldDamagePlayer")]
        public bool ShouldDamagePlayer;
        public bool JumpInsteadOfBump;
        public bool DoPositiveAnimationFeedback = true;
        public bool DoDefaultBurrowBumpVisualEffects = true;
        public bool DoDefaultBurrowBumpSoundEffect = true;
        public bool OverrideBurrowBumpHeight = false;
        public float BurrowBumpHeightOverride = 3.5f;

        public float CameraShakeIntensityScaleFactor = 1;

        [SerializeField]
        private bool _overrideBumpOnDive = true;

        [TooltipAttribute("A list of effect names for Vfx resources or Wwise events")]
        public List<string> CustomVisualAndAudioEffectsToPlay = new List<string>();

        /// <summary>
        /// Static, so changing a default name affects every instance.
        /// </summary>
        public static string DefaultBurrowBumpFlashVfx = "LightFlashSmall";
        public static string DefaultBurrowBumpStarBurstVfx = "StarBurst";
        public static string DefaultBurrowBumpSfx = "Lucky_Burrow_Bump_Base";

        private void Start()
        {
            Events.RegisterEventHandler<BurrowStateEvent>(OnBurrowStateEvent);
        }

        void OnBurrowStateEvent(BurrowStateEvent e)
        {
            if (PlayerController.Instance.IsBurrowDiving && !_overrideBumpOnDive)
            {
                // Player is flying past, so don't react
                return;
            }
            else
            {
                // Accepted before the JumpInsteadOfBump check, so such an element still takes the
                // event but shows no feedback.
                e.Accept();
            }

            DoCustomBurrowBumpFeedback(e.Point);
        }

        public void DoCustomBurrowBumpFeedback(Vector3 bumpLocation)
        {
            // Skips everything below, including the back-flip flag and damage.
            if (JumpInsteadOfBump) return;

            if (DoDefaultBurrowBumpVisualEffects)
            {
                EffectUtil.PlayEffectAt(this, DefaultBurrowBumpFlashVfx, bumpLocation);
                EffectUtil.PlayEffectAt(this, DefaultBurrowBumpStarBurstVfx, bumpLocation);
            }

            if (DoDefaultBurrowBumpSoundEffect)
            {
                EffectUtil.PlayEffectAt(this, DefaultBurrowBumpSfx, bumpLocation);
            }

            for (int i = 0; i < CustomVisualAndAudioEffectsToPlay.Count; i++)
            {
                EffectUtil.PlayEffectAt(this, CustomVisualAndAudioEffectsToPlay[i], bumpLocation);
            }

            // Overwrites the player's flag on every bump with this element's setting.
            PlayerController.Instance.DoBurrowBumpBackFlip = DoPositiveAnimationFeedback;

            if (ShouldDamagePlayer)
            {
                // Sends burrow damage of amount 1 with a zero vector to the player's own event
                // channel.
                PlayerController.Instance.Events.SendEvent(
                    new DamageInteractionEvent(this, DamageType.Burrowed, 1, DeathType.Damage, new Vector3(), 0, false, NPCElement.EnemyType.Unknown));
            }
        }
    }
}
