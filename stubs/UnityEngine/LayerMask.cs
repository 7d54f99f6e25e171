// Stand-in for UnityEngine.LayerMask (Unity engine): layer names from one fixed table, and the
// bit masks built from them (GetMask, NameToLayer, LayerToName).
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct LayerMask
    {
        public int m_Mask;

        /// <summary>The fixed layer table (index = layer number).</summary>
        public static readonly string[] Layers =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "effect", "character", "piece", "terrain", "item", "ghost", "character_trigger", "static_solid",
            "piece_nonsolid", "character_ghost", "hitbox", "skybox", "Default_small", "WaterVolume", "weapon", "blocker",
            "pathblocker", "viewblock", "character_net", "character_noenv", "vehicle", "", "", "smoke",
        };

        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(Layers, layerName);
        }
        public static string LayerToName(int layer) => layer >= 0 && layer < Layers.Length ? Layers[layer] : "";
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null) return 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}
