/*
 * Shows the supported languages as a scrollable list, with each name written in its own language
 * and bold font, and passes the selected language code to a picker button. OnEnable loads the
 * language names and codes, starts the selection on the current language and registers a refresh
 * for picker clicks. UpdateLabels clamps the selection, sets the picker's code and fills the
 * labels around it. Arrow clicks and BloopArrow scroll and give feedback the same way the
 * key-binding list does, plus a sound.
 */
namespace Playful.SuperLucky.Ui
{
    using UnityEngine;
    using Playful.Events;
    using System.Collections.Generic;
    using I2.Loc;
    using Playful.SuperLucky.Input;
    using Playful.SuperLucky.UI;
    using Playful.SuperLucky.Global;
    using System;
    using Playful.Unity.Debug;
    using Playful.Unity.Audio;
    using TMPro;

    /// <summary>
    /// A list of localization tokens that can be scrolled through ingame
    /// </summary>
    public class UILanguageList : UIScrollList, IMouseClickable
    {
        #region PUBLIC_PROPERTIES

        #endregion

        #region PRIVATE_PROPERTIES

        /// <summary>
        /// Labels on each side of the selected language; label i shows language selection + 2 - i.
        /// </summary>
        const int _numEdgeFieldsToShowOnEachSide = 2;

        [SerializeField]
        List<string> _allLanguageCodes;
        [SerializeField]
        List<TextMeshProUGUI> _visibleLabels;
        [SerializeField]
        GameObject _upArrow;
        [SerializeField]
        GameObject _downArrow;
        [SerializeField]
        float _scrollCooldown;
        [SerializeField]
        UISwapLanguageOnClick _activePickerButton;

        /// <summary>
        /// Audio event posted each time an arrow bloops.
        /// </summary>
        static readonly string _sfxChangeSelection = "ui_options_menu_select_Play";

        #endregion

        void Start()
        {
            base.Start();
            _upArrow.AddComponent<MouseCollider>().SetClickReceiver(gameObject);
            _downArrow.AddComponent<MouseCollider>().SetClickReceiver(gameObject);
        }

        GameObject mousedOverGO = null;

        public void OnClicked(Vector3 mousePosition)
        {
            if (!mousedOverGO)
            {
                return;
            }

            // A hovered child of the up arrow also counts as the up arrow. Anything else scrolls
            // down.
            if (mousedOverGO == _upArrow.gameObject || mousedOverGO.transform.parent.gameObject == _upArrow.gameObject)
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

        public void OnMouseExited(GameObject exitedObj)
        {
            mousedOverGO = null;
        }

        protected void OnEnable()
        {
            ListChoices = GameConfiguration.GetSupportedLanguages();
            _allLanguageCodes = GameConfiguration.GetSupportedLanguages();

            // Replaces each supported language with its code, keeping positions aligned with
            // ListChoices.
            for (int i = 0; i < _allLanguageCodes.Count; ++i)
            {
                _allLanguageCodes[i] = LocalizationManager.GetLanguageCode(_allLanguageCodes[i]);
            }

            // Starts on the current language. If its code is not found, IndexOf gives -1, which
            // UpdateLabels clamps to 0.
            ScrollListSelectionIndex = _allLanguageCodes.IndexOf(LocalizationManager.CurrentLanguageCode);

            UpdateLabels(0);
            if( _activePickerButton != null)
            {
                _activePickerButton.Events.RegisterEventHandler<UIClickEvent>(e =>
                {
                    UpdateLabels(0);
                });
            }
        }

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

            PlayfulAudio.PostEvent(_sfxChangeSelection);
        }

        protected override void UpdateLabels(int selectionDelta)
        {
            // With four languages, selection 3 plus delta 1 stays at 3.
            ScrollListSelectionIndex = Mathf.Clamp(ScrollListSelectionIndex + selectionDelta, 0, _allLanguageCodes.Count - 1);

            if (_activePickerButton != null)
            {
                _activePickerButton.LanguageCode = _allLanguageCodes[ScrollListSelectionIndex];
            }

            for (int i = 0; i < _visibleLabels.Count; ++i)
            {
                // With selection 1 and at least four languages, labels 0 to 4 map to languages 3,
                // 2, 1, 0 and -1, so the last label stays empty.
                int index = ScrollListSelectionIndex + _numEdgeFieldsToShowOnEachSide - i;
                bool outbounds = (index < 0 || index > ListChoices.Count - 1);

                _visibleLabels[i].text = string.Empty;
                if (!outbounds)
                {
                    // Term keyed by the language code, whose translations hold that language's
                    // display name.
                    var termData = LocalizationManager.GetTermData(_allLanguageCodes[index]);
                    
                    // we need to look up the language code in the local strings sheet
                    // to get the correct localized string for this language's readable name

                    int langIndex = LocalizationManager.GetSourceContaining(LocalizationManager.BoldFontTerm).GetLanguageIndex(ListChoices[index]);

                    TermData fontTermData = LocalizationManager.GetTermData(LocalizationManager.BoldFontTerm);
                    string fontTag = string.Empty;
                    
                    if (fontTermData != null)
                    {
                        fontTag = fontTermData.GetTranslation(langIndex);
                    }
                    else
                    {
                        DebugPlayful.LogError("Font term not found in Localization Spreadsheet: " + LocalizationManager.BoldFontTerm);
                    }
                    
                    TMP_FontAsset newFont = FontManager.GetFont(fontTag);

                    if (newFont != null)
                    {
                        _visibleLabels[i].font = newFont;
                        // Marks the label as selected only when it shows the current selection.
                        // The event is sent only when a font was found.
                        _visibleLabels[i].transform.SendEvent(new UISelectEvent(_visibleLabels[i].gameObject, index == ScrollListSelectionIndex));
                    }

                    if (termData != null)
                    {
                        _visibleLabels[i].text = termData.Languages[langIndex];
                    }
                    else
                    {
                        DebugPlayful.LogError("LanguageCode term not found");
                    }
                }
            }

            // After the labels are filled, the picker is marked as selected and the base colours
            // are applied.
            if (_activePickerButton != null)
            {
                _activePickerButton.Events.SendExplicitEvent(new UISelectEvent(_activePickerButton.gameObject, true));
            }
            SetColor(0, SelectedColor, UnselectedColor, false, true);
        }
    }
}
