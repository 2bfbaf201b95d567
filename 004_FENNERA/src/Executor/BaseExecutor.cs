/*
 * Keeps an ordered registry of handlers and runs work over them, either by picking one handler or
 * by running many in a chosen order. Entries with priority zero or below stay registered but are
 * skipped by every lookup and run. GetItem picks one handler by module name or by ExecuteType.
 * ExecuteSync and ExecuteAsync build a filtered, ordered list with TrimExecuteItems and apply the
 * param's handler to it until the EndType rule ends the run. Asynchronous runs either start every
 * handler at once or chain them one after another, feeding each successful result to the next,
 * while ExecutorErr collects the failures.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace FENNERA.Executor
{
    /// <summary>
    /// 优先执行器接口
    /// </summary>
    public interface Priority
    {
        /// <summary>
        /// 处理器名称
        /// </summary>
        string ModuleName { get; }
        /// <summary>
        /// 优先级（可以为正负数，优先级为0或负数代表禁止执行）
        /// </summary>
        int Priority { get; }
    }

    /// <summary>
    /// 执行器
    /// </summary>
    public class BaseExecutor<T> where T : Priority
    {
        /// <summary>
        /// 处理器集合
        /// </summary>
        private readonly List<T> executorList = new List<T>();
        /// <summary>
        /// 获取执行器
        /// </summary>
        /// <returns></returns>
        private T GetExecuteItems(ExecuteType executeEnum)
        {
            //注册顺序
            if (executeEnum == ExecuteType.RegisterSequence ||
                executeEnum == ExecuteType.Concurrency)
            {
                // Registration order: the first enabled entry wins, and Concurrency picks the same
                // entry.
                for (int i = 0; i < executorList.Count; i++)
                {
                    var item = executorList[i];
                    if (item.Priority <= 0) continue;
                    return item;
                }
            }
            //注册倒序
            else if (executeEnum == ExecuteType.RegisterFlashback)
            {
                // Reverse registration order: the most recently registered enabled entry wins.
                for (int i = executorList.Count - 1; i >= 0; i--)
                {
                    var item = executorList[i];
                    if (item.Priority <= 0) continue;
                    return item;
                }
            }
            // Returned when no enabled entry exists or the type matches no branch; for a class or
            // interface T this is null.
            T r = default(T);
            //随机执行
            if (executeEnum == ExecuteType.Random)
            {
                // fs marks whether the first enabled entry has been taken; num counts the enabled
                // entries seen so far.
                bool fs = false;
                int num = 0;
                for (int i = 0; i < executorList.Count; i++)
                {
                    var item = executorList[i];
                    if (item.Priority <= 0) continue;
                    if (!fs)
                    {
                        fs = true;
                        num++;
                        r = item;
                        continue;
                    }
                    // Reservoir sampling: the k-th enabled item replaces the pick with probability
                    // 1/k, as GetRandomInt's upper bound is inclusive. E.g. three items give each
                    // 1/3.
                    num++;
                    if (SGTools.GetRandomInt(1, num) == 1)
                    {
                        r = item;
                    }
                }
            }
            //由大到小
            else if (executeEnum == ExecuteType.ChainFlashback)
            {
                // Highest priority wins. Starting num at 0 skips entries with priority zero or
                // below, and the strict greater-than test keeps the earliest of equal priorities;
                // for example, priorities 3, 5, 5 select the entry at index 1.
                int num = 0;
                for (int i = 0; i < executorList.Count; i++)
                {
                    var item = executorList[i];
                    int priority = item.Priority;
                    if (priority <= num) continue;
                    r = item;
                    num = priority;
                }
            }
            //由小到大
            else if (executeEnum == ExecuteType.ChainSequence)
            {
                // Lowest positive priority wins, earliest among ties; for example, priorities 4,
                // -1, 2, 2 select the entry at index 2.
                int num = int.MaxValue;
                for (int i = 0; i < executorList.Count; i++)
                {
                    var item = executorList[i];
                    int priority = item.Priority;
                    if (priority <= 0) continue;
                    if (priority >= num) continue;
                    r = item;
                    num = priority;
                }
            }
            return r;
        }
        /// <summary>
        /// 执行器排序
        /// </summary>
        /// <returns></returns>
        private List<T> TrimExecuteItems(ExecuteType executeEnum)
        {
            // Builds a new list, so removals during a run do not touch the registry; entries with
            // priority zero or below are dropped here.
            List<T> items = (from item in executorList
                             where item.Priority > 0
                             select item).ToList();
            // RegisterSequence and Concurrency match no case and keep registration order.
            switch (executeEnum)
            {
                //注册倒序
                case ExecuteType.RegisterFlashback:
                    items.Reverse();
                    break;
                //随机执行
                case ExecuteType.Random:
                    SGTools.ShuffleList(items);
                    break;
                //由大到小
                case ExecuteType.ChainFlashback:
                    // List.Sort is not stable, so entries with equal priority may not keep their
                    // registration order in either chained order.
                    items.Sort((x, y) => y.Priority.CompareTo(x.Priority));
                    break;
                //由小到大
                case ExecuteType.ChainSequence:
                    items.Sort((x, y) => x.Priority.CompareTo(y.Priority));
                    break;
            }
            return items;
        }

        /// <summary>
        /// 同步执行处理
        /// </summary>
        /// <typeparam name="R"></typeparam>
        /// <param name="items"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        /// <exception cref="SGException"></exception>
        private R ExecuteSyncHanle<R>(List<T> items, SyncParam<T, R> param)
        {
            R defaultValue = param.DefaultValue;
            EndType endType = param.EndType;
            // Without a handler delegate nothing runs and the default value is returned, even when
            // the list is empty.
            SyncParam<T, R>.Handle handle = param.ExeHandle;
            //限定了返回值
            if (handle == null) return defaultValue;
            // An empty list is normal for All and AllSuccess, which return the default; every
            // other end type treats it as an error.
            if (items.Count == 0)
            {
                if (endType == EndType.All ||
                    endType == EndType.AllSuccess)
                    return defaultValue;
                throw new SGException("no executable objects");
            }
            R result = defaultValue;
            // result carries the value from one handler to the next: each handler receives the
            // previous handler's return value, and the first receives the default.
            for (int i = 0; i < items.Count; i++)
            {
                try
                {
                    var item = items[i];
                    result = handle(item, result);
                    // One and SuccessAnyOne stop at the first handler that returns without
                    // throwing.
                    switch (endType)
                    {
                        case EndType.One:
                        case EndType.SuccessAnyOne:
                            return result;
                    }
                }
                catch (Exception e)
                {
                    // One, AllSuccess and All end the run by wrapping the exception, so with All
                    // and handlers A, B, C where B throws, C never runs. FailAnyOne returns the
                    // result reached so far. SuccessAnyOne moves on to the next handler while
                    // result keeps its last good value.
                    switch (endType)
                    {
                        case EndType.One:
                        case EndType.AllSuccess:
                        case EndType.All:
                            throw new SGException(e);
                    }
                    if (endType == EndType.FailAnyOne)
                        return result;
                }
            }
            // Reached after every handler ran: All and AllSuccess with no errors, FailAnyOne with
            // no failure, or SuccessAnyOne when every handler threw, which returns the default.
            return result;
        }

        /// <summary>
        /// 异步执行处理
        /// </summary>
        /// <typeparam name="R"></typeparam>
        /// <param name="items"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private SGPromise<R> ExecuteAsyncHanle<R>(List<T> items, AsyncParam<T, R> param)
        {
            R defaultValue = param.DefaultValue;
            ExecuteType ExeType = param.ExecuteType;
            EndType endType = param.EndType;
            AsyncParam<T, R>.Handle handle = param.ExeHandle;
            //限定了返回值
            if (handle == null) return SGPromise<R>.Resolve(defaultValue);
            // Same empty-list rule as the synchronous path, but the error comes back as a rejected
            // promise.
            if (items.Count == 0)
            {
                if (endType == EndType.All ||
                   endType == EndType.AllSuccess)
                    return SGPromise<R>.Resolve(defaultValue);
                return SGPromise<R>.Reject(new SGException("no executable objects"));
            }
            //错误统计
            ExecutorErr errStack = new ExecutorErr();
            // Concurrency starts every handler with the default value, so results are not chained.
            // Each completion removes its item from the list, and a count of zero marks the last
            // completion.
            if (ExeType == ExecuteType.Concurrency)
            {
                SGPromise<R> promise = new SGPromise<R>();
                foreach (var item in items)
                {
                    // Starting from a resolved promise runs the handler through Then with the
                    // IsMain flag instead of calling it directly.
                    SGPromise<bool>.Resolve(true).Then((value) =>
                    {
                        return handle(item, defaultValue);
                    },param.IsMain).WhenComplete((result, ex) =>
                    {
                        if(ex!=null) errStack.AddException(ex);
                        items.Remove(item);
                        switch (endType)
                        {
                            //任意执行一次，并返回它的结果
                            case EndType.One:
                                // The first completion decides the outcome, whether it succeeded
                                // or failed.
                                if (ex != null) promise.reject(ex);
                                else promise.resolve(result);
                                break;
                            //执行成功并返回它的结果
                            case EndType.SuccessAnyOne:
                                // The first success resolves; a failure rejects only when it is
                                // the last to finish, carrying all collected errors.
                                if (ex == null) promise.resolve(result);
                                else if (items.Count == 0) promise.reject(new SGException(errStack.Stack()));
                                break;
                            //任意执行一个失败并返回它
                            case EndType.FailAnyOne:
                                // The first failure rejects; if every handler succeeds the run
                                // rejects with a message saying all succeeded.
                                if (ex != null) promise.reject(ex);
                                else if (items.Count == 0) promise.reject(new SGException("全部执行成功"));
                                break;
                            //全部成功则返回,抛出第一个异常
                            case EndType.AllSuccess:
                                // A failure rejects the run; when the last handler finishes the
                                // default value is resolved, and individual handler results are
                                // not returned.
                                if (ex != null) promise.reject(ex);
                                if (items.Count == 0) promise.resolve(defaultValue);
                                break;
                            //所有结果，抛出  所有异常
                            case EndType.All:
                                // Waits for every handler, then rejects with all collected errors
                                // or resolves the default value.
                                if (items.Count == 0)
                                {
                                    if (errStack.Count > 0)
                                        promise.reject(new SGException(errStack.Stack()));
                                    else
                                        promise.resolve(defaultValue);
                                }
                                break;
                        }
                    }, true);
                }
                return promise;
            }
            // Every other execute type runs the already ordered items one at a time.
            return ExecuteAsyncItems(items, param, errStack);
        }

        /// <summary>
        /// 异步执行处理
        /// </summary>
        /// <typeparam name="R"></typeparam>
        /// <param name="items"></param>
        /// <param name="param"></param>
        private SGPromise<R> ExecuteAsyncItems<R>(List<T> items, AsyncParam<T, R> param, ExecutorErr errStack)
        {
            R defaultValue = param.DefaultValue;
            EndType endType = param.EndType;
            AsyncParam<T, R>.Handle handle = param.ExeHandle;
            SGPromise<R> promise = new SGPromise<R>();
            // Takes the head of the list, which shrinks by one per step; callers reach this only
            // with at least one item, and an empty list after a step means the run is over.
            T item = items[0];
            items.RemoveAt(0);
            SGPromise<T>.Resolve(item).Then((item) =>
            {
                // defaultValue was read from param when this step began, so it holds the previous
                // successful result or the original default.
                return handle(item, defaultValue);
            },param.IsMain).WhenComplete((result, ex) =>
            {
                if (ex != null)
                {
                    errStack.AddException(ex);
                    // On failure, FailAnyOne resolves with the current default, which is the last
                    // successful result, and One and AllSuccess reject with this error.
                    // SuccessAnyOne and All record the error and continue, rejecting with all
                    // collected errors if the last item fails.
                    switch (endType)
                    {
                        case EndType.FailAnyOne:
                            promise.resolve(defaultValue);
                            break;
                        case EndType.One:
                        case EndType.AllSuccess:
                            promise.reject(ex);
                            break;
                        default:
                            // The recursive call's outcome is copied into this step's promise, so
                            // the promise from the first step settles with the outcome of the
                            // whole chain.
                            if (items.Count == 0)
                                promise.reject(new SGException(errStack.Stack()));
                            else
                                ExecuteAsyncItems(items, param, errStack).WhenComplete((result) => promise.resolve(result), (e) => promise.reject(e),true);
                            break;
                    }
                }
                else
                {
                    // 使用了返回值,以后的方法返回最后一个方法的结果
                    param.SetDefaultValue(result);
                    // Example with All and handlers A, B, C: A returns 1, so B is called with 1; B
                    // returns 2, so C is called with 2, and C's result resolves the run unless an
                    // earlier step failed.
                    switch (endType)
                    {
                        case EndType.One:
                        case EndType.SuccessAnyOne:
                            promise.resolve(result);
                            break;
                        default:
                            if (items.Count == 0)
                            {
                                // FailAnyOne with no failure at all rejects with a message saying
                                // all succeeded.
                                if (endType == EndType.FailAnyOne)
                                {
                                    promise.reject(new SGException("全部执行成功"));
                                }
                                else
                                {
                                    // Only All can arrive here with collected errors, since
                                    // AllSuccess rejects at its first failure; the run then
                                    // rejects even though the last handler succeeded.
                                    if (errStack.Count > 0)
                                        promise.reject(new SGException(errStack.Stack())); 
                                    else
                                        promise.resolve(result);
                                }
                            }
                            else 
                                ExecuteAsyncItems(items, param, errStack).WhenComplete((result) => promise.resolve(result),(e)=>promise.reject(e),true);
                            break;
                    }
                }
            },true);
            // Returned before the step completes and settled later from the WhenComplete callback.
            return promise;
        }

        /// <summary>
        /// 是否有注册的处理执行器
        /// </summary>
        public bool IsEffective
        {
            // True when at least one registered entry has positive priority.
            get
            {
                foreach (var item in executorList)
                {
                    if (item.Priority <= 0) continue;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 是否已经注册
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool IsRegister(T item)
        {
            return executorList.Contains(item);
        }

        /// <summary>
        /// 执行器注册
        /// </summary>
        /// <param name="item"></param>
        public void Register(T item)
        {
            // Duplicates are ignored, so each entry appears once and keeps its first registration
            // position.
            if (IsRegister(item)) return;
            executorList.Add(item);
        }
        /// <summary>
        /// 执行器反注册
        /// </summary>
        /// <param name="item"></param>
        public void UnRegister(T item)
        {
            if (IsRegister(item))
                executorList.Remove(item);
        }

        /// <summary>
        /// 执行器反注册(带过滤器)
        /// </summary>
        /// <param name="func">true表示已过滤</param>
        public void UnRegister(Func<T, bool> func)
        {
            // Iterates over a snapshot, since UnRegister removes from executorList during the
            // loop.
            foreach (var item in new List<T>(executorList))
            {
                if (!func(item)) continue;
                UnRegister(item);
            }
        }

        /// <summary>
        /// 反注册所有执行器
        /// </summary>
        public void Clear()
        {
            executorList.Clear();
        }

        /// <summary>
        /// 获取执行器中的新对象
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public T GetItem(GetItemParam param)
        {
            // A non-empty module name takes precedence over ExecuteType.
            var moduleName = param.ModuleName;
            if (!string.IsNullOrEmpty(moduleName))
            {
                foreach (var item in executorList)
                {
                    // Matching is exact and case-sensitive; an entry with the name but priority
                    // zero or below is passed over for a later enabled entry with the same name.
                    if (!item.ModuleName.Equals(moduleName)) continue;
                    if (item.Priority <= 0) continue;
                    return item;
                }
                // No fallback to ExecuteType: when no enabled entry has the name, the default is
                // returned.
                return default;
            }
            return GetExecuteItems(param.ExecuteType);
        }

        /// <summary>
        /// 获取执行器中的新对象
        /// </summary>
        /// <returns></returns>
        public SGPromise<T> GetItemAsync(GetItemParam param)
        {
            var item = GetItem(param);
            // A missing handler becomes a rejected promise instead of a null value.
            if (item is null)
                return SGPromise<T>.Reject(new SGException("no executable objects"));
            else
                return SGPromise<T>.Resolve(item);
        }

        /// <summary>
        /// 同步执行
        /// </summary>
        /// <typeparam name="R"></typeparam>
        /// <param name="param"></param>
        /// <returns></returns>
        public R ExecuteSync<R>(SyncParam<T, R> param)
        {
            param = param.Copy();
            List<T> handles = new List<T>();
            //有限定子项处理
            if (!string.IsNullOrEmpty(param.ModuleName))
            {
                // With a module name at most one handler runs; when none matches, the empty list
                // follows the end type's empty-list rule.
                var executor = GetItem(new GetItemParam(param.ModuleName));
                if (executor is not null)
                    handles.Add(executor);
            }
            else
            {
                handles = TrimExecuteItems(param.ExecuteType);
            }
            return ExecuteSyncHanle(handles, param);
        }

        /// <summary>
        /// 同步执行
        /// </summary>
        /// <typeparam name="R"></typeparam>
        /// <param name="param"></param>
        /// <returns></returns>
        public R ExecuteSync<R>(SyncParam<T, R> param,R def)
        {
            // Only SGException is caught, which covers the errors the run itself raises; any other
            // exception type still propagates.
            R res = def;
            try
            {
                res = ExecuteSync(param);
            }
            catch (SGException)
            {
                res = def;
            }
            return res;
        }

        /// <summary>
        /// 异步执行
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public SGPromise<R> ExecuteAsync<R>(AsyncParam<T, R> param)
        {
            // Runs on a copy because sequential steps call SetDefaultValue; the caller's param
            // keeps its original default.
            param = param.Copy();
            List<T> items = new List<T>();
            //有限定子项处理
            if (!string.IsNullOrEmpty(param.ModuleName))
            {
                var executor = GetItem(new GetItemParam(param.ModuleName));
                if (executor != null)
                    items.Add(executor);
            }
            else
            {
                items = TrimExecuteItems(param.ExecuteType);
            }
            // Items are chosen when ExecuteAsync is called, but the run starts inside Then on a
            // resolved promise.
            return SGPromise<bool>.Resolve(true).Then((result) =>
            {
                return ExecuteAsyncHanle(items, param);
            },true);
        }

        /// <summary>
        /// 并发执行全部
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public SGPromise<bool> ExecuteConcurrencyAll(Action<T> handle)
        {
            // Concurrency with EndType.All gives the action to every enabled handler; the promise
            // settles once all have finished and rejects if any failed.
            var param = new AsyncParam<T, bool>(ExecuteType.Concurrency);
            param.SetEndType(EndType.All).SetHandle((item,result) => {
                handle(item);
                return SGPromise<bool>.Resolve(true);
            },true);
            return ExecuteAsync(param);
        }

        /// <summary>
        /// 执行器顺序执行全部
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public void SyncExecuteAll(Action<T> handle, ExecuteType executeType = ExecuteType.ChainFlashback)
        {
            // Runs on the calling thread in the given order, highest priority first by default.
            // Each failure is logged with the handler's name and stack trace, does not stop the
            // remaining handlers, and is not returned.
            var items = TrimExecuteItems(executeType);
            foreach (var item in items)
            {
                try
                {
                    handle(item);
                }
                catch (Exception e)
                {
                    SGLog.Error("BaseExecutor.SyncExecuteAll item", item.ModuleName);
                    SGLog.Error("BaseExecutor.SyncExecuteAll err", e.StackTrace);
                }
            }
        }

        /// <summary>
        /// 获取所有注册的模块名称
        /// </summary>
        /// <returns></returns>
        public string[] GetAllRegisterModuleName()
        {
            // EndType.All visits every enabled handler in registration order, and each one appends
            // its ModuleName to the running list.
            var param = new SyncParam<T, List<string>>(EndType.All);
            param.SetDefaultValue(new List<string>()).SetHandle((item, result) => {
                result.Add(item.ModuleName);
                return result;
            });
            ExecuteSync(param);
            // Reads the names from the list set as the default value above.
            return param.DefaultValue.ToArray();
        }
    }

    /// <summary>
    /// 执行器异常
    /// </summary>
    internal sealed class ExecutorErr
    {
        /// <summary>
        /// 异常堆栈
        /// </summary>
        private List<SGException> ErrStack = new List<SGException>();
        /// <summary>
        /// 异常数量
        /// </summary>
        public int Count
        {
            get
            {
                return ErrStack.Count;
            }
        }
        /// <summary>
        /// 添加异常
        /// </summary>
        /// <param name="e"></param>
        public void AddException(SGException e)
        {
            ErrStack.Add(e);
        }
        /// <summary>
        /// 异常堆栈
        /// </summary>
        public string Stack()
        {
            // A header line followed by the text of each collected error, one per line; with no
            // errors only the header remains.
            string title = "======== stack err =========\n";
            string list = String.Join("\n", ErrStack);
            return title + list;
        }
        /// <summary>
        /// 转字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Stack();
        }
    }
}
