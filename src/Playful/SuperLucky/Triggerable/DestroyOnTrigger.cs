/*
 * Destroys its own game object when the shared trigger named by _trigger fires; Start registers
 * the listener.
 */
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Triggerable
{
    public class DestroyOnTrigger : MonoBehaviour
    {
        [SerializeField]
        private string _trigger;

        private void Start()
        {
            SharedTrigger.Listen(this, DestroyMe, _trigger);
        }

        private void DestroyMe()
        {
            Destroy(gameObject);
        }
    }
}
