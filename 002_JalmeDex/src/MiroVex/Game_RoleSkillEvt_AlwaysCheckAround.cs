/*
 * Runs a repeating area scan for the role that owns a skill and fires one of two event keys on
 * each pass. Checking starts on the start key, or on enable when no start key is set. It runs as a
 * coroutine that waits _checkInvTime of game time, gathers roles within a radius on the own or
 * opposite layer, filters them, and compares the count with _checkCount using _checkCountOp. Each
 * pass fires the yes events with the filtered list when the comparison holds, and the no events
 * otherwise; the end key or destruction stops the loop and fires the no events once more.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalmeDex;
using Ex = CommonCode.Ex;

namespace MiroVex
{
    public class Game_RoleSkillEvt_AlwaysCheckAround : Game_RoleSkillEvt
    {
        [SerializeField] private string _keyOnStart;
        [SerializeField] private string _keyOnEnd;
        [SerializeField] private string _keyOnFireYseEvts;
        [SerializeField] private string _keyOnFireNoEvts;
        [SerializeField] bool _checkSelfTeam;//检查自己队伍的目标，否则敌方
        [SerializeField] private bool _skipSelf = true;
        [SerializeField] bool _checkSelfSummon = false; //自身
        [SerializeField] bool _skipIgnoreDamage = false; //跳过免伤单位
        [SerializeField] float _checkRadius = 0;

        [SerializeField] float _checkInvTime = 0.5f;
        [SerializeField] eCheckOp _checkCountOp = eCheckOp.over_equal;
        [SerializeField] float _checkCount = 1;

        Game_RoleSkill _skill;
        Game_Role _role;
        Coroutine _coCheck;

        List<IReciveMsgCondition> _reciveMsgCondition = new List<IReciveMsgCondition>();

        void Awake()
        {
            _onKey = $"{_keyOnStart} {_keyOnEnd}";
        }
        void Start()
        {
            _skill = GetComponentInParent<Game_RoleSkill>();
            if (_skill == null) _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            // Conditions are gathered once here, so condition components added later are not
            // consulted by the scan.
            InitReciveMsgCondition();
        }

        private void OnEnable()
        {
            // OnEnable runs before Start on first enable, so _skill can still be null here;
            // coCheck waits for it before scanning.
            if (Ex.isNull(_keyOnStart))
            {
                StartCheck();
            }
        }

        void OnDestroy()
        {
            EndCheck();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // The start key is tested first, so if both keys are the same string only StartCheck
            // runs.
            if (key == _keyOnStart)
            {
                StartCheck();
            }
            else if (key == _keyOnEnd)
            {
                EndCheck();
            }
        }

        protected void StartCheck()
        {
            // Stopping the previous loop keeps a single scan running; a repeated start key
            // restarts the interval rather than adding a second loop.
            if (_coCheck != null)
            {
                StopCoroutine(_coCheck);
            }
            _coCheck = StartCoroutine(coCheck());
        }

        IEnumerator coCheck()
        {
            while (_skill == null)
            {
                yield return null;
            }
            // The first scan comes one full interval after starting: with 0.5 and frames of 0.1,
            // time drops to about zero over five frames and the scan runs on the next frame, or
            // one later if rounding leaves time just above zero.
            float time = _checkInvTime;
            while (true)
            {
                if (time > 0)
                {
                    time -= Glb.rGameDTime;
                    yield return null;
                    continue;
                }
                time = _checkInvTime;

                // A positive _checkRadius overrides the skill's radius; zero or less reads the
                // skill's current radius property on each pass.
                var radius = _checkRadius > 0 ? _checkRadius
                    : _skill.rRunData.getProp(eRoleSkillPropType.radius);
                var roleTarget = _skill.getTargetListByArea(_checkSelfTeam ? _role.getSelfLayerE()
                    : _role.getOppositeLayerE(),
                    radius, _role.rTrans.position);

                var reals = new List<Game_Role>();
                foreach (var item in roleTarget)
                {
                    if (_skipSelf && item == _role)
                    {
                        continue;
                    }
                    if (_skipIgnoreDamage && item.rwIgnoreDamage)
                    {
                        continue;
                    }
                    // _checkSelfSummon only has effect together with _checkSelfTeam, and then
                    // keeps just the roles whose summoner is this role.
                    if (_checkSelfTeam && _checkSelfSummon
                        && item.rwSummoner != _role)
                    {
                        continue;
                    }
                    //其它监测条件
                    var isValid = true;
                    // Every child condition must pass for a target to count; with no conditions
                    // all remaining targets count.
                    foreach (var cond in _reciveMsgCondition)
                    {
                        if (!cond.Check(_role, item, _skill, null))
                        {
                            isValid = false;
                            break;
                        }
                    }
                    if (!isValid)
                    {
                        continue;
                    }
                    reals.Add(item);
                }
                if (Check(reals.Count))
                {
                    // One of the two keys fires on every pass, not just when the result changes;
                    // only the yes events receive the filtered list.
                    _skill.fireEvts(_keyOnFireYseEvts, _role, null, _skill, reals);
                }
                else
                {
                    _skill.fireEvts(_keyOnFireNoEvts, _role, null, _skill);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Compares an int count with the float _checkCount; for example over_equal with 1 gives
        /// false for 0 and true for 1 or more, and an unhandled op returns false.
        /// </summary>
        public bool Check(int statckCount)
        {
            switch (_checkCountOp)
            {
                case eCheckOp.equal:
                    if (statckCount == _checkCount)
                    {
                        return true;
                    }
                    break;
                case eCheckOp.not_equal:
                    if (statckCount != _checkCount)
                    {
                        return true;
                    }
                    break;
                case eCheckOp.over:
                    if (statckCount > _checkCount)
                    {
                        return true;
                    }
                    break;
                case eCheckOp.over_equal:
                    if (statckCount >= _checkCount)
                    {
                        return true;
                    }
                    break;
                case eCheckOp.below:
                    if (statckCount < _checkCount)
                    {
                        return true;
                    }
                    break;
                case eCheckOp.below_equal:
                    if (statckCount <= _checkCount)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        protected void EndCheck()
        {
            // Before Start has set _skill this does nothing, so no events fire.
            if (_skill == null)
            {
                return;
            }
            if (_coCheck != null)
            {
                StopCoroutine(_coCheck);
            }
            // The no events fire even when no loop was running, such as an end key without a prior
            // start.
            _skill.fireEvts(_keyOnFireNoEvts, _role, null, _skill);
            _coCheck = null;
        }


        protected void InitReciveMsgCondition()
        {
            // Clearing first keeps repeated calls from duplicating conditions;
            // GetComponentsInChildren also returns ones on this object.
            _reciveMsgCondition.Clear();
            var conds = GetComponentsInChildren<IReciveMsgCondition>();
            if (conds != null)
            {
                _reciveMsgCondition.AddRange(conds);
            }
        }
    }
}
