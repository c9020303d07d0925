using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    /// <summary>
    /// Sets the global camera position parameter in shaders following the
    /// a camera this script is attached to.
    /// </summary>
    public class VRCameraPos : MonoBehaviour
    {
        private void OnDisable()
        {
            // A zero w component tells shaders there is no VR camera position.
            Shader.SetGlobalVector("_VRCamPos", Vector4.zero);
        }

        private void LateUpdate()
        {
            // Writes the position every frame with w set to 1 only in VR camera mode; otherwise it
            // is cleared.
            if (CameraManager.Instance != null && GameConfiguration.InVrCameraMode())
            {
                Vector3 position = transform.position;
                Shader.SetGlobalVector("_VRCamPos", new Vector4(position.x, position.y, position.z, 1f));
            }
            else
            {
                Shader.SetGlobalVector("_VRCamPos", Vector4.zero);
            }
        }
    }
}
