// Stand-in for UnityEngine.LayerMask (Unity is not on this machine). The project's layer table is an
// editor setting that is not here: Unity's built-in layers keep their numbers, "Player" is layer 17 as
// the game's raw masks have it, and each other name gets the next free user layer the first time it
// is asked for.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "Player" };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName)
        {
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            if (string.IsNullOrEmpty(layerName)) return -1;
            i = names.IndexOf("", 8);
            if (i >= 0) names[i] = layerName;
            else if (names.Count < 32) names.Add(layerName);
            else return -1;
            return names.IndexOf(layerName);
        }

    }
}
