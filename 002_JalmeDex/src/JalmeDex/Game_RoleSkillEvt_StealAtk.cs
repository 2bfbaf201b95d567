/*
 * Adds a caster buff to the caster and a target buff to the target, then sends "msg_spSteal" to
 * the caster buff's Game_RoleBuff_SPStealProp with the target buff and target.
 */
using JalmeDex;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_StealAtk : Game_RoleSkillEvt
    {
        [SerializeField]
        private RefGameObject _casterBuffPfb;
        [SerializeField]
        private RefGameObject _targetBuffPfb;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            var cb = role.addBuff(_casterBuffPfb.loaded,role,skill);
            var tb = target.addBuff(_targetBuffPfb.loaded,role,skill);
            cb.GetComponent<Game_RoleBuff_SPStealProp>().onMsg("msg_spSteal",tb,target);
        }
    }
}
