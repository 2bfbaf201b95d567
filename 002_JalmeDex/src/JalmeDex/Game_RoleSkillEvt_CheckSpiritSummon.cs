/*
 * Forwards _fireKey only when the caster has a spirit summon, passing that summon as the target;
 * caster and skill come from the sibling Game_RoleSkill found in Start, not from fire's arguments.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_CheckSpiritSummon : Game_RoleSkillEvt
	{
        [SerializeField] string _fireKey;
        protected Game_Role _role = null;
        protected Game_RoleSkill _skill = null;

        protected virtual void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData )
        {
			if (_role.rwSpiritSummon != null)
			{
				_skill.fireEvts( _fireKey, _role, _role.rwSpiritSummon, _skill, exData );
			}
        }
    }
}
