/*
 * Reacts to the caster's _onSummonSameSacrificial event rather than to fire, whose body is empty.
 * When one summon is sacrificed for another, it plays the optional fx at the sacrificed summon. It
 * then buffs the kept summon with the caster and skill power, and destroys the sacrificed summon's
 * GameObject. Start must run before OnDestroy so that _role is set for the unsubscribe.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    // 目标和Target为相同角色时给召唤物添加buff
    public class Game_RoleSkillEvt_SummonSameSacrificial : Game_RoleSkillEvt
    {
        [SerializeField] private RefGameObject _fxPfb;
        [SerializeField] private RefGameObject _buffPfb;
		
        Game_Role _role;
        Game_RoleSkill _skill;

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.rEvtManager._onSummonSameSacrificial += evt;
        }

        void OnDestroy()
        {
            _role.rEvtManager._onSummonSameSacrificial -= evt;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
        }

        private void evt(Game_Role oriSummon, Game_Role sacrificialSummon)
        {
            // Unity's object-to-bool check, so the fx is skipped when the prefab is not loaded.
            if(_fxPfb.loaded)
                Game_ExFunc.instFx(_fxPfb.loaded, sacrificialSummon.rTrans.position);
            int power = _skill.rRunData.getPropInt(eRoleSkillPropType.power);
            oriSummon.addBuff(_buffPfb.loaded, _role, _skill, power);
            // Destroyed only after the buff is added.
            Ex_GameObject.safeDestory(sacrificialSummon.gameObject);
        }
    }
}
