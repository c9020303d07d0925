/*
 * Each time it is enabled, this builds a scrolling picker from the display's resolutions, keeping
 * one entry per distinct text before the '@' in a resolution's string. ListChoices and
 * _allResolutionsList stay index-aligned, so a label index also picks the matching Resolution.
 * UpdateLabels fills the visible labels around ScrollListSelectionIndex and pushes the middle
 * label's resolution into the picker button. Arrow hovers and clicks arrive through MouseCollider
 * callbacks and feed DoInput, and clicking the picker button refreshes the labels.
 */
using Playful.Events;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.Unity.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class UIResolutionList : UIScrollList, IMouseClickable
    {
        /// <summary>
        /// Label i shows entry ScrollListSelectionIndex + 2 - i, so label 0 shows the entry two
        /// past the selection and label 2 shows the selection itself.
        /// </summary>
        private const int _numEdgeFieldsToShowOnEachSide = 2;
        private const string _arrowBloopTrigger = "Bloop";
        private Resolution[] _allResolutions;
        private List<Resolution> _allResolutionsList = new List<Resolution>();
        [SerializeField] private List<TMP_Text> _visibleLabels;
        [SerializeField] private GameObject _upArrow;
        [SerializeField] private GameObject _downArrow;
        [SerializeField] private UISetResolutionOnClick _activePickerButton;
        /// <summary>
        /// This is set by OnMouseEntered and cleared on any exit, so a click with nothing hovered
        /// does nothing.
        /// </summary>
        private GameObject mousedOverGO;
        public override void Start()
        {
            base.Start();
            // The arrows get MouseCollider components at runtime that forward their mouse events
            // to this object.
            _upArrow.gameObject.AddComponent<MouseCollider>().SetClickReceiver(gameObject);
            _downArrow.gameObject.AddComponent<MouseCollider>().SetClickReceiver(gameObject);
        }

        public void OnClicked(Vector3 mousePosition)
        {
            if (mousedOverGO)
            {
                // Only the up arrow or its direct child scrolls by +1; any other hovered object
                // scrolls by -1.
                if (mousedOverGO == _upArrow.gameObject ||
                   mousedOverGO.transform.parent.gameObject == _upArrow.gameObject)
                {
                    DoInput(0, 1);
                }
                else
                {
                    DoInput(0, -1);
                }
            }

        }

        public void OnMouseEntered(GameObject enteredObj)
        {
            mousedOverGO = enteredObj;
        }

        public void OnMouseExited(GameObject exitedObj)
        {
            mousedOverGO = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // This shows all available resolutions
            _allResolutions = UnityEngine.Screen.resolutions;
            // The array is copied into a list because duplicates are removed from it in place
            // below.
            _allResolutionsList = new List<Resolution>(_allResolutions);
            ListChoices.Clear();

            // Clear extra trailing height information to remove dupes
            for (int i = 0; i < _allResolutionsList.Count; i++)
            {
                Resolution currentRes = _allResolutionsList[i];
                string currentResString = currentRes.ToString();

                // Cut res string down
                int indexOfIndiciator = currentResString.IndexOf("@", StringComparison.InvariantCultureIgnoreCase);
                // For a string like "1920 x 1080 @ 60Hz", '@' is at 12, so the first 11 characters
                // "1920 x 1080" are kept, dropping the space before '@'. With no '@' (IndexOf
                // gives -1), or with '@' at index 0 or 1, the whole string is kept.
                currentResString = currentResString.Substring(0, indexOfIndiciator > 1 ? indexOfIndiciator - 1 : currentResString.Length);
                if(ListChoices.Contains(currentResString)){
                    // Removing the duplicate and stepping i back keeps the list aligned with
                    // ListChoices and re-checks the element that shifted into slot i.
                    _allResolutionsList.RemoveAt(i);
                    i--;
                }else{
                    ListChoices.Add(currentResString);
                }
            }
            
            // The selection must be set before UpdateLabels, which clamps it and fills the labels
            // from it.
            SetStartSelection();

            UpdateLabels();
            
            if(_activePickerButton != null)
            {
                // A click on the picker button refreshes the labels, which re-applies the middle
                // entry's resolution to that button.
                _activePickerButton.Events.RegisterEventHandler<UIClickEvent>((e)=>
                {
                    UpdateLabels();
                });
            }
        }
        private void SetStartSelection()
        {
            // The last entry is the default when GraphicsSettings is missing or no width and
            // height match.
            ScrollListSelectionIndex = _allResolutionsList.Count - 1;
            if (GraphicsSettings.Instance == null) { return; }
            var resolution = GraphicsSettings.Instance.Resolution;

            // Try to match known current resolution
            for (var i = 0; i < _allResolutionsList.Count; ++i)
            {
                var r = _allResolutionsList[i];

                // Refresh rate is ignored, in the same way the duplicate collapsing above ignores
                // it.
                if (r.width == resolution.Width && r.height == resolution.Height)
                {
                    ScrollListSelectionIndex = i;
                    break;
                }
            }
        }
        /// <summary>
        /// A positive delta sends a click event to the down arrow; zero or a negative delta sends
        /// it to the up arrow.
        /// </summary>
        protected override void BloopArrow(int delta)
        {
            if (delta > 0)
            {
                _downArrow.transform.SendExplicitEvent(new UIClickEvent(_downArrow));
            }
            else
            {
                _upArrow.transform.SendExplicitEvent(new UIClickEvent(_upArrow));
            }
        }

        protected override void UpdateLabels(int selectionDelta = 0)
        {
            // Clamping keeps the selection inside the list; with 8 entries, index 7 plus a delta
            // of 1 stays at 7.
            ScrollListSelectionIndex = Mathf.Clamp(ScrollListSelectionIndex + selectionDelta, 0, _allResolutionsList.Count - 1);

            for (var i = 0; i < _visibleLabels.Count; ++i)
            {
                var index = ScrollListSelectionIndex + _numEdgeFieldsToShowOnEachSide - i;
                // Labels that fall past either end are left blank, and both lists are checked in
                // case their counts differ.
                var isOffList = index < 0 || index > ListChoices.Count - 1 || index > _allResolutionsList.Count - 1;
                _visibleLabels[i].text = string.Empty;

                if (!isOffList)
                {
                    _visibleLabels[i].text = ListChoices[index];
                    // With five labels, Count / 2 is 2 and index equals ScrollListSelectionIndex,
                    // so the button receives the selected resolution.
                    if (_activePickerButton != null && i == _visibleLabels.Count / 2)
                    {
                        _activePickerButton.SResolution = new GraphicsSettings.SResolution(_allResolutionsList[index]);
                    }
                }
            }
        }
    }
}
