/*
 * Runs a passive skill that fires _fireEvt at the role's AI target when used, at most once per
 * _triggerTimeInv seconds, and only while the role is alive, not fake-killed and the use
 * conditions pass.
 */
using UnityEngine;
using static CommonCode.Ex;

namespace JalmeDex
{
    /// <summary>
    /// 被动技能，使用过程中，有时间间隔限制
    /// </summary>
    public class Game_RoleSkill_PassiveInvUse : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private string _fireEvt;

        private bool _canUse;

        [SerializeField]
        private float _triggerTimeInv;

        /// <summary>
        /// Starts far in the past so the first use is never blocked by time.
        /// </summary>
        private float _nextTriggerTime = -100f;
        private void Start()
        {
            _canUse = true;
        }

        public override bool canUse()
        {
            return _canUse;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (!_role.rIsAlive || _role.rwFakeKill)
            {
                return false;
            }

            if (!_canUse)
            {
                return false;
            }

            var target = _role.rAi != null ? _role.rAi.rwTarget : null;
            if (!checkUseCondition(target))
                return false;

            // Time.time is scaled game time, so pausing or slowing time stretches the interval.
            if (Time.time < _nextTriggerTime)
            {
                return false;
            }

            // Intervals of 0.01 or less leave the stamp unchanged, so there is no limit. For
            // example, with 2 s, a use at 10.0 blocks further uses until 12.0.
            if (_triggerTimeInv > 0.01f)
            {
                _nextTriggerTime = Time.time + _triggerTimeInv;
            }

            fireEvts(_fireEvt, _role, target, this);
            return true;
        }
    }
}
