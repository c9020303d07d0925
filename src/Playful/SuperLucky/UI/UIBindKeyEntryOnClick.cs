/*
 * Button that rebinds one action in a key binding list. The first click starts listening to
 * replace the stored binding, locks list navigation and shows a press-new-key prompt with the
 * action's name. Further clicks while listening only run the base button behaviour. Three
 * callbacks then decide the outcome: OnBindingFound filters the captured input, OnBindingAdded
 * stores the new binding and saves, and OnBindingRejected restores the previous display. The added
 * and rejected paths clear the listening state and release the navigation lock.
 */
using System;
using I2.Loc;
using InControl;
using Playful.SuperLucky.Input;
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class UIBindKeyEntryOnClick : UIButton
    {
        [HideInInspector]
        public UIKeyBindingList.KeyBindingEntry KeyBinding;

        public BindingSource bindingToReplace;

        [SerializeField] private TextMeshPro _label;

        public UIKeyBindingList BindingList;

        public bool          IsListening;
        private const string _pressNewKeyLocTerm = "keybind_press_new_key";

        protected override void OnClick()
        {
            if (!IsListening)
            {
                KeyBinding.Action.ListenForBindingReplacing(bindingToReplace);
                IsListening = true;
                BindingList.ListNavigationLock.AddLock(this);

                LocalizationManager.TryGetTermTranslation(_pressNewKeyLocTerm, out var pressNewKeyLoc);
                LocalizationManager.TryGetTermTranslation(KeyBinding.LocTerm, out var bindingText);
                // The prompt is the press-new-key translation and the action's translated name,
                // joined by a space.
                BindingList.SetCurrentBindingEntryDisplayName(pressNewKeyLoc + " " + bindingText);
            }
            
            base.OnClick();
        }


        /// <summary>
        /// Returns true and stops listening only for this entry's action. It returns false for
        /// bindings whose first key is Alt, LeftAlt, RightAlt or AltGr, and for any other action.
        /// </summary>
        public bool OnBindingFound(PlayerAction action, BindingSource binding)
        {
            if (binding is KeyBindingSource keyBinding)
            {
                if (keyBinding.Control.Get(0) == Key.Alt || keyBinding.Control.Get(0) == Key.LeftAlt || keyBinding.Control.Get(0) == Key.RightAlt || keyBinding.Control.Get(0) == Key.AltGr)
                {
                    return false;
                }
            }

            if (action == KeyBinding.Action)
            {
                action.StopListeningForBinding();
                return true;
            }

            return false;
        }

        public void OnBindingAdded(PlayerAction action, BindingSource binding)
        {
            if (action == KeyBinding.Action)
            {
                // The new binding is stored as the entry's value name and as the replace target on
                // both the entry and this button. That way the next rebind replaces it rather than
                // the old one.
                KeyBinding.BindingValue  = binding.Name;
                KeyBinding.bindingToReplace = binding;
                bindingToReplace = binding;
                KeyBinding.BuildDisplayName();
                IsListening              = false;
                BindingList.ListNavigationLock.RemoveLock(this);
                BindingList.SetCurrentBindingEntryDisplayName(KeyBinding.DisplayName);

                // Bindings are saved right after each successful rebind.
                GlobalInputManager.SaveBindings();
            }
        }

        /// <summary>
        /// Rejection ends listening and rebuilds the display name from the entry, which is
        /// unchanged.
        /// </summary>
        public void OnBindingRejected(PlayerAction arg1, BindingSource arg2, BindingSourceRejectionType arg3)
        {
            IsListening = false;
            BindingList.ListNavigationLock.RemoveLock(this);

            KeyBinding.BuildDisplayName();
            BindingList.SetCurrentBindingEntryDisplayName(KeyBinding.DisplayName);
        }
    }
}
