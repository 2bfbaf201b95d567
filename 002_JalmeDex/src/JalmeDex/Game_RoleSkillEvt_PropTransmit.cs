/*
 * Between a start key and an end key, moves a share of a source role's final properties into a
 * target's run data, and can also take that share from the source. The amounts are kept in
 * _oriData, so BackPropTransmit can undo them at the end key or when this component is destroyed.
 * While active, it listens to the target's skill-data processing and transmits again from current
 * values each time that happens.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 在开始与结束事件之间，将来源角色的属性按比例传递给目标角色
    /// </summary>
    public class Game_RoleSkillEvt_PropTransmit : Game_RoleSkillEvt
    {
        [System.Serializable]
        public class PropTransmitInfo
        {
            public eRolePropType _propType;
            /// <summary>
            /// Fraction of the source's final value that is passed on.
            /// </summary>
            public float _rate;
            /// <summary>
            /// When true the source keeps its value; when false the same amount is also subtracted
            /// from it.
            /// </summary>
            public bool _keepFromVal = true;
        }
        [SerializeField] string _startKey;
        [SerializeField] string _endKey;
        [SerializeField] PropTransmitInfo[] _propInfo;
        
        protected Game_Role _role;      //源
        protected Game_RoleSkill _skill;    //源技能
        protected bool _isTransmit;//是否被传递
        /// <summary>
        /// Amounts applied per property type; null after an undo.
        /// </summary>
        protected Game_Role_Property[] _oriData;//原始角色数据  注意！有多少传递多少
        protected Game_Role _fromRole;  //改变时缓存面板来源角色
        protected Game_Role _toRole;    //改变角色
        
        void Awake()
        {
            _onKey= string.Format("{0} {1}", _startKey, _endKey);
        }
        
        protected virtual void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        void OnDestroy()
        {
            BackPropTransmit();
        }
        
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_startKey == key)
            {
                PropTransmit(role, target);
            }
            else if (_endKey == key)
            {
                // After undoing, only the target's data is recalculated.
                BackPropTransmit();
                if (_toRole != null)
                    _toRole.reCalRoleData(true);
            }
        }

        public void PropTransmit(Game_Role from, Game_Role to)
        {
            //由于释放的过程中，每释放一次就会发送一次，所以存在连续释放问题 毋需得知，直接如果已经传递还没有放下则直接返还
            if (_isTransmit)
            {
                // A repeated start undoes the previous transfer first, so amounts never stack.
                BackPropTransmit();
            }
            
            _fromRole = from;
            _toRole = to;
            if (_oriData == null)
            {
                // Sized from the target's run data so every property type has a slot.
                _oriData = new Game_Role_Property[to.rRunData.Length];
            }
            
            foreach (var each in _propInfo)
            {
                // Read from the source's final data and multiplied by the rate: 200 at rate 0.25
                // gives 50.
                float fromData = from.getFData(false).getProp(each._propType, _role) * each._rate;
                _oriData.setProp(each._propType, fromData);
                //要加载才行，目标要 增强，来源要减少
                to.rRunData.mod(to.rRunData, eOp.add, each._propType, fromData, true, to);
                if (!each._keepFromVal)
                {
                    from.rRunData.mod(from.rRunData ,eOp.add, each._propType, -fromData, true, from);
                }
            }
            _isTransmit = true;//标记传递完成，其他人可以组织

            to.onProcessSkillData -= processSkillData;
            // Removing before adding keeps a single subscription on the target across repeated
            // starts.
            to.onProcessSkillData += processSkillData;
        }

        public void BackPropTransmit()
        {
            if (_toRole != null)
            {
                // Unsubscribes even when nothing is transmitted, so an old handler cannot fire
                // again.
                _toRole.onProcessSkillData -= processSkillData;
            }
            
            if (_isTransmit == false)
                return;
            _isTransmit = false;//标记解除占用
            
            // A dead or missing target skips the undo; the flag is already cleared, so the undo is
            // not retried.
            if (_oriData == null || _toRole == null || !(_toRole.rIsAlive))
            {
                return;
            }
            
            foreach (var each in _propInfo)
            {
                // Stored amounts are replayed through mod with its last argument false, against
                // the roles recorded at transmit time.
                float fromData = _oriData.getProp(each._propType, (Game_Role)null);
                
                //传递回去  目标本身是 减少，必须添加回去
                _toRole.rRunData.mod(_toRole.rRunData, eOp.add, each._propType, fromData, false, _toRole);
                if (!each._keepFromVal)
                {
                    //来源是 加入，必须减少
                    _fromRole.rRunData.mod(_fromRole.rRunData, eOp.add, each._propType, -fromData, false, _fromRole);
                }
            }
            //回去之后必须调整为null
            _oriData = null;
        }

        public void processSkillData()
        {
            if (_fromRole == null || _toRole == null)
                return;
            // Drops the record without undoing it, then transmits again between the same roles
            // using the source's current values.
            _isTransmit = false;//解除占用
            _oriData = null;
            PropTransmit(_fromRole, _toRole);
        }
    }
}
