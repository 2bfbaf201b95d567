/*
 * Manages the signed-in account. It logs in, switches, binds and unbinds through the server's
 * /auth/user endpoints, keeps the current AccountInfo in memory, stores its accountId and cipher
 * in encrypted files, and calls registered callbacks. Login and switch responses pass through
 * TrimLoginResult, which builds the AccountInfo and runs every Handle. The caller then assigns the
 * result to the private accountInfo property, whose setter saves the cache and notifies Listeners
 * when the roleId changes. Bind and UnBind need a current account and rewrite its channel data in
 * place. SwitchAccount returns an action that commits the new account later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENNERA.LitJson;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    /// <summary>
    /// 账户执行器
    /// </summary>
    public class AccountExecutor : SGSingleton<AccountExecutor>, DebuggerListener
    {
        /// <summary>
        /// Prefix for the SGLog.Info lines written by the login and switch requests and by the
        /// switch commit action.
        /// </summary>
        private static readonly string TAG = "AccountExecutor";

        /// <summary>
        /// old_key holds only the encrypted accountId, and new_key holds encrypted JSON of
        /// accountId and cipher. SaveAccountCache writes or deletes both keys together, and
        /// LoadAccountCache reads new_key first, falling back to old_key.
        /// </summary>
        private readonly string old_key = "rLocalAccount";
        private readonly string new_key = "LocalAccountConfig";
        /// <summary>
        /// Assign this only through the accountInfo setter: a direct write would skip the cache
        /// save and the listener notification.
        /// </summary>
        private AccountInfo _accountInfo;

        /// <summary>
        /// handleExecutor runs Handle callbacks inside TrimLoginResult, before a login result is
        /// stored. listenerExecutor runs Listener callbacks from the accountInfo setter.
        /// </summary>
        private BaseExecutor<Handle> handleExecutor = new BaseExecutor<Handle>();
        private BaseExecutor<Listener> listenerExecutor = new BaseExecutor<Listener>();

        /// <summary>
        /// On each login or switch response, every handle runs with ExecuteType.ChainFlashback and
        /// EndType.AllSuccess before a LoginResult is produced. Each handle gets a MutableCopy of
        /// the new AccountInfo, which has not yet been stored.
        /// </summary>
        public interface Handle : Priority
        {
            /// <summary>
            /// 账户登录前回调
            /// </summary>
            SGPromise<bool> OnAccountDidLogin(AccountInfo info);
        }

        /// <summary>
        /// Called only when the roleId of the stored account changes, including the first login and
        /// DeleteAccount. It receives MutableCopy values of the new and old accounts, and either
        /// may be null.
        /// </summary>
        public interface Listener : Priority
        {
            /// <summary>
            /// 账户改变回调
            /// </summary>
            void OnAccountDidChange(AccountInfo newInfo, AccountInfo oldInfo);
        }


        /// <summary>
        /// [Preserve] keeps Unity's code stripping from removing Init. Registering with
        /// DebuggerExecutor exposes GetDebuggerBlock to the debug panel.
        /// </summary>
        [Preserve]
        protected override void Init()
        {
            DebuggerExecutor.RegisterListener(this);
        }

        #region 缓存模块

        #region 旧数据

        /// <summary>
        /// Reads the legacy file, which holds only an encrypted accountId, so the result has no
        /// cipher. Returns null when the file is missing or empty.
        /// </summary>
        private AccountInfo GetOldAccountCache()
        {
            var a = FileStorageExecutor.ReadFile(old_key);
            if (!string.IsNullOrEmpty(a))
            {
                return new AccountInfo
                {
                    accountId = SecurityUtil.DecryptString(a, null)
                };
            }

            return null;
        }

        #endregion

        #region 读取缓存账户信息

        /// <summary>
        /// Uses the JSON cache under new_key and gives SafeJsonParse a fresh AccountInfo as its
        /// fallback. Without that file it tries the id-only legacy file, then an empty AccountInfo,
        /// so Login has an object to read accountId and cipher from.
        /// </summary>
        private AccountInfo LoadAccountCache()
        {
            var content = FileStorageExecutor.ReadFile(new_key);
            if (!string.IsNullOrEmpty(content))
            {
                return SGTools.SafeJsonParse(SecurityUtil.DecryptString(content, null), new AccountInfo());
            }

            return GetOldAccountCache() ?? new AccountInfo();
        }

        #endregion

        #region 保存账户缓存信息

        private void SaveAccountCache(AccountInfo account)
        {
            // Null is the logout path. Deleting both keys makes HadAccountCache false, and the
            // next Login sends empty credentials.
            if (account == null)
            {
                FileStorageExecutor.DeleteFile(old_key);
                FileStorageExecutor.DeleteFile(new_key);
                return;
            }

            // Only accountId and cipher are stored. Token, role, ban and channel data live in
            // memory only and come back from the next login.
            var cache = new AccountInfo
            {
                accountId = account.accountId,
                cipher = account.cipher
            };
            // Both formats are written on every save, so either reader finds the same accountId.
            FileStorageExecutor.WriteFile(old_key, SecurityUtil.EncryptString(cache.accountId));
            FileStorageExecutor.WriteFile(new_key, SecurityUtil.EncryptString(SGTools.ToJson(cache)));
        }

        #endregion

        #endregion

        #region 账户模块

        /// <summary>
        /// Every login, switch commit and DeleteAccount goes through this setter. It stores a
        /// MutableCopy of the value, rewrites or clears the file cache, then notifies listeners.
        /// </summary>
        private AccountInfo accountInfo
        {
            get => _accountInfo;
            set
            {
                // Kept so the roleIds can be compared and the previous account handed to
                // listeners.
                var oldAccount = _accountInfo;
                _accountInfo = value != null ? value.MutableCopy() : null;
                // Receives the caller's object, not the stored copy. Only its accountId and cipher
                // are read.
                SaveAccountCache(value);
                var roleId = _accountInfo?.roleInfo.roleId;
                // Example: logging in again to role "42" when "42" is stored only rewrites the
                // cache. Two nulls also compare equal, so clearing an empty account notifies no
                // one.
                if (roleId == oldAccount?.roleInfo.roleId)
                {
                    return;
                }

                listenerExecutor.ExecuteConcurrencyAll(listener => listener.OnAccountDidChange(_accountInfo?.MutableCopy(), oldAccount?.MutableCopy()));
            }
        }

        /// <summary>
        /// Resolves the stored instance itself, whereas the public AccountInfoPromise resolves a
        /// MutableCopy. Bind and UnBind rely on this to change the stored account's channels in
        /// place.
        /// </summary>
        private SGPromise<AccountInfo> _accountInfoPromise
        {
            get
            {
                if (_accountInfo == null)
                {
                    return SGPromise<AccountInfo>.Reject(SGException.NotLoginException);
                }

                return SGPromise<AccountInfo>.Resolve(_accountInfo);
            }
        }

        /// <summary>
        /// Splits the server's channel_users list. "shimmer" sets accountId, "gameClient" sets
        /// gameClientId, and every other channel goes into the channel map.
        /// </summary>
        private void UpdateAccountChannels(AccountInfo info, AccountEntity[] channel_users)
        {
            var channels = new Dictionary<AccountChannel, string>();
            foreach (var item in channel_users)
            {
                if (item.channel == "shimmer")
                {
                    info.accountId = item.uid;
                }
                else if (item.channel == "gameClient")
                {
                    info.gameClientId = item.uid;
                }
                else
                {
                    // When SwitchChannel throws, the exception is caught and the entry dropped, so
                    // bindChannels lists only channels the mapper recognises.
                    try
                    {
                        var accountChannel = AccountChannelMapper.SwitchChannel(item.channel);
                        // If a channel appears twice, the later uid wins.
                        channels[accountChannel] = item.uid;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Replaces the previous channel data instead of merging with it. An empty list clears
            // all bound channels.
            info.bindChannelInfo = channels;
            info.bindChannels = channels.Keys.ToArray();
        }

        /// <summary>
        /// Turns a code-0 login or switch response into a LoginResult: builds the AccountInfo,
        /// splits its channels, then waits for the Handle chain.
        /// </summary>
        private SGPromise<LoginResult> TrimLoginResult(JsonData jsonData)
        {
            var server = SGTools.GetJsonData(jsonData, "server");
            var info = new AccountInfo
            {
                cipher = SGTools.GetStringValue(jsonData, "cipher"),
                token = SGTools.GetStringValue(jsonData, "token"),
                token_expire_at = SGTools.GetLongValue(jsonData, "token_expire_at"),
                banInfo = SGTools.GetValue<BanInfo>(jsonData, "ban_info"),
                roleInfo = new AccountRole
                {
                    roleId = SGTools.GetLongValue(jsonData, "role_id").ToString(),
                    shortId = SGTools.GetLongValue(jsonData, "short_id").ToString(),
                    isNew = SGTools.GetBoolValue(jsonData, "is_new"),
                    gateway_url = SGTools.GetStringValue(server, "gateway_url"),
                    server_id = SGTools.GetStringValue(server, "server_id")
                }
            };
            // A missing channel_users array becomes empty, which leaves accountId unset and leads
            // to the throw below.
            var channelUsers = SGTools.GetValue(jsonData, "channel_users", new AccountEntity[0]);
            UpdateAccountChannels(info, channelUsers);
            // accountId is set only from a "shimmer" entry in channel_users.
            if (string.IsNullOrEmpty(info.accountId))
            {
                throw new SGException("accountId == null");
            }


            var param = new AsyncParam<Handle, bool>(ExecuteType.ChainFlashback)
                .SetEndType(EndType.AllSuccess)
                .SetHandle((handle, result) => handle.OnAccountDidLogin(info.MutableCopy()));
            // The handles' bool results are not read. The LoginResult carries info itself, not a
            // copy, and callers store it through the setter.
            return handleExecutor.ExecuteAsync(param)
                .Then(res => new LoginResult
                {
                    accountInfo = info,
                    gateway_url = SGTools.GetStringValue(server, "gateway_url"),
                    server_id = SGTools.GetStringValue(server, "server_id"),
                    status = SGTools.GetStringValue(server, "status"),
                });
        }

        #region 通信

        /// 登录
        private SGPromise<LoginResult> UserLoginNetwork(string uid, string accessToken, string channel)
        {
            // Request building runs inside a Then on an already resolved promise, so it is part of
            // the same chain as the POST and the response-code handling.
            return SGPromise<bool>.Resolve(true).Then(result =>
                {
                    var sysInfo = SystemExecutor.GetSystemInfo();
                    var dict = new Dictionary<string, string>
                    {
                        { "channel", channel },
                        { "param", accessToken },
                        { "open_id", uid },
                        { "package_name", sysInfo.packageName },
                        { "md5", SCodeTool.crcCode }
                    };
                    // Logs the request fields with "param" removed, so the access token stays out
                    // of the log.
                    SGLog.Info(TAG, JsonMapper.ToJson(dict.Where(p => p.Key != "param").ToDictionary(p => p.Key, p => p.Value)));
                    return new SGHttpRequest<JsonData>.Builder()
                        .Url(SettingExecutor.ServerUrl + "/auth/user/login")
                        .Body(JsonMapper.ToJson(dict))
                        .Build();
                }).Then(SGHttp.Post_Promise)
                .Then(res =>
                {
                    var code = SGTools.GetIntValue(res, "code");
                    // 0 continues to TrimLoginResult, 1 to 3 become SGExceptions with codes 1011
                    // to 1013 and localized messages, and any other code becomes a generic "code
                    // == n" exception.
                    switch (code)
                    {
                        case 0:
                            return TrimLoginResult(res);
                        case 1:
                            throw new SGException("1011", LanguageExecutor.GetString("App_Version_Expire"));
                        case 2:
                            throw new SGException("1012", LanguageExecutor.GetString("App_Version_Invalid"));
                        case 3:
                            throw new SGException("1013", LanguageExecutor.GetString("App_Package_illegal"));
                        default:
                            throw new SGException("code == " + code);
                    }
                })
                .Catch(err =>
                {
                    // Tracks the failure with the channel, the uid ("" when null) and a short form
                    // of the error.
                    BI.BIManager.Track("fennera_login_fail", new Dictionary<string, object>
                    {
                        { "acct_channel", channel },
                        { "acct_uid", uid ?? "" },
                        { "acct_error", err.ConciseString() }
                    }, true);
                });
        }

        // 切换用户
        private SGPromise<LoginResult> SwitchUserNetwork(string uid, string accessToken, string channel)
        {
            // Same request flow as UserLoginNetwork but posts to /auth/user/switch. Only code 1
            // has its own error, 1103.
            return SGPromise<bool>.Resolve(true).Then(result =>
                {
                    var sysInfo = SystemExecutor.GetSystemInfo();
                    var dict = new Dictionary<string, string>
                    {
                        { "channel", channel },
                        { "param", accessToken },
                        { "open_id", uid },
                        { "package_name", sysInfo.packageName },
                        { "md5", SCodeTool.crcCode }
                    };
                    SGLog.Info(TAG, JsonMapper.ToJson(dict.Where(p => p.Key != "param").ToDictionary(p => p.Key, p => p.Value)));
                    return new SGHttpRequest<JsonData>.Builder()
                        .Url(SettingExecutor.ServerUrl + "/auth/user/switch")
                        .Body(JsonMapper.ToJson(dict))
                        .Build();
                }).Then(SGHttp.Post_Promise)
                .Then(res =>
                {
                    var code = SGTools.GetIntValue(res, "code");
                    switch (code)
                    {
                        case 0:
                            return TrimLoginResult(res);
                        case 1:
                            throw new SGException("1103", LanguageExecutor.GetString("Account_Not_Exist"));
                        default:
                            throw new SGException("code == " + code);
                    }
                })
                .Catch(err =>
                {
                    BI.BIManager.Track("fennera_switch_fail", new Dictionary<string, object>
                    {
                        { "acct_channel", channel },
                        { "acct_uid", uid ?? "" },
                        { "acct_error", err.ConciseString() }
                    }, true);
                });
        }

        // 绑定
        private SGPromise<AccountEntity[]> UserBindNetwork(string token, string uid, string accessToken,
            string channel)
        {
            // Authenticates with the current account's token in the X-User-Token header. On code 0
            // it returns the server's full channel_users list, which the caller uses to replace
            // the channel data.
            return SGPromise<bool>.Resolve(true).Then(result =>
                {
                    var dict = new Dictionary<string, string>
                    {
                        { "channel", channel },
                        { "open_id", uid },
                        { "param", accessToken }
                    };
                    return new SGHttpRequest<JsonData>.Builder()
                        .Url(SettingExecutor.ServerUrl + "/auth/user/bind")
                        .AddHeader("X-User-Token", token)
                        .Body(JsonMapper.ToJson(dict))
                        .Build();
                }).Then(SGHttp.Post_Promise)
                .Then(res =>
                {
                    var code = SGTools.GetIntValue(res, "code");
                    switch (code)
                    {
                        case 0:
                            return SGTools.GetValue(res, "channel_users", new AccountEntity[0]);
                        case 1:
                            throw new SGException("1111", LanguageExecutor.GetString("Account_Had_Bind"));
                        case 2:
                            throw new SGException("1112", LanguageExecutor.GetString("Account_Had_Userd_Bind"));
                        case 3:
                            throw new SGException("1113", LanguageExecutor.GetString("Account_Had_Bind_Channel"));
                        default:
                            throw new SGException("code == " + code);
                    }
                }).Catch(err => BI.BIManager.Track("fennera_bind_fail", new Dictionary<string, object>
                {
                    { "acct_channel", channel },
                    { "acct_uid", uid ?? "" },
                    { "acct_error", err.ConciseString() }
                }, true));
        }

        // 解绑
        private SGPromise<AccountEntity[]> UserUnbindNetwork(string token, string channel)
        {
            // Sends only the channel name. Its failure event has no uid field because no uid is
            // passed in.
            return SGPromise<bool>.Resolve(true).Then(result =>
                {
                    var dict = new Dictionary<string, string>
                    {
                        { "channel", channel }
                    };
                    return new SGHttpRequest<JsonData>.Builder()
                        .Url(SettingExecutor.ServerUrl + "/auth/user/unbind")
                        .AddHeader("X-User-Token", token)
                        .Body(JsonMapper.ToJson(dict))
                        .Build();
                }).Then(SGHttp.Post_Promise)
                .Then(res =>
                {
                    var code = SGTools.GetIntValue(res, "code");
                    switch (code)
                    {
                        case 0:
                            return SGTools.GetValue(res, "channel_users", new AccountEntity[0]);
                        case 1:
                            throw new SGException("1121", LanguageExecutor.GetString("Account_Not_Bind_Channel"));
                        default:
                            throw new SGException("code == " + code);
                    }
                })
                .Catch(err => BI.BIManager.Track("fennera_unbind_fail", new Dictionary<string, object>
                {
                    { "acct_channel", channel },
                    { "acct_error", err.ConciseString() }
                }, true));
        }

        #endregion

        #endregion

        // 调试controller
        DebuggerBlock DebuggerListener.GetDebuggerBlock()
        {
            // The first three buttons read the in-memory account through the private property,
            // while the cache button reads the files through HadAccountCache.
            return new DebuggerBlock("Unity 账号模块", new Debugger.Item[]
            {
                Debugger.BuildButton("当前账号信息").SetValue("展示").SetListener(() =>
                {
                    KitExecutor.ShowInformationFlow("账号信息", SGTools.GetObjMessageList(accountInfo));
                }),
                Debugger.BuildButton("复制账号信息").SetValue("复制").SetListener(() =>
                {
                    ClipboardExecutor.SetClipboardData(SGTools.ToFormatJson(accountInfo));
                }),
                Debugger.BuildButton("复制token信息").SetValue("复制").SetListener(() =>
                {
                    // Copies "" when no account is stored.
                    ClipboardExecutor.SetClipboardData(accountInfo?.token ?? "");
                }),
                Debugger.BuildButton("账号缓存").SetValue("获取").SetListener(() =>
                {
                    KitExecutor.ShowToast(HadAccountCache ? "存在" : "不存在");
                })
            });
        }

        /// 注册回调
        public static void RegisterHandle(Handle handle)
        {
            // Registers a Handle that will run in TrimLoginResult on later logins and switches.
            Instance.handleExecutor.Register(handle);
        }

        /// 移除账户回调
        public static void RemoveHandle(Handle handle)
        {
            Instance.handleExecutor.UnRegister(handle);
        }

        /// 注册账户改变监听回调
        public static void RegisterListener(Listener listener)
        {
            Instance.listenerExecutor.Register(listener);
        }

        /// 移除账户改变监听回调
        public static void RemoveListener(Listener listener)
        {
            Instance.listenerExecutor.UnRegister(listener);
        }


        /// 获取当前token
        public static string CurToken => AccountInfo?.token;

        /// 获取当前账号
        public static AccountInfo AccountInfo => Instance.accountInfo?.MutableCopy();

        /// 获取当前账号
        public static SGPromise<AccountInfo> AccountInfoPromise
        {
            get
            {
                // AccountInfo gives a MutableCopy. Null means no one is logged in, so the promise
                // is rejected with NotLoginException.
                var info = AccountInfo;
                if (info == null)
                {
                    return SGPromise<AccountInfo>.Reject(SGException.NotLoginException);
                }

                return SGPromise<AccountInfo>.Resolve(info);
            }
        }

        /// 登录账户
        public static SGPromise<LoginResult> Login()
        {
            // Logs in again with the cached credentials. Example: with no cache files, accountId
            // and cipher are null, so the access token JSON has two "" values and the uid passed
            // below is null.
            var accountInfo = Instance.LoadAccountCache();
            var data = new Dictionary<string, string>
            {
                { "open_id", accountInfo.accountId ?? "" },
                { "cipher", accountInfo.cipher ?? "" }
            };
            var accessToken = SGTools.ToJson(data);
            return Instance.UserLoginNetwork(accountInfo.accountId, accessToken, "shimmer")
                .Then(res =>
                {
                    // Stored only after all handles succeeded. The setter saves the cache and may
                    // notify listeners.
                    Instance.accountInfo = res.accountInfo;
                    return res;
                });
        }

        /// 登录账户
        public static SGPromise<LoginResult> LoginWithGameClientId(string gameClientId)
        {
            // Rejects before any network call when the id is null or "".
            if (string.IsNullOrEmpty(gameClientId))
            {
                return SGPromise<LoginResult>.Reject(new SGException("gameClientId is null"));
            }

            var data = new Dictionary<string, string>
            {
                { "open_id", gameClientId }
            };
            var accessToken = SGTools.ToJson(data);
            return Instance.UserLoginNetwork(gameClientId, accessToken, "gameClient")
                .Then(res =>
                {
                    Instance.accountInfo = res.accountInfo;
                    return res;
                });
        }

        /// 登录账户
        public static SGPromise<LoginResult> LoginWithChannel(string channel = null)
        {
            // The third-party login from LoginExecutor supplies the uid, accessToken and channel
            // that are sent to the server unchanged.
            return LoginExecutor.Login(channel)
                .Then(userInfo => Instance.UserLoginNetwork(userInfo.uid, userInfo.accessToken, userInfo.channel))
                .Then(res =>
                {
                    Instance.accountInfo = res.accountInfo;
                    return res;
                });
        }

        /// 绑定账户
        public static SGPromise<bool> Bind(AccountChannel channel)
        {
            // Captured so the later steps can use the stored account's token and then update that
            // same object.
            AccountInfo info = null;
            return Instance._accountInfoPromise
                .Then(result =>
                {
                    info = result;
                    return LoginExecutor.Login(AccountChannelMapper.SwitchString(channel));
                })
                .Then(userInfo => Instance.UserBindNetwork(info.token, userInfo.uid, userInfo.accessToken,
                    userInfo.channel))
                .Then(res =>
                {
                    // Changes the stored account in place without calling the setter, so the file
                    // cache is not rewritten and listeners are not called.
                    Instance.UpdateAccountChannels(info, res);
                    return true;
                });
        }

        /// 解绑账户
        public static SGPromise<bool> UnBind(AccountChannel channel)
        {
            AccountInfo info = null;
            return Instance._accountInfoPromise
                .Then(result =>
                {
                    info = result;
                    return Instance.UserUnbindNetwork(info.token, AccountChannelMapper.SwitchString(channel));
                })
                .Then(res =>
                {
                    // In-place update as in Bind, using the list the server returns after
                    // unbinding.
                    Instance.UpdateAccountChannels(info, res);
                    return true;
                });
        }

        /// 切换账户
        public static SGPromise<Tuple<AccountInfo, Action>> SwitchAccount(AccountChannel channel)
        {
            // Nothing is stored until the returned action runs, except in the same-account case
            // below.
            return LoginExecutor.Login(AccountChannelMapper.SwitchString(channel))
                .Then(userInfo =>
                    Instance.SwitchUserNetwork(userInfo.uid, userInfo.accessToken, userInfo.channel))
                .Then(res =>
                {
                    var info = res.accountInfo;
                    // When the switch lands on the account already logged in, the fresh server
                    // data is stored and the promise rejects with 1101. Listeners fire only if the
                    // roleId differs.
                    if (Instance.accountInfo != null && info.accountId == Instance.accountInfo.accountId)
                    {
                        //  保存
                        Instance.accountInfo = info;
                        var msg = LanguageExecutor.GetString("Account_Had_Login");
                        return SGPromise<Tuple<AccountInfo, Action>>.Reject(new SGException("1101", msg));
                    }

                    // Makes the commit one-shot. Example: calling the action twice stores the
                    // account and logs once, and the second call returns immediately.
                    var isAction = false;
                    Action action = () =>
                    {
                        if (isAction == true)
                        {
                            return;
                        }

                        isAction = true;
                        Instance.accountInfo = info;
                        SGLog.Info(TAG, $"切换账户:{info.accountId}");
                    };
                    // The caller gets a MutableCopy, while the action stores the original info.
                    return SGPromise<Tuple<AccountInfo, Action>>.Resolve(
                        new Tuple<AccountInfo, Action>(info.MutableCopy(), action));
                });
        }

        /// 切换账户(包含云存档数据)
        public static SGPromise<Triple<AccountInfo, Func<string, string>, Action>> SwitchAccountWithCloudStorage(
            AccountChannel channel)
        {
            // Fetches the new account's cloud content before the caller decides whether to run the
            // commit action.
            return SwitchAccount(channel).Then(res =>
            {
                var info = res.x;
                var action = res.y;
                return CloudStorageExecutor.GetContent(info).Then(content =>
                {
                    // Returns null for a missing key instead of throwing.
                    Func<string, string> getArchival = key =>
                    {
                        if (content.ContainsKey(key))
                        {
                            return content[key];
                        }

                        return null;
                    };
                    return
                        SGPromise<Triple<AccountInfo, Func<string, string>, Action>>.Resolve(
                            new Triple<AccountInfo, Func<string, string>, Action>(info, getArchival, action));
                });
            });
        }

        /// 删除账号
        public static void DeleteAccount()
        {
            // Goes through the setter: both cache files are deleted, and listeners get (null, old)
            // if the previous account had a roleId.
            Instance.accountInfo = null;
        }

        /// 是否存在账户缓存
        public static bool HadAccountCache => !string.IsNullOrEmpty(Instance.LoadAccountCache()?.accountId);
    }
}
