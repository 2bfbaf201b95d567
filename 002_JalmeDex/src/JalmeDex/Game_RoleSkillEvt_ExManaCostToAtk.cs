using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Dynamic skill values added by this component are recorded in _cacheSkills, which maps each
    /// skill to the property it changed, so they can be removed again.
    /// </summary>
    public class Game_RoleSkillEvt_ExManaCostToAtk : Game_RoleSkillEvt
    {
        [SerializeField]
        private float _perExManaCostToAdd;

        [SerializeField] 
        private float _exAddMax;
        private Dictionary<Game_RoleSkill, eRoleSkillPropType> _cacheSkills = new Dictionary<Game_RoleSkill, eRoleSkillPropType>();

        private Game_RoleSkill _skill;
        private Game_Role _role;

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        /// <summary>
        /// Removes every recorded dynamic value so the affected skills drop the bonus when this
        /// component goes away.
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
