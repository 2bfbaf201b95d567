// Stand-in for Unity's LayerMask: a layer bit mask with the built-in layer names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static readonly string[] s_names = new string[32];
        [SerializeField] int m_Mask;

        static LayerMask()
        {
            s_names[0] = "Default"; s_names[1] = "TransparentFX"; s_names[2] = "Ignore Raycast"; s_names[4] = "Water"; s_names[5] = "UI";
        }

        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_names[layer] ?? "" : "";

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(s_names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (var name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
