using UnityEngine;
using TMPro;

namespace Playful.SuperLucky.Ui
{
    /// <summary>
    /// Text in sorting layers wont update its shader (in playmode and no playmode) when
    /// the y distance to a screenspace camera changes in a canvas (because of scrollrect).
    /// This hack will forcefully set the text dirty whenever the transform changed, so it will
    /// regenerate the underlying mesh (and this updating the shader and position)
    /// which in turn will update the z position of the vertex and makes
    /// it appear on top (or bottom if its a background) even while the object is moving.
    /// </summary>
    public class SetTextOnTransformChanged : MonoBehaviour
    {
        [SerializeField] TextMeshPro _textMeshPro;

        private void Start()
        {
            if (_textMeshPro == null)
                _textMeshPro = GetComponent<TextMeshPro>();
        }

        private void LateUpdate()
        {
            // hasChanged is never reset here, so once it turns true the text keeps rebuilding
            // every frame until something else clears it.
            if (_textMeshPro == null || !transform.hasChanged)
                return;

            // Assigning the same string marks the text dirty, which forces the mesh to regenerate.
            _textMeshPro.text = _textMeshPro.text;
        }
    }
}
