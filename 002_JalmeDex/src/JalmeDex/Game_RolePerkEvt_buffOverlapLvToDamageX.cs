/*
 * A perk that, on each attack by the role, raises the attacking skill's run data by the stack
 * level of a chosen buff on the target. IaddEvt stores the role and subscribes evt to its _onAtk
 * event. IremoveEvt unsubscribes through that stored role, so it must come after IaddEvt.
 */
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// buff叠层增幅c伤害系数 直接修改技能的runData
    /// </summary>
    public class Game_RolePerkEvt_buffOverlapLvToDamageX : MonoBehaviour, IPerkEvt
    {
        [SerializeField] CommonCode.RefGameObject _targetBuff;
        [SerializeField]
        [TooltipAttribute("每层提升的属性数值")]
        Game_RoleSkill_PropMod[] _propMod;
        Game_Role _role;

        #region IPerkEvt
        public void IaddEvt(Game_Role role, Game_RoleSkill skill)
        {
            _role = role;
            _role.rEvtManager._onAtk += evt;
        }

        public void IremoveEvt()
        {
            _role.rEvtManager._onAtk -= evt;
        }
        #endregion

        void evt(Game_Role target, Game_RoleSkill skill)
        {
            var findBuff = target.hasBuff(_targetBuff.rResName);
            if (findBuff == null)
                return;


            int lv = findBuff.rOverlapLv;

            var runData = skill.rRunData;

            var baseData = skill.rBaseData;

            float power = baseData.getProp(eRoleSkillPropType.power, true);

            foreach (var mod in _propMod)
            {
                var type = mod._prop._type;
                // The per-level value is multiplied by the buff level, then raised by the base
                // power share when power is positive: _val 0.1, level 3 and power 0.5 give 0.3,
                // then 0.45.
                float val = mod._prop._val * lv;

                if (power > 0)
                {
                    val += val * power;
                }

                runData.mod(baseData, mod._op, type, val, true);
            }
        }
    }
}
