/*
 * Registers itself with Game_Event when init runs and removes itself in OnDestroy. Its own isOk
 * returns false for every message, so it never passes through the ordinary message check.
 */
using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 基于友方Role被杀 */
	public class Game_Condition_OnAllyKilled : IGame_Condition
	{
		[SerializeField] bool _checkArea; //检测范围到
		[SerializeField] bool _needSelfUse = true; //是否需要自身带使用
		[SerializeField] RefGameObject[] _banRoles; //非此对象
		[SerializeField] eRoleType[] _allType; //杀死友方为这些之一
		Game_Role _role;
		Game_RoleSkill _skill;
		public override bool isRt() {return true;}
		public override void init(params object[] data) {
			_role = Ex.getVal<Game_Role>(data,0);
			_skill = this.GetComponent<Game_RoleSkill>();
			Game_Event.reg(this);
		}
		void OnDestroy() {
			Game_Event.remove(this);
		}
		public override bool isOk(params object[] data) {
			return false;
		}
	}
}
