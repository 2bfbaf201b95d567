/*
 * Registers this event with Game_Event for a window controlled by keys. With no _keyOnStart it
 * registers in Start; otherwise fire registers on _keyOnStart and removes on _keyOnEnd. OnDestroy
 * removes it once Start has resolved the role.
 */
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 附近召唤物杀死单位 给随机召唤物静态充能
    /// </summary>
    public class Game_RoleSkillEvt_EnhanceSumKillGetECT : Game_RoleSkillEvt
    {
        /**
         * @brief 启动事件
         */
        [SerializeField]
        private string _keyOnStart;

        /**
        * @brief 关闭事件
        */
        [SerializeField]
        private string _keyOnEnd;

        [SerializeField]
        private string _keyOnFireEvts;

        [SerializeField]
        private bool _checkSummonerIsSelf;

        // 给 随机召唤物 充能的概率
        [SerializeField]
        private float _randRate = 0;
        // 给 随机召唤物 充能的增减概率系数
        [SerializeField]
        private float _randRatePerPower = 0;

        private Game_RoleSkill _skill;
        private Game_Role _role;

        private eRoleSkillPropType[] _allyElemTypes  = new eRoleSkillPropType[]{
                eRoleSkillPropType.atkFire,
                eRoleSkillPropType.atkIce,
                eRoleSkillPropType.atkThunder,
                eRoleSkillPropType.atkPoison,
        };


        ///////////////////////////////////////////////////////////////////////////////
        private void Awake()
        {
            // _onKey is set to the start and end keys joined by a space, even when either key is
            // empty.
            this._onKey = string.Format("{0} {1}", this._keyOnStart, this._keyOnEnd);
        }

        private void Start()
        {
            this._skill = GetComponent<Game_RoleSkill>();
            this._role = this._skill.rRole;
            
            if (CommonCode.Ex.isNull(this._keyOnStart))
            {
                Game_Event.reg(this);
            }
        }


        private void OnDestroy()
        {
            if (this._role != null)
            {
                Game_Event.remove(this);
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // Keys that arrive before Start has resolved the role are ignored.
            if (this._role == null)
            {
                return;
            }

            // The non-empty checks keep an empty key from ever matching; other keys do nothing.
            if (CommonCode.Ex.isNotNull(this._keyOnStart) && key == this._keyOnStart)
            {
                Game_Event.reg(this);
            }
            else if (CommonCode.Ex.isNotNull(this._keyOnEnd) && key == this._keyOnEnd)
            {
                Game_Event.remove(this);
            }
        }
    }
}
