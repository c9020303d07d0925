/*
 * Runs a fluid simulation in a mesh's texture space and shows the result as fog on this object's
 * renderer. Start allocates ping-pong fluid textures, a fog output and three world-space property
 * maps, renders those maps once through a temporary camera, processes the tangent map, then seeds
 * the simulation from the start texture. Each Update advances the simulation through fixed
 * material passes, writes the fog texture and binds it, with the mask, through a property block.
 * The texture fields are serialized, but Start replaces them with new textures, which OnDestroy
 * releases.
 */
using UnityEngine;using Playful.Unity.Extensions;

namespace Playful.SuperLucky.Effects
{
    [RequireComponent(typeof(MeshRenderer))]
    public class GhostFog : MonoBehaviour
    {
        [SerializeField] Material _fogMaterial;
        [SerializeField] int _size = 512;
        [SerializeField] int _jacobiItterations = 1;

        [SerializeField] Texture2D _startTexture;
        [SerializeField] Texture2D _maskTexture;

        [SerializeField] RenderTexture _fluidTexturePing;
        [SerializeField] RenderTexture _fluidTexturePong;
        [SerializeField] RenderTexture _fogTexture;

        [SerializeField] RenderTexture _worldPos;
        [SerializeField] RenderTexture _worldBiNormal;
        [SerializeField] RenderTexture _worldTangent;

        Renderer _renderer;
        MaterialPropertyBlock _mpb;
        UnityEngine.Camera _camera;

        Shader _replacementShader;
        RenderBuffer[] _mrt;

        public Renderer GetRenderer()
        {
            return _renderer;
        }

        /// <summary>
        /// Creates a child camera at this object's origin, looking along its forward axis, that
        /// draws a 200×200-unit orthographic box (−100..100 deep) with the 'IsFog' replacement
        /// shader into all three world-space maps at once; needs _mrt and _worldPos from Start.
        /// </summary>
        void BuildCamera()
        {
            var cameraHolder = new GameObject("Camera");
            var cameraTransform = cameraHolder.transform;

            cameraTransform.parent = gameObject.transform;
            cameraTransform.localPosition = Vector3.zero;
            cameraTransform.localRotation = Quaternion.identity;

            _camera = cameraHolder.AddComponent<UnityEngine.Camera>();
            _camera.renderingPath = RenderingPath.Forward;

            _camera.clearFlags = CameraClearFlags.SolidColor;
            _camera.backgroundColor = new Color(0, 0, 0, 0);
            _camera.depth = -10000f;
            _camera.nearClipPlane = -100f;
            _camera.farClipPlane = 100f;
            _camera.orthographic = true;
            _camera.orthographicSize = 100;

            _replacementShader = Shader.Find("Hidden/RenderFogProperties");

            _camera.SetReplacementShader(_replacementShader, "IsFog");
            _camera.enabled = false;

            // the camera stays disabled; the buffers are rendered manually
            _camera.SetTargetBuffers(_mrt, _worldPos.depthBuffer);
        }

        void RenderMaps()
        {
            _camera.Render();
        }

