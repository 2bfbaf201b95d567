/*
 * Fires the skill's _keyFire events every _timeInv seconds of game time. The first fire happens on
 * the first frame, because the countdown starts at zero.
 */
using JalmeDex;
using UnityEngine;
using UnityEngine.Events;

namespace JalmeDex {
	public class Game_RoleSkillEvt_TimerFire : MonoBehaviour {
		[SerializeField]
		private string _keyFire = null;

		[SerializeField]
		private float _timeInv = 1f;

		protected Game_Role _role = null;

		protected Game_RoleSkill _skill = null;
		protected float _timeRemain = 0;

		// Use this for initialization
		void Start() {
			_skill = gameObject.GetComponent<Game_RoleSkill>();
			_role = _skill.rRole;
		}

		// Update is called once per frame
		void Update() {
			if ( _timeRemain > 0 ) {
				_timeRemain -= CommonCode.Glb.rGameDTime;
				return;
			}
			_skill.fireEvts( _keyFire, _role, null, _skill );
			// Time that overshoots zero is not carried into the next interval.
			_timeRemain = _timeInv;
		}
	}
}
