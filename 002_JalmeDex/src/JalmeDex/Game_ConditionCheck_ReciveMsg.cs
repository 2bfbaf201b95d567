using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Inspector settings for message-driven checks, one group per message kind; only the group for
    /// the received message applies.
    /// </summary>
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
        /// <summary>
        /// The buff-type list applies only when the freeze type is buff.
        /// </summary>
        [Header("---msg_on_controlFaild---")]
        [Tooltip("检测控制类型，多条满足一条就行，只有当freezeType为buff时检测freezeBuffType")]
        [SerializeField] eRoleFreezeType[] _roleFreezeTypes;
        [SerializeField] eRoleFreezeBuffType[] _roleFreezeBuffTypes;

        #endregion msg_on_controlFaild

    }
}
