using System;

using UnityEngine;

namespace Network
{
    /// <summary>
    /// 所有管理类的基类
    /// </summary>
    public class IManager:MonoBehaviour
    {
        /// <summary>
        /// 获取其它管理类的方法
        /// </summary>
        public Func<string, IManager> getManagerHandler;

        /// <summary>
        /// 按名字获取管理类
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IManager GetManager(string name)
        {
            // getManagerHandler is assigned by TCPClientManager.AddManager. Before that, this call
            // throws.
            return getManagerHandler(name);
        }
    }
}
