/*
 * A ScriptableObject that holds the network settings, loaded once from the "DataNetConfig" asset
 * through ResLoader and cached in a static field. The server zone list is searched with the zone
 * worked out from the current version type. idVerifyUrl and logServerUrl are read from the
 * matching zone entry. The gate address set through SetNetGateUrl is kept only in memory. The test
 * and debug members are computed properties, so the asset cannot change them.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// 网络模块配置
    /// </summary>
    public class DataNetConfig : ScriptableObject
    {
        private const string PATH = "DataNetConfig";
        private static DataNetConfig _instance;
        public static DataNetConfig Instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed asset as null, so a failed or
                // unloaded asset is looked up again on the next access.
                if (_instance == null)
                {
                    _instance = ResLoader.Load<DataNetConfig>(PATH);
                }
                return _instance;
            }
        }

        /// <summary>
        /// 指定服务器地址,指定版本号为5时使用
        /// </summary>
        [NonSerialized]
        private string _specifyNetGateUrl;
        /// <summary>
        /// NonSerialized keeps this out of the asset. It is null until SetNetGateUrl stores a
        /// value, and it holds that value only for the running session.
        /// </summary>
        public string specifyNetGateUrl => _specifyNetGateUrl;

        public void SetNetGateUrl(string url)
        {
            _specifyNetGateUrl = url;
        }

        /// <summary>
        /// 服务器大区配置
        /// </summary>
        public List<ServerZoneInfo> serverZoneInfo = new List<ServerZoneInfo>();

        [Header("如果为true，则不启用，为false时会判断服务器的设置")]
        public bool banIdVerify = false;
        
        /// <summary>
        /// 编辑器内启用实名认证
        /// </summary>
        public bool idVerifyInEditor => false;
        public bool clearIdVerifyInEditor => false;

  
        
        /// <summary>
        /// These members are expression bodies, not serialized fields. As written they give false,
        /// empty strings and 0 whatever the asset holds.
        /// </summary>
        public bool test => false;
        /// <summary>
        /// 测试服地址
        /// </summary>
        public string testServer => "";

        public bool testGang => false;
        /// <summary>
        /// 公会测试服 
        /// </summary>
        public string testGangServer => "";

        public bool testClub => false;
        /// <summary>
        /// 俱乐部测试服
        /// </summary>
        public string testClubServer => "";

        public bool testChat => false;
        /// <summary>
        /// 聊天测试服
        /// </summary>
        public string testChatServer => "";
        public int testChatPort => 0;

        public bool jumpMaintainMsg => false;

        /// <summary>
        /// Serialized, so the value stored in the asset replaces 10.
        /// </summary>
        public int defaultTimeOut = 10;
        /// <summary>
        /// 为空时，按IP自动分配；指定时用指定的值
        /// </summary>
        public string serverName => "";

        public bool showStatistics => false;

        public string idVerifyUrl => rServerZoneInfo.idVerifyUrl; 
        public string logServerUrl => rServerZoneInfo.logServerUrl;
        /// <summary>
        /// List.Find returns the first entry whose type equals the current zone, or
        /// default(ServerZoneInfo) when none matches. idVerifyUrl and logServerUrl depend on that
        /// lookup.
        /// </summary>
        public ServerZoneInfo rServerZoneInfo
        {
            get
            {
                var curSeverZoneType = GetCurServerZone;
                return serverZoneInfo.Find(val => val.type == curSeverZoneType);
            }
        }

        /// <summary>
        /// 获取当前服务器大区
        /// </summary>
        public eServerZoneType GetCurServerZone
        {
            get
            {
                // BZYM, BZYM2 and YSDK_YYB map to CN1, and WanbaYYB and MB map to CN2. Normal uses
                // the last saved zone, and every other version falls through to Intl.
                switch (Vals.Inst._versionType._curVersion)
                {
                    case versionType.BZYM:
                    case versionType.BZYM2:
                    case versionType.YSDK_YYB:
                        return eServerZoneType.CN1;
                    case versionType.WanbaYYB:
                    case versionType.MB:
                        return eServerZoneType.CN2;
                    case versionType.Normal:
                        var v = JalmeDex.Game_SaveLoad.GetLastSeverZone();
                        // A saved value of 0 is treated as no saved zone, so Normal then gets
                        // Intl.
                        if (v != 0) return v;
                        return eServerZoneType.Intl;
                }
                return eServerZoneType.Intl;
            }
        }
    }
 }
