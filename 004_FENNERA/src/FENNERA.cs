/*
 * Gathers the SDK's public surface into one static class whose nested static classes group
 * features such as analytics, accounts, ads, storage, payments and UI helpers. Nearly every member
 * forwards its arguments to a matching executor or singleton. Asynchronous operations hand the
 * caller's callback to the executor's result through Complete or WhenComplete rather than
 * returning values. The class declares no fields, so all state lives behind the executors. Only a
 * few members add logic: unpacking account-switch results, a null guard on order verification,
 * pairing Firebase parameter arrays, and filling defaults for the GameAnalytic overloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FENNERA.LitJson;
using FENNERA.BI;
using FENNERA.Executor;
using UnityEngine;

namespace FENNERA
{
    /// <summary>
    /// SG SDK 公共接口类
    /// </summary>
    public static class FENNERA
    {

        /// <summary>
        /// sdk版本号
        /// </summary>
        public static string Version => SettingExecutor.Version;
        
        /// <summary>
        /// sdk服务版本号
        /// </summary>
        public static string ServiceVersion => SettingExecutor.ServiceVersion;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="callback"></param>
        public static void InitSdk(Callback callback = null)
        {
            // Parameterless overload: no settings object reaches the executor. The callback is not
            // called here; it is attached to the executor's result through Complete, so when it
            // runs depends on that result.
            SDKExecutor.InitSdk()
                .Complete(callback);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="param"></param>
        /// <param name="callback"></param>
        public static void InitSdk(SettingParam param, Callback callback = null)
        {
            // Same flow as the parameterless overload, except that the caller's SettingParam goes
            // to the executor unchanged; this facade does no validation of its own.
            SDKExecutor.InitSdk(param)
                .Complete(callback);
        }

        /// <summary>
        /// 系统信息
        /// </summary>
        public static SystemMessage SystemMessage => SystemExecutor.GetSystemInfo();

        /// <summary>
        /// 屏幕信息
        /// </summary>
        public static ScreenInfo ScreenInfo => SystemExecutor.GetScreenInfo();
        
        /// <summary>
        /// 系统语言
        /// </summary>
        public static Language SystemLanguage => LanguageExecutor.SystemLangage;

        /// <summary>
        /// 获取服务端当前时间戳
        /// </summary>
        /// <param name="callback"></param>
        public static void GetServiceTime(Callback<long> callback)
        {
            // The timestamp is never returned synchronously; it reaches the caller only through
            // the Callback<long>, so any code that needs the server time must continue inside that
            // callback.
            SDKExecutor.GetServiceTime()
                .Complete(callback);
        }

        /// <summary>
        /// BI埋点
        /// </summary>
        public static class BI
        {

            /// <summary>
            /// 发送日志
            /// </summary>
            public static void Flush()
            {
                // Flush is the only BI member here that goes through
                // SGSingleton<BIConsumer>.Instance. Every other member calls BIManager statics, so
                // behaviour around sending belongs on the consumer side.
                SGSingleton<BIConsumer>.Instance.Flush();
            }
            
            /// <summary>
            /// 设置埋点开关状态
            /// </summary>
            /// <param name="status">埋点状态</param>
            public static void SetTrackStatus(BITrackStatus status)
            {
                // The status value is passed as given. How later Track calls behave under each
                // BITrackStatus is decided inside BIManager, not in this wrapper.
                BIManager.SetTrackStatus(status);
            }

            /// <summary>
            /// 事件计时器
            /// 后续track会有duration属性,单位秒
            /// </summary>
            /// <param name="eventName"></param>
            public static void TimeEvent(string eventName)
            {
                // Per the summary, later Track calls carry a duration in seconds, so TimeEvent has
                // to be called before the Track it measures. The event name is the only link
                // between the two calls.
                BIManager.TimeEvent(eventName);
            }

            /// <summary>
            /// 上报事件
            /// </summary>
            /// <param name="eventName">事件名称</param>
            /// <param name="properties">事件属性</param>
            public static void Track(string eventName, Dictionary<string, object> properties = null)
            {
                // properties defaults to null so callers may omit it. That null is forwarded as
                // is, leaving BIManager to handle an event with no property set.
                BIManager.Track(eventName, properties);
            }

            /// <summary>
            /// 上报首次事件
            /// </summary>
            /// <param name="eventName">事件名称</param>
            /// <param name="eventId">事件字符串</param>
            /// <param name="properties">事件属性</param>
            public static void TrackFirst(string eventName, string eventId, Dictionary<string, object> properties = null)
            {
                // TrackFirst, TrackUpdate and TrackOverwrite all take an eventId string next to
                // the name. It is forwarded untouched, and null properties are forwarded as null.
                BIManager.TrackFirst(eventName, eventId, properties);
            }

            /// <summary>
            /// 上报可更新事件
            /// </summary>
            /// <param name="eventName">事件名称</param>
            /// <param name="eventId">事件字符串</param>
            /// <param name="properties">事件属性</param>
            public static void TrackUpdate(string eventName, string eventId, Dictionary<string, object> properties = null)
            {
                // Same argument shape as TrackFirst. On this side the only difference is which
                // BIManager method receives the call.
                BIManager.TrackUpdate(eventName, eventId, properties);
            }

            /// <summary>
            /// 上报可重写事件
            /// </summary>
            /// <param name="eventName">事件名称</param>
            /// <param name="eventId">事件字符串</param>
            /// <param name="properties">事件属性</param>
            public static void TrackOverwrite(string eventName, string eventId, Dictionary<string, object> properties = null)
            {
                // Mirrors TrackFirst and TrackUpdate; the name, id and optional properties pass
                // through to the overwrite variant unchanged.
                BIManager.TrackOverwrite(eventName, eventId, properties);
            }

            /// <summary>
            /// 用户属性
            /// </summary>
            public static class UserProperty
            {

                /// <summary>
                /// 账号id
                /// </summary>
                public static string AccountId =>
                    SGSingleton<BIManager>.Instance.accountId;

                /// <summary>
                /// distinct id
                /// </summary>
                public static string DistinctId =>
                    SGSingleton<BIManager>.Instance.distinctId;

                /// <summary>
                /// 设置
                /// </summary>
                /// <param name="properties">对应replace操作</param>
                public static void Set(Dictionary<string, object> properties)
                {
                    // Each user-property operation maps one-to-one onto the BIManager.UserProperty
                    // method of the same name. Per its parameter note this is the replace
                    // operation.
                    BIManager.UserProperty.Set(properties);
                }
                
                /// <summary>
                /// 设置
                /// </summary>
                /// <param name="properties">对应setOnce操作</param>
                public static void SetOnce(Dictionary<string, object> properties)
                {
                    // The parameter note marks this as setOnce, as opposed to Set's replace. The
                    // facade treats both identically; only the target method differs.
                    BIManager.UserProperty.SetOnce(properties);
                }
                
                /// <summary>
                /// 删除
                /// </summary>
                /// <param name="names">属性key列表</param>
                public static void UnSet(List<string> names)
                {
                    // Takes a list of key names rather than a dictionary, because removing
                    // properties needs no values.
                    BIManager.UserProperty.UnSet(names);
                }
                
                /// <summary>
                /// 增加/减少
                /// </summary>
                /// <param name="properties">增加/减少，只支持int/bool/string类型</param>
                public static void Add(Dictionary<string, object> properties)
                {
                    // The parameter note limits values to int, bool or string. No type check
                    // happens here, so that rule is enforced, if at all, inside BIManager.
                    BIManager.UserProperty.Add(properties);
                }

                /// <summary>
                /// 增加
                /// </summary>
                /// <param name="properties">对应append操作</param>
                public static void Append(Dictionary<string, object> properties)
                {
                    // Append and UniqAppend differ only in which BIManager method is called.
                    // UniqAppend's note says it inserts only values not already present.
                    BIManager.UserProperty.Append(properties);
                }
                
                /// <summary>
                /// 增加
                /// </summary>
                /// <param name="properties">仅插入不在其中的属性</param>
                public static void UniqAppend(Dictionary<string, object> properties)
                {
                    // Forwards to the unique-append variant with the same dictionary.
                    BIManager.UserProperty.UniqAppend(properties);
                }

                /// <summary>
                /// 删除用户所有属性
                /// 全是由BI上报用户属性, 没有非BI的的用户属性
                /// </summary>
                public static void Delete() => BIManager.UserProperty.Delete();
                
            }

            /// <summary>
            /// 事件固定属性
            /// </summary>
            public static class SuperProperty
            {
                /// <summary>
                /// 静态固定属性
                /// </summary>
                /// 
                public static Dictionary<string, object> StaticPropertys
                {
                    // The getter returns whatever BIManager.SuperProperty.GetStatic yields. This
                    // wrapper adds no copy or merge of its own.
                    get =>
                        BIManager.SuperProperty.GetStatic();
                    // Assignment passes value straight to SetStatic, null included, so reading and
                    // writing the static properties both go through BIManager.
                    set =>
                        BIManager.SuperProperty.SetStatic(value);
                }

                /// <summary>
                /// 设置动态属性处理
                /// 在每次track时会执行
                /// </summary>
                /// <param name="func"></param>
                public static void SetDynamics(Func<Dictionary<string, object>> func)
                {
                    // The func is handed to BIManager rather than called here. Per the summary it
                    // runs on every track, so its cost is added to each Track call.
                    BIManager.SuperProperty.SetDynamics(func);
                }
            }
            
        }
        
        /// <summary>
        /// 账号模块
        /// </summary>
        public static class Account
        {
            
            /// <summary>
            /// 当前token
            /// </summary>
            public static string CurToken => AccountExecutor.CurToken;
            
            /// <summary>
            /// 有无账号缓存(曾经登录过)
            /// </summary>
            public static bool HadAccountCache => AccountExecutor.HadAccountCache;
            
            /// <summary>
            /// sdk登录
            /// </summary>
            /// <param name="callback"></param>
            public static void Login(Callback<LoginResult> callback)
            {
                // Login takes no arguments at this level. The LoginResult reaches the caller only
                // through the callback attached with Complete.
                AccountExecutor.Login()
                    .Complete(callback);
            }
            
            /// <summary>
            /// sdk登录方法
            /// </summary>
            /// <param name="gameClientId">游戏客户端id(用于3个玩家账号相互绑定测试)
            /// <param name="callback"></param>
            public static void LoginWithGameClientId(string gameClientId, Callback<LoginResult> callback)
            {
                // Same flow as Login, except that the game client id goes to a separate executor
                // method unchanged.
                AccountExecutor.LoginWithGameClientId(gameClientId)
                    .Complete(callback);
            }

            /// <summary>
            /// 渠道登录
            /// </summary>
            /// <param name="callback"></param>
            public static void LoginWithChannel(Callback<LoginResult> callback)
            {
                // Passes a null channel string, unlike the overload below, which converts an
                // AccountChannel. What a null channel means is decided by the executor.
                AccountExecutor.LoginWithChannel(null)
                    .Complete(callback);
            }

            /// <summary>
            /// 指定渠道登录
            /// </summary>
            /// <param name="channel">登录渠道</param>
            /// <param name="callback"></param>
            public static void LoginWithChannel(AccountChannel channel, Callback<LoginResult> callback)
            {
                // AccountChannelMapper.SwitchString turns the enum into the string form this
                // executor method takes. ChannelLogin.ActiveChannels uses the reverse mapping,
                // SwitchChannel.
                AccountExecutor.LoginWithChannel(AccountChannelMapper.SwitchString(channel))
                    .Complete(callback);
            }

            /// <summary>
            /// 获取账号信息
            /// </summary>
            public static AccountInfo GetAccountInfo()
            {
                // Reads the executor's current AccountInfo synchronously with no request made, so
                // the value is whatever the executor holds at the moment of the call.
                return AccountExecutor.AccountInfo;
            }
            
            /// <summary>
            /// 绑定账号的回调
            /// </summary>
            /// <param name="channel">登录渠道</param>
            /// <param name="callback"></param>
            public static void Bind(AccountChannel channel, Callback callback)
            {
                // Bind passes the AccountChannel enum directly, not the string from SwitchString
                // that the login overloads use, so these executor methods take a different
                // parameter type.
                AccountExecutor.Bind(channel)
                    .Complete(callback);
            }
            
            
            /// <summary>
            /// 解绑账号的回调
            /// </summary>
            /// <param name="channel">登录渠道</param>
            /// <param name="callback"></param>
            public static void UnBind(AccountChannel channel, Callback callback)
            {
                 // Mirrors Bind, using the same enum argument and the same Complete pattern.
                 AccountExecutor.UnBind(channel)
                            .Complete(callback);
            }


            /// <summary>
            /// 切换账号
            /// </summary>
            /// <param name="channel">登录渠道</param>
            /// <param name="callback"></param>> 
            public static void SwitchAccount(AccountChannel channel,Callback<AccountInfo ,Action> callback)
            {
                 // WhenComplete is used here instead of Complete because the result is a compound
                 // value that has to be split across the success callback's two arguments. The
                 // handler receives either a result or an exception.
                 AccountExecutor.SwitchAccount(channel)
                    .WhenComplete((res, ex) =>
                    {
                        // A non-null ex means the switch failed. This branch reports the failure
                        // and the return after it keeps res from being read on that path.
                        if (ex != null)
                        {
                            // callback?. allows a null callback: the switch still runs in the
                            // executor and its outcome is simply dropped.
                            callback?.fail(ex.Error);
                            return;
                        }
                        // res.x fills the AccountInfo slot and res.y the Action slot, in the order
                        // Callback<AccountInfo, Action> declares them.
                        callback?.success(res.x,res.y);
                    });
            }
            
            /// <summary>
            /// 切换账号(回调中带锁机制，游戏方必须依次解锁,否则无法继续切换账号)
            /// </summary>
            /// <param name="channel">登录渠道</param>
            /// <param name="callback"></param>> 
            public static void SwitchAccountWithCloudStorage(AccountChannel channel,Callback<AccountInfo,Func<string,string>,Action> callback)
            {
                 // Same unpacking pattern as SwitchAccount, but with a three-part result. Per the
                 // summary, the caller must release each lock it is handed, in turn, or later
                 // switches cannot continue.
                 AccountExecutor.SwitchAccountWithCloudStorage(channel)
                    .WhenComplete((res, ex) =>
                    {
                        if (ex != null)
                        {
                            // The failure path is the same as in SwitchAccount: only fail runs,
                            // with ex.Error, and nothing is unpacked.
                            callback?.fail(ex.Error);
                            return;
                        }
                        // res.x, res.y and res.z fill the AccountInfo, Func<string,string> and
                        // Action parameters in that order; reordering them would no longer match
                        // the callback's types.
                        callback?.success(res.x,res.y,res.z);
                    });
            }
            
            
            /// <summary>
            /// 删除账号
            /// </summary>
            public static void DeleteAccount()
            {
                // There is no callback, so the caller learns nothing from this method about
                // whether the deletion succeeded.
                AccountExecutor.DeleteAccount();
            }
        }

        /// <summary>
        /// 广告模块
        /// </summary>
        public static class Ad
        {
            
            /// <summary>
            /// 广告是否ready
            /// </summary>
            /// <param name="adType">广告类型</param>
            /// <returns></returns>
            public static bool IsReady(AdType adType)
            {
                // A synchronous check. PlayVideoAd and PlayInterAd return nothing, so this is the
                // only direct way to learn readiness before asking to play.
                return AdExecutor.IsReady(adType);
            }

            /// <summary>
            /// 广告展示
            /// </summary>
            /// <param name="adLocation">广告顶针</param>
            public static void PlayVideoAd(string adLocation)
            {
                // The ad type is fixed to Video, and adLocation is passed through as the placement
                // string. Playback results are not returned here; they go to listeners registered
                // through RegisterListener.
                AdExecutor.PlayAd(AdType.Video, adLocation);
            }

            /// <summary>
            /// 插屏展示
            /// </summary>
            /// <param name="adLocation">广告顶针</param>
            public static void PlayInterAd(string adLocation)
            {
                // Same as PlayVideoAd, with the type fixed to AdType.Inter.
                AdExecutor.PlayAd(AdType.Inter, adLocation);
            }

            /// <summary>
            /// 监听广告
            /// </summary>
            /// <param name="listener"></param>
            public static void RegisterListener(AdListener listener)
            {
                // The listener goes straight to AdExecutor, which holds the registrations; this
                // class keeps no list of its own.
                AdExecutor.RegisterListener(listener);
            }
            
            /// <summary>
            /// 取消监听
            /// </summary>
            /// <param name="listener"></param>
            public static void RemoveListener(AdListener listener)
            {
                // Removal is handled by AdExecutor, so pass the same instance that was registered.
                AdExecutor.RemoveListener(listener);
            }
        }

        /// <summary>
        /// 渠道登录
        /// </summary>
        public static class ChannelLogin
        {
            
            /// <summary>
            /// Each read maps the executor's channel strings to AccountChannel values through
            /// SwitchChannel, and ToArray builds a new array every time. Changing the returned
            /// array therefore does not affect the executor, and repeated reads repeat the mapping.
            /// </summary>
            public static AccountChannel[] ActiveChannels =>
                LoginExecutor.ActiveChannels.Select(c => AccountChannelMapper.SwitchChannel(c)).ToArray();
            
            /// <summary>
            /// 登录
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="callback"></param>
            public static void Login(AccountChannel channel, Callback<UserInfo> callback = null)
            {
                // Converts the enum to the executor's string form before calling. The UserInfo
                // arrives through the callback, which defaults to null.
                LoginExecutor.Login(AccountChannelMapper.SwitchString(channel))
                    .Complete(callback);
            }

            /// <summary>
            /// 登出
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="callback"></param>
            public static void Logout(AccountChannel channel, Callback callback = null)
            {
                // Uses the same enum-to-string conversion as Login. Completion is reported through
                // the optional callback.
                LoginExecutor.Logout(AccountChannelMapper.SwitchString(channel))
                    .Complete(callback);
            }

            /// <summary>
            /// 注册监听
            /// </summary>
            /// <param name="listener"></param>
            public static void RegisterListener(ChannelLoginListener listener)
            {
                // global:: is needed because, inside the static class FENNERA, the name FENNERA
                // would bind to that class rather than the namespace. The prefix makes
                // FENNERA.Executor resolve to the namespace.
                global::FENNERA.Executor.LoginExecutor.RegisterListener(listener);
            }

            /// <summary>
            /// 取消监听
            /// </summary>
            /// <param name="listener"></param>
            public static void RemoveListener(ChannelLoginListener listener)
            {
                // Same global:: qualification as RegisterListener. It reaches the executor type
                // that Login and Logout name without qualification through the using directive.
                global::FENNERA.Executor.LoginExecutor.RemoveListener(listener);
            }
        }

        /// <summary>
        /// 渠道存储
        /// </summary>
        public static class ChannelStorage
        {
            
            /// <summary>
            /// 是否会支持
            /// </summary>
            public static bool IsSupport => ChannelStorageExecutor.IsSupport;
            
            
            /// <summary>
            /// 获取存储
            /// </summary>
            /// <param name="key"></param>
            /// <param name="callback"></param>
            public static void GetStorage(string key,Callback<string> callback)
            {
                // Every ChannelStorage operation is asynchronous; the stored string arrives only
                // in the callback. The executor is called without checking IsSupport first, so
                // callers should check it themselves.
                ChannelStorageExecutor.GetStorage(key)
                    .Complete(callback);
            }

            /// <summary>
            /// 设置存储
            /// </summary>
            /// <param name="key"></param>
            /// <param name="value"></param>
            /// <param name="callback"></param>
            public static void SetStorage(string key, string value,Callback callback)
            {
                // Key and value are forwarded unchanged. Success or failure is reported only
                // through the callback.
                ChannelStorageExecutor.SetStorage(key, value)
                    .Complete(callback);
            }

            /// <summary>
            /// 移除存储
            /// </summary>
            /// <param name="key"></param>
            /// <param name="callback"></param>
            public static void RemoveStorage(string key,Callback callback)
            {
                // Removes one key through the executor, reporting the outcome through the
                // callback.
                ChannelStorageExecutor.RemoveStorage(key)
                    .Complete(callback);
            }

            /// <summary>
            /// 清除存储
            /// </summary>
            /// <param name="callback"></param>
            public static void ClearStorage(Callback callback)
            {
                // Takes no key. The executor clears the channel storage and completion is reported
                // through the callback.
                ChannelStorageExecutor.ClearStorage()
                    .Complete(callback);
            }
            
        }

        /// <summary>
        /// 剪贴板
        /// </summary>
        public static class Clipboard
        {

            /// <summary>
            /// 是否支持
            /// </summary>
            public static bool IsSupport => ClipboardExecutor.IsSupport;
            
            /// <summary>
            /// 获取剪贴板数据
            /// </summary>
            /// <param name="callback"></param>
            public static void GetData(Callback<string> callback)
            {
                // Reading is asynchronous and the text arrives in the callback. IsSupport is not
                // consulted before the executor call.
                ClipboardExecutor.GetClipboardData()
                    .Complete(callback);
            }

            /// <summary>
            /// 设置剪贴板数据
            /// </summary>
            /// <param name="content"></param>
            /// <param name="callback"></param>
            public static void SetData(string content,Callback callback)
            {
                // Writes content through the executor. The plain Callback signals completion or
                // failure and carries no data.
                ClipboardExecutor.SetClipboardData(content)
                    .Complete(callback);
            }
            
        }


        /// <summary>
        /// cmp
        /// </summary>
        public static class Cmp
        {

            /// <summary>
            /// cmp用户授权信息
            /// </summary>
            public static CmpAuthority Authority => CmpExecutor.Authority;

            /// <summary>
            /// 重置cmp
            /// </summary>
            public static void ResetCMPSetting() => CmpExecutor.ResetCMPSetting();
            
            /// <summary>
            /// 忘记cmp信息
            /// </summary>
            public static void ForgetMe() => CmpExecutor.ForgetMe();
        }
        
        /// <summary>
        /// 云存储
        /// </summary>
        public static class CloudStorage
        {
            
            /// <summary>
            /// 是否支持
            /// </summary>
            public static bool IsSupport => CloudStorageExecutor.IsSupport;
            
            
            /// <summary>
            /// 获取存储
            /// </summary>
            /// <param name="key"></param>
            /// <param name="callback"></param>
            public static void GetStorage(string key,Callback<string> callback)
            {
                // Same shape as ChannelStorage, but routed to CloudStorageExecutor; the two stores
                // share nothing on this side.
                CloudStorageExecutor.GetStorage(key)
                    .Complete(callback);
            }

            /// <summary>
            /// 设置存储
            /// </summary>
            /// <param name="key"></param>
            /// <param name="value"></param>
            /// <param name="callback"></param>
            public static void SetStorage(string key, string value,Callback callback)
            {
                // Key and value go to the cloud executor unchanged, and the result comes back
                // through the callback.
                CloudStorageExecutor.SetStorage(key, value)
                    .Complete(callback);
            }

            /// <summary>
            /// 移除存储
            /// </summary>
            /// <param name="key"></param>
            /// <param name="callback"></param>
            public static void RemoveStorage(string key,Callback callback)
            {
                // Removes a single key remotely, with completion reported through the callback.
                CloudStorageExecutor.RemoveStorage(key)
                    .Complete(callback);
            }
            
            
            /// <summary>
            /// 同步存储
            /// </summary>
            /// <param name="callback"></param>
            public static void SyncStorage(Callback callback)
            {
                // SyncStorage takes no key: it asks the executor to synchronise the whole store
                // and reports completion through the callback.
                CloudStorageExecutor.SyncStorage().Complete(callback);
            }

            
            /// <summary>
            /// 玩家平台端存档冲突回调
            /// </summary>
            public static void OnSpecialSituation(Action<SGError> action)
            {
                // Registers a handler for save conflicts on the player's platform. The handler is
                // passed to the executor rather than invoked here, and it receives an SGError
                // describing the situation.
                CloudStorageExecutor.OnSpecialSituation(action);
            }
            
        }
        
        
        /// <summary>
        /// 调试器
        /// </summary>
        public static class Debugger
        {

            /// <summary>
            /// 开启调试器
            /// </summary>
            public static void StartShow() => DebuggerExecutor.StartShow();
            
            /// <summary>
            /// 注册监听
            /// </summary>
            /// <param name="listener"></param>
            public static void RegisterListener(DebuggerListener listener)
            {
                // Debugger events reach callers only through listeners held by DebuggerExecutor.
                DebuggerExecutor.RegisterListener(listener);
            }

            /// <summary>
            /// 取消监听
            /// </summary>
            /// <param name="listener"></param>
            public static void RemoveListener(DebuggerListener listener)
            {
                // Removal is done by the executor, so pass the instance that was registered.
                DebuggerExecutor.RemoveListener(listener);
            }
        }

        /// <summary>
        /// 反馈
        /// </summary>
        public static class Feedback
        {

            /// <summary>
            /// 未读数量
            /// </summary>
            public static uint UnReadNum => FeedbackExecutor.UnReadNum;
            
            /// <summary>
            /// 显示反馈
            /// </summary>
            /// <param name="language">多语言</param>
            /// <param name="param">反馈参数</param>
            /// <param name="callback">回掉函数</param>
            public static void ShowFeedbackView(Language language, FeedbackParam param, Callback callback = null)
            {
                // Language and FeedbackParam are passed through unchanged. callback defaults to
                // null, so callers may ignore the outcome.
                FeedbackExecutor.ShowFeedbackView(language, param)
                                .Complete(callback);
            }
        }
        
        /// <summary>
        /// 文件存储
        /// </summary>
        public static class FileStorage
        {
            /// <summary>
            /// 读取文件
            /// </summary>
            /// <param name="fileName">文件名(字符串即可，无需带上后缀)</param>
            /// <returns></returns>
            public static string ReadFile(string fileName)
            {
                // A synchronous read. Per the summary the name is given without an extension, so
                // any suffix or path is added by the executor.
                return FileStorageExecutor.ReadFile(fileName);
            }
            /// <summary>
            /// 写文件
            /// </summary>
            /// <param name="fileName">文件名(字符串即可，无需带上后缀)</param>
            /// <param name="content">写入内容</param>
            public static void WriteFile(string fileName , string content)
            {
                // Writes synchronously and returns nothing, so failures cannot be reported to the
                // caller from this method.
                FileStorageExecutor.WriteFile(fileName , content);
            }
            /// <summary>
            /// 删除指定文件
            /// </summary>
            /// <param name="fileName">文件名(字符串即可，无需带上后缀)</param>
            public static void DeleteFile(string fileName)
            {
                // Deletes a single file by the same extension-less name used for reading and
                // writing.
                FileStorageExecutor.DeleteFile(fileName);
            }
            /// <summary>
            /// 删除指定文件下的所有文件
            /// </summary>
            public static void ClearAllFiles()
            {
                // Takes no name and removes every file the executor manages in its storage area.
                FileStorageExecutor.ClearAllFiles();
            }
        }
        
        /// <summary>
        /// 玩家内购模块（谷歌，苹果，vivo内购相关接口）
        /// </summary>
        public static class IAP
        {
            
            /// <summary>
            /// 注册监听
            /// </summary>
            /// <param name="listener"></param>
            public static void RegisterListener(IAPListener listener)
            {
                // Purchase events reach callers through IAPExecutor's listener registrations.
                IAPExecutor.RegisterListener(listener);
            }

            /// <summary>
            /// 取消监听
            /// </summary>
            /// <param name="listener"></param>
            public static void RemoveListener(IAPListener listener)
            {
                // Removal is done by the executor, so pass the same instance that was registered.
                IAPExecutor.RemoveListener(listener);
            }
            
            /// <summary>
            /// 拉取vivo商品列表
            /// </summary>
            public static void UpdateProducts()
            {
                // Returns nothing. Refreshed product data has to be read afterwards, through
                // GetProductById or GetPriceStr.
                IAPExecutor.UpdateProducts();
            }

            /// <summary>
            /// 点击商品购买
            /// </summary>
            /// <param name="productId">商品id</param>
            /// <param name="extras">透传信息</param>
            /// <param name="custom">自定义类</param>
            public static void BuyProduct(string productId, string extras = null ,IApCustom custom = null)
            {
                // extras and custom default to null and are forwarded as such. This method does
                // not return the purchase outcome.
                IAPExecutor.BuyProduct(productId, extras , custom);
            }
           
            /// <summary>
            /// 发送订单到服务器验证，并闭合订单
            /// </summary>
            /// <param name="resEntity">回调的订单验证信息实体</param>
            public static void VerifyOrder(IAPOrderValidateEntity resEntity)
            {
                // A null entity is dropped silently, with no error, callback or log, so the
                // executor never receives null from this method.
                if (resEntity == null)
                { 
                    return;
                }
                // Only non-null entities reach the executor.
                IAPExecutor.VerifyOrder(resEntity);
            }
            
            /// <summary>
            /// 游戏启动时，检查缓存未完成校验的订单
            /// </summary>
            public static void CheckVerifingOrders()
            {
                // Per the summary it is meant for game start. It takes no arguments and returns
                // nothing, so any follow-up comes from the executor.
                IAPExecutor.CheckVerifingOrders();
            }

            /// <summary>
            /// 根据内购ID获取对应商品信息
            /// </summary>
            /// <returns></returns>
            public static IAPProduct GetProductById(string productId)
            {
                // A synchronous lookup that returns whatever the executor holds for the id, so it
                // depends on product data already being loaded.
                return IAPExecutor.GetProductById(productId);
            }
            
            /// <summary>
            /// 获取商品id对应的价格字符串(带商品单位，如$9.99)
            /// </summary>
            public static string GetPriceStr(string productId)
            {
                // Returns the executor's formatted price string for the id, which per the summary
                // includes the currency symbol.
                return IAPExecutor.GetPriceStr( productId);
            }
            
            /// <summary>
            /// 获取商品id对应的价格字符串(带折扣，如原价(折扣 - 现价)$9.99 -> ￥0.99)
            /// </summary>
            public static string GetPriceStrOrig(string productId , float cutOff)
            {
                // cutOff is forwarded as a float. The summary's example shows the result
                // containing both the original and the discounted price.
                return IAPExecutor.GetPriceStrOrig(productId,cutOff);
            }

            /// <summary>
            /// 是否支持恢复购买接口
            /// </summary>
            public static bool IsSupportRestoreProducts => IAPExecutor.IsSupportRestoreProducts();

            /// <summary>
            /// 恢复非消耗性商品
            /// </summary>
            /// <param name="callback"></param>
            public static void RestoreNonConsumeProducts(Callback<IAPProduct[]> callback)
            {
                // Restored products arrive as an array through the callback. Check
                // IsSupportRestoreProducts before calling, because no check is made here.
                IAPExecutor.RestoreNonConsumeProducts()
                    .Complete(callback);
            }
        }
        
        
        /// <summary>
        /// Kit工具集
        /// </summary>
        public static class Kit
        {
            
            /// <summary>
            /// 设置字体
            /// 默认所有显示字体为思源黑体
            /// 使用自定义字体需要统一设置字体， 并且尽量开始阶段设置，以免造成部分ui组件没有设置字体
            /// </summary>
            /// <param name="font">需要设置的字体</param>
            public static void SetFont(Font font)
            {
                // Per the summary, set the font once and early, since UI components created before
                // this call may keep the default font.
                KitExecutor.SetFont(font);
            }
            
            /// <summary>
            /// 接入方使用的loading加载弹窗
            /// </summary>
            public static void StartLoading(string message = null)
            {
                // message defaults to null, and that null is forwarded as is.
                KitExecutor.StartLoading(message);
            }
            
            /// <summary>
            /// 关闭loading加载弹窗
            /// </summary>
            public static void StopLoading()
            {
                // Closes the popup opened by StartLoading.
                KitExecutor.StopLoading();
            }

            /// <summary>
            /// 展示Toast提示框
            /// </summary>
            /// <param name="message">提示文字</param>
            /// <param name="duration">持续时长,单位毫秒</param>
            /// <param name="type">Toast类型，图片+提示文字</param>
            public static void ShowToast(string message, int duration = 1000, ToastType type = ToastType.White)
            {
                // duration is in milliseconds, so the default of 1000 shows the toast for one
                // second.
                KitExecutor.ShowToast(message, duration, type);
            }
            
            /// <summary>
            /// 展示Toast提示框
            /// </summary>
            /// <param name="message">提示文字</param>
            /// <param name="type">Toast类型，图片+提示文字</param>
            public static void ShowToast(string message, ToastType type)
            {
                // Delegates to the three-argument overload with a literal 1000. That literal is
                // separate from the other overload's default, so the two must be kept in step by
                // hand.
                ShowToast(message, 1000, type);
            }
            /// <summary>
            /// 展示模式提示框
            /// </summary>
            /// <param name="title">标题</param>
            /// <param name="content">内容</param>
            /// <param name="btns">按钮文本数组</param>
            /// <param name="onClick">点击回调，返回值表示点击了第几个按钮</param>
            public static void ShowModal(string title, string content, string[] btns, Action<int> onClick)
            {
                // onClick receives an int that identifies the pressed button within btns. The
                // executor shows the modal and calls it later.
                KitExecutor.ShowModal(title, content, btns, onClick);
            }
            /// <summary>
            /// 展示信息流输入控件
            /// </summary>
            /// <param name="title">任务标题</param>
            /// <param name="contents">内容选择数组,不传则无选择</param>
            /// <param name="isAllowSearch">是否允许搜索</param>
            /// <returns></returns>
            public static Action<string> ShowInformationFlow(string title, string[] contents = null, bool isAllowSearch = false)
            {
               // The only Kit member that returns something: the executor's Action<string> goes
               // back to the caller. contents defaults to null for a control with no choices.
               return KitExecutor.ShowInformationFlow(title, contents , isAllowSearch);
            }
            /// <summary>
            /// 展示单项选择提示框
            /// </summary>
            /// <param name="title">任务标题</param>
            /// <param name="contents">内容选择数组</param>
            /// <param name="selecteIndex">默认选择的选项序号</param>
            /// <param name="action">点击后返回点击的索引</param>
            /// <param name="isAllowSearch">是否允许搜索</param>
            public static void ShowSelectMenu(string title, string[] contents, int selecteIndex, Action<int> action, bool isAllowSearch = false)
            {
                // selecteIndex sets the option shown as selected. The index of the chosen option
                // comes back through action.
                KitExecutor.ShowSelectMenu(title, contents, selecteIndex, action, isAllowSearch);
            }
        }

        /// <summary>
        /// 排行榜
        /// </summary>
        public static class Leaderboard
        {
            /// <summary>
            /// 获取排行榜详情（详情包括排行榜创建的维度和规则,只能获取当前游戏的排行榜，无法获取其他游戏的排行榜）
            /// </summary>
            /// <param name="lbId">排行榜Id</param>
            /// <param name="callback">获取排行榜详情的回调函数</param>
            public static void GetLeaderboardDetail(string lbId, Callback<LBDetail> callback)
            {
                // Details arrive as an LBDetail in the callback. Per the summary, only
                // leaderboards of the current game can be queried.
                LeaderboardExecutor.GetLeaderboardDetail(lbId)
                                   .Complete(callback);
            }
            
            
            /// <summary>
            /// 获取当前游戏的所有排行榜详情
            /// </summary>
            /// <param name="callback">获取所有排行榜详情的回调函数</param>
            public static void GetAllLeaderboardDetail(Callback<LBDetail[]> callback)
            {
                // Same as GetLeaderboardDetail without an id; the callback receives an array of
                // LBDetail.
                LeaderboardExecutor.GetAllLeaderboardDetail()
                                   .Complete(callback);
            }
            
            /// <summary>
            /// 获取排行榜内的排行(只能查询当前游戏排行榜，无法查询其他游戏排行)
            /// </summary>
            /// <param name="lbId">排行榜id</param>
            /// <param name="subId">一个区服的子ID(根据排行榜维度分配的id)</param>
            /// <param name="offset">排行数量</param>
            /// <param name="limit">拉取人数上限
            /// <param name="queryCaller">是否在排行中返回自己的成绩信息</param>
            /// <param name="callback">获取排行榜内排行数据的结果回调函数</param>
            public static void GetRankMembers(string lbId, long subId, uint offset, uint limit, bool queryCaller, Callback<LBListReply> callback)
            {
                // offset and limit are uint, so negative values cannot be passed. queryCaller asks
                // for the caller's own entry to be included in the LBListReply.
                LeaderboardExecutor.GetRankMembers(lbId, subId, offset, limit, queryCaller)
                                   .Complete(callback);
            }
            
            /// <summary>
            /// 获取排行榜内排行(用于获取当前玩家的成绩信息)
            /// </summary>
            /// <param name="lbId">排行榜id</param>
            /// <param name="subId">一个区服的子ID(根据排行榜维度分配的id)</param>
            /// <param name="callback">获取排行榜内排行数据的结果回调函数</param>
            public static void GetMember(string lbId, long subId, Callback<LBMemberReply> callback)
            {
                // Passes a null uid. Per the two overloads' summaries, this form queries the
                // current player's own entry.
                GetMember(lbId, subId, null, callback);
            }
            
            /// <summary>
            /// 获取排行榜内排行(用于获取玩家的成绩信息)
            /// </summary>
            /// <param name="lbId">排行榜id</param>
            /// <param name="subId">一个区服的子ID(根据排行榜维度分配的id)</param>
            /// <param name="uid">玩家uid</param>
            /// <param name="callback">获取排行榜内排行数据的结果回调函数</param>
            public static void GetMember(string lbId, long subId, string uid, Callback<LBMemberReply> callback)
            {
                // lbId, subId and uid are forwarded unchanged, and the member data arrives as an
                // LBMemberReply.
                LeaderboardExecutor.GetMember(lbId, subId, uid)
                                   .Complete(callback);
            }

            /// <summary>
            /// 获取排行榜的上报限制(次数，间隔)
            /// </summary>
            /// <param name="lbId">排行榜id</param>
            /// <param name="callback">获取排行榜的上报限制结果回调函数</param>
            public static void GetReportLimit(string lbId, Callback<LBReportLimit> callback)
            {
                // Returns the leaderboard's reporting limits, count and interval, through the
                // callback.
                LeaderboardExecutor.GetReportLimit(lbId)
                                   .Complete(callback);
            }
            
            /// <summary>
            /// 直接上传自己的排行数据到后台，解决游戏重置数据无法上报的问题
            /// </summary>
            /// <param name="lbId">排行榜id</param>
            /// <param name="subId">一个区服的子ID(根据排行榜维度分配的id)</param>
            /// <param name="score">玩家本次上传分数</param>
            /// <param name="attachment">玩家附加的字符串(附件)</param>
            /// <param name="callback">获取排行榜内排行数据的结果回调函数</param>

            public static void SetMember(string lbId, long subId, long score, string attachment, Callback<LBMemberReply> callback)
            {
                // SetMember writes an absolute score, while UpdateMember adds incr. Both reply
                // with LBMemberReply.
                LeaderboardExecutor.SetMember(lbId, subId, score, attachment)
                                   .Complete(callback);
            }
            
            /// <summary>
            /// 排行榜成绩递增
            /// </summary>
            /// <param name="lbId">排行榜id</param>
            /// <param name="subId">一个区服的子ID(根据排行榜维度分配的id)</param>
            /// <param name="incr">玩家本次上传分数增量</param>
            /// <param name="callback">获取排行榜内排行数据的结果回调函数</param>

            public static void UpdateMember(string lbId, long subId, long incr, Callback<LBMemberReply> callback)
            {
               // Passes a null attachment to the five-argument overload.
               UpdateMember(lbId, subId, incr, null, callback);
            }
            
            /// <summary>
            /// 排行榜成绩递增
            /// </summary>
            /// <param name="lbId">排行榜id</param>
            /// <param name="subId">一个区服的子ID(根据排行榜维度分配的id)</param>
            /// <param name="incr">玩家本次上传分数增量</param>
            /// <param name="attachment">玩家附加的字符串(附件)</param>
            /// <param name="callback">获取排行榜内排行数据的结果回调函数</param>
            public static void UpdateMember(string lbId, long subId, long incr,string attachment, Callback<LBMemberReply> callback)
            {
               // The increment and the attachment go to the executor unchanged. A negative incr is
               // not rejected here.
               LeaderboardExecutor.UpdateMember(lbId, subId, incr, attachment)
                                  .Complete(callback);
            }

            /// <summary>
            /// 获取被举报状态
            /// </summary>
            /// <param name="callback">获取排行榜被举报数据的结果回调函数</param>
            public static void GetBanState(Callback<LBBanDetail> callback)
            {
                // Takes no leaderboard id. The ban state arrives as an LBBanDetail.
                LeaderboardExecutor.GetBanState()
                                   .Complete(callback);
            }
        }
        
         /// <summary>
        /// 本地推送
        /// </summary>
        public static class LocalNotification
        {

            /// <summary>
            /// 是否支持
            /// </summary>
            public static bool IsSupport => LocalNotificationExecutor.IsSupport;

            /// <summary>
            /// 发起一个本地推送
            /// </summary>
            /// <param name="name">推送名称，相同的推送名称会被覆盖</param>
            /// <param name="param">推送参数</param>
            /// <param name="callback">回调</param>
            public static void Schedule(string name, LocalNotificationParam param, Callback callback)
            {
                // Per the parameter note, scheduling under a name already in use replaces the
                // earlier notification, so names act as keys.
                LocalNotificationExecutor.Schedule(name, param)
                                         .Complete(callback);
            }

            /// <summary>
            /// 根据推送名称取消推送
            /// </summary>
            /// <param name="name">推送名称，与Schedule名称相同</param>
            public static void Cancel(string name,Callback callback)
            {
                // Cancel has to be given the same name that was used with Schedule.
                LocalNotificationExecutor.Cancel(name)
                                         .Complete(callback);
            }

            /// <summary>
            /// 取消全部推送
            /// </summary>
            /// <param name="callback">回调</param>
            public static void CancelAll(Callback callback)
            {
                // Cancels every scheduled notification, with completion reported through the
                // callback.
                LocalNotificationExecutor.CancelAll()
                                         .Complete(callback);
            }
        }
        
        
        /// <summary>
        /// sg自研日志
        /// </summary>
        public static class Log
        {
            
            /// <summary>
            /// 输出info类型日志
            /// </summary>
            /// <param name="TAG">日志类型分类，用于查询对应类型日志</param>
            /// <param name="msg">输出信息的详细内容</param>
            public static void Info(string TAG, string msg)
            {
                // TAG and msg go to SGLog unchanged. Per the parameter note, TAG is used to filter
                // logs by category.
                SGLog.Info(TAG, msg);
            }

            /// <summary>
            /// 输出warning类型日志
            /// </summary>
            /// <param name="TAG">日志类型分类，用于查询对应类型日志</param>
            /// <param name="msg">输出信息的详细内容</param>
            public static void Warning(string TAG, string msg)
            {
                // Same forwarding as Info, at warning level.
                SGLog.Warning(TAG, msg);
            }

            /// <summary>
            /// 输出error类型日志
            /// </summary>
            /// <param name="TAG">日志类型分类，用于查询对应类型日志</param>
            /// <param name="msg">输出信息的详细内容</param>
            public static void Error(string TAG, string msg)
            {
                // Same forwarding as Info, at error level.
                SGLog.Error(TAG, msg);
            }
            
        }

        /// <summary>
        /// 站内信
        /// </summary>
        public static class Mail
        {

            /// <summary>
            /// 新邮件数量
            /// </summary>
            public static int NewMailCount => MailExecutor.NewMailCount;

            /// <summary>
            /// 注册监听
            /// </summary>
            /// <param name="mailListener"></param>
            public static void RegisterListener(IMailListener mailListener)
            {
                // Mail events reach callers through listeners held by MailExecutor.
                MailExecutor.RegisterListener(mailListener);
            }

            /// <summary>
            /// 取消监听
            /// </summary>
            /// <param name="mailListener"></param>
            public static void RemoveListener(IMailListener mailListener)
            {
                // Removal is done by the executor, so pass the listener that was registered.
                MailExecutor.RemoveListener(mailListener);
            }
            
            /// <summary>
            /// 玩家登录邮件服务器(开启邮件轮询)
            /// </summary>
            /// <param name="serverID">区服ID</param>
            /// <param name="lang">语言</param>
            /// <param name="loginCallback">收到VERIFIED验证通过后回调</param>
            public static void PlayerLoginMail(string serverID, Language lang, Callback<string> loginCallback)
            {
                // Per the summary this starts mail polling. The string result arrives through
                // loginCallback once the server answers VERIFIED.
                MailExecutor.PlayerLoginMail(serverID, lang)
                            .Complete(loginCallback);
            }

            /// <summary>
            /// 玩家拉取邮件列表
            /// </summary>
            /// <param name="latestMailID">最新邮件ID</param>
            /// <param name="limit">每次拉取数量限制</param>
            /// <param name="callback">请求的回调</param>
            public static void PlayerListMail(long latestMailID, int limit, Callback<ListMailReply> callback)
            {
                // latestMailID and limit are forwarded unchanged for paging through the mail list.
                MailExecutor.PlayerListMail(latestMailID, limit)
                            .Complete(callback);
            }

            /// <summary>
            /// 玩家获取邮件
            /// </summary>
            /// <param name="mailIDs">邮件IDs</param>
            /// <param name="callback">请求的回调</param>
            public static void PlayerGetMail(long[] mailIDs, Callback<GetMailReply> callback)
            {
                // Every per-mail operation takes an array of ids, so several mails can be handled
                // in one request.
                MailExecutor.PlayerGetMail(mailIDs)
                            .Complete(callback);
            }

            /// <summary>
            /// 玩家读取邮件
            /// </summary>
            /// <param name="mailIDs">邮件IDs</param>
            /// <param name="callback">请求的回调</param>
            public static void PlayerReadMail(long[] mailIDs, Callback<ReadMailReply> callback)
            {
                // Marks the given mails as read, with the result arriving as a ReadMailReply.
                MailExecutor.PlayerReadMail(mailIDs)
                            .Complete(callback);
            }

            /// <summary>
            /// 玩家领取附件
            /// </summary>
            /// <param name="mailIDs">邮件IDs</param>
            /// <param name="callback">请求的回调</param>
            public static void PlayerClaimMail(long[] mailIDs, Callback<ClaimMailReply> callback)
            {
                // Claims attachments for the given ids, with the result arriving as a
                // ClaimMailReply.
                MailExecutor.PlayerClaimMail(mailIDs)
                            .Complete(callback);
            }

            /// <summary>
            /// 玩家删除邮件
            /// </summary>
            /// <param name="mailIDs">邮件IDs</param>
            /// <param name="callback">请求的回调</param>
            public static void PlayerRemoveMail(long[] mailIDs, Callback<RemoveMailReply> callback)
            {
                // Removes the given mails, with the result arriving as a RemoveMailReply.
                MailExecutor.PlayerRemoveMail(mailIDs)
                            .Complete(callback);
            }
        }

        /// <summary>
        /// 公告
        /// </summary>
        public static class Notice
        {

            /// <summary>
            /// 获取公告列表
            /// </summary>
            /// <param name="callback">返回的公告列表</param>
            public static void GetNotices(Callback<NoticeItem[]> callback)
            {
                // Takes no arguments. The notices arrive as an array through the callback.
                NoticeExecutor.GetNotices()
                              .Complete(callback);
            }
        }

        /// <summary>
        /// 隐私政策
        /// </summary>
        public static class PrivacyPolicy
        {

            /// <summary>
            /// 是否支持
            /// </summary>
            public static bool IsSupport => PrivacyPolicyExecutor.IsSupport;

            /// <summary>
            /// 隐私政策条目
            /// </summary>
            public static PrivacyPolicyItem[] PrivacyPolicyItems => PrivacyPolicyExecutor.PrivacyPolicyItems;

            /// <summary>
            /// 显示隐私协议设置
            /// </summary>
            /// <param name="callback"></param>
            public static void ShowPrivacyPolicySetting(Callback callback = null)
            {
                // No language is given here; the overload below passes one explicitly.
                PrivacyPolicyExecutor.ShowPrivacyPolicySetting()
                                     .Complete(callback);
            }

            /// <summary>
            /// 显示隐私协议设置(使用指定语言)
            /// </summary>
            /// <param name="language">语言</param>
            /// <param name="callback"></param>
            public static void ShowPrivacyPolicySetting(Language language, Callback callback = null)
            {
                // Same as the parameterless form, but with the language forwarded to the executor.
                PrivacyPolicyExecutor.ShowPrivacyPolicySetting(language)
                                     .Complete(callback);
            }

            /// <summary>
            /// 显示隐私协议内容
            /// </summary>
            /// <param name="item">隐私协议条目</param>
            /// <param name="callback"></param>
            public static void ShowPrivacyPolicyItem(PrivacyPolicyItem item, Callback callback = null)
            {
                // item is normally one of the PrivacyPolicyItems entries. It is passed through as
                // given.
                PrivacyPolicyExecutor.ShowPrivacyPolicyItem(item)
                                     .Complete(callback);
            }

            /// <summary>
            /// 显示隐私协议内容(使用指定语言)
            /// </summary>
            /// <param name="item">隐私协议条目</param>
            /// <param name="language">语言</param>
            /// <param name="callback"></param>
            public static void ShowPrivacyPolicyItem(PrivacyPolicyItem item, Language language, Callback callback = null)
            {
                // Adds an explicit language to the item display.
                PrivacyPolicyExecutor.ShowPrivacyPolicyItem(item, language)
                                     .Complete(callback);
            }
        }
        
        /// <summary>
        /// 兑换码模块（礼包码）
        /// </summary>
        public static class RedeemCode
        {
            
            /// <summary>
            /// 兑换方法
            /// </summary>
            /// <param name="code">兑换码</param>
            /// <param name="callback">兑换回调</param>
            public static void Redeem(string code, Callback<string> callback)
            {
                // The code goes through unchanged, and the string result arrives in the callback.
                RedeemCodeExecutor.Redeem(code)
                    .Complete(callback);
            }
        }

        /// <summary>
        /// 敏感词检测
        /// </summary>
        public static class SensitiveWords
        {

            /// <summary>
            /// 敏感词检测
            /// </summary>
            /// <param name="language">语言</param>
            /// <param name="content">待检测文本</param>
            /// <param name="callback">回调，检测结果</param>
            public static void VerificationWords(Language language, string content, Callback<SensitiveWordsResult> callback)
            {
                // Checks content against a single language, with the result arriving as a
                // SensitiveWordsResult.
                SensitiveWordsExecutor.VerificationWords(language, content)
                                      .Complete(callback);
            }
            
            /// <summary>
            /// 敏感词检测（多语言）
            /// </summary>
            /// <param name="languages">语言（检测结果取并集（只要有一种语言不属于敏感词，就判定为不是敏感词））</param>
            /// <param name="content">待检测文本</param>
            /// <param name="callback">回调，检测结果</param>
            public static void VerificationWords(Language[] languages, string content, Callback<SensitiveWordsResult> callback)
            {
                // Per the parameter note, results are combined across languages, so content counts
                // as sensitive only when every language flags it.
                SensitiveWordsExecutor.VerificationWords(languages, content)
                                      .Complete(callback);
            }

            /// <summary>
            /// 敏感词检测（系统语言）
            /// </summary>
            /// <param name="content">待检测文本</param>
            /// <param name="callback">回调，检测结果</param>
            public static void VerificationWords(string content, Callback<SensitiveWordsResult> callback)
            {
                // With no language given, per the summary the system language is used.
                SensitiveWordsExecutor.VerificationWords(content)
                                      .Complete(callback);
            }

            /// <summary>
            /// 清除内存缓存（全部语言）
            /// </summary>
            public static void ClearMemoryCache()
            {
                // Clears cached word data for every language.
                SensitiveWordsExecutor.ClearMemoryCache();
            }

            /// <summary>
            /// 清除内存缓存
            /// </summary>
            /// <param name="language">语言</param>
            public static void ClearMemoryCache(Language language)
            {
                // Clears cached word data for one language only.
                SensitiveWordsExecutor.ClearMemoryCache(language);
            }

            /// <summary>
            /// 清除内存缓存（多语言）
            /// </summary>
            /// <param name="languages">语言</param>
            public static void ClearMemoryCache(Language[] languages)
            {
                // Clears cached word data for each language in the array.
                SensitiveWordsExecutor.ClearMemoryCache(languages);
            }
        }

        /// <summary>
        /// 分享
        /// </summary>
        public static class Share
        {

            /// <summary>
            /// 是否支持接口
            /// </summary>
            public static bool IsSupport => ShareExecutor.IsSupport;

            /// <summary>
            /// 获取分享配置
            /// </summary>
            public static ShareObject[] ShareConfig => ShareExecutor.GetShareConfig();

            /// <summary>
            /// 主动分享
            /// </summary>
            /// <param name="callback">回调</param>
            public static void ShareAppMessage(Callback<ShareObject> callback)
            {
                // Passes a null shareId to the two-argument overload.
                ShareAppMessage(null, callback);
            }
            
            /// <summary>
            /// 主动分享
            /// </summary>
            /// <param name="shareId">分享ID</param>
            /// <param name="callback">回调</param>
            public static void ShareAppMessage(string shareId, Callback<ShareObject> callback)
            {
                // shareId is forwarded unchanged, and the resulting ShareObject arrives in the
                // callback.
                ShareExecutor.ShareAppMessage(shareId)
                             .Complete(callback);
            }

            /// <summary>
            /// 被动关联回掉函数
            /// </summary>
            /// <param name="callback"></param>
            public static void OnShareAppMessage(Func<string> callback)
            {
                // The Func<string> is given to the executor rather than called here. The executor
                // decides when to invoke it and uses the string it returns.
                ShareExecutor.OnShareAppMessage(callback);
            }

            /// <summary>
            /// 注册监听
            /// </summary>
            /// <param name="listener"></param>
            public static void RegisterListener(ShareListener listener)
            {
                // Share events reach callers through listeners held by ShareExecutor.
                ShareExecutor.RegisterListener(listener);
            }

            /// <summary>
            /// 取消监听
            /// </summary>
            /// <param name="listener"></param>
            public static void RemoveListener(ShareListener listener)
            {
                // Removal is done by the executor, so pass the same instance that was registered.
                ShareExecutor.RemoveListener(listener);
            }
        }
        
        /// <summary>
        /// 快捷方式
        /// </summary>
        public static class Shortcut
        {
            
            /// <summary>
            /// 是否支持
            /// </summary>
            public static bool IsSupport => ShortcutExecutor.IsSupport;

            /// <summary>
            /// 是否已添加启动快捷方式
            /// </summary>
            /// <returns></returns>
            public static void IsInstall(Callback<bool> callback)
            {
                // Despite the returns tag, this method returns void; the answer comes through the
                // Callback<bool>.
                ShortcutExecutor.IsInstall()
                                .Complete(callback);
            }

            /// <summary>
            /// 添加启动快捷方式
            /// </summary>
            /// <returns></returns>
            public static void Install(Callback callback)
            {
                // Install completion or failure is reported through the plain Callback.
                ShortcutExecutor.Install()
                                .Complete(callback);
            }
        }

        /// <summary>
        /// 侧边栏
        /// </summary>
        public static class Siderbar
        {

            /// <summary>
            /// 是否支持
            /// </summary>
            public static bool IsSupport => SiderbarExecutor.IsSupport;


            /// <summary>
            /// 查询是否来自侧边栏
            /// </summary>
            public static void IsLaunchFromSiderbar(Callback<bool> callback)
            {
                // The bool result arrives through the callback rather than being returned.
                SiderbarExecutor.IsLaunchFromSiderbar()
                                .Complete(callback);
            }

            /// <summary>
            /// 跳转侧边栏
            /// </summary>
            public static void NavigateToSiderbar(Callback callback = null)
            {
                // callback defaults to null and is handed to Complete as is.
                SiderbarExecutor.NavigateToSiderbar()
                                .Complete(callback);
            }
        }
        
        ///<summary>
        /// 统计模块
        /// </summary>
        public static class Statist
        {
            /// <summary>
            /// 上报广告事件
            /// </summary>
            /// <param name="adEventType">广告事件类型</param>
            /// <param name="adLocation">广告位置</param>
            /// <param name="eventDatas">事件参数</param>
            public static void Event_AD(AdEventType adEventType, string adLocation, List<EventData> eventDatas)
            {
                // global:: is needed because, inside this method, the bare name Event_AD would
                // refer to the method itself. The qualification reaches the Executor type of the
                // same name, which is built from the three arguments.
                StatistExecutor.Event_AD(new global::FENNERA.Executor.Event_AD
                {
                    // The enum, the location and the caller's list are copied into the object one
                    // to one, with no conversion.
                    adEventType = adEventType,
                    adLocation = adLocation,
                    eventDatas = eventDatas
                });
            }

            /// <summary>
            /// 上报日志事件
            /// </summary>
            /// <param name="level">日志等级</param>
            /// <param name="message">日志内容</param>
            public static void Event_Log(ErrorSeverity level, string message)
            {
                // The ErrorSeverity value is cast to its underlying int because the executor takes
                // an int level.
                StatistExecutor.Event_Log((int)level, message);
            }

            /// <summary>
            /// adjust统计工具类
            /// </summary>
            public static class Adjust
            {
                /// <summary>
                /// 请求adid
                /// </summary>
                public static void RequestAdjustAdId(Callback<string> callback)
                {
                    // Adid is read as a property of the executor, and Complete is called on its
                    // value, so the callback attaches to whatever that property yields.
                    AdjustExecutor.Adid.Complete(callback);
                }
                

                /// <summary>
                /// 获取谷歌广告商id
                /// </summary>
                public static void RequestGoogleAdId(Callback<string> callback)
                {
                    // Same pattern as RequestAdjustAdId, using the executor's GoogleAdId property.
                    AdjustExecutor.GoogleAdId.Complete(callback);
                }
                /// <summary>
                /// 请求归因
                /// </summary>
                public static void RequestAttribution(Callback<AdjustAttribution> callback)
                {
                    // Same pattern, using the executor's AdjustAttribution property; the result
                    // arrives as AdjustAttribution.
                    AdjustExecutor.AdjustAttribution.Complete(callback);
                }

                
                /// <summary>
                /// 自定义事件
                /// </summary>
                /// <param name="token">事件码</param>
                public static void Event_Custom(string token)
                {
                    // The token is the only argument; no parameters or revenue are attached.
                    AdjustExecutor.CustomEvent(token);
                }

                /// <summary>
                /// 广告收益或内购归因（广告收益或内购成功后上报）
                /// </summary>
                /// <param name="token">事件码</param>
                /// <param name="price">价格</param>
                /// <param name="currency">货币类型，如：USD/CNY</param>
                /// <param name="transactionId">订单号</param>
                public static void Event_Revenue(string token, float price, string currency, string transactionId)
                {
                    // All four values go through unchanged: price as a float and currency as a
                    // code such as USD.
                    AdjustExecutor.Event_Revenue(token , price , currency , transactionId);
                }
            }
            
            /// <summary>
            /// FireBase统计工具集
            /// </summary>
            public static class FireBase
            {
                /// <summary>
                /// 获取appInstanceId
                /// </summary>
                public static void GetAppInstanceId(Callback<string> callback)
                {
                    // Same property-then-Complete pattern as the Adjust ids.
                    FirebaseExecutor.AppInstanceId.Complete(callback);
                        
                }
                /// <summary>
                /// 获取firebaseInstallId
                /// </summary>
                public static void GetFirebaseInstallId(Callback<string> callback)
                {
                    // The install id arrives through the callback once the executor's result
                    // completes.
                    FirebaseExecutor.FirebaseInstallId.Complete(callback);
                }
                /// <summary>
                /// 设置玩家ID
                /// </summary>
                /// <param name="userId">玩家ID</param>
                public static void SetUserId(string userId)
                {
                    // The id goes to the executor unchanged and returns nothing.
                    FirebaseExecutor.SetUserId(userId);
                }
                /// <summary>
                /// 设置玩家属性
                /// </summary>
                /// <param name="name">属性名称</param>
                /// <param name="value">属性值</param>
                public static void SetUserProperty(string name , string value)
                {
                    // name and value are forwarded unchanged. No length or format check is made
                    // here.
                    FirebaseExecutor.SetUserProperty(name , value);
                }
                /// <summary>
                /// 设置事件的默认参数
                /// 后续上报的事件均会被加上此默认参数值
                /// 默认参数最多可以设置25个
                /// *以下参数格式为Key-Value键值对
                /// 其中参数名有如下的使用限制（可能导致后续事件设置失败并返回报错信息）：
                /// 参数名长度不超过24个字符，值长度不超过36个字符，类型必须为string
                /// 参数名及值格式不可以为空
                /// 固定参数名（以FIREBASE_SCREEN_VIEW为事件名）：screen_name界面名称，screen_class界面分类
                /// 事件参数值格式要求：必须是数字或者字符串
                /// </summary>
                /// <param name="datas">预设参数（多参数结构体数组）</param>
                public static void SetDefaultEventDatas(EventData[] datas)
                {
                    // The limits in the summary (at most 25 defaults, 24-character names,
                    // 36-character values) are not checked in this method.
                    FirebaseExecutor.SetDefaultEventDatas(datas);
                }
                /// <summary>
                /// 上报不含参事件包
                /// </summary>
                /// <param name="eventName">事件名称</param>
                public static void Event_Custom(string eventName)
                {
                    // Passes null datas, so the event is sent without parameters.
                    FirebaseExecutor.CustomEvent(eventName, null);
                }
                /// <summary>
                /// 上报E事件包
                /// </summary>
                /// <param name="eventName">事件名称</param>
                /// <param name="datas">不定数个参数（多参数结构体数组）</param>
                public static void Event_Custom(string eventName, EventData[] datas)
                {
                    // datas is forwarded as given; null behaves like the parameterless overload.
                    FirebaseExecutor.CustomEvent(eventName, datas);
                }
                /// <summary>
                /// 上报自定义事件
                /// </summary>
                /// <param name="eventName">事件名称</param>
                /// <param name="parameterName">参数名称（对应参数可按顺序上传，但顺序上下两个参数必须是键值对传入符合规范）</param>
                /// <param name="parameterValue">参数内容</param>
                public static void Event_Custom(string eventName, string[] parameterName, ArrayList parameterValue)
                {
                    // The array is sized by parameterName, so parameterValue must hold at least as
                    // many entries. Extra values are ignored, and a shorter list makes the
                    // ArrayList indexer throw ArgumentOutOfRangeException.
                    EventData[] datas = new EventData[parameterName.Length];
                    // Names and values are paired by position: index i of each array forms one
                    // EventData.
                    for (int i = 0; i < parameterName.Length; i++)
                    {
                        // A null value is never passed on; it is replaced so that every EventData
                        // has a value.
                        if (parameterValue[i] == null)
                        {
                            // Example: names {"level","mode"} with values {3, null} produce
                            // ("level", 3) and ("mode", "unknown").
                            datas[i] = new EventData(parameterName[i], "unknown");
                        }
                        else
                        {
                            // Non-null values are passed as the objects they are, without
                            // conversion.
                            datas[i] = new EventData(parameterName[i], parameterValue[i]);
                        }
                    }
                    // The filled array is sent under eventName, like the array overload above.
                    FirebaseExecutor.CustomEvent(eventName, datas);
                }
            }
            /// <summary>
            /// GameAnalytic统计工具类
            /// </summary>
            public static class GameAnalytic
            {
                /// <summary>
                /// 获取是否已获取远程配置文件
                /// </summary>
                /// <returns></returns>
                public static bool IsRemoteConfigsReady()
                {
                    // Reads the executor's flag. Per the summary, values requested before it turns
                    // true fall back to the program defaults.
                    return GaExecutor.IsRemoteConfigsReady;
                }
                /// <summary>
                /// 获取远程配置文件中，对应value值
                /// 如果配置文件中没有，取程序默认值
                /// </summary>
                /// <param name="key"></param>
                /// <returns></returns>
                public static string GetRemoteConfigsValueAsString(string key)
                {
                    // Returns the remote value for key, or the program default when the config
                    // lacks it.
                    return GaExecutor.GetRemoteConfigsValueAsString(key);
                }

                /// <summary>
                /// 上报事件 不含数据
                /// </summary>
                /// <param name="eventName">事件名称 1-64个字符 仅为数字 英文字母
                /// 下划线开头 结尾 不允许为空或仅包含空格</param>
                
                public static void Event_Custom(string eventName)
                {
                    // Both the data array and the value slot are null for an event with no extra
                    // data.
                    GaExecutor.CustomEvent(eventName, null, null);
                }

                /// <summary>
                /// 上报不定数个参数事件
                /// 以键值对形式上传，所以数组长度必须为偶数
                /// 参数值必须为string类型或bool类型
                /// 使用数组的方式避免了正常事件参数方式对上传参数数量的限制
                /// </summary>
                /// <param name="eventName">事件名称 1-64个字符 仅为数字 英文字母
                /// 下划线开头 结尾 不允许为空或仅包含空格</param>
                /// <param name="datas">参数数组,数量可不定 但长度必须为偶数</param>

                public static void Event_Custom(string eventName, params string[] datas)
                {
                    // params lets callers list key and value strings inline. Per the summary the
                    // count must be even, which is not checked here; for example,
                    // "item","sword","paid","true" forms two pairs.
                    GaExecutor.CustomEvent(eventName, datas, null);
                }

                /// <summary>
                /// 上报带事件内容(数量)的自定义事件
                /// </summary>
                /// <param name="eventName">事件名称 1-64个字符 仅为数字 英文字母
                /// 下划线开头 结尾 不允许为空或仅包含空格</param>
                /// <param name="eventValue">事件内容，整形，发生次数记录</param>
                /// <param name="datas">参数数组,数量可不定 但长度必须为偶数</param>
                public static void Event_Custom(string eventName, float eventValue, params string[] datas)
                {
                    // The float is converted with ToString, which uses the current culture, so
                    // 2.5f becomes 2.5 or 2,5 depending on the decimal separator. The string goes
                    // in the third slot, after datas.
                    GaExecutor.CustomEvent(eventName, datas, eventValue.ToString());
                }

                /// <summary>
                /// 汇报广告数据-客户端
                /// </summary>
                /// <param name="adAction">广告行为</param>
                /// <param name="adType">广告类型</param>
                /// <param name="adSdkName">广告平台(sdk)</param>
                /// <param name="adPlacement">广告版位，在广告平台设置的具体的广告类型</param>
                /// <param name="duration"></param>
                
                public static void NewAdEvent(GAAdAction adAction, GAAdType adType, string adSdkName, string adPlacement, long duration)
                {
                    // The fifth argument is the no-ad reason, passed as 0 because this overload
                    // has none. duration is passed through, and the last two arguments are fixed
                    // to null and false.
                    GaExecutor.NewAdEvent((int)adAction, (int)adType, adSdkName, adPlacement, 0, duration, null,false);
                }
                /// <summary>
                /// 汇报广告数据-客户端
                /// </summary>
                /// <param name="adAction">广告行为</param>
                /// <param name="adType">广告类型</param>
                /// <param name="adSdkName">广告平台(sdk)</param>
                /// <param name="adPlacement">广告版位，在广告平台设置的具体的广告类型</param>
                public static void NewAdEvent(GAAdAction adAction, GAAdType adType, string adSdkName, string adPlacement)
                {
                    // Both the reason and the duration are 0 in this overload.
                    GaExecutor.NewAdEvent((int)adAction, (int)adType, adSdkName, adPlacement, 0, 0, null,false);
                }
                /// <summary>
                /// 汇报广告数据-客户端
                /// </summary>
                /// <param name="adAction">广告行为</param>
                /// <param name="adType">广告类型</param>
                /// <param name="adSdkName">广告平台(sdk)</param>
                /// <param name="adPlacement">广告版位，在广告平台设置的具体的广告类型</param>
                /// <param name="noAdReason">广告没有的原因error.no_fill、error.asset_missing等</param>
                public static void NewAdEvent(GAAdAction adAction, GAAdType adType, string adSdkName, string adPlacement, GAAdError noAdReason)
                {
                    // The GAAdError is cast to int for the reason slot, and duration is 0.
                    GaExecutor.NewAdEvent((int)adAction, (int)adType, adSdkName, adPlacement,(int)noAdReason ,  0,
                                          null,false);
                }
                
                /// <summary>
                /// 汇报业务事件 （第三方支付）
                /// </summary>
                /// <param name="currency">货币类型，如：GBP、USD</param>
                /// <param name="amount">商品标价</param>
                /// <param name="itemType">商品类别 各功能服约定</param>
                /// <param name="itemId">商品id/功能名，当商品类型itemType为不同功能使用时，抵用券，实物勋章类时，用来标示功能名。各功能服约定</param>
                /// <param name="cartType">购买类型</param>
                public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
                {
                    // An empty dictionary, not null, is sent as fields.
                    IDictionary<string, object> fields = new Dictionary<string, object>();
                    // receipt, store and signature are all null, which separates this third-party
                    // payment from the Google Play overload.
                    GaExecutor.NewBusinessEvent(currency, amount, itemType, itemId, cartType, null, null, null, fields, false);
                }
                /// <summary>
                /// 汇报业务数据（谷歌支付）
                /// </summary>
                /// <param name="currency">货币类型，如：GBP、USD</param>
                /// <param name="amount">商品标价</param>
                /// <param name="itemType">商品类别 各功能服约定</param>
                /// <param name="itemId">商品id/功能名，当商品类型itemType为不同功能使用时，抵用券，实物勋章类时，用来标示功能名。各功能服约定</param>
                /// <param name="cartType">购买类型</param>
                /// <param name="receipt">google订单验证时返回的订单串，原始格式，不需要base64等操作</param>
                /// <param name="signature">google订单验证时返回的订单签名，原始格式，无需做任何其他操作</param>

                public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
                {
                    IDictionary<string, object> fields = new Dictionary<string, object>();
                    // The store slot is the literal google_play, and receipt and signature are
                    // passed exactly as received.
                    GaExecutor.NewBusinessEvent(currency, amount, itemType, itemId, cartType, receipt, "google_play", signature, fields, false);
                }

                /// <summary>
                /// 汇报设计事件
                /// 用于自定义的设计类事件
                /// </summary>
                /// <param name="eventName">Event名称 1-64个字符 仅为数字 英文字母
                /// 下划线开头 结尾 不允许为空或仅包含空格</param>
                public static void NewDesignEvent(string eventName)
                {
                    IDictionary<string, object> fields = new Dictionary<string, object>();
                    // eventValue is 0 when omitted, and fields is an empty dictionary.
                    GaExecutor.NewDesignEvent(eventName, 0, fields, false);
                }
                /// <summary>
                /// 汇报设计事件
                /// 用于自定义的设计类事件
                /// </summary>
                /// <param name="eventName">Event名称 1-64个字符 仅为数字 英文字母
                /// 下划线开头 结尾 不允许为空或仅包含空格</param>
                /// <param name="eventValue">事件内容，整形，发生次数记录</param>
                public static void NewDesignEvent(string eventName, float eventValue)
                {
                    IDictionary<string, object> fields = new Dictionary<string, object>();
                    // The caller's eventValue replaces the 0 used by the one-argument overload.
                    GaExecutor.NewDesignEvent(eventName, eventValue, fields, false);
                }

                /// <summary>
                /// 汇报进度事件
                /// </summary>
                /// <param name="progressionStatus">自定义进度类别 如start(开始) complete(地图完成) fail(地图失败) abort(地图放弃)</param>
                /// <param name="progression01">进度类别 如level(关卡)、world(地图)、task(任务) 1-64个字符</param>
                public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
                {
                    // Each public overload fills the missing levels with null and score with 0,
                    // then calls the private overload with null fields. For example, (status,
                    // "level", 5) becomes ("level", null, null, 5, null).
                    NewProgressionEvent(progressionStatus, progression01, null, null, 0, null);
                }
                /// <summary>
                /// 汇报进度事件
                /// </summary>
                /// <param name="progressionStatus">自定义进度类别 如start(开始) complete(地图完成) fail(地图失败) abort(地图放弃)</param>
                /// <param name="progression01">进度类别 如level(关卡)、world(地图)、task(任务) 1-64个字符</param>
                /// <param name="progression02">01进度下属进度标识 1-64个字符</param>
                public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
                {
                    // The third level is null and score is 0.
                    NewProgressionEvent(progressionStatus, progression01, progression02, null, 0, null);
                }
                /// <summary>
                /// 汇报进度事件
                /// </summary>
                /// <param name="progressionStatus">自定义进度类别 如start(开始) complete(地图完成) fail(地图失败) abort(地图放弃)</param>
                /// <param name="progression01">进度类别 如level(关卡)、world(地图)、task(任务) 1-64个字符</param>
                /// <param name="progression02">01进度下属进度标识 1-64个字符</param>
                /// <param name="progression03">02进度下属进度标识 1-64个字符</param>
                public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03)
                {
                    // All three levels are given, and score is 0.
                    NewProgressionEvent(progressionStatus, progression01, progression02, progression03, 0, null);
                }

                /// <summary>
                /// 汇报进度事件
                /// </summary>
                /// <param name="progressionStatus">自定义进度类别 如start(开始) complete(地图完成) fail(地图失败) abort(地图放弃)</param>
                /// <param name="progression01">进度类别 如level(关卡)、world(地图)、task(任务) 1-64个字符</param>
                /// <param name="score">分数</param>
                public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score)
                {
                    // Only the first level is given; both lower levels are null and score is set.
                    NewProgressionEvent(progressionStatus, progression01, null, null, score, null);
                }

                /// <summary>
                /// 汇报进度事件
                /// </summary>
                /// <param name="progressionStatus">自定义进度类别 如start(开始) complete(地图完成) fail(地图失败) abort(地图放弃)</param>
                /// <param name="progression01">进度类别 如level(关卡)、world(地图)、task(任务) 1-64个字符</param>
                /// <param name="progression02">01进度下属进度标识 1-64个字符</param>
                /// <param name="score">分数</param>
                public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int score)
                {
                    // The third level is null and score is set.
                    NewProgressionEvent(progressionStatus, progression01, progression02, null, score, null);
                }
                /// <summary>
                /// 汇报进度事件
                /// </summary>
                /// <param name="progressionStatus">自定义进度类别 如start(开始) complete(地图完成) fail(地图失败) abort(地图放弃)</param>
                /// <param name="progression01">进度类别 如level(关卡)、world(地图)、task(任务) 1-64个字符</param>
                /// <param name="progression02">01进度下属进度标识 1-64个字符</param>
                /// <param name="progression03">02进度下属进度标识 1-64个字符</param>
                /// <param name="score">分数</param>
                public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score)
                {
                    // Every value is supplied except fields, which is null.
                    NewProgressionEvent(progressionStatus, progression01, progression02, progression03, score, null);
                }
                /// <summary>
                /// 汇报进度事件
                /// 进度事件类主要是定义进度（progression）流程的开始、失败、结束和放弃。对于progression，我们规定最多定义3级：01(必填)、02(选填)、03(选填)，对于游戏中有下属进度标识的我们最多支持3级，且必须严格按照01、02、03格式送服务端统计。
                /// 在设计上我们要求，至少需要定义一个进度流程开始(start)，用以区分玩家进入了特定阶段。除此之外还需定义其中一种，或多种结束情况(fail、complete、abort)。一个进度流程可以多次运行，但同一时刻第三方应用中仅可运行一个进度流
                /// 程。如在开始新进度前第三方游戏就运行了一个进度流程，则新发起的开始进度事件将丢弃、不做任何记录。
                /// progression必须为以字母开头的字符串，3-32个字符，
                /// score格式必须为带符号的整数，如esada198_19211
                /// </summary>
                /// <param name="progressionStatus">自定义进度类别 如start(开始) complete(地图完成) fail(地图失败) abort(地图放弃)</param>
                /// <param name="progression01">进度类别 如level(关卡)、world(地图)、task(任务) 1-64个字符</param>
                /// <param name="progression02">01进度下属进度标识 1-64个字符</param>
                /// <param name="progression03">02进度下属进度标识 1-64个字符</param>
                /// <param name="score">分数</param>
                /// <param name="fields">自定义参数，格式：{"key1":"value1", "key2":"value2"}
                /// 其中:key1,key2为字符串  value1,value2可以是字符串或数字值</param>
                private static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score, IDictionary<string, object> fields)
                {
                    // The status enum is passed as its int value. Every public overload supplies
                    // null fields, so fields is null on every call shown.
                    GaExecutor.NewProgressionEvent((int)progressionStatus, progression01, progression02, progression03, score, fields, false);
                }
                
                /// <summary>
                /// 汇报资源事件
                /// 用于经济系统数值监控
                /// 会在后台的资源配置表体现
                /// </summary>
                /// <param name="flowType">资产流动</param>
                /// <param name="currency">货币类型，如：GBP、USD、EUR</param>
                /// <param name="amount">资产金额</param>
                /// <param name="itemType">物品类型</param>
                /// <param name="itemId">物品ID</param>
                public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
                {
                    // The flow type is cast to int, and the last two arguments are fixed to null
                    // and false.
                    GaExecutor.NewResourceEvent((int)flowType, currency, amount, itemType, itemId, null, false);
                }
            }
        }
        
        
        /// <summary>
        /// 存储
        /// </summary>
        public static class Storage
        {
            
            /// <summary>
            /// 获取存储
            /// </summary>
            /// <param name="key"></param>
            public static string GetStorage(string key)
            {
                // Synchronous, unlike ChannelStorage and CloudStorage: the value is returned
                // directly.
                return StorageExecutor.GetStorage(key);
            }

            /// <summary>
            /// 设置存储
            /// </summary>
            /// <param name="key"></param>
            /// <param name="value"></param>
            public static void SetStorage(string key, string value)
            {
                // Writes synchronously and returns nothing.
                StorageExecutor.SetStorage(key, value);
            }

            /// <summary>
            /// 移除存储
            /// </summary>
            /// <param name="key"></param>
            public static void RmoveStorage(string key)
            {
                // Forwards to the executor method of the same spelling.
                StorageExecutor.RmoveStorage(key);
            }

            /// <summary>
            /// 清除存储
            /// </summary>
            public static void ClearStorage()
            {
                // Removes every stored key without taking a name.
                StorageExecutor.ClearStorage();
            }
        }
        
        /// <summary>
        /// 振动
        /// </summary>
        public static class Vibrate
        {
            
            /// <summary>
            /// 是否支持震动
            /// </summary>
            public static bool IsSupport => VibrateExecutor.IsSupport;
            
            /// <summary>
            /// 短震动
            /// </summary>
            public static void VibrateShort() => VibrateExecutor.VibrateShort();
            
            /// <summary>
            /// 长震动
            /// </summary>
            public static void VibrateLong() => VibrateExecutor.VibrateLong();
        }

        /// <summary>
        /// 调用渠道相关的接口
        /// </summary>
        public static class Channel
        {
            /// <summary>
            /// 微信小游戏
            /// </summary>
            public static class Minigame
            {
                #region WeChat

                /// <summary>
                /// 是否支持
                /// </summary>
                public static bool IsSupport => MinigameExecutor.IsSupport; 
                
                /// <summary>
                /// 获取本次进入小游戏的启动参数
                /// </summary>
                public static JsonData GetEnterOptionsSync() =>
                    MinigameExecutor.GetEnterOptionsSync(); 
                /// <summary>
                /// 获取启动时的参数
                /// </summary>
                public static JsonData GetLaunchOptionsSync() =>
                    MinigameExecutor.GetLaunchOptionsSync(); 

                #endregion
                
                /// <summary>
                /// 会话管理
                /// </summary>
                public static class Session
                {

                    /// <summary>
                    /// 是否支持
                    /// </summary>
                    public static bool IsSupport => SessionExecutor.IsSupport;

                    /// <summary>
                    /// 检查登录态是否过期
                    /// </summary>
                    /// <param name="action"></param>
                    public static void CheckSession(Callback<bool> action)
                    {
                        // The session state arrives as a bool through the callback. The parameter
                        // is named action but is a Callback<bool>.
                        SessionExecutor.CheckSession()
                                       .Complete(action);
                    }


                    /// <summary>
                    /// 数据解密
                    /// </summary>
                    /// <param name="data">加密数据</param>
                    /// <param name="iv">初始向量</param>
                    /// <param name="action">获取加密结果的回调函数</param>
                    public static void DataDecryption(string data, string iv, Callback<string> action)
                    {
                        // data and iv are forwarded as strings, and the decrypted text arrives
                        // through the callback.
                        SessionExecutor.DataDecryption(data, iv)
                                       .Complete(action);
                    }
                }

                /// <summary>
                /// 微信渠道相关接口
                /// </summary>
                public static class WeChat
                {
                    
                    /// <summary>
                    /// 是否支持
                    /// </summary>
                    public static bool IsSupport => MiniWechatExecutor.IsSupport;

                    
                    /// <summary>
                    /// 监听内存不足
                    /// </summary>
                    /// <param name="action"></param>
                    public static void OnMemoryWarning(Action<double> action)
                    {
                        // The handler is kept by the executor and later receives a double from it.
                        MiniWechatExecutor.OnMemoryWarning(action);
                    }

                    /// <summary>
                    /// 触发进程gc
                    /// </summary>
                    public static void TriggerGC() => MiniWechatExecutor.TriggerGC();

                    /// <summary>
                    /// 监听交互存储修改回调
                    /// </summary>
                    /// <param name="action">回调</param>
                    public static void OnInteractiveStorageModified(Action<string> action)
                    {
                        // The handler is kept by the executor and later receives a string.
                        MiniWechatExecutor.OnInteractiveStorageModified(action);
                    }
                }
            }
            
            /// <summary>
            /// android平台渠道相关的接口
            /// </summary>
            public static class Android
            {
                /// <summary>
                ///taptap接口
                /// </summary>
                public static class Taptap
                {
                    
                    /// <summary>
                    /// 是否支持
                    /// </summary>
                    public static bool IsSupport => TaptapExecutor.IsSupport;
                    
                    /// <summary>
                    /// 停止广告并切换到TAP
                    /// </summary>
                    public static void TapUpdate(Action onCancel = null)
                    {
                        // onCancel defaults to null and is forwarded to the executor as given.
                        TaptapExecutor.TapUpdate(onCancel);
                    }
                    /// <summary>
                    /// 添加回调，用于接受点击TapTap动态时游戏页面不会销毁
                    /// </summary>
                    public static void SetMomentCallback(Action<int, string> callback)
                    {
                        // The callback takes an int and a string; it is stored by the executor,
                        // not invoked here.
                        TaptapExecutor.SetMomentCallback(callback);
                    }
                    /// <summary>
                    /// 唤起TapTap动态弹窗
                    /// </summary>
                    public static void OpenMoment()
                    {
                        // Takes no arguments and returns nothing; any result reaches the game
                        // through the callback set with SetMomentCallback.
                        TaptapExecutor.OpenMoment();
                    }
                }
            }
        }
    }
}
