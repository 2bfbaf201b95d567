/*
 * Editor test settings kept as a ScriptableObject. They cover a simulated debug state, fake
 * channel login entries, purchase restore options, test code values, default consent flags,
 * privacy policy entries, share objects, and feature and channel switches. Instance loads the
 * asset named SGDebugConfig from a Resources folder on first use and caches it. If no such asset
 * exists, it creates an in-memory instance that carries the field defaults below.
 */
using System;
using UnityEngine;
using FENNERA;

namespace FENNERA
{
    /// <summary>
    /// One simulated channel login: the channel plus the uid, union ID, access token, email and
    /// name to report.
    /// </summary>
    [Serializable]
    public class ChannelLoginConfigItem
    {
        public AccountChannel channel;
        public string uid;
        public string unionId;
        public string accessToken;
        public string email;
        public string name;
    }


    [Serializable]
    public class SGDebugConfig : ScriptableObject
    {
        private static SGDebugConfig _instance;
        [HeaderAttribute("————————————FENNERA Editor 环境下测试配置————————————")]
        [HeaderAttribute("———Editor 下模拟状态———")]
        public DebugType type;
        
        [HeaderAttribute("———Editor 下模拟第三方渠道登录———")]
        public ChannelLoginConfigItem[] channelLoginConfig;

        [HeaderAttribute("———Editor 下内购测试——")]
        public bool IsSupportRestoreProducts;

        public PrivacyPolicyCompany PrivacyPolicyCompany;
        
        public ShareObject[] ShareObjects;

        public static SGDebugConfig Instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed asset as null, so the lookup runs
                // again in that case.
                if (_instance == null)
                {
                    string name = "SGDebugConfig"; 
                    _instance = Resources.Load(name) as SGDebugConfig;
                    if (_instance == null)
                    {
                        // This fallback is never saved as an asset, so edits to it last only for
                        // the current session.
                        _instance = ScriptableObject.CreateInstance<SGDebugConfig> ();
                        _instance.name = name;
                    }
                }
                return _instance;
            }

        }

        [HeaderAttribute("———Editor 下认证测试码———")]
        public bool useTestCodeInEditor = true;
        public string testCodeVersion = "v1";
        public string testCode = "111222333";
    
        /// <summary>
        /// Defaults to an empty array, not null.
        /// </summary>
        public string[] RestoreNonConsumeProductIds = new string[]{ };

        public SGDebugConfig()
        {
        }

        /// <summary>
        /// CmpAuthority(false) grants every consent flag by default.
        /// </summary>
        [HeaderAttribute("———Editor 下CMP配置测试———")]
        public CmpAuthority cmpAuthority = new CmpAuthority(false);

        [HeaderAttribute("———Editor 隐私政策——")]
        public bool IsSupportPrivacyPolicy = true;

        /// <summary>
        /// Parsed with LitJson each time an instance is constructed, from an inline JSON array of
        /// two entries.
        /// </summary>
        public PrivacyPolicyItem[] PrivacyPolicyItems = global::FENNERA.LitJson.JsonMapper.ToObject<PrivacyPolicyItem[]> ("[{\"title\":\"隐私政策\",\"url\":\"" + "https://privacy.studio.example"+ "\"},"+
                    "{\"title\":\"用户协议\",\"url\":\"" + "https://privacy.studio.example"+ "\"}]");

        [HeaderAttribute("———Editor 分享相关——")]
        public bool IsSupportShare = true;

        [HeaderAttribute("———Editor 功能开关——")]
        public bool IsSupportClipboard = true;
        public bool IsSupportVibrate = true;
        public bool IsSupportShortcut = true;
        public bool IsSupportSiderbar = true;
        public bool IsSupportChannelStorage = true;
        public bool IsSupportLocalNotification = true;

        [HeaderAttribute("———Editor 渠道开关——")]
        public bool IsSupportAndroidTaptap = true;

        public bool IsSupportMinigameWechat = true;
    }
}
