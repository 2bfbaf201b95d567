/*
 * Ends its buff once the role is no longer frozen: each frame the role's freeze status is none,
 * the buff's remaining time is set below zero.
 */
using UnityEngine;
using Spine.Unity;

namespace JalmeDex
{
    public class Game_RoleBuff_SpCheckFreezeEnd : Game_RoleBuff_Sp
    {
        Game_Role _role;
        Game_RoleBuff _buff;
        public override void init(Game_RoleBuff baseBuff, params object[] exData)
        {
            _role = baseBuff.rRole;
            _buff = baseBuff;
        }

        void Update()
        {
            if (_role && _role.rFreezeStatus == eRoleFreezeType.none)
            {
                _buff.wTimeLeft = -1f;
            }
        }

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive) { }
    }
}
