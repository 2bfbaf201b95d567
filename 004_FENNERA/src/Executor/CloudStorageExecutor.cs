/*
 * Routes per-account archive operations to a storage handle, with CloudStorageManager registered
 * as the default in Init. Most calls go through GetItemWithAccount, which first obtains a handle
 * and then checks that an account is logged in. It passes both on as a tuple for the actual call.
 * GetContent takes an account from the caller and skips that check. OnSpecialSituation goes
 * through SyncExecuteAll instead of choosing one handle.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    /// <summary>
    /// 云存储执行器(存档按账户保存在平台服务器)
    /// </summary>
    public class CloudStorageExecutor : SingletonExecutor<CloudStorageExecutor, CloudStorageExecutor.Handle>
    {
        public interface Handle : Priority
        {
            SGPromise<string> GetStorage(AccountInfo account, string key);
            SGPromise<bool> SetStorage(AccountInfo account, string key, string value);
            SGPromise<bool> RemoveStorage(AccountInfo account, string key);
            SGPromise<bool> ClearStorage(AccountInfo account);
            SGPromise<bool> SyncStorage(AccountInfo account);
            SGPromise<Dictionary<string, string>> GetContent(AccountInfo account);
            void OnSpecialSituation(Action<SGError> action);
        }

        [Preserve]
        protected override void Init()
        {
            // The platform server's archive is the default store.
            Register(SGSingleton<CloudStorageManager>.Instance);
        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        public static bool IsSupport => Instance.IsEffective;

        /// <summary>
        /// The current account must be logged in; otherwise every call rejects with code 1102.
        /// </summary>
        private static SGPromise<Tuple<Handle, AccountInfo>> GetItemWithAccount()
        {
            // The account is read when the handle arrives, not when the public method was called.
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback)).Then(item =>
            {
                var account = AccountExecutor.AccountInfo;
                // An account object whose token is empty counts as not logged in.
                if (account == null || string.IsNullOrEmpty(account.token))
                    return SGPromise<Tuple<Handle, AccountInfo>>.Reject(SGException.NotLoginException);
                // The tuple's x is the handle and y is the account; the calls below use res.x and
                // res.y.
                return SGPromise<Tuple<Handle, AccountInfo>>.Resolve(new Tuple<Handle, AccountInfo>(item, account));
            });
        }

        public static SGPromise<string> GetStorage(string key)
        {
            return GetItemWithAccount().Then(res => res.x.GetStorage(res.y, key));
        }

        public static SGPromise<bool> SetStorage(string key, string value)
        {
            return GetItemWithAccount().Then(res => res.x.SetStorage(res.y, key, value));
        }

        public static SGPromise<bool> RemoveStorage(string key)
        {
            return GetItemWithAccount().Then(res => res.x.RemoveStorage(res.y, key));
        }

        public static SGPromise<bool> ClearStorage()
        {
            return GetItemWithAccount().Then(res => res.x.ClearStorage(res.y));
        }

        public static SGPromise<bool> SyncStorage()
        {
            return GetItemWithAccount().Then(res => res.x.SyncStorage(res.y));
        }

        /// <summary>
        /// 指定账户的全部存档内容
        /// </summary>
        public static SGPromise<Dictionary<string, string>> GetContent(AccountInfo account)
        {
            // No login check runs here; the given account goes to the handle as is.
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.GetContent(account));
        }

        /// <summary>
        /// 玩家平台端存档冲突回调
        /// </summary>
        public static void OnSpecialSituation(Action<SGError> action)
        {
            // Uses SyncExecuteAll, so the callback is offered to registered handles at once rather
            // than through one chosen handle.
            Instance.SyncExecuteAll(handle => handle.OnSpecialSituation(action));
        }
    }
}
