/*
 * An editor-side asset with the same switches as DataNetConfig, but held in serialized fields so
 * they can be set in the inspector. It is loaded once through Resources.Load and cached in a
 * static field. enableOverride marks whether these values are meant to replace the runtime
 * configuration. The test flags go with their server address fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// 网络模块configEditor编辑模式上对配置的覆盖
    /// </summary>
    public class DataNetConfigEditor : ScriptableObject
    {
        private const string PATH = "DataNetConfigEditor";
        private static DataNetConfigEditor _instance;

        public static DataNetConfigEditor Instance
        {
            get
            {
                // Resources.Load only finds assets under a Resources folder, so the asset must
                // live there with this exact name.
                if (_instance == null)
                {
                    _instance = Resources.Load<DataNetConfigEditor>(PATH);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Defaults to true, so a fresh asset starts with the override turned on.
        /// </summary>
        [Header("是否启用Editor服务器大区配置覆盖")]
        public bool enableOverride = true;

        /// <summary>
        /// 服务器大区配置
        /// </summary>
        [Header("Editor服务器大区配置")]
        public List<ServerZoneInfo> serverZoneInfo = new List<ServerZoneInfo>();

        /// <summary>
        /// 编辑器内启用实名认证
        /// </summary>
        [Header("实名认证")] public bool idVerifyInEditor = false;
        public bool clearIdVerifyInEditor = false;


        [Header("测试，勾选后使用testServer地址")]
        public bool test = false;
        /// <summary>
        /// 测试服地址
        /// </summary>
        public string testServer = "http://203.0.113.10:8081/GJServer";

        [Header("测试，勾选后使用testGangServer地址")]
        public bool testGang = false;
        /// <summary>
        /// 公会测试服 
        /// </summary>
         public string testGangServer = "http://203.0.113.11:6688/GangServer";

        [Header("测试，勾选后使用clubServer地址")]
        public bool testClub = false;
        /// <summary>
        /// 俱乐部测试服
        /// </summary>
        public string testClubServer = "http://203.0.113.12:8081/ClubServer/";
        
        [Header("测试，勾选后使用聊天测试服地址")]
        public bool testChat = false;
        /// <summary>
        /// 聊天测试服
        /// </summary>
        public string testChatServer = "203.0.113.13";
        /// <summary>
        /// Used together with testChatServer, which holds a bare host with no scheme or path,
        /// unlike the other test addresses.
        /// </summary>
        public int testChatPort = 9010;

        [Header("是否跳过维护信息")]
        public bool jumpMaintainMsg = false;

        /// <summary>
        /// 为空时，按IP自动分配；指定时用指定的值
        /// </summary>
        [Header("为空时，按IP自动分配；指定时用指定的值")]
        public string serverName;


        [Header("是否显示统计信息")]
        public bool showStatistics = false;
    }
}
