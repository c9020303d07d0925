/*
 * Activates one configured GameObject after DelayTime has passed from Start, scheduled through
 * HelperFunctions.DelayAction. An unassigned target is skipped when the delay fires.
 */
namespace Playful.SuperLucky.Startup
{
    using UnityEngine;

    public class ActivateObjectAfterDelay : MonoBehaviour
    {
        public GameObject ToSetActive;
        public float DelayTime = 1;
        private void Start()
        {
            HelperFunctions.DelayAction(this, this.SetTargetActive, this.DelayTime);
        }

        private void SetTargetActive()
        {
            if (this.ToSetActive != null)
            {
                this.ToSetActive.SetActive(true);
            }
        }
    }
}
