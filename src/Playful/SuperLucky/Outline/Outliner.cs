/*
 * Marks this object's renderer for outlining by OutlineRenderer. Start creates a private opaque
 * outline material and wraps the renderer and material in an OutlineObject. Each Update copies
 * _color into the material and queues the object, because the renderer empties its queue after
 * every frame.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Outline
{
    [RequireComponent(typeof(Renderer))]
    public class Outliner : MonoBehaviour
    {
        public Color _color;

        private Material _mat;
        private Renderer _renderer;

        private OutlineRenderer _outlineRenderer;
        private OutlineRenderer.OutlineObject _outlineObject;

        // Use this for initialization
        void Start()
        {
            FindInstance();

            _mat = new Material(Shader.Find("Hidden/Outline/Opaque"));
            _mat.hideFlags = HideFlags.HideAndDontSave;

            _outlineObject = new OutlineRenderer.OutlineObject();
            _outlineObject._Renderer = gameObject.GetComponent<Renderer>();
            _outlineObject._Material = _mat;
        }

        private void FindInstance()
        {
            _outlineRenderer = OutlineRenderer.Instance;
        }

        // Update is called once per frame
        void Update()
        {
            _mat.SetColor("_Color", _color);

            if (_outlineRenderer == null)
            {
                // The renderer may run its Start after this component, so the lookup is retried
                // each frame until an instance exists.
                FindInstance();
            }

            // Skips the frame until an enabled OutlineRenderer exists.
            if (_outlineRenderer == null || !_outlineRenderer.isActiveAndEnabled) { return; }

            _outlineRenderer.DrawOutline(_outlineObject);
        }
    }
}
