/*
 * Runs a feedback loop on the GPU to keep a cloud texture changing. Start builds two 512x512
 * single-channel float buffers and a colour output, publishes the output as the global shader
 * texture _DynamicCloudTex, and seeds the first buffer from _startTex. Every Update, pass 0 of
 * _blitMaterial reads whichever buffer holds the latest state and writes it into the other buffer.
 * Pass 1 then turns that new state into the output.
 */
using Playful.SuperLucky.Utilities;
using UnityEngine;

namespace Playful.SuperLucky.PostProcess {

    public class ProceduralClouds : MonoBehaviour {

        [SerializeField] private RenderTexture _cloudPing;
        /// <summary>
        /// Set only when Start creates the texture, so OnDestroy leaves alone any asset still
        /// referenced if Start never ran.
        /// </summary>
        private bool _destroyPing;

        [SerializeField] private RenderTexture _cloudPong;
        private bool _destroyPong;

        [SerializeField] private RenderTexture _cloudFinal;
        private bool _destroyFinal;

        [SerializeField] private Material _blitMaterial;
        [SerializeField] private Texture2D _startTex;

        /// <summary>
        /// True while _cloudPing holds the newest state; it flips every frame.
        /// </summary>
        private bool _even = true;

        #region Unity functions

        private void Start() {
            _cloudPing = new RenderTexture(512, 512, 0, RenderTextureFormat.RFloat) {
                wrapMode = TextureWrapMode.Repeat
            };
            _destroyPing = true;
            _cloudPong = new RenderTexture(512, 512, 0, RenderTextureFormat.RFloat) {
                wrapMode = TextureWrapMode.Repeat
            };
            _destroyPong = true;

            // Final output
            _cloudFinal = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGB32) {
                wrapMode = TextureWrapMode.Repeat
            };
            _destroyFinal = true;

            Shader.SetGlobalTexture("_DynamicCloudTex", _cloudFinal);
            Graphics.Blit(_startTex, _cloudPing);
        }

        private void OnDestroy() {
            if (_destroyPing) {
                Destroy(_cloudPing);
            }
            if (_destroyPong) {
                Destroy(_cloudPong);
            }
            if (_destroyFinal) {
                Destroy(_cloudFinal);
            }
        }

        private void Update() {
            if (_even) {
                _even = false;
                Graphics.Blit(_cloudPing, _cloudPong, _blitMaterial, 0);
                Graphics.Blit(_cloudPong, _cloudFinal, _blitMaterial, 1);
            } else {
                _even = true;
                Graphics.Blit(_cloudPong, _cloudPing, _blitMaterial, 0);
                Graphics.Blit(_cloudPing, _cloudFinal, _blitMaterial, 1);
            }
        }

        #endregion
    }
}
