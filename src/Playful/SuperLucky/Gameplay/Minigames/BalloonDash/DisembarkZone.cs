/*
 * Ends a balloon flight when a collider belonging to a BalloonDashController enters this trigger.
 * It also offers ChangeScene, which loads the parent scene with the Progress load type.
 */
using UnityEngine;
using Playful.SuperLucky.Global;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Gameplay.Minigames.BalloonDash
{
    public class DisembarkZone : MonoBehaviour
    {
        [Tooltip("This scene will be loaded when minigame ends")]
        [SerializeField] private string _parentSceneName;

        public void ChangeScene()
        {
            GameHook.Instance.LoadScene(_parentSceneName, GameHook.LoadType.Progress);
        }

        void OnTriggerEnter(Collider other)
        {
            BalloonDashController controller = other.FindComponentUpwards<BalloonDashController>();

            if (controller != null)
            {
                controller.EndMiniGame();
            }
        }
    }
}
