/*
 * Drives an NPC that circles a fixed pivot point in the horizontal plane and reacts to triggers,
 * burrow bumps and swipes. Start fixes the pivot one radius to the right or left of the spawn
 * position, and DoUpdate then rotates the NPC around it each frame while keeping it facing along
 * the circle. Trigger contacts can reverse its direction, hurt the NPC itself when it meets
 * another BurrowBot, or hurt and knock back other objects that expose local events. A swipe
 * reverses it and makes it briefly harmless through a restartable coroutine. A burrow bump damages
 * it, ends the sender's burrow and stops its particle emission.
 */
using UnityEngine;
using System.Collections;
using Playful.Events;
using Playful.SuperLucky.Interactions;

namespace Playful.SuperLucky.Gameplay.Npc
{
    public class NpcBurrowBotController : NPCControllerElement
    {
        [SerializeField]
        private float _moveSpeed = 8f;
        [SerializeField]
        private float _pivotRadius = 3f;
        [SerializeField]
        private bool _clockwise = true;
        [SerializeField]
        private float _harmlessDurationAfterSwipe = 0.25f;
        [SerializeField]
        private ParticleSystem[] _burrowEffects;

        /// <summary>
        /// Handle of the running harmless timer, kept so a new swipe can stop the old timer before
        /// starting another.
        /// </summary>
        private Coroutine _harmlessRoutine;
        /// <summary>
        /// World-space centre of the orbit, set once in Start and not moved by TurnAround.
        /// </summary>
        private Vector3 _pivotPoint;
        
        void Start()
        {
            Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteraction);
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
            // The pivot lies on the side the NPC turns toward: right for clockwise, left
            // otherwise.
            var pivotOffset = (_clockwise ? transform.right : -transform.right) * _pivotRadius;
            _pivotPoint = transform.position + pivotOffset;
        }
        
        /// <summary>
        /// Flipping forward also flips transform.right, and flipping _clockwise swaps which side
        /// DoUpdate measures from, so the offset still points at the same _pivotPoint and the NPC
        /// retraces its circle the other way.
        /// </summary>
        private void TurnAround()
        {
            transform.forward = -transform.forward;
            _clockwise = !_clockwise;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("TurnAround"))
            {
                TurnAround();
            }
            else if (other.CompareTag("BurrowBot"))
            {
                // Another BurrowBot hurts and knocks back this NPC, not the other one, and only if
                // the other collider yields local events.
                var localEvents = other.FindLocalEvents(false);
                if (localEvents == null)
                {
                    return;
                }
                transform.SendEvent(new DamageInteractionEvent(this, DamageType.Default, 1, DeathType.Damage));
                transform.SendEvent(new KnockbackInteractionEvent(this, 0, -transform.forward, DeathType.Damage));
            }
            else if (!other.CompareTag("Player") && !other.CompareTag("PlayerTrigger"))
            {
                // Any other non-player collider with local events takes burrow damage and a
                // knockback along this NPC's backward direction.
                var localEvents = other.FindLocalEvents(false);
                if (localEvents == null)
                {
                    return;
                }
                localEvents.SendEvent(new DamageInteractionEvent(this, DamageType.Burrowed, 1, DeathType.Damage));
                localEvents.SendEvent(new KnockbackInteractionEvent(this, 0, -transform.forward, DeathType.Damage));
            }
        }

        private IEnumerator HarmlessRoutine()
        {
            // Clearing the handle after the delay tells OnSwipeInteraction that no timer is
            // running any more.
            yield return new WaitForSeconds(_harmlessDurationAfterSwipe);
            _harmlessRoutine = null;
            NPC.MostlyHarmless = false;
        }
        
        private void OnBurrowInteraction(BurrowInteractionEvent e)
        {
            // Damage and knockback go to this NPC's own event bus, credited to the component that
            // sent the bump, and the sender is then told to end its burrow.
            Events.SendEvent(new DamageInteractionEvent(e.SourceComponent, DamageType.Burrowed, 1, DeathType.Damage));
            Events.SendEvent(new KnockbackInteractionEvent(e.SourceComponent, 0, -transform.forward, DeathType.Damage));
            e.SendBack(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.EndBurrow));
            
            // Null entries are skipped; disabling emission stops new particles while existing ones
            // play out.
            foreach (var effect in _burrowEffects)
            {
                if (effect == null)
                {
                    continue;
                }
                var emissionModule = effect.emission;
                emissionModule.enabled = false;
            }

            TimeController.SlowTimeSwipe();
        }

        private void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            e.Accept();
            e.AcceptDamage();
            TurnAround();
            NPC.MostlyHarmless = true;
            // Stopping the previous timer makes repeated swipes extend the harmless window instead
            // of letting an older timer end it early.
            if (_harmlessRoutine != null)
            {
                StopCoroutine(_harmlessRoutine);
            }
            _harmlessRoutine = StartCoroutine(HarmlessRoutine());
            NPC.Visual.TriggerWobble();
        }

        public override void DoUpdate(float deltaTime)
        {
            var pivotOffset = (_clockwise ? transform.right : -transform.right) * _pivotRadius;

            // Degrees per second around the pivot are speed divided by circumference, times 360.
            // With the defaults, 8 / (2π·3 ≈ 18.85) × 360 ≈ 152.8. The angle step below scales
            // this by Time.deltaTime.
            float orbitSpeedInDegrees = (_moveSpeed / (_pivotRadius * (float)System.Math.PI * 2)) * 360;
            if (!_clockwise)
            {
                orbitSpeedInDegrees = -orbitSpeedInDegrees;
            }
            var newRotation = Quaternion.AngleAxis(orbitSpeedInDegrees * Time.deltaTime, Vector3.up);

            // pivotOffset points from the NPC to the pivot, so the pivot minus the rotated offset
            // moves the NPC one step along the circle. Applying the same rotation to its
            // orientation keeps it facing along the tangent.
            transform.position = _pivotPoint - newRotation * pivotOffset;
            transform.rotation *= newRotation;
        }

        void OnDrawGizmos()
        {
            // A zero Y scale flattens the wire sphere into a circle in the NPC's horizontal plane,
            // drawn at the orbit radius around the pivot side.
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1, 0, 1));
            Gizmos.DrawWireSphere((_clockwise ? Vector3.right : Vector3.left) * _pivotRadius, _pivotRadius);
        }
    }
}
