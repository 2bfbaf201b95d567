/*
 * Holds a tag and four float modifiers for a buff, plus a runtime-only link to the source skill;
 * clear() zeroes the four floats and leaves _tag, _fromSkill and _checkConditions as they are.
 */
using System;
using UnityEngine;

namespace JalmeDex
{
    [Serializable]
    public class Game_RoleBuff_Mod
    {
        public string           _tag;
        public float            _power_x;
        public float            _time_x;
        public float            _overlap_x;
        public float            _modInvReduce_x;
        [NonSerialized]
        [HideInInspector]
        public Game_RoleSkill _fromSkill;
        public bool _checkConditions = true;

        public void clear()
        {
            _power_x = 0.0f;
            _time_x = 0.0f;
            _overlap_x = 0.0f;
            _modInvReduce_x = 0.0f;
        }
    }
}
