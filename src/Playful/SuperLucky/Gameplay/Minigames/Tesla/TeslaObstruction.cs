/*
 * While _obstructWhenEnabled is set, registers itself as an obstructor on the assigned node
 * whenever enabled and removes itself when disabled, so the node reads as Obstructed for that
 * time.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Minigames.Tesla
{
    public class TeslaObstruction : MonoBehaviour
    {
        [SerializeField]
        private TeslaGridNode _obstructedNode;

        [SerializeField]
        private bool _obstructWhenEnabled = true;

        private void OnEnable()
        {
            if (_obstructWhenEnabled)
            {
                _obstructedNode.AddNodeObstructor(this);
            }
        }

        private void OnDisable()
        {
            if (_obstructWhenEnabled)
            {
                _obstructedNode.RemoveNodeObstructor(this);
            }
        }
    }
}
