/*
 * Periodically scales the role's buffered damage by _rate, on a timer whose interval grows or
 * shrinks with the skill's power. Start registers this component on the role. fire does nothing,
 * so all the work happens in Update, which acts only while _isCheck is true and _curCheckSkill is
 * set.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{ 
    //累积缓存伤害转危害
    public class Game_RoleSkillEvt_DmgToDotClear : Game_RoleSkillEvt
    {
        [SerializeField] private float _triggerTimeInv;
        [SerializeField] private float _exPowerAddTimeInv;
        [SerializeField] private float _rate;
        /// <summary>
        /// Starting far in the past lets the first eligible Update trigger at once.
        /// </summary>
        private float _nextTriggerTime = -100;

        [SerializeField] private string _checkSkillRuneType;
        [SerializeField] private RefGameObject[] _checkSkill;
        [SerializeField] private string _beginFireKey;
        [SerializeField] private string _endFireKey;
        
        private Game_Role _role;
        private Game_RoleSkill _skill;

        private Game_RoleSkill _curCheckSkill;

        private float _totalDamage { get { return _role.rwBufferDamage; } set { _role.rwBufferDamage = value; } }
        private bool _isCheck;
        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.addCell(this);
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
        }

        void ResetTime() 
        {
            var exPower = Ex.getPropInt(_skill.rBaseData, eRoleSkillPropType.power);
            var invTime = _triggerTimeInv + exPower * _exPowerAddTimeInv;
            // The interval is floored at 0.01 seconds. For example, an interval of 2, power 3 and
            // an add of -1 gives -1, so 0.01 is used.
            _nextTriggerTime = Time.time + CommonCode.Ex.max(invTime, 0.01f);
        }

        void ChangeDmgToDot() 
        {
            // For example, a rate of 0.5 turns a buffer of 100 into 50, and the result is clamped
            // so it never goes below zero.
            _totalDamage = CommonCode.Ex.max(_totalDamage * _rate,0);
        }

        private void Update()
        {
            if (!_isCheck)
                return;
            if (_curCheckSkill == null)
                return;

            if (Time.time < _nextTriggerTime)
                return;
            ResetTime();
            ChangeDmgToDot();
        }
    }
}
