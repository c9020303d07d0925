/*
 * Renders one costume entry in a fancy scroll view. The cell shows the price, draws the preview
 * texture on four images, and selects an animator state that matches the costume's state. The
 * scroll view drives the cell through UpdatePosition, which scrubs a frozen "scroll" animation,
 * and through UpdateContent. Both inputs are stored so that OnEnable can reapply them. The
 * Play*Animation methods fire one-off triggers and reset all other triggers first, so that a
 * queued trigger cannot fire after them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Playful.SuperLucky.Ui.Costume
{
    public class CostumeScrollViewCell : FancyScrollViewCell<CostumeCellDto>
    {
        private const string BecomeDiscoveredTrigger = "TriggerBecomeDiscovered";
        private const string EquippedTrigger = "TriggerEquipped";
        private const string ErrorTrigger = "TriggerError";

        private readonly int scrollTriggerHash = Animator.StringToHash("scroll");

        [SerializeField] private Animator _scrollAnimator;
        [SerializeField] private TMPro.TextMeshProUGUI _price;
        [SerializeField] private RawImage _previewImage;
        [SerializeField] private RawImage _previewImageBg;
        [SerializeField] private RawImage _previewImageLocked;
        [SerializeField] private RawImage _lockIcon;
        [SerializeField] private RawImage _previewImageLockedBg;
        [SerializeField] private Animator _stateAnimator;
        /// <summary>
        /// The state triggers are mutually exclusive. UpdateContent and the Play* methods set at
        /// most one of them and reset the rest.
        /// </summary>
        private static readonly Dictionary<CostumeCellDto.State, string> StateTriggerMap = new Dictionary<CostumeCellDto.State, string>
        {
            {CostumeCellDto.State.Undiscovered, "TriggerUndiscovered"},
            {CostumeCellDto.State.Locked, "TriggerLocked"},
            {CostumeCellDto.State.Owned, "TriggerOwned"}
        };

        private float _scrollPosition;
        private CostumeCellDto? _cellData;

        private void Start()
        {
            // Stretches the cell to fill its parent with no offset, whatever layout the prefab
            // had.
            var rectTransformCache = (RectTransform)transform;
            rectTransformCache.anchorMax = Vector2.one;
            rectTransformCache.anchorMin = Vector2.zero;
            rectTransformCache.anchoredPosition3D = Vector3.zero;

            // Each cell gets its own copies of these materials, so assigning mainTexture in
            // UpdateContent changes only this cell and not every image that shares the original
            // material.
            _previewImageBg.material = new Material(_previewImageBg.material);
            _previewImageLocked.material = new Material(_previewImageLocked.material);
            _previewImageLockedBg.material = new Material(_previewImageLockedBg.material);
        }

        private void OnEnable()
        {
            // Reapplies the last scroll position and data so that a re-enabled cell shows the same
            // state it had before it was disabled.
            UpdatePosition(_scrollPosition);
            if (_cellData != null)
            {
                UpdateContent(_cellData.Value);
            }
        }

        public override void UpdateContent(CostumeCellDto itemData)
        {
            _cellData = itemData;

            // Free costumes and undiscovered costumes show no price. A price of 5 renders as "x5".
            if (itemData.Price == 0 || itemData.CurrentState == CostumeCellDto.State.Undiscovered)
            {
                _price.text = string.Empty;
            }
            else
            {
                _price.text = $"x{itemData.Price}";
            }

            _previewImage.texture = itemData.PreviewImage;
            _previewImage.SetAllDirty();

            _previewImageBg.material.mainTexture = itemData.PreviewImage;
            _previewImageBg.SetAllDirty();

            _previewImageLocked.material.mainTexture = itemData.PreviewImage;
            _previewImageLocked.SetAllDirty();

            _previewImageLockedBg.material.mainTexture = itemData.PreviewImage;
            _previewImageLockedBg.SetAllDirty();

            // Resetting the triggers that do not match keeps an earlier state's pending trigger
            // from firing after the new one.
            foreach (var stateTriggerEntry in StateTriggerMap)
            {
                if (stateTriggerEntry.Key == itemData.CurrentState)
                {
                    _stateAnimator.SetTrigger(stateTriggerEntry.Value);
                }
                else
                {
                    _stateAnimator.ResetTrigger(stateTriggerEntry.Value);
                }
            }
        }

        /// <summary>
        /// Skips silently when no state animator is assigned, unlike UpdateContent, which uses the
        /// animator without checking.
        /// </summary>
        public void PlayDiscoverAnimation()
        {
            if (_stateAnimator == null)
            {
                return;
            }

            foreach (var stateTriggerEntry in StateTriggerMap)
            {
                _stateAnimator.ResetTrigger(stateTriggerEntry.Value);
            }

            _stateAnimator.ResetTrigger(EquippedTrigger);
            _stateAnimator.ResetTrigger(ErrorTrigger);

            _stateAnimator.SetTrigger(BecomeDiscoveredTrigger);
        }

        public void PlayEquippedAnimation()
        {
            if (_stateAnimator == null)
            {
                return;
            }

            foreach (var stateTriggerEntry in StateTriggerMap)
            {
                _stateAnimator.ResetTrigger(stateTriggerEntry.Value);
            }

            _stateAnimator.ResetTrigger(BecomeDiscoveredTrigger);
            _stateAnimator.ResetTrigger(ErrorTrigger);
            _stateAnimator.SetTrigger(EquippedTrigger);
        }

        public void PlayErrorAnimation()
        {
            if (_stateAnimator == null)
            {
                return;
            }

            foreach (var stateTriggerEntry in StateTriggerMap)
            {
                _stateAnimator.ResetTrigger(stateTriggerEntry.Value);
            }

            _stateAnimator.ResetTrigger(BecomeDiscoveredTrigger);
            _stateAnimator.ResetTrigger(EquippedTrigger);
            _stateAnimator.SetTrigger(ErrorTrigger);
        }

        public override void UpdatePosition(float position)
        {
            // Jumps to the "scroll" state at the given normalized time on the default layer. Speed
            // 0 then freezes it, so the clip acts as a lookup curve from scroll position to pose;
            // for example, 0.5 shows the clip's midpoint.
            _scrollAnimator.Play(scrollTriggerHash, -1, position);
            _scrollAnimator.speed = 0;
            _scrollPosition = position;
        }
    }
}
