namespace FENNERA.Executor
{
    /// <summary>
    /// 单例执行器：一个执行器类型只有一个实例，持有注册给它的处理对象
    /// <para>The instance is the one of SGSingleton&lt;T&gt;, so Instance and
    /// SGSingleton&lt;T&gt;.Instance are the same object and Init runs once.</para>
    /// </summary>
    public abstract class SingletonExecutor<T, H> : BaseExecutor<H> where T : SingletonExecutor<T, H>, new() where H : Priority
    {
        /// <summary>
        /// instance (created on first read)
        /// </summary>
        protected static T _instance => SGSingleton<T>.Instance;

        /// <summary>
        /// singleton instance
        /// </summary>
        public static T Instance => SGSingleton<T>.Instance;

        protected SingletonExecutor()
        {
        }

        /// <summary>
        /// init
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        protected virtual void Init() { }
    }
}
