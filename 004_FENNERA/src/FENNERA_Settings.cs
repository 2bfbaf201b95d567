/*
 * ScriptableObject holding the SDK's app credentials, debug flag, region, custom server and BI
 * options, editable in the Inspector. ServerUrl and BIServerUrl derive request addresses from the
 * flags. CreateSettingParam copies the values into a SettingParam. Instance lazily loads the asset
 * from Resources or builds an in-memory default.
 */
using UnityEngine;

namespace FENNERA
{
    [System.Serializable]
    public class FENNERA_Settings : ScriptableObject
    {
        [HideInInspector] public string SDKGoName = "FENNERA_Object";
        
        [Header("——————基础配置——————")]
        public string AppId = "";

        public string AppSecret = "";

        public bool IsDebug = true;

        [Header("【提示：需要区分国内还是海外】")]
        public bool IsOverseas = true;

        [Header("【提示：是否使用自定义服务地址】")]
        [SerializeField] public bool UseCustomeServer = false;

        [SerializeField] public string CustomeServer = "http://platform-api.sandbox.example";

        [Header("——————BI统计——————")]
        [Header("【提示：在Editor环境下只上报到 Sandbox 环境】")]
        public BIEnvironment BIEnv = BIEnvironment.Production;

        public BITrackStatus BIStatus = BITrackStatus.Pause;

        [Header("【提示：使用自定义服务地址时BI上报地址，为空则同自定义服务地址】")]
        [SerializeField] public string CustomeBIServer = "";

        /// <summary>
        /// With UseCustomeServer on, BI logs go to CustomeBIServer (or CustomeServer when that is
        /// empty); otherwise the BI consumer picks its own address by environment.
        /// </summary>
        [HideInInspector]
        public string BIServerUrl
        {
            get
            {
                if (!UseCustomeServer) return null;
                return string.IsNullOrEmpty(CustomeBIServer) ? CustomeServer : CustomeBIServer;
            }
        }

        [HideInInspector]
        public string ServerUrl{
            get {
                // A custom server takes precedence over the region; only without it does
                // IsOverseas choose between the two built-in hosts.
                if (UseCustomeServer) return CustomeServer;
                if (!IsOverseas)
                {
                    return "https://pt-api-cn.callalor.com";
                }
                else
                {
                    return "https://pt-api-us.callalor.net";
                }
            }
        }

        public SettingParam CreateSettingParam()
        {
            // Values are copied at call time, so later edits to this object are not reflected; the
            // BI server address is not part of the snapshot.
            return new SettingParam()
            {
                appId = AppId,
                appSecret = AppSecret,
                serverUrl = ServerUrl,
                isDebug = IsDebug,
                isOverseas = IsOverseas,
                BIEnv = BIEnv,
                BIStatus = BIStatus
            };
        }

        private static FENNERA_Settings instance = null;

        private const string SettingsAssetName = "FENNERA_Settings";

        public static FENNERA_Settings Instance
        {
            get
            {
                // The loaded or created instance is cached in the static field, so Resources.Load
                // runs only until an instance exists.
                if (instance == null) {
                    // Resources.Load looks for an asset with this name inside a Resources folder;
                    // the as cast yields null if that asset is some other type.
                    instance = Resources.Load(SettingsAssetName) as FENNERA_Settings;
                    if (instance == null)
                    {
                        Debug.Log("[FENNERA] Cannot find integration settings, creating default settings");
                        // The fallback exists only in memory and carries the field defaults, e.g.
                        // an empty AppId and IsDebug true.
                        instance = CreateInstance<FENNERA_Settings>();
                        instance.name = SettingsAssetName;
                    }
                }
                return instance;
            }
        }
    }
}
