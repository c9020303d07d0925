/*
 * Shows whichever context object matches the device the player last used: the gamepad variant or
 * the keyboard variant, plus separate inactive variants when the prompt is not interactable. Start
 * picks the Steam Deck object as the gamepad variant when Steam reports a Deck and that object is
 * assigned; otherwise it uses the generic gamepad object. Each LateUpdate then toggles the objects
 * from ShouldHide and IsCurrentlyInteractable, which ContextInteractor writes every frame. With
 * ShouldHide set, all toggled objects go off.
 */
using UnityEngine;
using Playful.SuperLucky.Input;
using Steamworks;

namespace Playful.SuperLucky.Gameplay.Context
{
    public class ContextButtonSwitcher : MonoBehaviour
    {
        public GameObject GamepadContext;
        public GameObject KeyboardContext;
        public GameObject GamepadSwitchContext;
        public GameObject GamepadPS4Context;
        public GameObject GamepadXboxOneContext;
        public GameObject GamepadSteamDeckContext;

        /// <summary>
        /// The gamepad object actually toggled, chosen once in Start; the unchosen candidate is
        /// deactivated there.
        /// </summary>
        private GameObject _realGamepadContext;
        public GameObject GamepadContextInactive;
        public GameObject KeyboardContextInactive;

        /// <summary>
        /// Set true by an immediate hide and cleared when the prompt is shown again; it overrides
        /// every other flag.
        /// </summary>
        [HideInInspector]
        public bool ShouldHide;
        [HideInInspector]
        public bool IsCurrentlyInteractable = true;

        private void Start()
        {
            // The Switch, PS4 and Xbox One objects are switched off here; afterwards only the
            // chosen gamepad object, the keyboard object and the inactive objects are toggled.
            if (GamepadSwitchContext != null)
            {
                GamepadSwitchContext.SetActive(false);
            }
            if (GamepadPS4Context != null)
            {
                GamepadPS4Context.SetActive(false);
            }
            if (GamepadXboxOneContext != null)
            {
                GamepadXboxOneContext.SetActive(false);
            }
            var isSteamDeck = false;
            // All three checks are needed: Steam must be initialised before SteamUtils is queried,
            // and a Deck without an assigned Deck object falls back to the generic gamepad object.
            if (SteamManager.Initialized && SteamUtils.IsSteamRunningOnSteamDeck() && GamepadSteamDeckContext != null)
            {
                isSteamDeck = true;
            }
            if (isSteamDeck)
            {
                if (GamepadContext != null)
                {
                    GamepadContext.SetActive(false);
                }
                _realGamepadContext = GamepadSteamDeckContext;
            }
            else
            {
                if (GamepadSteamDeckContext != null)
                {
                    GamepadSteamDeckContext.SetActive(false);
                }
                _realGamepadContext = GamepadContext;
            }
        }

        private void LateUpdate()
        {
            ShowCorrectContextObject();
        }

        private void ShowCorrectContextObject()
        {
            // Show the context object for the input device that was last used.
            Game.EnsureSetup();

            var usingKeyboardOrMouse = false;
            if (!PlayerInputManager.WasGamepadLastDeviceUsed)
            {
                usingKeyboardOrMouse = true;
            }

            // Inactive variants are handled only when both are assigned.
            if (GamepadContextInactive != null && KeyboardContextInactive != null)
            {
                // One shared inactive object is shown for both devices, so the device check is
                // dropped for it.
                if (GamepadContextInactive == KeyboardContextInactive)
                {
                    GamepadContextInactive.SetActive(!IsCurrentlyInteractable && !ShouldHide);
                }
                else
                {
                    GamepadContextInactive.SetActive(!IsCurrentlyInteractable && !usingKeyboardOrMouse && !ShouldHide);
                    KeyboardContextInactive.SetActive(!IsCurrentlyInteractable && usingKeyboardOrMouse && !ShouldHide);
                }
            }
            
            // Exactly one of the gamepad or keyboard objects is active when interactable and not
            // hidden, e.g. last device a gamepad gives gamepad on, keyboard off.
            if (_realGamepadContext != null)
            {
                _realGamepadContext.SetActive(IsCurrentlyInteractable && !usingKeyboardOrMouse && !ShouldHide);
            }
            if (KeyboardContext != null)
            {
                KeyboardContext.SetActive(IsCurrentlyInteractable && usingKeyboardOrMouse && !ShouldHide);
            }
        }
    }
}
