/*
 * While active, re-raises each element that the role's element charge manager could not add as a
 * skill event named after that element type. The _key_start key subscribes to
 * onCantAddRtElemCharges and the _key_end key unsubscribes, as does OnDestroy through end.
 */
using System;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 转换元素充能为其他元素充能 (不推荐使用)
    /// </summary>
    public class Game_RoleSkillEvt_ECToElemIgnore : Game_RoleSkillEvt
    {
        private Game_Role _role;
        private Game_RoleSkill _skill;

        private void Start()
        {
            this._skill = GetComponent<Game_RoleSkill>();
            this._role = this._skill.rRole;
        }

        private void OnDestroy()
        {
            this.end();
        }

        private void onCantAddRtElemCharges(eElemType type)
        {
            // The event key is the element enum's member name, so other events on the skill must
            // use that exact name.
            this._skill.fireEvts(type.ToString(), this._role, null, this._skill);
        }

        /**
         * @brief 接受事件
         */
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key.Equals(_key_start))
            {
                // Each start key adds another subscription, so two starts without an end make
                // every callback fire the event twice.
                this._role.rRoleElemChargesMgr.onCantAddRtElemCharges += this.onCantAddRtElemCharges;
            }
            else if (key.Equals(_key_end))
            {
                this.end();
            }
        }

        private void end()
        {
            // _role is null until Start has run, and then there is nothing to unsubscribe.
            if (this._role == null)
            {
                return;
            }

            this._role.rRoleElemChargesMgr.onCantAddRtElemCharges -= this.onCantAddRtElemCharges;
        }
    }
}
