/*
 * Gives a UI element scale-pulse and sprite feedback. Start subscribes to click and select events,
 * and caches the image's current sprite only when both an image and a hover sprite are assigned.
 * Selection swaps between that cached sprite and the hover sprite. Both clicks and selection
 * changes play the same short scale pulse.
 */
using Playful.Events;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Ui;
using Playful.Unity.Audio;
using UnityEngine;

namespace Playful.SuperLucky.UI
{
    public class UIButtonStyle : Element
    {
        [SerializeField]
        private UnityEngine.UI.Image _targetImage;

        [SerializeField]
        private Sprite _hoverStateSprite;
        private Sprite _normalStateImage;

        [SerializeField]
        private float _clickTargetScale = 1.15f;
        /// <summary>
        /// The curve starts at 1.5 and falls linearly to 1.0, so tween progress overshoots past 1
        /// and then settles.
        /// </summary>
        private AnimationCurve _clickAnimCurve = AnimationCurve.Linear(0.0f, 1.5f, 1.0f, 1.0f);

        private void Start()
        {
            Events.RegisterEventHandler<UIClickEvent>(OnClicked);
            Events.RegisterEventHandler<UISelectEvent>(OnSelected);

            if (_targetImage != null && _hoverStateSprite != null)
            {
                _normalStateImage = _targetImage.sprite;
            }
        }

        private void OnClicked(UIClickEvent e)
        {
            TriggerClickTween();
        }

        private void OnSelected(UISelectEvent e)
        {
            if (_targetImage != null && _hoverStateSprite != null)
            {
                // Deselecting restores the cached sprite; without a hover sprite nothing is swapped.
                _targetImage.sprite = e.Selected ? _hoverStateSprite : _normalStateImage;
            }
            TriggerClickTween();
        }

        private void TriggerClickTween()
        {
            var originalScale = transform.localScale;
            var targetScale = originalScale * _clickTargetScale;

            var tweenInstance = GenericTween.Create(transform, ClickTweenCb, 0.15f, true);
            tweenInstance.ProgressConverter = TweenProgressConverter;
        }

        /// <summary>
        /// Scales from Vector3.one, not from the current scale. With the default 1.15, a curve
        /// value of 1.5 gives a scale of 1 + 0.15 × 1.5 = 1.225, and the end value of 1.0 leaves
        /// 1.15.
        /// </summary>
        private void ClickTweenCb(float progress)
        {
	        gameObject.transform.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * _clickTargetScale, progress);
        }

        /// <summary>
        /// Maps the tween's linear time through _clickAnimCurve so the pulse follows the curve's
        /// shape.
        /// </summary>
        private float TweenProgressConverter(float t)
        {
            return _clickAnimCurve.Evaluate(t);
        }
    }
}
