/*
 * Each frame, adds a fraction of one property's base value back into its run value, and scales a
 * buff modifier by that same amount into the first global buff mod slot. The skill is passive: it
 * is never usable and acts only through Update.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    //属性转换
    //eRolePropType.总攻击力 --> eRolePropType.弱点伤害
    public class Game_RoleSkill_PropToBuffMod : Game_RoleSkill
    {
        [SerializeField]
        eRolePropType _fromProp;
        [SerializeField]
        float _fromRate = 1f;
        [SerializeField]
        Game_RoleBuff_Mod _buffMod;

        /// <summary>
        /// The amount added on the last frame, kept so it can be taken back out before recomputing.
        /// </summary>
        float _changeVal;

        public override bool canUse()
        {
            return false;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        void Update()
        {
            // With no global buff mod slot, nothing is changed.
            if (_glbBuffMod.Length < 1)
            {
                return;
            }
            //ref values
            Game_Role_Property[] bd = _role.rBaseData;
            Game_Role_Property[] rd = _role.rRunData;

            //remove value
            Ex.mod(rd, bd, eOp.add, _fromProp, _changeVal, isActive: false, role: _role);
            // The previous frame's addition is removed first so frames do not stack: without this
            // step, a 20 added each frame would grow to 40, 60 and beyond.
            _changeVal = 0;
            //base value
            float fromVal = Ex.getProp(bd, _fromProp, _role);
            //
            _changeVal = fromVal * _fromRate;
            //add value
            Ex.mod(rd, bd, eOp.add, _fromProp, _changeVal, isActive: true, role: _role);

            //border sync
            _glbBuffMod[0]._tag = _buffMod._tag;
            // Each modifier is the converted amount times the template's factor. Example: base 100
            // and _fromRate 0.2 give 20, and a _power_x of 0.01 becomes 0.2.
            _glbBuffMod[0]._power_x = _changeVal * _buffMod._power_x;
            _glbBuffMod[0]._time_x = _changeVal * _buffMod._time_x;
            _glbBuffMod[0]._overlap_x = _changeVal * _buffMod._overlap_x;
            _glbBuffMod[0]._modInvReduce_x = _changeVal * _buffMod._modInvReduce_x;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            return false;
        }
    }
}
