/*
 * Shows the keyboard or mouse binding of a named input action in a text field. On enable, and
 * whenever bindings are reloaded, the action is looked up by name and the text of its first key or
 * mouse binding is written, optionally in brackets, together with the current localized font.
 * LateUpdate retries a failed lookup every frame, rewrites the text when the action reports a
 * change, and otherwise reapplies the cached text when the transform has changed.
 */
using I2.Loc;
using Playful.SuperLucky.UI;
using InControl;
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.Input
{
    public class KeyboardContextInteraction : MonoBehaviour
    {
        /// <summary>
        /// Last text produced by SetBindingText. It is kept so the text field can be rewritten
        /// without looking up the binding again.
        /// </summary>
        private string _bindingText;
        public string InputAction;
        public TMP_Text TextMesh;
        public bool FormatKeyWithBrackets;
        public FontStyleSheet _styleSheet;

        private PlayerAction _playerAction;

        private void Awake()
        {
            // The handler is registered here and removed in OnDestroy.
            Unity.Events.GlobalEvents.Node.RegisterEventHandler<GlobalInputManager.BindingsLoadedEvent>(OnBindingsLoaded);
        }

        private void OnDestroy()
        {
            Unity.Events.GlobalEvents.Node.RemoveEventHandler<GlobalInputManager.BindingsLoadedEvent>(OnBindingsLoaded);
        }

        private void OnBindingsLoaded(GlobalInputManager.BindingsLoadedEvent obj)
        {
            ForceRefresh();
        }

        /// <summary>
        /// A null TextMesh makes this do nothing. The cached text is still kept for later calls.
        /// </summary>
        public void SetTextMeshToBindingText()
        {
            if (TextMesh != null)
            {
                TextMesh.SetText(_bindingText);
            }
        }

        private void SetFont()
        {
            if (TextMesh != null)
            {
                TextMesh.font = I2.Loc.LocalizationManager.GetCurrentFont();
                if (_styleSheet != null)
                {
                    _styleSheet.ApplyStyle(TextMesh);
                }
            }
        }

        /// <summary>
        /// Only the first binding of type key or mouse is used. If the action has none,
        /// _bindingText and the text field are left as they were. With FormatKeyWithBrackets set, a
        /// binding text F is shown as [F].
        /// </summary>
        private void SetBindingText()
        {
            if (_playerAction != null)
            {
                foreach (BindingSource binding in _playerAction.Bindings)
                {
                    if (binding.BindingSourceType == BindingSourceType.KeyBindingSource || binding.BindingSourceType == BindingSourceType.MouseBindingSource)
                    {
                        string bindingText = binding.GetTranslationForMouseKeyboardBinding();
                        _bindingText = FormatKeyWithBrackets ? string.Format("[{0}]", bindingText) : bindingText;
                        SetTextMeshToBindingText();
                        SetFont();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Player actions are searched before UI actions, so a name present in both sets resolves
        /// to the player action. An unknown name leaves _playerAction null and logs an error.
        /// </summary>
        private void SetPlayerAction()
        {
            Game.EnsureSetup();

            _playerAction = PlayerInputManager.PlayerActions.GetPlayerActionByName(InputAction);
            if (_playerAction == null)
            {
                _playerAction = UIInputManager.UIActions.GetPlayerActionByName(InputAction);
            }

            if (_playerAction == null)
            {
                Unity.Debug.DebugPlayful.LogErrorFormat("DID NOT FIND PLAYER ACTION {0}", InputAction);
            }
        }

        private void OnEnable()
        {
            ForceRefresh();
        }

        private void ForceRefresh()
        {
            SetPlayerAction();
            SetBindingText();
        }

        /// <summary>
        /// While no action has been found, this repeats the lookup and error log every frame. A
        /// found action's text is refreshed only when HasChanged reports a change.
        /// </summary>
        private void LateUpdate()
        {
            if (_playerAction == null)
            {
                SetPlayerAction();
            }
            else
            {
                if (_playerAction.HasChanged)
                {
                    SetBindingText();
                }
                else if (transform.hasChanged)
                {
                    SetTextMeshToBindingText();
                }
            }
        }
    }
}
