/*
 * Switches the shader on the font material of each TMP text on this object to the one for the
 * chosen mode. The shader table is loaded once with Shader.Find on the first enable of any
 * instance and kept in a static array that all instances share.
 */
using Playful.Unity.Debug;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Ui.Text
{
    public class TextShaderSwapper : MonoBehaviour
    {
        /// <summary>
        /// Values index ShaderPaths, so both lists must stay in the same order.
        /// </summary>
        public enum Mode
        {
            Default,
            Surface,
            Overlay,
            
            MobileDefault,
            MobileSurface,
            MobileOverlay
        }
        
        private static readonly string[] ShaderPaths = new[]
        {
            "TMPro/Distance Field ZTest",
            "TextMeshPro/Distance Field (Surface)",
            "TextMeshPro/Distance Field Overlay",
            "TextMeshPro/Mobile/Distance Field",
            "TextMeshPro/Mobile/Distance Field (Surface)",
            "TextMeshPro/Mobile/Distance Field Overlay"
        };

        private static UnityEngine.Shader[] _shaderAssets            = new UnityEngine.Shader[0];
        
        [SerializeField]
        private Mode _desiredMode = Mode.Default;

        private TMP_Text[] _textsToChange = new TMP_Text[0];

        /// <summary>
        /// Before the first OnEnable the text list is empty, so the new mode is only applied once
        /// the object is enabled.
        /// </summary>
        public void SetDesiredMode(Mode mode)
        {
            _desiredMode = mode;
            UpdateTexts();
        }

        private void OnEnable()
        {
		    if (_shaderAssets.Length == 0)
		    {
				// These are all supplied with the TMPro UI package from Unity.
				_shaderAssets = new Shader[ShaderPaths.Length];
				for (int i = 0; i < ShaderPaths.Length; ++i)
				{
				    _shaderAssets[i] = Shader.Find(ShaderPaths[i]);

				    // A shader that isn't found stays null in the table; the error is logged and
				    // the load is not retried.
				    if (_shaderAssets[i] == null)
				    {
				        DebugPlayful.LogErrorFormat("!!!! - Could not find Shader: {0}. Please fix this!", ShaderPaths[i]);
				    }
				}
			}


	        if (_textsToChange.Length == 0)
	        {
	            _textsToChange = GetComponents<TMP_Text>();
	        }

	        UpdateTexts();
        }

        public void UpdateTexts()
        {
            for (int i = 0; i < _textsToChange.Length; ++i)
            {
                _textsToChange[i].fontMaterial.shader = _shaderAssets[(int)_desiredMode];
                _textsToChange[i].SetVerticesDirty();
            }
        }
    }
}
