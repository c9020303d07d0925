/*
 * A ball that a swipe sends along the ground. The swipe direction is optionally tilted up by
 * _launchAngle, has its vertical part removed, is scaled by travelSpeed and is applied as an
 * instant velocity change. Hitting any object with a mrBits_tile component calls damageTile on it.
 */
using UnityEngine;
using Playful.SuperLucky.Interactions;

namespace Playful.SuperLucky.Gameplay.Physics
{
    public class mrBits_ball : Element
    {

        public Vector3 currentDirection;
        public float travelSpeed = 8;

        [Tooltip("Launch angle in degrees (0 is ignored)")]
        [SerializeField]
        float _launchAngle;

        Rigidbody _rb;

        void Start()
        {
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
            _rb = GetComponent<Rigidbody>();
        }

        void Update()
        {

        }

        void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            e.Accept();
            Vector3 sDir = e.Direction;
            UnityEngine.Debug.Log(e.Direction);
            if (_launchAngle != 0)
            {
                // The length stays the same. For a unit horizontal swipe at 30 degrees, the
                // horizontal part shrinks to about 0.87, so the final speed is about 6.9. At 90
                // degrees or more, only the vertical part remains and the speed becomes zero.
                sDir = Vector3.RotateTowards(sDir, Vector3.up, Mathf.Deg2Rad * _launchAngle, 0);
            }
            sDir.y = 0;
            currentDirection = sDir * travelSpeed;
            // Clears any earlier motion so the new velocity replaces it.
            _rb.velocity = Vector3.zero;
            // A single force call in VelocityChange mode. With the default travelSpeed of 8, a
            // unit direction gives a speed of 8.
            _rb.AddForce(currentDirection, ForceMode.VelocityChange);

        }

        bool hasBitsTileScript(GameObject target)
        {
            if (target.GetComponent<mrBits_tile>() != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        void OnCollisionEnter(Collision c)
        {
            UnityEngine.Debug.Log(c.gameObject);
            if (hasBitsTileScript(c.gameObject))
            {
                mrBits_tile tile = c.gameObject.GetComponent<mrBits_tile>();
                tile.damageTile();
            }
        }
    }
}
