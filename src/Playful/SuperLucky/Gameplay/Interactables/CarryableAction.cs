/*
 * Gives a carried object one configurable action, chosen by Action, that runs when the holder
 * presses use or when a UseItemEvent arrives. Start subscribes to pickup, drop, use and use-item
 * events and registers with the sibling Carryable. Every use goes through DoUseAction, which
 * checks cooldown and remaining uses and runs the matching Do method. On success it plays the
 * sound, restarts the effect objects, fires the player animation and counts the use. Pickup and
 * drop add and remove held effects such as the balloon gravity modifier, and Update starts and
 * ends glides. OnDestroy undoes held effects and pays out accrued coins if the object is destroyed
 * while the player still holds it.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Audio;
using Playful.Unity.ProjectileSystem;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Interactables {
    /// <summary>
    /// Start registers with the required Carryable and OnDestroy unregisters from it.
    /// </summary>
    [RequireComponent(typeof(Carryable))]
    public class CarryableAction : Element {
        /// <summary>
        /// Selects the branch DoUseAction runs, and which pickup, drop, destroy and gizmo handling
        /// applies.
        /// </summary>
        public ActionType Action;

        /// <summary>
        /// Minimum seconds between non-forced uses. A value of zero or less also makes Update
        /// switch the effect objects off _turnOffCooldown seconds after the last use.
        /// </summary>
        public float UseCooldown = 0.25f;
        public string ActionSound;
        public float EffectRadius = 3f;
        public float FlashlightAngle = 90f;
        /// <summary>
        /// When set, picking the object up triggers a use at once, bypassing the cooldown but still
        /// counting against UseCount.
        /// </summary>
        public bool UseWhenPickedUp;

        /// <summary>
        /// A negative count means the uses never run out, since DoUseAction only returns once
        /// _usesLeft has counted down to zero.
        /// </summary>
        public int UseCount = -1;

        public GameObject ObjectToSetActive;
        public ObjectActiveType SetActiveType;

        [Tooltip("Disable then immediately Re-enable these objects on use. (Particle systems / effects)")]
        public GameObject[] ObjectsToEnableOnUse;
        /// <summary>
        /// Prefab burst by DoSpawnCoins, both on each use and by OnDestroy.
        /// </summary>
        public GameObject CoinExplosionPrefab;
        /// <summary>
        /// Grows by ExtraCoinsOnExplosionPerButtonPress on every coin spawn, and OnDestroy
        /// truncates it to a whole number: four presses at 0.6 give 2.4 and a final burst of 2
        /// coins.
        /// </summary>
        private float _coinAmountAccrued;

        [Range(0, 1)]
        public float BalloonJumpGravityPercent = 0.25f;
        /// <summary>
        /// When set, DoBalloonJump fails while the player is in the air, so no sound, cooldown or
        /// use is spent.
        /// </summary>
        public bool RequiresLanding = true;
        [Range(0, 90)]
        public float JumpAngle = 60;
        public float JumpSpeed = 20f;
        public int CoinsPerButtonPress = 1;
        public float ExtraCoinsOnExplosionPerButtonPress = 0.6f;

        public ProjectileSpawner Spawner;
        public string PlayerAnimStringOnUse = "PickupTailSwipe";

        /// <summary>
        /// With no use cooldown, effect objects stay on for this many seconds after a use, and uses
        /// inside this window leave them running instead of restarting them.
        /// </summary>
        private float _turnOffCooldown = 0.2f;
        private float _lastTimeUsed;
        /// <summary>
        /// When set, ending a glide enables a SelfDestruct component or destroys the object
        /// outright.
        /// </summary>
        public bool DestroyOnGlideEnd;

        /// <summary>
        /// Set by DoSpawnCoins so PlayActionSound plays at each spawned coin; cleared after every
        /// use so later sounds play at this object.
        /// </summary>
        private List<GameObject> _spawnedObjects;

        /// <summary>
        /// Height given to the glide motor's jump when the player holds the item, or to
        /// NPCElement.Jump otherwise.
        /// </summary>
        public float GliderJumpHeight = 5f;
        private bool _isGliding;


        /// <summary>
        /// Counts down from UseCount on each non-forced success and is refilled on drop. Example:
        /// UseCount 3 allows three uses, then _usesLeft is 0 and DoUseAction refuses until the
        /// object is dropped.
        /// </summary>
        private int _usesLeft;

        private NPCElement _npc;
        public NPCElement NPC {
            get {
                // Searches upward once and caches the result; while nothing is found, each access
                // searches again.
                if (_npc == null) {
                    _npc = HelperFunctions.FindComponentUpwards<NPCElement>(this);
                }
                return _npc;
            }
        }




        // Use this for initialization
        void Start() {
            Events.RegisterEventHandler<PickupController.UsedEvent>(OnUse);
            Events.RegisterEventHandler<PickupInteractionEvent>(OnPickup);
            Events.RegisterEventHandler<PickupController.DroppedEvent>(OnDrop);
            Events.RegisterEventHandler<UseItemEvent>(OnUseItemEvent);
            var c = GetComponent<Carryable>();
            if (c) {
                c.RegisterCarryableAction(this);
            }
            // The use count is primed here and reset again on every drop.
            _usesLeft = UseCount;
        }

        // Update is called once per frame
        void Update() {
            // With no use cooldown, effect objects are turned off once _turnOffCooldown has passed
            // since the last use; with a positive cooldown they stay as the last use left them.
            if (UseCooldown <= 0 && Time.time > _lastTimeUsed + _turnOffCooldown) {
                foreach (GameObject o in ObjectsToEnableOnUse) {
                    if (o == null) {
                        continue;
                    }
                    o.SetActive(false);
                }
            }
            

            // Gliding is driven only while the player holds this object. A glide starts once the
            // player is airborne and not rising, such as at the top of a jump, and ends once the
            // player lands or the controller leaves the Gliding state.
            if (Action == ActionType.Glider && PlayerController.Instance.PickedUpObject == transform) {
                if(!_isGliding && PlayerController.Instance.MoveState == PlayerMoveState.InAir && PlayerController.Instance.Velocity.y <= 0) {
                    PlayerController.Instance.EnterGlide();
                    _isGliding = true;
                }
                else if(_isGliding) {
                    if(PlayerController.Instance.MoveState == PlayerMoveState.Grounded || PlayerController.Instance.ControllerState != PlayerControllerState.Gliding) {
                        EndGliding();
                    }
                }
            }
        }

        private void OnPickup(PickupInteractionEvent e) {
            switch (Action) {
                case ActionType.BalloonJump:
                    PlayerController.Instance.SetGravityModifier(BalloonJumpGravityPercent);
                    break;

            }
            // Holds off the first use for 0.5 s after pickup: at t = 10 with a 0.25 s cooldown,
            // _lastTimeUsed becomes 10.25 and DoUseAction refuses until t reaches 10.5.
            _lastTimeUsed = Time.time - UseCooldown + 0.5f;
            if (UseWhenPickedUp) {
                // Setting the last use to -UseCooldown makes the cooldown check compare against 0,
                // so the use runs at once.
                _lastTimeUsed = -UseCooldown;
                DoUseAction();
            }
        }

        private void OnDrop(PickupController.DroppedEvent e) {
            // Only the drop of this very object is handled.
            if (e.DropTarget.gameObject != gameObject) {
                return;
            }

            switch (Action) {
                case ActionType.BalloonJump:
                    PlayerController.Instance.ClearGravityModifier();
                    break;
                case ActionType.Glider:
                    EndGliding();
                    break;
            }

            // Dropping refills the uses, so a depleted item works again after being picked back
            // up.
            _usesLeft = UseCount;
        }

        private void OnUseItemEvent(UseItemEvent e) {
            // A forced use skips the cooldown and use-count checks and does not consume a use.
            DoUseAction(true);
        }

        private void OnUse(PickupController.UsedEvent e) {
            DoUseAction();
        }

        private void DoUseAction(bool force = false) {
            if(!force && (Time.time < _lastTimeUsed + UseCooldown || _usesLeft == 0) ) {
                return;
            }

            // Each Do method returns false only when its action could not run; a failure leaves
            // cooldown, sound, animation and use count untouched.
            bool success = true;
            switch (Action) {
                case ActionType.TailSwipe:
                    success = DoTailSwipe();
                    break;
                case ActionType.Vacuum:
                    success = DoVacuum();
                    break;
                case ActionType.BalloonJump:
                    success = DoBalloonJump();
                    break;
                case ActionType.SpawnCoins:
                    success = DoSpawnCoins(CoinsPerButtonPress);
                    break;
                case ActionType.SpawnProjectile:
                    success = DoSpawnProjectile();
                    break;
                case ActionType.SetObjectActive:
                    success = DoSetObjectActive();
                    break;
                case ActionType.Glider:
                    success = StartGliding();
                    break;
                case ActionType.Throw:
                    success = DoThrow();
                    break;
            }

            if (success) {
                // The sound plays before _spawnedObjects is cleared, so a coin spawn is heard at
                // each coin.
                PlayActionSound();
                foreach (GameObject o in ObjectsToEnableOnUse) {
                    if (o == null) {
                        continue;
                    }
                    // Toggling off then on restarts particle effects. With no cooldown and a
                    // repeat use inside _turnOffCooldown, the off step is skipped so running
                    // effects keep going.
                    if (UseCooldown > 0 || Time.time > _lastTimeUsed + _turnOffCooldown) {
                        o.SetActive(false);
                    }
                    o.SetActive(true);
                }
                _lastTimeUsed = Time.time;
                if (!string.IsNullOrEmpty(PlayerAnimStringOnUse)) {
                    PlayerController.Instance.VisualController.Animator.SetTrigger(PlayerAnimStringOnUse);
                }
                if(!force) {
                    _usesLeft--;
                }
            }

            // Clearing the coin list makes the next non-spawning action's sound play at this
            // object.
            _spawnedObjects = null;
        }

        bool DoThrow() {
            
            // The player must let go first; if the drop is refused, nothing is thrown and the use
            // does not count.
            if (!PlayerController.Instance.TryDropPickup(false, true)) {
                return false;
            }
            var rb = GetComponent<Rigidbody>();
            if (rb != null) {
                // The direction is the player's forward plus half a unit up, not normalized; with
                // a unit forward vector its length is about 1.118, so the launch speed is about
                // 16.8 rather than 15.
                var jumpDir = PlayerController.Instance.transform.forward + Vector3.up * 0.5f;

                var jumpVelocity = 15f;
                // A carried NPC is flagged as knocked back and thrown before it is launched.
                if(NPC != null) {
                    NPC.KnockedBack = true;
                    NPC.Thrown = true;
                }
                rb.velocity = jumpDir * jumpVelocity;

                // Turns the player to face the throw direction through the player's own event bus.
                var newRot = Quaternion.LookRotation(jumpDir);
                PlayerController.Instance.Events.SendEvent(new ForceDirectionChangeEvent(newRot));
            }
            // Reports success even without a Rigidbody, since the drop has already happened.
            return true;
        }

        void OnDestroy() {
            var c = GetComponent<Carryable>();
            if (c) {
                c.UnregisterCarryableAction(this);
            }
            // The rest runs only if this object is still the player's held item when destroyed.
            if (PlayerController.Instance == null || PlayerController.Instance.PickedUpObject == null || gameObject != PlayerController.Instance.PickedUpObject.gameObject) {
                return;
            }

            bool playSound = false;
            switch(Action) {
                case ActionType.BalloonJump:
                    PlayerController.Instance.ClearGravityModifier();

                    break;
                case ActionType.SpawnCoins:
                    // Pays out the accrued extra coins as a final burst; only this case plays the
                    // action sound.
                    playSound = DoSpawnCoins((int)_coinAmountAccrued);
                    break;
                case ActionType.Glider:
                    // EarlyExitGlide is called directly rather than through EndGliding, which
                    // could try to destroy this object again.
                    PlayerController.Instance.EarlyExitGlide();
                    _isGliding = false;
                    break;
            }
            if (playSound) {
                PlayActionSound();
            }
            _spawnedObjects = null;
        }

        private void PlayActionSound() {
            if (string.IsNullOrEmpty(ActionSound)) {
                return;
            }
            // After a coin spawn the sound is posted once at each spawned coin, otherwise once at
            // this object.
            if (_spawnedObjects != null) {
                for (int i = 0; i < _spawnedObjects.Count; i++) {
                    UnityEngine.Debug.LogError("Play sound: " + ActionSound + " at " + _spawnedObjects[i].transform.position);
                    PlayfulAudio.PostEventAt(ActionSound, _spawnedObjects[i].transform.position);
                }
            }
            else {
                PlayfulAudio.PostEventAt(ActionSound, transform.position);
            }
        }

        private bool DoTailSwipe() {
            var sphereHits = UnityEngine.Physics.OverlapSphere(transform.position, EffectRadius);
            var alreadyHit = new List<GameObject>();
            foreach (Collider c in sphereHits) {
                // An object with several colliders in the sphere is swiped only once, through the
                // first of them.
                if (alreadyHit.Contains(c.gameObject)) {
                    continue;
                }
                alreadyHit.Add(c.gameObject);

                Vector3 dir = new Vector3();
                var rb = c.gameObject.GetComponent<Rigidbody>();
                if (rb) {
                    // Horizontal push direction away from the item; objects without a Rigidbody
                    // get a zero direction.
                    dir = c.gameObject.transform.position - transform.position;
                    dir = Vector3.ProjectOnPlane(dir, Vector3.up);
                    dir.Normalize();
                }
                // The swipe is sent on the player's behalf, using the player's tail-swipe speeds.
                var ev = new SwipeInteractionEvent(PlayerController.Instance, c, 0, 2, dir, PlayerController.Instance.AttackController.TailSwipeSmashSpeed, PlayerController.Instance.AttackController.TailSwipeNoTargetSpeed, null, null, false);
                
                c.SendEvent(ev);
                // If the receiver leaves the event flagged IsSilent, the Rigidbody gets a direct
                // 20 unit velocity change.
                if (rb && ev.IsSilent) {
                    rb.AddForce(dir * 20, ForceMode.VelocityChange);
                }
            }

            return true;
        }

        private bool DoVacuum() {
            var sphereHits = UnityEngine.Physics.OverlapSphere(transform.position, EffectRadius);
            var alreadyHit = new List<GameObject>();
            foreach (Collider c in sphereHits) {
                if (alreadyHit.Contains(c.gameObject)) {
                    continue;
                }
                alreadyHit.Add(c.gameObject);

                Vector3 dir = new Vector3();
                var rb = c.gameObject.GetComponent<Rigidbody>();
                if (rb) {
                    // Kinematic bodies are skipped, and objects without a Rigidbody are left
                    // alone.
                    if (rb.isKinematic) {
                        continue;
                    }
                    dir = transform.position - c.gameObject.transform.position;
                    dir.Normalize();
                    // The impulse scales with frame time: at 60 fps it is about 0.83 per use.
                    rb.AddForce(dir * 50 * Time.deltaTime, ForceMode.Impulse);
                }                
            }
            return true;
        }

        private bool DoBalloonJump() {
            if (RequiresLanding && PlayerController.Instance.MoveState == PlayerMoveState.InAir) {
                return false;
            }
            // Blends forward and up linearly rather than by trigonometry: JumpAngle 60 gives
            // weights 0.333 and 0.667, which after normalizing is about 63.4 degrees of elevation,
            // then scaled to JumpSpeed.
            float anglePercent = JumpAngle / 90f;
            var jumpDir = PlayerController.Instance.transform.forward * (1 - anglePercent);
            jumpDir += Vector3.up * anglePercent;
            jumpDir.Normalize();
            jumpDir *= JumpSpeed;

            PlayerController.Instance.ForceJumpWithVelocity(jumpDir);
            return true;
        }

        private bool DoSpawnCoins(int coinAmount) {
            // Spawns coinAmount coins 1.5 units above the item and keeps the list for
            // PlayActionSound.
            _spawnedObjects = EffectUtil.ExplodePrefabFromArea(CoinExplosionPrefab, coinAmount, transform.position + Vector3.up * 1.5f, 0.1f, EffectRadius, true, 15, 2, gameObject);
            _coinAmountAccrued += ExtraCoinsOnExplosionPerButtonPress;
            return true;
        }

        private bool DoSpawnProjectile() {
            Spawner.Spawn();
            return true;
        }
        
        private bool DoSetObjectActive() {
            switch(SetActiveType) {
                case ObjectActiveType.Active:
                    ObjectToSetActive.SetActive(true);
                    break;
                case ObjectActiveType.Inactive:
                    ObjectToSetActive.SetActive(false);
                    break;
                case ObjectActiveType.Toggle:
                    bool currentlyActive = ObjectToSetActive.activeSelf;
                    ObjectToSetActive.SetActive(!currentlyActive);
                    break;
            }
            return true;
        }

        private bool StartGliding() {
            // When the player holds the item, the glide starts before the boost because
            // DoGliderJump needs the glide motor active; otherwise an NPCElement on this object
            // jumps, and without one the use fails.
            if (PlayerController.Instance.PickedUpObject == transform) {
                _isGliding = true;
                PlayerController.Instance.EnterGlide();
                DoGliderJump();
            }
            else {
                var npc = GetComponent<NPCElement>();
                if (npc) {
                    npc.Jump(GliderJumpHeight);
                }
                else {
                    return false;
                }
            }
            return true;
        }

        private void EndGliding() {
            PlayerController.Instance.EarlyExitGlide();
            _isGliding = false;
            if (DestroyOnGlideEnd) {
                // A SelfDestruct component, if found, is enabled to handle removal; otherwise the
                // object is destroyed at once.
                var box = HelperFunctions.FindComponent<SelfDestruct>(gameObject);
                if (box) {
                    box.enabled = true;
                }
                else {
                    Destroy(gameObject);
                }                
            }
        }

        private void DoGliderJump() {
            // The boost is skipped unless the active motor is a PlayerGlideMotor at this point.
            var glideMotor = PlayerController.Instance.ActiveMotor as PlayerGlideMotor;
            if (glideMotor != null) {
                glideMotor.GliderJump(GliderJumpHeight);
            }
        }

        /// <summary>
        /// Each value maps to one Do method in DoUseAction; Glider is also driven from Update.
        /// </summary>
        public enum ActionType {
            TailSwipe,
            Vacuum,
            BalloonJump,
            SpawnCoins,
            SpawnProjectile,
            SetObjectActive,
            Glider,
            Throw
        }

        public enum ObjectActiveType {
            Active,
            Inactive,
            Toggle
        }

        /// <summary>
        /// Shows EffectRadius in the editor for the actions that use it as a radius.
        /// </summary>
        void OnDrawGizmos() {
            if (!enabled) {
                return;
            }
            switch(Action) {
                case ActionType.TailSwipe:
                case ActionType.Vacuum:
                case ActionType.SpawnCoins:
                    Gizmos.color = Color.cyan;
                    Gizmos.DrawWireSphere(transform.position, EffectRadius);
                    Gizmos.color = Color.white;
                    break;
            }
        }
    }
}
