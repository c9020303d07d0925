/*
 * Passes play control on to a linked FluffyController. When the controller reference is empty, it
 * logs an error naming this object and returns instead.
 */
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
    public class FluffyControllerLinker : MonoBehaviour
    {
        [SerializeField] private FluffyController _fluffyController;

        /// <summary>
        /// Allows the "Fluffy" to start moving.
        /// </summary>
        public void SetIsPlaying(bool isPlaying)
        {
            if (_fluffyController == null)
            {
                DebugPlayful.LogErrorFormat("FluffyControllerOnLinker on {0} can't SetIsPlaying because it's linked controller doesn't exist!", name);
                return;
            }

            _fluffyController.SetIsPlaying(isPlaying);
        }

        public void SetSequenceIndex(int sequence)
        {
            if (_fluffyController == null)
            {
                DebugPlayful.LogErrorFormat("FluffyControllerOnLinker on {0} can't SetSequenceIndex because it's linked controller doesn't exist!", name);
                return;
            }

            // A controller without a NodeSequenceSelector is reported here, since the controller's
            // node sequences come from that selector.
            if (_fluffyController.SequenceSelector == null)
            {
                DebugPlayful.LogErrorFormat("FluffyControllerOnLinker on {0} can't SetSequenceIndex because it's linked controller doesn't have a NodesSequenceSelector!", name);
                return;
            }
        }
    }
}
