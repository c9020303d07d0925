/*
 * Makes an NPC invisible while it has no target and fades it in as an ambusher once a target is
 * set. On each NPCTargetChangedEvent, OnTargetChanged fades the renderers to zero opacity or
 * releases that fade, toggles the listed objects and colliders to match, and moves the NPC out to
 * at least _minDistanceForAmbush from the target on the ground plane, facing it. It can also
 * briefly let the targeting element see into burrows. While visible, any non-trigger, non-player
 * collider touching its trigger drops it to _partialHideOpacity, and Update restores full opacity
 * after _noOverlapDurationToReveal seconds with no such contact.
 */
using Playful.SuperLucky.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Controllers
{
    public class NpcGhostlyAmbusherModifier : NPCModifier
    {
        /// <summary>
        /// Horizontal radius around the target; an NPC that gains a target while closer than this
        /// is moved out to exactly this distance.
        /// </summary>
        [SerializeField]
        private float _minDistanceForAmbush = 8;
        /// <summary>
        /// Seconds during which the targeting element may see the player in a burrow after a new
        /// target is set.
        /// </summary>
        [SerializeField]
        private float _minDurationToSeePlayerInBurrow = 1.0f;
        /// <summary>
        /// Opacity passed to the fade request while another collider overlaps the NPC.
        /// </summary>
        [SerializeField]
        private float _partialHideOpacity = 0.25f;
        /// <summary>
        /// Seconds without any overlap before the partial hide is lifted; each qualifying trigger
        /// contact resets the timer to zero.
        /// </summary>
        [SerializeField]
        private float _noOverlapDurationToReveal = 3.0f;

        [SerializeField]
        private GameObject[] _toShowWhileTargetIsActive;
        [SerializeField]
        private Collider[] _collidersToEnableWhileTargetIsActive;

        /// <summary>
        /// Filled once in Start with every child renderer and passed to all fade calls.
        /// </summary>
        private List<Renderer> _renderers = new List<Renderer>();

        private Coroutine _seeInBurrowRoutine;
        /// <summary>
        /// Set to null in Start when the element already sees into burrows, so those NPCs skip the
        /// temporary burrow-vision toggle.
        /// </summary>
        private NPCTargetPlayerElement _targeting;
        /// <summary>
        /// True while the NPC has a target; while false, SetPartHidden only records the flag
        /// without fading, and Update does nothing.
        /// </summary>
        private bool _beVisible;

        private bool _partHidden;
        private float _timeWithNoNearby;

        /// <summary>
        /// Acts only on a real change. The flag is still stored while invisible, but no fade is
        /// requested then, so the zero-opacity fade from SetFadeOut is left in place.
        /// </summary>
        private void SetPartHidden(bool bePartHidden)
        {
            if (_partHidden == bePartHidden)
            {
                return;
            }

            _partHidden = bePartHidden;

            if (!_beVisible)
            {
                return;
            }

            if (bePartHidden)
            {
                MaterialFadeUtility.RequestFadeOutAndForget(MaterialInstanceController.FadeType.WholeObject, this, _renderers, _partialHideOpacity);
            }
            else
            {
                MaterialFadeUtility.ReleaseFadeOutAndForget(MaterialInstanceController.FadeType.WholeObject, this, _renderers);
            }
        }

        /// <summary>
        /// Returns 0 with no target, _partialHideOpacity when partly hidden, and otherwise 1,
        /// matching the opacities that the fade calls use.
        /// </summary>
        private float GetDesiredOpacity()
        {
            if (NPC.Target == null)
            {
                return 0;
            }
            if (_partHidden)
            {
                return _partialHideOpacity;
            }
            return 1;
        }

        private void Start()
        {
            Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);
            _targeting = GetComponent<NPCTargetPlayerElement>();
            if (_targeting.CanSeePlayerInBurrow)
            {
                _targeting = null;
            }

            // Passing true also collects renderers on children that are inactive right now.
            GetComponentsInChildren(true, _renderers);
            // Brings the shown objects and colliders in line with the current target before any
            // target event arrives.
            SetObjectsActive(NPC.Target != null);
        }

        private void Update()
        {
            if (!_beVisible)
            {
                return;
            }

            // The timer stops growing once it reaches the threshold, so SetPartHidden(false) runs
            // once per overlap-free stretch; e.g. with 3 seconds at 60 frames per second, full
            // opacity returns about 180 frames after the last contact.
            if (_timeWithNoNearby < _noOverlapDurationToReveal)
            {
                _timeWithNoNearby += Time.deltaTime;
                if (_timeWithNoNearby >= _noOverlapDurationToReveal)
                {
                    SetPartHidden(false);
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // Entry is handled like a stay, so the hide takes effect on the first frame of
            // contact.
            OnTriggerStay(other);
        }

        private void OnTriggerStay(Collider other)
        {
            // Other triggers and the player do not count as overlap, so only non-trigger colliders
            // partly hide the NPC.
            if (other.isTrigger || other.CompareTag("Player"))
            {
                return;
            }
            _timeWithNoNearby = 0;
            SetPartHidden(true);
        }

        private IEnumerator CanSeeInBurrowRoutine()
        {
            if (NPC.Target == null)
            {
                yield break;
            }

            // Burrow vision stays on for _minDurationToSeePlayerInBurrow seconds. If the routine
            // is stopped early, the flag stays on, so OnTargetChanged clears it when the target is
            // lost.
            _targeting.CanSeePlayerInBurrow = true;
            yield return new WaitForSeconds(_minDurationToSeePlayerInBurrow);
            _targeting.CanSeePlayerInBurrow = false;
        }

        /// <summary>
        /// Skips null entries in both arrays, and restarts the particle system on each object it
        /// activates.
        /// </summary>
        private void SetObjectsActive(bool state)
        {
            for (int i = 0; i < _toShowWhileTargetIsActive.Length; i++)
            {
                GameObject shown = _toShowWhileTargetIsActive[i];

                if (shown == null)
                {
                    continue;
                }

                shown.SetActive(state);

                if (!state)
                {
                    continue;
                }

                ParticleSystem particles = shown.GetComponent<ParticleSystem>();

                if (particles == null)
                {
                    continue;
                }

                particles.Play();
            }

            for (int i = 0; i < _collidersToEnableWhileTargetIsActive.Length; i++)
            {
                Collider c = _collidersToEnableWhileTargetIsActive[i];
                if (c == null)
                {
                    continue;
                }
                c.enabled = state;
            }
        }

        private void SetFadeOut(bool isFadeOut)
        {
            //enable npc damage trigger when fading back in, disable it when fading out
            SetObjectsActive(!isFadeOut);

            if (isFadeOut)
            {
                MaterialFadeUtility.RequestFadeOutAndForget(MaterialInstanceController.FadeType.WholeObject, this, _renderers, 0);
            }
            else
            {
                MaterialFadeUtility.ReleaseFadeOutAndForget(MaterialInstanceController.FadeType.WholeObject, this, _renderers);
            }
        }

        private void OnTargetChanged(NPCTargetChangedEvent e)
        {
            _beVisible = e.NPC.Target != null;
            // Losing the target fades the NPC out fully and hides the listed objects; gaining one
            // releases the fade and shows them.
            SetFadeOut(!_beVisible);

            if (e.NPC.Target != null)
            {
                // Vector from target to NPC, flattened to the ground plane; e.g. 3 units east with
                // the default 8 gives 9 < 64, so the NPC is placed 8 units east of the target,
                // facing back toward it.
                Vector3 directionToTarget = transform.position - e.NPC.Target.transform.position;
                directionToTarget.y = 0;
                if (directionToTarget.sqrMagnitude < _minDistanceForAmbush * _minDistanceForAmbush)
                {
                    transform.SetPositionAndRotation(e.NPC.Target.transform.position + directionToTarget.normalized * _minDistanceForAmbush, Quaternion.LookRotation(-directionToTarget));
                }

                if (_targeting != null)
                {
                    // Only NPCs that cannot already see into burrows get the temporary burrow
                    // vision.
                    _seeInBurrowRoutine = StartCoroutine(CanSeeInBurrowRoutine());
                }
            }
            else
            {
                // Stopping the routine early would leave burrow vision on, which is why the flag
                // is reset just below.
                if (_seeInBurrowRoutine != null)
                {
                    StopCoroutine(_seeInBurrowRoutine);
                    _seeInBurrowRoutine = null;
                }

                if (_targeting != null)
                {
                    _targeting.CanSeePlayerInBurrow = false;
                }

                _seeInBurrowRoutine = null;
            }
        }
    }
}
