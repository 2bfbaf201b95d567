using FENNERA.Executor;

namespace FENNERA
{
    /// <summary>
    /// Thin facade over SessionExecutor; results are delivered through the Complete call with its
    /// second argument set to true.
    /// </summary>
    public static class Session
    {
        /// <summary>
        /// 是否支持session功能
        /// </summary>
        public static bool IsSupport => SessionExecutor.IsSupport;

        /// <summary>
        /// 检查Session是否已过期
        /// </summary>
        /// <param name="action">检查结果 true为session未过期</param>
        /// <exception cref="SGException">登录未登录 | 当前渠道不支持此功能</exception>
        public static void CheckSession(Callback<bool> action)=>SessionExecutor.CheckSession().Complete(action,true);

        /// <summary>
        /// 解密账号敏感数据
        /// </summary>
        /// <param name="data">敏感数据</param>
        /// <param name="iv">向量偏移；32个字符串增加打乱难度</param>
        /// <param name="action">然后解密或者获取失败信息</param>
        /// <exception cref="SGException">登录未登录 | 传入参数为空 | 当前渠道不支持此功能</exception>
        public static void DataDecryption(string data, string iv, Callback<string> action)=>SessionExecutor.DataDecryption(data,iv).Complete(action,true);
    }
}
