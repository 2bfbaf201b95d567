using JalmeDex;
using UnityEngine;

namespace JalmeDex {
	/**
	* @brief 角色类型确认条件
	*/
	public class ReciveMsgCondition_RoleCheck : ReciveMsgCondition {

		[SerializeField]
		bool _isCheckCasterType;
		[SerializeField]
		eRoleType _casterType;

		protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData) {
			// When the type check is on, a null caster fails the condition.
			if (_isCheckCasterType && (caster == null || caster.rMisc._roleType != _casterType))
				return false;

            return true;
		}
	}
}
