/*
 * Keeps one platform's facing as a flag that flips on every ChangeFacing call, each flip also
 * sending the configured shared trigger. FlipSwitchManager reads it through GetFacing each frame
 * and compares it against its solution array, where true means facing front.
 */
using Playful.SuperLucky.EditorHelpers;
using UnityEngine;
using Playful.Unity.Events;

namespace Playful.Assets.SuperLucky.Gameplay.Interactables
{
    public class FlipSwitchPlatform : MonoBehaviour
    {
        [SerializeField] private bool StartBackwards = true;
        [SerializeField, Tooltip("The sharedTrigger string to be sent"), SharedTrigger(VisualLinkType.Trigger)] private string _sendTrigger;

        private Animator _myAnimator;

        private bool _facingFront;

        private void Awake()
        {
            // Set in Awake so the facing is ready before other scripts' Start and Update read it.
            _facingFront = !StartBackwards;
        }
        // Start is called before the first frame update
        void Start()
        {
            _myAnimator = gameObject.GetComponentInChildren<Animator>();
            if (_myAnimator != null)
            {
                _myAnimator.SetBool("StartBackwards", StartBackwards);
            }
        }

        public void ChangeFacing()
        {
            _facingFront = !_facingFront;

            SharedTrigger.Send(this, _sendTrigger, gameObject);
        }
        public bool GetFacing()
        {
            return _facingFront;
        }

       
    }
}
