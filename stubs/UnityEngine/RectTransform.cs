// Stand-in for UnityEngine.RectTransform: a Transform with anchors, pivot and size; its rect is worked out from its parent's.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);
        Vector2 _sizeDelta = new Vector2(100f, 100f);

        /// <summary>
        /// Changing anchors or pivot keeps localPosition here, so anchoredPosition shifts; Unity
        /// keeps anchoredPosition and moves the object instead.
        /// </summary>
        public Vector2 anchorMin { get { return _anchorMin; } set { _anchorMin = value; } }

        public Vector2 anchorMax { get { return _anchorMax; } set { _anchorMax = value; } }

        public Vector2 pivot { get { return _pivot; } set { _pivot = value; } }

        public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; } }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 anchorRef = AnchorReference();
                return new Vector2(localPosition.x - anchorRef.x, localPosition.y - anchorRef.y);
            }
            set
            {
                Vector2 anchorRef = AnchorReference();
                localPosition = new Vector3(value.x + anchorRef.x, value.y + anchorRef.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentSize());
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 ParentSize()
        {
            var p = parent as RectTransform;
            return p == null ? Vector2.zero : p.rect.size;
        }

        // The point of the parent's rect that the anchors mark (between them by the pivot), in the parent's local space.
        Vector2 AnchorReference()
        {
            var p = parent as RectTransform;
            if (p == null) return Vector2.zero;
            Rect pr = p.rect;
            Vector2 anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            return pr.position + Vector2.Scale(anchor, pr.size);
        }
    }
}
