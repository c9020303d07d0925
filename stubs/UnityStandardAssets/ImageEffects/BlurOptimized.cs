// Stand-in for UnityStandardAssets.ImageEffects.BlurOptimized: the camera blur image effect; it keeps its
// settings and passes the image through (there is no shader to blur with).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [RequireComponent(typeof(Camera))]
    public class BlurOptimized : MonoBehaviour
    {
        [Range(0, 2)] public int downsample = 1;
        [Range(0.0f, 10.0f)] public float blurSize = 3.0f;
        [Range(1, 4)] public int blurIterations = 2;

        void OnRenderImage(RenderTexture source, RenderTexture destination) { Graphics.Blit(source, destination); }
    }
}
