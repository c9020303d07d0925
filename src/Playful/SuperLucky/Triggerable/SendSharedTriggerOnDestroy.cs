/*
 * Sends the configured shared trigger when this component is destroyed, naming this GameObject as
 * the source.
 */
using UnityEngine;
using Playful.Unity.Events;

namespace Playful.SuperLucky.Triggerable
{
    public class SendSharedTriggerOnDestroy : MonoBehaviour
    {
        [SerializeField] string _trigger;

        void OnDestroy()
        {
            SharedTrigger.Send(_trigger, gameObject);
        }

    }

}
