/*
 * Makes enemies in range lock onto the caster as their target. fire widens the skill's attack
 * distance and radius by a bonus taken from a buff's stack count or from the summoner skill's
 * radius, and writes them into the run data. It then checks the area around the caster and applies
 * the lock to each live role that has AI.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace JalmeDex
{
    /// <summary>
    /// 技能事件：角色吸引敌人锁定自身状态-辅助技能
    /// </summary>
    public class Game_RoleSkillEvt_Taunt : Game_RoleSkillEvt
    {
        #region Inspector
        /// <summary> 范围加成的buff 如果为空 则不启用根据buff计算范围 </summary>
        [SerializeField]
        private RefGameObject _radiusByABuffOverlap = default;
        /// <summary> 技能范围 随 持有buff 的层级递增的单位值,若无范围加成buff 不匹配 或者为零 则 功能不启用 </summary>
        [SerializeField]
        private float _unitPerOverlap = default;
        /// <summary> 嘲讽的执着时间 小于0 则不锁定时间 </summary>
        [SerializeField]
        private float _tauntTime = default;
        /// <summary> 「召唤物技能专用」如果是召唤物的技能，是否要取召唤者技能 的生效 aoe范围 </summary>
        [SerializeField]
        private bool _takeSummonSkillAoeRadius = default;
        #endregion
        #region 属性
        #endregion
        #region Unity API

        private void Awake()
        {
            // Adds the totem key to the keys this event reacts to.
            _onKey += " totem";
        }
        #endregion
        #region 自定义API
        /// <summary>
        /// 处理技能的交互
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="role">技能的拥有者</param>
        /// <param name="skill">指定技能</param>
        /// <param name="target">技能的目标/可空</param>
        /// <param name="exData">附加数据</param>
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // Filter for area hits: only non-null, alive roles with AI pass.
            System.Func<Game_Role, bool> checkOne = (hitOne) =>
            {
                //检车攻击有效性
                if (hitOne == null || !hitOne.rIsAlive || hitOne.rAi == null)
                {
                    return false;
                }
                return true;
            };

            System.Action<Game_Role, Game_Role[]> eachHit = (hitOne, hitList) =>
            {
                //检车攻击有效性
                if (hitOne.rAi != null)
                {
                    if(_tauntTime > 0)
                    {
                        // A positive _tauntTime sets how long the lock lasts; otherwise only the
                        // lock target is set.
                        hitOne.rAi.rwLockTargetDuration = _tauntTime;
                    }
                    hitOne.rAi.rwLockTarget = role;
                    Game_ExFunc.popHintMsg("hint_angry", hitOne.rHitPos, default, default, hitOne);
                }
            };
            float buffRadius = 0;
            if(_radiusByABuffOverlap.loaded != null)
            {
                Game_RoleBuff buff = role.hasBuff(_radiusByABuffOverlap.rResName);
                if(buff != null)
                {
                    // The bonus is stack level times the unit: three stacks at 0.5 give 1.5.
                    buffRadius = buff.rOverlapLv * _unitPerOverlap;
                }
            }

            if (_takeSummonSkillAoeRadius && role.rwSummonSkill)
            {
                // This replaces any buff bonus rather than adding to it.
                buffRadius = role.rwSummonSkill.rRunData.getProp(eRoleSkillPropType.radius, true);
            }

            // Run data is reset and then rebuilt from base data, so bonuses do not pile up over
            // repeated fires.
            skill.resetRunData();
            CommonCode.Ex.log($" {_onKey} 额外范围 = {buffRadius}", Color.red);
            float r_atkDis = skill.rBaseData.getProp(eRoleSkillPropType.atkDis, true);
            CommonCode.Ex.log($" {_onKey} 原技能施法范围= {r_atkDis}", Color.red);
            float radius = skill.rBaseData.getProp(eRoleSkillPropType.radius, true);
            // Both values are base plus bonus: a base attack distance of 5 and radius of 3 with a
            // 1.5 bonus become 6.5 and 4.5.
            skill.rRunData.setProp(eRoleSkillPropType.atkDis, r_atkDis + buffRadius, false);
            skill.rRunData.setProp(eRoleSkillPropType.radius, radius + buffRadius, false);
            // The area is centred on the caster and uses the widened run-data radius.
            skill.checkArea(role, skill.rRunData.getProp(eRoleSkillPropType.radius, true), role.rTrans.position
                , checkOne, eachHit, true);
        }
        #endregion
        #region 逻辑

        #endregion
        #region 工具类 组件 子类 值/引用类型


        #endregion
    }
}
