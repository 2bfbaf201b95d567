/*
 * Gates a skill event on the state of a role, often measured against a second role.
 * ICheckRoleCondition runs the configured checks in order and returns false at the first one that
 * fails. An empty array, an empty string or a non-positive distance skips its check. Most checks
 * look only at one, while the property comparison, back position, summoner and distance checks
 * also use another. When every check passes and _conditionFire is set, events of that name are
 * fired on the Game_RoleSkill found on the same object at Start.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 目标条件判定，全部满足
    /// </summary>
    public class Game_ConditionCheck_Role : MonoBehaviour, IGame_ConditionCheck_Role
    {
        [SerializeField] eRoleCheck _roleCheck;
        [SerializeField] Game_RoleCheckProp[] _propCheck;
        [SerializeField] Game_RoleCmpProp[] _rolePropCmp;
        [SerializeField] RefGameObject[] _buff;
        [SerializeField] RefGameObject[] _banBuff;
        [SerializeField] string _buffWithTag;
        [SerializeField] eRoleFreezeType[] _freezeType;
        [SerializeField] eRoleFreezeBuffType _freezeBuffType;
        [SerializeField] eRoleDropType[] _dropTypeAllowed;
        [SerializeField] eRoleType[] _banRoleType;
        /// <summary>
        /// Any value of 0 or below, such as the default -1, disables this bound; the bound is
        /// widened by both roles' collision sizes.
        /// </summary>
        [SerializeField]
        float _disFarThan = -1;
        [SerializeField]
        float _disLessThan = -1;
        [SerializeField] bool _checkPosInBack;
        [SerializeField] bool _summonerIsAnother;
        [Header("特殊触发，当只需满足该条件就触发时使用")]
        [SerializeField] string _conditionFire;
        /// <summary>
        /// Found in Start; until Start has run it is null, and _conditionFire fires nothing.
        /// </summary>
        Game_RoleSkill _skill;

        public eRoleCheck IChooseRole()
        {
            return _roleCheck;
        }

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
        }

        public bool ICheckRoleCondition(Game_Role one, Game_Role another)
        {
            if (_propCheck.Length != 0)
            {
                if (!Game_ExFunc.checkProp(one, _propCheck))
                    return false;
            }

            if (_rolePropCmp.Length != 0)
            {
                if (one == null || another == null)
                    return false;
                // The check fails when CmpProp returns true, and it also fails unless both roles
                // are present.
                if (Game_ExFunc.CmpProp(one, _rolePropCmp, another))
                    return false;
            }

            if (_buff.Length != 0)
            {
                bool hasBuffOfStrings = false;
                // One listed buff is enough; _banBuff below works the other way and fails on any
                // listed buff.
                foreach (var val in _buff)
                {
                    if (one.hasBuff(val.rResName) != null)
                    {
                        hasBuffOfStrings = true;
                        break;
                    }
                }

                if (!hasBuffOfStrings)
                    return false;
            }

            if (_banBuff.Length != 0)
            {
                foreach (var val in _banBuff)
                {
                    if (one.hasBuff(val.rResName) != null)
                    {
                        return false;
                    }
                }
            }

            if (_buffWithTag.isNotNull())
            {
                if (!one.hasBuffWithTag(_buffWithTag))
                    return false;
            }

            if (_freezeType.Length != 0)
            {
                bool bFind = false;
                foreach (var val in _freezeType)
                {
                    // A buff freeze needs rFreezeBuffType to equal _freezeBuffType, unless
                    // _freezeBuffType is none, in which case any buff freeze counts.
                    if (one.rFreezeStatus == val)
                    {
                        if (val != eRoleFreezeType.buff)
                        {
                            bFind = true;
                            break;
                        }
                        else if (_freezeBuffType != eRoleFreezeBuffType.none)
                        {
                            if (one.rFreezeBuffType == _freezeBuffType)
                            {
                                bFind = true;
                                break;
                            }
                        }
                        else
                        {
                            bFind = true;
                            break;
                        }
                    }
                }

                if (!bFind)
                    return false;
            }

            if (_dropTypeAllowed.Length != 0)
            {
                bool bFind = false;
                foreach (var val in _dropTypeAllowed)
                {
                    if (val == one.rwDropTpye)
                    {
                        bFind = true;
                        break;
                    }
                }

                if (!bFind)
                    return false;
            }

            if (_banRoleType.Length != 0)
            {
                foreach (var type in _banRoleType)
                {
                    if (one.rMisc._roleType == type)
                        return false;
                }
            }

            // These checks read another without a null test, so they need both roles.
            if (_checkPosInBack)
            {
                if (!another.inRoleBack(one))
                    return false;
            }

            if (_summonerIsAnother)
            {
                if (one.rwSummoner != another)
                    return false;
            }

            if (_disFarThan > 0 || _disLessThan > 0)
            {
                // Distance is measured on the horizontal plane and compared as squares. Both
                // collision sizes are added to each bound: with _disFarThan 2 and sizes 0.5 and
                // 0.5, the bound is 3, so the check fails when the roles are closer than 3
                // (squared distance below 9).
                var distance = one.rTrans.position - another.rTrans.position;
                distance.y = 0;
                var sqrDistance = distance.sqrMagnitude;
                float distanceOffset = 0;
                if (_disFarThan > 0)
                {
                    distanceOffset = _disFarThan + one.rMisc._colSize + another.rMisc._colSize;
                    if (sqrDistance < distanceOffset * distanceOffset)
                        return false;
                }
                if (_disLessThan > 0)
                {
                    distanceOffset = _disLessThan + one.rMisc._colSize + another.rMisc._colSize;
                    if (sqrDistance > distanceOffset * distanceOffset)
                        return false;
                }
            }

            // Fires only after all checks have passed, passing one, another and the skill; the
            // result stays true.
            if (_conditionFire.isNotNull())
            { 
                if(_skill)
                    _skill.fireEvts(_conditionFire, one, another, _skill);
            }

            return true;
        }
    }
}
