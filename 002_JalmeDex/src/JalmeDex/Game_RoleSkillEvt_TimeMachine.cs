/*
 * Snapshots the chosen role properties when fired and, after _delayTime seconds, writes the saved
 * values back, undoing any change made to them in between. Each fire starts its own restore
 * coroutine, so each snapshot is restored on its own.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex {
	public class Game_RoleSkillEvt_TimeMachine : Game_RoleSkillEvt {
		[SerializeField]
		private float _delayTime = 5.0f;
		[SerializeField]
		eRolePropType[] _savePropType = null;
		public override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
			params object[] exData ) {
			List<Game_Role_Property> saveData = new List<Game_Role_Property>();
			var rroles = role.getFData();
			foreach ( var rrole in _savePropType ) {
				saveData.Add( new Game_Role_Property(rrole,Ex.getProp( rroles, rrole, role ) ));
			}
			StartCoroutine( coDelay( saveData, role) );
		}
		private IEnumerator coDelay( List<Game_Role_Property> saveData, Game_Role role ) {
			yield return new WaitForSeconds( _delayTime );
			var rroles = role.getFData();
			foreach ( var data in saveData ) {
				Ex.setProp( rroles, data._type, data._val ,false);
			}
		}
	}
}
