/*
 * Uses the skill on its own role whenever no cast has been seen for _activeOnNoCastInTime seconds.
 * isOk only records the time of each cast message and always returns false. A one-second poll
 * compares that time with the clock.
 */
using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 基于保持不施法、自动使用 */
	public class Game_Condition_OnKeepNoCast : IGame_Condition
	{
		[SerializeField] float _activeOnNoCastInTime = 5; //M秒没有施法 就触发
		Game_Role _role;
		Game_RoleSkill _skill;
		float _lastHitTimeStamp;
		public override bool isRt() {return true;}
		public override void init(params object[] data) {
			_role = Ex.getVal<Game_Role>(data,0);
			_skill = this.GetComponent<Game_RoleSkill>();
			InvokeRepeating("checkAndUse",1,1);
		}
		public override bool isOk(params object[] data) {
			var msgKey = Ex.getVal<string>(data,0,"msg_generic");
			if(msgKey=="msg_on_castSkill") {
				// The stamp starts at 0, so the first poll that runs more than the wait time after
				// application start uses the skill even if nothing was cast.
				_lastHitTimeStamp = Time.realtimeSinceStartup;
			}
			return false;
		}
		void checkAndUse() {
			if(Time.realtimeSinceStartup - _lastHitTimeStamp>_activeOnNoCastInTime) {
				_skill.use(true,new object[]{_role,_role,_skill});
			}
		}
	}
}
