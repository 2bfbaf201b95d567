/*
 * Holds the settings and checks for reacting to role messages for a skill, with substitute roles
 * routed to their summoner. The component registers itself as a cell on _realRole, which is the
 * summoner when the owning role is a substitute. It does so in Start when no start key is
 * configured, and otherwise when fire receives the start key. The end key resets the act counter
 * and mana cost, and it unregisters unless _keepReciveOnFire is set. Caster, target, skill and
 * extra-message conditions come from sibling components collected in Start. checkAllConditions
 * runs them after a chance roll scaled by skill power and ascend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using Sirenix.OdinInspector;
using CommonCode;
using JsonFx.Json;
using TMPro;
using UnityEngine;


namespace JalmeDex
{
    public class Game_RoleSkillEvt_ReciveMsg : Game_RoleSkillEvt
    {
        [SerializeField]
        private string _keyOnStart;
        
        [SerializeField]
        private string _keyOnEnd;
        
        [SerializeField]
        private string                          _keyOnFireEvts;
        [SerializeField]
        private string                          _keyOnDelayEvts;
        [SerializeField]
        private float                           _evtsDelay;
        [SerializeField]
        private eRoleMsgType                    _msgType;
        [SerializeField]
        private eRoleCheck                      _roleCheck;
		[SerializeField]
		private string _conditionKeys = "";
        [SerializeField]
        private eRoleCheck                      _targetChoose;
        [SerializeField]
        private float _randRate;
        [SerializeField] 
        private float _randRatePerPower;
        [SerializeField] 
        private float _randRatePerAscend;

        [SerializeField]
        private bool                            _mustSkillSelf;
        
        [SerializeField]
        private bool                            _mustBaseSkill;


        [SerializeField] 
        private bool _banOrigBaseSkill;
        [SerializeField]
        private int        _numBeforeAct;
        [SerializeField,Tooltip("只在消息msg_on_checkAoe检测")]
        private Game_RoleSkillCheckAoeNum[]     _checkAoeNum;
        [SerializeField] 
        private Game_RoleSkillCheckVal[] _checkArrowStackCount;

        [SerializeField, Tooltip("只在消息msg_on_hit检测是否暴击，配置值false时未暴击满足条件，配置值true时暴击满足条件")]
        private string _checkFatalStatus;
        [SerializeField,Tooltip("触发间隔（内置CD）")]
        private float _fireInv;
        [SerializeField]
        private bool     _cannotSkillSelf;
        [SerializeField]
        private int _selfSkillNumMax;
        [SerializeField]
        private bool     _cannotSkillCaster;
        [SerializeField]
        private bool     _checkSkillValid;
        [SerializeField]
        private bool     _isSendCheckSkill;
        [SerializeField]
        private bool     _stopThisSkill;
        [SerializeField]
        private eDamageType                     _damageType;

        [SerializeField, Tooltip("加buff的事件是判断buff类型标签，有即可")] 
        private string _checkBuffTag;

        [SerializeField] 
        private bool _keepReciveOnFire = false;

        [SerializeField]
        private string _skillRuneType;
        
        [SerializeField]
        private eRoleFreezeType _casterFreeze;
        
        [SerializeField]
        private bool _allFreezeCaster;

        /// <summary>
        /// 设置施放者的冰冻状态为非冰冻状态
        /// </summary>
        [SerializeField]
        private bool _notFreezeCaster;

        [SerializeField]
        private eRoleFreezeType _targetFreeze;
        
        [SerializeField]
        private bool _allFreezeTarget;

        /// <summary>
        /// 设置施放目标的冰冻状态为非冰冻状态
        /// </summary>
        [SerializeField]
        private bool _notFreezeTarget;
        
        Game_RoleSkill          _skill;

        Game_Role _role;
        /// <summary>
        /// 替身使用主人的技能
        /// </summary>
        Game_RoleSkill _realSkill
        {
            get
            {
                // _realSkill reads _role without a null check, so it is only usable after Start.
                // For a substitute it uses the summoner's main attack skill.
                if (_role._misc.IsSubstitute)
                {
                    return _role.rwSummoner.rMainAttckSkill;
                }
                return _skill;
            }
        }
        /// <summary>
        /// 替身代表主人
        /// </summary>
        Game_Role _realRole
        {
            get
            {
                // Null before Start; fire and OnDestroy rely on this to do nothing until the role
                // is cached.
                if (_role == null)
                {
                    return null;
                }
                if (_role._misc.IsSubstitute)
                {
                    return _role.rwSummoner;
                }
                return _role;
            }
        }
        List<IGame_ConditionCheck_Role>         _casterConditionList;
        List<IGame_ConditionCheck_Role>         _targetConditionList;
        IGame_ConditionCheck_Skill[]            _skillConditionList;
        IGame_ConditionCheck_ExMsg[] _exMsgConditionList;
        int     _numBeforeActAlready;
        float _timeLift = 0;
        [SerializeField]
        private int        _conditionManaCost;
        private float    _curManaCost;
        private Func<bool> _conditionFunc = null;
        private void Awake()
        {
            // Both control keys, separated by a space, form _onKey before Start.
            _onKey = string.Format("{0} {1}", _keyOnStart, _keyOnEnd);
        }

        void Start()
        {
            var skill = GetComponent<Game_RoleSkill>();
            _skill = skill;
            _role = skill.rRole;
            initConditions();

            if (Ex.isNull(_keyOnStart))
            {
                // Registration goes to _realRole, so a substitute's listener lives on its summoner
                // and is removed from the summoner on destroy.
                _realRole.addCell(this);
            }
        }

        void OnDestroy()
        {
            if (_realRole != null)
            {
                _realRole.removeCell(this);
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_realRole == null)
            {
                return;
            }

            if (Ex.isNotNull(_keyOnStart))
            {
                if (key == _keyOnStart)
                {
                    _realRole.addCell(this);
                    return;
                }
            }

            if (Ex.isNotNull(_keyOnEnd))
            {
                if (key == _keyOnEnd)
                {
                    // Resetting the counter and mana cost lets the next start key begin fresh.
                    // With _keepReciveOnFire the cell stays registered and keeps receiving after
                    // the end key.
                    _numBeforeActAlready = 0;
                    _curManaCost = 0;
                    if (!_keepReciveOnFire)
                    {
                        _realRole.removeCell(this);
                    }
                    
                    return;
                }
            }
        }

        void Update()
        {
            // _timeLift counts down only while it is positive, so it may end slightly below zero
            // and then rest there; at its initial 0 nothing happens.
            if (_timeLift > 0)
            {
                _timeLift -= Glb.rGameDTime;
            }
        }
        
        int _selfSkillCount = 0;

        private IEnumerator delayFireEvts(Game_Role target, params object[] exData)
        {
            // WaitForSeconds follows scaled time. _realRole and _realSkill are read after the
            // wait, so they reflect the role at fire time.
            yield return new WaitForSeconds(_evtsDelay);
            _realSkill.fireEvts(_keyOnDelayEvts,_realRole,target,_realSkill, exData);
        }
        
        private void initConditions()
        {
            getRoleConditions();
            // Skill and extra-message conditions are taken as they are from components on this
            // GameObject; getRoleConditions splits the role conditions.
            _skillConditionList = GetComponents<IGame_ConditionCheck_Skill>();
            _exMsgConditionList = GetComponents<IGame_ConditionCheck_ExMsg>();
        }

        void getRoleConditions()
        {
            var list = GetComponents<IGame_ConditionCheck_Role>();
            if (list == null)
            {
                return;
            }

            foreach(var one in list)
            {
                // caster_is_self conditions test the caster, and every other choice goes to the
                // target list. A list left null means there are no conditions of that kind.
                if (one.IChooseRole() == eRoleCheck.caster_is_self)
                {
                    if (_casterConditionList == null)
                    {
                        _casterConditionList = new List<IGame_ConditionCheck_Role>(3);
                    }
                    _casterConditionList.Add(one);
                }
                else
                {
                    if (_targetConditionList == null)
                    {
                        _targetConditionList = new List<IGame_ConditionCheck_Role>(3);
                    }
                    _targetConditionList.Add(one);
                }
            }
        }

        private bool checkAllConditions(Game_Role caster, Game_Role target, Game_RoleSkill skill)
        {
            // Chance is rolled first and checking stops at the first failure, so the roll is spent
            // even if caster, target or skill conditions then fail.
            if (!checkRate())
            {
                return false;
            }

            if (!checkCaster(caster, target))
            {
                return false;
            }

            if (!checkTarget(target, caster))
            {
                return false;
            }

            if (!checkSkill(skill))
            {
                return false;
            }

            return true;
        }

        private bool checkRate()
        {
            // Example: _randRate 0.1 plus _randRatePerPower 0.02 at power 5 plus
            // _randRatePerAscend 0.05 at ascend 2 gives 0.3, so rolls above 0.3 fail. A rate of 0
            // or less always passes. Values come from _realSkill, so a substitute uses its
            // summoner's main attack skill.
            var power = Ex.getProp(_realSkill.rRunData, eRoleSkillPropType.power);
            var ascend = Ex.getPropInt(_realSkill.rRunData, eRoleSkillPropType.ascend);
            var rate = _randRate + _randRatePerPower*power + ascend * _randRatePerAscend;
            if (rate > 0 && UnityEngine.Random.Range(0f, 1f) > rate)
            {
                return false;
            }
            return true;
        }

        private bool checkCaster(Game_Role caster, Game_Role another)
        {
            if (_casterConditionList == null)
            {
                return true;
            }
            foreach (var one in _casterConditionList)
            {
                // The second argument is the other role of the pair: the target here, and the
                // caster in checkTarget.
                if (!one.ICheckRoleCondition(caster, another))
                {
                    return false;
                }
            }
            return true;
        }

        private bool checkTarget(Game_Role target, Game_Role another)
        {
            if (_targetConditionList == null)
            {
                return true;
            }

            foreach (var one in _targetConditionList)
            {
                if ( !one.ICheckRoleCondition(target, another) )
                {
                    return false;
                }
            }
            return true;
        }

        private bool checkSkill(Game_RoleSkill skill)
        {
            if (_skillConditionList == null)
            {
                return true;
            }

            foreach (var one in _skillConditionList)
            {
                // Every collected skill condition must accept; an empty array passes.
                if ( !one.ICheckSkillCondition(skill) )
                {
                    return false;
                }
            }

            return true;
        }

        private bool checkExMsg(object[] rawData)
        {
            if (_exMsgConditionList == null)
            {
                return true;
            }

            // rawData goes whole to each extra-message condition, and any rejection stops the
            // check; no conditions means a pass.
            foreach (var one in _exMsgConditionList)
            {
                if (!one.ICheckExMsgCondition(rawData))
                {
                    return false;
                }
            }

            return true;           
        }
    }
}
