/*
 * Forwards a skill event as a notification from the casting role, keyed by _sendMsgKey and
 * carrying role, target, skill and _exMsg, or null when _exMsg is empty.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_SendMsg : Game_RoleSkillEvt
    {
        [SerializeField]
        string _sendMsgKey;
        [SerializeField]
        string _exMsg;
        // eat_
        public override void fire(string key, Game_Role role, Game_Role target , Game_RoleSkill skill, params object[] exData)
        {
            role.notify(_sendMsgKey, role, target, skill, _exMsg.isNull()?null: _exMsg);
        }
    }
}
