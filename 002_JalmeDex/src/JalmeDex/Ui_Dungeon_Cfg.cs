/*
 * Inspector rows for Ui_Dungeon: Ui_Dungeon_TypeCfg maps a getMode key to its icon, and
 * Ui_Dungeon_CellCfg maps a shard _iconFrame key to its frame sprite and shine colors.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    [Serializable]
    class Ui_Dungeon_TypeCfg
    {
        public string _key;
        public Sprite _icon;
        public string _gameName;
    }
    [Serializable]
    class Ui_Dungeon_CellCfg
    {
        public string _key;
        public Sprite _val;
        public Color[] _shineColors;
    }
}
