/*
 * Shows the player's keyboard and mouse bindings as a scrollable list and hands the selected one
 * to a picker button that rebinds it. UpdateLabels rebuilds the entries from the player and global
 * action sets, clamps the selection, passes the chosen entry to the picker and fills a window of
 * labels around it. OnEnable routes the listen callbacks of each action set to the picker and
 * refreshes the list after picker clicks. The arrows get MouseCollider components so their clicks
 * reach OnClicked, which scrolls through the inherited DoInput. While the picker is listening,
 * UpdateLabels and SetSelection both hold the current entry still.
 */
namespace Playful.SuperLucky.Ui
{
    using UnityEngine;
    using Playful.Events;
    using System.Collections.Generic;
    using I2.Loc;
    using InControl;
    using Playful.SuperLucky.Input;
    using Playful.SuperLucky.UI;
    using System;
    using TMPro;

    /// <summary>
    /// A list of localization tokens that can be scrolled through ingame
    /// </summary>
    public class UIKeyBindingList : UIScrollList, IMouseClickable
    {
        /// <summary>
        /// One rebindable action, the binding chosen to be replaced, and the text shown for it. It
        /// is a struct, so a change such as BuildDisplayName only reaches the list if it is made
        /// before the entry is added.
        /// </summary>
        public struct KeyBindingEntry
        {
            public PlayerAction Action;
            public BindingSource bindingToReplace;
            public string ActionName;
            public string DisplayName;
            public string BindingValue;
            public string LocTerm;
            public string BindingLocTerm;

            /// <summary>
            /// Sets DisplayName to the translated action text, then " : ", then the translated
            /// binding.
            /// </summary>
            public void BuildDisplayName()
            {
                string translatedActionName;
                I2.Loc.LocalizationManager.TryGetTermTranslation(this.LocTerm, out translatedActionName);

                string translatedBindingName = I2.Loc.LocalizationManager.GetTranslationForMouseKeyboardBinding(this.bindingToReplace);

                // if we couldn't get a translation, fallback to non core map method
                if (string.IsNullOrEmpty(translatedActionName))
                {
                    translatedActionName = this.LocTerm;
                }

                DisplayName = translatedActionName + " : " + translatedBindingName;
            }
        }

        #region PUBLIC_PROPERTIES
        /// <summary>
        /// Entries in list order, kept index-aligned with ListChoices because AddBindingsToList
        /// always adds to both together.
        /// </summary>
        [SerializeField]
        List<KeyBindingEntry> _allBindings = new List<KeyBindingEntry>();
        #endregion

        #region PRIVATE_PROPERTIES

        /// <summary>
        /// Labels shown on each side of the selected entry, so with five labels the selection sits
        /// in the middle one.
        /// </summary>
        const int _numEdgeFieldsToShowOnEachSide = 2;
        /// <summary>
        /// Mouse controls that may be listed for rebinding. Any other mouse binding on an action is
        /// passed over while the code searches for one to show.
        /// </summary>
        static readonly Mouse[] AllowedMouseRebindings = new Mouse[] {
            Mouse.LeftButton,
            Mouse.RightButton,
            Mouse.MiddleButton,
            Mouse.PositiveScrollWheel,
            Mouse.NegativeScrollWheel,
            Mouse.Button4,
            Mouse.Button5,
            Mouse.Button6,
            Mouse.Button7,
            Mouse.Button8,
            Mouse.Button9
        };

        [SerializeField]
        List<TMP_Text> _visibleLabels;
        [SerializeField]
        GameObject _upArrow;
        [SerializeField]
        GameObject _downArrow;
        const string _arrowBloopTrigger = "Bloop";
        [SerializeField]
        float _scrollCooldown;
        [SerializeField]
        UIBindKeyEntryOnClick _activePickerButton;
        bool _isRemapping;

        #endregion

        #region METHODS

        private void Start()
        {
            base.Start();
            GameObject mouseCatcherObject;
            mouseCatcherObject = _upArrow.gameObject;
            // Each arrow gets a MouseCollider whose click receiver is this object.
            mouseCatcherObject.AddComponent<MouseCollider>().SetClickReceiver(gameObject);
            mouseCatcherObject = _downArrow.gameObject;
            mouseCatcherObject.AddComponent<MouseCollider>().SetClickReceiver(gameObject);
        }

