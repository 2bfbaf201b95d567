/*
 * Sends statistics events to handles through the base class's ExecuteConcurrencyAll. Init starts
 * the FPS events singleton, subscribes HandleLog to Unity's logMessageReceived and registers this
 * object as an account listener, so log reports and role reports start without further calls.
 * Warnings, errors and exceptions become one-line Event_Log reports, capped in count and in
 * length. Account changes that carry role info become role events.
 */
using FENNERA.Kit;
using UnityEngine;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    /// <summary>
    /// Plain data for one role report; OnAccountDidChange builds it and passes it to Event_Role.
    /// </summary>
    public class Event_Role_param
    {
        public RoleEventType roleEventType;
        public string shimmerId;
        public string roleID;
        public string roleName;
        public string roleLevel;
        public string serverID;
        public string serverName;
    }

    public class StatistExecutor : SingletonExecutor<StatistExecutor, StatistExecutor.Handle>, AccountExecutor.Listener, Priority
    {
        #region CallBack_Regsiter

        /// <summary>
        /// Reads the static _instance field and the Instance property and discards both, so any
        /// effect comes from those accessors.
        /// </summary>
        public static void StartWork()
        {
            var t1 = SingletonExecutor<StatistExecutor,StatistExecutor.Handle>._instance;
            var t2 = Instance;
        }
        public static void RegisterHandle(StatistExecutor.Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(StatistExecutor.Handle handle)
        {
            Instance.UnRegister(handle);
        }

        #endregion

        #region Priority

        public string ModuleName => "StatistExecutor";
        public int Priority => 1;

        #endregion

        #region Init

        /// <summary>
        /// Preserve keeps Unity's code stripping from removing this override.
        /// </summary>
        [Preserve]
        protected override void Init()
        {
            SGDDOLSingleton<SG_FpsEvents>.Instance.StartWork();
            Application.logMessageReceived += HandleLog;
            AccountExecutor.RegisterListener(this);
        }

        /// <summary>
        /// Counts reported log entries and is never reset, so once it reaches MaxErrorCount this
        /// instance reports no more logs.
        /// </summary>
        private int _errorCount = 0;
        public int  MaxErrorCount = 10;
        private void HandleLog(string logString, string stackTrace, LogType type)
        {
            // Stays 0 for any LogType not listed, which fails the level check below.
            var level = 0;

            switch (type)
            {
                case LogType.Log:
                    level = 1;
                    break;
                case LogType.Assert:
                    level = 2;
                    break;
                case LogType.Warning:
                    level = 3;
                    break;
                case LogType.Error:
                    level = 4;
                    break;
                case LogType.Exception:
                    level = 5;
                    break;
                default:
                    break;
            }

            // Only Warning (3), Error (4) and Exception (5) pass; with MaxErrorCount at 10, the
            // eleventh qualifying message is dropped.
            if (_errorCount < MaxErrorCount && level > 2)
            {
                _errorCount += 1;
                // A null trace becomes empty so the Replace calls below don't throw.
                if (string.IsNullOrEmpty(stackTrace))
                {
                    stackTrace = "";
                }
                   
                // Double quotes become single quotes and line breaks become spaces, which gives a
                // one-line message.
                var lstr = logString.Replace('"', '\'').Replace('\n', ' ').Replace('\r', ' ');
                var sstr = stackTrace.Replace('"', '\'').Replace('\n', ' ').Replace('\r', ' ');
                
                var info = lstr + " " + sstr;
                // Example: a 9000-character message is cut to its first 8191 characters.
                if (info.Length > 8192)
                {
                    info = info.Substring(0, 8191);
                }
                
                Event_Log(level, info);
            }
        }

        public void OnAccountDidChange(AccountInfo newInfo, AccountInfo oldInfo)
        {
            // Nothing is reported when the new account is null or has no role info.
            if (newInfo?.roleInfo == null)
            {
                return;
            }

            var evt = new Event_Role_param();
            evt.roleEventType = RoleEventType.ROLE_Select;

            evt.shimmerId = newInfo.accountId;
            evt.roleID = newInfo.roleInfo.roleId;
            evt.roleName = "";
            evt.roleLevel = "";

            // serverName carries gateway_url; both fields fall back to empty strings when null.
            evt.serverID = newInfo.roleInfo.server_id ?? "";
            evt.serverName = newInfo.roleInfo.gateway_url ?? "";

            // For a new role, a ROLE_Create report built from MutableCopy of evt is sent before
            // the ROLE_Select report.
            if (newInfo.roleInfo.isNew)
            {
                var newRole = evt.MutableCopy();
                newRole.roleEventType = RoleEventType.ROLE_Create;
                Event_Role(newRole);
            }

            Event_Role(evt);
        }

        #endregion

        #region Event 事件

        public interface Handle : Priority
        {
            /**
         * 广告相关的所有事件
         *
         * @param evt 广告事件信息
         */
            void Event_AD(Event_AD evt);
            
            /**
             * 自定义日志上报事件
             * @param level 日志级别
             * @param message 日志信息
             */
            void Event_Log(int level, string message);
            
            /**
             * 用户与角色信息上报
             * @param evt 角色事件信息
             */
            void Event_Role(Event_Role_param evt);
        }

        // 角色游戏信息上报
        private void Event_Role(Event_Role_param evt)
        {
            ExecuteConcurrencyAll(handle => { handle.Event_Role(evt); });
        }


        public static void Event_AD(Event_AD evt)
        {
            Instance.ExecuteConcurrencyAll(handle => { handle.Event_AD(evt); });
        }

        public static void Event_Log(int level, string message)
        {
            Instance.ExecuteConcurrencyAll(handle => { handle.Event_Log(level, message); });
        }

        #endregion
    }
}
