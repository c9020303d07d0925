/*
 * Runs one health check at a chosen lifecycle point. The check reads the player's current health,
 * compares it against a serialized threshold using the chosen operator, and sends a shared trigger
 * from this object when the comparison holds. Each Unity callback tests _sendOn, so only the
 * selected callback does anything. Enable and Disable run again every time the object is toggled,
 * while Awake, Start and Destroy run once per instance. The check ends silently when there is no
 * player instance or the player has no health component.
 */
namespace Playful.SuperLucky.Player
{
    using Gameplay.Player;
    using Unity.Events;
    using Unity;
    using EditorHelpers;
    using UnityEngine;

    /// <summary>
    /// Checks health and sends a was passed sharedtrigger based on comparison
    /// </summary>
    public class CheckPlayerHealthSendTrigger : MonoBehaviour
    {
        /// <summary>
        /// Player health is always the left operand. With Less and a threshold of 3, health 2
        /// passes because 2 &lt; 3.
        /// </summary>
        public enum ComparisonType
        {
            Less,
            LessOrEqual,
            Equal,
            GreaterOrEqual,
            Greater,
            NotEqual
        }

        /// <summary>
        /// Selects which of the five lifecycle callbacks runs the check; the other four ignore it.
        /// </summary>
        public enum SendOn
        {
            Awake,
            Start,
            Enable,
            Disable,
            Destroy
        }

        /// <summary>
        /// Threshold compared against the player's CurrentHealth.
        /// </summary>
        [SerializeField]
        private int _healthAmount;

        [SerializeField]
        [Tooltip("The trigger to send when the comparison is passed.")]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        private string _sendTrigger;
        
        [SerializeField]
        private ComparisonType _comparisonType = ComparisonType.Equal;

        [SerializeField]
        private SendOn _sendOn = SendOn.Start;

        private void Awake()
        {
            if(_sendOn == SendOn.Awake)
            {
                DoHealthCheck();
            }
        }

        private void Start()
        {
            if(_sendOn == SendOn.Start)
            {
                DoHealthCheck();
            }
        }

        private void OnEnable()
        {
            if(_sendOn == SendOn.Enable)
            {
                DoHealthCheck();
            }
        }

        private void OnDisable()
        {
            if(_sendOn == SendOn.Disable)
            {
                DoHealthCheck();
            }
        }

        private void OnDestroy()
        {
            if(_sendOn == SendOn.Destroy)
            {
                DoHealthCheck();
            }
        }

        private void DoHealthCheck()
        {
            PlayerController player = PlayerController.Instance;

            if(player == null)
            {
                return;
            }

            if(player.Health == null)
            {
                return;
            }

            int healthAmount = player.Health.CurrentHealth;

            bool doSendTrigger = false;

            // Example: LessOrEqual with threshold 2 sends at health 2 or 0 but not at 3, and
            // NotEqual with threshold 2 sends at every health except 2. An enum value outside the
            // listed cases leaves doSendTrigger false.
            switch(_comparisonType)
            {
                case ComparisonType.Less:
                    if(healthAmount < _healthAmount)
                    {
                        doSendTrigger = true;
                    }
                    break;
                case ComparisonType.LessOrEqual:
                    if(healthAmount <= _healthAmount)
                    {
                        doSendTrigger = true;
                    }
                    break;
                case ComparisonType.Equal:
                    if(healthAmount == _healthAmount)
                    {
                        doSendTrigger = true;
                    }
                    break;
                case ComparisonType.GreaterOrEqual:
                    if(healthAmount >= _healthAmount)
                    {
                        doSendTrigger = true;
                    }
                    break;
                case ComparisonType.Greater:
                    if(healthAmount > _healthAmount)
                    {
                        doSendTrigger = true;
                    }
                    break;
                case ComparisonType.NotEqual:
                    if(healthAmount != _healthAmount)
                    {
                        doSendTrigger = true;
                    }
                    break;
            }

            if(doSendTrigger)
            {
                // Sent with ClockworkTriggerType.Manual, passing this component and its
                // GameObject, at most once per check.
                SharedTrigger.Send(this, _sendTrigger, gameObject, ClockworkTriggerType.Manual);
            }
        }
    }
}
