/*
 * Holds inspector settings for message type, caster and target checks, boss exclusions, required
 * buffs, random rates, trigger counting and a list of skill events. At runtime it links to the
 * sibling Game_RoleSkill's role, adding itself as a cell in Start and removing itself in
 * OnDestroy.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    // 角色技能消息接收组件
    public class Game_RoleSkillMsgReceiver : Game_Cell
    {
        // 消息类型
        [SerializeField]
        private eRoleMsgType    _msgType;
        // 角色检测目标
        [SerializeField]
        private eRoleCheck      _roleCheck;
        // 随机机会
        [SerializeField]
        private float           _randRate;
        // 随机机会(每级)
        [SerializeField]       
        private float           _randRatePerPower = 0.0f;
        // 是否是由自身技能产生
        [SerializeField]       
        private bool            _skillSelf = false;
        // 技能是否必须为基础技能
        [SerializeField]
        private bool            _skillMustBase = false;
        // 限制技能类型
        [SerializeField]
        private string          _skillRuneType;
        // 技能是否有伤害
        [SerializeField]       
        private bool            _skillHasDmg;
        // 动画事件(Key1,Key2,Key3...)
        [SerializeField]       
        private string          _aniEvtKey;
        // 每几次生效 0为第一次生效
        [SerializeField] 
        private int             _triggerPerCount = 0;
        [SerializeField]
        private bool            _casterNotBoss;
        [SerializeField]
        private bool            _targetNotBoss;
        [SerializeField]
        private Game_RoleCheckProp[]        _casterPropCheck;
        [SerializeField]
        private Game_RoleCheckProp[]        _targetPropCheck;
        [SerializeField]
        private RefGameObject[]      _casterHasBuff;
        [SerializeField]
        private RefGameObject[]      _targetHasBuff;
        [SerializeField]
        private Game_RoleSkillEvt[]         _skillEventList;
        [SerializeField]
        private bool isActived = false;

        /// <summary>
        /// 发动技能时使用触发技能,主要是为了解决召唤物触发主人技能,显示哪个召唤物的技能描述
        /// </summary>
        [SerializeField]
        private bool _useSkillSelf = false;
        [SerializeField] 
        private bool _cannotActivedBySelf = false;    // 不能被自己触发，在角色身上挂多个相同触发点时，可以做到自己不能触发自己
        [SerializeField] 
        private bool _cannotHitSelf = false;
        
        private Game_RoleSkill  _skill;
        private Game_Role       _role;
        private string[]        _aniEvtKeys;
        private int             _count;

        /// <summary>
        /// Needs a Game_RoleSkill on the same object, and registration uses whatever role that
        /// skill reports at this point.
        /// </summary>
        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.addCell(this);
        }

        /// <summary>
        /// _role is unset if Start never ran, so the null check skips removal for a cell that was
        /// never added.
        /// </summary>
        private void OnDestroy()
        {
            if(_role != null)
            {
                _role.removeCell(this);
            }
        }
    }

}
