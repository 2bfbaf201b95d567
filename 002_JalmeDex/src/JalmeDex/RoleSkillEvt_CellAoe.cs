/*
 * Listens to the role's AOE-check message. When the list count in the message passes a configured
 * comparison, it asks a role's skill manager to set the enemy AOE value to _targetVal and fire
 * _fireKey. Start sets the message type before the base Start runs, because registration, whether
 * by key or through _alwaysOn, uses that type.
 */
using UnityEngine;

namespace JalmeDex
{
    public class RoleSkillEvt_CellAoe : RoleSkillEvt_CellBase
    {
        [SerializeField]
        ChangeAOEListInfo _changeListInfo;

        protected override void Start()
        {
            _msgType = eRoleMsgType.msg_on_checkAoe;
            base.Start();
        }

        [System.Serializable]
        class ChangeAOEListInfo
        {
            public bool _isEnable;

            public bool _casterIsSelf = true;

            public bool _targetIsSelf;

            public eCheckOp _checkOp;

            public int _checkVal;

            // 目标增加
            public int _targetVal;

            public string _fireKey;

            /// <summary>
            /// 检查限制条件
            /// </summary>
            public bool CheckCondition(int curValue)
            {
                // Returns false when the comparison fails. For example, with over and _checkVal 3,
                // a count of 4 passes and a count of 3 fails. An op not listed here passes.
                switch (_checkOp)
                {
                    case eCheckOp.equal:
                        {
                            if (curValue != _checkVal)
                            {
                                return false;
                            }
                        }
                        break;
                    case eCheckOp.not_equal:
                        {
                            if (curValue == _checkVal)
                            {
                                return false;
                            }
                        }
                        break;
                    case eCheckOp.over:
                        {
                            if (curValue <= _checkVal)
                            {
                                return false;
                            }
                        }
                        break;
                    case eCheckOp.over_equal:
                        {
                            if (curValue < _checkVal)
                            {
                                return false;
                            }
                        }
                        break;
                    case eCheckOp.below:
                        {
                            if (curValue >= _checkVal)
                            {
                                return false;
                            }
                        }
                        break;
                    case eCheckOp.below_equal:
                        {
                            if (curValue > _checkVal)
                            {
                                return false;
                            }
                        }
                        break;
                }

                return true;
            }
        }

        object[] ChangeAoeListCount(params object[] exData)
        {
            // Message layout: index 0 is the tag, index 1 the role, and index 2 the list count (0
            // when absent).
            var role = CommonCode.Ex.getVal<Game_Role>(exData, 1, null);
            int listCount = CommonCode.Ex.getVal<int>(exData, 2, 0);

            if (role == null)
            {
                return exData;
            }

            // The receiver is the message role, or the skill's current logic target when
            // _targetIsSelf is off.
            var target = role;
            if (_changeListInfo._targetIsSelf == false)
            {
                target = _skill.rCurTarget_logic;
            }

            if (target == null)
            {
                return exData;
            }

            if (!_changeListInfo.CheckCondition(listCount))
            {
                return exData;
            }

            // With _casterIsSelf off, the owner's summoner makes the change instead of the message
            // role.
            if (_changeListInfo._casterIsSelf == false)
            {
                role = _role.rwSummoner;
            }

            role.rRoleSkillMgr.changeMod(role, target, new RoleSkillCustomData { _enemyAoe = _changeListInfo._targetVal },
                _changeListInfo._fireKey);

            // The message data is always passed back unchanged; the work is done as a side effect.
            return exData;
        }

        protected override object[] ChangeMsgEvent(params object[] exData)
        {
            string tag = CommonCode.Ex.getVal<string>(exData, 0, "msg_generic");

            // Messages with another tag pass straight through.
            if (!tag.Equals(Const.GeteRoleMsgTypeString(_msgType)))
            {
                return exData;
            }

            return ChangeAoeListCount(exData);
        }
    }
}
