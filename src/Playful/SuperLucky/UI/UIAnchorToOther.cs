/*
 * Each LateUpdate, including in edit mode, moves this object to a fractional point of another
 * RectTransform's rect. Anchors 0,0 give the rect's min corner, 1,1 its max corner and 0.5,0.5 its
 * center. With no target assigned the component disables itself.
 */
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    [ExecuteInEditMode]
    public class UiAnchorToOther : MonoBehaviour
    {
        [SerializeField] private RectTransform _other;
        [SerializeField] [Range(0f, 1f)] private float _xAnchor;
        [SerializeField] [Range(0f, 1f)] private float _yAnchor;

        void LateUpdate()
        {
            if (_other == null)
            {
                // Disabling stops further LateUpdate calls; the component has to be re-enabled
                // after a target is assigned.
                enabled = false;
                return;
            }

            var r = _other.rect;
            var v = r.size;
            v.x *= _xAnchor;
            v.y *= _yAnchor;
            transform.position = _other.TransformPoint(r.min + v);
        }
    }
}
