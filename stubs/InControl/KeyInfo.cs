// Stand-in for InControl.KeyInfo: each Key with its display name and the engine key codes that press it.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace InControl
{
    public struct KeyInfo
    {
        readonly Key _key;
        readonly string _name;
        readonly KeyCode[] _keyCodes;

        KeyInfo(Key key, string name, params KeyCode[] keyCodes)
        {
            _key = key;
            _name = name;
            _keyCodes = keyCodes;
        }

        public Key Key { get { return _key; } }

        // "Left Arrow", "Pad Enter", "7" for Key7.
        public string Name { get { return _name; } }

        public static readonly KeyInfo[] KeyList = Build();

        internal KeyCode[] KeyCodes { get { return _keyCodes; } }

        internal bool IsModifier { get { return _key >= Key.Shift && _key <= Key.RightControl; } }

        internal bool IsEitherSide { get { return _key >= Key.Shift && _key <= Key.Control; } }

        // Pressed now, or in the frame before when previous is set.
        internal bool IsPressed(bool previous)
        {
            foreach (KeyCode code in _keyCodes)
            {
                bool pressed = UnityEngine.Input.GetKey(code);
                if (previous && (UnityEngine.Input.GetKeyDown(code) || UnityEngine.Input.GetKeyUp(code))) pressed = !pressed;
                if (pressed) return true;
            }
            return false;
        }

        internal bool WasPressed { get { return IsPressed(false) && !IsPressed(true); } }

        internal static KeyInfo Of(Key key)
        {
            foreach (KeyInfo info in KeyList) if (info._key == key) return info;
            return KeyList[0];
        }

        static KeyInfo[] Build()
        {
            var list = new List<KeyInfo>();
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                string id = key.ToString();
                KeyCode[] codes;
                switch (key)
                {
                    case Key.None: codes = new KeyCode[0]; break;
                    case Key.Shift: codes = new[] { KeyCode.LeftShift, KeyCode.RightShift }; break;
                    case Key.Alt: codes = new[] { KeyCode.LeftAlt, KeyCode.RightAlt }; break;
                    case Key.Command: codes = new[] { KeyCode.LeftCommand, KeyCode.RightCommand }; break;
                    case Key.Control: codes = new[] { KeyCode.LeftControl, KeyCode.RightControl }; break;
                    case Key.Backquote: codes = new[] { KeyCode.BackQuote }; break;
                    default:
                        string codeName = id.StartsWith("Key") ? "Alpha" + id.Substring(3) : id.StartsWith("Pad") ? "Keypad" + id.Substring(3) : id;
                        // A Key whose derived name matches no KeyCode gets no codes in this stub
                        // and never reads as pressed; InControl lists the codes of each key by
                        // hand.
                        codes = Enum.TryParse(codeName, out KeyCode code) ? new[] { code } : new KeyCode[0];
                        break;
                }
                list.Add(new KeyInfo(key, id.StartsWith("Key") ? id.Substring(3) : Spaced(id), codes));
            }
            return list.ToArray();
        }

        static string Spaced(string id)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < id.Length; i++)
            {
                bool boundary = i > 0 && (char.IsUpper(id[i]) && !char.IsUpper(id[i - 1]) || char.IsDigit(id[i]) && !char.IsDigit(id[i - 1]));
                if (boundary) sb.Append(' ');
                sb.Append(id[i]);
            }
            return sb.ToString();
        }
    }
}
