/*
 * Pairs an eOp with a Game_RoleSkill_Property; Clone builds a new instance and CopyFrom overwrites
 * this one, both by assigning the two fields, and a null origin throws.
 */
using System;
using CommonCode;
using Sirenix.OdinInspector;

namespace JalmeDex
{
    [Serializable]
    // GrowData
    public class Game_RoleSkill_PropMod
    {
        public eOp               _op;
        public Game_RoleSkill_Property _prop;


        public Game_RoleSkill_PropMod Clone()
        {
            return new Game_RoleSkill_PropMod
            {
                _op = _op,
                _prop = _prop
            };
        }

        public void CopyFrom(Game_RoleSkill_PropMod origin)
        {
            _op = origin._op;
            _prop = origin._prop;
        }
    }

}
