/*
 * Settings for endless event modes, defaulting to a base cost of 500, at most five modes and an
 * empty mode list, with plain int and float fields for each mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    [Serializable]
    public class Vals_EndlessEventModeSettingJson
    {
        public int baseCost = 500;
        public int maxModeCount = 5;
        public List<Vals_EndlessEventModeJson> modes = new List<Vals_EndlessEventModeJson>();
    }

    [Serializable]
    public class Vals_EndlessEventModeJson
    {
        public EndlessEventMod mode;

        // 基础概率，不会受其他机制变化
        public float baseRate;

        // 概率
        public float rate;
        public int minLevel;
        public int gold;
        public int gem;
    }
}
