/*
 * When its role dies and that role has a summoner, gives the summoner a buff from _buffPfb; the
 * second addBuff argument is the summoner when _casterIsSummoner is set and the dying role
 * otherwise.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RolePerkEvt_OnDead_summonGift : MonoBehaviour, IPerkEvt
    {

        [SerializeField]
        private RefGameObject _buffPfb;

        [SerializeField]
        private bool _casterIsSummoner;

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
        private void evt(Game_Role caster, Game_RoleSkill skill)
        {
            // Nothing happens if the buff prefab has not loaded or the role has no summoner.
            if (_role != null && _role.rwSummoner != null && _buffPfb.loaded != null)
            {
                _role.rwSummoner.addBuff(_buffPfb.loaded, _casterIsSummoner? _role.rwSummoner : _role,
                  _skill, 0, 0, true, false, 0, false, null);

            }
        }
    }
}
