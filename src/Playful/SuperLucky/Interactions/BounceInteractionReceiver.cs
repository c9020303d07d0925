/*
 * Reacts to swipes, bounce events and collisions with a burrowing player by making this object's
 * Rigidbody dynamic and launching it. Where it can, it launches along a ballistic arc toward a
 * point of interest inside a cone ahead; otherwise it flies off along the bounce direction. Start
 * registers the swipe, throw, pickup and collision handlers and reads the gravity scale that every
 * launch calculation uses. DoBounce records swipe state (_wasSwiped, _swipeSourceObject).
 * OnInteractionEvent reads that state and, when an NPC bounces the object back, calls
 * DoBounceReturn to drop it near the swiper. OnThrow stores a non-player thrower that DoBounce
 * aims at instead of searching, and every bounce event clears it.
 */
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Physics;
using System;
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    public class BounceInteractionReceiver : InteractionReceiver<BounceInteractionEvent>
    {
        /// <summary>
        /// Per-axis bound of the random spin given on each DoBounce launch; each component is drawn
        /// between minus and plus this value.
        /// </summary>
        public float BounceAngularVelocity = 5.0f;
        /// <summary>
        /// When false, OnSwipe ignores swipes, so only bounce events and collisions with a
        /// burrowing player move the body.
        /// </summary>
        public bool BouncesOnSwipe = true;

        /// <summary>
        /// When false, a kinematic body turns every interaction into a no-op, because
        /// GetAndMakeBodyDynamicForInteraction returns null for it.
        /// </summary>
        public bool BecomeDynamicOnInteract = false;

        /// <summary>
        /// Minimum seconds between DoBounce launches, measured from _lastBounceTime. With 0.5 and a
        /// last bounce at 10.0, calls before 10.5 are ignored. Bounce events handled by
        /// OnInteractionEvent are not throttled.
        /// </summary>
        [SerializeField]
        private float _bounceCooldown = 0.5f;

		/// <summary>
		/// Speed cap passed to every ballistic launch calculation in this class.
		/// </summary>
		public const float MaxBounceSpeed = 100.0f;

		public const float MaxBounceFudgeDistance = 22.5f;
		/// <summary>
		/// Used as both the search radius and the distance at which the cone reaches its far angle,
		/// in every target search here.
		/// </summary>
		public const float MaxSwipeFudgeDistance = 22.5f;
		public const float BounceFudgeLandDistance = 1.0f;
		/// <summary>
		/// Cone half-angles in degrees; the allowed angle goes from the up-close value at zero
		/// distance to the far-away value at farDistance and beyond.
		/// </summary>
		public const float MaxFudgeAngleFarAway = 25.0f;
		public const float MaxFudgeAngleUpClose = 60.0f;
		/// <summary>
		/// A targetless DoBounce aims at a point this far along the bounce direction and
		/// DefaultFlyAwayHeight (plus _upFudgeTargetless) above the body.
		/// </summary>
		public const float DefaultFlyAwayDistance = 10.0f;
		public const float DefaultFlyAwayHeight = 2.0f;
		/// <summary>
		/// Wider cones used only by the second pass of FindFudgeTargetTwoPhase.
		/// </summary>
		public const float MaxFudgeAngleFarAwaySecondary = 45.0f;
		public const float MaxFudgeAngleUpCloseSecondary = 90.0f;

        /// <summary>
        /// BounceTowards uses this angle and speed for targetless throws; ThrowBounceSpeed is also
        /// its default speed toward a target.
        /// </summary>
        public const float ThrowBounceAngle = 60.0f;
        public const float ThrowBounceSpeed = 15.0f;
        public const float MinThrowBounceSpeed = 8.0f;

        /// <summary>
        /// Angular drag set on the body on each DoBounce launch.
        /// </summary>
        public float AngularDragAmount = 0.0f;

        /// <summary>
        /// Passes a candidate filter and a cone test to PointOfInterest.CalculateNearest and
        /// returns the GameObject of the point it yields, or null. A zero direction returns null
        /// before any search. The result is the point's own GameObject, while filters judge the
        /// Rigidbody's GameObject found upward from it.
        /// </summary>
        public static GameObject FindFudgeTarget(Vector3 nearPosition, Vector3 nearDirection, float closeCone, float farCone, float farDistance, float maxFudgeDistance, SwipeInteractionEvent swipe = null, Func<GameObject, bool> filter = null, bool ignoreShinyPOIs = false)
        {
            if (nearDirection.sqrMagnitude == 0)
            {
                return null;
            }

            // A candidate is rejected if this swipe already targeted the point or its body, if it
            // is shiny while shiny points are excluded, if it has no Rigidbody, if the caller's
            // filter refuses the body, if it is a dead NPC or one that can't be a bounce target,
            // or if it is the player.
            var poi = PointOfInterest.CalculateNearest(nearPosition, nearDirection, maxFudgeDistance, false, (PointOfInterest filterPOI) =>
            {
                if (swipe != null && swipe.HasTargeted(filterPOI.gameObject))
                {
                    return false;
                }

                if (ignoreShinyPOIs && filterPOI.Type == PointOfInterestType.Shiny)
                {
                    return false;
                }

                var body = filterPOI.FindComponentUpwards<Rigidbody>();
                if (body == null)
                {
                    return false;
                }

                if (filter != null && !filter(body.gameObject))
                {
                    return false;
                }

                if (swipe != null && swipe.HasTargeted(body.gameObject))
                {
                    return false;
                }

                var npc = body.GetComponent<NPCElement>();
                if (npc != null)
                {
                    if (!npc.IsAlive || !npc.CanBeBounceTarget)
                    {
                        return false;
                    }
                }

                if (body.GetComponent<PlayerController>())
                {
                    return false;
                }

                return true;
            }, (Vector3 forward, Vector3 pointOffset) =>
            {
                // The allowed angle shrinks with distance, e.g. with 60/25 and farDistance 22.5:
                // an offset of 11.25 gives 50%, so a point must lie within 42.5 degrees; an offset
                // of 30 is clamped to 100%, so 25 degrees.
                var distancePercent = Mathf.Min(pointOffset.magnitude, farDistance) / farDistance;
                return Vector3.Angle(forward, pointOffset) < Mathf.Lerp(closeCone, farCone, distancePercent);
            });

            if (poi != null)
            {
                return poi.gameObject;
            }

            return null;
        }

        /// <summary>
        /// Uses the primary cone angles, with MaxSwipeFudgeDistance as the cone distance and no
        /// swipe exclusion.
        /// </summary>
        public static GameObject FindFudgeTarget(Vector3 nearPosition, Vector3 nearDirection, float maxFudgeDistance, Func<GameObject, bool> filter = null, bool ignoreShinyPOIs = false)
        {
            return FindFudgeTarget(nearPosition, nearDirection, MaxFudgeAngleUpClose, MaxFudgeAngleFarAway, MaxSwipeFudgeDistance, maxFudgeDistance, null, filter, ignoreShinyPOIs);
        }

        /// <summary>
        /// Returns the body ready to launch, or null when there is none or it is kinematic and
        /// BecomeDynamicOnInteract is off; callers treat null as "do nothing". Nothing here sets
        /// isKinematic back.
        /// </summary>
        private Rigidbody GetAndMakeBodyDynamicForInteraction()
        {
            var rb = GetComponent<Rigidbody>();

            if (rb == null)
            {
                return null;
            }

            if (rb.isKinematic && !BecomeDynamicOnInteract)
            {
                return null;
            }

            rb.isKinematic = false;

            return rb;
        }

        /// <summary>
        /// Launches the body horizontally along direction. If a target is found ahead, the body
        /// follows an arc to it at minSpeed, or at ThrowBounceSpeed when minSpeed is 0. If not, and
        /// onlyBounceIfWeHaveTarget is false, it is thrown 60 degrees up at ThrowBounceSpeed.
        /// Returns whether a velocity was set, so OnInteractionEvent can fall back to the raw
        /// force.
        /// </summary>
        private bool BounceTowards(Vector3 direction, GameObject toIgnore = null, bool onlyBounceIfWeHaveTarget = false, float minSpeed = 0.0f)
        {
            var rb = GetAndMakeBodyDynamicForInteraction();
            if (rb == null)
            {
                return false;
            }

            // Dropping y keeps targeting horizontal; a purely vertical direction becomes zero
            // here, so FindFudgeTarget returns null.
            var normalizedDirection = direction;
            normalizedDirection.y = 0;
            normalizedDirection.Normalize();

            // Excludes toIgnore (the bounce event's source), and the previous bounce source unless
            // it is an NPC, so the body is not aimed straight back at a non-NPC it just left.
            Func<GameObject, bool> filter = (go) =>
            {
                if (go == toIgnore)
                {
                    return false;
                }

                if (go == _lastBounceSource &&
                    _lastBounceSource.GetComponent<NPCElement>() == null)
                {
                    return false;
                }

                return true;
            };

            // The search starts one unit ahead of the body along the flattened direction.
            var worldPosition = transform.position + normalizedDirection * 1.0f;
            var bestObject = FindFudgeTarget(worldPosition, normalizedDirection, MaxSwipeFudgeDistance, filter);

            // The 0.1-unit lift happens before the launch velocity is computed, so arcs start from
            // the raised position.
            transform.position += Vector3.up * 0.1f;
            if (bestObject != null)
            {
                normalizedDirection = bestObject.transform.position - transform.position;
                normalizedDirection.y = 0;

                // Gravity is scaled by _gravityPercent from Start.
                var launchVelocity = Ballistics.CalculateLaunchVelocity(transform.position, bestObject.transform.position, -Physics.gravity.y * _gravityPercent, (minSpeed > 0) ? minSpeed : ThrowBounceSpeed, MaxBounceSpeed, onlyUseIfValid: true);
                Fudge.MomentumDirection = launchVelocity;
                rb.velocity = launchVelocity;
                return true;
            }
            else
            {
                if (!onlyBounceIfWeHaveTarget)
                {
                    // Rotating forward about Vector3.left tilts it ThrowBounceAngle upward; the
                    // LookRotation then turns it to face the flat direction.
                    var throwDirection = Quaternion.LookRotation(normalizedDirection) * Quaternion.AngleAxis(ThrowBounceAngle, Vector3.left) * Vector3.forward;

                    rb.velocity = throwDirection * ThrowBounceSpeed;
                    Fudge.MomentumDirection = throwDirection;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends the body back toward the player who swiped it, after an NPC it was aimed at
        /// bounces it. It needs _swipeSourceObject from an earlier swipe in DoBounce. Launch speed
        /// is the event force magnitude times the weight-class scalar.
        /// </summary>
        private void DoBounceReturn(BounceInteractionEvent e)
        {
            Rigidbody rb = GetAndMakeBodyDynamicForInteraction();
            if (rb == null)
            {
                return;
            }

            var scalar = WeightClassHelpers.GetWeightScalar(WeightClass.Get(this, WeightClass.Value.Medium));
            var playerVelocity = _swipeSourceObject.GetComponent<PlayerController>().Velocity;
            playerVelocity.y = 0;

            var diff = _swipeSourceObject.transform.position - e.SourceObject.transform.position;
            diff.Normalize();

            // The landing point lies BounceReturnDecimal of the way from the NPC toward the
            // swiper: with 0.05 and 10 units between them, it is 0.5 units from the NPC.
            _bounceReturnPosition = e.SourceObject.transform.position + diff * BounceReturnDecimal * Vector3.Distance(e.SourceObject.transform.position, _swipeSourceObject.transform.position);

            var start = _bounceReturnPosition;
            start.y += 0.5f;

            // A 20-unit ray cast down from 0.5 above the point snaps it to the surface below; on a
            // miss the unsnapped point is kept.
            var hit = Physics.Raycast(start, -Vector3.up, out var hitInfo, 20f);
            if(hit) 
            {
                _bounceReturnPosition = hitInfo.point;
            }

            rb.velocity = Playful.Unity.Physics.Ballistics.CalculateLaunchVelocity(this.transform.position, _bounceReturnPosition, -Physics.gravity.y * _gravityPercent, (e.Force.magnitude) * scalar, MaxBounceSpeed, true);
            // For an NPC source, the landing marker is replaced (if enabled) and the swipe state
            // is cleared, so the next bounce event takes the normal path instead of another
            // return.
            if (e.SourceObject != null && e.SourceObject.GetComponent<NPCElement>())
            {
                if(_bounceEffect)
                {
                    Destroy(_bounceEffect);
                }

                if (ShowBounceReturnLandingZone)
                {
                    _bounceEffect = Effect.PlayUnattached("BallBounceLinkedSetup", _bounceReturnPosition, Quaternion.LookRotation(Vector3.forward));
                }

                _wasSwiped = false;
                _hadTargetWhenSwiped = false;
            }

            return;
        }

        /// <summary>
        /// Lets a burrowing player's collision bounce this object (see
        /// OnCollisionInteractionEvent).
        /// </summary>
        [SerializeField]
        private bool _bounceOnBurrowCollision;
        /// <summary>
        /// The marker spawned at the return point is destroyed by the next bounce, pickup or
        /// return.
        /// </summary>
        public bool ShowBounceReturnLandingZone = false;
        /// <summary>
        /// Fraction of the NPC-to-swiper distance at which a returned body lands.
        /// </summary>
        public float BounceReturnDecimal = 0.05f;

        /// <summary>
        /// Used only in DoBounce's targeted arc, as extra height added to the target position.
        /// </summary>
        [SerializeField]
        [Tooltip("How much to fudge in y-positive direction when we have a target")]
        private float _upFudgeTarget;

        [SerializeField]
        [Tooltip("How much to fudge in y-positive direction when we don't have a target")]
        private float _upFudgeTargetless;

        [SerializeField]
        [Tooltip("Should we maintain our XZ velocity on bounce?")]
        private bool _maintainXzVelocityOnBounce;

        /// <summary>
        /// Applied to both passes of FindFudgeTargetTwoPhase; BounceTowards searches never exclude
        /// shiny points.
        /// </summary>
        [SerializeField]
        [Tooltip("Should we ignore targeting shiny points of interest?")]
        private bool _ignoreShinyPointsOfInterest;

        private float _lastBounceTime;

        /// <summary>
        /// DoBounce sets _wasSwiped on every launch, and OnInteractionEvent reads it to choose a
        /// bounce return. DoBounceReturn clears it together with _hadTargetWhenSwiped.
        /// </summary>
        private bool _wasSwiped;
        private bool _hadTargetWhenSwiped;
        private Vector3 _bounceReturnPosition;
        private GameObject _swipeSourceObject;
        private GameObject _bounceEffect;

        /// <summary>
        /// Set by a non-player throw. While its object is active, DoBounce aims at it instead of
        /// searching. Player throws and every bounce event clear it.
        /// </summary>
        private Component _nonPlayerSource;
		/// <summary>
		/// Taken from the latest bounce event that had a source object. It is excluded as a target
		/// unless it is an NPC, and its component is the source of the targetless-bounce
		/// notification.
		/// </summary>
		private GameObject _lastBounceSource;
		private Component _lastBounceComponent;

        private GravityModifier _gravityModifier;
        /// <summary>
        /// Scales gravity in every ballistic calculation; it stays 1 without a GravityModifier.
        /// </summary>
        private float _gravityPercent = 1f;

		private MomentumFudge _fudge;

        /// <summary>
        /// When set, a player-driven DoBounce that finds a target triggers the player's positive
        /// hit feedback.
        /// </summary>
        [SerializeField]
        private bool _shouldDoHitFeedback = false;

		/// <summary>
		/// Obtained through EnsureComponent on first use; Start also fills _fudge, so the lazy path
		/// only matters for use before Start.
		/// </summary>
		public MomentumFudge Fudge
		{
			get
			{
				if (_fudge == null)
				{
					_fudge = this.EnsureComponent<MomentumFudge>();
				}

				return _fudge;
			}
		}


        /// <summary>
        /// Bounces along the collision normal only when enabled and the colliding player is
        /// burrowing; the collision event is the one DoBounce accepts.
        /// </summary>
        private void OnCollisionInteractionEvent(CollisionInteractionEvent e)
        {
            if (!_bounceOnBurrowCollision)
            {
                return;
            }

            if (e.Player == null ||
                !e.Player.IsBurrowing)
            {
                return;
            }

            DoBounce(e.Normal, e.SourceComponent, e);
        }

        /// <summary>
        /// Main launch for swipes and collisions with a burrowing player. Steps in order: cooldown
        /// check and stamp, skip a motor-invulnerable NPC, clear the landing marker, get a dynamic
        /// body, accept the event, record swipe state, pick a target, launch, then ignore
        /// collisions with the source for 0.15 s. The stamp comes before the later early returns,
        /// so a rejected attempt still starts a cooldown.
        /// </summary>
        private void DoBounce(Vector3 direction, Component sourceComponent, InteractionEvent interactionEvent, SwipeInteractionEvent swipe = null)
        {
            if (Time.time < _lastBounceTime + _bounceCooldown)
            {
                return;
            }
            _lastBounceTime = Time.time;

            var wasSwiped = swipe != null;
            GameObject bestObject = null;

            var npc = GetComponent<NPCElement>();
            if (npc != null &&
                npc.IsMotorInvulnerable())
            {
                return;
            }

            if (_bounceEffect)
            {
                Destroy(_bounceEffect);
            }

            Rigidbody rb = GetAndMakeBodyDynamicForInteraction();
            if (rb == null)
            {
                return;
            }

            interactionEvent.Accept();

            _wasSwiped = wasSwiped;
            if (wasSwiped)
            {
                _swipeSourceObject = sourceComponent.gameObject;
            }

            var fudge = this.EnsureComponent<MomentumFudge>();

            // Rejects the last bounce source unless it is an NPC.
            Func<GameObject, bool> filter = (go) =>
            {
                return (go != _lastBounceSource || go.GetComponent<NPCElement>() != null);
            };

            if (_nonPlayerSource != null &&
                _nonPlayerSource.gameObject.activeInHierarchy)
            {
                bestObject = _nonPlayerSource.gameObject;
            }
            else
            {
                bestObject = FindFudgeTargetTwoPhase(transform.position, direction, swipe, filter);
            }

            // A downward direction that found nothing is retried flattened, so a swipe angled into
            // the ground can still find targets level with the body.
            if (bestObject == null && direction.y < 0)
            {
                var newDirection = direction;
                newDirection.y = 0;
                newDirection.Normalize();
                bestObject = FindFudgeTargetTwoPhase(transform.position, newDirection, swipe, filter);
            }

            if (bestObject != null)
            {
                var position = rb.position;
                position.y += 0.1f;
                rb.position = position;

                // The targeted speed argument is the swipe's SmashSpeed, or 5 for collisions with
                // a burrowing player.
                var swipeSpeed = (wasSwiped) ? swipe.SmashSpeed : 5.0f;
                var velocity = Ballistics.CalculateLaunchVelocity(this.transform.position, bestObject.transform.position + Vector3.up * _upFudgeTarget, -Physics.gravity.y * _gravityPercent, swipeSpeed, MaxBounceSpeed);
                fudge.MomentumDirection = velocity;
                rb.velocity = velocity;
                // Random spin on every axis within plus or minus BounceAngularVelocity.
                rb.angularVelocity = new Vector3(UnityEngine.Random.Range(-BounceAngularVelocity, BounceAngularVelocity), UnityEngine.Random.Range(-BounceAngularVelocity, BounceAngularVelocity), UnityEngine.Random.Range(-BounceAngularVelocity, BounceAngularVelocity));
                rb.angularDrag = AngularDragAmount;

                if (interactionEvent.Player != null &&
                    _shouldDoHitFeedback)
                {
                    interactionEvent.Player.AttackController.DoPositiveHitFeedback(this.gameObject);
                }

                var npcElement = GetComponent<NPCElement>();
                if (npcElement != null &&
                    npcElement.IsAlive)
                {
                    _hadTargetWhenSwiped = true;
                }

                // Marking the target makes other searches for this swipe reject it; this is
                // skipped when this object is a dead NPC.
                if (wasSwiped)
                {
                    if (npcElement == null ||
                        npcElement.IsAlive)
                    {
                        swipe.MarkAsTargeted(bestObject);
                    }
                }
            }
            else
            {
                var position = rb.position;
                position.y += 0.1f;
                rb.position = position;

                // Targetless launches use the swipe's SmashSpeed, or 35. With direction (1,0,0)
                // the aim point is 10 ahead and 2 plus _upFudgeTargetless up.
                var swipeSpeed = (wasSwiped) ? swipe.SmashSpeed : 35f;
                fudge.MomentumDirection = direction;

                // The notified force is a third of the swipe's TargetlessSpeed, or 5 for non-swipe
                // bounces.
                var finalSpeed = (wasSwiped) ? swipe.TargetlessSpeed / 3.0f : 5f;
                // Notifies listeners of a targetless bounce, using the last bounce source as the
                // event source. A swiped NPC is not told: the swipe was its hit.
                BounceInteractionEvent bounceEvent = new BounceInteractionEvent(_lastBounceComponent, direction * finalSpeed, true);
				if (!wasSwiped || npc == null)
					Events.SendEvent(bounceEvent);

				var velocity = Ballistics.CalculateLaunchVelocity(transform.position, transform.position + direction * DefaultFlyAwayDistance + Vector3.up * DefaultFlyAwayHeight + Vector3.up * _upFudgeTargetless, -Physics.gravity.y * _gravityPercent, swipeSpeed, MaxBounceSpeed);
                fudge.MomentumDirection = velocity;
                rb.velocity = velocity;
                rb.angularVelocity = new Vector3(UnityEngine.Random.Range(-BounceAngularVelocity, BounceAngularVelocity), UnityEngine.Random.Range(-BounceAngularVelocity, BounceAngularVelocity), UnityEngine.Random.Range(-BounceAngularVelocity, BounceAngularVelocity));
                rb.angularDrag = AngularDragAmount;
            }

            // Collisions between this body and the source are ignored for 0.15 s so the body can
            // leave the source. The delayed restore runs only if both objects still exist.
            HelperFunctions.ToggleIgnoreCollision(transform, sourceComponent.transform, true);

            StaticCoroutine.Do(() =>
            {
                if (this != null && sourceComponent != null)
                {
                    HelperFunctions.ToggleIgnoreCollision(transform, sourceComponent.transform, false);
                }
            }, 0.15f);
        }

        /// <summary>
        /// Handles an incoming bounce event. A pending swipe whose last source is an NPC returns
        /// the body to the swiper. OverrideHorizontalVelocity tries a targeted bounce along the
        /// normal and falls back to force times scalar. _maintainXzVelocityOnBounce adds the force
        /// to the current velocity. Otherwise a sideways normal bounces toward a target, and a
        /// near-vertical one arcs toward the source's horizontal position.
        /// </summary>
        public override void OnInteractionEvent(BounceInteractionEvent e)
        {
            _nonPlayerSource = null;

            if (e.SourceObject != null)
            {
                _lastBounceSource = e.SourceObject;
                _lastBounceComponent = e.SourceComponent;
            }

            Rigidbody rb = GetAndMakeBodyDynamicForInteraction();
            if (rb == null)
            {
                return;
            }

            e.Accept();

            var normal = e.Normal;
            normal.y = 0;

            // The weight-class scalar is fetched with Medium passed as the fallback class.
            var scalar = WeightClassHelpers.GetWeightScalar(WeightClass.Get(this, WeightClass.Value.Medium));

            if (_wasSwiped && _lastBounceSource != null && _lastBounceSource.GetComponent<NPCElement>())
            {
                DoBounceReturn(e);
            }
            else
            {
                if (_bounceEffect)
                {
                    Destroy(_bounceEffect);
                }

                if (e.OverrideHorizontalVelocity)
                {
                    if (!BounceTowards(e.Normal, e.SourceObject, true))
                    {
                        rb.velocity = e.Force * scalar;
                        Fudge.MomentumDirection = e.Normal;
                    }
                }
                else if (_maintainXzVelocityOnBounce)
                {
                    rb.velocity += e.Force;
                }
                else
                {
                    // A dot product above 0.95 means the normal is within about 18 degrees of
                    // straight up.
                    var lookingUp = Vector3.Dot(e.Normal, Vector3.up) > .95f;
                    if (!lookingUp && normal.sqrMagnitude > 0)
                    {
                        BounceTowards(normal, e.SourceObject, minSpeed: e.Force.magnitude);
                    }
                    else if (lookingUp)
                    {
                        var diff = e.SourceComponent.transform.position - this.transform.position;
                        diff.y = 0;

                        // Sources closer than about 0.45 units horizontally (squared 0.2) get the
                        // raw scaled force instead of an arc.
                        if (diff.sqrMagnitude > 0.2f)
                        {
                            rb.velocity = Playful.Unity.Physics.Ballistics.CalculateLaunchVelocity(this.transform.position, transform.position + diff, -Physics.gravity.y * _gravityPercent, e.Force.magnitude * scalar, MaxBounceSpeed);
                        }
                        else
                        {
                            rb.velocity = e.Force * scalar;
                        }
                    }
                    else
                    {
                        // Reached when the flattened normal is zero but the normal is not up, e.g.
                        // (0,-1,0).
                        rb.velocity = e.Force * scalar;
                    }
                }
            }
            // Nudges the body 0.1 units along whatever velocity a branch set; a zero velocity
            // normalizes to zero and leaves it in place.
            rb.position += rb.velocity.normalized * 0.1f;
        }

        /// <summary>
        /// Searches with the primary cones, then, only if nothing qualifies, with the wider
        /// secondary ones. A target 40 degrees off at 20 units fails the first pass (limit about 29
        /// degrees) but passes the second (about 50 degrees).
        /// </summary>
        private GameObject FindFudgeTargetTwoPhase(Vector3 position, Vector3 direction, SwipeInteractionEvent swipeInteraction, Func<GameObject, bool> filter)
        {
            GameObject bestObject = FindFudgeTarget(position, direction, MaxFudgeAngleUpClose, MaxFudgeAngleFarAway,
                                                    MaxSwipeFudgeDistance, MaxSwipeFudgeDistance,
                                                    swipeInteraction, filter, ignoreShinyPOIs: _ignoreShinyPointsOfInterest);
            if (bestObject != null)
            {
                return bestObject;
            }

            bestObject = FindFudgeTarget(position, direction, MaxFudgeAngleUpCloseSecondary, MaxFudgeAngleFarAwaySecondary,
                                                MaxSwipeFudgeDistance, MaxSwipeFudgeDistance,
                                                swipeInteraction, filter, ignoreShinyPOIs: _ignoreShinyPointsOfInterest);

            return bestObject;
        }

        /// <summary>
        /// The swipe is passed as both the event to accept and the swipe argument, which marks the
        /// bounce as swiped.
        /// </summary>
        private void OnSwipe(SwipeInteractionEvent swipe)
        {
            if (BouncesOnSwipe)
            {
                DoBounce(swipe.Direction, swipe.SourceComponent, swipe, swipe);
            }
        }

        private void OnThrow(ThrowInteractionEvent e)
        {
            if (e.IsPlayerInteraction)
            {
                _nonPlayerSource = null;
            }
            else
            {
                _nonPlayerSource = e.SourceComponent;
            }
        }

        /// <summary>
        /// Picking the object up removes any landing marker.
        /// </summary>
        private void OnPickup(PickupInteractionEvent e)
        {
            if (_bounceEffect)
            {
                Destroy(_bounceEffect);
            }
        }

        /// <summary>
        /// Handlers are registered here, so events before Start go unhandled. The gravity modifier
        /// is read once, so later changes to it don't affect launches.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            _gravityModifier = this.GetComponent<GravityModifier>();
            if (_gravityModifier)
            {
                _gravityPercent = _gravityModifier.Modifier;
            }

            _fudge = this.EnsureComponent<MomentumFudge>();

            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipe);
            Events.RegisterEventHandler<ThrowInteractionEvent>(OnThrow);
            Events.RegisterEventHandler<PickupInteractionEvent>(OnPickup);
            Events.RegisterEventHandler<CollisionInteractionEvent>(OnCollisionInteractionEvent);
        }
    }
}
