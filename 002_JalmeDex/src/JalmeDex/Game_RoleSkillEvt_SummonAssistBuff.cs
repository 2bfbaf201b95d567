/*
 * Gives a buff to allies of the casting role and strips listed buffs from them. fire keeps living
 * teammates other than the caster that pass the element, role-type and optional ignore-damage
 * filters. It then picks by the first enabled mode: nearest, lowest HP rate, one preferring those
 * without the buff, or by default every candidate that is the caster's own summon. doAssistBuff
 * applies _buffPfb, with power taken from the component's skill when _userPower is set, then
 * removes buffs by tag and by resource name.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_SummonAssistBuff : Game_RoleSkillEvt
    {
        [SerializeField] private RefGameObject _buffPfb;
        [SerializeField] private bool _onlyNearestAlly;
        [SerializeField] private bool _onlyHPLeastAlly;
        [SerializeField] private bool _randOneAndTimeOne;
        [SerializeField] private bool _banIgnoreDmg;
        [SerializeField] private List<eElemType> _allyElemTypes;
        [SerializeField] private eRoleType[] _allowRoleTypes;
        [SerializeField] private RefGameObject[] _removeBuffList;
        [Header("remove buffs"), SerializeField] private string _removeBufftags = "";
        [SerializeField] private bool _userPower;
        private Game_RoleSkill _skill;
        private Game_Role _role;

        /// <summary>
        /// Indexed by the numeric eElemType, so the enum's first four values map to fire, ice,
        /// poison and thunder in this order.
        /// </summary>
        private eRoleSkillPropType[] elemTypes = new[]
        {
            eRoleSkillPropType.atkFire, eRoleSkillPropType.atkIce, eRoleSkillPropType.atkPoison,
            eRoleSkillPropType.atkThunder
        };

        private void Start()
        {
            // Looks for the skill on a parent first, then on this object.
            _skill = GetComponentInParent<Game_RoleSkill>();
            if (_skill == null)
            {
                _skill = GetComponent<Game_RoleSkill>();
            }

            _role = _skill.rRole;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (role == null || !role.rIsAlive || skill == null)
            {
                return;
            }

            HashSet<Game_Role> selfTeam = role.getSelfTeam();
            
            //no role
            if (selfTeam.Count == 1) return;
            
            // A team that holds only the caster has already returned.
            List<Game_Role> assistRoles = new List<Game_Role>();
            foreach (Game_Role assistRole in selfTeam)
            {
                if (assistRole == role) continue;
                if (assistRole == null) continue;
                if (!assistRole.rIsAlive) continue;
                if (checkRoleElemType(assistRole) && checkRoleType(assistRole))
                {
                    // With _banIgnoreDmg, allies currently ignoring damage are not eligible.
                    if(_banIgnoreDmg && assistRole.rwIgnoreDamage)
                        continue;
                    assistRoles.Add(assistRole);
                }
            }

            if (assistRoles.Count < 1)
            {
                return;
            }

            // The modes are exclusive and checked in this order: nearest, then lowest HP, then the
            // buff-spreading pick, then the default.
            if (_onlyNearestAlly)
            {
                // Ascending distance to the caster, so index 0 is the nearest ally.
                assistRoles.Sort((x, y) =>
                {
                    float xDis = Vector3.Distance(x.rTrans.position, role.rTrans.position);
                    float yDis = Vector3.Distance(y.rTrans.position, role.rTrans.position);
                    return xDis.CompareTo(yDis);
                });
                doAssistBuff(assistRoles[0], role, skill);
                return;
            }

            if (_onlyHPLeastAlly)
            {
                // Ascending _HpRate, so index 0 is the ally with the lowest HP rate.
                assistRoles.Sort((x, y) =>
                {
                    float xHPRate = x._HpRate;
                    float yHPRate = y._HpRate;
                    return xHPRate.CompareTo(yHPRate);
                });
                
                doAssistBuff(assistRoles[0], role, skill);
                return;
            }

            if (_randOneAndTimeOne)
            {
                // Picks the first candidate without the buff, in set order. A random candidate is
                // chosen only when every candidate already has it.
                foreach (Game_Role assistRole in assistRoles)
                {
                    if (assistRole.hasBuff(_buffPfb.rResName) == false)
                    {
                        doAssistBuff(assistRole, role, skill);
                        return;
                    }
                }

                doAssistBuff(assistRoles[CommonCode.Ex.rand(0, assistRoles.Count)], role, skill);
                return;
            }

            // Default mode: buffs every candidate that the caster owns as a summon; other allies
            // are skipped.
            foreach (Game_Role assistRole in assistRoles)
            {
                if(assistRole == role)
                    continue;
                if(assistRole == null)
                    continue;
                if(!assistRole.rIsAlive)
                    continue;
                if (role.mySummon(assistRole, eRoleType.summon))
                {
                    doAssistBuff(assistRole, role, skill);
                }
            }
        }

        private void doAssistBuff(Game_Role role, Game_Role caster, Game_RoleSkill skill)
        {
            if (role == null)
            {
                return;
            }
            int power = 0;
            if (_userPower)
            {
                // Power comes from the component's own skill, while the buff is credited to the
                // passed skill.
                power = _skill.rRunData.getPropInt(eRoleSkillPropType.power, true);
            }

            
            if (_buffPfb.loaded != null)
            {
                role.addBuff(_buffPfb.loaded, caster, skill, power);
            }
            if (_removeBufftags.isNotNull())
            {
                // Tags are separated by single spaces, and each one is removed in turn.
                foreach (string tag in _removeBufftags.Split(' '))
                {
                    role.delBuffByTag(tag);
                }
            }

            if (_removeBuffList != null && _removeBuffList.Length > 0)
            {
                foreach (RefGameObject res in _removeBuffList)
                {
                    role.delBuff(res.rResName);
                }
            }
        }

        private bool checkRoleElemType(Game_Role checkRole)
        {
            //no limit
            if (_allyElemTypes.Count == 0)
                return true;

            // Passes when the role's base skill has a positive attack prop for any listed element.
            // A role without a base skill fails every element.
            foreach (eElemType type in _allyElemTypes)
            {
                eRoleSkillPropType propType = elemTypes[(int) type];
                if (checkRole.rBaseSkill && checkRole.rBaseSkill.rRunData.getProp(propType, true) > 0)
                    return true;
            }

            return false;
        }

        private bool checkRoleType(Game_Role checkRole)
        {
            //no limit
            if (_allowRoleTypes.Length == 0)
                return true;

            // Passes when the role's type equals any allowed type.
            foreach (eRoleType allowType in _allowRoleTypes)
            {
                if (checkRole.rMisc._roleType == allowType)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
