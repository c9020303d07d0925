/*
 * Turns a bag into a coin source that is set off by a swipe, a bounce, a burrow collision or a
 * pickup by the player. Once activated it drops trail coins at an interval in Update and bursts
 * coins through TrySplode when it hits something. Each reaction through BagReaction also uses up
 * one of _splosionsRemaining. When that count is at most 1 on activation the bag turns volatile
 * and blinks, and its next hit bursts _splosionCount coins and destroys the bag. A non-volatile
 * hit gives a minimum burst and deactivates it. Spawned coins are parented to the bag's original
 * parent.
 */
using Playful.Events;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Animation;
using Playful.Unity.Audio;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Interactables {
    public class CoinBag : MonoBehaviour {
        [SerializeField]
        private float _bagDangerFlashSpeed = 3;
        [SerializeField]
        private string _bagTrailFx = "Particles/FX_ENV/fx_CoinBagTrail_01";
        [SerializeField]
        private string _bagDestroyFx = "Enemy/Mob_Death";
        [SerializeField]
        private float _bagBounceHeight = 3;
        [SerializeField]
        private int _minimumReward = 3;
        [SerializeField]
        private string _coinSpawnSound;
        [SerializeField]
        private float _trailSpawnIntervalHold = 0.75f;
        [SerializeField]
        private float _trailSpawnIntervalAir = 0.3f;
        [SerializeField]
        private float _trailSpawnYOffset = -2;
        /// <summary>
        /// Trail coins left to drop; once it reaches 0 while the bag is held, Update triggers the
        /// burst.
        /// </summary>
        [SerializeField]
        private int _trailRemainingCoins = 4;
        [SerializeField]
        private int _trailBounceBonusCoins = 4;
        [SerializeField]
        private GameObject _trailSpawnPrefab;

        [SerializeField]
        private GameObject _splosionSpawnPrefab;
        [SerializeField]
        private int _splosionCount = 6;
        /// <summary>
        /// Decremented by each reaction; Activate makes the bag volatile at 1 or less, and
        /// TrySplode spawns nothing once it is below 0.
        /// </summary>
        [SerializeField]
        private int _splosionsRemaining = 1;
        [SerializeField]
        private float _splosionSpawnYOffset;
        [SerializeField]
        private float _splosionSpawnRadius = 2;
        [SerializeField]
        private float _splosionLaunchRadius = 6;
        [SerializeField]
        private float _splosionMinLaunchSpeed = 16;

        [SerializeField]
        private bool _splosionOnSwipe;

        /// <summary>
        /// Minimum seconds between reactions counted by BagReaction; _timer holds the earliest time
        /// of the next one.
        /// </summary>
        [SerializeField]
        private float _cooldown;
        private float _timer;
        private Animator _myAnimator;
        private Rigidbody _rb;
        private bool _activated;
        private bool _volatile;
        private bool _isPickedUp;
        private float _coinSpawnInterval;
        private float _lastCoinSpawntime;
        private int _totalCoinsGiven;

        /// <summary>
        /// Captured in Start; spawned coins are attached to it instead of to the bag.
        /// </summary>
        private Transform _parent;


        void Start() {
            _rb = HelperFunctions.FindComponentUpwards<Rigidbody>(this);
            _lastCoinSpawntime = Time.time;
            _parent = transform.parent;
            this.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeEvent);
            this.RegisterEventHandler<PickupInteractionEvent>(OnPickupInteraction);
            this.RegisterEventHandler<BounceInteractionEvent>(OnBounceInteraction);
            this.RegisterEventHandler<BurrowStateEvent>(OnBurrowStateEvent);
            _myAnimator = GetComponentInChildren<Animator>();
        }

        private void OnBurrowStateEvent(BurrowStateEvent e) {
            if (e.StateEventType == BurrowStateEvent.BurrowStateEventType.Collision) {
                e.Accept();
                BagReaction();
            }
        }

        private void BagReaction() {
            // Activate runs before the decrement, so with the default of 1 the first hit makes the
            // bag volatile; starting from 2 it takes a second hit.
            if (Time.time > _timer) {
                _timer = Time.time + _cooldown;
                Activate(false);
                _splosionsRemaining--;
            }
        }

        private void Activate(bool pickedUp) {
            if (!_activated) {
                _activated = true;
                if(!string.IsNullOrEmpty(_bagTrailFx)) {
                    EffectUtil.PlayEffect(this, _bagTrailFx);
                }
            }
            // With the defaults, held bags drop a trail coin every 0.75 s and airborne ones every
            // 0.3 s.
            _coinSpawnInterval = pickedUp ? _trailSpawnIntervalHold : _trailSpawnIntervalAir;

            if (_splosionsRemaining <= 1) {
                SetVolatile(_bagDangerFlashSpeed);
            }
        }

        private void Deactivate() {
            _activated = false;
        }

        // Update is called once per frame
        void Update() {
            if(!_activated) {
                return;
            }
            if (_trailSpawnPrefab != null && _trailRemainingCoins > 0 && Time.time > _lastCoinSpawntime + _coinSpawnInterval) {
                
                var trailCoin = Instantiate(_trailSpawnPrefab, transform.position + Vector3.up * _trailSpawnYOffset, Quaternion.identity);
                // The new coin, spawned below the bag, is set to ignore collision with it.
                HelperFunctions.ToggleIgnoreCollision(trailCoin.transform, transform, true);
                if(_parent != null) {
                    trailCoin.transform.parent = _parent;
                }
                if(!string.IsNullOrEmpty(_coinSpawnSound)) {
                    PlayfulAudio.PostEventAt(_coinSpawnSound, trailCoin.transform.position);
                }
                _lastCoinSpawntime = Time.time;
                _trailRemainingCoins--;
                _totalCoinsGiven++;
            }

            // While held, running out of trail coins bursts the bag: a non-volatile bag is
            // deactivated and stops here, and a volatile one is destroyed.
            if(_trailRemainingCoins<=0 && _isPickedUp) {               
                TrySplodeCollision();
            }
        }

        private void OnSwipeEvent(SwipeInteractionEvent e) {
            e.Accept();
            BagReaction();            
        }

        private void OnPickupInteraction(PickupInteractionEvent e) {
            // Only a Player-tagged source activates the bag; other pickups are left unaccepted.
            if(!e.SourceObject.CompareTag("Player")) {
                return;
            }
            
            e.Accept();
            Activate(true);
            _isPickedUp = true;
        }

        private void OnBounceInteraction(BounceInteractionEvent e) {
            e.Accept();
            BagReaction();
        }

        private void OnCollisionEnter(Collision collision) {
            // The other object gets first say: if it consumes or accepts the collision event, the
            // bag ignores the hit.
            var ev = new CollisionInteractionEvent(this, collision);
            collision.transform.SendEvent(ev);
            if(ev.IsConsumed || ev.IsAccepted) {
                return;
            }

            // Touching a FairyCollectable does not count as a hit.
            if(collision.gameObject.GetComponent<FairyCollectable>() != null) {
                return;
            }
            
            if (_activated) {
                TrySplodeCollision();
                if (_myAnimator != null) {
                    _myAnimator.SetTrigger("Land");
                }
            }
        }

        private void SetVolatile(float blinkSpeed) {
            _volatile = true;
            HelperFunctions.SetBlinkParam(gameObject, blinkSpeed);
        }

        private void TrySplodeCollision() {
            
            if (_volatile) {
                // If two reactions took _splosionsRemaining from 1 to -1, TrySplode spawns nothing
                // and the player gets one small reward through SpawnCoinEvent instead.
                int spawnedCoins = TrySplode(_splosionCount);
                if(spawnedCoins == 0) {
                    PlayerController.Instance.SendEvent(new SpawnCoinEvent(this, SpawnCoinReceiver.RewardType.Small, 1));
                }
                EffectUtil.PlayEffect(this, _bagDestroyFx, false, false);
                Destroy(gameObject);
            }
            else {
                // A non-volatile hit stops the trail and pays out at least _minimumReward coins;
                // the bag can be set off again later.
                Deactivate();
                TrySplode(_minimumReward);
            }
        }

        private int TrySplode(int numRewards) {
            int spawnedCoins = 0;
            // Particle explosion
            if (_splosionsRemaining >= 0 && _splosionSpawnPrefab != null ) {
                // At least _minimumReward coins: with 6 requested and a minimum of 3, 6 are
                // spawned, and any request below 3 is raised to 3.
                spawnedCoins = Mathf.Max(numRewards, _minimumReward);

                if (spawnedCoins > 0) {
                    var burstCoins = EffectUtil.ExplodePrefabFromArea(_splosionSpawnPrefab, spawnedCoins, transform.position + Vector3.up * _splosionSpawnYOffset, _splosionSpawnRadius, _splosionLaunchRadius, true, _splosionMinLaunchSpeed, 2, gameObject, true);
                    if (burstCoins != null) {
                        for (int i = 0; i < burstCoins.Count; i++) {
                            if (_parent != null) {
                                burstCoins[i].transform.parent = _parent;
                            }
                            if (!string.IsNullOrEmpty(_coinSpawnSound)) {
                                PlayfulAudio.PostEventAt(_coinSpawnSound, burstCoins[i].transform.position);
                            }
                        }
                    }

                    // The count is added and returned even if ExplodePrefabFromArea gave back no
                    // list.
                    _totalCoinsGiven += spawnedCoins;
                }
            }
            return spawnedCoins;
        }
    }
}
