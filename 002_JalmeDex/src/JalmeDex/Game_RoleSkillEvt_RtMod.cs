/*
 * Applies each Game_RoleSkill_RtMod rule to the run data of the skill passed to fire, which may
 * not be the skill this component sits on.
 */
using DG.Tweening;
using UnityEngine;

using Sirenix.OdinInspector;

using JalmeDex;
using LitJson;

namespace JalmeDex
{
    /// <summary>
    /// 修改技能数据.
    /// </summary>
    public class Game_RoleSkillEvt_RtMod : Game_RoleSkillEvt
    {
        [SerializeField] Game_RoleSkill_RtMod[] _rtMod;
		[SerializeField] bool useSelfSkillPower;
		
        protected Game_Role _role;
        protected Game_RoleSkill _skill;

        protected virtual void Start() {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        // 更新战场技能属性数据.
        //  role: 施法者.
        //  target: 目标.
        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // With no skill to modify, nothing changes.
            if (skill == null)
                return;

            var targetlData = skill.rRunData;
			// -1 is passed when useSelfSkillPower is off; when on, every rule gets the power of
			// this component's own skill.
			int casterPower = -1;
			if(useSelfSkillPower) {
				casterPower = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.power);
			}
            foreach (var rule in _rtMod)
                Game_ExFunc.calculate(rule, targetlData, caster, target, casterPower);
        }	// public override void fire(string key, Game_Role targeter, Game_Role target)
    }	// public class Game_RoleSkillEvt_RtMod : Game_RoleSkillEvt
}
