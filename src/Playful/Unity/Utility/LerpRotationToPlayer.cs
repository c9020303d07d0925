/*
 * Each frame, turns this object toward a point one unit above the active player, fetched through
 * TypeRegistry. It does this only once an optional start delay has run out, the lerp speed is
 * positive and the player is within the maximum distance. SetValues lets code set the same fields
 * the inspector sets.
 */
using UnityEngine;
using Playful.Unity.Config;
using Playful.Unity.Entities;

namespace Playful.Unity.Utility
{
    public class LerpRotationToPlayer : MonoBehaviour
    {
        [SerializeField] 
        private bool _lockVertical;
        
        [SerializeField]
        private float _delayLerpTime;

        /// <summary>
        /// With the default of -1, the object never turns until a positive speed is set.
        /// </summary>
        [SerializeField]
        private float _lerpSpeed = -1;

        [SerializeField]
        private float _maximumDistance = 30f;

        public LerpRotationToPlayer()
        {

        }

        public void SetValues(float lerpSpeed, float maximumDistance, bool lockVertical, float delayLerpTime)
        {
            _lerpSpeed = lerpSpeed;
            _maximumDistance = maximumDistance;
            _lockVertical = lockVertical;
            _delayLerpTime = delayLerpTime;
        }

        /// <summary>
        /// Overriden Update function from MonoBehaviour, turns this transform towards the active player.
        /// </summary>
        void Update()
        {
            IPlayer player = TypeRegistry.Resolve<IEntityManager>().GetActivePlayer();

            if (player == null)
                return;

            // The delay counts down in real frame time, and turning starts once it reaches zero or
            // below.
            if (_delayLerpTime > 0)
                _delayLerpTime -= Time.deltaTime;

            if (_delayLerpTime <= 0 && _lerpSpeed > 0 && player != null && Vector3.Distance(transform.position, player.GetTransform().position) <= _maximumDistance)
            {
                Vector3 dir = player.GetTransform().position + Vector3.up - transform.position;
                if (_lockVertical)
                    dir.y = 0;

                // The blend factor is speed times frame time. For example, a speed of 3 at 60 fps
                // blends about 5% of the way each frame, which eases toward the target.
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(dir), _lerpSpeed * Time.deltaTime);
            }
        }
    }
}
