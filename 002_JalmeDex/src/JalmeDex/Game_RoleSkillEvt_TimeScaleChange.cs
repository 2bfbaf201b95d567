/*
 * Pauses the role's current animation track when the start key fires, but only if it is running.
 * When the end key fires it calls changeAni with an empty name. An empty key disables its branch.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex {
	public class Game_RoleSkillEvt_TimeScaleChange : Game_RoleSkillEvt {

		[SerializeField]
		private string _start = "";

		[SerializeField]
		private string _end = "";

		[SerializeField]
		private float _timeScale = 0.0f;
		public override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
			params object[] exData ) {
			if ( _start!="" && key == _start ) {
				if ( role == null ) return;
				var ani = role.rCurAniTrack;
				if(ani!=null && ani.TimeScale > 0 ) {
					ani.TimeScale = 0;
				}
			}
			if ( _end != "" && key == _end ) {
				if ( role != null ) {
					role.changeAni( "", true, true );
                }
            }

		}
	}
}
