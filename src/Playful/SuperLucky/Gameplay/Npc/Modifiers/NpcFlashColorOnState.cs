/*
 * Drives a FlashColorController from NPC events according to one configured FlashType. A stun
 * either holds the color on while the NPC stays stunned or fires a single flash, with or without
 * instant onset. A swipe can hold the color on while the NPC is knocked back, and a shared trigger
 * name, when set, fires a flash. Every DamageInteractionEvent also fires a flash, whatever type is
 * chosen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
    public class NpcFlashColorOnState : NPCModifier
    {
        private enum FlashType
        {
            OnWhileStunned,
            OnStunInstantOnSineOff,
            OnStunSineOnOff,
            OnWhileKnockedBackFromSwipe,
            OnDamage,
            OnSharedTrigger,
        }

        [SerializeField]
        private string _sharedTriggerToListenFor;
        /// <summary>
        /// Also loads values saved under the name _flashTypeOnStun.
        /// </summary>
        [FormerlySerializedAs("_flashTypeOnStun")]
        [SerializeField]
        private FlashType _flashType;
        [SerializeField]
        private FlashColorController _colorController;

        /// <summary>
        /// True while the OnWhileStunned hold is active; it also stops a second FlashRoutine from
        /// starting when another stun event arrives.
        /// </summary>
        private bool _flashing = false;

        /// <summary>
        /// Sets the full flash value every frame while _flashing is true, then sets it to 0 on the
        /// first frame after a non-stun state change clears the flag.
        /// </summary>
        private IEnumerator FlashRoutine()
        {
            while (_flashing)
            {
                if (_colorController == null)
                {
                    yield break;
                }
                _colorController.SetValues(1);
                yield return null;
            }
            _colorController.SetValues(0);
        }

        private void OnStateChanged(NPCStateChangedEvent e)
        {
            if (_colorController == null) return;

            if (e.NPC.State == NPCState.Stunned)
            {
                switch (_flashType)
                {
                    case FlashType.OnWhileStunned:
                        if (!_flashing)
                        {
                            _flashing = true;
                            StartCoroutine(FlashRoutine());
                        }
                        break;
                    case FlashType.OnStunInstantOnSineOff:
                        _colorController.InstantOn = true;
                        _colorController.FlashColor();
                        break;
                    case FlashType.OnStunSineOnOff:
                        _colorController.InstantOn = false;
                        _colorController.FlashColor();
                        break;
                }
            }
            else
            {
                // Any state other than Stunned ends the hold; the single-flash types need no reset
                // here.
                if (_flashType == FlashType.OnWhileStunned)
                {
                    _flashing = false;
                }
            }
        }

        private void OnSwipeInteraction(SuperLucky.Interactions.SwipeInteractionEvent e)
        {
            if (_flashType == FlashType.OnWhileKnockedBackFromSwipe)
            {
                StartCoroutine(HandleSwipeKnockback());
            }
        }

        /// <summary>
        /// Waits one frame before reading NPC.KnockedBack. If the NPC is not knocked back by then,
        /// nothing flashes; otherwise the color stays on, checked every 0.1 seconds, until
        /// knockback ends.
        /// </summary>
        private IEnumerator HandleSwipeKnockback()
        {
            yield return null;
            if (NPC != null && !NPC.KnockedBack)
            {
                yield break;
            }
            _colorController.SetValues(1.0f);
            while (NPC != null && NPC.KnockedBack)
            {
                yield return new WaitForSeconds(0.1f);
            }
            _colorController.SetValues(0.0f);
        }

        private void OnDamageInteraction(SuperLucky.Interactions.DamageInteractionEvent e)
        {
            Flash();
        }

        /// <summary>
        /// Holds the flash at full for the given seconds, then turns it off if the controller still
        /// exists.
        /// </summary>
        private IEnumerator FlashForSeconds(float seconds)
        {
            _colorController.SetValues(1.0f);
            yield return new WaitForSeconds(seconds);
            if (_colorController != null)
            {
                _colorController.SetValues(0.0f);
            }
        }

        private void Flash()
        {
            if (_colorController != null)
            {
                _colorController.InstantOn = true;
                _colorController.FlashColor();
            }
        }

        private void Start()
        {
            Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChanged);
            Events.RegisterEventHandler<SuperLucky.Interactions.SwipeInteractionEvent>(OnSwipeInteraction);
            Events.RegisterEventHandler<SuperLucky.Interactions.DamageInteractionEvent>(OnDamageInteraction);

            // Listening for a shared trigger is set up only for that type and only when the name
            // is not empty.
            if (_flashType == FlashType.OnSharedTrigger)
            {
                if (!string.IsNullOrEmpty(_sharedTriggerToListenFor))
                {
                    Unity.Events.SharedTrigger.Listen(this, Flash, _sharedTriggerToListenFor);
                }
            }
        }
    }
}
