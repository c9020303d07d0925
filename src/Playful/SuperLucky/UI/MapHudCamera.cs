/*
 * Applies the game configuration's camera rectangle to this object's camera once, in Awake.
 */
using UnityEngine;
using Playful.SuperLucky.Global;

namespace Playful.SuperLucky.Ui
{
    public class MapHudCamera : MonoBehaviour
    {
        // Use this for initialization
        void Awake()
        {
            var cam = GetComponent<UnityEngine.Camera>();
            GameConfiguration.UpdateCameraRect(cam);
        }
    }
}
