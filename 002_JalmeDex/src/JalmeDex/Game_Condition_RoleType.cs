using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 检测Role类型 */
	public class Game_Condition_RoleType : IGame_Condition
	{
		[SerializeField] eRoleType[] _casterCannotBeType; //不能是这些角色
		[SerializeField] eRoleType[] _targetCannotBeType;
		public override bool isRt() {return true;}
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
