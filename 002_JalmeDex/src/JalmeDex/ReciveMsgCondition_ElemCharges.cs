/*
 * Checks how many element charges a role holds. It reads the caster or the target, sums the
 * current charges for either one element or every eElemType value, and compares the total to
 * _checkNum using _checkOp.
 */
using CommonCode;
using System.Collections.Generic;

namespace JalmeDex
{
    /**
    * @brief 获取元素条件数量
    */
    public class ReciveMsgCondition_ElemCharges : ReciveMsgCondition
    {
        [UnityEngine.SerializeField]
        bool _checkCaster = true;
        [UnityEngine.SerializeField]
        eElemType _elemType;

        /// <summary>
        /// A negative value skips the count comparison. The check then passes whenever the role and
        /// its charge manager exist.
        /// </summary>
        [UnityEngine.SerializeField]
        int _checkNum = -1;                      // 条件检测符合的匹配数必须大于达到此数
        [UnityEngine.SerializeField]
        eCheckOp _checkOp;

        /// <summary>
        /// When set, _elemType is ignored and charges are summed across every value of the enum.
        /// </summary>
        [UnityEngine.SerializeField]
        bool _isAllElemType;

        protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            var vRole = _checkCaster ? caster : target;

            if (vRole == null || vRole.rRoleElemChargesMgr == null)
                return false;

            var vElemList = new List<eElemType>();
            if (_isAllElemType)
            {
                // Enum.GetValues returns an eElemType[] at runtime, so the as-cast succeeds.
                foreach(var itemElemType in System.Enum.GetValues(typeof(eElemType)) as eElemType[])
                {
                    vElemList.Add(itemElemType);
                }
            }
            else
            {
                vElemList.Add(_elemType);
            }

            if (_checkNum >= 0)
            {
                var vRtNum = 0;
                foreach (var itemElemType in vElemList)
                {
                    var vElemCharges = vRole.rRoleElemChargesMgr.getRunElemCharges(itemElemType);
                    // Current charges add up across the listed elements. For example, 2 of one
                    // element and 1 of another give 3.
                    vRtNum += vElemCharges._rtCharges;
                }
                
                if (!CheckCondition(_checkOp, vRtNum, _checkNum))
                    return false;
            }

            return true;
        }
    }
}
