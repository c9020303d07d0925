/*
 * Replaces a Projector's shadow or glow with a prefab plane dropped onto the ground below by a
 * downward raycast. Start builds the plane either at once or staggered across up to five frames
 * when the scene needs projectile hacks. If the prefab is missing, the component removes itself.
 * Awake registers with DecalUpdateManager and OnDestroy unregisters and destroys the plane.
 * DoLateUpdateExpensive re-raycasts only when this object or the ground object moved.
 * DoLateUpdateCheap keeps the plane under the object at the last ground height and turns it. Both
 * wait for initialization and a main camera. The plane's alpha fades with height above the ground,
 * and every plane sits under one shared "_Shadows" object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Utility;
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    [RequireComponent(typeof(Projector))]
    public class ReplaceProjectorWithDecal : MonoBehaviour
    {
        /// <summary>
        /// Read only in CreateShadow: chooses the glow prefab and tints its emission with
        /// glowColor.
        /// </summary>
        public bool glow;

        public Color glowColor = Color.white;

        /// <summary>
        /// Collider object found under the decal by the last successful raycast. It is cleared when
        /// nothing is in range, and on enable.
        /// </summary>
        public GameObject LastHitObject;

        [SerializeField, Tooltip("Can force this instance to do its expensive ground check every frame in situations that require it (e.g. hovering above a moving platform)")] 
        private bool _forceRecalculateEveryFrame;

        [SerializeField, Tooltip("List of colliders to ignore, allows for prohibiting projecting the shadow decal to the object it belongs to (only use this if needed and dont make this more than a couple colliders)")]
        private List<Collider> _ignoredColliders;

        private Rigidbody _parentRigidbody;

        [NonSerialized]
        public bool UseBoldShadow;

        /// <summary>
        /// Shared across all instances; modulo _framesToStaggerAcross it gives each new instance's
        /// wait, e.g. the eighth instance (count 7) waits 2 frames.
        /// </summary>
        private static uint _currentCount;
        private const uint _framesToStaggerAcross = 5;
        private bool _initialized;
        /// <summary>
        /// Snapshot of the ground object's position, compared later to detect moving ground.
        /// </summary>
        private Vector3 _lastHitObjectPosition = Vector3.zero;

        private static GameObject _shadowParent;

        private static UnityEngine.Camera _mainCamera;

        /// <summary>
        /// Replaced by the projector's far clip plane in CreateShadow; it is the raycast length.
        /// </summary>
        private float _maxDistance = 4.0f;

        private const string BlendDistancePropertyName = "_BlendDistance";
        private const float BoldShadowBlendDistance = 5.0f;

        /// <summary>
        /// Position at the last raycast. Starting at zero makes the first expensive update
        /// recalculate unless the object sits near the world origin.
        /// </summary>
        private Vector3 _lastPosition = Vector3.zero;
        /// <summary>
        /// Ground normal from the last hit, used by the cheap update to tilt the plane.
        /// </summary>
        private Vector3 _lastNormal = Vector3.up;

        public Vector3 LastHitPos;

        public Vector3 LastRayOrigin;

        /// <summary>
        /// Ground height plus offset from the last hit, reused by the cheap update instead of
        /// raycasting.
        /// </summary>
        public float _lastY;

        private bool _haveObject;
        private Projector _proj;
        private bool _disabled;
        private float _rangeSquared;
        private float _minDistance;
        private float _shadowRange;
        private float _distanceFromGround;
        /// <summary>
        /// Lifts the plane 0.075 units above the hit point.
        /// </summary>
        private static Vector3 SHADOW_OFFSET = new Vector3(0.0f,0.075f,0.0f);
        private GameObject _shadow;
        private MeshFilter _filter;
        /// <summary>
        /// Reused per-vertex colour buffer; only its alpha is changed after creation.
        /// </summary>
        private Color32[] _vertexColors;
        /// <summary>
        /// Far clip truncated to an int, used as the divisor for the height fade.
        /// </summary>
        private int _farClip;
        private static int _defaultLayer = -1;
        /// <summary>
        /// Fixed buffer, so at most 50 hits are considered per raycast.
        /// </summary>
        private RaycastHit[] _hits = new RaycastHit[50];

        [SerializeField, Tooltip("Zero's out the local position, this is the default behavior for some reason")]
        private bool _zeroOutPositionOnStart = true;

        private static GameObject GetShadowParent()
        {
            // Created lazily on first use and again whenever the shared parent has been destroyed,
            // since Unity's null check treats a destroyed object as null.
            if (_shadowParent == null)
            {
                _shadowParent = new GameObject();
                UnityEngine.Debug.Assert(_shadowParent != null);
                _shadowParent.name = "_Shadows";
            }

            return _shadowParent;
        }

        private static UnityEngine.Camera GetMainCamera()
        {
            // Camera.main is looked up again only after the cached camera becomes null.
            if (_mainCamera == null)
            {
                _mainCamera = UnityEngine.Camera.main;
            }

            return _mainCamera;
        }

        private void CheckForDOOLR()
        {
            // Applies only in one named level and only when the parent is named "Egg02". It makes
            // sure this object has a DisableOutsideOfLongRange, configured with Low importance,
            // unless an enabled one is already on this object or a parent.
            if (GameScenesInterface.InternalLevelName != "VV_EggRoll_D")
            {
                return;
            }
            if (transform.parent == null || transform.parent.name != "Egg02")
            {
                return;
            }

            DisableOutsideOfLongRange doolr = GetComponentInParent<DisableOutsideOfLongRange>();
            if (doolr != null && doolr.enabled)
            {
                return;
            }
            doolr = this.EnsureComponent<DisableOutsideOfLongRange>();
            doolr.Configure(true, DisableOutsideOfLongRange.Importance.Low);
        }

        private void Start()
        {
            if (_zeroOutPositionOnStart)
            {
                transform.localPosition = Vector3.zero;
            }

            // Any FaceDown component is removed as the decal takes over placement.
            FaceDown faceDown = GetComponent<FaceDown>();
            if (faceDown != null)
            {
                Destroy(faceDown);
            }

            // Kept so the ground raycast can skip hits on the body this decal belongs to.
            this._parentRigidbody = GetComponentInParent<Rigidbody>();

            if (Game.CurrentSceneNeedsProjectileHacks)
            {
                // Each new instance waits 0 to 4 frames before building its plane, spreading
                // creation cost across frames.
                StartCoroutine(StaggerStart(_currentCount % _framesToStaggerAcross));
                _currentCount++;
            }
            else
            {
                CreateShadow();
                if (this._shadow == null)
                {
                    // Without a plane the component removes itself; OnDestroy then unregisters it.
                    Destroy(this);
                    return;
                }
                CheckForDOOLR();
                this._initialized = true;
            }
        }

        private IEnumerator StaggerStart(uint framesToWait)
        {
            // One yield per frame, so framesToWait 0 builds the plane on the coroutine's first
            // step.
            for (uint i = 0u; i < framesToWait; i++)
            {
                yield return null;
            }

            this.CreateShadow();
            if (this._shadow == null)
            {
                Destroy(this);
                yield break;
            }
            CheckForDOOLR();
            this._initialized = true;
        }

        private void CreateShadow()
        {
            string prefabName = "ShadowPlane";
            if (glow)
            {
                prefabName = "GlowPlane";
            }

            GameObject shadowPrefab = GameDB.GetPrefab(prefabName);
            _proj = GetComponent<Projector>();
            // The projector is turned off so only the plane draws; its far clip becomes the
            // raycast length.
            _proj.enabled = false;
            _maxDistance = _proj.farClipPlane;
            _farClip = (int)_maxDistance;

            if (shadowPrefab == null)
            {
                // Returning with _shadow still null makes the caller destroy this component.
                return;
            }

            _shadow = Instantiate(shadowPrefab);
            if (glow)
            {
                Renderer glowRenderer = _shadow.GetComponent<MeshRenderer>();

                if (glowRenderer != null && glowRenderer.sharedMaterial.HasProperty("_EmissionColor"))
                {
                    // An instanced material is requested so the tint or blend distance does not
                    // change the prefab's shared material.
                    Material mat = MaterialInstanceController.RequestFirstInstancedMaterial(this, glowRenderer);
                    mat.SetColor("_EmissionColor", glowColor);
                }
            }
            else if (UseBoldShadow)
            {
                Renderer shadowRenderer = _shadow.GetComponent<Renderer>();

                if (shadowRenderer != null && shadowRenderer.sharedMaterial.HasProperty(BlendDistancePropertyName))
                {
                    Material mat = MaterialInstanceController.RequestFirstInstancedMaterial(this, shadowRenderer);
                    mat.SetFloat(BlendDistancePropertyName, BoldShadowBlendDistance);
                }
            }

            _filter = _shadow.GetComponent<MeshFilter>();
            if (_filter != null && _filter.sharedMesh != null)
            {
                // New Color32 values are all zero, so alpha is set to 255 to start the plane fully
                // opaque.
                _vertexColors = new Color32[_filter.mesh.vertices.Length];
                for (int i = 0; i < _vertexColors.Length; i++)
                {
                    _vertexColors[i].a = 255;
                }
                _filter.mesh.colors32 = _vertexColors;
            }
            else
            {
                _filter = null;
            }

            _shadow.name = "Shadow";
            _shadow.transform.position = transform.position;
            // The plane is parented here first so the inverse lossy scale below cancels this
            // object's scale. Reparenting under the shared parent afterwards keeps that world
            // scale.
            _shadow.transform.parent = transform;
            CalculateShadowPosition();

            transform.localScale = Vector3.one;

            // E.g. aspect ratio 1 and orthographic size 0.3 give a plane scale of (0.75, 0.75,
            // 0.75).
            Vector3 scalingFactor = new Vector3(_proj.aspectRatio * 0.75f, 0.75f, 0.75f) * (_proj.orthographicSize / 0.3f);

            scalingFactor.Scale(
                new Vector3(1 / transform.lossyScale.x, 1 / transform.lossyScale.y, 1 / transform.lossyScale.z)
                 );
            _shadow.transform.localScale = scalingFactor;

            _shadow.transform.parent = GetShadowParent().transform;

            // The plane faces the horizontal part of this object's up direction.
            Vector3 euler = transform.up;
            euler.y = 0;
            _shadow.transform.rotation = Quaternion.LookRotation(euler.normalized);
        }

        private void OnDisable()
        {
            if (_shadow != null)
            {
                _shadow.SetActive(false);
            }
        }

        private void OnEnable()
        {
            if (_shadow != null)
            {
                _shadow.SetActive(true);
            }
            // Forces ShouldRecalculate to return true on the next expensive update after
            // re-enabling. OnEnable runs before Start, so _shadow can still be null here.
            _haveObject = true;
            LastHitObject = null;
        }

        private void Awake()
        {
            DecalUpdateManager.Instance.RegisterDecal(this);
        }

        private void OnDestroy()
        {
            if (_shadow != null)
            {
                Destroy(_shadow);
                _shadow = null;
            }
            DecalUpdateManager.Instance.UnregisterDecal(this);
        }

        private void CalculateShadowPosition()
        {
            Vector3 pos;
            if (GetGroundPosition(out pos))
            {
                _shadow.SetActive(true);
                _shadow.transform.position = pos;
                if (_filter != null)
                {
                    // Alpha drops linearly with whole-unit height; e.g. ground y 2.075 (2), object
                    // y 5 and far clip 4 give 255 - 765/4 = 255 - 191 = 64.
                    int a = 255 - 255 * Mathf.Abs((int)pos.y - (int)transform.position.y) / _farClip;
                    for (int i = 0; i < _vertexColors.Length; i++)
                    {
                        _vertexColors[i].a = (byte)a;
                    }
                    _filter.mesh.colors32 = _vertexColors;
                }
                _lastY = pos.y;
            }
            else
            {
                _shadow.SetActive(false);
            }
        }

        private bool GetGroundPosition(out Vector3 pos)
        {
            // The ray starts 0.3 units above the object so ground level with or slightly above its
            // pivot is still hit.
            Ray ray = new Ray(transform.position + Vector3.up * 0.3f, Vector3.down);

            int hitCount = Physics.RaycastNonAlloc(ray, _hits, _maxDistance, GameConfiguration.LayerMaskForDefaultSurfaces);

            if (hitCount == 0)
            {
                pos = Vector3.zero;
                return false;
            }

            RaycastHit closestHit = new RaycastHit();
            // Sentinel just past the range. If no hit passes the filters it stays there, and the
            // check below reports no ground.
            float closestRayDist = _maxDistance + 1.0f;

            // RaycastNonAlloc does not sort its hits, so the nearest accepted hit along the ray is
            // picked by hand.
            for (int i = 0; i < hitCount; i++)
            {
                RaycastHit hit = _hits[i];

                Vector3 toHitPoint = hit.point - ray.origin;
                float currentRayDist = Vector3.Dot(toHitPoint, ray.direction);

                if (currentRayDist < 0)
                {
                    continue;
                }

                if (currentRayDist >= closestRayDist)
                {
                    continue;
                }

                //we really don't want to allow shadows to project onto the rigidbody they belong to
                if (_parentRigidbody != null && hit.rigidbody == _parentRigidbody)
                {
                    continue;
                }

                //we also dont want to allow the decal to try to project to THE OBJECT THE DECAL BELONGS TO!!!!!
                //if we want to just exclude certain colliders that we know about in serializefield
                if (_ignoredColliders != null && _ignoredColliders.Contains(hit.collider))
                {
                    continue;
                }

                closestRayDist = currentRayDist;
                closestHit = hit;
            }

            if (closestRayDist > _maxDistance)
            {
                LastHitObject = null;
                _haveObject = false;
                pos = Vector3.zero;
                return false;
            }

            pos = closestHit.point;
            pos = pos + SHADOW_OFFSET;

            LastHitPos = closestHit.point;
            // Records this object's position, not the ray origin 0.3 units above it.
            LastRayOrigin = transform.position;

            LastHitObject = closestHit.collider.gameObject;
            _lastHitObjectPosition = LastHitObject.transform.position;

            _haveObject = true;

            _lastNormal = closestHit.normal;

            return true;
        }

        bool ShouldRecalculate()
        {
            // Recalculates after moving more than about 0.316 units (squared distance above 0.1)
            // since the last raycast.
            float magsq = (transform.position - _lastPosition).sqrMagnitude;
            if (magsq > 0.1f)
            {
                return true;
            }
            if (_haveObject)
            {
                // Also recalculates when the ground object was destroyed or has moved, so the
                // plane follows moving platforms.
                if (LastHitObject == null || _lastHitObjectPosition != LastHitObject.transform.position)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// _initialized is set only after a plane exists, so both updates can use _shadow.
        /// </summary>
        private bool IsReadyToUpdate => _initialized && GetMainCamera() != null;

        public void DoLateUpdateExpensive()
        {
            if (!IsReadyToUpdate)
            {
                return;
            }

            if (ShouldRecalculate())
            {
                // _lastPosition changes only here, so slow drift adds up: at 0.1 units per frame
                // the fourth frame (0.16 squared) recalculates.
                CalculateShadowPosition();
                _lastPosition = transform.position;
            }
        }

        public void DoLateUpdateCheap()
        {
            if (!IsReadyToUpdate)
            {
                return;
            }

            // Follows the object horizontally every frame without raycasting, keeping the last
            // ground height.
            Vector3 pos = transform.position;
            pos.y = _lastY;
            _shadow.transform.position = pos;

            Vector3 up = transform.up;
            // Removes the part of up along the ground normal. An upright object over flat ground
            // leaves zero, and then the rotation is left unchanged.
            up -= Vector3.Dot(_lastNormal, up) * _lastNormal;

            if (!MathUtility.Approximately(up, Vector3.zero, 0.001f))
            {
                _shadow.transform.rotation = Quaternion.LookRotation(up, _shadow.transform.up);
            }
        }
    }
}
