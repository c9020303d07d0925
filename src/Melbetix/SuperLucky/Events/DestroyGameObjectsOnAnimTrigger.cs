using UnityEngine;

namespace Playful.SuperLucky.Events
{
    /// <summary>
    /// This script takes in an array of gameobjects and destroys them after a certain time during a particular animation
    /// </summary>
    public class DestroyGameObjectsOnAnimTrigger : MonoBehaviour
    {
        public GameObject[] DestroyTheseObjects;
        public string DestroyEffect;
        public float Delay = 4;
        public bool ScaleOut = true;

        /// <summary>
        /// Has no callers in this code, so it is meant to be called by name from an animation
        /// event.
        /// </summary>
        private void SelfDestructGameObjectsOnAnimTrigger()
        {
            foreach (GameObject target in DestroyTheseObjects)
            {
                // Every array entry must be non-null. Each call adds another SelfDestruct to each
                // object.
                SelfDestruct selfDestruct = target.AddComponent<SelfDestruct>();
                selfDestruct.Delay = Delay;
                selfDestruct.ScaleOut = ScaleOut;
                selfDestruct.SelfDestructEffect = DestroyEffect;
            }
        }
    }
}
