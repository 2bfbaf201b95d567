/*
 * Rate-limits a trigger. Each successful check records the next allowed time, and checks before
 * that time fail. The interval is a fixed part plus a part scaled by the skill's power property.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    /**
    * @brief 触发间隔
    */
    public class ReciveMsgCondition_TriggerTimeInv : ReciveMsgCondition
    {
        [SerializeField]
        float _triggerTimeInv;
        [SerializeField]
        float _powerTimeInv;
        /// <summary>
        /// Stays 0 until the first successful check, so the first check always passes.
        /// </summary>
        private float _nextTriggerTime;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. This assigns the
        /// condition's order category.
        /// </summary>
        void Reset()
        {
            _conditionOrderType = eConditionOrder.middle;
        }

        protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (Time.time < _nextTriggerTime)
                return false;
            // Passing the check starts the cooldown, so any successful check consumes the
            // interval.
            onTriggerEvt();
            return true;
        }

        /**
        * @brief 记录下次可触发的时间
        */
        private void onTriggerEvt()
        {
            // When both intervals are zero or less, no next time is recorded, so the check passes
            // every time.
            if (_triggerTimeInv > 0 || _powerTimeInv > 0)
            {
                var vDis = _triggerTimeInv;
                if (_powerTimeInv > 0)
                {
                    // Power scales the extra delay. For example, base 2, power 3 and per-power 0.5
                    // give 3.5 seconds.
                    vDis += _skill.rRunData.getPropInt(eRoleSkillPropType.power) * _powerTimeInv;
                }

                _nextTriggerTime = Time.time + vDis;
            }
        }
    }
}
