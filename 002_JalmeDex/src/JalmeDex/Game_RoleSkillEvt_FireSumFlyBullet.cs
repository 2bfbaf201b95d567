/*
 * Fires _fireEvt once for each eligible living teammate of the caster, passing that teammate as
 * the target. A teammate is skipped if it fails the element or role-type whitelist, if it ignores
 * damage while _banIgnoreDmg is set, or if it was already handled. _addedRoleList keeps the
 * handled teammates across fire calls and caps them at _numMax until the _key_end key clears it.
 * Exceptions are caught and logged, so one failure ends the rest of that pass.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 对自己组的所有角色发射对位飞行哑弹
    /// </summary>
    public class Game_RoleSkillEvt_FireSumFlyBullet : Game_RoleSkillEvt
    {
        /// <summary>
        /// Cap on teammates handled between two _key_end calls; once it is reached, later fire
        /// calls add nobody.
        /// </summary>
        [SerializeField] private int _numMax = 5;

        [SerializeField] private bool _banIgnoreDmg;
        /// <summary>
        /// 筛选出拥有指定元素攻击的单位 缺省为不筛选
        /// </summary>
        [SerializeField] private eElemType[] _allyElemTypes;
        /// <summary>
        /// 筛选出可许可列表中的单位 缺省为不筛选
        /// </summary>
        [SerializeField] private eRoleType[] _allowRoleTypes;

        [SerializeField] private string _fireEvt;

        /// <summary>
        /// Indexed by (int)eElemType in checkRoleElemType, so its order must follow the eElemType
        /// values.
        /// </summary>
        private eRoleSkillPropType[] elemTypes = new[]
        {
            eRoleSkillPropType.atkFire,
            eRoleSkillPropType.atkIce,
            eRoleSkillPropType.atkPoison,
            eRoleSkillPropType.atkThunder,
        };

        private List<Game_Role> _addedRoleList = new List<Game_Role>();

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            try
            {
                if (key.Equals(_key_end))
                {
                    _addedRoleList.Clear();
                    return;
                }

                var team = role.getSelfTeam();
                if (team.Count == 1)
                    return;

                foreach (var one in team)
                {
                    //自己跳过
                    if (one == role || one == null || !one.rIsAlive)
                        continue;

                    if (!checkRoleElemType(one) || !checkRoleType(one))
                        continue;

                    if (_banIgnoreDmg && one.rwIgnoreDamage)
                        continue;

                    if (_addedRoleList.Contains(one))
                        continue;

                    _addedRoleList.removeNull();
                    // This returns rather than continues: once the cap is hit, no later teammate
                    // in this pass is considered.
                    if (_addedRoleList.Count >= _numMax)
                        return;
                    _addedRoleList.Add(one);
                    skill.fireEvts(_fireEvt, role, one, skill, exData);
                }
            }
            catch (Exception e)
            {
                e.ToString().logError();
            }
        }

        /// <summary>
        /// 检查队友是否拥有指定元素攻击
        /// </summary>
        private bool checkRoleElemType(Game_Role checkRole)
        {
            // An empty element whitelist turns the element filter off.
            if (_allyElemTypes.Length == 0)
                return true;
            foreach (var oneInConfig in _allyElemTypes)
            {
                var elemType = elemTypes[(int)oneInConfig];
                // A teammate passes when its base skill exists and has a positive attack value for
                // any listed element.
                if (checkRole.rBaseSkill && checkRole.rBaseSkill.rRunData.getProp(elemType) > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 检查角色是否符合白名单的类型
        /// </summary>
        private bool checkRoleType(Game_Role checkRole)
        {
            // Works like the element filter: an empty list lets every role type pass.
            if (_allowRoleTypes.Length == 0)
                return true;
            foreach (var oneInConfig in _allowRoleTypes)
            {
                if (checkRole.rMisc._roleType == oneInConfig)
                    return true;
            }

            return false;
        }
    }
}
