/*
 * Pairs a clipping collider with a validity flag that the constructor starts at true.
 */
using UnityEngine;

namespace Playful.SuperLucky.Camera
{
    public class RendererClippingInstance
    {
        public Collider ClipCollider;
        public bool IsStillValid;

        public RendererClippingInstance(Collider col)
        {
            this.ClipCollider = col;
            this.IsStillValid = true;
        }
    }
}
