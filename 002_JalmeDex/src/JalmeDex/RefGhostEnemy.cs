/*
 * Serializable group of a ghost type, a monster config and two buff prefab references, for
 * inspector editing.
 */
using System;
using CommonCode;
using JalmeDex;

namespace JalmeDex
{
    /// <summary>
    /// 幽灵事件 - 引用幽灵内容.
    /// </summary>
    [Serializable]
    public class RefGhostEnemy
    {
        public eGhostType _eGhostType;	
        public Data_Level_MonCfg  _monCfg;
        public RefGameObject _buffPfb;
        public RefGameObject  _toEliteBuffPfb;

    }
}