        void Start()
        {
            var format = RenderTextureFormat.ARGBHalf;

            // Repeat wrapping makes sampling past an edge read from the opposite edge.
            _fluidTexturePing = new RenderTexture(_size, _size, 0, format);
            _fluidTexturePing.wrapMode = TextureWrapMode.Repeat;
            _fluidTexturePing.Create();

            _fluidTexturePong = new RenderTexture(_size, _size, 0, format);
            _fluidTexturePong.wrapMode = TextureWrapMode.Repeat;
            _fluidTexturePong.Create();

            _fogTexture = new RenderTexture(_size, _size, 0, RenderTextureFormat.ARGBHalf);
            _fogTexture.wrapMode = TextureWrapMode.Repeat;
            _fogTexture.Create();

            _worldPos = new RenderTexture(_size, _size, 0, RenderTextureFormat.ARGBFloat);
            _worldPos.Create();

            _worldBiNormal = new RenderTexture(_size, _size, 0, RenderTextureFormat.ARGB32);
            _worldBiNormal.Create();

            _worldTangent = new RenderTexture(_size, _size, 0, RenderTextureFormat.ARGB32);
            _worldTangent.Create();

            // The array order fixes the render target slots: 0 position, 1 binormal, 2 tangent.
            _mrt = new RenderBuffer[]
            {
                _worldPos.colorBuffer,
                _worldBiNormal.colorBuffer,
                _worldTangent.colorBuffer
            };

            Graphics.Blit(_startTexture, _fluidTexturePing);

            _renderer = GetComponent<Renderer>();
            _mpb = new MaterialPropertyBlock();

            // BuildCamera reads _mrt and _worldPos, so it must follow the allocations above.
            BuildCamera();
            RenderMaps();

            //very hacky, but the capsule UV space for x and y axis arent equal in space
            //this skews the edge detection. But instead of doing something clean, we can just
            //increase our edge detection strength similar to screen space edge detection
            //techniques. This isnt a clean solution but works
            var pass = 4;

            // Ten pass-4 blits alternate between the tangent map and pong as scratch; the even
            // count leaves the result back in _worldTangent.
            Graphics.Blit(_worldTangent, _fluidTexturePong, _fogMaterial, pass);
            Graphics.Blit(_fluidTexturePong, _worldTangent, _fogMaterial, pass);
            Graphics.Blit(_worldTangent, _fluidTexturePong, _fogMaterial, pass);
            Graphics.Blit(_fluidTexturePong, _worldTangent, _fogMaterial, pass);
            Graphics.Blit(_worldTangent, _fluidTexturePong, _fogMaterial, pass);
            Graphics.Blit(_fluidTexturePong, _worldTangent, _fogMaterial, pass);
            Graphics.Blit(_worldTangent, _fluidTexturePong, _fogMaterial, pass);
            Graphics.Blit(_fluidTexturePong, _worldTangent, _fogMaterial, pass);
            Graphics.Blit(_worldTangent, _fluidTexturePong, _fogMaterial, pass);
            Graphics.Blit(_fluidTexturePong, _worldTangent, _fogMaterial, pass);

            // Pong holds scratch data from the tangent passes, so it is reset to the start state
            // as well.
            Graphics.Blit(_startTexture, _fluidTexturePong);

            // The maps are rendered only once; the camera object is destroyed while the textures
            // remain.
            Destroy(_camera.gameObject);
        }

        void Update()
        {
            // Passes per frame: 0 ping→pong, then the pass-1 pair for each iteration, 2 pong→ping,
            // 3 ping→fog; with _jacobiItterations = 1 that is five blits. The simulation state
            // ends each frame in ping, ready for the next.
            _fogMaterial.SetTexture("_WorldPosTex", _worldPos);
            _fogMaterial.SetTexture("_BiNormalTex", _worldBiNormal);
            _fogMaterial.SetTexture("_TangentTex", _worldTangent);
            _fogMaterial.SetFloat("_JacobiItterations", _jacobiItterations);

            //presap pass
            Graphics.Blit(_fluidTexturePing, _fluidTexturePong, _fogMaterial, 0);

            //jacobi pressure pass
            for (var i = 0; i < _jacobiItterations; i++)
            {
                // Each iteration is a pong→ping→pong pair, so the result stays in pong for pass 2
                // whatever the count; zero iterations goes straight to pass 2.
                Graphics.Blit(_fluidTexturePong, _fluidTexturePing, _fogMaterial, 1);
                Graphics.Blit(_fluidTexturePing, _fluidTexturePong, _fogMaterial, 1);
            }

            //final
            Graphics.Blit(_fluidTexturePong, _fluidTexturePing, _fogMaterial, 2);

            //apply effect
            Graphics.Blit(_fluidTexturePing, _fogTexture, _fogMaterial, 3);

            //assign _fogTexture to renderer
            _mpb.SetTexture("_MainTex", _fogTexture);
            _mpb.SetTexture("_MaskTex", _maskTexture);

            // Sets the fog and mask textures on this renderer alone, without changing its
            // materials.
            _renderer.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Releases only the textures created in Start; _startTexture and _maskTexture are not
        /// owned here.
        /// </summary>
        void OnDestroy()
        {
            if (_worldPos != null) Destroy(_worldPos);
            if (_worldBiNormal != null) Destroy(_worldBiNormal);
            if (_worldTangent != null) Destroy(_worldTangent);
            if (_fluidTexturePing != null) Destroy(_fluidTexturePing);
            if (_fluidTexturePong != null) Destroy(_fluidTexturePong);
            if (_fogTexture != null) Destroy(_fogTexture);
        }
    }
}
