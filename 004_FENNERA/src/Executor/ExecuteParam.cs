/*
 * Gives executor participants a module name and a priority, both fixed at construction; the
 * defaults are no name and priority 1.
 */
namespace FENNERA.Executor
{
    /// <summary>
    /// 执行参数：带模块名称和优先级的执行对象
    /// </summary>
    public class ExecuteParam : Priority
    {
        private readonly string moduleName;
        private readonly int priority;

        /// <summary>
        /// 处理器名称(默认为类型名)
        /// </summary>
        public string ModuleName => moduleName ?? GetType().Name;

        /// <summary>
        /// 优先级(0或负数代表禁止执行)
        /// </summary>
        public int Priority => priority;

        public ExecuteParam(string moduleName = null, int priority = 1)
        {
            this.moduleName = moduleName;
            this.priority = priority;
        }
    }
}
