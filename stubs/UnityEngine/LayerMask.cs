// Stand-in for UnityEngine.LayerMask: a bit mask of the 32 layers, named as Unity's built-in layers and Data/Layers.txt name them.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static string[] _names;

        private static readonly string[] _builtInNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", "",
        };

        private int _mask;

        // The built-in names, then the project's layers: "number name" a line in Layers.txt under Application.dataPath.
        private static string[] LayerNames
        {
            get
            {
                if (_names == null)
                {
                    var names = (string[])_builtInNames.Clone();
                    foreach (var parts in Application.SettingLines("Layers.txt"))
                        if (int.TryParse(parts[0], out int layer)) names[layer] = parts[1];
                    _names = names;
                }
                return _names;
            }
        }

        public int value { get => _mask; set => _mask = value; }

        public static implicit operator int(LayerMask mask) { return mask._mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { _mask = intVal }; }

        // -1 for a name no layer has.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(LayerNames, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < LayerNames.Length ? LayerNames[layer] : "";
        }

        // The mask with the bit of each named layer set; unknown names add nothing.
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
