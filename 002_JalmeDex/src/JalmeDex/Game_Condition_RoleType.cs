using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 检测Role类型 */
	public class Game_Condition_RoleType : IGame_Condition
	{
		[SerializeField] eRoleType[] _casterCannotBeType; //不能是这些角色
		[SerializeField] eRoleType[] _targetCannotBeType;
		public override bool isRt() {return true;}
		/// <summary>
		/// The message carries (msg, caster, target, ...); each role present must not be of a
		/// type listed for its side.
		/// </summary>
		public override bool isOk(params object[] data) {
			var caster = Ex.getVal<Game_Role>(data, 1, null);
			var target = Ex.getVal<Game_Role>(data, 2, null);
			if( caster != null && _casterCannotBeType != null && !checkCannotBe(caster, _casterCannotBeType) )
				return false;
			if( target != null && _targetCannotBeType != null && !checkCannotBe(target, _targetCannotBeType) )
				return false;
			return true;
		}
		/// <summary>
		/// Fails if the role's type is any listed type; an empty list passes.
		/// </summary>
		bool checkCannotBe(Game_Role role, eRoleType[] checkArray) {
			var roleType = role.rMisc._roleType;
			foreach(var type in checkArray) {
				if(roleType == type)
					return false;
			}
			return true;
		}
	}
}
