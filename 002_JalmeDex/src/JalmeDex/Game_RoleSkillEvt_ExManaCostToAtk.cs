/*
 * Turns the mana a fired skill costs above its base cost into extra damage on that same skill. The
 * surplus is multiplied by _perExManaCostToAdd and capped by _exAddMax when that is positive. The
 * result is written as a damage_x dynamic value. Each boosted skill is remembered, so its bonus
 * can be removed when a later fire finds no surplus, or when this component is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_ExManaCostToAtk : Game_RoleSkillEvt
    {
        [SerializeField]
        private float _perExManaCostToAdd;

        [SerializeField] 
        private float _exAddMax;
        /// <summary>
        /// Maps each skill that currently carries a bonus to the property the bonus was written to,
        /// which is always damage_x.
        /// </summary>
        private Dictionary<Game_RoleSkill, eRoleSkillPropType> _cacheSkills = new Dictionary<Game_RoleSkill, eRoleSkillPropType>();

        private Game_RoleSkill _skill;
        private Game_Role _role;

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        /// <summary>
        /// The mana the fired skill costs above its base cost becomes extra damage for that skill,
        /// _perExManaCostToAdd per point and at most _exAddMax (no cap when 0).
        /// </summary>
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (skill == null)
            {
                return;
            }
            // Example: run cost 30, base cost 20 and _perExManaCostToAdd 0.5 give a surplus of 10
            // and a bonus of 5. With _exAddMax 3 the bonus becomes 3.
            float exCost = skill.rRunData.getProp(eRoleSkillPropType.manaCost) - skill.rBaseData.getProp(eRoleSkillPropType.manaCost);
            // A run cost below the base cost counts as zero surplus, so the bonus is never
            // negative.
            float add = Mathf.Max(exCost, 0f) * _perExManaCostToAdd;
            if (_exAddMax > 0f)
            {
                add = Mathf.Min(add, _exAddMax);
            }
            // A zero bonus removes any bonus recorded earlier for this skill, instead of adding a
            // value.
            if (add <= 0f)
            {
                if (_cacheSkills.TryGetValue(skill, out var prop))
                {
                    skill.removeDynamicVal(prop);
                    _cacheSkills.Remove(skill);
                }
                return;
            }
            skill.addDynamicVal(eRoleSkillPropType.damage_x, add);
            _cacheSkills[skill] = eRoleSkillPropType.damage_x;
        }

        /// <summary>
        /// Removes the bonus from every skill still recorded, so none keeps it after this component
        /// is gone.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var kv in _cacheSkills)
            {
                kv.Key.removeDynamicVal(kv.Value);
            }
            _cacheSkills.Clear();
        }
    }
}
