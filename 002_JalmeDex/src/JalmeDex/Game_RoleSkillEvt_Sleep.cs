/*
 * Freezes the owning role as soon as the component starts. Its current action is stopped and its
 * AI is switched off, through rAi when that is set and otherwise through the role's IGame_RoleAi
 * component. fire does nothing.
 */
using UnityEngine;
using CommonCode;
using System.Runtime.CompilerServices;

namespace JalmeDex
{
    // 睡眠\惩戒\神经控制--停止动作,暂停ai
    public class Game_RoleSkillEvt_Sleep : Game_RoleSkillEvt
    {
        private Game_Role _role;
        private Game_RoleSkill _skill;

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.actionStop();

            if (_role.rAi)
                _role.rAi.to(false);
            else
                _role.GetComponent<IGame_RoleAi>().to(false);

        }

        // eat_

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
        }
    }
}
