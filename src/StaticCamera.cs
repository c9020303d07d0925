using Playful.SuperLucky.Config;
using Playful.SuperLucky.Debug;
using Playful.SuperLucky.Global;
using UnityEngine;
using UnityEngine.XR;

/// <summary>
/// Some static cameras need VR off during them.
/// This class will disable VR using the XR system so that these scenes
/// can be loaded additively to the main VR scene.
/// </summary>

public class StaticCamera : MonoBehaviour
{
    [SerializeField] private float _fov = 60;

    private void Awake()
    {
        // XR is only switched off here and never switched back on by this component.
        if (!GameConfiguration.CalculateShouldBeInVR())
        {
            XRSettings.enabled = false;
        }

        // The field of view is applied only when this object has a Camera; otherwise _fov is
        // ignored.
        var componentCamera = GetComponent<UnityEngine.Camera>();
        if (componentCamera != null)
        {
            componentCamera.fieldOfView = _fov;
        }
    }
}
