/*
 * On Start, not on each enable, adds a SelfDestruct to every listed object using the shared delay,
 * scale-out flag and effect name.
 */
using UnityEngine;

namespace Playful.SuperLucky.Events
{
    public class DestroyGameObjectsOnEnable : MonoBehaviour
    {
        public GameObject[] DestroyTheseObjects;
        public string DestroyEffect;
        public float Delay = 4;
        public bool ScaleOut = true;

        private void Start()
        {
            foreach (GameObject target in DestroyTheseObjects)
            {
                SelfDestruct selfDestruct = target.AddComponent<SelfDestruct>();
                selfDestruct.Delay = Delay;
                selfDestruct.ScaleOut = ScaleOut;
                selfDestruct.SelfDestructEffect = DestroyEffect;
            }
        }
    }
}
