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
		/// Nothing here updates _lastHitTimeStamp, so it keeps its starting value.
		/// </summary>
		void checkAndUse() {
			if(Time.realtimeSinceStartup - _lastHitTimeStamp>_activeOnNoHitInTime) {
				_skill.use(true,new object[]{_role,_role,_skill});
			}
		}
	}
}
