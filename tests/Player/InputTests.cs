using System.Linq;
using InControl;
using Playful.SuperLucky.Input;
using UnityEngine;
using Xunit;

namespace Tests.Player
{
    // The game's setup prefab holds the global and UI input managers: the running game's are used.
    [Collection("Game Player")]
    public class InputTests : System.IDisposable
    {
        readonly InputDevice _pad = new InputDevice("Pad");

        public InputTests()
        {
            GameBoot.Ensure();
            InputManager.AttachDevice(_pad);
            EngineLoop.RunFrames(2);
        }

        public void Dispose()
        {
            Keyboard.Release(Key.Escape);
            Keyboard.Release(Key.K);
            InputManager.DetachDevice(_pad);
            EngineLoop.RunFrames(1);
        }

        [Fact]
        public void GlobalAndUiManagersReadThePadAndTheKeyboardThroughTheirActions()
        {
            _pad.Action1.SetValue(1f);
            EngineLoop.RunFrames(1);
            Assert.True(GlobalInputManager.Action1.WasPressed);
            Assert.True(GlobalInputManager.IsProgressKeyDown);
            Assert.True(UIInputManager.Forward.WasPressed);
            EngineLoop.RunFrames(1);
            Assert.False(UIInputManager.Forward.WasPressed);
            Assert.True(UIInputManager.Forward.IsPressed);

            // A slight tilt of the stick does not move a menu selection; a full one does.
            _pad.GetControl(InputControlType.LeftStickUp).SetValue(0.5f);
            EngineLoop.RunFrames(1);
            Assert.Equal(0.5f, GlobalInputManager.LeftStick.Y);
            Assert.False(UIInputManager.Up.IsPressed);
            _pad.GetControl(InputControlType.LeftStickUp).SetValue(0.9f);
            EngineLoop.RunFrames(1);
            Assert.True(UIInputManager.Up.IsPressed);

            Keyboard.Press(Key.Escape);
            EngineLoop.RunFrames(1);
            Assert.True(UIInputManager.Back.WasPressed);
            Assert.True(UIInputManager.ShowMenu.WasPressed);
            UIInputManager.DisableShowMenu = true;
            Assert.False(UIInputManager.ShowMenu.IsPressed);
            UIInputManager.DisableShowMenu = false;

            // A second UI manager (a scene's own copy) that goes away leaves the UI actions to the game's manager.
            var second = new GameObject("UIInputManager").AddComponent<UIInputManager>();
            EngineLoop.RunFrames(1);
            Object.Destroy(second.gameObject);
            EngineLoop.RunFrames(2);
            Assert.True(UIInputManager.Forward.IsPressed);
        }

        [Fact]
        public void AChangedKeyBindingIsSavedLoadedAndResetToTheDefault()
        {
            var jump = PlayerInputManager.PlayerActions.GetPlayerActionByName("Jump");
            var space = jump.Bindings.OfType<KeyBindingSource>().Single();
            Assert.Equal(Key.Space, space.Control.GetInclude(0));

            jump.ListenForBindingReplacing(space);
            Keyboard.Press(Key.K);
            EngineLoop.RunFrames(1);
            Assert.True(jump.IsPressed);
            Assert.False(jump.IsListeningForBinding);
            Assert.Equal(Key.K, jump.Bindings.OfType<KeyBindingSource>().Single().Control.GetInclude(0));
            Assert.True(GlobalInputManager.SaveBindings());

            // Resetting builds the actions again with their defaults, as the reset button does.
            PlayerInputManager.InitializeBindings();
            jump = PlayerInputManager.PlayerActions.GetPlayerActionByName("Jump");
            Assert.Equal(Key.Space, jump.Bindings.OfType<KeyBindingSource>().Single().Control.GetInclude(0));

            // Loading reads the saved bindings back.
            GlobalInputManager.LoadBindings();
            Assert.Equal(Key.K, jump.Bindings.OfType<KeyBindingSource>().Single().Control.GetInclude(0));
            Assert.Contains(jump.Bindings, b => b is DeviceBindingSource d && d.Control == InputControlType.Action1);

            // The reset button resets every set and saves, so the defaults load from then on.
            PlayerInputManager.InitializeBindings();
            GlobalInputManager.InitializeBindings();
            UIInputManager.InitializeBindings();
            GlobalInputManager.SaveBindings();
            GlobalInputManager.LoadBindings();
            Assert.Equal(Key.Space, PlayerInputManager.PlayerActions.GetPlayerActionByName("Jump").Bindings.OfType<KeyBindingSource>().Single().Control.GetInclude(0));
        }
    }
}
