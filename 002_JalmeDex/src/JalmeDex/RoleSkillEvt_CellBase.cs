/*
 * Base for skill events that hook a message handler onto the owning role, either between a start
 * key and an end key or for the whole life when _alwaysOn is set. Derived classes set _msgType
 * before calling Start and supply ChangeMsgEvent, which may rewrite the message data.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public abstract class RoleSkillEvt_CellBase : Game_RoleSkillEvt
    {
        [SerializeField]
        string _startKey;

        [SerializeField]
        string _endKey;

        [SerializeField]
        bool _alwaysOn;

        protected eRoleMsgType _msgType;

        protected Game_Role _role;

        protected Game_RoleSkill _skill;

        protected IGame_ConditionCheck_Skill[] _skillConditionList;


        protected abstract object[] ChangeMsgEvent(params object[] exData);


        protected virtual void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;

            // _onKey is rebuilt as the start key and end key joined by a space. It must be set
            // before rKey is first read, since rKey caches its split.
            _onKey = (_startKey.isNull() ? "" : _startKey) + (_endKey.isNull() ? "" : " " + _endKey);

            initConditions();

            if (_alwaysOn)
            {
                Register();
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            // Any other key is ignored.
            if (key == _startKey)
            {
                Register();
            }
            else if (key == _endKey)
            {
                UnRegister();
            }
        }

        protected void Register()
        {
            _role.RegisterChangeMsgEvent(Const.GeteRoleMsgTypeString(_msgType), ChangeMsgEvent);
        }


        protected void UnRegister()
        {
            _role.UnRegisterChangeMsgEvent(Const.GeteRoleMsgTypeString(_msgType), ChangeMsgEvent);
        }

        void OnDestroy()
        {
            // Unregistering on destroy removes the handler even if the end key never fired.
            UnRegister();
        }

        private void initConditions()
        {
            _skillConditionList = this.GetComponents<IGame_ConditionCheck_Skill>();
        }


        /// <summary>
        /// Only the skill conditions found on this object are checked; caster and target are not
        /// used.
        /// </summary>
        public bool checkAllConditions(Game_Role caster, Game_Role target, Game_RoleSkill skill)
        {
            if (!checkSkill(skill))
                return false;

            return true;
        }


        private bool checkSkill(Game_RoleSkill skill)
        {
            if (_skillConditionList == null)
                return true;

            foreach (var condition in _skillConditionList)
            {
                if (!condition.ICheckSkillCondition(skill))
                    return false;
            }
            return true;
        }
    }
}
