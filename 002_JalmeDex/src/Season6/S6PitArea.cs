/*
 * Serializable description of one pit area: its ore type, fog, light and weather names, a fixed
 * affix, a weighted affix pool and icons.
 */
using CommonCode;
using DG.Tweening;
using Season2;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season6
{
    [Serializable]
    public class S6PitArea
    {
        public string name;
        public S6OreType ore;
        public string fog;
        public string light;
        public string weather;
        [Header("固定特性")]
        public AS6Affix fixAffix;
        [Header("特性池")]
        public S6AffixPool affixPool = new S6AffixPool();
        public List<Sprite> icons = new List<Sprite>();
    }
}
