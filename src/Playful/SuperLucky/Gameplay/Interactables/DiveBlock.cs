/*
 * Turns a rock block into a burrow reactor: a burrowing player makes it hop, carrying the blocks
 * stacked above and a trinket on top, while a burrow dive bounces the player back and starts a
 * chain reaction that spreads through neighbouring blocks, each exploding after a delay.
 * Neighbours come from trigger overlaps, and the one above gets hops and surface checks passed up
 * the stack. The _activating and _destroying flags let each block activate and explode once, which
 * is what ends the chain.
 */
using System.Collections;
using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Interactions;
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Npc;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.Unity.Physics;

namespace Playful.SuperLucky.Gameplay.Interactables
{
    public class DiveBlock : Element
    {
        [SerializeField] private GameObject _rootObject;
        [SerializeField, Tooltip("The VFX/SFX that plays when the object is activated")]
        private string _activeEffect = "Ripples_Small";
        [SerializeField, Tooltip("The VFX/SFX that plays when the object is destroyed")]
        private string _deathEffect = "Burrow Slam";
     
        [SerializeField] private Animator _blockAnimator;
        /// <summary>
        /// Blocks whose triggers overlap this one; changed only while neither block is hopping.
        /// </summary>
        private List<DiveBlock> _neighbors = new List<DiveBlock>();
        /// <summary>
        /// Next time a burrow interaction is accepted.
        /// </summary>
        private float _timestamp;
        private Vector3 initialPos;
        public bool IsJumping => _isJumping;
        private bool _isJumping;
        private float _cooldown = 0.25f;
        private bool _neighborBelow;
        private float _stopTimer;
        /// <summary>
        /// Hops and normal surface checks are forwarded to this block above, so only the top of a
        /// stack handles what sits on it.
        /// </summary>
        private DiveBlock _upstairsNeighbor;
        private const float _activationWait = 0.0375f; //Rounding means it's 2 frames @ 60fps, 4 frames @ 120fps ; other options: 0.08333, 0.167, 0.125, 0.0375
        private const float _destructionWait = 1.5f;
        private const float _delayPercentageDecay = 0.5f;

        private Trinket _trinket;
        private Vector3 _trinketOffset;

        [SerializeField] private BoxCollider _myCollider;
        private Collider[] _trinketCastColliders = new Collider[5];
        private LayerMask _trinketLayerMask;

        private const float _blockHeight = 2.0f;
        private const float _desiredJumpHeight = 0.5f;
        private const float _bounceDuration = 0.75f; //Second Kind of Delay tbh

        private bool _destroying;
        private bool _activating;

        private void Start()
        {
            Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteraction);
            initialPos = transform.position;
            _trinketLayerMask = 1 << LayerMask.NameToLayer("DoesNotCollideWithBurrow");
        }
        private void OnTriggerEnter(Collider other)
        {
            var otherBlock = other.gameObject.GetComponent<DiveBlock>();
            if (otherBlock == null || _neighbors.Contains(otherBlock) || _isJumping || otherBlock.IsJumping)
            {
                return;
            }

            _neighbors.Add(otherBlock);
            // Compares this block's resting height with the other's current height: a lower block
            // sets _neighborBelow, a higher one becomes the upstairs neighbour, and an equal one
            // is only a side neighbour.
            if (initialPos.y > otherBlock.transform.position.y)
            {
                _neighborBelow = true;
                return;
            }

            if (initialPos.y < otherBlock.transform.position.y)
            {
                _upstairsNeighbor = otherBlock;
            }

        }


        private void OnTriggerExit(Collider other)
        {
            var otherBlock = other.GetComponentInChildren<DiveBlock>();
            if (otherBlock == null)
            {
                return;
            }
            if (_neighbors.Contains(otherBlock) && !_isJumping && !otherBlock.IsJumping)
            {
                _neighbors.Remove(otherBlock);

                if (initialPos.y > otherBlock.transform.position.y)
                {
                    _neighborBelow = false;
                    return;
                }
            }

            return;
        }

        public void ActivateMe()
        {
            // Neighbours activate each other in turn, so this guard ends the chain: an already
            // activating block returns at once.
            if (_activating)
            {
                return;
            }
            _activating = true;

            if (_blockAnimator != null)
            {
                _blockAnimator.SetTrigger("Activate");
            }

            EffectUtil.PlayEffect(transform, _activeEffect);

            StartCoroutine(ActivateAfterWait(true));
        }
        private IEnumerator ActivateAfterWait(bool wait = true)
        {
            if (wait)
            {
                yield return new WaitForSeconds(_activationWait);
            }

            for (int i = 0; i < _neighbors.Count; i++)
            {
                if (_neighbors[i] == null) continue;

                _neighbors[i].ActivateMe();
            }

            DestroyMe();


        }

        public void DestroyMe()
        {
            if (_destroying)
            {
                return;
            }
            _destroying = true;

            // The explosion comes 1.5 s after activation, so a block activated at t = 0 explodes
            // at t = 1.5 and its neighbours, activated about 0.0375 s later, follow just after.
            StartCoroutine(DestroyAfterWait(true));
        }

