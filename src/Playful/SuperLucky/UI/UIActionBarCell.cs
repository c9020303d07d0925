/*
 * Renders one action prompt: a localized label plus binding icons cloned from a hidden template
 * icon. SetData clears the previous icons and creates one per binding metadata that has an image,
 * placing each at a running X offset that moves left by each icon's width. It sets each icon's key
 * text and applies the action term to the label on the first imaged binding. When showSingleIcon
 * is set it stops after that first icon, then moves the cell by the given offsets and forces a
 * layout rebuild. Width adds the icon widths to the cell's own width so the bar can space cells.
 */
using System.Collections.Generic;
using I2.Loc;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Ui.Text;
using Playful.Unity.Debug;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.UI
{
    public class UIActionBarCell : MonoBehaviour
    {
        [SerializeField] private Localize    _actionText;
        [SerializeField] private RawImage    _actionIcon;

        RectTransform _rectTransform;

        /// <summary>
        /// Icons created by the last SetData call; the next call destroys them.
        /// </summary>
        private List<RawImage> _actionIcons = new List<RawImage>();

        private const float MultiIconPadding = 0f;

        /// <summary>
        /// Cell width plus the width of each icon that does not compare equal to null. For example,
        /// a cell 80 wide with two 32-wide icons gives 144.
        /// </summary>
        public float Width
        {
            get
            {
                var result = _rectTransform.sizeDelta.x;
                for (var i = 0; i < _actionIcons.Count; i++)
                {
                    var actionIcon = _actionIcons[i];
                    if (actionIcon != null)
                    {
                        result += actionIcon.rectTransform.sizeDelta.x;
                    }
                }

                return result;
            }
        }

        public float Height => _rectTransform.sizeDelta.y;

        public void SetData(float offsetX, float offsetY, string term, List<InControlExtensions.InControlBindingMetaData> metaDatas, bool showSingleIcon)
        {
            _actionIcons.ForEach(x => Destroy(x.gameObject));
            _actionIcons.Clear();

            // With no metadata it returns early. The icons are already cleared, and the label,
            // position and layout stay as they were.
            if (metaDatas.Count == 0)
            {
                DebugPlayful.LogError("Failed to SetData because metaData is null");
                return;
            }

            var isFirstIcon = true;
            var totalOffsetX = 0f;
            foreach (var metaData in metaDatas)
            {
                // A binding without an image gets no icon, does not move the offset and does not
                // set the label. If no binding has an image, the label is never updated.
                if (metaData.BindingImage == null)
                {
                    continue;
                }

                var newIconGo = Instantiate(_actionIcon.gameObject, _actionIcon.transform.parent);
                newIconGo.SetActive(true);
                var newActionIcon = newIconGo.GetComponent<RawImage>();
                _actionIcons.Add(newActionIcon);

                // The offset is applied before this icon's size is set, so it only reflects
                // earlier icons. Widths 32 and 40 place the icons at 0 and -32.
                newActionIcon.rectTransform.anchoredPosition = new Vector2(totalOffsetX, newActionIcon.rectTransform.anchoredPosition.y);

                // Assign Texture and Icon size
                newActionIcon.texture = metaData.BindingImage;
                newActionIcon.rectTransform.sizeDelta = metaData.DesiredIconSize;

                // Assign Key Text
                if (string.IsNullOrEmpty(metaData.KeyTerm))
                {
                    // Each clone copies the template's text, so an empty key term explicitly
                    // blanks it.
                    var textComponent = HelperFunctions.FindComponent<TextMeshProUGUI>(newActionIcon); ;
                    textComponent.text = string.Empty;
                }
                else
                {
                    var textComponent = HelperFunctions.FindComponent<TextMeshProUGUI>(newActionIcon);
                    textComponent.text = metaData.KeyTerm;
                }

                // Calculate Size
                totalOffsetX -= newActionIcon.rectTransform.sizeDelta.x;
                
                // Assign Action Text
                if (isFirstIcon)
                {
                    _actionText.GetComponent<TMP_Text>().font = null;
                    _actionText.SetTerm(term, _actionText.mTermSecondary);
                    isFirstIcon = false;

                    // When showSingleIcon is set (the bar passes its gamepad flag here), only the
                    // first imaged binding gets an icon.
                    if (showSingleIcon)
                    {
                        break;
                    }
                }
            }

            // X is replaced outright by offsetX, while Y adds offsetY to the cell's current Y.
            _rectTransform.anchoredPosition = new Vector2(offsetX, _rectTransform.anchoredPosition.y + offsetY);
            // Rebuilds layout immediately so any layout-driven sizes are current when the bar
            // reads Width or Height right after this call.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);

            // The shader swapper is optional and is only refreshed when present.
            var shaderSwapper = _actionText.GetComponent<TextShaderSwapper>();
            if (shaderSwapper != null)
            {
                shaderSwapper.UpdateTexts();
            }
        }

        /// <summary>
        /// Hides the template icon so that only its clones are ever visible.
        /// </summary>
        void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _actionIcon.gameObject.SetActive(false);
        }
    }
}
