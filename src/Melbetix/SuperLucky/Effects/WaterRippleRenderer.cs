/*
 * Renders a top-down orthographic view of the culling-mask layers into a render texture and
 * publishes it to shaders as globals. Start registers the first instance as Instance, builds the
 * texture and a disabled camera, then waits for CameraManager before caching the main camera. Each
 * ActiveRipples call, such as WaterRipple's call every frame, keeps the camera rendering for two
 * more LateUpdates. Each of those frames places the camera ahead of the main camera, snaps it to a
 * grid and sets the shader globals and keyword. Once the count runs out, the camera and keyword
 * are switched off.
 */
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    public class WaterRippleRenderer : MonoBehaviour
    {
        [SerializeField] private TexSize _textureSize = TexSize.x1024;
        [SerializeField] private LayerMask _cullingMask;
        /// <summary>
        /// Half-width of the captured square in world units, used as orthographicSize, so the
        /// texture covers 2 * _rippleDistance per side.
        /// </summary>
        [SerializeField] private float _rippleDistance = 64f;
        [SerializeField] private GameObject _mainCamera;
        [SerializeField] private UnityEngine.Camera _fluidCam;
        [SerializeField] private RenderTexture _targetTex;
        [SerializeField] private bool _stablizeFluidCam = false;

        public static WaterRippleRenderer Instance;

        /// <summary>
        /// Counts the LateUpdates still to render. ActiveRipples resets it to 2, so ripples stop
        /// two frames after the last request.
        /// </summary>
        private int _renderFrames = 0;

        public enum TexSize
        {
            x256 = 256,
            x512 = 512,
            x1024 = 1024,
            x2048 = 2048,
            x4096 = 4096,
            x8192 = 8192,
        }

        private IEnumerator Start()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }

            // A square texture with no depth buffer; for example, x1024 gives 1024 by 1024.
            _targetTex = new RenderTexture((int)_textureSize, (int)_textureSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            _fluidCam = GetComponent<UnityEngine.Camera>();
            if (_fluidCam == null)
            {
                _fluidCam = gameObject.AddComponent<UnityEngine.Camera>();
            }

            _fluidCam.clearFlags = CameraClearFlags.SolidColor;
            // Areas with nothing on the culling layers clear to 0.5 in every channel.
            _fluidCam.backgroundColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            _fluidCam.renderingPath = RenderingPath.Forward;

            _fluidCam.cullingMask = _cullingMask;
            _fluidCam.targetTexture = _targetTex;
            // A pitch of 90 looks straight down, so the image maps to world X and Z.
            _fluidCam.transform.rotation = Quaternion.Euler(90, 0, 0);
            _fluidCam.orthographic = true;
            _fluidCam.orthographicSize = _rippleDistance;
            _fluidCam.nearClipPlane = 1;
            _fluidCam.farClipPlane = 500;

            _fluidCam.useOcclusionCulling = false;
            _fluidCam.allowHDR = false;
            _fluidCam.allowMSAA = false;
            // Kept disabled until ActiveRipples requests frames.
            _fluidCam.enabled = false;
            // Until CameraManager exists, _mainCamera stays null and LateUpdate skips
            // repositioning but still publishes the globals.
            yield return new WaitUntil(() => CameraManager.Instance != null);

            _mainCamera = UnityEngine.Camera.main.gameObject;
        }

        private void OnEnable()
        {
            Shader.EnableKeyword("WATER_RIPPLES_ON");
        }

        private void OnDisable()
        {
            Shader.DisableKeyword("WATER_RIPPLES_ON");
        }

        public void ActiveRipples()
        {
            _renderFrames = 2;
        }

        private void LateUpdate()
        {
            if (_renderFrames > 0)
            {
                if (_mainCamera != null)
                {
                    Vector3 position = _mainCamera.transform.position;
                    
                    // Move the render texture forward a quarter of the total range.
                    // This helps us fit more in the render and makes it easier to
                    // see things in front of us compared to a centered render.
                    Vector3 forwardOffset = position + _mainCamera.transform.forward * _rippleDistance * 0.5f;
                    // Only X and Z take the offset. For example, _rippleDistance 64 puts the
                    // centre up to 32 units ahead, so the square reaches about 96 ahead and 32
                    // behind the main camera.
                    position.x = forwardOffset.x;
                    position.z = forwardOffset.z;
                    
                    // Lift it up above the character, since we don't want a full 3d render.
                    position.y += 100;

                    // An attempt to eliminate camera jitter while still having the water react to the character.
                    if (_stablizeFluidCam)
                    {
                        // World size of one texel, for example 64 * 2 / 1024 = 0.125. Subtracting
                        // the remainder floors the position onto that grid.
                        float coordinateSize = _rippleDistance * 2f / (int)_textureSize;
                        float posXRemainder = Mathf.Repeat(position.x, coordinateSize);
                        float posZRemainder = Mathf.Repeat(position.z, coordinateSize);
                        position.x -= posXRemainder;
                        position.z -= posZRemainder;
                    }
                    else
                    {
                        // For example, 1024 / 64 = 16, so positions round to the nearest 1/16
                        // unit, which is half a texel because the texture spans 2 *
                        // _rippleDistance.
                        float ratio = (int) _textureSize / (float) _rippleDistance;
                        position.x = Mathf.Round(position.x * ratio) / ratio;
                        position.z = Mathf.Round(position.z * ratio) / ratio;    
                    }

                    transform.position = position;
                    transform.rotation = Quaternion.Euler(90, 0, 0);
                    _fluidCam.orthographicSize = _rippleDistance;
                }

                // The keyword is re-enabled on every rendering frame because idle frames disable
                // it.
                Shader.EnableKeyword("WATER_RIPPLES_ON");
                Shader.SetGlobalTexture("_WaterRippleTexture", _targetTex);
                Shader.SetGlobalMatrix("_WaterRippleMatrix", _fluidCam.worldToCameraMatrix);
                Shader.SetGlobalVector("_WaterRipplePos", transform.position);
                Shader.SetGlobalFloat("_WaterRippleSize", _fluidCam.orthographicSize);

                Shader.SetGlobalTexture("_WaterRippleTex", _fluidCam.targetTexture);

                // The enabled camera renders this frame. The count drops by one, so a single
                // ActiveRipples call yields two rendered frames.
                _fluidCam.enabled = true;
                _renderFrames--;
            }
            else
            {
                // Idle frames also disable the keyword, overriding the one set in OnEnable.
                _fluidCam.enabled = false;
                Shader.DisableKeyword("WATER_RIPPLES_ON");
            }
        }
    }
}