        private IEnumerator DestroyAfterWait(bool wait = true)
        {
            if (wait)
            {
                yield return new WaitForSeconds(_destructionWait);
            }

            if (_blockAnimator != null)
            {
                _blockAnimator.SetTrigger("Explode");
            }
            CheckSurfaceForReactors(true);

            EffectUtil.PlayEffect(transform, _deathEffect);
        }

        private void OnBurrowInteraction(BurrowInteractionEvent e)
        {
            // At most one interaction per 0.25 s and none while hopping; the cooldown is used up
            // even when no player is found.
            if (_timestamp > Time.time || _isJumping)
            {
                return;
            }

            _timestamp = Time.time + _cooldown;

            var burrowController = PlayerController.Instance;
            if (burrowController == null)
                return;

            if (burrowController.IsBurrowing)
            {
                // Records the trinket on top before the hop so Update can carry it.
                CheckSurfaceForReactors();
                StartCoroutine(JumpRock());
            }
            else if (burrowController.IsBurrowDiving)
            {
                Vector3 bounceDirection = -1.0f * burrowController.Velocity.normalized;

                burrowController.BurrowDiveBounce(bounceDirection, true);

                ActivateMe();

            }
            else
            {
                var npcBurrowController = e.SourceComponent as NpcBurrowChargeController;
                if (npcBurrowController != null)
                {
                    // An NPC burrow charge explodes the block at once, skipping the chain and the
                    // 1.5 s wait.
                    StartCoroutine(DestroyAfterWait(false));
                }
            }
        }

        public void CheckSurfaceForReactors(bool explosion = false)
        {
            if (_upstairsNeighbor == null)
            {
                // The box is centred one block height (2 units) above the centre with half extents
                // of 1, covering a 2×2×2 space on top.
                Vector3 position = transform.position + Vector3.up * (_blockHeight + 0.0f);

                int numCasts = UnityEngine.Physics.OverlapBoxNonAlloc(position, Vector3.one, _trinketCastColliders, Quaternion.identity, _trinketLayerMask, QueryTriggerInteraction.Collide);
                for (int i = 0; i < numCasts; i++)
                {
                    var trinket = _trinketCastColliders[i].gameObject.GetComponent<Trinket>();
                    // A trinket passes when none is stored, it is the stored one, or it is nearer
                    // than the stored offset: a stored (0, 2, 0), squared 4, beats one at (1, 2,
                    // 0), squared 5, which is skipped with no knockback or stun.
                    if (trinket != null && initialPos.y < trinket.transform.position.y)
                    {
                        if (_trinket == null || _trinket.Equals(trinket) || (initialPos - trinket.transform.position).sqrMagnitude < _trinketOffset.sqrMagnitude)
                        {
                            if (!explosion)
                            {
                                _trinket = trinket;
                                _trinketOffset = _trinket.transform.position - initialPos;
                            }
                            else
                            {
                                trinket.TriggerCollect();
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }

                    if (!explosion)
                    {
                        _trinketCastColliders[i].SendEvent(new KnockbackInteractionEvent(this, 0, Vector3.up));
                    }
                    else //2024 Explosion Effects
                    {
                        _trinketCastColliders[i].SendEvent(new StunInteractionEvent(this, 0, DamageType.Default, DeathType.Damage, Vector3.up));
                    }
                }
            }
            else
            {
                // With a block above, a normal check goes to it, while an explosion check does
                // nothing.
                if (!explosion)
                {
                    _upstairsNeighbor.CheckSurfaceForReactors();
                }
            }
            
        }

        /// <summary>
        /// The block above starts at the same moment with half the wait, so with the default 0.125
        /// s it launches after 0.0625 s and the next one up after 0.03125 s.
        /// </summary>
        public IEnumerator JumpRock(float multi = 1f, float wait = 0.125f)
        {
            Rigidbody rb = HelperFunctions.FindComponent<Rigidbody>(gameObject);
            if (rb == null)
            {
                yield break;
            }

            _isJumping = true;

            if (_upstairsNeighbor != null)
            {
                StartCoroutine(_upstairsNeighbor.JumpRock(multi, wait * _delayPercentageDecay));
            }

            // The stop time is set before the launch wait, so the 0.75 s includes it: with the
            // default wait the block is under physics for about 0.625 s.
            _stopTimer = Time.time + _bounceDuration;
            StartCoroutine(StopJump(rb, initialPos));

            yield return new WaitForSeconds(wait);
            rb.isKinematic = false;
            rb.useGravity = true;


            // Speed comes from Ballistics for the 0.5 unit desired height against gravity's
            // magnitude, scaled by multi; horizontal velocity is kept.
            float speed = multi * Ballistics.CalculateVerticalSpeed(_desiredJumpHeight, -UnityEngine.Physics.gravity.y);

            Vector3 velocity = rb.velocity;
            velocity.y = speed;
            rb.velocity = velocity;
        }

        private void Update() //To update trinket position while jumping
        {
            if (_trinket != null && _isJumping)
            {
                _trinket.transform.position = transform.position + _trinketOffset;
            }
        }

        private IEnumerator StopJump(Rigidbody rb, Vector3 initialPos)
        {
            // Restores kinematic rest at the starting position, which also ends the trinket
            // carrying in Update.
            yield return new WaitUntil(()=> _stopTimer < Time.time);

            _isJumping = false;
            rb.isKinematic = true;
            rb.useGravity = false;
            transform.position = initialPos;
        }
    }
}
