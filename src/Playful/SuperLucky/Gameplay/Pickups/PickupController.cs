/*
 * Lets the player carry one object at a time and later drop or throw it. PickUp detaches the
 * target, turns its colliders off, makes its rigidbody kinematic and parents it to a named bone,
 * or to this transform if the bone is not found. TryDrop checks the player's state and a cooldown,
 * then runs the release after a delay: Release restores physics, and the throw sets the final
 * velocity. Update copies this body's velocity each frame into _velocity, which both Release and
 * the throw use. It also keeps the held object pinned, forces an immediate drop when the
 * controller leaves Default or Gliding, and sends a DroppedEvent with a null target when the held
 * object vanishes without Release.
 */
using System.Collections;
using Playful.Core.Extensions;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Pickups
{
    public class PickupController : Element
    {
        /// <summary>
        /// Null when empty-handed. PickUp sets it, and only Release clears it.
        /// </summary>
        public Transform PickedUpObject { get; private set; }

        /// <summary>
        /// When true, Release clears every rigidbody constraint on the dropped object.
        /// </summary>
        public bool ReleaseContraintsOnDrop = true;

        /// <summary>
        /// Local upward offset, used only when the held object has no Attachment child.
        /// </summary>
        public float PickupHoverHeight;

        /// <summary>
        /// Degrees the throw is pitched up from the flattened facing, by rotating about
        /// Vector3.left. With 16 and speed 4 the local throw is about (0, 1.10, 3.85) before the
        /// player's velocity is added.
        /// </summary>
        public float ThrowAngle = 16;
        public float ThrowSpeed = 4;

        /// <summary>
        /// Child name searched under this transform on the first pickup. The result is cached in
        /// _hoverParentTransform.
        /// </summary>
        public string HoverParentBone = "Bone Attachpoint01";

        /// <summary>
        /// The held object's Attachment transform, or null, in which case Update attaches using the
        /// object's own transform.
        /// </summary>
        private Transform _pickedUpAnchor;
        /// <summary>
        /// Set from PickUp's result and cleared by Release. If PickedUpObject becomes null while
        /// this is still true, the object went away without Release, and Update sends the null
        /// DroppedEvent.
        /// </summary>
        private bool _hadPickedUpObject;
        private Transform _hoverParentTransform;

        /// <summary>
        /// Sampled from this rigidbody every frame, and stays zero if there is none.
        /// </summary>
        private Vector3 _velocity = Vector3.zero;
        private Rigidbody _rigidbody;

        /// <summary>
        /// With _releaseCooldown, a non-immediate drop is refused for 0.5 s after a pickup.
        /// </summary>
        private float _lastTimePickedUp;
        private float _releaseCooldown = .5f;

        /// <summary>
        /// Looked up lazily, and 0 is treated as not yet looked up.
        /// </summary>
        private static int _thrownLayer;

        public bool IsHolding(Transform t) => PickedUpObject != null && PickedUpObject == t;

        /// <summary>
        /// Sends a UsedEvent with the player's forward direction to the held object; receivers may
        /// call MarkAsUsed. Does nothing when empty-handed.
        /// </summary>
        public void UsePickup()
        {
            if (!PickedUpObject)
                return;

            var usedEvent = new UsedEvent(PickedUpObject, transform.forward);
            PickedUpObject.SendExplicitEvent(usedEvent);
            
            if (usedEvent.Used && !PickedUpObject)
            {
                return;
            }
        }

        /// <summary>
        /// Used starts false and can only become true through MarkAsUsed.
        /// </summary>
        public class UsedEvent : CoreEvent
        {
            public UsedEvent(Transform target, Vector3 forward)
            {
                UseTarget = target;
                Forward = forward;
            }

            public Transform UseTarget { get; private set; }

            public Vector3 Forward { get; private set; }
            public bool Used { get; private set; }

            public void MarkAsUsed()
            {
                Used = true;
            }
        }

        /// <summary>
        /// Returns true only when an object ends up held. It fails while in the air, when asked for
        /// the object already held, or while holding another object.
        /// </summary>
        public bool PickUp(Transform targetObject)
        {
            _pickedUpAnchor = null;

            if (PlayerController.Instance.MoveState == PlayerMoveState.InAir)
                return false;

            // Asking for the object already held is a no-op.
            if (PickedUpObject == targetObject)
                return false;
            
            // The drop is requested with no velocity. It completes after a delay, so the new
            // object is not taken until the old one has been released.
            if (PickedUpObject != null)
            {
                TryDrop(false);
                return false;
            }
            
            PickedUpObject = targetObject;
            if (PickedUpObject != null)
            {
                // Unparented first, so its previous hierarchy no longer moves it.
                PickedUpObject.transform.parent = null;
                
                // Colliders stay off while the object is carried, and Release turns them back on.
                HelperFunctions.ToggleAllColliders(PickedUpObject, false, true, true);
                
                // Kinematic while carried. Release and the delayed throw make it non-kinematic
                // again.
                if (PickedUpObject.GetComponent<Rigidbody>() != null)
                    PickedUpObject.GetComponent<Rigidbody>().isKinematic = true;

                if (_hoverParentTransform == null)
                    _hoverParentTransform = HelperFunctions.FindChildObject(transform, HoverParentBone);
                var attachTarget = _hoverParentTransform;
                if (attachTarget == null)
                    attachTarget = transform;

                // An Attachment child does its own attaching and becomes the anchor Update uses;
                // otherwise the object is parented directly and lifted by PickupHoverHeight.
                var attachment = PickedUpObject.FindComponentInChildren<Attachment>();
                if (attachment != null)
                {
                    _pickedUpAnchor = attachment.transform;
                    attachment.Attach(attachTarget);
                }
                else
                {
                    PickedUpObject.transform.parent = attachTarget;
                    PickedUpObject.transform.localPosition = Vector3.up * PickupHoverHeight;
                }                

                EffectUtil.PlayEffect(this, "Vox_Pickup", true);

                PickedUpObject.SendEvent(new PickupInteractionEvent(this));
                                
                PlayerController.Instance.VisualController.SetAnimTrigger("Pickup");
                
                // The player's position is locked for 0.25 s during the pickup.
                PlayerController.Instance.AddPositionLock(this);
                
                HelperFunctions.DelayAction(this, () =>
                {
                    PlayerController.Instance.RemovePositionLock(this);
                }, .25f);

                // Carryable may be null here and is passed on as is.
                var carryable = PickedUpObject.GetComponent<Carryable>();
                PlayerController.Instance.SetActiveCarryable(carryable);
                // Starts the release cooldown that TryDrop checks.
                _lastTimePickedUp = Time.time;
            }

            return _hadPickedUpObject = PickedUpObject != null;
        }

        /// <summary>
        /// Restores physics on the held object and clears PickedUpObject. With setVelocity it
        /// receives the player's sampled velocity. It is called only from the delayed action in
        /// TryDrop.
        /// </summary>
        private void Release(bool setVelocity = true)
        {
            _hadPickedUpObject = false;

            PlayerController.Instance.ReleaseActiveCarryable();
            
            if (PickedUpObject != null)
            {
                PickedUpObject.transform.parent = null;
                HelperFunctions.ToggleAllColliders(PickedUpObject, true);
                if (PickedUpObject.GetComponent<Rigidbody>() != null)
                {
                    PickedUpObject.GetComponent<Rigidbody>().isKinematic = false;

                    if (setVelocity)
                        PickedUpObject.GetComponent<Rigidbody>().velocity = _velocity;

                    if (ReleaseContraintsOnDrop)
                        PickedUpObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
                }
            }

            PickedUpObject = null;
        }

        /// <summary>
        /// Returns true when a release has been scheduled; the object is let go after 0.25 s, or
        /// with no delay when immediateDrop is set. immediateDrop skips the state checks, the
        /// cooldown, the position lock and the drop animation. The delayed action rechecks the
        /// cooldown, so a true result does not by itself mean the object was released.
        /// </summary>
        public bool TryDrop(bool setVelocity = true, bool behind = false, bool immediateDrop = false)
        {
            if (PickedUpObject == null) 
                return false;

            var carryable = PickedUpObject.GetComponent<Carryable>();
            // An object without a Carryable always counts as droppable.
            var carryableHasRealtimePickupRequirements = !carryable || carryable.CanBeDroppedByPlayer;          
            
            var conditionsMet = carryableHasRealtimePickupRequirements
                                && PlayerController.Instance.VisualController.CurrentMovementType == PlayerVisualController.MovementType.HasPickup 
                                && PlayerController.Instance.JumpType == PlayerJumpType.None
                                && PlayerController.Instance.MoveState == PlayerMoveState.Grounded
                                && PlayerController.Instance.ControllerState == PlayerControllerState.Default
                                && PlayerController.Instance.ActionState == PlayerActionState.None
                ;
            
            if (!conditionsMet && !immediateDrop)
                return false;


            // Example: picked up at t = 10.0, so any non-immediate drop before t = 10.5 is refused
            // here.
            if (Time.time < _lastTimePickedUp + _releaseCooldown && !immediateDrop)
                return false;

            if (!immediateDrop)
            {
                PlayerController.Instance.AddPositionLock(this);
                PlayerController.Instance.VisualController.SetAnimTrigger("DropPickup");
            }

            HelperFunctions.DelayAction(this, () =>
                {
                    // Prevent rapid character collider blocking-based release.
                    if (Time.time < _lastTimePickedUp + _releaseCooldown && !immediateDrop)
                        return;
                    
                    // Captured before Release sets PickedUpObject to null.
                    var releasedObject = PickedUpObject;

                    PlayerController.Instance.Input.ConsumeJumpButton();
                    // Removes the lock added above. For an immediate drop no lock was added, but
                    // the call is still made.
                    PlayerController.Instance.RemovePositionLock(this);
                    Release(setVelocity);
                    
                    // Stops here if nothing was held by the time the delay ran out.
                    if (!releasedObject)
                        return;
                    
                    var releaseEvent = new DroppedEvent(releasedObject, _velocity);
                    releasedObject.SendExplicitEvent(releaseEvent);
                    Events.SendEvent(releaseEvent);

                    // Moves the object 1.5 units behind the player's facing, or 0.5 units ahead of
                    // it, from its current position.
                    if (behind)
                    {
                        Vector3 forward = transform.forward * -1.5f;
                        releasedObject.transform.position = releasedObject.transform.position + forward;
                    }
                    else
                    {
                        Vector3 forward = transform.forward * .5f;
                        releasedObject.transform.position = releasedObject.transform.position + forward;
                    }

                    var releasedRigidbody = releasedObject.GetComponent<Rigidbody>();                    
                    
                    releasedObject.transform.parent = null;
                    if (releasedRigidbody != null)
                    {
                        releasedObject.GetComponent<Rigidbody>().isKinematic = false;
                    }

                    // The vertical part is zeroed so the throw direction follows only the player's
                    // heading.
                    var flattenedThrow = transform.forward;
                    flattenedThrow.y = 0;

                    var rot = Quaternion.LookRotation(flattenedThrow) *
                              Quaternion.AngleAxis(ThrowAngle, Vector3.left);

                    // The velocity is the pitched throw plus the player's sampled velocity.
                    // ThrownEvent.Velocity is a writable field, so receivers can change it before
                    // it is applied below.
                    var throwEvent = new ThrownEvent(transform, releasedObject, rot * Vector3.forward * ThrowSpeed + _velocity);
                    releasedObject.SendExplicitEvent(throwEvent);
                    
                    // Throws can be rejected by the target interaction or the thrown.
                    var throwInteraction = new ThrowInteractionEvent(this, throwEvent.Velocity);
                    releasedObject.SendEvent(throwInteraction);
                    // If the rigidbody is kinematic or the interaction is neither silent nor
                    // accepted, the object keeps the velocity Release gave it.
                    if (releasedRigidbody != null && !releasedRigidbody.isKinematic && throwInteraction.IsSilentOrAccepted)
                        releasedRigidbody.velocity = throwEvent.Velocity;

                    if (_thrownLayer == 0)
                        _thrownLayer = LayerMask.NameToLayer("NoPhysics");
                    
                    // The object sits on the NoPhysics layer for 0.05 s.
                    TemporaryLayerToggle.ApplyToObject(releasedObject.gameObject, _thrownLayer, 0.05f);
                    EffectUtil.PlayEffect(releasedObject, "Small Puff", false, false);
    
                    var releasedTransform = releasedObject;
                    StaticCoroutine.Do(IgnoreCollisionRoutine(releasedTransform));

                },
                immediateDrop ? 0 : .25f);
            return true;
        }

        /// <summary>
        /// The carryable's next-pickup delay is applied even when TryDrop then refuses the drop.
        /// </summary>
        public void DropAndDelayNextPickupTime()
        {
            if (PickedUpObject != null)
            {
                var carryable = PickedUpObject.GetComponent<Carryable>();
                if (carryable != null)
                    carryable.DelayNextPickupTime();
            }
            
            TryDrop();
            
        }

        /// <summary>
        /// DropTarget is null when Update sends this for an object that vanished.
        /// </summary>
        public class DroppedEvent : CoreEvent
        {            
            public DroppedEvent(Transform dropTarget, Vector3 velocity)
            {
                DropTarget = dropTarget;
                Velocity = velocity;
            }

            public Transform DropTarget { get; private set; }
            public Vector3 Velocity { get; private set; }
        }

        /// <summary>
        /// Velocity is a public field that receivers of the event may overwrite.
        /// </summary>
        public class ThrownEvent : CoreEvent
        {
            public Vector3 Velocity;
            
            public ThrownEvent(Transform thrower, Transform throwTarget, Vector3 velocity)
            {
                Thrower = thrower;
                ThrowTarget = throwTarget;
                Velocity = velocity;
            }

            public Transform Thrower { get; private set; }
            public Transform ThrowTarget { get; private set; }
        }
        
        void Start()
        {
            _rigidbody = GetComponent<Rigidbody>();
        }

        // Update is called once per frame
        void Update()
        {
            if (_rigidbody != null)
            {
                _velocity = _rigidbody.velocity;
            }

            // The object is re-attached every frame, but only when the hover bone was found.
            if (PickedUpObject != null && _hoverParentTransform != null)
            {
                // Click movement holota hack
                Attachment.Attach(PickedUpObject, _pickedUpAnchor ?? PickedUpObject.transform, _hoverParentTransform);
            }
            
            // An immediate drop with velocity, which ignores the state and cooldown checks.
            if (PickedUpObject != null && PlayerController.Instance.ControllerState != PlayerControllerState.Default && PlayerController.Instance.ControllerState != PlayerControllerState.Gliding)
                TryDrop(true, false, true);

            // While burrowing, the object is attached to this transform instead of the bone.
            if (PickedUpObject != null && PlayerController.Instance.ControllerState == PlayerControllerState.Burrowing)
            {
                Attachment.Attach(PickedUpObject, _pickedUpAnchor ?? PickedUpObject.transform, transform);

            }

            // The object vanished without Release, so the flag is cleared and listeners get a drop
            // with no target.
            if (PickedUpObject == null && _hadPickedUpObject)
            {
                _hadPickedUpObject = false;
                
                Events.SendEvent(new DroppedEvent(null, _velocity));
            }
        }

        /// <summary>
        /// Stops collisions between the player and the dropped object for 0.25 s. If the object has
        /// been destroyed by then, collisions are not restored.
        /// </summary>
        IEnumerator IgnoreCollisionRoutine(Transform other)
        {
            HelperFunctions.ToggleIgnoreCollision(transform, other, true);
            yield return new WaitForSeconds(.25f);
            if (other == null)
                yield break;
            HelperFunctions.ToggleIgnoreCollision(transform, other, false);
        }
    }
}
