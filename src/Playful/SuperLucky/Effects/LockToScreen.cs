/*
 * Pins an object, and every renderer under it, to a fixed spot in the camera's view: Start records
 * its viewport position and adjusts the materials, and each Update moves it back to that point and
 * turns it to match the camera.
 */
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Utilities;
using UnityEngine;
using UnityEngine.Rendering;

namespace Playful.SuperLucky.Effects
{
    public class LockToScreen : MonoBehaviour
    {
        float _thisDepth;

        Vector3 _thisPos = Vector3.zero;

        [SerializeField]
        RenderQueue _renderQueue = RenderQueue.Overlay;

        [SerializeField]
        int _renderQueueOffset = 0;

        void Start()
        {
            //cache the objects screen position
            var cam = CameraMotor.Instance.MyCamera;
            // Viewport x and y run 0..1 across the screen and z is the distance from the camera,
            // which Update reuses to keep the depth.
            _thisPos = cam.WorldToViewportPoint(transform.position);

            SetMaterials(transform);
        }

        /// <summary>
        /// Recurses through the whole hierarchy; with the default Overlay queue (4000) and an
        /// offset of 5, the materials draw at 4005.
        /// </summary>
        void SetMaterials(Transform child)
        {
            var childRenderer = child.GetComponent<Renderer>();

            if (childRenderer != null)
            {
                var instancedMaterials = MaterialInstanceController.RequestInstancedMaterials(this, childRenderer);

                if (instancedMaterials != null)
                {
                    for (var j = 0; j < instancedMaterials.Length; j++)
                    {
                        if (instancedMaterials[j] == null) continue;

                        instancedMaterials[j].SetFloat("_ScreenSquish", 1);
                        instancedMaterials[j].renderQueue = (int)_renderQueue + _renderQueueOffset;
                    }
                }
            }

            for (var i = 0; i < child.childCount; i++)
            {
                SetMaterials(child.GetChild(i));
            }
        }

        void Update()
        {
            // get the screen_position_z abtained in start
            var cam = CameraMotor.Instance.MyCamera;
            var newPos = cam.ViewportToWorldPoint(_thisPos);
            transform.position = newPos;
            transform.rotation = cam.transform.rotation;
        }
    }
}
