/*
 * Serializable data holder for an arena map: its size, node strings, generation ticks, level, buff
 * and stay-node strings, and weekend buff list.
 */
using System;
using System.Collections.Generic;

namespace JalmeDex
{
    [Serializable]
    class ArenaMapSave
    {
        public float _totalW;
        public float _totalH;
        public string[] _saveNodesStr;
        public long _genTimeTicks;
        public int _mapLv;

        /// <summary>
        /// Both strings start empty, so a fresh instance never holds null here.
        /// </summary>
        public string _saveBuffStr = "";
        public string _stayNodeId = "";

        public bool weekEnd;

        public List<int> weekEndBuffs = new List<int>();
    }
}
