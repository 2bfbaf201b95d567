/*
 * Holds the options for one asynchronous run over registered handlers. These cover which handlers
 * to use, when the run ends, the work done per handler, the starting result, and the IsMain flag
 * passed on to promise chaining. Setters change this instance and return it for chaining. Copy
 * gives BaseExecutor a separate instance that it can change during a run.
 */
namespace FENNERA.Executor
{
    /// <summary>
    /// 异步执行器参数
    /// </summary>
    public sealed class AsyncParam<T, R>
    {
        /// <summary>
        /// 以限定的处理器执行,返回值为它的翻译内容
        /// </summary>
        public delegate SGPromise<R> Handle(T item, R result);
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
        /// <summary>
        /// 是否是主线程执行的处理
        /// </summary>
        public bool IsMain { get; private set; }
        private AsyncParam()
        {
        }
        /// <summary>
        /// Fields not set by a constructor keep their type defaults, so ExeHandle is null until
        /// SetHandle, and a run without it just resolves the default value.
        /// </summary>
        public AsyncParam(string moduleName)
        {
            this.ModuleName = moduleName;
        }

        public AsyncParam(ExecuteType exeType)
        {
            this.ExecuteType = exeType;
        }

        public AsyncParam(EndType endType)
        {
            this.EndType = endType;
        }

        public AsyncParam<T, R> SetModuleName(string moduleName)
        {
            this.ModuleName = moduleName;
            return this;
        }

        public AsyncParam<T, R> SetExecuteType(ExecuteType exeType)
        {
            this.ExecuteType = exeType;
            return this;
        }

        public AsyncParam<T, R> SetEndType(EndType endType)
        {
            this.EndType = endType;
            return this;
        }

        /// <summary>
        /// isMain defaults to true and is passed to each promise Then that invokes the handler.
        /// </summary>
        public AsyncParam<T, R> SetHandle(Handle handle,bool isMain=true)
        {
            this.ExeHandle = handle;
            this.IsMain = isMain;
            return this;
        }

        /// <summary>
        /// BaseExecutor also calls this during a sequential run to feed each successful result to
        /// the next handler, which is why runs work on a copy.
        /// </summary>
        public AsyncParam<T, R> SetDefaultValue(R value)
        {
            this.DefaultValue = value;
            return this;
        }

        public AsyncParam<T, R> Copy()
        {
            // The copy shares the handler delegate and the default value itself; for a reference
            // type R both instances then point to the same object.
            return new AsyncParam<T, R>(this.ModuleName)
            {
                ExecuteType = this.ExecuteType,
                EndType = this.EndType,
                DefaultValue = this.DefaultValue,
                ExeHandle = this.ExeHandle,
                IsMain= this.IsMain,
            };
        }
    }
}
