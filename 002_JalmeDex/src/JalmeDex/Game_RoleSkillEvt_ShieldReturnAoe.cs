/*
 * Relays a reflected hit into an area event. fire reads exData[0] as the damage taken, using 0 if
 * it is absent, and scales it by _mulPower.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    // 盾牌反伤技能的aoe
    public class Game_RoleSkillEvt_ShieldReturnAoe : Game_RoleSkillEvt
    {
        [SerializeField]
        string _key;
        [SerializeField]
        float _mulPower = 1f;

        Game_Role _role;
        Game_RoleSkill _skill;

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        // eat_
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // 保存 承受伤害*100%
            float power = exData.getVal<float>(0, 0) * _mulPower;
            _skill.rRunData.setProp(eRoleSkillPropType.damage_ex_p, power);

            // The value is stored before this call so the _key events, fired for the owning role
            // with no target, can read it.
            _skill.fireEvts(_key, _role, null, _skill);
        }
    }
}
