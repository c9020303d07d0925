/*
 * Holds the reward data for a spawned reward object and requires a PresentRewardController on the
 * same GameObject. Unlock passes collection on to that controller's Collect when the controller is
 * present.
 */
using Playful.SuperLucky.Gsfu;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Rewards
{
    [RequireComponent(typeof(PresentRewardController))]
    public class RewardItem : MonoBehaviour
    {
        public GsfuDataSerializer.RewardItemInfo Info;


        public void DispenseReward(int numToDispense)
        {
            throw new System.NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
        }

        private void Unlock()
        {
            PresentRewardController presentRewardController = GetComponent<PresentRewardController>();
            if (presentRewardController != null)
            {
                presentRewardController.Collect();
            }
        }
    }
}
