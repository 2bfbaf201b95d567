/*
 * Registers this listener as a cell on the owning role and leaves message filtering to
 * IReciveMsgCondition components in its hierarchy. Start finds the skill, preferring a parent and
 * falling back to this object, then collects the conditions. It registers at once when no start
 * key is set; otherwise fire registers on the start key. On the end key, each condition that also
 * implements IReciveMsgCondition_EndFire is notified before the cell is removed.
 */
using System.Collections.Generic;
using Rewired;
using TMPro;
using UnityEngine;
using CommonCode;


namespace JalmeDex
{
    public class Game_RoleSkillEvt_ReciveMsgNew : Game_RoleSkillEvt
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
        private float _evtsDelay;
        [SerializeField]
        private eRoleMsgType                    _msgType;
        [SerializeField]
        private eRoleCheck                      _roleCheck;
        [SerializeField]
        private bool                            _fireSelfSkill = true;
        
        [SerializeField]
        private bool                            _fireSendExdata = true;
        
        [SerializeField]
        private bool                            _fireTargetUseSelf= false;
        
        [SerializeField]
        private bool                            _fireCasterUseTarget= false;
        
        Game_RoleSkill          _skill;

        Game_Role _role;
        
        List<IReciveMsgCondition> _reciveMsgCondition = new List<IReciveMsgCondition>();

        private void Awake()
        {
            _onKey = string.Format("{0} {1}", _keyOnStart, _keyOnEnd);
        }

        void Start()
        {
            // GetComponentInParent checks this object before its ancestors. A skill must be found,
            // since the role is read from it.
            _skill = GetComponentInParent<Game_RoleSkill>();
            if(_skill == null)
                _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            InitReciveMsgCondition();
            if (Ex.isNull(_keyOnStart))
            {
                _role.addCell(this);
            }
        }


        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_role == null)
            {
                return;
            }

            if (Ex.isNotNull(_keyOnStart))
            {
                if (key == _keyOnStart)
                {
                    _role.addCell(this);
                    return;
                }
            }

            if (Ex.isNotNull(_keyOnEnd))
            {
                if (key == _keyOnEnd)
                {
                    // Conditions are notified first and only then is the cell removed; conditions
                    // without IReciveMsgCondition_EndFire are skipped.
                    foreach (var msgCondition in _reciveMsgCondition)
                    {
                        if (msgCondition is IReciveMsgCondition_EndFire coditon)
                        {
                            coditon.OnEndFire();
                        }
                    }
                    
                    _role.removeCell(this);
                    return;
                }
            }
        }
        
        void OnDestroy()
        {
            if (_role != null)
            {
                _role.removeCell(this);
            }
        }

        protected void InitReciveMsgCondition()
        {
            // Clearing first keeps repeated initialisation from duplicating conditions; children
            // include this object itself.
            _reciveMsgCondition.Clear();
            IReciveMsgCondition[] list = GetComponentsInChildren<IReciveMsgCondition>();
            if (list!=null)
            {
                _reciveMsgCondition.AddRange(list);
            }
        }
    }
}
