/*
 * Swaps font styles and runs scale tweens on a TextMeshPro label as the hosting UI element is
 * hovered, clicked or disabled. Events registered in Awake and Start feed UpdateHoverState. It
 * picks a style from the hovered and disabled flags and remembers the hovered flag, so disable
 * changes, language changes and the end of a click tween can apply it again. Hovering an enabled
 * label runs a short overshooting scale tween, and leaving resets the scale to one. A click runs a
 * dip tween whose completion hands control back to UpdateHoverState.
 */
using UnityEngine;
using Playful.Events;
using Playful.SuperLucky.UI;
using Playful.SuperLucky.Gameplay;
using System.Linq;
using I2.Loc;
using TMPro;

namespace Playful.SuperLucky.UI
{
    /// <summary>
    /// UI Text style that matches UITextStyle, except for a TextMeshProUGUI text element.
    /// </summary>
    public class UITextMeshProUGUIStyle : Element
    {
        [SerializeField]
        private TMP_Text _label;
        
        [SerializeField]
        private FontStyleSheet _normalStyle;
        [SerializeField]
        private FontStyleSheet _hoveredStyle;
        [SerializeField]
        private FontStyleSheet _clickStyle;
        [SerializeField]
        private FontStyleSheet _disabledNormalStyle;
        [SerializeField]
        private FontStyleSheet _disabledHoverStyle;
        [SerializeField]
        private FontStyleSheet _disabledClickStyle;

        /// <summary>
        /// The hover curve runs from 1.5 down to 1, so the label overshoots the hover scale and
        /// then settles on it: progress 1.5 gives scale 1.225, and progress 1 gives 1.15.
        /// </summary>
        private AnimationCurve _hoverCurveAnim = AnimationCurve.Linear(0f, 1.5f, 1f, 1f);
        [SerializeField]
        private float _hoverTargetScale = 1.15f;

        private AnimationCurve _clickCurveAnim;
        private float _clickTargetScale = 1.1f;

        private bool _hovered;
        private bool _disabled;

        void Awake()
        {
            Events.RegisterEventHandler<UIDisabledEvent>(OnDisabled);
        }

        void Start()
        {
            // Joins two ease curves into one that rises from 0 to 1 by t = 0.5 and returns to 0 at
            // t = 1, used for the click dip.
            var allKeys = AnimationCurve.EaseInOut(0f, 0f, 0.5f, 1f).keys
                .Concat(AnimationCurve.EaseInOut(0.5f, 1f, 1f, 0f).keys);
            _clickCurveAnim = new AnimationCurve(allKeys.ToArray());

            Events.RegisterEventHandler<UISelectEvent>(OnSelected);
            Events.RegisterEventHandler<UIClickEvent>(OnClicked);

            UpdateHoverState(false);

            LocalizationManager.OnLocalizeEvent += OnLocalize;
        }

        void OnDestroy()
        {
            // Unsubscribes from the static localization event so it stops calling into this
            // destroyed component.
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        void OnSelected(UISelectEvent e)
        {
            UpdateHoverState(e.Selected);
        }

        void OnClicked(UIClickEvent e)
        {
            // Suppressed or disabled clicks leave style and scale untouched.
            if (!e.SuppressVisualFeedback && !_disabled)
            {
                TriggerClickTween();
            }
        }

        void OnDisabled(UIDisabledEvent e)
        {
            _disabled = e.Disabled;
            // Applies the style for the current hover state again so the disabled look takes
            // effect at once.
            UpdateHoverState(_hovered);
        }

        /// <summary>
        /// Updates the selected state of the UI element hosting this style, applying
        /// the relevant font style which should be set in the inspector.
        /// </summary>
        /// <param name="hovered"></param>
        private void UpdateHoverState(bool hovered)
        {
            if(hovered)
            {
                // When the label is disabled but no disabled hover style is set, this falls
                // through to the normal hovered style and its tween.
                if (_disabled && _disabledHoverStyle != null)
                {
                    _disabledHoverStyle.ApplyStyle(_label);
                } 
                else if(_hoveredStyle != null)
                {
                    _hoveredStyle.ApplyStyle(_label);
                    TweenToSelected();
                }
            }
            else
            {
                if(_disabled && _disabledNormalStyle != null)
                {
                    _disabledNormalStyle.ApplyStyle(_label);
                    _label.transform.localScale = Vector3.one; // terminate animations
                }
                else if (_normalStyle != null)
                {
                    _normalStyle.ApplyStyle(_label);
                    _label.transform.localScale = Vector3.one; // terminate animations
                }
            }

            _hovered = hovered;
        }

        /// <summary>
        /// Updates the currently applied font style whenever the language is changed.
        /// </summary>
        void OnLocalize()
        {
            UpdateHoverState(_hovered);
        }

        /// <summary>
        /// Simple lil' scale effect for when focus goes to us.
        /// </summary>
        void TweenToSelected()
        {
            Vector3 initialScale = _label.transform.localScale;
            Vector3 targetScale = initialScale * _hoverTargetScale;
            var hoverTween = GenericTween.Create(_label.transform, HoverTweenCb, 0.15f, true);
            hoverTween.ProgressConverter = TweenHoverProgressConverter;
        }

        void HoverTweenCb(float progress)
        {
            _label.transform.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * _hoverTargetScale, progress);
        }

        float TweenHoverProgressConverter(float t)
        {
            return _hoverCurveAnim.Evaluate(t);
        }

        void TriggerClickTween()
        {
            var clickTween = GenericTween.Create(_label.transform, ClickTweenCb, 0.1f, true);
            clickTween.ProgressConverter = TweenClickProgressConverter;
            clickTween.OnComplete = OnClickTweenComplete;

            if(_disabled && _disabledClickStyle != null)
            {
                _disabledClickStyle.ApplyStyle(_label);
            }
            else if (!_disabled && _clickStyle != null)
            {
                _clickStyle.ApplyStyle(_label);
            }
        }

        void ClickTweenCb(float progress)
        {
            // Along the click curve the scale goes from 1.15 to 1.1 at the midpoint and back to
            // 1.15 over 0.1 seconds.
            _label.transform.localScale = Vector3.LerpUnclamped(Vector3.one * _hoverTargetScale, Vector3.one * _clickTargetScale, progress);
        }

        float TweenClickProgressConverter(float t)
        {
            return _clickCurveAnim.Evaluate(t);
        }

        void OnClickTweenComplete()
        {
            // Restores the matching style after the click style; if the label is still hovered
            // this restarts the hover tween, otherwise the scale snaps back to one.
            UpdateHoverState(_hovered);
        }
    }
}
