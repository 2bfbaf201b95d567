using CommonCode;
using UnityEngine;
using DG.Tweening;

namespace JalmeDex
{
    /// <summary>
    /// Skill that only fires events; it is usable at any time and never runs as an action.
    /// </summary>
    public class Game_RoleSkill_FireEvt : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private eChooseTarget _targetChoose = eChooseTarget.pick_target;
        [SerializeField]
        private string key;

        public override bool canUse()
        {
            return true;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        /// <summary>
        /// Called with the role's message (name, caster, target, ...): fires the events under key
        /// on the message's caster or target.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            Game_Role target = CommonCode.Ex.getVal<Game_Role>(msgData, _targetChoose == eChooseTarget.pick_caster ? 1 : 2, null);
            fireEvts(key, _role, target, this, msgData);
            return true;
        }
    }
}
