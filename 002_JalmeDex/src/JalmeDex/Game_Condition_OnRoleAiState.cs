/*
 * Passes when the role has an AI. With _checkNoTarget, the AI must also have no current target.
 */
using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 基于role的ai状态 */
	public class Game_Condition_OnRoleAiState : IGame_Condition
	{
		[SerializeField] bool _isRt=true;
		[SerializeField] bool _checkNoTarget;
		Game_Role _role;
		public override bool isRt() {return _isRt;}
		public override void init(params object[] data) {
			_role = Ex.getVal<Game_Role>(data,0);
		}
		public override bool isOk(params object[] data) {
			if(_role==null) return false;
			if(_role.rAi==null) return false;
			if(_checkNoTarget) {
				// A missing role or AI has already failed above.
				return _role.rAi.rwTarget==null;
			} 
			return true;
		}
	}
}
