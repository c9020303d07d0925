/*
 * Builds a row or column of action prompts from a list of input controls. SetActions destroys
 * every existing cell, clones the template cell once per control in reversed order, then calls
 * RefreshActions. RefreshActions walks the cells with a running offset, leaving padding before
 * each cell and after the last one. In horizontal layout the offset moves towards negative X; in
 * vertical layout it moves towards positive Y. It then resizes the bar's RectTransform along that
 * axis to the absolute total, and the gamepad flag picks which binding metadata each cell shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using Playful.SuperLucky.Input;
using UnityEngine;

namespace Playful.SuperLucky.UI
{
    public class UIActionBar : MonoBehaviour
    {
        public enum Layout
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Pairs an input control with the cell instantiated to display it.
        /// </summary>
        private struct Item
        {
            public IInputControl Source;
            public UIActionBarCell Cell;
        }

        /// <summary>
        /// Template cell. Start hides it, and SetActions clones it under this transform once per
        /// action.
        /// </summary>
        [SerializeField] private UIActionBarCell _actionBarCell;
        [SerializeField] private Layout _layout;
        [SerializeField] private float  _cellPadding;

        RectTransform      _rectTransform;
        /// <summary>
        /// Cells currently shown, in layout order. SetActions destroys and rebuilds all of them.
        /// </summary>
        List<UIActionBar.Item> _actions = new List<UIActionBar.Item>();

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        void Start()
        {
            _actionBarCell.gameObject.SetActive(false);
        }

        public void SetActions(IInputControl[] actions, bool gamepad)
        {
            // Reversed because horizontal layout puts each later cell further left. For input A,
            // B, C the cells from the right edge are C, B, A, so they read A, B, C from left to
            // right.
            actions = actions.Reverse().ToArray();
        
            // Destroy takes effect at the end of the frame, so the old cells linger until then.
            // Clearing the list now keeps them out of this layout pass.
            _actions.ForEach(x => Destroy(x.Cell.gameObject));
            _actions.Clear();

            for (int i = 0; i < actions.Length;i++)
            {
                var item = new UIActionBar.Item();
                item.Source = actions[i];
                item.Cell   = Instantiate(_actionBarCell, transform);
                item.Cell.gameObject.SetActive(true);
                _actions.Add(item);
            }

            RefreshActions(gamepad);
        }
    
        /// <summary>
        /// Positions cells in list order and sizes the bar. Horizontal example with padding 10 and
        /// widths 50 and 30: the first cell sits at -10 and x becomes -60. The second cell sits at
        /// -70 and x becomes -100. Trailing padding makes it -110, so the bar width becomes 110.
        /// </summary>
        public void RefreshActions(bool gamepad)
        {
            float currentPosX = 0.0f;
            float currentPosY = 0.0f;

            foreach (var action in _actions)
            {
                action.Cell.gameObject.SetActive(true);
                switch (_layout)
                {
                    case Layout.Horizontal:       
                        currentPosX -= _cellPadding;
                        action.Cell.SetData(currentPosX, 0, action.Source.LocTerm, action.Source.GetActiveBindingMetaDatas(gamepad), gamepad);
                        // Width is read after SetData because SetData rebuilds the icons that
                        // Width adds up.
                        currentPosX -= action.Cell.Width;
                        break;
                    case Layout.Vertical:       
                        currentPosY += _cellPadding;
                        action.Cell.SetData(0, currentPosY, action.Source.LocTerm, action.Source.GetActiveBindingMetaDatas(gamepad),  gamepad);
                        currentPosY += action.Cell.Height;
                        break;
                    default:
                        break;
                }
            }

            // Adds the trailing padding, then resizes only the layout axis and keeps the other
            // dimension unchanged.
            switch (_layout)
            {
                case Layout.Horizontal:
                    currentPosX -=  _cellPadding;
                    _rectTransform.sizeDelta = new Vector2(Mathf.Abs(currentPosX), _rectTransform.sizeDelta.y);
                    break;
                case Layout.Vertical:       
                    currentPosY += _cellPadding;
                    _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, Mathf.Abs(currentPosY));
                    break;
                default:
                    break;
            }
        }
    }
}
