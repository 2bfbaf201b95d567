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
			// When the type check is on, the caster must not be null.
			if (_isCheckCasterType && caster.rMisc._roleType != _casterType)
				return false;

            return true;
		}
	}
}
