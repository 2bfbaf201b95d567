/*
 * Carries initialisation settings: app id and secret, server URL, debug and overseas flags, and BI
 * options. Unless set otherwise, BIEnv starts as BIEnvironment.Production and BIStatus as
 * BITrackStatus.Pause.
 */
namespace FENNERA
{
    public class SettingParam
    {
        /// <summary>
        /// 初始化app id
        /// </summary>
        public string appId;
        /// <summary>
        /// 初始化app secret
        /// </summary>
        public string appSecret;

        public string serverUrl;
        /// <summary>
        /// 是否为debug
        /// </summary>
        public bool isDebug;

        public bool isOverseas;

        /// <summary>
        /// 处理BI统计相关参数
        /// </summary>
        public BIEnvironment BIEnv = BIEnvironment.Production;

        public BITrackStatus BIStatus = BITrackStatus.Pause;
    }

}
