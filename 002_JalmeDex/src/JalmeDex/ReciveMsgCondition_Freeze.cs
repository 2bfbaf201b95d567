/*
 * Tests the freeze state of the caster and the target independently. Each side has three mutually
 * exclusive modes, checked in order: frozen in any way, not frozen, or frozen with a specific
 * type. The buff subtype must also match when the type is buff. A side with no mode configured is
 * not checked, and a null role there does not fail the check.
 */
using CommonCode;

using UnityEngine;

namespace JalmeDex
{
    /**
    * @brief 冻结条件检测
    */
    public class ReciveMsgCondition_Freeze : ReciveMsgCondition
    {
        [SerializeField]
        eRoleFreezeType _casterFreeze;
        [SerializeField]
        eRoleFreezeBuffType _casterFreezeBuffType = eRoleFreezeBuffType.faint;       // 检查类型

        /// <summary>
        /// Takes priority over _notFreezeCaster and _casterFreeze when set.
        /// </summary>
        [SerializeField]
        bool _allFreezeCaster;                      // 任何类型能被冻结都可以
        [SerializeField]
        bool _notFreezeCaster;                      // 任何类型能被冻结都不可以

        [SerializeField]
        eRoleFreezeType _targetFreeze;
        [SerializeField]
        eRoleFreezeBuffType _targetFreezeBuffType = eRoleFreezeBuffType.faint;       // 检查类型

        [SerializeField]
        bool _allFreezeTarget;                      // 任何类型能被冻结都可以
        [SerializeField]
        bool _notFreezeTarget;                      // 任何类型能被冻结都不可以

        protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_allFreezeCaster)
            {
                if (caster == null || caster.rFreezeStatus == eRoleFreezeType.none)
                    return false;
            }
            else if (_notFreezeCaster)
            {
                if (caster == null || caster.rFreezeStatus != eRoleFreezeType.none)
                    return false;
            }
            else if (_casterFreeze != eRoleFreezeType.none)
            {
                if (caster == null)
                    return false;
                if (caster == null || caster.rFreezeStatus != _casterFreeze)
                    return false;
                // For buff freezes, the specific buff kind must match too.
                if (_casterFreeze == eRoleFreezeType.buff && caster.rFreezeBuffType != _casterFreezeBuffType)
                    return false;
            }

            // Target checks run only after the caster side has passed.
            if (_allFreezeTarget)
            {
                if (target == null)
                    return false;
                if (target.rFreezeStatus == eRoleFreezeType.none)
                    return false;
            }
            else if (_notFreezeTarget)
            {
                if (target == null)
                    return false;
                if (target.rFreezeStatus != eRoleFreezeType.none)
                    return false;
            }
            else if (_targetFreeze != eRoleFreezeType.none)
            {
                if (target == null)
                    return false;
                if (target.rFreezeStatus != _targetFreeze)
                    return false;
                if (_targetFreeze == eRoleFreezeType.buff && target.rFreezeBuffType != _targetFreezeBuffType)
                    return false;
            }

            return true;
        }
    }
}
