/*
 * Picks the nearest or furthest living role from the owning role's own team or from the opposite
 * team, then fires _fireKey on that role. Distance is measured from the caster, the target or the
 * owning role, as _useRoleType selects. Roles are filtered by the self, skip-type and
 * required-type rules, then optionally by a radius test through CheckCondition. Candidates are
 * kept in a list sorted by squared distance, so its first and last entries are the nearest and the
 * furthest.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    //获取单目标
    public class Game_RoleSkillEvt_GetTarget : Game_RoleSkillEvt
    {
        [SerializeField]
        private string _fireKey;
        [SerializeField]
        private ReciveMsgCondition_DistanceType.eDistanceType _type;
        [SerializeField]
        private eReciveMsgCondition_UseRoleType _useRoleType;
        [SerializeField]
        private bool _selfTeam;
        [SerializeField]
        private bool _skipSelf;
        [SerializeField]
        private eRoleType[] _skipRoleType;
        [SerializeField]
        private eRoleType[] _roleType;
        /// <summary>
        /// A negative value turns off the distance test unless attack distance or radius is used
        /// instead.
        /// </summary>
        [SerializeField]
        private float _customeRadius = -1;
        [SerializeField]
        private bool _useAtkDis;
        [SerializeField]
        private bool _useRadius;
        [SerializeField]
        private eCheckOp _checkOp;
        [SerializeField]
        private bool _isAddColSize;

        private Game_RoleSkill _skill;
        private Game_Role _role;
        private void Start()
        {
            // The skill is looked up on parents first and then on this object; the owning role is
            // taken from that skill.
            _skill = GetComponentInParent<Game_RoleSkill>();
            if (_skill == null)
            {
                _skill = GetComponent<Game_RoleSkill>();
            }
            _role = _skill.rRole;
        }

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            HashSet<Game_Role> roles = null;
            if (_selfTeam)
            {
                roles = _role.getSelfTeam();
            }
            else
            {
                roles = _role.getOppositeTeam();
            }

            List<ReciveMsgCondition_DistanceType.DistanceData> list = new List<ReciveMsgCondition_DistanceType.DistanceData>();
            Game_Role roleUseForDistance = null;
            switch (_useRoleType)
            {
                case eReciveMsgCondition_UseRoleType.caster:
                    roleUseForDistance = caster;
                    break;
                case eReciveMsgCondition_UseRoleType.target:
                    roleUseForDistance = target;
                    break;
                case eReciveMsgCondition_UseRoleType.self:
                    roleUseForDistance = _role;
                    break;
            }
            // An unmatched use-role type, or a null caster or target, ends the call without
            // firing.
            if (roleUseForDistance == null)
            {
                return;
            }
            // Without atk distance or radius, _customeRadius is used when it is zero or more.
            float radius = _customeRadius;
            if (_useAtkDis)
            {
                radius = _skill.rRunData.getProp(eRoleSkillPropType.atkDis, true);
            }
            else if (_useRadius)
            {
                radius = _skill.rRunData.getProp(eRoleSkillPropType.radius, true);
            }

            foreach (var one in roles)
            {
                if (one == null || !one.rIsAlive)
                {
                    continue;
                }
                if (_skipSelf && one == _role)
                {
                    continue;
                }
                // An empty array applies no filter; when _roleType is not empty, it acts as a
                // whitelist.
                if (_skipRoleType.Length > 0 && _skipRoleType.contains(one.rMisc._roleType))
                {
                    continue;
                }
                if (_roleType.Length > 0 && !_roleType.contains(one.rMisc._roleType))
                {
                    continue;
                }

                Vector3 disdif = roleUseForDistance.transform.position - one.transform.position;
                float disLenSqr = disdif.sqrMagnitude;
                if (_useRadius || _useAtkDis || _customeRadius >= 0f)
                {
                    float distance = radius;
                    // Both roles' collision sizes widen the radius; for example, radius 3 with
                    // sizes 0.5 and 1 tests against 4.5 squared, which is 20.25.
                    if (_isAddColSize)
                    {
                        distance += roleUseForDistance.rMisc._colSize;
                        distance += one.rMisc._colSize;
                    }
                    // Squared values are compared, so with over, a role passes only when it is
                    // farther away than the distance.
                    if (CheckCondition(disLenSqr, distance * distance) == false)
                    {
                        continue;
                    }
                }

                var info = new ReciveMsgCondition_DistanceType.DistanceData()
                {
                    _dis = disLenSqr,
                    _role = one,
                };

                //按距离排序
                int idx = list.FindIndex(val => val._dis > disLenSqr);
                if (idx >= 0)
                {
                    list.Insert(idx, info);
                }
                else
                {
                    list.Add(info);
                }
            }
            if (list.Count == 0)
            {
                return;
            }

            Game_Role returnRole = null;
            // Other distance types leave returnRole null, so nothing fires.
            if (_type == ReciveMsgCondition_DistanceType.eDistanceType.nearest)
            {
                returnRole = list[0]._role;
            }
            else if (_type == ReciveMsgCondition_DistanceType.eDistanceType.furthest)
            {
                int idx = list.Count - 1;
                returnRole = list[idx]._role;
            }

            if (returnRole != null)
            {
                // The event fires with the owning role as caster, not with the caster argument.
                _skill.fireEvts(_fireKey, _role, returnRole, _skill);
            }
        }

        /// <summary>
        /// Returns true when curValue relates to checkValue as _checkOp says; unlisted operators
        /// pass. Here, both values are squared distances.
        /// </summary>
        public bool CheckCondition(float curValue, float checkValue)
        {
            switch (_checkOp)
            {
                case eCheckOp.equal:
                    if (curValue != checkValue)
                    {
                        return false;
                    }
                    break;
                case eCheckOp.not_equal:
                    if (curValue == checkValue)
                    {
                        return false;
                    }
                    break;
                case eCheckOp.over:
                    if (curValue <= checkValue)
                    {
                        return false;
                    }
                    break;
                case eCheckOp.over_equal:
                    if (curValue < checkValue)
                    {
                        return false;
                    }
                    break;
                case eCheckOp.below:
                    if (curValue >= checkValue)
                    {
                        return false;
                    }
                    break;
                case eCheckOp.below_equal:
                    if (curValue > checkValue)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }
    }
}
