/*
 * Serializable record that pairs a string key with icon, shadow and light names stored as strings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    [Serializable]
    class Ui_Perks_SelSpr
    {
        public string _key;
        public string _icon;
        public string _shadow;
        public string _light;
    }

}
