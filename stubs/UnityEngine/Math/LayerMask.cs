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

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>
        /// Only built-in names resolve here; Unity also finds project-named layers.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(s_names, layerName);
        }
    }
}
