/*
 * Buffs the caster according to the elements of its living summons in its own team. Each summon
 * counts toward the first element, in fire, ice, thunder and poison order, whose value on its base
 * skill is at least 1. For each element with a count above zero, the matching _buffData entry is
 * added to the caster with the skill's power (or 0), buff_time, and the count as the final
 * argument when _numSetOverLap is set.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// 触发时，读取己方召唤物，添加对应元素的buff
    /// </summary>
    public class Game_RoleSkillEvt_EnhanceSumChangeEC : Game_RoleSkillEvt
    {
        /**
         * @brief 召唤物 buff的类型，按照  火冰雷毒 的顺序
         */ 
        [SerializeField]
        private RefGameObject[] _buffData;
        [SerializeField]
        private bool _usePower = true;
        [SerializeField]
        private bool _numSetOverLap = true;


        private eRoleSkillPropType[] _allyElemTypes = new eRoleSkillPropType[]{
                eRoleSkillPropType.atkFire,
                eRoleSkillPropType.atkIce,
                eRoleSkillPropType.atkThunder,
                eRoleSkillPropType.atkPoison,
        };

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            int[] elemCounts = new int[_allyElemTypes.Length];
            //查询己方队伍中的召唤物，选出其单体元素
            var teamHeroHashSet = role.getSelfTeam();
            if (teamHeroHashSet.Count == 0)
                return;
            foreach (var one in teamHeroHashSet)
            {
                // The caster itself, null or dead members, roles that are not the caster's
                // summons, and summons without a base skill are skipped.
                if (one == role || 
                    null == one || 
                    false == one.rIsAlive || 
                    false == role.mySummon(one)||
                    null == one.rBaseSkill
                    )
                    continue;
                for (int i = 0; i < _allyElemTypes.Length; i++)
                {
                    eRoleSkillPropType elem = _allyElemTypes[i];
                    float a = Ex.getProp(one.rBaseSkill.rRunData, elem);
                    if (a >= 1)
                    {
                        // The break means a summon with both fire and ice at 1 or more counts only
                        // as fire.
                        elemCounts[i]++;
                        break;
                    }
                }
            }

            //固定层数buff写法
            float value = 0;
            if (this._usePower)
            {
                // The power is truncated by the int cast below, so 2.7 becomes 2; with _usePower
                // off the value is 0.
                value = Ex.getProp(skill.rRunData, eRoleSkillPropType.power);
            }

            float duration = Ex.getProp(skill.rRunData, eRoleSkillPropType.buff_time);

            for (int i = 0; i < _allyElemTypes.Length; i++)
            {
                // _buffData is indexed in the same order as the element list, so it needs at least
                // four entries. Example: two fire summons and one poison summon add buffs 0 and 3
                // with counts 2 and 1.
                if (elemCounts[i] > 0 && _buffData[i].loaded != null)
                    role.addBuff(_buffData[i].loaded, role, skill, (int)value, duration, true, false, this._numSetOverLap ? elemCounts[i] : 0);
            }
        }
    }
}
