/*
 * Drives a FancyScrollView of costumes. UpdateData sorts the given costumes by scroll order and
 * then price, builds one cell per costume and fills each with its preview, price and unlock state.
 * Selection is kept as an index into the sorted array. Moves ask the ScrollPositionController to
 * scroll, and when the controller reports a selected item, the index is updated and
 * OnCostumeChanged is raised with that costume. UpdateData must run before SelectedCostume or
 * RefreshData are used, since both read the costume array.
 */
using Playful.SuperLucky.Player;
using Playful.SuperLucky.UnlockTracking;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI.Extensions;

namespace Playful.SuperLucky.Ui.Costume
{
    public class CostumeScrollView : FancyScrollView<CostumeCellDto>
    {
        [Serializable]
        public class CostumeSelectionChangedEvent : UnityEvent<PlayerCostume> { }
        [Tooltip("Event that fires when selected costume changes")]
        public CostumeSelectionChangedEvent OnCostumeChanged;

        [SerializeField]
        private ScrollPositionController _scrollPositionController;

        private int _selectedIndex = 0;
        private PlayerCostume[] _availableCostumes;

        private const float ScrollDuration = 0.35f;


        /// <summary>
        /// Getting resets an out-of-range index to 0 and returns the first costume, for example
        /// index 5 with three costumes. Setting scrolls instantly; a costume missing from the array
        /// gives index -1, which is passed on to the scroll controller.
        /// </summary>
        public PlayerCostume SelectedCostume
        {
            get 
            {
                if (_selectedIndex >= _availableCostumes.Length || _selectedIndex < 0) {
                    _selectedIndex = 0;
                }
                return _availableCostumes[_selectedIndex]; 
            }
            set 
            {
                _selectedIndex = GetCostumeIndex(value);
                SelectItem(_selectedIndex, true);
            }
        }

        /// <summary>
        /// Returns -1 when no data has been set or the costume is absent. It searches the sorted
        /// array with Array.IndexOf.
        /// </summary>
        public int GetCostumeIndex(PlayerCostume costume) {
            if (_availableCostumes == null) {
                return -1;
            }
            return Array.IndexOf(_availableCostumes, costume);
        }

        public void MoveSelection(PlayerCostume costume) {
            SelectItem(GetCostumeIndex(costume), false);
        }

        /// <summary>
        /// The index is not clamped here, so a delta past either end reaches the scroll controller
        /// as it is.
        /// </summary>
        public void MoveSelection(int delta) {
            SelectItem(_selectedIndex + delta, false);
        }

        /// <summary>
        /// The index is stored before scrolling. A duration of 0 jumps at once; otherwise the
        /// scroll takes 0.35 seconds.
        /// </summary>
        private void SelectItem(int i, bool instant) {
            _selectedIndex = i;
            _scrollPositionController.ScrollToDynamic(i, instant ? 0 : ScrollDuration);
        }


        /// <summary>
        /// Orders by CostumeScrollOrder, then by Price. Costumes equal in both compare as 0, and
        /// Array.Sort may leave such costumes in any order.
        /// </summary>
        public int ComparePlayerCostumes(PlayerCostume a, PlayerCostume b) {

            if(a.CostumeScrollOrder < b.CostumeScrollOrder) {
                return -1;
            }
            else if(a.CostumeScrollOrder > b.CostumeScrollOrder) {
                return +1;
            }

            if(a.Price < b.Price) {
                return -1;
            }
            else if(a.Price > b.Price) {
                return +1;
            }
            return 0;
        }


        public void UpdateData(PlayerCostume[] costumes)
        {
            _availableCostumes = costumes;

            // Sorts in place on the array passed in, so the caller's array is reordered too.
            Array.Sort(_availableCostumes, ComparePlayerCostumes);
            
            // Creates a list of default cells with the same count; RefreshData then fills each
            // one.
            cellData = new List<CostumeCellDto>(new CostumeCellDto[_availableCostumes.Length]);
            _scrollPositionController.SetDataCount(cellData.Count);
            RefreshData();
        }

        public void RefreshData()
        {
            for (var i = 0; i < cellData.Count; i++)
            {
                // Cells are indexed in step with the sorted costumes, so cell i always describes
                // _availableCostumes[i].
                PlayerCostume costume = _availableCostumes[i];
                CostumeCellDto cell = cellData[i];

                cell.PreviewImage = costume.PreviewImage;
                cell.Price = costume.Price;
                cell.CurrentState = GetUnlockState(costume);

                cellData[i] = cell;
            }
            UpdateContents();
        }


        /// <summary>
        /// Hides the base Awake with new and calls it first, then subscribes to the controller's
        /// position and selection events.
        /// </summary>
        private new void Awake()
        {
            base.Awake();
            _scrollPositionController.OnUpdatePosition.AddListener(UpdatePosition);
            _scrollPositionController.OnItemSelected.AddListener(UpdateItemSelected);
        }

        /// <summary>
        /// Called by the scroll controller; listeners get the costume at the same sorted index.
        /// </summary>
        private void UpdateItemSelected(int index) {
            _selectedIndex = index;

            // notify listeners
            if (OnCostumeChanged != null) {
                OnCostumeChanged.Invoke(_availableCostumes[index]);
            }
        }


        /// <summary>
        /// Unlocked costumes that should notify on unlock but have not yet been revealed show as
        /// Undiscovered, and so does every costume that is not unlocked. Unlocked costumes the
        /// player does not own show as Locked, and the rest show as Owned.
        /// </summary>
        public CostumeCellDto.State GetUnlockState(PlayerCostume costume)
        {
            UnlockableContentManager.UnlockResult result = costume.UnlockStatus;

            // Tell apart a costume that is unlocked but never revealed from one that is locked
            if(result.Result == UnlockableContentManager.UnlockResultType.Unlocked
                && costume.GetShouldNotifyOnUnlock() 
                && !costume.GetHasBeenRevealed())
            {
                return CostumeCellDto.State.Undiscovered;
            }

            // The player possibly doesn't know this costume exists, so just return undiscovered
            if(result.Result != UnlockableContentManager.UnlockResultType.Unlocked)
            {
                return CostumeCellDto.State.Undiscovered;
            }
            else if (!PlayerCostumeManager.Instance.DoesPlayerOwnCostume(costume))
            {
                return CostumeCellDto.State.Locked;
            }

            return CostumeCellDto.State.Owned;
        }
    }
}
