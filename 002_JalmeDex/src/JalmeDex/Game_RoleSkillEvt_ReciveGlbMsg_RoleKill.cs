/*
 * Listens for a global event and gathers the conditions for reacting to it. Registration with
 * Game_Event happens in Start when no start key is set, and otherwise when fire receives the start
 * key. The end key resets the counter and unregisters, and OnDestroy also unregisters. Role, skill
 * and chance conditions are collected once in Start from components on this object, and
 * checkAllConditions evaluates them in a fixed order.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using System;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_ReciveGlbMsg_RoleKill : Game_RoleSkillEvt
    {
        [SerializeField]
        private string _keyOnStart;

        [SerializeField]
        private string _keyOnEnd;

        [SerializeField]
        private string                          _keyOnFireEvts;
        [SerializeField] private float _randRate;
        [SerializeField] private float _randRatePerPower;
        [SerializeField]
        private int       _numBeforeAct;
        [SerializeField]
        private eLayer[] _checkCasterLayer;
        [SerializeField]
        private bool _checkSummonerIsSelf;
        [SerializeField]
        private bool _isByKill;
        [SerializeField]
        private bool     _fireEvtIsSelf = true;
        [SerializeField]
        private eRoleType[] _roleTypeAllows;
        int     _numBeforeActAlready;
        Game_RoleSkill                          _skill;
        Game_Role                               _role;
        List<IGame_ConditionCheck_Role>         _casterConditionList;
        List<IGame_ConditionCheck_Role>         _targetConditionList;
        IGame_ConditionCheck_Skill[]            _skillConditionList;
        private void Awake()
        {
            // _onKey lists both control keys separated by a space and is set in Awake, before
            // Start runs.
            _onKey = string.Format("{0} {1}", _keyOnStart, _keyOnEnd);
        }

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            initConditions();

            if (Ex.isNull(_keyOnStart))
            {
                Game_Event.reg(this);
            }
        }

        void OnDestroy()
        {
            // _role is set only once Start has run, so a component destroyed before Start does not
            // unregister.
            if (_role != null)
            {
                Game_Event.remove(this);
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // Keys are ignored until Start has cached the role.
            if (_role == null)
            {
                return;
            }

            if (Ex.isNotNull(_keyOnStart))
            {
                if (key == _keyOnStart)
                {
                    Game_Event.reg(this);
                    return;
                }
            }

            if (Ex.isNotNull(_keyOnEnd))
            {
                if (key == _keyOnEnd)
                {
                    // Clearing _numBeforeActAlready here means a later start key begins counting
                    // from zero.
                    _numBeforeActAlready = 0;
                    Game_Event.remove(this);
                    return;
                }
            }
        }

        private bool checkCasterLayer(Game_Role caster)
        {
            // True when the caster's own layer matches any listed layer; an empty
            // _checkCasterLayer always yields false.
            foreach (eLayer layer in _checkCasterLayer)
            {
                if (Game_ExFunc.getSelfLayerE(caster) == layer)
                {
                    return true;
                }
            }

            return false;
        }
        
        private bool checkRoleTypeAllow(Game_Role caster)
        {
            // True when the caster's role type is in the list; an empty list rejects every caster.
            foreach (eRoleType type in _roleTypeAllows)
            {
                if (caster.rMisc._roleType == type)
                {
                    return true;
                }
            }
        
            return false;
        }
        
        private void initConditions()
        {
            getRoleConditions();
            _skillConditionList = GetComponents<IGame_ConditionCheck_Skill>();
        }

        void getRoleConditions()
        {
            // Conditions that choose caster_is_self are checked against the caster, and every
            // other choice against the target. Each list stays null until its first entry, and the
            // checks treat null as a pass.
            var list = GetComponents<IGame_ConditionCheck_Role>();
            if (list == null)
            {
                return;
            }

            foreach(var one in list)
            {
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
            // The random roll comes first, so it is spent even when a later condition fails.
            // Evaluation stops at the first failing check.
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
            // Chance grows with skill power: e.g. _randRate 0.1 and _randRatePerPower 0.05 at
            // power 4 give 0.3, which passes when the roll is at most 0.3. A total of 0 or less
            // skips the roll and always passes.
            var power = Ex.getProp(_skill.rRunData, eRoleSkillPropType.power);
            var rate = _randRate + _randRatePerPower*power;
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
                // Each caster condition receives the caster, plus the other role as its second
                // argument; any single failure rejects.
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
                // An empty component array lets every skill pass.
                if ( !one.ICheckSkillCondition(skill) )
                {
                    return false;
                }
            }
        
            return true;
        }
    }
}
