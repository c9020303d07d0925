/*
 * After opaque geometry is rendered, copies the camera image through unchanged and has BinkUnity
 * draw into it, before transparent objects are drawn.
 */
using Playful.Unity.Bink;
using UnityEngine;

namespace Playful.Unity.Bink {
    [RequireComponent(typeof(Camera))]
    public class BinkBlitBeforeTransparent : MonoBehaviour {
        [ImageEffectOpaque]
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination);
            BinkUnity.DoBlit(destination);
        }

    }
}
