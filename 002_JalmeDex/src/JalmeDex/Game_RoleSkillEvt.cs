using System;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// role's evt
    /// </summary>
    public abstract class Game_RoleSkillEvt : Game_Cell
    {
        #region interface

        /// <summary>
        /// key is one of the _key_ constants below, or the custom key that triggered this event.
        /// </summary>
        public abstract void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData);

        /// <summary>
        /// 开始时触发
        /// </summary>
        public const string _key_ready = "ready"; //召唤后，但Game_RoleSkill还没播放

        /// <summary>
        /// 按下技能按钮时触发（技能蓄力）
        /// </summary>
        public const string _key_press = "press";

        /// <summary>
        /// 执行主逻辑 technicallyon_start
        /// </summary>
        public const string _key_start = "run";

        /// <summary>
        /// 主逻辑执行完毕 technically on_end
        /// </summary>
        public const string _key_done = "done";

        /// <summary>
        /// 尽头
        /// </summary>
        public const string _key_end = "end";

        /// <summary>
        /// Apparently matches any trigger; it has no summary like the others.
        /// </summary>
        public const string _key_all = "all";
        /// <summary>
        /// 召唤图腾时
        /// </summary>
        public const string _key_totem = "totem";
        /// <summary>
        /// 召唤陷阱时
        /// </summary>
        public const string _key_trap = "trap";

        /// <summary>
        /// 召唤传送门时
        /// </summary>
        public const string _key_portal = "portal";

        #endregion


        /// <summary>
        /// 触发时机
        /// </summary>
        [SerializeField]
        protected string _onKey;

        /// <summary>
        /// Cached on first read, so any change to _onKey after that is not reflected in rKey.
        /// </summary>
        string[] _keyArray;


        public string[] rKey
        {
            get
            {
                if (_keyArray == null)
                {
                    // Split on single spaces; repeated spaces leave empty entries.
                    _keyArray = _onKey.Split(' ');
                }

                return _keyArray;
            }
        }
    }
}