        GameObject mousedOverGO = null;

        /// <summary>
        /// Scrolls by the hovered arrow. The up arrow passes +1 on the y axis to DoInput, and any
        /// other hovered object passes -1. With nothing hovered, the click is ignored.
        /// </summary>
        public void OnClicked(Vector3 mousePosition)
        {
            if (!mousedOverGO)
            {
                return;
            }

            if (mousedOverGO == _upArrow.gameObject)
            {
                DoInput(0f, 1f);
            }
            else
            {
                DoInput(0f, -1f);
            }
        }

        public void OnMouseEntered(GameObject enteredObj)
        {
            mousedOverGO = enteredObj;
        }

        /// <summary>
        /// Clears the hover target whichever object was exited.
        /// </summary>
        public void OnMouseExited(GameObject exitedObj)
        {
            mousedOverGO = null;
        }

        public void SetCurrentBindingEntryDisplayName(string name)
        {
            // Picks the centre label. With five labels, (5 - 1) / (5 / 2) = 4 / 2 = 2, which is
            // the label UpdateLabels fills with the selected entry.
            int currentLabelIndex = (_visibleLabels.Count - 1) / (_visibleLabels.Count / 2);
            _visibleLabels[currentLabelIndex].text = name;
        }

        /// <summary>
        /// While the picker is listening for new input, passes -1 to the base selection instead of
        /// the requested index.
        /// </summary>
        public override void SetSelection(int index)
        {
            if (_activePickerButton != null && _activePickerButton.IsListening)
            {
                base.SetSelection(-1);
            }
            else
            {
                base.SetSelection(index);
            }
        }

        /// <summary>
        /// Adds one entry per action that has a usable keyboard or mouse binding. Actions without
        /// one are left out of both lists.
        /// </summary>
        void AddBindingsToList(PlayerActionSet set, string namePrefix = "")
        {
            foreach (PlayerAction action in set.Actions)
            {
                if (string.Compare(action.Name, "Aim") == 0)
                {
                    continue;
                }
                var entry = new KeyBindingEntry();
                BindingSource bindingToReplace = null;
                string control = string.Empty;
                // Takes the first binding, in the action's own order, that is either a key binding
                // or an allowed mouse binding. Controller bindings and other mouse controls are
                // skipped.
                foreach (BindingSource binding in action.Bindings)
                {
                    BindingSourceType deviceType = binding.BindingSourceType;
                    if (deviceType == BindingSourceType.MouseBindingSource)
                    {
                        MouseBindingSource mouseBinding = binding as MouseBindingSource;
                        if (mouseBinding != null)
                        {
                            if (System.Array.IndexOf(AllowedMouseRebindings, mouseBinding.Control) >= 0)
                            {
                                bindingToReplace = binding;
                                control = "mouse_" + mouseBinding.Control.ToString();
                                break;
                            }
                        }
                    }
                    else if (deviceType == BindingSourceType.KeyBindingSource)
                    {
                        bindingToReplace = binding;
                        KeyBindingSource keyBinding = binding as KeyBindingSource;
                        if (keyBinding != null)
                        {
                            // Only the first included key of the combination goes into the term.
                            control = "Key_" + keyBinding.Control.GetInclude(0).ToString();
                        }
                        break;
                    }
                }

                if (bindingToReplace != null)
                {
                    entry.Action = action;
                    entry.bindingToReplace = bindingToReplace;
                    // DisplayName starts as the raw action name and is then replaced by
                    // BuildDisplayName.
                    entry.ActionName = entry.DisplayName = action.Name;
                    entry.LocTerm = action.LocTerm;
                    entry.BindingValue = bindingToReplace.Name;
                    entry.BindingLocTerm = control;

                    // Must run before Add, since the list stores a copy of the struct.
                    entry.BuildDisplayName();
                    _allBindings.Add(entry);
                    ListChoices.Add(entry.DisplayName);
                }
            }
        }

