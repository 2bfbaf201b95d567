/*
 * Shortens the stored zCd value on chosen skills of the caster. When _isTargetPlayer is set and a
 * level exists, it applies only when the target is that level's player.
 */
using Rewired;
using CommonCode;
using TMPro;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_ReducedCD : Game_RoleSkillEvt
    {
        [SerializeField]
        private float _reduceCd;
        
        [SerializeField]
        private RefGameObject[] _skills;

        [SerializeField] private float _zCdMin = 0.2f;

        [SerializeField] private bool _isTargetPlayer = true;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            if (_isTargetPlayer && Game_Level.rwInst != null && target != Game_Level.rwInst.rPlayer)
            {
                return;
            }

            foreach (var findSkill in _skills)
            {
                if ( findSkill == null || findSkill.loaded == null )
                {
                    continue;
                }

                var findRtSkill = role.rRtSkills.Find(val => val.name == findSkill.rResName);
                if ( findRtSkill == null )
                {
                    continue;
                }

                // Skills with a cd of 1 or less are left alone, and so is any zCd already under cd
                // times _zCdMin. E.g. cd 10, _zCdMin 0.2, _reduceCd 1: zCd 5 becomes 4 and zCd 1.5
                // is skipped. Results never drop below 0.
                var cd = Ex.getProp(findRtSkill.rRunData, eRoleSkillPropType.cd);
                if ( cd <= 1f )
                {
                    continue;
                }

                var zCd = Ex.getProp(findRtSkill.rBaseData, eRoleSkillPropType.zCd);
                if ( zCd < (cd * _zCdMin) )
                {
                    continue;
                }

                Ex.setProp(findRtSkill.rBaseData, eRoleSkillPropType.zCd, Ex.max(zCd - _reduceCd, 0f));
            }
        }
    }
}
