/*
 * Kills a target outright once a buff stack applied on behalf of a tracked skill reaches a
 * threshold. The skill itself is passive: canUse always refuses and use does nothing, so its
 * effect lives in CheckAddBuff. CheckAddBuff reacts only to skills held in _skills, applies each
 * configured buff and ends by firing the _addBuffFireKey event.
 */
namespace JalmeDex
{
    using CommonCode;
    using UnityEngine;
    using System.Collections.Generic;
    using System;
    using DG.Tweening;
    using Spine;

    public class Game_RoleSkill_ImmediateDeath : Game_RoleSkill
    {
        [UnityEngine.HeaderAttribute ("------")]
        [UnityEngine.SerializeField]
        protected string _roleStateKey;

        [UnityEngine.SerializeField]
        protected RefGameObject[] _buff;

        [UnityEngine.SerializeField]
        protected string _addBuffFireKey;

        [UnityEngine.SerializeField]
        protected int _addOverLap = 1;

        /// <summary>
        /// Overlap level at which an added buff kills the target; with the default 0, any level
        /// that is not negative meets it, so the first buff added kills.
        /// </summary>
        [UnityEngine.SerializeField]
        protected int _dieOverLap = 0;

        [UnityEngine.SerializeField]
        protected string _skillMsgKey;

        [UnityEngine.SerializeField]
        protected RefGameObject[] _banSkills;

        private List<Game_RoleSkill> _skills = new List<Game_RoleSkill>();

		public override bool canUse()
		{
			return false;
		}

		public override bool isActionSkill()
		{
			return false;
		}

        protected void OnDestroy()
        {
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            return true;
        }

        /// <summary>
        /// Ignores calls for other owners and for skills not in _skills; each listed skill triggers
        /// once, because it is removed at the end.
        /// </summary>
        protected void CheckAddBuff(Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            if (role != _role || skill == null)
            {
                return;
            }
            if (!_skills.Contains(skill))
            {
                return;
            }
            int nPower = Ex.getPropInt(rRunData, eRoleSkillPropType.power);
            float time = Ex.getProp(rRunData, eRoleSkillPropType.buff_time);
            foreach (var refBuff in _buff)
            {
                Game_RoleBuff tmp_buff = target.addBuff(refBuff.loaded, role, this, nPower, time,exOverLap:_addOverLap);
                // The first buff to reach the threshold zeroes HP, kills the target and reports
                // the kill, and the remaining buffs are skipped.
                if (tmp_buff.rOverlapLv >= _dieOverLap)
                {
                    Ex.setProp(target.getFData(), eRolePropType.rtHp, 0);
                    target.kill(Vector3.up, eKillType.normal);
                    Game_Event.onRoleKilled(role, target, 0, eDamageType.anyType);
                    break;
                }
            }
            _skills.Remove(skill);
            fireEvts(_addBuffFireKey, role, target, this);
        }
    }
}
