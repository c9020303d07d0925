/*
 * Blends the flat-screen camera between two zones' framing. Starting a blend spawns two copies of
 * a prefab at the camera object's current pose, one running the old zone settings and one the new.
 * Each Update raises a blend value at a speed taken from the new settings, lerps the camera
 * object's position and slerps its rotation between the two moving copies. At full blend, or when
 * the camera can no longer blend, control passes to CameraManager.EndSimulation.
 * EndFlatScreenCameraSimulation copies the new copy's state into the real camera and destroys both
 * copies.
 */
using UnityEngine;
using Playful.SuperLucky.Camera;

namespace Playful.SuperLucky.Camera
{
    public class CameraSimulator : MonoBehaviour
    {
        // manage the simulation objects spawned by CameraManager. View for particular simulate type should be specified in inspector.
        [SerializeField][Tooltip("instantiated to simulate the motor in the old and new zones when transitioning")]
        GameObject _flatScreenCameraSimulationPrefab;

        GameObject _newZoneCameraSimulation;
        GameObject _oldZoneCameraSimulation;

        GameObject _flatScreenCameraExisting;

        /// <summary>
        /// Blend progress in [0,1], raised by Update and set back to 0 when the blend ends.
        /// </summary>
        float _cameraBlendLerpValue;

        bool _isBlending;

        /// <summary>
        /// Starting rotation used instead of the old copy's rotation when a new blend interrupts
        /// one in progress.
        /// </summary>
        Quaternion _redirectRotation;

        bool _useRedirectRotation;

        FlatScreenCameraSettings _oldSettings;
        FlatScreenCameraSettings _newSettings;
        [Tooltip("Transition will take 1/CameraBlendLerpSpeed time to finish. So speed .25 takes 4 seconds.")]
        [SerializeField]
        float _cameraBlendLerpSpeed = 0.25f;

        public void BeginFlatScreenCameraSimulation(FlatScreenCameraSettings oldZoneSettings, FlatScreenCameraSettings newZoneSettings) {
            // Nothing is set up while the manager has no flat-screen camera.
            var flatScreenCamera = CameraManager.Instance.GetFlatScreenCamera();

            if (flatScreenCamera == null)
            {
                return;
            }

            _oldSettings = oldZoneSettings;
            _newSettings = newZoneSettings;

            // Overwrites the inspector speed with the new zone's entrance speed for this blend.
            _cameraBlendLerpSpeed = _newSettings.BlendCameraEntranceLerpSpeed;

            // The object that is moved is the manager's own GameObject, not the simulated copies.
            _flatScreenCameraExisting = CameraManager.Instance.gameObject;
		
            // Records whether a blend was already running, before _isBlending is set to true
            // below.
            _useRedirectRotation = _isBlending;

            if (_isBlending) {
                CameraManager.Instance.EndSimulation();
			
                // Captured after the old blend is ended, so the new blend starts from the camera's
                // present rotation.
                _redirectRotation = _flatScreenCameraExisting.transform.rotation;
            }

            flatScreenCamera.IsBlending = true;
            _isBlending = true;

            //instantiate
            _newZoneCameraSimulation = GameObject.Instantiate(_flatScreenCameraSimulationPrefab, _flatScreenCameraExisting.transform.position, _flatScreenCameraExisting.transform.rotation);

            FramingCamera newFramingCameraSim = _newZoneCameraSimulation.GetComponent<FramingCamera>();
            newFramingCameraSim.FlatScreenCameraActiveSettings = _newSettings;
            _newZoneCameraSimulation.name = "NewZoneCameraSimulation";
            _newZoneCameraSimulation.GetComponent<FramingCamera>().SimulationBegan(flatScreenCamera);

            _oldZoneCameraSimulation = GameObject.Instantiate(_flatScreenCameraSimulationPrefab, _flatScreenCameraExisting.transform.position, _flatScreenCameraExisting.transform.rotation);
            FramingCamera oldFramingCameraSim = _oldZoneCameraSimulation.GetComponent<FramingCamera>();
            oldFramingCameraSim.FlatScreenCameraActiveSettings = _oldSettings;
            _oldZoneCameraSimulation.name = "OldZoneCameraSimulation";
            // Only the old-zone copy lerps its position while simulating.
            _oldZoneCameraSimulation.GetComponent<FramingCamera>().LerpPositionWhenSimulating = true;
            _oldZoneCameraSimulation.GetComponent<FramingCamera>().SimulationBegan(flatScreenCamera);
        }

        public void ForceCompleteBlend()
        {
            if (_isBlending)
            {
                // The next Update clamps the value at 1 and ends the blend.
                _cameraBlendLerpValue = 1.0f;
            }
        }

        //called externally
        public void EndFlatScreenCameraSimulation()
        {
            var flatScreenCamera = CameraManager.Instance.GetFlatScreenCamera();

            if (flatScreenCamera == null)
            {
                return;
            }

            // Either flag starts the teardown, so a camera still marked as blending is cleaned up
            // even if this component's flag is already false.
            if (_isBlending || flatScreenCamera.IsBlending)
            {
                _cameraBlendLerpValue = 0;

                //grab previous values
                if (flatScreenCamera != null && _newZoneCameraSimulation != null)
                {
                    // The new copy's state is carried into the real camera before that copy is
                    // destroyed.
                    flatScreenCamera.CopySimStateFrom(_newZoneCameraSimulation.GetComponent<FramingCamera>());

                    GameObject.Destroy(_newZoneCameraSimulation);
                }


                //destroy this cam sim

                if (_oldZoneCameraSimulation != null)
                {
                    GameObject.Destroy(_oldZoneCameraSimulation);
                }

                _isBlending = false;
            }
        }

        private void Update()
        {
            var flatScreenCamera = CameraManager.Instance.GetFlatScreenCamera();

            if (flatScreenCamera == null)
            {
                return;
            }

            if (_isBlending)
            {
                // E.g. at speed 0.25 the value gains 0.25 per second and reaches 1 after 4
                // seconds, whatever the frame rate.
                _cameraBlendLerpValue = Mathf.Clamp01(_cameraBlendLerpValue + Time.deltaTime * _cameraBlendLerpSpeed);

                _flatScreenCameraExisting.transform.position = Vector3.Lerp(_oldZoneCameraSimulation.transform.position,
                    _newZoneCameraSimulation.transform.position,
                    _cameraBlendLerpValue);

                Quaternion redirectRotation = _useRedirectRotation ? _redirectRotation :
                                                        _oldZoneCameraSimulation.transform.rotation;

                _flatScreenCameraExisting.transform.rotation = Quaternion.Slerp(redirectRotation,
                                _newZoneCameraSimulation.transform.rotation,
                                _cameraBlendLerpValue);

                // The exact comparison works because Clamp01 returns exactly 1 once the sum
                // reaches or passes 1.
                if (_cameraBlendLerpValue.Equals(1.0f) || !flatScreenCamera.CanBlend)
                {
                    //ending simulation will null out _oldZoneCameraSim, so do it last
                    CameraManager.Instance.EndSimulation();

                    // jump to player position and orientation if we can't blend properly
                    if (!flatScreenCamera.CanBlend)
                    {
                        // Snaps to the player's position and orientation when a smooth blend is
                        // not possible.
                        flatScreenCamera.Warp();
                    }
                }
            }

        }
    }
}
