// Stand-in for InControl.KeyBindingSource: a binding to a key or keys held together on the keyboard.
namespace InControl
{
    public class KeyBindingSource : BindingSource
    {
        public KeyBindingSource(params Key[] keys)
        {
            Control = new KeyCombo(keys);
        }

        public KeyCombo Control { get; private set; }

        public override string Name { get { return Control.ToString(); } }

        public override BindingSourceType BindingSourceType { get { return BindingSourceType.KeyBindingSource; } }

        internal override float GetValue(InputDevice device, bool previous) { return Control.IsPressed(previous) ? 1f : 0f; }

        internal override string Save() { return "K:" + Control.Save(); }
    }
}
