/*
 * Passes when the freeze type carried in the message matches _targetFreeze. For buff freezes, the
 * target's freeze buff type must also match. A setting of none accepts any message.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    //技能控制成功
    public class ReciveMsgCondition_ControlSuccess : ReciveMsgCondition
    {
        [SerializeField] private eRoleFreezeType _targetFreeze;
        [SerializeField] private eRoleFreezeBuffType _freezeBuffType = eRoleFreezeBuffType.faint;

        protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // Read before the none check, so exData must always hold an eRoleFreezeType at index
            // 4.
            eRoleFreezeType freezeType = (eRoleFreezeType)exData[4];
            if (_targetFreeze != eRoleFreezeType.none)
            {
                if (target == null)
                {
                    return false;
                }

                if (freezeType != _targetFreeze)
                {
                    return false;
                }

                if (_targetFreeze == eRoleFreezeType.buff &&
                    target.rFreezeBuffType != _freezeBuffType)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
