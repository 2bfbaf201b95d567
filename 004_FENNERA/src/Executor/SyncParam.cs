/*
 * Carries the options for one run of a synchronous executor: which module or which handlers to
 * use, when to stop, the per-handler delegate and a default result. It works as a fluent builder.
 * Each public constructor sets one option, the setters return the same instance for chaining, and
 * Copy produces a separate instance holding equal values.
 */
namespace FENNERA.Executor
{
    /// <summary>
    /// 同步执行器参数
    /// </summary>
    public sealed class SyncParam<T, R>
    {
        /// <summary>
        /// 以限定的处理器执行,返回值为它的处理结果
        /// </summary>
        public delegate R Handle(T item, R result);
        /// <summary>
        /// 模块名称(限定的处理器)
        /// </summary>
        public string ModuleName { get; private set; }
        /// <summary>
        /// 有的处理器(默认为全部处理)
        /// <para>设置模块名称后无效</para>
        /// </summary>
        public ExecuteType ExecuteType { get; private set; }
        /// <summary>
        /// 结束类型(默认为成功中的一个)
        /// </summary>
        public EndType EndType { get; private set; }
        /// <summary>
        /// 执行处理
        /// </summary>
        public Handle ExeHandle { get; private set; }
        /// <summary>
        /// 默认值
        /// </summary>
        public R DefaultValue { get; private set; }

        private SyncParam()
        {
        }

        /// <summary>
        /// Only ModuleName is set here; the other options keep their type defaults until a setter
        /// changes them.
        /// </summary>
        public SyncParam(string moduleName)
        {
            this.ModuleName = moduleName;
        }

        public SyncParam(ExecuteType exeType)
        {
            this.ExecuteType = exeType;
        }

        public SyncParam(EndType endType)
        {
            this.EndType = endType;
        }

        /// <summary>
        /// Changes and returns this same instance, so a chain such as new SyncParam&lt;T,
        /// R&gt;(endType).SetHandle(h).SetDefaultValue(v) builds one object.
        /// </summary>
        public SyncParam<T, R> SetModuleName(string moduleName)
        {
            this.ModuleName = moduleName;
            return this;
        }

        public SyncParam<T, R> SetExecuteType(ExecuteType exeType)
        {
            this.ExecuteType = exeType;
            return this;
        }

        public SyncParam<T, R> SetEndType(EndType endType)
        {
            this.EndType = endType;
            return this;
        }

        public SyncParam<T, R> SetHandle(Handle handle)
        {
            this.ExeHandle = handle;
            return this;
        }

        public SyncParam<T, R> SetDefaultValue(R value)
        {
            this.DefaultValue = value;
            return this;
        }

        /// <summary>
        /// Executors run on a copy, so the caller's parameter keeps its own values.
        /// </summary>
        public SyncParam<T, R> Copy()
        {
            // The copy is shallow: ExeHandle refers to the same delegate, and DefaultValue holds
            // the same reference when R is a reference type.
            return new SyncParam<T, R>(this.ModuleName)
            {
                ExecuteType = this.ExecuteType,
                EndType = this.EndType,
                DefaultValue = this.DefaultValue,
                ExeHandle = this.ExeHandle,
            };
        }
    }
}
