/*
 * Inherits all behaviour from the base property-change component and adds one serialized distance
 * setting.
 */
using CommonCode;
using UnityEngine;


namespace JalmeDex
{
    public class Game_RoleSkill_SkillPropChange_PushDisToDmgx : Game_RoleSkill_SkillPropChange
    {
        [SerializeField]
        private float _perPushDis = 1;
    }
}
