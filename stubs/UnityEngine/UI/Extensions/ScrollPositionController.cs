// Stand-in for UnityEngine.UI.Extensions.ScrollPositionController: moves a scroll position to an item over a time,
// reporting each new position and then the item it settled on (clamped to the data, or wrapped when it loops).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class ScrollPositionController : UIBehaviour
    {
        [SerializeField] bool loop;
        [SerializeField] UpdatePositionEvent onUpdatePosition = new UpdatePositionEvent();
        [SerializeField] ItemSelectedEvent onItemSelected = new ItemSelectedEvent();

        int dataCount;
        float currentPosition, startPosition, targetPosition, scrollDuration, scrollTime;
        bool scrolling;

        public UpdatePositionEvent OnUpdatePosition { get { return onUpdatePosition; } }

        public ItemSelectedEvent OnItemSelected { get { return onItemSelected; } }

        public void SetDataCount(int count) { dataCount = count; }

        public void ScrollToDynamic(int index, float duration)
        {
            if (!loop) index = Mathf.Clamp(index, 0, Mathf.Max(0, dataCount - 1));
            startPosition = currentPosition;
            targetPosition = index;
            scrollDuration = duration;
            scrollTime = 0f;
            scrolling = true;
            if (duration <= 0f) Finish();
        }

        protected virtual void Update()
        {
            if (!scrolling) return;
            scrollTime += Time.unscaledDeltaTime;
            if (scrollTime >= scrollDuration) { Finish(); return; }
            float t = scrollTime / scrollDuration;
            currentPosition = Mathf.Lerp(startPosition, targetPosition, 1f - (1f - t) * (1f - t));
            onUpdatePosition.Invoke(currentPosition);
        }

        void Finish()
        {
            scrolling = false;
            currentPosition = targetPosition;
            onUpdatePosition.Invoke(currentPosition);
            int item = Mathf.RoundToInt(currentPosition);
            if (loop && dataCount > 0) item = ((item % dataCount) + dataCount) % dataCount;
            onItemSelected.Invoke(item);
        }

        [Serializable]
        public class UpdatePositionEvent : UnityEvent<float> { }

        [Serializable]
        public class ItemSelectedEvent : UnityEvent<int> { }
    }
}
