/*
 * On each runtime modification, heals one side up toward the other side's HP ratio. Source and
 * target are each either the caster or the buff's role, picked by _changes._fromRole and _toRole,
 * with 0 meaning the caster. init registers the component as a cell on the caster when caster and
 * role differ. The healed amount is passed to displayChange.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuff_SpEqualHpRatio : Game_RoleBuff_Sp
    {
        [SerializeField]
        private Game_RolePropChange _changes;
        
        Game_RoleBuff _baseBuff;
        Game_Role _role;
        Game_Role _caster;
        public override void init(Game_RoleBuff baseBuff, params object[] exData)
        {
            _baseBuff = baseBuff;
            _role = _baseBuff.rRole;
            _caster = _baseBuff.rCaster;
            if (_caster != _role)
            {
                _caster.addCell(this);
            }
        }

        public float affect()
        {
            Game_Role fromNode = _changes._fromRole == 0 ? _caster : _role;
            Game_Role toNode = _changes._toRole == 0 ? _caster : _role;
            if (fromNode == null || toNode == null)
            {
                return 0;
            }

            var fromData = fromNode.getFData();
            var toData = toNode.getFData();
            // Worked: a source at 80/100 with power 0 and from-rate 1 gives 0.8, and a target at
            // 300/1000 with to-rate 1 gives 0.3; the gap of 0.5 times the target's max of 1000
            // adds 500 HP. An equal or higher target ratio heals nothing.
            float fromHpRatio = Ex.getProp(fromData, eRolePropType.rtHp,fromNode)/Ex.getProp(fromData,eRolePropType.hp,fromNode);
            float toHpRatio = Ex.getProp(toData, eRolePropType.rtHp,toNode)/Ex.getProp(toData,eRolePropType.hp,toNode);
            fromHpRatio *= (1+_baseBuff.rBuffMod._power_x + _baseBuff.rExPower) * _changes._fromRate;
            toHpRatio *= _changes._toRate;
            float percentHp = fromHpRatio - toHpRatio;
            if (percentHp <= 0)
            {
                return 0;
            }
            float va = Ex.getProp(toData, eRolePropType.hp, toNode) * percentHp;
            toNode.addRtHP(va,true,true);
            return va;
        }
        
        public override void onRtMod(Game_RoleBuff baseBuff)
        {
            baseBuff.displayChange(_changes._to, affect());
        }
        
        public override void onAffect(Game_RoleBuff baseBuff, bool bActive) { }
    }
}
