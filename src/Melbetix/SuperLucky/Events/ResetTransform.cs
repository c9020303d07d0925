/*
 * Every timeBeforeReset seconds, moves this object back to a position captured at Start and zeroes
 * its Rigidbody velocity.
 */
using UnityEngine;

namespace Playful.SuperLucky.Events
{
    public class ResetTransform : MonoBehaviour
    {
        public GameObject locationToReset;
        public float timeBeforeReset;
        Vector3 resetLocation;
        private float resetTimer;

        // Use this for initialization
        void Start()
        {
            if (locationToReset != null)
            {
                // The target's position is read once here; moving the target later has no effect.
                resetLocation = locationToReset.transform.position;
            }
            else
            {
                resetLocation = transform.position;
            }
        }

        // Update is called once per frame
        void Update()
        {
            resetTimer += Time.deltaTime;
            if (resetTimer > timeBeforeReset)
            {
                transform.position = resetLocation;
                // Requires a Rigidbody on this object. The timer resets to 0, so resets repeat on
                // the same interval.
                GetComponent<Rigidbody>().velocity = Vector3.zero;
                resetTimer = 0;
            }
        }
    }
}
