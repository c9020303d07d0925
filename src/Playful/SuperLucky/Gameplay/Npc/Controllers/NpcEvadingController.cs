/*
 * Makes an NPC dodge away from whatever swiped it. Each swipe restarts a timed evade window and
 * picks a point on the far side of the swiper. For the window, DoUpdate turns toward the NPC's
 * target and sets the Rigidbody velocity toward that point; otherwise it runs UpdatePassive.
 */
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Controllers
{
    public class NpcEvadingController : NPCControllerElement
    {
        [SerializeField] private float _evadeDuration = 3f;
        [SerializeField] private float _evadeDistance = 6f;
        /// <summary>
        /// Velocity is proportional to remaining distance: 6 units away gives 12 units/s, easing
        /// off as the point nears.
        /// </summary>
        [SerializeField] private float _evadeSpeedPerUnitOfDistance = 2f;
        [SerializeField] private float _rotationLerpSpeed = 4f;

        private Vector3 _evadePosition;
        private Rigidbody _body;
        private float _nextEvadeEnd;

        void Start()
        {
            _body = GetComponent<Rigidbody>();
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipe);
        }

        private void OnSwipe(SwipeInteractionEvent e)
        {
            _nextEvadeEnd = Time.time + _evadeDuration;
            _evadePosition = GetEvadePosition(e.SourceObject);
        }

        private Vector3 GetEvadePosition(GameObject target)
        {
            // With no source, the evade point is the current position, so the NPC barely moves.
            if (target == null)
            {
                return transform.position;
            }

            Vector3 toReturn = transform.position;
            Vector3 targetPosition = target.transform.position;

            // Example: NPC at (3,0,4), swiper at (0,0,0): the flat direction (0.6,0,0.8) times 6
            // gives (3.6,0,4.8), measured from the swiper at the NPC's height.
            Vector3 difference = toReturn - targetPosition;
            difference.y = 0;
            // If the NPC and swiper share a horizontal position, the direction normalizes to zero
            // and the point is the swiper's position.
            difference.Normalize();
            difference *= _evadeDistance;
            targetPosition.y = toReturn.y;
            difference += targetPosition;
            
            return difference;
        }

        public override void DoUpdate(float deltaTime)
        {
            if (Time.time < _nextEvadeEnd)
            {
                if (NPC.Target != null)
                {
                    Vector3 lookDirection = NPC.Target.transform.position - transform.position;
                    NPC.ActiveMotor.Rotation = Quaternion.Lerp(NPC.ActiveMotor.Rotation, NPC.GetLookRotation(lookDirection), _rotationLerpSpeed * deltaTime);
                }

                // A kinematic body ignores velocity, so it is left alone.
                if (_body.isKinematic)
                {
                    return;
                }
                Vector3 vectorToEvadePostion = _evadePosition - transform.position;
                _body.velocity = vectorToEvadePostion * _evadeSpeedPerUnitOfDistance;
            }
            else
            {
                UpdatePassive(deltaTime);
            }
        }
    }
}
