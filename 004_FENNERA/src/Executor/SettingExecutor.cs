/*
 * Holds the current SettingParam and the first-launch time, exposes them through static
 * properties, notifies listeners when InitWithParam applies different settings, and shows both
 * values in a debugger block.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Scripting;

namespace FENNERA.Executor {
    public class SettingExecutor : SGSingleton<SettingExecutor>, DebuggerListener {
        public interface Listener {
            void OnSettingDidChange(SettingParam newParam, SettingParam oldParam);
        }

        #region 初始化相关
        private ListenerExecutor<Listener> ListenerExecutor = new ListenerExecutor<Listener>();

        private SettingParam settingParam;
        private long installTime;

        [Preserve]
        protected override void Init() {
            SGLog.Info("SettingExecutor", "Init");
            
            settingParam = FENNERA_Settings.Instance.CreateSettingParam();
            // The install time is read from storage. When it is missing or not a number, the
            // current time in seconds is stored, so it is set once and kept afterwards.
            if (!long.TryParse(StorageExecutor.GetStorage("InstallTime"), out installTime)) {
                installTime = SGTools.GetTimeSeconds();
                StorageExecutor.SetStorage("InstallTime", installTime.ToString()); 
            }
            DebuggerExecutor.RegisterListener(this);
        }

        DebuggerBlock DebuggerListener.GetDebuggerBlock() {
            SGLog.Info("SettingExecutor", "GetDebuggerBlock");
            // installTime is seconds since the Unix epoch, shown in local time; for example, 3600
            // shows one hour past the epoch.
            DateTime start = new DateTime(1970, 1, 1, 0,0,0, DateTimeKind.Utc).ToLocalTime();
            string installTime = start.AddSeconds(this.installTime).ToString("yyyy-MM-dd HH:mm:ss");

            return new DebuggerBlock("Unity FENNERA 配置",
                Debugger.BuildLabel("Version").SetValue(Version),
                Debugger.BuildLabel("ServiceVersion").SetValue(ServiceVersion),
                Debugger.BuildLabel("InstallTime").SetValue(installTime),
                Debugger.BuildButton("SettingParam").SetListener(() => {
                    FENNERA.Kit.ShowInformationFlow("SettingParam",
                        SGTools.GetObjMessageList(CurrentParam), false);
                })
            );
        }
        #endregion

        #region 配置属性

        public static string Version => "2.13.1";
        public static string ServiceVersion => "v1.2.0";

        public static string AppId => Instance.settingParam.appId;
        public static string AppSecret => Instance.settingParam.appSecret;
        public static string ServerUrl => Instance.settingParam.serverUrl;
        public static bool IsDebug => Instance.settingParam.isDebug;
        public static long InstallTime => Instance.installTime;
        public static bool IsOverseas => Instance.settingParam.isOverseas;
        /// <summary>
        /// Returned through SGTools.MutableCopy, as are the params handed to listeners.
        /// </summary>
        public static SettingParam CurrentParam => SGTools.MutableCopy(Instance.settingParam);

        #endregion

        public static void RegisterListener(Listener listener) {
            Instance.ListenerExecutor.Register(listener);
        }

        public static void RemoveListener(Listener listener) {
            Instance.ListenerExecutor.UnRegister(listener);
        }

        public static SGPromise<bool> InitWithParam(SettingParam param) {
            if (param == null) {
                param = FENNERA_Settings.Instance.CreateSettingParam();
            }

            // Debug logging follows the given param even when the settings turn out to be
            // unchanged.
            SGLog.IsDebug = param.isDebug;
            SettingParam oldParam = Instance.settingParam;
            // Change is detected by comparing JSON serializations. A param equal in content to the
            // current one neither replaces it nor notifies anyone.
            if (!SGTools.ToJson(oldParam).Equals(SGTools.ToJson(param))) {
                Instance.settingParam = SGTools.MutableCopy(param);

                // Listeners are not told on the first assignment, when there was no previous
                // param.
                if (oldParam != null) {
                    Instance.ListenerExecutor.ExecuteConcurrencyAll(listener => {
                        listener.OnSettingDidChange(SGTools.MutableCopy(param), SGTools.MutableCopy(oldParam));
                    });
                }
            }

            // Resolves true in every case.
            return SGPromise.Resolve(true);
        }
    }
}
