/*
 * Shows a texture through a per-instance copy of a projection material, fades it over a set
 * lifetime and then deactivates its own GameObject. Start can first reject the spawn when the
 * player's most heavily weighted clip on animator layer 0 is not a run clip. Otherwise
 * SetupProjection builds the material copy with the texture and blend modes and assigns it to the
 * mesh renderer. Update then writes the fade fraction and elapsed time into that copy each frame,
 * and OnDestroy frees it.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Effects
{
    public class ProjectedTexture : MonoBehaviour
    {
        [SerializeField] Material _projectedMaterial;
        [SerializeField] Texture _projectedTexture;
        [SerializeField] MeshRenderer _meshRenderer;
        [SerializeField] UnityEngine.Rendering.BlendMode _SourceBlendMode = UnityEngine.Rendering.BlendMode.One;
        [SerializeField] UnityEngine.Rendering.BlendMode _DestBlendMode = UnityEngine.Rendering.BlendMode.One;
        [SerializeField] float _LifeTime = 1.0f;
        [SerializeField] bool _OnlySpawnIfPlayerIsRunning;

        private Material _instancedMaterial;
        /// <summary>
        /// Negative means the fade has not started. Update captures Time.time on its first frame
        /// and sets this back to -1 on finish, so a later re-enable starts a fresh fade.
        /// </summary>
        private float _StartTime = -1.0f;

        private void Start()
        {
            if (_OnlySpawnIfPlayerIsRunning)
            {
                //Don't show up if the player's dominant animation clip isn't a run.
                bool foundRunning = false;
                float biggestWeight = 0;
                PlayerController p = PlayerController.Instance;
                if (p != null && p.VisualController != null && p.VisualController.Animator != null)
                {
                    AnimatorClipInfo[] clips = p.VisualController.Animator.GetCurrentAnimatorClipInfo(0);
                    for (int i = 0; i < clips.Length; i++)
                    {
                        // Only a strictly heavier clip replaces the current pick, so the result
                        // reflects the heaviest clip (the first one on ties). With no player,
                        // visual controller or animator the flag stays false and the object is
                        // hidden.
                        if (clips[i].weight > biggestWeight)
                        {
                            biggestWeight = clips[i].weight;
                            foundRunning = clips[i].clip.name.Contains("FoxRun");
                        }
                    }
                }
                if (!foundRunning)
                {
                    gameObject.SetActive(false);
                    return;
                }
            }
            SetupProjection();
        }

        private void OnDestroy()
        {
            if (_instancedMaterial != null)
            {
                DestroyImmediate(_instancedMaterial);
            }
        }

        protected virtual void SetupProjection()
        {
            if (_meshRenderer == null)
            {
                return;
            }
            // Destroying any earlier copy keeps a repeated or overridden setup from leaving
            // orphaned materials behind.
            if (_instancedMaterial != null)
            {
                DestroyImmediate(_instancedMaterial);
            }

            // A copy lets each instance hold its own texture, blend modes and fade without
            // changing the shared source material.
            _instancedMaterial = new Material(_projectedMaterial);
            _instancedMaterial.SetTexture("_MainTex", _projectedTexture);
            _instancedMaterial.SetInt("_SrcBlendMode", (int)_SourceBlendMode);
            _instancedMaterial.SetInt("_DstBlendMode", (int)_DestBlendMode);
            _instancedMaterial.SetFloat("_FadeAmt", 0.0f);
            _meshRenderer.sharedMaterial = _instancedMaterial;
        }

        void OnEnabled()
        {
            if (_meshRenderer == null)
            {
                gameObject.SetActive(false);
            }
            if (_projectedMaterial == null)
            {
                gameObject.SetActive(false);
            }
            if (_projectedTexture == null)
            {
                gameObject.SetActive(false);
            }
            if (!gameObject.active)
            {
                DebugPlayful.LogError("Invalid settings on ProjectedTexture " + gameObject);
            }
        }

        void Update()
        {
            // A lifetime of zero or less skips the fade entirely, so the object stays shown.
            if (_LifeTime > 0)
            {
                if (_StartTime < 0.0f)
                {
                    _StartTime = Time.time;
                    _instancedMaterial.SetFloat("_StartTime", _StartTime);
                }
                // Fraction of the lifetime used, clamped to 0..1; e.g. a lifetime of 2 with 1.5
                // seconds elapsed gives 0.75.
                float z = Mathf.Clamp01((Time.time - _StartTime) / _LifeTime);

                if (z >= 0.999f)
                {
                    _StartTime = -1;
                    gameObject.SetActive(false);
                }
                else
                {
                    _instancedMaterial.SetFloat("_FadeAmt", z);
                    _instancedMaterial.SetFloat("_ElapsedTime", Time.time - _StartTime);
                }
            }
        }
    }
}
