/*
 * Moves a share of one property from targets announced by "msg_spSteal" messages to the buff's
 * caster. onMsg works out each target's amount, keeps one StealRoleInfo per target in
 * _stealRoleList and applies it. onAffect applies or reverts every stored entry when the buff is
 * toggled, and Update drops entries whose target is gone or whose linked buff is null. affect and
 * unAffect make matching mod calls that differ only in their final flag, so every reversal must
 * use the same changeValue that was applied.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuff_SPStealProp : Game_RoleBuff_Sp
    {
        /// <summary>
        /// Holds one steal record per target. changeValue is what the caster gained and, unless the
        /// flag passed to affect skips it, what the target lost.
        /// </summary>
        private class StealRoleInfo
        {
            public Game_Role target;
            public Game_RoleBuff targetBuff;
            public float changeValue;
        }
        [SerializeField]
        private eRolePropType _stealType;
        [SerializeField]
        private float _stealRate;
        [SerializeField]
        private bool _keepFromVal;
        

        private Game_RoleBuff _baseBuff;
        private Game_Role _caster;

        List<StealRoleInfo> _stealRoleList = new List<StealRoleInfo>();

        /// <summary>
        /// Only caches the buff and its caster. It must run before any message or toggle, because
        /// affect and unAffect read _caster.
        /// </summary>
        public override void init(Game_RoleBuff baseBuff, params object[] exData)
        {
            _baseBuff = baseBuff;
            _caster = _baseBuff.rCaster;
        }

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            foreach(var stealRoleInfo in _stealRoleList)
            {
                if (bActive)
                {
                    affect(stealRoleInfo, !_keepFromVal);
                }
                else
                {
                    unAffect(stealRoleInfo, !_keepFromVal);
                }
            }
        }

        /// <summary>
        /// Adds changeValue to the caster's _stealType and, when keepFromVal is false, adds the
        /// negated value to the target.
        /// </summary>
        void affect(StealRoleInfo stealRoleInfo, bool keepFromVal)
        {
            _caster.rRunData.mod(_caster.rBaseData, eOp.add, _stealType, stealRoleInfo.changeValue, true, _caster);
            if(!keepFromVal)
            {
                stealRoleInfo.target.rRunData.mod(stealRoleInfo.target.rBaseData, eOp.add, _stealType, -stealRoleInfo.changeValue, true, stealRoleInfo.target);
            }
        }

        /// <summary>
        /// Mirrors affect with the final mod flag set to false. It must be given the same entry so
        /// that the amounts match.
        /// </summary>
        void unAffect(StealRoleInfo stealRoleInfo, bool keepFromVal)
        {
            _caster.rRunData.mod(_caster.rBaseData, eOp.add, _stealType, stealRoleInfo.changeValue, false, _caster);
            if (!keepFromVal)
            {
                stealRoleInfo.target.rRunData.mod(stealRoleInfo.target.rBaseData, eOp.add, _stealType, -stealRoleInfo.changeValue, false, stealRoleInfo.target);
            }
        }

        public override object onMsg(params object[] rawData)
        {
            if (rawData == null)
            {
                return null;
            }
            var cmd = Ex.getVal<string>(rawData, 0, "");
            if (cmd == "msg_spSteal")
            {
                Game_RoleBuff buff = Ex.getVal<Game_RoleBuff>(rawData, 1, null);
                Game_Role target = Ex.getVal<Game_Role>(rawData, 2, null);
                if (buff == null || target == null)
                {
                    return null;
                }
                
                // Keeps at most one entry per target. A repeat message reverts the old amount
                // first, so a new steal replaces the old one rather than adding to it.
                var stealRoleInfo = _stealRoleList.Find(item => { return item.target == target; });
                if (stealRoleInfo != null)
                {
                    unAffect(stealRoleInfo, !_keepFromVal);
                }
                else
                {
                    stealRoleInfo = new StealRoleInfo() { target = target };
                    _stealRoleList.Add(stealRoleInfo);
                }
                // Example: a target base value of 100, _stealRate 0.1 and overlap level 2 give 20.
                // With rExPower 0.5 and _power_x 0 the multiplier is 1.5, so 30 is stored and
                // applied.
                float stealValue = target.rBaseData.getProp(_stealType, target) * _stealRate * buff.rOverlapLv;
                stealValue *= 1 + _baseBuff.rExPower + _baseBuff.rBuffMod._power_x;

                stealRoleInfo.targetBuff = buff;
                stealRoleInfo.changeValue = stealValue;
                affect(stealRoleInfo, !_keepFromVal);
            }
            return null;
        }

        void Update()
        {
            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = _stealRoleList.Count - 1; i >= 0; i--)
            {
                Game_Role role = _stealRoleList[i].target;
                if (role == null || role.rIsAlive == false)
                {
                    // Passing true as the flag reverts only the caster's share and leaves the
                    // target side untouched.
                    unAffect(_stealRoleList[i], true);
                    _stealRoleList.RemoveAt(i);
                    
                }
                else if(_stealRoleList[i].targetBuff == null)
                {
                    //失能时
                    unAffect(_stealRoleList[i], !_keepFromVal);
                    _stealRoleList.RemoveAt(i);
                }
            }
        }
    }
}
