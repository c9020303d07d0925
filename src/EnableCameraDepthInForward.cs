using UnityEngine;

[RequireComponent (typeof (Camera))]
public class EnableCameraDepthInForward : MonoBehaviour
{
    public EnableCameraDepthInForward()
    {

    }
    
    // don't want to do this "Awake" has not been run on the camera before this MonoBehavior
    // This is problematic when adding this component to a prefab
    void Start()
    {
        Set();
    }
    
    void Set()
    {
        // Only sets Depth when no mode is set, so an existing mode such as DepthNormals is kept.
        if (GetComponent<Camera>().depthTextureMode == DepthTextureMode.None)
        {
            GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
        }
    }
}
