/*
 * Watches a GameObject and sends a shared trigger when that object becomes inactive or destroyed
 * while it is being monitored. Monitoring starts from a shared trigger or, when the option is on,
 * whenever the object is active. It stops from another shared trigger, or right after the output
 * trigger is sent.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Sequences
{
    public class AnimationActionControllerProtectionHack : MonoBehaviour
    {
        [Header("Input")]
        [SerializeField]
        private GameObject _toMonitor;
        private bool _isMonitoring;
        [SerializeField]
        [SharedTrigger()]
        [Tooltip("No required to start monitor, but can be helper for expected behavior")]
        private string _beginMonitorTrigger = string.Empty;
        [SerializeField]
        [SharedTrigger()]
        private string _endMonitorTrigger = string.Empty;
        
        [Header("Output")]
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        private string _triggerToFix = string.Empty;
        [SerializeField]
        private bool _autoBeginMonitorIfToMonitorIsActive = true;

        private void BeginMonitor()
        {
            _isMonitoring = true;
        }

        private void EndMonitor()
        {
            _isMonitoring = false;
        }

        private void Start()
        {
            Playful.Unity.Events.SharedTrigger.Listen(this, BeginMonitor, _beginMonitorTrigger);
            Playful.Unity.Events.SharedTrigger.Listen(this, EndMonitor, _endMonitorTrigger);
        }

        private void Update()
        {
            if (_isMonitoring)
            {
                // The flag is cleared before sending, so the trigger fires once per monitoring
                // period instead of every frame. With auto-begin on, monitoring starts again as
                // soon as the object is active.
                if (_toMonitor == null || !_toMonitor.activeInHierarchy)
                {
                    _isMonitoring = false;
                    Playful.Unity.Events.SharedTrigger.Send(this, _triggerToFix, this.gameObject, ClockworkTriggerType.Manual);
                }
            }
            else if(_autoBeginMonitorIfToMonitorIsActive)
            {
                if(_toMonitor != null && _toMonitor.activeInHierarchy)
                {
                    _isMonitoring = true;
                }
            }
        }


        /// <summary>
        /// Draws editor links for the two input triggers and the output trigger.
        /// </summary>
        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawInputTrigger(_beginMonitorTrigger, this);
            VisualLinkManager.DrawInputTrigger(_endMonitorTrigger, this);

            VisualLinkManager.DrawOutputTrigger(_triggerToFix, this);
        }
    }
}
