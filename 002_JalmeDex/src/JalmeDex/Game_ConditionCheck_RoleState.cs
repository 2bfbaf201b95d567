/*
 * Requires every listed state code to hold for the role passed as one: isMoving needs it to be
 * moving, and isOutBattle needs it to be out of battle. Codes with no case are ignored, and an
 * empty list passes.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_ConditionCheck_RoleState : MonoBehaviour, IGame_ConditionCheck_Role
    {
        [SerializeField] eRoleCheck _roleCheck;
        [SerializeField] eConditionCode[] _con;
        public eRoleCheck IChooseRole()
        {
            return _roleCheck;
        }

        public bool ICheckRoleCondition(Game_Role one, Game_Role another)
        {
            foreach (var con in _con)
            {
                switch (con)
                {
                    case eConditionCode.isMoving:
                        {
                            if (!one.condition_isMoving())
                                return false;
                            break;
                        }
                    case eConditionCode.isOutBattle:
                        {
                            if (one.rIsInBattle)
                                return false;
                            break;
                        }
                }
            }
            return true;
        }
    }
}
