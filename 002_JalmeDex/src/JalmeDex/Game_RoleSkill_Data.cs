/*
 * Serializable configuration types for role skills, plus one runtime record. They cover a
 * comparison of a stack count against a threshold, buff-on-hit and buff-op entries, and a
 * placement record for a skill dummy. They also cover random ranges for a four-component hit
 * power, an effect-on-bone entry, property modifier entries, and the checks a skill runs before
 * use. Most types only hold fields that are edited in the inspector and read elsewhere. Only
 * Game_RoleSkillCheckVal and Game_RoleSkill_HitPower contain logic.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using CommonCode;
using UnityEngine;
using Sirenix.OdinInspector;
using CodeStage.AntiCheat.ObscuredTypes;

namespace JalmeDex
{
     [Serializable]
    public struct Game_RoleSkillCheckVal
    {
        public eCheckOp _checkOp;
        public int _num;
        /// <summary>
        /// Compares the given count with _num using the operator in _checkOp and returns true only
        /// when that comparison holds. For example, with over and _num 3, a count of 4 gives true
        /// and 3 gives false. An operator value outside the six cases reaches the final return
        /// false.
        /// </summary>
        public bool Check(int statckCount)
        {
            switch (_checkOp)
            {
                case eCheckOp.equal:
                    if (statckCount == _num)
                    {
                        return true;
                    }
                    break;
                case eCheckOp.not_equal:
                    if (statckCount != _num)
                    {
                        return true;
                    }
                    break;
                case eCheckOp.over:
                    if (statckCount > _num)
                    {
                        return true;
                    }
                    break;
                case eCheckOp.over_equal:
                    if (statckCount >= _num)
                    {
                        return true;
                    }
                    break;
                case eCheckOp.below:
                    if (statckCount < _num)
                    {
                        return true;
                    }
                    break;
                case eCheckOp.below_equal:
                    if (statckCount <= _num)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }
    }


    [Serializable]
    public class Game_RoleSkill_BuffBeforeHit
    {
        public eChooseTarget _role;
        public float _rate;
        [NoLabel]
        public RefGameObject _buff;
    }

    [Serializable]
    public class Game_RoleSkill_BuffOpCfg
    {
        public eChooseTarget _target;
        [NoLabel]
        public RefGameObject _addBuff;
    }

    /// <summary>
    /// This class is not marked Serializable, unlike its neighbours, so Unity does not serialize it
    /// when it is used as a field. It only carries values at run time.
    /// </summary>
    public class Game_RoleSkill_Dummy
    {
        public Vector3 _pos;
        public Vector3 _dir;
        public bool _hold = false;
        public float _duration;

        public bool _isTrap;

        public Game_Role _role;
    }

    [Serializable]
    public class Game_RoleSkill_HitPower
    {
        public float _xMin;
        public float _xMax;
        public float _yMin;
        public float _yMax;
        public float _zMin;
        public float _zMax;
        public float _wMin;
        public float _wMax;
        /// <summary>
        /// Each read draws a new value with UnityEngine.Random.Range, whose float overload includes
        /// both ends. With _xMin 1 and _xMax 2, any value from 1 to 2 can come back.
        /// </summary>
        public float randX
        {
            get
            {
                return UnityEngine.Random.Range(_xMin, _xMax);
            }
        }
        public float randY
        {
            get
            {
                return UnityEngine.Random.Range(_yMin, _yMax);
            }
        }
        public float randZ
        {
            get
            {
                return UnityEngine.Random.Range(_zMin, _zMax);
            }
        }

        public float randW
        {
            get
            {
                return UnityEngine.Random.Range(_wMin, _wMax);
            }
        }

        /// <summary>
        /// Each component is drawn independently on every read, so two reads give two different
        /// vectors. Store the result when the same vector must be used more than once.
        /// </summary>
        public Vector4 randVec
        {
            get
            {
                return new Vector4(randX, randY, randZ, randW);
            }
        }
    }

    [Serializable]
    public class Game_RoleSkill_PlayFx
    {
        /// <summary>
        /// The field is static, so Unity does not serialize it and all instances share the one
        /// reference taken from Const._boneList.
        /// </summary>
        static IEnumerable _boneList = Const._boneList;
        public RefGameObject _fxPfb;
        public string _bonePt;
    }

    [Serializable]
    public class Game_RoleSkill_RtMod
    {
        public eChooseTarget _fromRole;
        /// <summary>
        /// The initializers give a new entry hp as source, atk as target and both rates 1. Values
        /// saved in serialized data replace them after deserialization.
        /// </summary>
        public eRolePropType _from = eRolePropType.hp;
        public eGame_RolePropChange_FromType _fromType;
        public eRoleSkillPropType _to = eRoleSkillPropType.atk;

        public bool _isMul;
        public float _fromRate = 1;

        public bool _isPower;
        public float _toRate = 1;

        public float _perAscendAdd;
    }

    [Serializable]
    public class Game_RoleSkill_RtSkillMod
    {
        public bool _isMul;
        /// <summary>
        /// The defaults match Game_RoleSkill_RtMod: atk to atk with both rates 1, until serialized
        /// data replaces them.
        /// </summary>
        public eRoleSkillPropType _from = eRoleSkillPropType.atk;
        public float _fromRate = 1;

        public bool _isPower;

        public eRoleSkillPropType _to = eRoleSkillPropType.atk;
        public float _toRate = 1;

        public float _perAscendAdd;
    }

    [Serializable]
    public class Game_RoleSkill_UseCondition
    {
        public eRoleSkill_SearchRange _searchRange;
        public bool _selfTeam;
        public bool _checkSkillRange;
        public bool _legalPosition;
        public bool _skipStealth;

        public eRoleFreezeType _freezeType;
        public eMonMoveType _banMonMoveType;
        public string _buffTag;
        public eRoleType[] _cannotBe;
        public ValMinMax _HPRateInv;
        public eElemType[] _canUseElemTypes;

        public bool _dontShowHint;
    }
}
