/*
 * Forwards trigger enters and exits of colliders on the "Player" or "PlayerPhased" layers to the
 * ZoneEnter and ZoneExit callbacks. Other layers are ignored, and nothing happens when no callback
 * is attached.
 */
using UnityEngine;
namespace Playful.SuperLucky.Camera.Cinemachine
{
    public class CinemachineCameraZoneTriggerVolume : MonoBehaviour
    {
        public delegate void ZoneCallback();
        public ZoneCallback ZoneEnter;
        public ZoneCallback ZoneExit;
        [SerializeField] private BoxCollider _trigger;

        private void OnTriggerEnter(Collider other)
        {
            if (ZoneEnter == null)
            {
                return;
            }

            // Layer indices are looked up by name on every event; an undefined layer name gives
            // -1, which matches no object.
            if (other.gameObject.layer == LayerMask.NameToLayer("Player") || other.gameObject.layer == LayerMask.NameToLayer("PlayerPhased"))
            {
                ZoneEnter();
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (ZoneExit == null)
            {
                return;
            }

            if (other.gameObject.layer == LayerMask.NameToLayer("Player") || other.gameObject.layer == LayerMask.NameToLayer("PlayerPhased"))
            {
                ZoneExit();
            }
        }
    }
}
