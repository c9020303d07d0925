using UnityEngine;

namespace Playful.SuperLucky.Gameplay.MineCartSystem
{
    /// <summary>
    /// Marks a mine-cart boost pickup; the pickup looks for it when it is collected.
    /// </summary>
    public class MineCartBoostTrigger : MonoBehaviour
    {
    }
}
