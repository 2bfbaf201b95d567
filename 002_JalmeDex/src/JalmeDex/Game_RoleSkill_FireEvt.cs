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
    }
}
