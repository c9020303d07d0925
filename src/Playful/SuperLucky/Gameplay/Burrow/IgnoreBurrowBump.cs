using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Burrow
{
    /// <summary>
    /// Objects with this component will not get knocked out of the burrow mechanic when bumped into. 
    /// </summary>
    public class IgnoreBurrowBump : MonoBehaviour
    {
    }
}
