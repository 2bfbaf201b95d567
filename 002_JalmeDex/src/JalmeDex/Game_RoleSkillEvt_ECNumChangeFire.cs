/*
 * Fires the _fireKey skill events whenever the owning role's element charge manager reports
 * charges added or used. Subscription follows the start and end keys: with no _startKey it
 * subscribes in Start, otherwise fire subscribes on _startKey and unsubscribes on _endKey.
 * OnDestroy always unsubscribes. Register and UnRegister read the same two flags, so each removal
 * matches an earlier addition as long as the flags don't change while subscribed.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_ECNumChangeFire : Game_RoleSkillEvt
    {
        /**
         * @brief 启动事件
         */
        [UnityEngine.SerializeField]
        private string _startKey;

        /**
         * @brief 关闭事件
         */
        [UnityEngine.SerializeField]
        private string _endKey;

        /**
         * @brief 触发执行的事件
         */
        [UnityEngine.SerializeField]
        private string _fireKey;

        [UnityEngine.SerializeField]
        private bool _registerAddEvent = true;

        /**
         * @brief 是否触发满层事件
         */
        [UnityEngine.SerializeField]
        private bool _maxIsFire = true;

        [UnityEngine.SerializeField]
        private bool _registerUseEvent = true;

        private Game_Role _role;
        private Game_RoleSkill _skill;

        ///////////////////////////////////////////////////////////////////////////////
        private void Awake()
        {
            if (CommonCode.Ex.isNotNull(this._startKey) 
                && CommonCode.Ex.isNotNull(this._endKey) 
                )
            {
                // _onKey is replaced by the two keys only when both are set; otherwise it keeps
                // its serialized value.
                this._onKey = string.Format("{0} {1}", this._startKey, this._endKey);
            }
        }

        private void Start()
        {
            this._skill = GetComponent<Game_RoleSkill>();
            // _role comes from the sibling skill, so Register must not run before Start has filled
            // it.
            this._role = this._skill.rRole;

            if (CommonCode.Ex.isNull(this._startKey))
            {
                this.Register();
            }
        }

        protected void Register()
        {
            if (this._registerAddEvent)
            {
                _role.rRoleElemChargesMgr.onAddElemCharges += AddElemCharges;
            }

            if (this._registerUseEvent)
            {
                _role.rRoleElemChargesMgr.onUseElemCharges += UseElemCharges;
            }
        }

        protected void UnRegister()
        {
            if (this._registerAddEvent)
            {
                _role.rRoleElemChargesMgr.onAddElemCharges -= AddElemCharges;
            }

            if (this._registerUseEvent)
            {
                _role.rRoleElemChargesMgr.onUseElemCharges -= UseElemCharges;
            }
        }

        protected void AddElemCharges(eElemType type, bool isMax)
        {
            // A charge that fills up is skipped only when _maxIsFire is off; every other addition
            // fires once.
            if (isMax && this._maxIsFire == false)
            {
                return;
            }

            this._skill.fireEvts(this._fireKey, this._role, null, this._skill);
        }

        protected void UseElemCharges(eElemType type, int count)
        {
            // Each used charge fires one event: a count of 3 fires three times, and 0 or a
            // negative count fires nothing.
            for (int i = 0; i < count; ++i)
            {
                this._skill.fireEvts(this._fireKey, this._role, null, this._skill);
            }
        }

        /**
         * @brief 接受事件
         */
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // Keys other than the start and end keys are ignored.
            if (key == this._startKey)
            {
                this.Register();
            }
            else if (key == this._endKey)
            {
                this.UnRegister();
            }
        }

        private void OnDestroy()
        {
            this.UnRegister();
        }
    }
}
