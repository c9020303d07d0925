/*
 * MonoBehaviour whose Start and Update are both empty; adding it to an object changes nothing.
 */
using UnityEngine;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Scripts.OnlineServices.XboxLive
{
    public class XboxLiveServices : MonoBehaviour
    {
        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
