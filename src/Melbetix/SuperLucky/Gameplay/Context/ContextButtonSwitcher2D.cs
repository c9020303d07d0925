/*
 * Swaps a UI Image's sprite between keyboard and gamepad button textures depending on the device
 * the player last used. Start caches the Image and picks the gamepad texture once, preferring the
 * Steam Deck texture when Steam reports a Deck and that texture is assigned. LateUpdate compares
 * the wanted texture against the one last applied and only builds a new sprite when it changes.
 */
using Playful.SuperLucky.Input;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Gameplay.Context
{
    [RequireComponent(typeof(Image))]
    public class ContextButtonSwitcher2D : MonoBehaviour
    {
        public Texture2D GamepadButton;
        public Texture2D KeyboardButton;
        public Texture2D SwitchButton;
        public Texture2D PS4Button;
        public Texture2D PS4ButtonContinueAlternative;
        public Texture2D XboxOneButton;
        public Texture2D SteamDeckButton;

        /// <summary>
        /// Fixed in Start; the other platform textures are not read by this class.
        /// </summary>
        private Texture2D _usedGamepadButton;
        
        /// <summary>
        /// Null until the first LateUpdate, so the first frame always builds a sprite.
        /// </summary>
        private Texture2D _currentButton;
        private Image _imageComponent;

        private void Start()
        {
            _imageComponent = GetComponent<Image>();

            var isSteamDeck = false;
            // Steam must be initialised before SteamUtils is queried; an unassigned Deck texture
            // falls back to the generic gamepad texture.
            if (SteamManager.Initialized && SteamUtils.IsSteamRunningOnSteamDeck() && SteamDeckButton != null)
            {
                isSteamDeck = true;
            }
            
            if (isSteamDeck)
            {
                _usedGamepadButton = SteamDeckButton;
            }
            else
            {
                _usedGamepadButton = GamepadButton;
            }
        }
        
        private void LateUpdate()
        {
            // load the correct texture, grab the current button.
            Texture2D correctButton =  GetCorrectButton();
            
            // if it's the same we just return.
            if (_currentButton == correctButton)
            {
                return;
            }
            
            // Update.
            _currentButton = correctButton;
            // A new sprite covers the whole texture with a centred pivot and is built only on a
            // texture change, not every frame.
            _imageComponent.sprite = Sprite.Create(_currentButton, new Rect(0,0, _currentButton.width, _currentButton.height), new Vector2(0.5f, 0.5f));
        }

        private Texture2D GetCorrectButton()
        {
            Game.EnsureSetup();
            
            // Any device other than a gamepad counts as keyboard or mouse.
            if (!PlayerInputManager.WasGamepadLastDeviceUsed)
            {
                return KeyboardButton;
            }

            return _usedGamepadButton;
        }
    }
}
