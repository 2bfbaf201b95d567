/*
 * Deals repeated damage to the buff holder, one hit per onRtMod call. onAffect records the holder
 * on the first activation. On each call, rtMod skips dead or damage-ignoring roles and tries to
 * take the whole hit from the current shield, falling back to current hp when the shield is too
 * low. It then clears the shield restore lock and reports a poison kill if the role died.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleBuff_SpSpaceDebuff : Game_RoleBuff_Sp
    {
        /// <summary>
        /// 伤害	
        /// </summary>
        [SerializeField]
        float _debuffMinusHP;
        /// <summary>
        /// When set, _debuffMinusHP is a percentage of the maximum shield or hp. Otherwise it is a
        /// flat amount.
        /// </summary>
        [SerializeField]
        bool _debuffIsPercent;

        Game_Role _role;

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            if (bActive == true)
            {
                if (_role == null)
                {
                    _role = baseBuff.rRole;
                }
            }
        }

        public override void onRtMod(Game_RoleBuff baseBuff)
        {
            rtMod();
        }

        private void rtMod()
        {
            if (_role == null || !_role.rIsAlive)
            {
                return;
            }

            //免疫debuff
            if (_role.rwIgnoreDamage)
            {
                return;
            }

            // Shield and hp never share a hit: if the shield cannot absorb all of it, the full
            // amount goes to hp and the shield is left untouched.
            if (MinusShield() == false)
            {
                MinusHp();
            }

            //去除角色的护盾恢复锁
            _role.resetShieldRestoreLock();

            if (!_role.rIsAlive)
            {
                Game_Event.processDead(_role, _role, null, eKillType.poison);
            }
        }

        private bool MinusShield()
        {
            Game_Role role = _role;
            float hurtVaule = _debuffMinusHP;

            float hurt = 0;
            if (_debuffIsPercent == true)
            {
                // Example: 10 percent of a 300 maximum shield is 30, and resistDark 0.2 cuts it to
                // 24. A current shield of 20 is then too low, so the hit goes to hp.
                hurt = role.rRunData.getProp(eRolePropType.shield, role) * hurtVaule / 100f;
            }
            else
            {
                hurt = hurtVaule;
            }

            // resistDark scales the hit by 1 minus its value. At 1 or above the result drops below
            // 1, and the minimum of 1 applies.
            float angryRate = role.rRunData.getProp(eRolePropType.resistDark, role);
            hurt *= 1 - angryRate;

            if (hurt < 1)
            {
                hurt = 1;
            }

            float changeValue = -hurt;
            float hurtVal = role.getFData().getProp(eRolePropType.rtShield, role);
            if (hurtVal < hurt)
            {
                return false;
            }

            // The new current shield is capped at the maximum shield.
            hurtVal = Mathf.Min(role.getFData().getProp(eRolePropType.shield, role), hurtVal + changeValue);

            role.getFData().setProp(eRolePropType.rtShield, hurtVal);

            Game_ExFunc.popHitMsg(changeValue.ToString("+#0;-#0"), role.rHitPos,
                Vals.Inst._damageColor.getVal(0, Color.white), -role.rwDir, role);

            return true;
        }

        private void MinusHp()
        {
            Game_Role role = _role;
            float hurtVaule = _debuffMinusHP;

            float hurt = 0;
            if (_debuffIsPercent == true)
            {
                hurt = role.rRunData.getProp(eRolePropType.hp, role) * hurtVaule / 100f;
            }
            else
            {
                hurt = hurtVaule;
            }

            float angryRate = role.rRunData.getProp(eRolePropType.resistDark, role);
            hurt *= 1 - angryRate;

            if (hurt < 1)
            {
                hurt = 1;
            }

            float changeValue = -hurt;
            float hurtVal = role.getFData().getProp(eRolePropType.rtHp, role);
            // Current hp is lowered by the hit and capped at maximum hp, with no lower bound
            // applied here. rtMod checks rIsAlive afterwards. For example, a hit of 24 on 100
            // leaves 76.
            hurtVal = Mathf.Min(role.getFData().getProp(eRolePropType.hp, role), hurtVal + changeValue);

            role.getFData().setProp(eRolePropType.rtHp, hurtVal);

            // The popup shows the negated hit as a signed whole number, such as "-24".
            Game_ExFunc.popHitMsg(changeValue.ToString("+#0;-#0"), role.rHitPos,
                Vals.Inst._damageColor.getVal(0, Color.white), -role.rwDir, role);
        }
    }

}
