/*
 * Keeps _state switched on for the skill's role while this component exists. Start turns it on and
 * OnDestroy turns it off, and fire does nothing.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    // 技能自释放后加在角色上的状态
    public class Game_RoleSkillEvt_SetRoleState : Game_RoleSkillEvt
    {
        [SerializeField]
        string _state;
        Game_Role _role;
        Game_RoleSkill _skill;

        // eat_
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
        }

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.SetRoleState(_state, true);
        }

        void OnDestroy()
        {
            _role.SetRoleState(_state, false);
        }
    }
}
