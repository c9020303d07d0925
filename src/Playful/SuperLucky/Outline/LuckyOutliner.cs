/*
 * Marks this object's renderer for drawing by LuckyOutlineRenderer, using a private transparent
 * outline material colored by _color. Start builds the OutlineObject once. Every Update queues it
 * again, since the renderer clears its queue after each frame.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Outline
{
    [RequireComponent(typeof(Renderer))]
    public class LuckyOutliner : MonoBehaviour
    {
        public Color _color;

        private Material _mat;
        private Renderer _renderer;

        private LuckyOutlineRenderer _outlineRenderer;
        private OutlineRenderer.OutlineObject _outlineObject;

        // Use this for initialization
        void Start()
        {
            FindInstance();

            _mat = new Material(Shader.Find("Hidden/Outline/Transparent"));
            _mat.hideFlags = HideFlags.HideAndDontSave;

            _outlineObject = new OutlineRenderer.OutlineObject();
            _outlineObject._Renderer = gameObject.GetComponent<Renderer>();
            _outlineObject._Material = _mat;
        }

        private void FindInstance()
        {
            _outlineRenderer = LuckyOutlineRenderer.Instance;
        }

        // Update is called once per frame
        void Update()
        {
            _mat.SetColor("_Color", _color);

            // Retries the singleton lookup each frame, since LuckyOutlineRenderer may set Instance
            // in a Start that runs after this one.
            if (_outlineRenderer == null)
            {
                FindInstance();
                if (_outlineRenderer == null) { return; }
            }

            // While the renderer is disabled nothing is queued, so its list does not grow without
            // a LateUpdate to empty it.
            if (_outlineRenderer.isActiveAndEnabled)
            {
                _outlineRenderer.DrawOutline(_outlineObject);
            }
        }
    }
}
