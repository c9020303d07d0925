/*
 * MonoBehaviour with an empty Awake, so attaching it adds no behavior.
 */
using UnityEngine;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Scripts.OnlineServices.EpicOnlineServices
{
    public class EpicLauncherChecker : MonoBehaviour
    {
        private void Awake()
        {
        }
    }
}
