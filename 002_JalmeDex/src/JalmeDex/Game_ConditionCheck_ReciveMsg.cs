/*
 * Filters skill messages by their payload. The inspector fields are grouped by message name, and
 * ICheckExMsgCondition reads the name from the first argument and applies only that group's
 * checks. Within a group, an empty setting means no check, and aoe counts and freeze types pass
 * when any one entry matches. isOpOk compares the aoe target count against each threshold.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_ConditionCheck_ReciveMsg : MonoBehaviour, IGame_ConditionCheck_ExMsg
    {

        #region msg_on_checkAoe
        [Header("---msg_on_checkAoe---")]
        [Tooltip("msg_on_checkAoe，多个只用满足一条即可")]
        [SerializeField] Game_RoleSkillCheckAoeNum[] _checkAoeNum;
        #endregion msg_on_checkAoe

        #region msg_on_hit
        [Header("---msg_on_hit---")]
        [Tooltip("检测是否暴击，配置值false时未暴击满足条件，配置值true时暴击满足条件")]
        [SerializeField] string _checkFatalStatus;
        [Tooltip("检测伤害类型")]
        [SerializeField] eDamageType _damageType;
        [Tooltip("检测不是指定伤害类型")]
        [SerializeField] bool _checkNotDmgType;
        #endregion msg_on_hit

        #region msg_on_addBuff
        [Header("---msg_on_addBuff---")]
        [Tooltip("加buff的事件是判断buff类型标签，有即可")]
        [SerializeField] string _checkBuffTag;
        #endregion msg_on_addBuff

        #region msg_on_controlFaild
        [Header("---msg_on_controlFaild---")]
        [Tooltip("检测控制类型，多条满足一条就行，只有当freezeType为buff时检测freezeBuffType")]
        [SerializeField] eRoleFreezeType[] _roleFreezeTypes;
        [SerializeField] eRoleFreezeBuffType[] _roleFreezeBuffTypes;

        #endregion msg_on_controlFaild

        /// <summary>
        /// Messages come as (msg, caster, target, skill, ...); the checks of the group named by
        /// msg apply, and a message of any other kind passes.
        /// </summary>
        public bool ICheckExMsgCondition(params object[] rawData)
        {
            string msg = CommonCode.Ex.getVal<string>(rawData, 0, "");
            switch (msg)
            {
                case "msg_on_checkAoe":
                    {
                        if (_checkAoeNum == null || _checkAoeNum.Length == 0) return true;
                        // The target list is read from argument 4; a missing or non-list argument
                        // counts as 0 targets, so a check such as "below 1" still passes.
                        var list = rawData.Length > 4 ? rawData[4] as System.Collections.Generic.List<Game_Role> : null;
                        int num = list == null ? 0 : list.Count;
                        foreach (var check in _checkAoeNum)
                        {
                            if (isOpOk(num, check._checkOp, check._num)) return true;
                        }
                        return false;
                    }
                case "msg_on_hit":
                    {
                        // (msg, caster, target, skill, castDir, oriDamage, isFatal, damageType)
                        if (!string.IsNullOrEmpty(_checkFatalStatus))
                        {
                            bool isFatal = CommonCode.Ex.getVal<bool>(rawData, 6, false);
                            // Any text other than "true" (after trimming and lowering) requires a
                            // non-critical hit. For example, "True " requires a critical hit and
                            // "no" requires a non-critical one.
                            if (isFatal != _checkFatalStatus.Trim().ToLower().Equals("true")) return false;
                        }
                        if (_damageType != eDamageType.anyType)
                        {
                            bool isType = CommonCode.Ex.getVal<eDamageType>(rawData, 7, eDamageType.anyType) == _damageType;
                            // With _checkNotDmgType false, the hit must have _damageType; with it
                            // true, the hit must have any other type. A missing argument reads as
                            // anyType.
                            if (isType == _checkNotDmgType) return false;
                        }
                        return true;
                    }
                case "msg_on_addBuff":
                    {
                        // (msg, caster, target, skill, buff)
                        if (string.IsNullOrEmpty(_checkBuffTag)) return true;
                        // The buff is argument 4; when a tag is set, a missing buff fails the
                        // check.
                        var buff = rawData.Length > 4 ? rawData[4] as Game_RoleBuff : null;
                        return buff != null && CommonCode.Ex.hasMatchWords(buff.rBuffTag, _checkBuffTag);
                    }
                case "msg_on_controlFaild":
                    {
                        // (msg, caster, target, skill, freezeType, freezeBuffType)
                        if (_roleFreezeTypes == null || _roleFreezeTypes.Length == 0) return true;
                        var freezeType = CommonCode.Ex.getVal<eRoleFreezeType>(rawData, 4, eRoleFreezeType.none);
                        foreach (var type in _roleFreezeTypes)
                        {
                            if (type != freezeType) continue;
                            // A matching non-buff freeze type passes at once, and so does a buff
                            // freeze when no buff types are configured.
                            if (type != eRoleFreezeType.buff || _roleFreezeBuffTypes == null || _roleFreezeBuffTypes.Length == 0) return true;
                            var buffType = rawData.Length > 5 ? rawData[5] : null;
                            foreach (var bt in _roleFreezeBuffTypes)
                            {
                                // Argument 5 is boxed, so Equals holds only when it is an
                                // eRoleFreezeBuffType with the same value; any other type, or a
                                // missing argument, never matches.
                                if (bt.Equals(buffType)) return true;
                            }
                        }
                        return false;
                    }
            }
            // Messages with no group here impose no condition.
            return true;
        }

        static bool isOpOk(int val, eCheckOp op, int checkVal)
        {
            switch (op)
            {
                case eCheckOp.equal: return val == checkVal;
                case eCheckOp.not_equal: return val != checkVal;
                case eCheckOp.over: return val > checkVal;
                case eCheckOp.over_equal: return val >= checkVal;
                case eCheckOp.below: return val < checkVal;
                case eCheckOp.below_equal: return val <= checkVal;
            }
            // An op outside the six cases imposes no condition.
            return true;
        }
    }
}
