/*
 * Maps input names to icon textures for input prompts. Three serialized lists hold one entry per
 * gamepad control, keyboard key and mouse control name, and each list is mirrored into a
 * dictionary keyed by that name, because Unity does not serialize dictionaries. Awake and
 * OnValidate rebuild all three dictionaries, and resize a list to the current name set when its
 * entry count no longer matches. GetIcon then searches the device, key and mouse tables in that
 * order, and prefers a Steam Deck icon when the game runs on one.
 */
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;

namespace Playful.SuperLucky.Input
{
    [CreateAssetMenu(fileName = "InputIconMap", menuName = "Input/InputIconMap", order = 0)]
    public class InputIconMap : ScriptableObject
    {
        /// <summary>
        /// One named entry with a default icon and optional per-platform variants. Because it is a
        /// struct, every read from a list or dictionary yields a copy.
        /// </summary>
        [System.Serializable]
        private struct Mapping
        {
            [HideInInspector]
            public string Name;

            public Texture2D Icon;
            public Texture2D IconSwitch;
            public Texture2D IconPS4;
            public Texture2D IconXboxOne;
            public Texture2D IconSteamDeck;

            public Mapping(string name)
            {
                Name = name;
                Icon = null;
                IconSwitch = null;
                IconPS4 = null;
                IconXboxOne = null;
                IconSteamDeck = null;
            }
        }

        [SerializeField] private List<Mapping> _deviceMappings = new List<Mapping>();
        private Dictionary<string, Mapping> _lookupTableDevice = new Dictionary<string, Mapping>();

        [SerializeField] private List<Mapping> _keyMappings = new List<Mapping>();
        private Dictionary<string, Mapping> _lookupTableKey = new Dictionary<string, Mapping>();
        
        [SerializeField] private List<Mapping> _mouseMappings = new List<Mapping>();
        private Dictionary<string, Mapping> _lookupTableMouse = new Dictionary<string, Mapping>();
        
        private void Awake()
        {
            InitializeAll();
        }

        private void OnValidate()
        {
            InitializeAll();
        }

        /// <summary>
        /// Device names come from InputControlType, key names from KeyInfo.KeyList and mouse names
        /// from InControl's Mouse enum. Each set is matched against its own list.
        /// </summary>
        private void InitializeAll()
        {
            string[] ids = System.Enum.GetNames(typeof(InControl.InputControlType));
            Initialize(ids, _deviceMappings, out _lookupTableDevice);
            
            ids = new string[KeyInfo.KeyList.Count()];
            for (int n = 0; n < KeyInfo.KeyList.Count(); n++)
            {
                ids[n] = KeyInfo.KeyList[n].Name;
            }
            Initialize(ids, _keyMappings, out _lookupTableKey);
            
            ids = System.Enum.GetNames(typeof(InControl.Mouse));
            Initialize(ids, _mouseMappings, out _lookupTableMouse);
        }

        /// <summary>
        /// Builds the name-to-entry table from entries whose Name is not null. Names must be
        /// distinct, because Dictionary.Add throws on a repeated key. Only the counts are compared,
        /// so a list the same length as ids is kept as it is. Otherwise the list is rebuilt in ids
        /// order. For example, with 3 ids and 2 stored entries, 3 fresh entries are made, icons are
        /// copied into the ones whose names match, and stored names not in ids are dropped.
        /// </summary>
        private void Initialize(string[] ids, List<Mapping> mappings, out Dictionary<string, Mapping> lut)
        {
            IEnumerable<Mapping> filtered = mappings.Where(x => x.Name != null);
            lut = new Dictionary<string, Mapping>();
            for (int n = 0; n < filtered.Count(); n++)
            {
                Mapping mapping = filtered.ElementAt(n);
                lut.Add(mapping.Name, mapping); 
            }

            if (lut.Count != ids.Length)
            {
                List<Mapping> newMappings = new List<Mapping>(ids.Select(x => new Mapping(x)));
                for (int n = 0; n < newMappings.Count; n++)
                {
                    Mapping mapping = newMappings[n];
                    // Every platform icon is carried over from a matching old entry.
                    if (lut.TryGetValue(mapping.Name, out var oldMapping))
                    {
                        mapping.Icon = oldMapping.Icon;
                        mapping.IconSwitch = oldMapping.IconSwitch;
                        mapping.IconPS4 = oldMapping.IconPS4;
                        mapping.IconXboxOne = oldMapping.IconXboxOne;
                        mapping.IconSteamDeck = oldMapping.IconSteamDeck;
                        // The local is a copy of the struct, so it must be written back for the
                        // list to hold the copied icons.
                        newMappings[n] = mapping;
                    }
                }
                mappings.Clear();
                mappings.AddRange(newMappings);
                // The recursive call rebuilds lut from the new list. When the ids are distinct,
                // its count now matches and no further rebuild happens.
                Initialize(ids, mappings, out lut);
            }
        }

        /// <summary>
        /// A name found in more than one table resolves to the first table among device, key and
        /// mouse. The method returns null when no table has the name, and falls back to Icon when
        /// IconSteamDeck is unset or the game is not on a Steam Deck.
        /// </summary>
        public Texture2D GetIcon(string key)
        {
            if (_lookupTableDevice.TryGetValue(key, out var mapping) ||
                _lookupTableKey.TryGetValue(key, out mapping) ||
                _lookupTableMouse.TryGetValue(key, out mapping))
            {
                if (SteamManager.Initialized && Steamworks.SteamUtils.IsSteamRunningOnSteamDeck())
                {
                    if (mapping.IconSteamDeck != null)
                    {
                        return mapping.IconSteamDeck;
                    }
                }

                return mapping.Icon;
            }
            return null;
        }
    }
}
