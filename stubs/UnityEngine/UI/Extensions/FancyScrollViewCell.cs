// Stand-in for UnityEngine.UI.Extensions.FancyScrollViewCell<TData>: one cell of a FancyScrollView, told its data and its position.
namespace UnityEngine.UI.Extensions
{
    public class FancyScrollViewCell<TData> : MonoBehaviour
    {
        public int DataIndex { get; set; }

        public virtual void SetVisible(bool visible) { gameObject.SetActive(visible); }

        public virtual void UpdateContent(TData itemData) { }

        public virtual void UpdatePosition(float position) { }
    }
}
