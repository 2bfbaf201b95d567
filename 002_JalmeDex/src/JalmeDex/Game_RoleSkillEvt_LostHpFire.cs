/*
 * Holds an HP-loss amount and a fire key for a skill event and ties the component to the skill's
 * role through addCell for as long as it exists.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// 角色消耗一定HP时释放（如：回血、Bkill）
	/// </summary>
	public class Game_RoleSkillEvt_LostHpFire : Game_RoleSkillEvt
	{
		[SerializeField]
		private float _lostHp;
		[SerializeField]
		private string _fireKey;

		protected Game_Role _role;
		protected Game_RoleSkill _skill;

		private float _byDamage;

		/// <summary>
		/// Start is protected so subclasses can reach it; it must run before OnDestroy, which
		/// removes the same registration.
		/// </summary>
		protected void Start() {
			_skill = GetComponent<Game_RoleSkill>();
			_role = _skill.rRole;

			_role.addCell( this );
		}

		private void OnDestroy() {
			_role.removeCell( this );
		}

		public override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData ) {
		}
	}
}
