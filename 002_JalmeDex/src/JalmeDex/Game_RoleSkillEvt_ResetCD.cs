/*
 * Cuts the remaining cooldown (zCd) of every skill the role holds by _reduceCd, skipping skills
 * whose full cd is 1 or less.
 */
using JalmeDex;
using UnityEngine;

namespace JalmeDex {
	
	/// <summary>
	/// 重置主动技能CD时间.
	/// </summary>
    public class Game_RoleSkillEvt_ResetCD : Game_RoleSkillEvt {
		[SerializeField] float _reduceCd;
		[SerializeField] float _zCdMin = 0.2f;
	
		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            foreach (var skillForeach in role.rRtSkills) {
                if (null == skillForeach)
                    continue;
	
                var cd = Ex.getProp(skillForeach.rRunData, JalmeDex.eRoleSkillPropType.cd);
				
				// cd  时间太短，则不加速减少CD.
                if (cd <= 1f)
                    continue;
				
                var zCd = Ex.getProp(skillForeach.rBaseData, JalmeDex.eRoleSkillPropType.zCd);
				// Skips skills already under _zCdMin of their full cd; with cd 10 and 0.2, a zCd
				// of 1.5 stays while 5 becomes 5 minus _reduceCd.
				if (zCd < cd * _zCdMin)
					continue;
				
                Ex.setProp(skillForeach.rBaseData, JalmeDex.eRoleSkillPropType.zCd, zCd - _reduceCd);
			}
		
        }   // public override void fire(string key, Game_Role targeter, Game_Role target)
    }   // public class Game_RoleSkillEvt_ResetCD
}	// namespace JalmeDex
