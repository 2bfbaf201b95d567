/*
 * Implements a promise that settles once: it starts pending and moves to fulfilled with a value or
 * rejected with an SGException, and later resolve or reject calls are ignored. Then queues a
 * handler in one or both queues and returns a new promise. On settlement the matching queue is
 * drained in order, each handler's promise is linked to the new one, and both queues are cleared.
 * Handlers added after settlement run at once through checkPrimise. Catch, WhenComplete, Delay and
 * the static helpers build on Then, while SGPromiseImp keeps string-keyed tables that serialize
 * calls per chain key or share one in-flight promise per handle key.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace FENNERA
{
    /// <summary>
    /// promise
    /// </summary>
    public sealed class SGPromise<T>
    {
        /// <summary>
        /// promise executor delegate
        /// </summary>
        public delegate void Executor(Action<T> resolve, Action<SGException> reject);

        /// <summary>
        /// result state
        /// </summary>
        private State state;

        /// <summary>
        /// result value
        /// </summary>
        private T result;

        /// <summary>
        /// result exception
        /// </summary>
        private SGException exception;
        
        /// <summary>
        /// result is complete
        /// </summary> 
        public bool IsComplete => state != State.Pending;
        

        /// <summary>
        /// result is failure
        /// </summary>        
        public bool IsRejected => state == State.Rejected; 
        

        /// <summary>
        /// result is success
        /// </summary>        
        public bool IsFulfilled => state == State.Fulfilled;
        

 
        /// <summary>
        /// fail result exception
        /// </summary>       
        public SGException Exception => exception;
        

        /// <summary>
        /// queue 
        /// </summary>
        private readonly Queue<SGPromiseItem<T>> onFulfilledList = new Queue<SGPromiseItem<T>>();
        
        /// <summary>
        /// queue
        /// </summary>
        private readonly Queue<SGPromiseItem<SGException>> onRejectedList = new Queue<SGPromiseItem<SGException>>();


        
        /// <summary>
        /// construct 
        /// </summary>
        public SGPromise()
        {
        }

        /// <summary>
        /// construct 
        /// </summary>
        public SGPromise(Executor executor)
        {
            // With no executor the promise stays pending until some caller invokes resolve or
            // reject directly.
            if (executor == null) return;
            try
            {
                // The executor runs synchronously inside the constructor, so a promise it settles
                // at once is already complete when construction returns.
                executor(resolve, reject);
            }
            catch (Exception t)
            {
                // Only exceptions that are not SGException have their stack trace logged; both
                // kinds end as a rejection, with a non-SGException wrapped in a new SGException.
                if (!(t is SGException)) {
                    SGLog.Warning("SGPromise",t.StackTrace);
                }
                var ex = t is SGException ? t as SGException : new SGException(t);
                reject(ex);
            }
        }



        /// <summary>
        /// resolve
        /// </summary>
        public void resolve(T value)
        {
            // Only the first settlement counts: once state leaves Pending, later resolve or reject
            // calls return without touching result or exception.
            if (!(state == State.Pending)) return;
           lock (this)
            {
                state = State.Fulfilled;
                result = value;
            }
            // Handlers run after the lock around the state change is released; resolvePromise
            // takes the lock again while draining.
            resolvePromise();
        }

        /// <summary>
        /// reject
        /// </summary>
        public void reject(SGException error)
        {
            // Same first-wins rule as resolve; after setting the state, rejectPromise drains the
            // rejection queue.
            if (!(state == State.Pending)) return;
            lock (this)
            {
                state = State.Rejected;
                exception = error;
            }
            rejectPromise();
        }
        
        /// <summary>
        /// reject
        /// </summary>
        public void reject(string err)
        {           
            if (!(state == State.Pending)) return;
            lock (this)
            {
                state = State.Rejected;
                exception = new SGException(err);
            }                        
            rejectPromise();
        }
        
        /// <summary>
        /// reject
        /// </summary>
        public void reject(string code,string err)
        {           
            if (!(state == State.Pending)) return;
            lock (this)
            {
                state = State.Rejected;
                exception = new SGException(code,err);
            }                        
            rejectPromise();
        }

        /// <summary>
        /// reject
        /// </summary>
        public void reject(SGError err)
        {
            // Wraps the error so the SGException overload applies the Pending check.
            reject(new SGException(err));
        }

        
        /// <summary>
        /// resolve promise
        /// </summary>
        private void resolvePromise()
        {
            // Fulfilled handlers run in the order they were queued, each with the same stored
            // value, while this promise's lock is held.
            if (IsFulfilled)
            {
                lock (this)
                {
                    T t = result;
                    while (onFulfilledList.Count > 0)
                    {
                        onFulfilledList.Dequeue().Invoke(t);
                    }
                }
            }
            // Both queues are emptied after every drain, so once the promise is fulfilled the
            // queued rejection handlers are dropped and never run.
            onRejectedList.Clear();
            onFulfilledList.Clear();
        }
        /// <summary>
        /// Called after handlers are queued: if the promise has already settled it drains the
        /// matching queue immediately; while pending it does nothing and the handlers wait for
        /// resolve or reject.
        /// </summary>
        private void checkPrimise()
        {            
            if (IsFulfilled)
            {
                resolvePromise();
                return;
            }
            if (IsRejected)
            {
                rejectPromise();
                return;
            }
        }

        /// <summary>
        /// reject promise
        /// </summary>
        private void rejectPromise()
        {
            if (IsRejected)
            {
                lock (this)
                {
                    SGException e = exception;
                    while (onRejectedList.Count > 0)
                    {
                        onRejectedList.Dequeue().Invoke(e);
                    }
                }
            }
            // Mirror of resolvePromise: after a rejection, queued fulfilled handlers are
            // discarded.
            onRejectedList.Clear();
            onFulfilledList.Clear();
        }

        /// <summary>
        /// catch
        /// </summary>
        public SGPromise<T> Catch(Action<SGException> onRejected, bool isMain = true)
        {
            // An already fulfilled promise has nothing to catch, so it is returned as is;
            // otherwise the success path re-wraps the value with Resolve and only the rejection
            // path calls onRejected.
            if (!this.IsFulfilled)
            {
                // PipeException runs the action and then rejects again with the same exception, so
                // the promise returned here stays rejected and a later Catch still sees the error.
                return Then<T>(SGPromise<T>.Resolve,
                    SGPromiseImp.PipeException(onRejected, SGPromise<T>.Reject), isMain);
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// catch
        /// </summary>
        public SGPromise<T> Catch(Func<SGException, T> onRejected, bool isMain = true)
        {
            if (!this.IsFulfilled)
            {
                // Pipe2 turns the recovery value into a fulfilled promise, so a rejection handled
                // here continues the chain as a success.
                return Then<T>(SGPromise<T>.Resolve,
                    SGPromiseImp.Pipe2(onRejected, SGPromise<T>.Resolve), isMain);
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// catch
        /// </summary>
        public SGPromise<T> Catch(Func<SGException, SGPromise<T>> onRejected, bool isMain = true)
        {
            if (!this.IsFulfilled)
            {
                // The handler's promise decides the outcome; a null return becomes a rejection
                // with the message promise == null.
                return Then<T>(SGPromise<T>.Resolve, onRejected, isMain);
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// then
        /// </summary>
        public SGPromise<TResult> Then<TResult>(Func<T, TResult> onFulfilled, bool isMain = true)
        {
            // Pipe2 composes the value function with Resolve so every overload reduces to the
            // promise-returning Then; for example Then(x => x + 1) on a promise fulfilled with 4
            // builds x => Resolve(x + 1) and yields a promise fulfilled with 5, while a rejection
            // passes on unchanged through Reject.
            return this.Then(SGPromiseImp.Pipe2(onFulfilled, SGPromise<TResult>.Resolve),
                SGPromise<TResult>.Reject, isMain);
        }

        /// <summary>
        /// then
        /// </summary>
        public SGPromise<TResult> Then<TResult>(Func<T, TResult> onFulfilled, Action<SGException> onRejected, bool isMain = true)
        {
            // The action form of onRejected only observes the error; PipeException then rejects
            // the new promise with that same exception.
            return this.Then(SGPromiseImp.Pipe2(onFulfilled, SGPromise<TResult>.Resolve),
                SGPromiseImp.PipeException(onRejected, SGPromise<TResult>.Reject), isMain);
        }

        /// <summary>
        /// then
        /// </summary>
        public SGPromise<TResult> Then<TResult>(Func<T, TResult> onFulfilled, Func<SGException, TResult> onRejected, bool isMain = true)
        {
            return this.Then<TResult>(SGPromiseImp.Pipe2(onFulfilled, SGPromise<TResult>.Resolve),
                SGPromiseImp.Pipe2(onRejected, SGPromise<TResult>.Resolve), isMain);
        }

        /// <summary>
        /// then
        /// </summary>
        public SGPromise<TResult> Then<TResult>(Func<T, TResult> onFulfilled, Func<SGException, SGPromise<TResult>> onRejected, bool isMain = true)
        {
            return this.Then(SGPromiseImp.Pipe2(onFulfilled, SGPromise<TResult>.Resolve), onRejected, isMain);
        }

        /// <summary>
        /// then
        /// </summary>
        public SGPromise<TResult> Then<TResult>(Func<T, SGPromise<TResult>> onFulfilled, bool isMain = true)
        {
            return this.Then(onFulfilled, SGPromise<TResult>.Reject, isMain);
        }

        /// <summary>
        /// Then
        /// </summary>
        public SGPromise<TResult> Then<TResult>(Func<T, SGPromise<TResult>> onFulfilled, Action<SGException> onRejected, bool isMain = true)
        {
            return this.Then(onFulfilled, SGPromiseImp.PipeException(onRejected, SGPromise<TResult>.Reject), isMain);
        }
        
        /// <summary>
        /// then
        /// </summary>
        public SGPromise<TResult> Then<TResult>(Func<T, SGPromise<TResult>> onFulfilled, Func<SGException, TResult> onRejected, bool isMain = true)
        {
            return this.Then(onFulfilled, SGPromiseImp.Pipe2(onRejected, SGPromise<TResult>.Resolve), isMain);
        }

        /// <summary>
        /// then
        /// </summary>
        public SGPromise<TResult> Then<TResult>(Func<T, SGPromise<TResult>> onFulfilled, Func<SGException, SGPromise<TResult>> onRejected, bool isMain = true)
        {
            // result is returned before the source may settle; performDone later links it to the
            // promise a handler produced, so result follows that inner promise's outcome.
            var result = new SGPromise<TResult>();
            // Queues result's own resolve and reject on the inner promise and flushes them if it
            // has already settled, so result settles together with it; these items always pass
            // true as the first SGPromiseItem argument, whatever isMain the caller gave.
            Action<SGPromise<TResult>> performDone = delegate (SGPromise<TResult> promise)
            {
                lock (promise)
                {
                    promise.onFulfilledList.Enqueue(new SGPromiseItem<TResult>(true, result.resolve));
                    promise.onRejectedList.Enqueue(new SGPromiseItem<SGException>(true, result.reject));
                    promise.checkPrimise();
                }
            };

            
            lock (this)
            {
                // A rejection handler is only queued if the promise can still reject; while
                // pending both handlers are queued, and settlement runs one queue and clears the
                // other.
                if (!IsFulfilled)
                {
                    // Thrown exceptions, including the null check below, become a rejected inner
                    // promise instead of escaping into resolve or reject.
                    this.onRejectedList.Enqueue(new SGPromiseItem<SGException>(isMain, (SGException exception) =>
                    {
                        SGPromise<TResult> promise = null;
                        try
                        {
                            // A null promise from a rejection handler becomes a rejection instead
                            // of a broken chain.
                            promise = onRejected.Invoke(exception);
                            if (promise == null)
                            {
                                throw new SGException("promise == null");
                            }
                        }
                        catch (Exception t)
                        {
                            if (!(t is SGException)) {
                                SGLog.Warning("SGPromise",t.StackTrace);
                            }
                            var ex = t is SGException ? t as SGException : new SGException(t);
                            promise = SGPromise<TResult>.Reject(ex);
                        }                        
                        performDone(promise);
                    }));
                }
                if (!IsRejected)
                {
                    this.onFulfilledList.Enqueue(new SGPromiseItem<T>(isMain, delegate (T value)
                    {
                        SGPromise<TResult> promise = null;
                        try
                        {
                            // onFulfilled receives the stored value; a returned promise that is
                            // still pending keeps result pending until it settles.
                            promise = onFulfilled.Invoke(value);
                            if (promise == null)
                            {
                                throw new SGException("promise == null");
                            }
                        }
                        catch (Exception t)
                        {
                            if (!(t is SGException)) {
                                SGLog.Warning("SGPromise",t.StackTrace);
                            }
                            var ex = t is SGException ? t as SGException : new SGException(t);
                            promise = SGPromise<TResult>.Reject(ex);
                        }
                        performDone(promise);
                    }));
                }
                // If this promise has already settled, the new handler runs here, before Then
                // returns. Example: Resolve(5).Then(x => Resolve(x * 2)) runs the handler at once,
                // the inner promise is already fulfilled with 10, so result is fulfilled with 10
                // when returned.
                this.checkPrimise();
                return result;
            }
        }

        /// <summary>
        /// WhenComplete
        /// </summary>
        public SGPromise<T> WhenComplete(Action onSuccess, Action<SGException> onFail, bool isMain = true)
        {
            // The derived promise p is not returned and callers keep chaining on this promise, so
            // an exception thrown by onSuccess or onFail only rejects p, being logged if it is not
            // an SGException, and never changes this promise's outcome.
            var p = this.Then(
               SGPromiseImp.Pipe2((T value) =>
               {
                   onSuccess.Invoke();
                   return value;
               }, SGPromise<T>.Resolve),
               SGPromiseImp.PipeException((SGException e) =>
               {
                   onFail(e);
               }, SGPromise<T>.Reject), isMain);
            return this;
        }
        
        /// <summary>
        /// WhenComplete
        /// </summary>
        public SGPromise<T> WhenComplete(Action<T> onSuccess, Action<SGException> onFail, bool isMain = true)
        {
            var p = this.Then(
               SGPromiseImp.Pipe2((T value) =>
               {
                   onSuccess.Invoke(value);
                   return value;
               }, SGPromise<T>.Resolve),
               SGPromiseImp.PipeException((SGException e) =>
               {
                   onFail(e);
               }, SGPromise<T>.Reject), isMain);
            return this;
        }
        
        
        /// <summary>
        /// WhenComplete
        /// </summary>
        public SGPromise<T> WhenComplete(Action<T,SGException> onComplete, bool isMain = true)
        {
            var p = this.Then(
               SGPromiseImp.Pipe2((T value) =>
               {
                   onComplete.Invoke(value,null);
                   return value;
               }, SGPromise<T>.Resolve),
               SGPromiseImp.PipeException((SGException e) =>
               {
                   // On rejection onComplete gets the result field, which resolve never set on a
                   // rejected promise, so it holds default(T); the non-null exception is what
                   // marks the failure.
                   onComplete.Invoke(result,e);
               }, SGPromise<T>.Reject), isMain);
            return this;
        }
        /// <summary>
        /// WhenSuccess
        /// </summary>
        public SGPromise<T> WhenSuccess(Action<T> onComplete, bool isMain = true)
        {
            // A rejected promise gets no success handler at all; on a pending one, a later
            // rejection only reaches p, which is dropped.
            if(!this.IsRejected)
            {
                var p = this.Then(
                    SGPromiseImp.Pipe2((T value) =>
                    {
                        onComplete.Invoke(value);
                        return value;
                    }, SGPromise<T>.Resolve),isMain);
            }
            return this;
        }
        

        /// <summary>
        /// complete
        /// </summary>
        public void Complete(Callback callback,bool isMain = true)
        {
            if (callback == null) return;
            this.WhenComplete((result, ex) =>
            {
                // Success or failure is decided by whether the exception is null; Fail receives
                // the exception's Error property.
                if (ex == null)
                {
                    callback?.Success();
                }
                else
                {
                    callback?.Fail(ex.Error);
                }
            },isMain);
            
        }
        
        /// <summary>
        /// complete
        /// </summary>
        public void Complete(Callback<T> callback,bool isMain = true)
        {
            if (callback == null) return;
            this.WhenComplete((result, ex) =>
            {
                if (ex == null)
                {
                    callback?.Success(result);
                }
                else
                {
                    callback?.Fail(ex.Error);
                }
            },isMain);
            
        }
      
        /// <summary>
        /// delay return
        /// </summary>
        public SGPromise<T> Delay(int millisecond)
        {
            SGPromise<T> promise = new SGPromise<T>();
            // The timer starts only after this promise settles, so the returned promise settles
            // millisecond milliseconds later with the same value or exception; for example
            // Delay(500) on a promise fulfilled after 200 ms settles at about 700 ms.
            this.WhenComplete((result, ex) =>
            {
                SGTimer.SetTimeout(() => {
                    if (ex == null)
                    {
                        promise.resolve(result);
                    }
                    else
                    {
                        promise.reject(ex);
                    }
                }, millisecond);
            });
            return promise;
        }

        /// <summary>
        /// 静态方法
        /// </summary>
        public static SGPromise<T> Resolve(T value)
        {
            // Returns an already fulfilled promise, so handlers attached to it run synchronously
            // as they are attached.
            var p = new SGPromise<T>();
            p.resolve(value);
            return p;
        }
        
        /// <summary>
        /// 静态方法
        /// </summary>
        public static SGPromise<T> Reject(SGException exception)
        {
            var p = new SGPromise<T>();
            p.reject(exception);
            return p;
        }
        /// <summary>
        /// 静态方法
        /// </summary>
        public static SGPromise<T> Reject(SGError err)
        {
            return Reject(new SGException(err));
        }

        /// <summary>
        /// get chain promise 责任链调用 
        /// 例如session验证过程中是不可中断的。
        /// 要保证session错误，其它请求也能报Session错误， 并且session 重新登录验证完后，重新执行原来请求。
        /// </summary>
        static public SGPromise<T> GetChainPromise(string key,Func<SGPromise<T>> func)
        {
            // localValue is captured by both lambdas: WhenSuccess copies the step's value into it
            // and the final Then returns it, while a rejection passes through unchanged.
            T localValue = default(T);
            return SGPromiseImp.GetChainPromise(key,()=>{
                return func.Invoke().WhenSuccess(res=>{
                    localValue = res;
                });
            }).Then(res=>{
                return localValue;
            });
        }
        /// <summary>
        /// GetHandlePromise 相同的Promise只有一个执行，其它的等待执行中的执行返回值
        /// </summary>
        static public SGPromise<T> GetHandlePromise(string key, Func<SGPromise<T>> func)
        {
            // Callers passing the same key while a call is running share one promise; once it
            // settles the key is freed and the next call invokes func again.
            return SGPromiseImp.GetHandlePromise<T>(key, handleTagDic, func);
        }

        /// <summary>
        /// get chain
        /// </summary>
        public static SGPromise<T> GetChainHandlePromise(string chainTag,string handleTag, Func<SGPromise<T>> func) {
            // Each caller waits its turn on chainTag, and when its turn comes it joins any
            // in-flight promise for handleTag.
            return SGPromise<T>.GetChainPromise(chainTag,()=>{
                return SGPromise<T>.GetHandlePromise(handleTag,func);
            });
        }
        
         /// <summary>
        /// get chain
        /// </summary>
        public static SGPromise<T> GetHandleChainPromise(string handleTag,string chainTag, Func<SGPromise<T>> func) {
            // Deduplication comes first: callers with the same handleTag while one is in flight
            // get that same promise, so only the first enters the chain for chainTag.
            return SGPromise<T>.GetHandlePromise(handleTag,()=>{
                return SGPromise<T>.GetChainPromise(chainTag,func);
            });
        }

        /// <summary>
        /// A static field of the generic class, so each closed type has its own table and the same
        /// key under SGPromise&lt;int&gt; and SGPromise&lt;string&gt; is not shared.
        /// </summary>
        static Dictionary<string, SGPromise<T>> handleTagDic = new Dictionary<string, SGPromise<T>>();
        public static SGPromise<T> NotSupport {
            get {
                // Creates a new rejected promise on every access.
                return Reject(SGException.NotSupportException);
            }
        }
        
    }

    /// <summary>
    /// SGPromise&lt;bool&gt;
    /// </summary>
    public sealed class SGPromise
    {
        /// <summary>
        /// 静态方法
        /// </summary>
        public static SGPromise<bool> NotSupport {
            get {
                return SGPromise<bool>.Reject(SGException.NotSupportException);
            }
        }
        

        /// <summary>
        /// 静态方法
        /// </summary>
        public static SGPromise<bool> Delay(int millisecond)
        {
            var p = new SGPromise<bool>();
            // Resolves with true once SGTimer has counted down the delay.
            SGTimer.SetTimeout(()=>{
                p.resolve(true);
            }, millisecond);
            return p;
        }

        /// <summary>
        /// 静态方法
        /// </summary>
        public static SGPromise<bool> DelayPlay(int millisecond)
        {
            var p = new SGPromise<bool>();
            // Same as Delay, but the countdown is left to SGPlayTimer.
            SGPlayTimer.SetTimeout(()=>{
                p.resolve(true);
            }, millisecond);
            return p;
        }

        /// <summary>
        /// 静态方法
        /// </summary>
        public static SGPromise<T> Resolve<T>(T value)
        {
            // Generic-method form of SGPromise<T>.Resolve, so T can be inferred from value.
            var p = new SGPromise<T>();
            p.resolve(value);
            return p;
        }
        
        /// <summary>
        /// 静态方法
        /// </summary>
        public static SGPromise<T> Reject<T>(SGException exception)
        {
            var p = new SGPromise<T>();
            p.reject(exception);
            return p;
        }
    }
   
   
    internal class SGPromiseImp {
        public static Func<A, C> Pipe2<A, B, C>(Func<A, B> f, Func<B, C> g)
        {
            // Pipe2(f, g)(x) is g(f(x)); in this file it mainly appends Resolve to a value
            // function.
            return (A x) => g(f(x));
        }
        /// <summary>
        /// SGException here is the method's own type parameter, not the exception class, so any
        /// type fits; f runs for its side effect and g's result is returned, for example Reject,
        /// which keeps the chain rejected with the same error.
        /// </summary>
        public static Func<SGException, R> PipeException<SGException, R>(Action<SGException> f, Func<SGException, R> g)
        {
            return (SGException e) =>
            {
                f(e);
                return g(e);
            };
        }

        private static readonly object _chainLock = new object();
        /// <summary>
        /// Each key maps to the tail of its chain, a bool promise fulfilled once the latest queued
        /// step has finished, whether it succeeded or failed; the table is shared across all T, so
        /// one key serializes calls of different result types.
        /// </summary>
        static Dictionary<string, SGPromise<bool>> chainTagDic = new Dictionary<string, SGPromise<bool>>();

        public static SGPromise<T> GetChainPromise<T>(string key, Func<SGPromise<T>> func)
        {
            lock (_chainLock)
            {
                // With no chain for the key, the step starts behind an already fulfilled promise
                // and runs immediately.
                var lastPromise = chainTagDic.ContainsKey(key) ? chainTagDic[key] : SGPromise.Resolve(true);
                var valuePromise = new SGPromise<T>();
                // The tail maps success to true and failure to false, so it is never rejected and
                // one failed step does not stop the steps queued after it.
                var newPromise = valuePromise.Then((res) =>
                {
                    return true;
                },(err) =>
                {
                    return false;
                });

                // The tail is replaced before func is called, so a caller arriving meanwhile
                // queues behind it. Example: A and B call with key s; A finds no entry and runs at
                // once, while B finds A's tail and its func runs only after A's value promise
                // settles.
                chainTagDic[key] = newPromise;
                // If func throws or returns null, Then turns that into a rejection that reaches
                // valuePromise through err.
                lastPromise.Then((res) => {
                    return func.Invoke();
                }).WhenComplete((res,err)=>{

                    // This callback may run synchronously while the outer lock is still held on
                    // the same thread, which a Monitor lock allows.
                    lock (_chainLock)
                    {
                        // The key is removed only if no later caller has replaced the tail, so the
                        // table keeps only chains with a step still queued or running.
                        if (chainTagDic.ContainsKey(key) && chainTagDic[key] == newPromise)
                        {
                            chainTagDic.Remove(key);
                        }
                        if (err != null)
                        {
                            // Settling valuePromise also settles the tail through newPromise,
                            // which starts the next queued step, possibly while this lock is held.
                            valuePromise.reject(err);
                        }
                        else
                        {
                            valuePromise.resolve(res);
                        }
                    }
                });

                return valuePromise;
            }
        }

        private static readonly object _handLock = new object();
        public static SGPromise<T> GetHandlePromise<T>(string key, Dictionary<string, SGPromise<T>> handleTagDic, Func<SGPromise<T>> func)
        {
            lock (_handLock)
            {
                // A caller arriving while the same key is in flight gets the very same promise,
                // and func is not invoked again.
                if (handleTagDic.ContainsKey(key))
                {
                    return handleTagDic[key];
                }
                // Starting from an already fulfilled promise makes func run synchronously here,
                // inside the lock, with its exceptions turned into a rejection by Then.
                var promise = SGPromise.Resolve(true).Then((res) =>
                {
                    return func.Invoke();
                });
                // Stored before WhenComplete is attached, so a func that completes synchronously
                // still finds its own entry and removes it at once; such a result is never shared
                // with later callers.
                handleTagDic[key] = promise;
                promise.WhenComplete((res,err)=>{
                    lock (_handLock)
                    {
                        // The identity check keeps a completion from removing a newer entry stored
                        // under the same key.
                        if (handleTagDic.ContainsKey(key) && handleTagDic[key] == promise)
                        {
                            handleTagDic.Remove(key);
                        }
                    }
                });
                return promise;
            }            
        }
        
    }
}
