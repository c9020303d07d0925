/*
 * Draws two indicator objects beside a selected UI target and pulses them outward. SetTarget finds
 * the target's child TMP_Text and optional UISlider, then turns the indicators on or off. While
 * the component is enabled, Update feeds a ping-pong time value into UpdatePosition, which places
 * the indicators at the horizontal edges of the text, or of the slider bar when that is wider.
 * EnableIndicators switches the component together with both indicators, so Update only runs while
 * a target with text is set.
 */
using UnityEngine;
using TMPro;

namespace Playful.SuperLucky.UI 
{
    /// <summary>
    /// Extremely simple highlight tool: Basically just indicators to the side of a TMPro Text element.
    /// </summary>
    public class UISelectionHighlight : MonoBehaviour 
    {
        [SerializeField]
        GameObject _leftSideIndicator;
        [SerializeField]
        GameObject _rightSideIndicator;

        TMP_Text _targetText;
        GameObject _target;
        UISlider _sliderTarget;

        RectTransform _leftTransform;
        RectTransform _rightTransform;

        const float EDGE_MARGIN = 0.03f;
        float _pulseDistance = 0.25f;

        void Start()
        {
            EnableIndicators(false);
        }

        public void SetTarget(GameObject target)
        {
            if(target == null)
            {
                EnableIndicators(false);
                _target = null;
                _targetText = null;
                _sliderTarget = null;
                return;
            }

            _target = target;
            // Without a TMP_Text anywhere under the target, the branch below turns the highlight
            // off, so a UISlider on its own is not enough.
            _targetText = target.GetComponentInChildren<TMP_Text>();
            _sliderTarget = target.GetComponent<UISlider>();

            // Only enable if we got a valid target...
            if(_targetText != null)
            {
                UpdatePosition(0.0f);
                EnableIndicators(true);
            }
            else
            {
                EnableIndicators(false);
            }
        }

        void Update()
        {
            if(_targetText == null)
            {
                EnableIndicators(false);
                return;
            }

            const float rate = 2f;
            // With rate 2, t climbs from 0 to 1 in half a second and falls back over the next
            // half, using unscaled time so the pulse is unaffected by Time.timeScale.
            float t = Mathf.PingPong(Time.unscaledTime * rate, 1.0f);
            UpdatePosition(t);
        }

        void UpdatePosition(float t)
        {
            Bounds textBounds = _targetText.textBounds;

            if(_sliderTarget != null)
            {
                Bounds sliderBarBounds = _sliderTarget.GetSliderBarBounds();
                if (sliderBarBounds.size.x > textBounds.size.x)
                {
                    textBounds = sliderBarBounds;
                }
            }

            // Hides both indicators when the bounds are near empty; a size of (0.3, 0.2, 0) has
            // squared magnitude 0.13 and stays visible.
            _leftSideIndicator.SetActive(textBounds.size.sqrMagnitude > 0.1f);
            _rightSideIndicator.SetActive(textBounds.size.sqrMagnitude > 0.1f);

            Vector3 targetPosition = _target.transform.localPosition;
            float textXScale = _targetText.rectTransform.localScale.x;

            float margin = EDGE_MARGIN * textXScale;
            // Bounds are scaled by the text's local x scale: min.x of -2 with scale 0.5 gives
            // margin 0.015 and minX -1.015, which the pulse pushes to -1.265 at t = 1.
            float minX = textBounds.min.x * textXScale - margin;
            float maxX = textBounds.max.x * textXScale + margin;

            float pulseMinX = Mathf.SmoothStep(minX, minX - _pulseDistance, t);
            float pulseMaxX = Mathf.SmoothStep(maxX, maxX + _pulseDistance, t);

            _leftSideIndicator.transform.localPosition = new Vector3(pulseMinX, targetPosition.y, targetPosition.z);
            _rightSideIndicator.transform.localPosition = new Vector3(pulseMaxX, targetPosition.y, targetPosition.z);
        }

        void EnableIndicators(bool enable)
        {
            this.enabled = enable;
            _leftSideIndicator.SetActive(enable);
            _rightSideIndicator.SetActive(enable);
        }
    }
}
