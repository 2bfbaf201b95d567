/*
 * Serializable set of background, light background and selection light colours, paired with a
 * string key.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    [System.Serializable]
    class Ui_Perks_ColorSet
    {
        public string _key;
        public Color _bgColor;
        public Color _bgLightColor;
        public Color _selectLightColor;
    }
}
