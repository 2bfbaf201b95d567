/*
 * Sets one named skill's remaining cooldown to _resetCdTime and can make it fire at once. fire
 * stores the role and starts coResetSkillCd. The coroutine applies the reset, then for _time
 * seconds retries each frame a skill whose immediate use failed, and finally removes this cell
 * from the role.
 */
using System.Collections;
using UnityEngine;
using CommonCode;
using JalmeDex;

namespace JalmeDex
{
	/// <summary>
/// 重置主动指定技能CD，有几率触发同个技能.
/// </summary>
	public class Game_RoleSkillEvt_ResetSkillCd : Game_RoleSkillEvt
	{
		[SerializeField] private RefGameObject	_skills;
		[SerializeField] private float			_resetCdTime;
		[SerializeField] private float			_time;
		[SerializeField] private bool			_isResetImmediateUse;

		Game_Role 		_role;
		Game_RoleSkill	_nextSkill;	

		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{			
			if(role == null) return;
			
			_role = role;
			_role.addCell(this);

			StartCoroutine(coResetSkillCd());			
		}	// public override void fire(string key, Game_Role targeter, Game_Role target)

		protected IEnumerator coResetSkillCd() {
			var _duration = _time;			
									
			if(_skills != null && _skills.loaded) {
				SetSkillCd(_skills.rResName);
			}
			
			while (_duration > 0f) {
				_duration -= Glb.rGameDTime;
				yield return null;
				
				if(_nextSkill != null && _nextSkill.canUse()) {
					if(_nextSkill.use(true)) {
						_nextSkill = null;
					}
				}
			}
			
			// With _time 0 the loop never runs, so this runs inside fire and no retry is made.
			_role.removeCell(this);
		}

		private void SetSkillCd(string skillName) {			
			var skill = _role.rRtSkills.Find(val => val.name == skillName);
			
			if(skill == null) return;
			
			Ex.setProp(skill.rBaseData, JalmeDex.eRoleSkillPropType.zCd, CommonCode.Ex.max(_resetCdTime, 0f));
			
			if(_isResetImmediateUse) {
				// A skill that cannot be used now is kept in _nextSkill and retried each frame.
				if(!skill.canUse() || !skill.use(true)) {
					_nextSkill = skill;
				}				
			}
		}
	}	// public class Game_RoleSkillEvt_ResetSkillCd
}	// namespace JalmeDex
