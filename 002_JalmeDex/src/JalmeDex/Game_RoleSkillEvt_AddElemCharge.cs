/*
 * Adds a fixed number of element charges of one type to the event caster or the event target.
 */
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    ///     给与目标指定类型的属性球
    /// </summary>
    public class Game_RoleSkillEvt_AddElemCharge : Game_RoleSkillEvt
    {
        [SerializeField] eChooseTarget _addRole;

        /// <summary>
        /// 添加的种类
        /// </summary>
        [SerializeField] eElemType _addType;
        /// <summary>
        /// 添加个数
        /// </summary>
        [SerializeField] int _addCount;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            //决定施加对象

            Game_Role addRole = _addRole == eChooseTarget.pick_caster ? role : target;

            // Null or dead roles get nothing. A count of zero or less skips the loop, and each
            // charge is added by its own call.
            if (addRole == null || !addRole.rIsAlive)
            {
                return;
            }

            for (int i = 0; i < _addCount; i++)
            {
                addRole.rRoleElemChargesMgr.addRtElemCharges(_addType);
            }
        }
    }
}
