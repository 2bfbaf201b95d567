/*
 * Fires the "fire" event of a role's extra runtime skill at a rate set by this skill's power, for
 * as long as this object stays active. AddOverlapBuff turns power into a rate clamped to 1–10
 * triggers per second and calls exTrigger at that interval. fire itself does nothing.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_OtherExTrigger : Game_RoleSkillEvt
	{
		[SerializeField]
		string	_keyOnStart		= "press";
		[SerializeField]
		string	_keyOnEnd		= "end";
		[SerializeField]
		float	_triggerTime	= 0.01f;//max 10 / second
		[SerializeField]
		string	_exFireKey		= "fire";
		[SerializeField]
		string	_skillRuneType	= null;

		Game_Role		_role			= null;
		Game_RoleSkill	_skill			= null;
		bool			_effect			= false;
		float			_triggerTimeStamp	= 0f;
		void Start( )
		{
			_skill	= GetComponent<Game_RoleSkill>( );
			_role	= _skill.rRole;
			_role.addCell( this );
		}

		void OnDestroy( )
		{
			if(_role == null)
				return;

			_role.removeCell( this );
			_effect	= false;
		}

		IEnumerator		AddOverlapBuff( )
		{
			// For example, _triggerTime 0.01 and power 500 give 5 triggers per second, so the
			// interval is 0.2 s.
			float cnt	= (_triggerTime * _skill.rRunData.getPropInt(eRoleSkillPropType.power, true)).max(1f).min(10f);
			_triggerTimeStamp	= 1f / cnt;
			while(gameObject.activeInHierarchy)
			{
				yield return new WaitForSeconds(_triggerTimeStamp);
				exTrigger( );
			}
		}

		public	override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{

		}

		void exTrigger( )
		{
			// Takes the runtime slot right after the role's regular skills. It fires only when
			// that skill's allowed rune types contain the word "variant" and the skill is active.
			var skill	= _role.rRtSkills[ 1 + _role.rSkills.Length ];
			if(skill == null)
				return;

			if(!skill.rRuneTypeAllowed.containWords("variant", ' '))
				return;

			if(!skill.isActived( ))
				return;

			if(_exFireKey.isNotNull( ))
				skill.fireEvts(_exFireKey, _role, null, skill, this);
		}
	}
}
