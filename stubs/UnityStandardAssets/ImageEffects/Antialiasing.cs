// Stand-in for UnityStandardAssets.ImageEffects.Antialiasing: the camera antialiasing image effect; it passes the
// image through (there is no shader to smooth edges with).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [RequireComponent(typeof(Camera))]
    public class Antialiasing : MonoBehaviour
    {
        void OnRenderImage(RenderTexture source, RenderTexture destination) { Graphics.Blit(source, destination); }
    }
}
