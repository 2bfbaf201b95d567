/*
 * Sets a skill's dynamic value for one property from the first event argument, then optionally
 * fires follow-up events under _keyFire.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_AddDynamicVal : Game_RoleSkillEvt
    {
        protected Game_Role _role;
        protected Game_RoleSkill _skill;

        [SerializeField] eRoleSkillPropType _toPropType;

        [SerializeField] string _keyFire;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            // Zero or negative values are ignored. Otherwise the old value is removed first, so
            // only the new one stays.
            float val = (float)exData.getVal<float>(0);
            if (val <= 0)
            {
                return;
            }

            skill.removeDynamicVal(_toPropType);

            skill.addDynamicVal(_toPropType, val);

            if (_keyFire.isNotNull())
            {
                skill.fireEvts(_keyFire, role, target, skill);
            }
        }
        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }
    }
}
