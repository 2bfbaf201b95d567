/*
 * While the role is alive, adds each member of its opposite team to its immune-role list every
 * frame, and clears that list on destroy; the role is taken from the latest onAffect call.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuff_SpImmuneRole : Game_RoleBuff_Sp
    {
        Game_Role _role;
        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            _role = baseBuff.rRole;
        }

        void Update()
        {
            if (_role == null || !_role.rIsAlive)
            {
                return;
            }
            foreach (var item in Game_ExFunc.getOppositeTeam(_role))
            {
                _role.addImmuneRole(item);
            }
        }

        private void OnDestroy()
        {
            if (_role)
            {
                _role.clearImmuneRole();
            }
        }
    }
}