        /// <summary>
        /// Limits listening to keys and mouse buttons and sends the found, added and rejected
        /// callbacks to the picker button. A modifier such as Shift can be bound on its own.
        /// </summary>
        void ConfigureListenOptionsForActionSet(BindingListenOptions options)
        {
            options.IncludeControllers = false;
            options.IncludeKeys = true;
            options.IncludeMouseButtons = true;
            options.OnBindingFound = _activePickerButton.OnBindingFound;
            options.OnBindingAdded = _activePickerButton.OnBindingAdded;
            options.OnBindingRejected = _activePickerButton.OnBindingRejected;
            options.IncludeModifiersAsFirstClassKeys = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Each enable starts on the first entry.
            ScrollListSelectionIndex = 0;

            if (_activePickerButton != null)
            {
                // Configures all three action sets so a rebind in any of them reports to the
                // picker, although only the player and global sets are listed.
                ConfigureListenOptionsForActionSet(GlobalInputManager.GlobalActions.ListenOptions);
                ConfigureListenOptionsForActionSet(PlayerInputManager.PlayerActions.ListenOptions);
                ConfigureListenOptionsForActionSet(UIInputManager.UIActions.ListenOptions);

                // Refreshes the labels after each picker click, so the list reflects any binding
                // changed through the picker.
                _activePickerButton.Events.RegisterEventHandler<UIClickEvent>(e =>
                {
                    UpdateLabels(0);
                });
            }
            UpdateLabels(0);
        }

        /// <summary>
        /// Arrow feedback: a positive delta clicks the down arrow, and zero or a negative delta
        /// clicks the up arrow.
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

        protected override void UpdateLabels(int selectionDelta)
        {
            // Skipped while the picker is listening, so the entry being rebound is not swapped out
            // from under it.
            if (_activePickerButton != null && _activePickerButton.IsListening) return;

            // Rebuilt from the live action sets on every update, player actions first and then
            // global ones.
            _allBindings.Clear();
            ListChoices.Clear();

            AddBindingsToList(PlayerInputManager.PlayerActions);
            AddBindingsToList(GlobalInputManager.GlobalActions);

            // Example: selection 3 with delta -1 gives 2. A move past either end stays on the
            // first or last entry.
            ScrollListSelectionIndex = Mathf.Clamp(ScrollListSelectionIndex + selectionDelta, 0, _allBindings.Count - 1);

            if (_activePickerButton != null)
            {
                // Hands the selected entry and its binding to the picker, which is the binding a
                // click will replace.
                _activePickerButton.KeyBinding = _allBindings[ScrollListSelectionIndex];
                _activePickerButton.bindingToReplace = _allBindings[ScrollListSelectionIndex].bindingToReplace;
            }

            for (int i = 0; i < _visibleLabels.Count; ++i)
            {
                // Label i shows entry selection + 2 - i. With selection 0, labels 0 to 2 show
                // entries 2, 1 and 0, while labels 3 and 4 (indexes -1 and -2) stay empty.
                int index = ScrollListSelectionIndex + _numEdgeFieldsToShowOnEachSide - i;
                bool outbounds = (index < 0 || index > ListChoices.Count - 1);

                _visibleLabels[i].text = string.Empty;
                if (!outbounds)
                {
                    // Gives each filled label the bold font for the current language. The font is
                    // left unchanged when the term or the font is missing.
                    TermData fontTermData = LocalizationManager.GetTermData(LocalizationManager.BoldFontTerm);
                    if (fontTermData != null)
                    {
                        string currentLanguage = LocalizationManager.CurrentLanguage;
                        int langIndex = LocalizationManager.GetAllLanguages().IndexOf(currentLanguage);
                        TMP_FontAsset newFont = FontManager.GetFont(fontTermData.GetTranslation(langIndex));
                        if (newFont != null)
                        {
                            _visibleLabels[i].font = newFont;
                        }
                    }
                    _visibleLabels[i].text = _allBindings[index].DisplayName;
                }
            }
        }
        #endregion
    }
}
