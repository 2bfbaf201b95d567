/*
 * Re-applies season-property skills and recalculates role data when the component starts and again
 * when it is destroyed. fire does nothing, so all the work runs from Start and OnDestroy through
 * RefreshRole.
 */
using System;
using Rewired;
using CommonCode;
using TMPro;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_RefreshRole : Game_RoleSkillEvt
    {
        [SerializeField]
        private bool _roleRefreshSeasonProp;
        
        [SerializeField]
        private bool _roleReCalRoleData;
        
        Game_Role                               _role;
        Game_RoleSkill                          _skill;
        
        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            RefreshRole();
        }

        void OnDestroy()
        {
            RefreshRole();
        }
            
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            
        }
        
        public void RefreshRole()
        {
            // Returns when Start never cached a role.
            if (_role == null)
            {
                return;
            }
            if ( _roleRefreshSeasonProp )
            {
                // The second argument is true unless the role's banSeasonProp status value is
                // exactly "1".
                SeasonProperty.SPUtil.InitSeasonPropertiesSkill(_role,!_role.rFinalSpStatus[(int)eRoleSpStatusPropType.banSeasonProp]._val.Equals("1"));
            }
            
            if ( _roleReCalRoleData )
            {
                _role.reCalRoleData(false);
            }
        }
    }
}
