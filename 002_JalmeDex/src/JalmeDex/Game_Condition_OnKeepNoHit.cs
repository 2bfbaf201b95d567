using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 基于保持不被击、自动使用 */
	public class Game_Condition_OnKeepNoHit : IGame_Condition
	{
		[SerializeField] float _activeOnNoHitInTime = 5; //M秒没有被击 就触发
		[SerializeField] bool _isCheckOk;
		Game_Role _role;
		Game_RoleSkill _skill;
		float _lastHitTimeStamp;
		public override bool isRt() {return true;}
		public override void init(params object[] data) {
			_role = Ex.getVal<Game_Role>(data,0);
			_skill = this.GetComponent<Game_RoleSkill>();
			// With _isCheckOk set no polling starts, so this condition never fires on its own.
			if(!_isCheckOk ) InvokeRepeating("checkAndUse",1,1);
		}
		/// <summary>
		/// A hit on this role restarts the wait and fails; any other message passes once the role
		/// has gone _activeOnNoHitInTime seconds without a hit.
		/// </summary>
		public override bool isOk(params object[] data) {
			if( Ex.getVal<string>(data, 0, "") == "msg_on_hit" && Ex.getVal<Game_Role>(data, 2, null) == _role ) {
				_lastHitTimeStamp = Time.realtimeSinceStartup;
				return false;
			}
			return Time.realtimeSinceStartup - _lastHitTimeStamp > _activeOnNoHitInTime;
		}
		/// <summary>
		/// Polling only reads _lastHitTimeStamp; hits reach it through isOk.
		/// </summary>
		void checkAndUse() {
			if(Time.realtimeSinceStartup - _lastHitTimeStamp>_activeOnNoHitInTime) {
				_skill.use(true,new object[]{_role,_role,_skill});
			}
		}
	}
}
