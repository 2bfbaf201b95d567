/*
 * When its role dies, gives the role's summoner the _buffPfb buff, with the dying role as the
 * second addBuff argument.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RolePerkEvt_OnSummonDead_gift : MonoBehaviour, IPerkEvt
    {

        [SerializeField]
        private RefGameObject _buffPfb;

        private Game_Role _role;
        private Game_RoleSkill _skill;
        public void IaddEvt(Game_Role role, Game_RoleSkill skill)
        {
            _role = role;
            _skill = skill;
            _role.rEvtManager._onDead += evt;
        }

        public void IremoveEvt()
        {
            _role.rEvtManager._onDead -= evt;
        }
        /// <summary>
        /// Both event arguments are ignored; the role and skill stored by IaddEvt are used instead.
        /// </summary>
        private void evt(Game_Role role, Game_RoleSkill skill)
        {
            // The summoner of this dying role receives the buff.
            _role.rwSummoner.addBuff(_buffPfb.loaded, _role,
                _skill, 0, 0, true, false, 0, false, null);
        }
    }
}
