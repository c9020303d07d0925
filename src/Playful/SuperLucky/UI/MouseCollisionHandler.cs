using Playful.SuperLucky.Input;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    /// <summary>
    /// Added to each child that receives a collider so Unity's mouse messages on that child reach
    /// the owning MouseCollider.
    /// </summary>
    public class MouseCollisionHandler : MonoBehaviour
    {
        private MouseCollider _parentCollider;

        /// <summary>
        /// Set this Childs Parent so it will inform the Parent about enter/exit mouse events etc.
        /// </summary>
        public MouseCollider ParentCollider
        {
            private get { return _parentCollider; }
            set { _parentCollider = value; }
        }

        /// <summary>
        /// ParentCollider must be set before the first mouse event; MouseCollider sets it as soon
        /// as it adds this component.
        /// </summary>
        private void OnMouseEnter()
        {
            _parentCollider.OnChildMouseEnter(gameObject);
        }

        private void OnMouseExit()
        {
            _parentCollider.OnChildMouseExit(gameObject);
        }

        private void OnMouseOver()
        {
            _parentCollider.OnChildMouseOver();
        }

    }
}
