using System.Collections;
using UnityEngine;
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Events;

namespace SuperLucky.Scripts.Utilities
{
    // This component will monitor a set of objects and send a trigger when all of the objects are destroyed.
    // Note: This monitoring is normally done using SharedTriggers, but those components are readonly and can't be updated via patching.Fortunately,
    // we have a co-routine running that checks the validity of the objects, so we can just add that functionality to the co-routine instead of adding
    // a separate monitor.
    public class SendTriggerWhenObjectsDestroyed : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _objectsToTrack;
        [SerializeField]
        [Tooltip("When these objects are destroyed, the trigger is sent.")]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        private string _triggerToSend;
        [SerializeField]
        [Tooltip("How often to check if the objects are destroyed.")]
        private float _checkDelay = 0.01f;

        private void Start()
        {
            // To avoid creating a new component to track the objects, we're just adding the
            // functionality to a co-routine so that the object array can be patched.
            StartCoroutine(Check());
        }

        /// <summary>
        /// Polls instead of using SharedTriggers because the tracked array must stay patchable.
        /// </summary>
        private IEnumerator Check()
        {

            while (true)
            {
                // A delay shorter than a frame still waits at least one frame per check.
                yield return new WaitForSeconds(_checkDelay);

                bool sendTrigger = true;
                // Unity's null check is also true for destroyed objects, so destroyed entries
                // count as gone; an empty array sends on the first check.
                for (int i = 0; i < _objectsToTrack.Length; ++i)
                {
                    if(_objectsToTrack[i] != null)
                    {
                        sendTrigger = false;
                        break;
                    }
                }

                if(sendTrigger)
                {
                    Playful.Unity.Events.SharedTrigger.Send(this, _triggerToSend, this.gameObject, ClockworkTriggerType.Manual);
                    // Sends only once; the coroutine ends after the trigger.
                    yield break;
                }
            }
        }
    }
}
