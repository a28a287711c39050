// Stand-in for UnityEngine.LayerMask (Unity engine): layer names and bit masks.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly List<string> _names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""
        };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        // Unknown names get the next free user layer (8..31), so each name keeps one number.
        public static int NameToLayer(string layerName)
        {
            int index = _names.IndexOf(layerName);
            if (index >= 0 && !string.IsNullOrEmpty(layerName))
            {
                return index;
            }
            if (string.IsNullOrEmpty(layerName) || _names.Count >= 32)
            {
                return -1;
            }
            _names.Add(layerName);
            return _names.Count - 1;
        }
    }
}
