/*
 * Passes when the role found in Start through the sibling Game_RoleSkill meets every listed
 * property check. It fails when there is no role and passes when the list is empty.
 */
using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 检测某role的状态 */
	public class Game_Condition_CheckRoleState : IGame_Condition
	{
		[SerializeField] bool _isRt; //响应消息
		[SerializeField] Game_RoleCheckProp[] _propCheck; //属性检测	
		Game_Role _role;
		public override bool isRt() { return _isRt; }
		void Start() {
			_role = this.GetComponent<Game_RoleSkill>().rRole;
		}
		public override bool isOk(params object[] data) {
			if( _role==null ) return false;
			if(_propCheck.Length>0) { //属性检测
				if( !Game_ExFunc.checkProp(_role, _propCheck) )
					return false;
			}
			return true;
		}
	}
}
