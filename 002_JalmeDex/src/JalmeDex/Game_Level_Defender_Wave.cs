/*
 * Serializable data holding an array of monster configs and a count that defaults to -1.
 */
using System;
using CommonCode;
using UnityEngine;
using static CommonCode.Ex;
using static JalmeDex.Game_ExFunc;

namespace JalmeDex
{
    [Serializable]
    internal class Game_Level_Defender_Wave
    {
        public Data_Level_MonCfg[] _monList;
        public int _monNum = -1;
    }
}
