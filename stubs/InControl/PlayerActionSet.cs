// Stand-in for InControl.PlayerActionSet: a group of actions read from one device (or the active one), that listens for
// new bindings and saves its bindings as text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        readonly List<PlayerAction> _actions = new List<PlayerAction>();
        readonly List<PlayerTwoAxisAction> _twoAxisActions = new List<PlayerTwoAxisAction>();
        BindingSourceType _lastInputType;
        BindingSource _bindingToReplace;

        protected PlayerActionSet()
        {
            InputManager.AddActionSet(this);
        }

        // The device read; null reads the active device.
        public InputDevice Device { get; set; }

        public ReadOnlyCollection<PlayerAction> Actions { get { return _actions.AsReadOnly(); } }

        public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();

        public BindingSourceType LastInputType
        {
            get
            {
                InputManager.UpdateIfNeeded();
                return _lastInputType;
            }
        }

        public event Action<BindingSourceType> OnLastInputTypeChanged;

        internal InputDevice ActiveDevice { get { return Device ?? InputManager.ActiveDevice; } }

        internal PlayerAction ListeningAction { get; private set; }

        protected PlayerAction CreatePlayerAction(string name, string locTerm)
        {
            var action = new PlayerAction(name, locTerm, this);
            _actions.Add(action);
            return action;
        }

        protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction, string locTerm = null)
        {
            // The one-axis action is not kept by the set in this stub, unlike InControl, where the
            // set holds and updates its one-axis actions too.
            return new PlayerOneAxisAction(negativeAction, positiveAction, locTerm);
        }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY, string locTerm = null)
        {
            var action = new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY, locTerm);
            _twoAxisActions.Add(action);
            return action;
        }

        public PlayerAction GetPlayerActionByName(string name)
        {
            return _actions.Find(a => a.Name == name);
        }

        // The set stops being updated.
        public void Destroy()
        {
            ListeningAction = null;
            InputManager.RemoveActionSet(this);
        }

        // Each action's bindings: Name|binding|binding; ...
        public string Save()
        {
            // Bindings are saved as plain text in this stub, while InControl writes them as binary
            // data and returns that Base64-encoded, so a string saved by one does not load in the
            // other.
            var parts = new List<string>();
            foreach (PlayerAction action in _actions)
            {
                var fields = new List<string> { action.Name };
                foreach (BindingSource binding in action.Bindings) fields.Add(binding.Save());
                parts.Add(string.Join("|", fields));
            }
            return string.Join(";", parts);
        }

        // Takes the bindings of each saved action that the set has; other actions keep theirs.
        public void Load(string data)
        {
            // Load reads only the text form that Save writes here; InControl's Load decodes its
            // Base64 binary form.
            if (string.IsNullOrEmpty(data)) return;
            foreach (string part in data.Split(';'))
            {
                string[] fields = part.Split('|');
                PlayerAction action = GetPlayerActionByName(fields[0]);
                if (action == null) continue;
                var bindings = new List<BindingSource>();
                for (int i = 1; i < fields.Length; i++)
                {
                    BindingSource binding = BindingSource.Load(fields[i]);
                    if (binding != null && !bindings.Contains(binding)) bindings.Add(binding);
                }
                action.SetBindings(bindings);
            }
        }

        internal void StartListening(PlayerAction action, BindingSource bindingToReplace)
        {
            ListeningAction = action;
            _bindingToReplace = bindingToReplace;
        }

        // Once a frame: the kind of input last used, and a binding for a listening action.
        internal void Update()
        {
            foreach (PlayerAction action in _actions)
            {
                BindingSource active = action.ActiveBinding();
                if (active == null) continue;
                action._lastInputType = active.BindingSourceType;
                foreach (PlayerTwoAxisAction axes in _twoAxisActions)
                    if (axes.negativeXAction == action || axes.positiveXAction == action || axes.negativeYAction == action || axes.positiveYAction == action)
                        axes._lastInputType = active.BindingSourceType;
                if (_lastInputType != active.BindingSourceType)
                {
                    _lastInputType = active.BindingSourceType;
                    OnLastInputTypeChanged?.Invoke(_lastInputType);
                }
            }
            if (ListeningAction != null) Listen();
        }

        void Listen()
        {
            PlayerAction action = ListeningAction;
            BindingSource toReplace = _bindingToReplace;
            BindingSource found = FindNewInput();
            if (found == null) return;
            BindingListenOptions options = ListenOptions;
            if (options.OnBindingFound != null && !options.OnBindingFound(action, found)) return;
            if (ListeningAction == action) StartListening(null, null);
            if (action.Bindings.Contains(found) && !found.Equals(toReplace))
            {
                options.OnBindingRejected?.Invoke(action, found, BindingSourceRejectionType.DuplicateBindingOnAction);
                return;
            }
            action.ReplaceBinding(toReplace, found);
            options.OnBindingAdded?.Invoke(action, found);
        }

        // An input first pressed in this frame, of a kind the listen options allow.
        BindingSource FindNewInput()
        {
            BindingListenOptions options = ListenOptions;
            if (options.IncludeKeys)
            {
                foreach (KeyInfo info in KeyInfo.KeyList)
                {
                    if (info.Key == Key.None || info.IsEitherSide || (info.IsModifier && !options.IncludeModifiersAsFirstClassKeys)) continue;
                    if (info.WasPressed) return new KeyBindingSource(info.Key);
                }
            }
            if (options.IncludeMouseButtons)
            {
                foreach (Mouse button in new[] { Mouse.LeftButton, Mouse.RightButton, Mouse.MiddleButton })
                {
                    var binding = new MouseBindingSource(button);
                    if (binding.GetValue(null, false) > 0f && binding.GetValue(null, true) <= 0f) return binding;
                }
            }
            if (options.IncludeControllers)
            {
                foreach (InputControl control in ActiveDevice.Controls)
                    if (control.WasPressed) return new DeviceBindingSource(control.Target);
            }
            return null;
        }
    }
}
