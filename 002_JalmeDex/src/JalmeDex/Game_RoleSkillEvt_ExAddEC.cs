/*
 * Re-raises every element charge the owning role gains as a skill event named after that element
 * type. The handler subscribes in Start and unsubscribes on destroy through end. fire does
 * nothing, so the behaviour comes only from the charge manager's callback.
 */
using UnityEngine;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
    /// <summary>
    /// 随机 未填满->填满
    /// </summary>
    public class Game_RoleSkillEvt_ExAddEC : Game_RoleSkillEvt
    {
        private Game_Role _role;
        private Game_RoleSkill _skill;

        private void Start()
        {
            this._skill = GetComponent<Game_RoleSkill>();
            this._role = this._skill.rRole;
            _role.rRoleElemChargesMgr.onAddElemCharges += this.AddElemCharges;
        }

        private void OnDestroy()
        {
            this.end();
        }

        protected void AddElemCharges(eElemType type, bool isMax)
        {
            // The handler unsubscribes while the events run and subscribes again afterwards, so
            // charges added by those events do not call it again within the same callback.
            _role.rRoleElemChargesMgr.onAddElemCharges -= this.AddElemCharges;
            this._skill.fireEvts(type.ToString(), this._role, null, this._skill);
            _role.rRoleElemChargesMgr.onAddElemCharges += this.AddElemCharges;
        }

        private void end()
        {
            // _role is null when Start never ran, and then there is nothing to unsubscribe.
            if (this._role == null)
            {
                return;
            }

            _role.rRoleElemChargesMgr.onAddElemCharges -= this.AddElemCharges;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            return;
        }
    }
}
