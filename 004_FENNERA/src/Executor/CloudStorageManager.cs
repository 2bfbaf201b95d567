/*
 * Keeps a per-user key/value save in a local file and synchronizes it with a save server.
 * GetStorage and GetContent load the file, fetch the server's metadata and keep whichever copy
 * wins, caching that promise per account id. The set, remove and clear calls only edit the cached
 * item and rewrite the file. A repeating timer, restarted by SyncStorage, uploads changed items:
 * it requests a URL, PUTs a gzip body, then confirms. Session, device-conflict and some sync
 * errors go to the OnSpecialSituation callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using FENNERA.LitJson;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    /// <summary>
    /// Acts both as the storage handle and as an account listener, so it can drop cached syncs when
    /// the account changes.
    /// </summary>
    class CloudStorageManager : SGSingleton<CloudStorageManager>, CloudStorageExecutor.Handle, AccountExecutor.Listener
    {
        static private string TAG = nameof(CloudStorageManager);
        /// <summary>
        /// Key of the interval timer, kept so StartTimer can clear the previous timer before
        /// creating another.
        /// </summary>
        private string timer;

        private readonly object _syncLock = new object();
        /// <summary>
        /// One sync promise per account id. A rejected entry is replaced only when a caller passes
        /// allowUpdate, and ResetSyncLocalCloudStorage overwrites the entry after a session expiry.
        /// </summary>
        private Dictionary<string, SGPromise<CloudStorageItem>> syncPromiseDic = new Dictionary<string, SGPromise<CloudStorageItem>>();
        /// <summary>
        /// Single callback slot set by OnSpecialSituation; a later call replaces the earlier
        /// action.
        /// </summary>
        private Action<SGError> specialAction;

        public string ModuleName => GetType().Name;

        public int Priority => 1;

        /// <summary>
        /// Used as both the delay and the interval argument of SetInterval.
        /// </summary>
        private int span => 100000;


        private string serverUrl => SettingExecutor.ServerUrl + "/save";


        /// <summary>
        /// Registering the listener and starting the timer here ties both to singleton
        /// initialization.
        /// </summary>
        [Preserve]
        protected override void Init()
        {
            AccountExecutor.RegisterListener(this);
            StartTimer();
        }
        void AccountExecutor.Listener.OnAccountDidChange(AccountInfo newInfo, AccountInfo oldInfo)
        {
            // Forgets the previous account's cached sync. A later login with that account then
            // reloads from file and server instead of reusing the old item.
            if (oldInfo != null && syncPromiseDic.ContainsKey(oldInfo.accountId))
            {
                syncPromiseDic.Remove(oldInfo.accountId);
            }
        }

        private void StartTimer()
        {
            // Clearing the old timer first keeps a single interval running when SyncStorage
            // restarts it.
            if (!string.IsNullOrEmpty(timer))
            {
                SGPlayTimer.ClearTimer(timer);
            }

            var span = this.span;
            timer = SGPlayTimer.SetInterval(key =>
            {
                OnTimerLoop();
            }, span, span);
        }

        /// <summary>
        /// Runs the upload pass for the current account. The account needs a token and at least one
        /// bound channel or a game client id. The pass then reuses the cached sync without starting
        /// one, since allowUpdate is false, and queues an upload.
        /// </summary>
        private SGPromise<bool> OnTimerLoop()
        {
            SGLog.Info(TAG, "onTimerLoop");
            var info = FENNERA.Account.GetAccountInfo();
            var curToken = info?.token;
            var userId = info?.accountId;
            if (string.IsNullOrEmpty(curToken))
            {
                return SGPromise<bool>.Reject(SGException.NotLoginException);
            }

            if (info.bindChannels.Length == 0 && string.IsNullOrEmpty(info.gameClientId))
            {
                return SGPromise<bool>.Reject(new SGException("not bind any third channels"));
            }

            return SyncLocalCloudStorage(info)
                .Then(item => AddUploadTask(curToken, item), true)
                .Catch(ex => {
                    SGLog.Warning(TAG, "OnTimerLoop err:" + ex);
                    // Reports 1204 and 1201 to the special-situation callback. 1204 is thrown for
                    // server code 2, and 1201 is thrown when a reset finds a newer remote save.
                    // The report happens only while the same account is still signed in, so a late
                    // failure for a previous account is not reported.
                    if (ex.code == "1204" || ex.code == "1201")
                    {
                        if (userId == AccountExecutor.AccountInfo?.accountId)
                        {
                            specialAction?.Invoke(ex.Error);
                        }
                    }
                }, true);
        }

        private void SaveLocalStorage(CloudStorageItem item)
        {
            // The file key is cloudStorage_ plus the user id, matching LoadLocalStorageItem. The
            // whole item, including session and isChanged, is written as JSON.
            FileStorageExecutor.WriteFile("cloudStorage_" + item.userId, JsonMapper.ToJson(item));
        }

        private SGPromise<CloudStorageItem> LoadLocalStorageItem(string userId)
        {
            var key = "cloudStorage_" + userId;
            // The file is read synchronously before the promise chain; the promise only wraps the
            // parse.
            string value = FileStorageExecutor.ReadFile(key);
            return SGPromise<string>.Resolve(value)
                .Then(item =>
                {
                    // A missing or unparsable file yields an item with an empty session, new
                    // metadata and an empty map. A first-time user therefore starts at version 0
                    // with no keys.
                    var result = new CloudStorageItem(value);
                    result.userId = userId;
                    result.user_session = result.user_session != null ? result.user_session : "";
                    result.meta_data = result.meta_data != null ? result.meta_data : new CloudStorageMeta();
                    result.content = result.content != null ? result.content : new Dictionary<string, string>();
                    return result;
                }, true);
        }

        /// <summary>
        /// Returns the cached sync promise for the account. With allowUpdate false it does not
        /// create one and rejects with 1202 when none is cached. With allowUpdate true it reuses a
        /// pending or fulfilled promise, discards a rejected one, and otherwise starts a new
        /// load-then-compare chain. The lock keeps concurrent callers from starting two chains for
        /// the same user.
        /// </summary>
        private SGPromise<CloudStorageItem> SyncLocalCloudStorage(AccountInfo info, bool allowUpdate = false)
        {
            var curToken = info?.token;
            var userId = info?.accountId;
            if (string.IsNullOrEmpty(curToken) || string.IsNullOrEmpty(userId))
            {
                return SGPromise<CloudStorageItem>.Reject(SGException.NotLoginException);
            }
            lock (_syncLock)
            {
                SGPromise<CloudStorageItem> promise = syncPromiseDic.ContainsKey(userId) ? syncPromiseDic[userId] : null;
                if (!allowUpdate)
                {
                    return promise != null ? promise : SGPromise<CloudStorageItem>.Reject( new SGException("1202", "cloudstorage not getCloudStorage"));
                }
                if (promise != null)
                {
                    if (promise.IsRejected)
                    {
                        syncPromiseDic.Remove(userId);
                    }
                    else
                    {
                        return promise;
                    }
                }
                // The chain is stored before it settles, so callers arriving meanwhile share it. A
                // 409 error is reported to the special-situation callback only for the
                // still-signed-in account.
                syncPromiseDic[userId] = LoadLocalStorageItem(userId).Then(item => JudgeSyncCloudStorageItem(curToken, item), true).Catch(ex => {
                    SGLog.Warning(TAG, "syncLocalCloudStorage err:" + ex);
                    if (ex.code == "409")
                    {
                        if (userId == AccountExecutor.AccountInfo?.accountId)
                        {
                            specialAction?.Invoke(ex.Error);
                        }
                    }
                }, true);
                return syncPromiseDic[userId];
            }
        }

        /// <summary>
        /// Replaces the user's cached sync with a fresh server comparison in reset mode, used after
        /// an upload hits an expired session. It rejects when the user has no cached entry.
        /// </summary>
        private SGPromise<CloudStorageItem> ResetSyncLocalCloudStorage(string curToken, CloudStorageItem item)
        {
            if (!syncPromiseDic.ContainsKey(item.userId))
            {
                return SGPromise<CloudStorageItem>.Reject(new SGException("token not present"));
            }

            lock (_syncLock)
            {
                syncPromiseDic.Remove(item.userId);//强制覆盖
                syncPromiseDic[item.userId] = JudgeSyncCloudStorageItem(curToken, item, true);
                return syncPromiseDic[item.userId];
            }
        }

        /// <summary>
        /// Fetches the server's record and decides which copy wins; the server's session is copied
        /// onto the local item before any branch. If the server has no metadata, the local item is
        /// kept. Otherwise reset mode rejects with 1201, unless local is newer as below. Normal
        /// mode downloads the server content into the server record, saves it, and that record
        /// becomes the cached item.
        /// </summary>
        private SGPromise<CloudStorageItem> JudgeSyncCloudStorageItem(string curToken, CloudStorageItem item, bool isReset = false)
        {
            return SyncCloudStorageItem(curToken).Then(result =>
            {
                result.userId = item.userId;
                item.user_session = result.user_session;
                //不存在服务端数据
                if (result.meta_data == null)
                {
                    // No server metadata means nothing is stored remotely yet, so the local item
                    // is used as is.
                    return SGPromise<CloudStorageItem>.Resolve(item);
                }
                //对齐版本号
                if (item.meta_data.version > result.meta_data.version)
                {
                    // Local newer, for example local version 5 against server 3: local content is
                    // kept and saved with the server's path and times. Local 3 against server 3 or
                    // higher takes the else branch.
                    item.meta_data.path = result.meta_data.path;
                    item.meta_data.create_time = result.meta_data.create_time;
                    item.meta_data.update_time = result.meta_data.update_time;
                    SaveLocalStorage(item);
                    return SGPromise<CloudStorageItem>.Resolve(item);
                }
                else
                {
                    if (isReset)
                    {//reset
                        return SGPromise<CloudStorageItem>.Reject(new SGException("1201", "remote had new archive"));
                    }
                    else
                    {
                        return GetCloudStorageDownloadUrl(curToken, result.meta_data.version)
                                .Then(res =>
                                {
                                    return DownloadCloudStorage(res);
                                }, true)
                                .Then<CloudStorageItem>(res =>
                                {
                                    result.SetContent(res);
                                    // The downloaded record is saved one version above the
                                    // server's; for example, server 7 becomes 8. That is the
                                    // version the next upload of this item sends.
                                    result.meta_data.version = result.meta_data.version + 1;
                                    SaveLocalStorage(result);
                                    return result;
                                }, true);
                    }
                }
            }, true);
        }

        /// <summary>
        /// Uploads an item through GetHandleChainPromise, with handle and chain keys built from the
        /// user id. An unchanged item resolves true without any request. Otherwise the content is
        /// serialized and isChanged cleared before the requests start. Edits made during the upload
        /// set the flag again for the next pass.
        /// </summary>
        private SGPromise<bool> AddUploadTask(string curToken, CloudStorageItem item)
        {
            return SGPromise<bool>.GetHandleChainPromise("cloudstorage_upload_hand_" + item.userId, "cloudstorage_upload_chain_" + item.userId, () =>
            {
                if (!item.isChanged)
                {
                    return SGPromise<bool>.Resolve(true);
                }
                var json = JsonMapper.ToJson(item.content);
                item.isChanged = false;

                return GetCloudStorageUploadUrl(curToken, item.user_session, item.meta_data.version, item.meta_data.summary, item.meta_data.extension)
                        .Catch(err =>
                        {
                            //session过期
                            if (err.code == "1203")
                            {
                                // On 1203 (server code 1) the cached sync is rebuilt in reset
                                // mode, which refreshes item.user_session. The upload URL is then
                                // requested once more with the new session; any other error passes
                                // through.
                                return ResetSyncLocalCloudStorage(curToken, item)
                                        .Then(res =>
                                        {
                                            return GetCloudStorageUploadUrl(curToken, item.user_session, item.meta_data.version, item.meta_data.summary, item.meta_data.extension);
                                        }, true);
                            }
                            return SGPromise<string>.Reject(err);
                        }, true)
                        .Then(url =>
                        {
                            // The JSON snapshot taken before the requests is what gets gzipped and
                            // PUT to the returned URL.
                            var data = SGByte.GzippedData(json);
                            return UploadCloudStorageData(url, data);
                        }, false)
                        .Then(res =>
                        {
                            // Confirms the upload with the same version and session.
                            return CallbackUploadResult(curToken, item.user_session, item.meta_data.version);
                        }, true)
                        .WhenComplete(res =>
                        {
                            // Success advances the local version, so the next upload sends one
                            // higher. Failure sets isChanged again, so a later timer pass retries.
                            item.meta_data.version++;
                        }, err =>
                        {
                            item.isChanged = true;
                        }, true);
            });
        }


        /// <summary>
        /// Posts to /user/list with an empty session header and maps the reply. Code 0 parses the
        /// whole response as a CloudStorageItem, code 1 throws 1203, code 2 throws 1204, and any
        /// other code throws with the code in its message. The get, update and done calls below map
        /// replies the same way.
        /// </summary>
        private SGPromise<CloudStorageItem> SyncCloudStorageItem(string curToken)
        {
            return SGHttp.Post_Promise(new SGHttpRequest<JsonData>.Builder()
                            .Url(serverUrl + "/user/list")
                            .AddHeader("X-User-Token", curToken)
                            .AddHeader("X-User-Device", SystemExecutor.UnityUniqueID)
                            .AddHeader("X-User-Session", "")
                            .Body("{}", true)
                            .Build()
                        ).Then(res =>
                        {
                            var code = SGTools.GetIntValue(res, "code", 0);
                            if (code == 0)
                            {
                                return JsonMapper.ToObject<CloudStorageItem>(res.ToJson());
                            }
                            else if (code == 1)
                            {
                                throw new SGException("1203", LanguageExecutor.GetString("CloudStorage_Session_Expired"));
                            }
                            else if (code == 2)
                            {
                                throw new SGException("1204", LanguageExecutor.GetString("CloudStorage_Device_Conflict"));
                            }
                            else
                            {
                                throw new SGException("code == " + code);
                            }

                        }, true);
        }

        private SGPromise<string> GetCloudStorageDownloadUrl(string curToken, long version)
        {
            // Asks for the download path of the given server version; a code 0 reply yields its
            // path field.
            var param = new Dictionary<string, object> { { "version", version } };
            return SGHttp.Post_Promise(new SGHttpRequest<JsonData>.Builder()
                             .Url(serverUrl + "/user/get")
                             .AddHeader("X-User-Token", curToken)
                             .AddHeader("X-User-Device", SystemExecutor.UnityUniqueID)
                             .AddHeader("X-User-Session", "")
                             .Body(JsonMapper.ToJson(param), true)
                             .Build()
                         ).Then(res =>
                         {
                             var code = SGTools.GetIntValue(res, "code", 0);
                             if (code == 0)
                             {
                                 return SGTools.GetStringValue(res, "path");
                             }
                             else if (code == 1)
                             {
                                 throw new SGException("1203", LanguageExecutor.GetString("CloudStorage_Session_Expired"));
                             }
                             else if (code == 2)
                             {
                                 throw new SGException("1204", LanguageExecutor.GetString("CloudStorage_Device_Conflict"));
                             }
                             else
                             {
                                 throw new SGException("code == " + code);
                             }
                         }, true);
        }

        /// <summary>
        /// A body that fails to unzip or parse rejects, so the sync fails and local data is not
        /// overwritten.
        /// </summary>
        private SGPromise<Dictionary<string, string>> DownloadCloudStorage(string url)
        {
            return SGHttp.Get_Promise(new SGHttpRequest<byte[]>.Builder()
                             .Url(url)
                             .Timeout(1000 * 60)
                             .Build()
                         ).Then<Dictionary<string, string>>(bytes =>
                         {
                             Dictionary<string, string> result = null;
                             try
                             {
                                 result = JsonMapper.ToObject<Dictionary<string, string>>(SGByte.UnGzippedData(bytes));
                             }
                             catch (Exception e)
                             {
                                 SGLog.Error(TAG, "DownloadCloudStorage.err\n" + e.StackTrace);
                                 throw new SGException("DownloadCloudStorage failed: " + e.Message);
                             }
                             return result;
                         }, false);
        }


        private SGPromise<string> GetCloudStorageUploadUrl(string curToken, string session, long version, string summary, string extension)
        {
            // A null summary or extension is sent as an empty string, and the version is the one
            // this upload publishes.
            var param = new Dictionary<string, object>{
                { "summary", summary ?? "" },
                { "extension", extension ?? "" },
                { "version", version }
            };
            return SGHttp.Post_Promise(new SGHttpRequest<JsonData>.Builder()
                             .Url(serverUrl + "/user/update")
                             .AddHeader("X-User-Token", curToken)
                             .AddHeader("X-User-Device", SystemExecutor.UnityUniqueID)
                             .AddHeader("X-User-Session", session)
                             .Body(JsonMapper.ToJson(param), true)
                             .Build()
                         ).Then(res =>
                         {
                             var code = SGTools.GetIntValue(res, "code", 0);
                             if (code == 0)
                             {
                                 // The reply's upload_url is the address the gzipped body is PUT
                                 // to.
                                 return SGTools.GetStringValue(res, "upload_url");
                             }
                             else if (code == 1)
                             {
                                 throw new SGException("1203", LanguageExecutor.GetString("CloudStorage_Session_Expired"));
                             }
                             else if (code == 2)
                             {
                                 throw new SGException("1204", LanguageExecutor.GetString("CloudStorage_Device_Conflict"));
                             }
                             else
                             {
                                 throw new SGException("code == " + code);
                             }
                         }, true);
        }

        private SGPromise<bool> UploadCloudStorageData(string upload_url, byte[] bytes)
        {
            // Any successful response counts as uploaded; the server is told afterwards through
            // CallbackUploadResult.
            return SGHttp.Put_Promise(new SGHttpRequest<byte[]>.Builder()
                             .Url(upload_url)
                             .Body(bytes)
                             .Timeout(1000 * 60)
                             .Build()
                         ).Then(res =>
                         {
                             return true;
                         }, true);
        }

        private SGPromise<bool> CallbackUploadResult(string curToken, string session, long version)
        {
            var param = new Dictionary<string, object> { { "version", version } };
            return SGHttp.Post_Promise(new SGHttpRequest<JsonData>.Builder()
                             .Url(serverUrl + "/user/done")
                             .AddHeader("X-User-Token", curToken)
                             .AddHeader("X-User-Device", SystemExecutor.UnityUniqueID)
                             .AddHeader("X-User-Session", session)
                             .Body(JsonMapper.ToJson(param), true)
                             .Build()
                      ).Then(res =>
                      {
                          var code = SGTools.GetIntValue(res, "code", 0);
                          if (code == 0)
                          {
                              return true;
                          }
                          else if (code == 1)
                          {
                              throw new SGException("1203", LanguageExecutor.GetString("CloudStorage_Session_Expired"));
                          }
                          else if (code == 2)
                          {
                              throw new SGException("1204", LanguageExecutor.GetString("CloudStorage_Device_Conflict"));
                          }
                          else
                          {
                              throw new SGException("code == " + code);
                          }
                      }, true);
        }

        /// <summary>
        /// Reading starts or reuses the sync, so the first GetStorage for an account loads the file
        /// and contacts the server. A missing key resolves to null.
        /// </summary>
        public SGPromise<string> GetStorage(AccountInfo account, string key)
        {
            return SGSingleton<CloudStorageManager>.Instance.SyncLocalCloudStorage(account, true).Then(item =>
            {
                return item.GetContent(key);
            }, true);
        }

        /// <summary>
        /// Writes need an existing sync and reject with 1202 otherwise. The file is rewritten only
        /// when the item is marked changed, and the upload happens later on the timer.
        /// </summary>
        public SGPromise<bool> SetStorage(AccountInfo account, string key, string value)
        {
            return SGSingleton<CloudStorageManager>.Instance.SyncLocalCloudStorage(account).Then(item =>
                {
                    item.SetContent(key, value);
                    if (item.isChanged)
                    {
                        SGSingleton<CloudStorageManager>.Instance.SaveLocalStorage(item);
                    }
                    return true;
                }, true);
        }

        public SGPromise<bool> RemoveStorage(AccountInfo account, string key)
        {
            return SGSingleton<CloudStorageManager>.Instance.SyncLocalCloudStorage(account).Then(item =>
                {
                    // Removal is SetContent with null, which deletes the key.
                    item.SetContent(key, null);
                    if (item.isChanged)
                    {
                        SGSingleton<CloudStorageManager>.Instance.SaveLocalStorage(item);
                    }
                    return true;
                }, true);
        }

        public SGPromise<bool> ClearStorage(AccountInfo account)
        {
            return SGSingleton<CloudStorageManager>.Instance.SyncLocalCloudStorage(account).Then(item =>
           {
               // Clearing an already-empty map does not mark the item changed.
               item.ClearContent();
               if (item.isChanged)
               {
                   SGSingleton<CloudStorageManager>.Instance.SaveLocalStorage(item);
               }
               return true;
           }, true);
        }

        /// <summary>
        /// After the cached sync resolves, restarts the timer, so the next automatic pass is a full
        /// interval away. It then runs one upload pass immediately.
        /// </summary>
        public SGPromise<bool> SyncStorage(AccountInfo account)
        {
            return SGSingleton<CloudStorageManager>.Instance.SyncLocalCloudStorage(account).Then(result =>
            {
                SGSingleton<CloudStorageManager>.Instance.StartTimer();
                return SGSingleton<CloudStorageManager>.Instance.OnTimerLoop();
            }, true);
        }

        /// <summary>
        /// Resolves to the item's own dictionary object. Edits made to it directly do not set
        /// isChanged.
        /// </summary>
        public SGPromise<Dictionary<string, string>> GetContent(AccountInfo account)
        {
            return SGSingleton<CloudStorageManager>.Instance.SyncLocalCloudStorage(account, true).Then(item => item.content, true);
        }

        /// <summary>
        /// Stored on the singleton instance, so timer and sync errors reach this action whichever
        /// instance the call is made on.
        /// </summary>
        public void OnSpecialSituation(Action<SGError> action)
        {
            SGSingleton<CloudStorageManager>.Instance.specialAction = action;
        }
    }
}
