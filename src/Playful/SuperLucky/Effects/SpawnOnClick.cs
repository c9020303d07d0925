/*
 * Casts a ray from the main camera and instantiates _objectToSpawn at the first hit within 1000
 * units on the masked layers. The ray goes through the mouse on a left-button press, which can be
 * made to count only while _keyCode is held, or through the screen centre when _keyCode is pressed
 * in centre-screen mode. The spawned object can be turned to face along the surface normal. All
 * the work happens in Update.
 */
using UnityEngine;
using Playful.SuperLucky;
using Playful.SuperLucky.Gameplay.Trinkets;

namespace Playful.SuperLucky.Effects
{
    public class SpawnOnClick : MonoBehaviour
    {
        [SerializeField]
        GameObject _objectToSpawn;
        [SerializeField]
        LayerMask _raycastLayerMask;
        [SerializeField]
        bool _useNormalAsRotation;
        [SerializeField]
        bool _useKeyAndCenterScreen;
        [SerializeField]
        bool _useKeyAndMouse;
        [SerializeField]
        KeyCode _keyCode;

        void Start()
        {
        
        }

        void Update()
        {
            bool triggerSpawn = false;
            // Centre-screen mode ignores the mouse entirely. In the mouse modes, _useKeyAndMouse
            // makes a click count only while _keyCode is held down.
            if (!_useKeyAndCenterScreen && UnityEngine.Input.GetMouseButtonDown(0))
            {
                if (_useKeyAndMouse)
                {
                    if (UnityEngine.Input.GetKey(_keyCode))
                    {
                        triggerSpawn = true;
                    }
                }
                else
                {
                    triggerSpawn = true;
                }
            }

            // In centre-screen mode only the frame the key goes down triggers, so holding the key
            // spawns once.
            if (_useKeyAndCenterScreen && UnityEngine.Input.GetKeyDown(_keyCode))
            {
                triggerSpawn = true;
            }
            
            // Nothing is spawned while no camera is tagged as main.
            if (triggerSpawn && UnityEngine.Camera.main)
            {
                RaycastHit hit;
                Ray ray = UnityEngine.Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);

                if (_useKeyAndCenterScreen)
                {
                    // Integer halves of the pixel size, e.g. a 1920x1080 camera aims at (960,
                    // 540).
                    ray = UnityEngine.Camera.main.ScreenPointToRay(new Vector3(UnityEngine.Camera.main.pixelWidth / 2, UnityEngine.Camera.main.pixelHeight / 2, 0));
                }

                if (Physics.Raycast(ray, out hit, 1000, _raycastLayerMask.value))
                {
                    Vector3 pos = hit.point;
                    Quaternion rot = Quaternion.identity;
                    if (_useNormalAsRotation)
                    {
                        // Forward follows the normal, and the up hint is perpendicular to both the
                        // normal and world Z, e.g. a floor normal (0,1,0) gives up (1,0,0).
                        Vector3 u = Vector3.Cross(hit.normal, new Vector3(0, 0, 1));
                        rot = Quaternion.LookRotation(hit.normal, u);
                    }

                    GameObject spawned = Instantiate(_objectToSpawn, pos, rot);
                }
            }
        }
    }
}
