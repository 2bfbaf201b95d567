/*
 * Widens the global skill prop range for _type by _addVal while this component exists, adding it
 * in Awake and subtracting the same amounts in OnDestroy, each time recalculating the player.
 */
using JalmeDex;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_StaticSkillPropLimit : MonoBehaviour
    {
        [SerializeField]
        private ValMinMax _addVal;
        [SerializeField]
        private eRoleSkillPropType _type;

        void Awake()
        {
            Vals.Inst?.addSkillPropVal(_addVal._min , _addVal._max , _type );
            GameRolesManager.rwPlayer?.reCalRoleData();
        }

        void OnDestroy()
        {
            Vals.Inst?.addSkillPropVal(-_addVal._min , -_addVal._max , _type );
            GameRolesManager.rwPlayer?.reCalRoleData();
        }
    }
}
