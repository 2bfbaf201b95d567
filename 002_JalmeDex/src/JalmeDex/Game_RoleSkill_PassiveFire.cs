/*
 * Runs a passive skill triggered by outside messages. Start marks it usable and fires "run", and
 * OnDestroy fires "end". use rolls the trigger chance and, on success, fires _fireEvt at the
 * message's target with the whole message attached.
 */
using UnityEngine;
using static CommonCode.Ex;

namespace JalmeDex
{
    /// <summary>
    /// 被动技能，通过外部事件触发
    /// </summary>
    public class Game_RoleSkill_PassiveFire : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private string _fireEvt;
        /// <summary>
        /// Base trigger chance; 0 or less skips the roll so every call triggers.
        /// </summary>
        [SerializeField]
        private float _rate;
        /// <summary>
        /// 增加的能力比例，该比例和符文属性相乘
        /// 当rate为0时，代表一定触发，该系数无作用
        /// </summary>
        [SerializeField]
        private float _addPowerRate;

        private bool _canUse;
        private void Start()
        {
            _canUse = true;
            fireEvts("run", _role, null, this);
        }
        private void OnDestroy()
        {
            fireEvts("end", _role, null, this);
        }

        public override bool canUse()
        {
            return _canUse;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        /// <summary>
        /// Called with the role's message (name, caster, target, ...); on a passed rate roll the
        /// _fireEvt events fire on the message's target.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (!checkRate())
                return false;
            fireEvts(_fireEvt, _role, CommonCode.Ex.getVal<Game_Role>(msgData, 2, null), this, msgData);
            return true;
        }

        private bool checkRate()
        {
            if (_rate > 0f)
            {
                // For example, _rate 0.2, power 3 and _addPowerRate 0.05 give 0.35. The roll fails
                // when the random value in [0,1] is above the chance, so a chance of 1 or more
                // always passes.
                var rate = _rate + Ex.getProp(rRunData, eRoleSkillPropType.power, true) * _addPowerRate;
                if (Random.Range(0f, 1f) > rate)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
