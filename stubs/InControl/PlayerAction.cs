// Stand-in for InControl.PlayerAction: a named action of a set, pressed through any of its bindings (keys, mouse
// buttons, the set's device); its default bindings stay apart from the bindings in use.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public class PlayerAction : IInputControl
    {
        readonly List<BindingSource> _bindings = new List<BindingSource>();
        readonly List<BindingSource> _defaultBindings = new List<BindingSource>();
        int _clearedFrame = int.MinValue;
        int _bindingsChangedFrame = int.MinValue;

        internal PlayerAction(string name, string locTerm, PlayerActionSet owner)
        {
            Name = name;
            LocTerm = locTerm;
            Owner = owner;
        }

        public string Name { get; private set; }

        public string LocTerm { get; set; }

        public PlayerActionSet Owner { get; private set; }

        public ReadOnlyCollection<BindingSource> Bindings { get { return _bindings.AsReadOnly(); } }

        public BindingSourceType LastInputType { get { InputManager.UpdateIfNeeded(); return _lastInputType; } }

        internal BindingSourceType _lastInputType;

        public void AddDefaultBinding(Key key) { AddDefaultBinding(new KeyBindingSource(key)); }

        public void AddDefaultBinding(InputControlType control) { AddDefaultBinding(new DeviceBindingSource(control)); }

        public void AddDefaultBinding(Mouse control) { AddDefaultBinding(new MouseBindingSource(control)); }

        public void AddDefaultBinding(BindingSource binding)
        {
            if (_defaultBindings.Contains(binding)) return;
            _defaultBindings.Add(binding);
            AddBinding(binding);
        }

        public bool AddBinding(BindingSource binding)
        {
            if (binding == null || _bindings.Contains(binding)) return false;
            _bindings.Add(binding);
            _bindingsChangedFrame = Time.frameCount;
            return true;
        }

        // Back to the default bindings.
        public void ResetBindings()
        {
            _bindings.Clear();
            _bindings.AddRange(_defaultBindings);
            _bindingsChangedFrame = Time.frameCount;
        }

        internal void ReplaceBinding(BindingSource oldBinding, BindingSource newBinding)
        {
            int index = oldBinding == null ? -1 : _bindings.IndexOf(oldBinding);
            if (index >= 0) _bindings[index] = newBinding; else _bindings.Add(newBinding);
            _bindingsChangedFrame = Time.frameCount;
        }

        internal void SetBindings(IEnumerable<BindingSource> bindings)
        {
            _bindings.Clear();
            _bindings.AddRange(bindings);
            _bindingsChangedFrame = Time.frameCount;
        }

        public float Value { get { InputManager.UpdateIfNeeded(); return ValueAt(false); } }

        public bool IsPressed { get { return Value > 0f; } }

        public bool WasPressed { get { return IsPressed && ValueAt(true) <= 0f && _clearedFrame != Time.frameCount; } }

        public bool WasReleased { get { return !IsPressed && ValueAt(true) > 0f && _clearedFrame != Time.frameCount; } }

        // True in a frame where the value or the bindings changed.
        public bool HasChanged { get { return Value != ValueAt(true) || _bindingsChangedFrame == Time.frameCount; } }

        // Forgets this frame's press or release, so it is not seen twice.
        public void ClearInputState() { _clearedFrame = Time.frameCount; }

        public bool IsListeningForBinding { get { return Owner.ListeningAction == this; } }

        // The next input allowed by the set's ListenOptions takes the place of binding (or is added when it is null).
        public void ListenForBindingReplacing(BindingSource binding) { Owner.StartListening(this, binding); }

        public void StopListeningForBinding()
        {
            if (IsListeningForBinding) Owner.StartListening(null, null);
        }

        internal float ValueAt(bool previous)
        {
            InputDevice device = Owner.ActiveDevice;
            float value = 0f;
            foreach (BindingSource binding in _bindings) value = Mathf.Max(value, binding.GetValue(device, previous));
            return Mathf.Clamp01(value);
        }

        // The kind of the binding giving input now, if any.
        internal BindingSource ActiveBinding()
        {
            InputDevice device = Owner.ActiveDevice;
            foreach (BindingSource binding in _bindings) if (binding.GetValue(device, false) > 0f) return binding;
            return null;
        }

        internal List<BindingSource> DefaultBindings { get { return _defaultBindings; } }
    }
}
