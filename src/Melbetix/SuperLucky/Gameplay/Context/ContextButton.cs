/*
 * Keeps a context prompt placed at its parent's position plus an offset and turned to world
 * forward on every LateUpdate, and scales its mesh in or out when a ContextButtonEvent arrives.
 * Start caches the ScaleTo on MeshAnchor and registers the event handler, so MeshAnchor must carry
 * ScaleTo before any event is handled.
 */
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Context
{
    public class ContextButton : Element
    {
        [Tooltip("Anchor to attach the ContextButton. Must have the ScaleTo component")]
        public GameObject MeshAnchor;
        public GameObject ParticleEffectAnchor;
        /// <summary>
        /// Set by the owner through SetOffset; while it is zero the prompt sits exactly on its
        /// parent.
        /// </summary>
        private Vector3 _initialOffset = Vector3.zero;
        private ScaleTo scaleScript;
        
        private void Start()
        {
            scaleScript = MeshAnchor.GetComponent<ScaleTo>();
            
            Events.RegisterEventHandler<ContextButtonEvent>(OnContextButton);
        }

        public void SetOffset(Vector3 offset)
        {
            _initialOffset = offset;
        }
        
        public void UpdateTransform()
        {
            // Rotate to face the camera.
            transform.rotation = Quaternion.LookRotation(Vector3.forward);
            
            // Without a parent, only the rotation is applied and the position is left unchanged.
            if (transform.parent != null)
            {
                transform.position = transform.parent.position + _initialOffset;
            }

        }
        
        private void LateUpdate()
        {
            UpdateTransform();
        }

        private void OnContextButton(ContextButtonEvent e)
        {
            // The particle anchor is on only while the prompt is scaled in.
            scaleScript.DoScale(e.ScaleIn, e.Immediate);
            ParticleEffectAnchor.SetActive(e.ScaleIn);
        }
    }
}
