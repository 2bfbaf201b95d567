/*
 * Implements the Android side of the SDK's executor handles by forwarding each call to
 * SGBridgeHandle under a string key, with the arguments passed along unchanged or lightly wrapped.
 * On Android only, an instance is registered as a module at subsystem registration. InitModule
 * then registers it and several nested adapter objects as handles and listeners, and afterwards
 * sends initSdk with the current settings and the module's callback. Async results come back as
 * SGPromise objects, either from ExecutePromise or by binding a promise's resolve and reject to a
 * callback parameter. AdCycleItem, LoginParam and LogoutParam carry data and delegates across the
 * bridge.
 */
using FENNERA.Executor;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Scripting;
using FENNERA.Bridge.Debugger;
using FENNERA.Kit;

namespace FENNERA.Bridge
{
    /// <summary>
    /// The module is itself the handle for most executors. Members are mostly implemented
    /// explicitly, so they are reachable only through their interface, while a few (restore
    /// products, the GA New*Event methods, feedback, account and setting callbacks) are public.
    /// </summary>
    [Preserve]
    class AndroidModule : SGModuleBase, LanguageExecutor.Handle, Priority, AdExecutor.Handle, IAPExecutor.Handle, CmpExecutor.Handle, WebExecutor.Handle, SystemExecutor.Handle, FeedbackExecutor.Handle, LoginExecutor.Handle, AdjustExecutor.Handle, FirebaseExecutor.Handle, GaExecutor.Handle, StatistExecutor.Handle, AccountExecutor.Handle, AccountExecutor.Listener, SettingExecutor.Listener
    {

        private static readonly string TAG = "AndroidModule";

        /// <summary>
        /// Unity calls this through the attribute rather than from code, so [Preserve] keeps it
        /// from being stripped.
        /// </summary>
        [Preserve]
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void OnSubsystemRegistration()
        {
            // The module is Android's native bridge; a player on another platform has no such module.
            if (Application.platform != RuntimePlatform.Android) return;
            ModulesExecutor.RegisterModule(new AndroidModule());
        }

        /// <summary>
        /// Every handle and listener is registered before initSdk is sent. The module's callback is
        /// handed to that bridge call instead of being invoked here.
        /// </summary>
        protected override void InitModule(Callback callback)
        {
            SGLog.Info(TAG, "InitModule");
            //注册接口
            LanguageExecutor.RegisterHandle(this);
            // Clipboard and vibration are served by separate adapter objects, not by forwarding
            // through this module.
            ClipboardExecutor.RegisterHandle(new ClipboardAdapter());
            VibrateExecutor.RegisterHandle(new VibrateAdapter());
            AdExecutor.RegisterHandle(this);
            IAPExecutor.RegisterHandle(this);
            LoginExecutor.RegisterHandle(this);
            CmpExecutor.RegisterHandle(this);
            WebExecutor.RegisterHandle(this);
            SystemExecutor.RegisterHandle(this);
            AdjustExecutor.RegisterHandle(this);
            GaExecutor.RegisterHandle(this);
            FirebaseExecutor.RegisterHandle(this);
            StatistExecutor.RegisterHandle(this);
            // Each nested adapter below reports its own Priority. Several of them compute it with
            // a bridge call on every read.
            TaptapExecutor.RegisterHandle(new Taptap());
            PrivacyPolicyExecutor.RegisterHandle(new PrivacyPolicy());
            AccountExecutor.RegisterHandle(this);
            // Registered both as handle and as listener, so the account notifications further down
            // reach the native side.
            AccountExecutor.RegisterListener(this);
            DebuggerExecutor.RegisterHandle(new DebuggerItem());
            KitExecutor.RegisterHandle(new KitItem());
            LocalNotificationExecutor.RegisterHandle(new LocalNotificationItem());
            // Subscribes OnSettingDidChange below to setting updates.
            SettingExecutor.RegisterListener(this);
          
            // The current settings are wrapped in BridgeSettingParam so that the SDK and service
            // versions travel with them.
            SGBridgeHandle.Execute("initSdk", BridgeSettingParam.CreateParam(SettingExecutor.CurrentParam), callback);
        }

        /// <summary>
        /// IsSupportFeedBack asks the native side through feedback_isSupport. When support is
        /// reported, this module handles feedback; otherwise a FeedbackAdapter is registered
        /// instead.
        /// </summary>
        protected override void OnInitModule()
        {
            SGLog.Info(TAG, "OnInitModule");
            if (IsSupportFeedBack)
                FeedbackExecutor.RegisterHandle(this);
            else
                FeedbackExecutor.RegisterHandle(new FeedbackAdapter());
            
        }

        /// <summary>
        /// Both parameters must be non-null, because CreateParam reads their fields directly.
        /// </summary>
        public void OnSettingDidChange(SettingParam newParam, SettingParam oldParam)
        {
            SGBridgeHandle.Execute("onSettingDidChange", BridgeSettingParam.CreateParam(newParam), BridgeSettingParam.CreateParam(oldParam));
        }

        

        /// <summary>
        /// The property name is used as it stands. Each read makes a fresh bridge call, and nothing
        /// is cached.
        /// </summary>
        public Language SystemLangage
        {
            get { return SGBridgeHandle.Execute<Language>("getSystemLangage"); }
        }

        bool AdExecutor.Handle.IsReady(AdType adType)
        {
            return SGBridgeHandle.Execute<bool>("isReadyAd", adType);
        }

        AdResult AdExecutor.Handle.PlayAd(PlayAdParam param)
        {
            return SGBridgeHandle.Execute<AdResult>("playAd", param);
        }

        /// <summary>
        /// The listener is unpacked into an AdCycleItem, so the bridge receives one object whose
        /// fields are the individual lifecycle delegates.
        /// </summary>
        void AdExecutor.Handle.SetAdObjCycle(AdObjCycle listener)
        {
            SGBridgeHandle.Execute("setAdCycleListener", new AdCycleItem(listener));
        }

        [Preserve]
        void IAPExecutor.Handle.UpdateProducts(IAPUpdateParam param)
        {
            SGBridgeHandle.Execute("updateProducts", param);
        }

        [Preserve]
        void IAPExecutor.Handle.BuyProduct(IAPPayParam param)
        {
            SGBridgeHandle.Execute("buyProduct", param);
        }

        [Preserve]
        void IAPExecutor.Handle.CheckVerifingOrders(IAPVerifyParam param)
        {
            SGBridgeHandle.Execute("checkVerifingOrders", param);
        }

        /// <summary>
        /// Each call asks the native side again whether restoring is supported.
        /// </summary>
        public bool IsSupportRestoreProducts()
        {
            return SGBridgeHandle.Execute<bool>("isSupportRestoreProducts");
        }

        /// <summary>
        /// The promise comes from ExecutePromise, which settles it when the native side answers.
        /// </summary>
        public SGPromise<IAPProduct[]> RestoreNonConsumeProducts()
        {
            return SGBridgeHandle.ExecutePromise<IAPProduct[]>("restoreNonConsumeProducts");
        }

        CmpAuthority CmpExecutor.Handle.Authority
        {
            get
            {
                return SGBridgeHandle.Execute<CmpAuthority>("cmp_authority");
            }
        }

        void CmpExecutor.Handle.ResetCMPSetting()
        {
            SGBridgeHandle.Execute("cmp_resetSetting");
        }

        void CmpExecutor.Handle.ForgetMe()
        {
            SGBridgeHandle.Execute("cmp_forgetMe");
        }

        void WebExecutor.Handle.OpenWebView(string url)
        {
            SGBridgeHandle.Execute("openWebView", url);
        }

        void WebExecutor.Handle.OpenSystemWebView(string url)
        {
            SGBridgeHandle.Execute("openSystemWebView", url);
        }

        string SystemExecutor.Handle.GetCustomUniqueID()
        {
            return SGBridgeHandle.Execute<string>("getCustomUniqueID");
        }

        SystemMessage SystemExecutor.Handle.GetSystemInfo()
        {
            return SGBridgeHandle.Execute<SystemMessage>("getSystemMessage");
        }

        ScreenInfo SystemExecutor.Handle.GetScreenInfo()
        {
            return null;
        }

        /// <summary>
        /// The list of channels is fetched from the bridge on every read.
        /// </summary>
        string[] LoginExecutor.Handle.ActiveChannels
        {
            get
            {
                return SGBridgeHandle.Execute<string[]>("getLoginChannels");
            }
        }

        /// <summary>
        /// The promise is returned at once and stays pending. The bridge later settles it by
        /// invoking the success or fail delegate stored in LoginParam, which are the promise's own
        /// resolve and reject.
        /// </summary>
        SGPromise<UserInfo> LoginExecutor.Handle.Login(string moduleName)
        {
            var promise = new SGPromise<UserInfo>();
            SGBridgeHandle.Execute("login", new LoginParam()
            {
                channel = moduleName,
                success = promise.resolve,
                fail = promise.reject,
            });
            return promise;
        }

        /// <summary>
        /// LogoutParam derives from the untyped Callback, whose success carries no value, so it is
        /// wrapped to resolve the promise with true.
        /// </summary>
        SGPromise<bool> LoginExecutor.Handle.Logout(string moduleName)
        {
            var promise = new SGPromise<bool>();
            SGBridgeHandle.Execute("logout", new LogoutParam()
            {
                channel = moduleName,
                success = () =>
                {
                    promise.resolve(true);
                },
                fail = promise.reject,
            });
            return promise;
        }

        SGPromise<string> AdjustExecutor.Handle.GetAdjustAdid()
        {
            return SGBridgeHandle.ExecutePromise<string>("adjust_adid");
        }

        SGPromise<string> AdjustExecutor.Handle.GetGoogleAdId()
        {
            return SGBridgeHandle.ExecutePromise<string>("adjust_googleAdId");
        }

        SGPromise<AdjustAttribution> AdjustExecutor.Handle.GetAdjustAscribe()
        {
            return SGBridgeHandle.ExecutePromise<AdjustAttribution>("adjust_ascribe");
        }

        void AdjustExecutor.Handle.CustomEvent(string eventName)
        {
            SGBridgeHandle.Execute("adjust_event_custom", eventName);
        }

        /// <summary>
        /// The four values are sent positionally in the same order as the parameters.
        /// </summary>
        void AdjustExecutor.Handle.Event_Revenue(string token, float price, string currency, string transactionId)
        {
            SGBridgeHandle.Execute("adjust_event_revenue", token, price, currency, transactionId);
        }


        SGPromise<string> FirebaseExecutor.Handle.GetAppInstanceId()
        {
            return SGBridgeHandle.ExecutePromise<string>("fireBase_getAppInstanceId");
        }

        SGPromise<string> FirebaseExecutor.Handle.GetFirebaseInstallId()
        {
            return SGBridgeHandle.ExecutePromise<string>("fireBase_getInstallId");
        }

        void FirebaseExecutor.Handle.SetUserId(string userId)
        {
            SGBridgeHandle.Execute("firebase_setUserId", userId);
        }

        void FirebaseExecutor.Handle.SetUserProperty(string name, string value)
        {
            SGBridgeHandle.Execute("firebase_setUserProperty", name, value);
        }

        /// <summary>
        /// The whole array is sent as one argument, under a key spelled differently from the
        /// setUserId and setUserProperty keys.
        /// </summary>
        void FirebaseExecutor.Handle.SetDefaultEventDatas(EventData[] datas)
        {
            SGBridgeHandle.Execute("fireBase_default_eventDatas", datas);
        }

        void FirebaseExecutor.Handle.CustomEvent(string eventName, EventData[] datas)
        {
            SGBridgeHandle.Execute("fireBase_event_custom", eventName, datas);
        }

        bool GaExecutor.Handle.IsRemoteConfigsReady
        {
            get
            {
                return SGBridgeHandle.Execute<bool>("gameAnalytics_isRemoteConfigsReady");
            }
        }

        string GaExecutor.Handle.GetRemoteConfigsValueAsString(string key)
        {
            return SGBridgeHandle.Execute<string>("gameAnalytics_getRemoteConfigsValueAsString", key);
        }

        /// <summary>
        /// The datas array and value are forwarded with the event name in parameter order.
        /// </summary>
        void GaExecutor.Handle.CustomEvent(string eventName, string[] datas, string value)
        {
            SGBridgeHandle.Execute("gameAnalytics_event_custom", eventName, datas, value);
        }

        void GaExecutor.Handle.NewAdEvent(int adAction, int adType, string adSdkName, string adPlacement, int noAdReason, long duration, IDictionary<string, object> customFields, bool mergeFields)
        {
            SGBridgeHandle.Execute("gameAnalytics_addAdEvent", adAction, adType, adSdkName, adPlacement, noAdReason, duration, customFields, mergeFields);
        }

        /// <summary>
        /// Like the other gameAnalytics_add* calls, every argument, including customFields and
        /// mergeFields, is sent in parameter order. Reordering the parameters changes what the
        /// native side receives.
        /// </summary>
        public void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string store, string signature, IDictionary<string, object> customFields, bool mergeFields)
        {
            SGBridgeHandle.Execute("gameAnalytics_addBusinessEvent", currency, amount, itemType, itemId, cartType, receipt, store, signature, customFields, mergeFields);
        }

        public void NewDesignEvent(string eventName, double eventValue, IDictionary<string, object> customFields, bool mergeFields)
        {
            SGBridgeHandle.Execute("gameAnalytics_addDesignEvent", eventName, eventValue, customFields, mergeFields);
        }

        public void NewProgressionEvent(int progressionStatus, string progression01, string progression02, string progression03, int score, IDictionary<string, object> customFields, bool mergeFields)
        {
            SGBridgeHandle.Execute("gameAnalytics_addProgressionEvent", progressionStatus, progression01, progression02, progression03, score, customFields, mergeFields);
        }

        public void NewResourceEvent(int flowType, string currency, float amount, string itemType, string itemId, IDictionary<string, object> customFields, bool mergeFields)
        {
            SGBridgeHandle.Execute("gameAnalytics_addResourceEvent", flowType, currency, amount, itemType, itemId, customFields, mergeFields);
        }

        void StatistExecutor.Handle.Event_AD(Event_AD evt)
        {
        }

        /// <summary>
        /// The log level is passed as a plain int.
        /// </summary>
        void StatistExecutor.Handle.Event_Log(int level, string message)
        {
            SGBridgeHandle.Execute("event_Log", level, message);
        }

        void StatistExecutor.Handle.Event_Role(Event_Role_param evt)
        {
            SGBridgeHandle.Execute("event_Role", evt);
        }

        /// <summary>
        /// The raw AccountInfo is sent here, unlike OnAccountDidChange, which first converts to
        /// AccountItem. The bool promise comes from the non-generic ExecutePromise.
        /// </summary>
        public SGPromise<bool> OnAccountDidLogin(AccountInfo info)
        {
            return SGBridgeHandle.ExecutePromise("onAccountDidLogin", info);
        }

        /// <summary>
        /// CreateAccountItem maps null to null, so a missing old or new account arrives on the
        /// native side as null rather than throwing.
        /// </summary>
        public void OnAccountDidChange(AccountInfo newInfo, AccountInfo oldInfo)
        {
            var newItem = AccountItem.CreateAccountItem(newInfo);
            var oldItem = AccountItem.CreateAccountItem(oldInfo);
            SGBridgeHandle.Execute("onAccountDidChange", newItem, oldItem);
            
        }

        public bool IsSupportFeedBack
        {
            get { return SGBridgeHandle.Execute<bool>("feedback_isSupport"); }
        }

        /// <summary>
        /// The unread count is fetched from the bridge on each read.
        /// </summary>
        public int UnReadNum
        {
            get { return SGBridgeHandle.Execute<int>("feedback_unReadNum"); }
        }

        /// <summary>
        /// The native success callback has no value, so it resolves the promise with true. A
        /// failure rejects it through the promise's own reject.
        /// </summary>
        public SGPromise<bool> ShowFeedbackView(Language language, FeedbackParam param)
        {
            var promise = new SGPromise<bool>();
            SGBridgeHandle.Execute("feedback_showFeedbackView", language, param, new Callback()
            {
                success = () =>
                {
                    promise.resolve(true);
                },
                fail = promise.reject,
            });
            return promise;
        }

        /// <summary>
        /// TapTap support is exposed through a separate object, so it carries its own Priority and
        /// ModuleName.
        /// </summary>
        internal class Taptap : TaptapExecutor.Handle, Priority
        {
            /// <summary>
            /// The module name is a fixed string here, whereas ClipboardAdapter derives its name
            /// from its type.
            /// </summary>
            public string ModuleName { get => "AndroidModule"; }

            /// <summary>
            /// The value is 1 when the native side reports TapTap support and 0 otherwise. It is
            /// recomputed with a bridge call on every read.
            /// </summary>
            int Priority.Priority => SGBridgeHandle.Execute<bool>("taptap_IsSupport") ? 1 : 0;

            void TaptapExecutor.Handle.TapUpdate(Action onCancel)
            {
                SGBridgeHandle.Execute("taptap_update", onCancel);
            }

            /// <summary>
            /// The callback delegate itself is handed to the bridge, which invokes it later.
            /// </summary>
            public void SetMomentCallback(Action<int,string> callback)
            {
                SGBridgeHandle.Execute("taptap_setMomentCallback",callback);
            }

            void TaptapExecutor.Handle.OpenMoment()
            {
                SGBridgeHandle.Execute("taptap_openMoment");
            }
        }

        internal class PrivacyPolicy : PrivacyPolicyExecutor.Handle, Priority
        {
            public string ModuleName { get => "AndroidModule"; }

            /// <summary>
            /// The same support-based rule as Taptap applies: 1 when privacy policy is supported
            /// natively, and 0 otherwise.
            /// </summary>
            int Priority.Priority => SGBridgeHandle.Execute<bool>("privacyPolicy_IsSupport") ? 1 : 0;

            /// <summary>
            /// The item array is fetched from the bridge on each read.
            /// </summary>
            public PrivacyPolicyItem[] PrivacyPolicyItems => SGBridgeHandle.Execute<PrivacyPolicyItem[]>("getPrivacyPolicyItems");

            public void ShowPrivacyPolicySetting(Language language)
            {
                SGBridgeHandle.Execute("showPrivacyPolicySetting",language);
            }

            public void ShowPrivacyPolicyItem(PrivacyPolicyItem item,Language language)
            {
                SGBridgeHandle.Execute("showPrivacyPolicyItem", item,language);
            }
        }

        internal class DebuggerItem : DebuggerExecutor.Handle,Priority
        {
            public string ModuleName { get => "AndroidModule"; }
            /// <summary>
            /// A fixed 2, which is higher than the 1 that DebuggerAdapter returns.
            /// </summary>
            int Priority.Priority => 2;

            public void SetDebuggerBlocksFunc(Func<DebuggerBlock[]> func)
            {
                SGBridgeHandle.Execute("setDebuggerBlocksFunc", func);
            }

            public void ShowDebugger(Action onHide)
            {
                SGBridgeHandle.Execute("showDebugger", onHide);
            }
        }

        /// <summary>
        /// The priority is a fixed 1, not derived from a support query.
        /// </summary>
        internal class KitItem : KitExecutor.Handle,Priority
        {
            public string ModuleName { get => "AndroidModule"; }
            int Priority.Priority => 1;

            public void StartLoading(string message = null)
            {
                SGBridgeHandle.Execute("startLoading", message);
            }

            public void StopLoading()
            {
                SGBridgeHandle.Execute("stopLoading");
            }

            /// <summary>
            /// The default duration of 1000 and the White toast type are forwarded as-is when the
            /// caller omits them.
            /// </summary>
            public void ShowToast(string message, int duration = 1000, ToastType type = ToastType.White)
            {
                SGBridgeHandle.Execute("showToast", message, duration, type);
            }

            public void ShowModal(string title, string content, string[] btns, Action<int> onClick)
            {
                SGBridgeHandle.Execute("showModal", title, content, btns, onClick);
            }

            /// <summary>
            /// The returned Action&lt;string&gt; is whatever the bridge call yields for
            /// showInformationFlow.
            /// </summary>
            public Action<string> ShowInformationFlow(string title, string[] contents = null,bool isAllowSearch = false)
            {
                return SGBridgeHandle.Execute<Action<string>>("showInformationFlow", title, contents,isAllowSearch);
            }

            public void ShowSelectMenu(string title, string[] contents, int selecteIndex, Action<int> action,bool isAllowSearch = false)
            {
                SGBridgeHandle.Execute("showSelectMenu", title, contents, selecteIndex, action, isAllowSearch);
            }
        }

        internal class LocalNotificationItem : LocalNotificationExecutor.Handle,Priority
        {
            public string ModuleName { get => "AndroidModule"; }

            int Priority.Priority => SGBridgeHandle.Execute<bool>("localNotification_IsSupport") ? 1 : 0;

            /// <summary>
            /// The bridge key is chosen by the runtime type of param, checked from daily to weekly
            /// to monthly. Any other type, including a null param, falls back to the delay key. For
            /// example, a LocalNotificationWeeklyParam is sent under
            /// "localNotification_schedule_weekly".
            /// </summary>
            public SGPromise<bool> Schedule(string name, LocalNotificationParam param)
            {
                var key = "localNotification_schedule_delay";
                if (param is LocalNotificationDailyParam)
                    key = "localNotification_schedule_daily";
                else if (param is LocalNotificationWeeklyParam)
                    key = "localNotification_schedule_weekly";
                else if (param is LocalNotificationMonthlyParam)
                    key = "localNotification_schedule_monthly";

                return SGBridgeHandle.ExecutePromise(key, name, param);
            }

            public SGPromise<bool> Cancel(string name)
            {
                return SGBridgeHandle.ExecutePromise("localNotification_cancel", name);
            }

            public SGPromise<bool> CancelAll()
            {
                return SGBridgeHandle.ExecutePromise("localNotification_cancelAll");
            }
        }
    }

    /// <summary>
    /// Holds one delegate per ad lifecycle event, bound to the listener's methods. The bridge
    /// therefore receives plain delegate fields, and they keep the listener referenced for as long
    /// as this object is.
    /// </summary>
    internal class AdCycleItem
    {
        public Action<AdRequestValue> on_adCycle_userRequest;
        public Action<AdBaseValue> on_adCycle_startLoad;
        public Action<AdLoadValue> on_adCycle_loadSuccess;
        public Action<AdLoadValue, SGError> on_adCycle_loadFailed;
        public Action<AdShowValue> on_adCycle_showSuccess;
        public Action<AdShowValue, SGError> on_adCycle_showFailed;
        public Action<AdShowValue> on_adCycle_didClicked;
        public Action<AdShowValue> on_adCycle_didSkip;
        public Action<AdCompleteValue> on_adCycle_didClosed;
        public Action<AdRevenueValue> on_adCycle_adPaid;

        /// <summary>
        /// The listener must not be null, because binding an instance method group on a null
        /// reference throws.
        /// </summary>
        internal AdCycleItem(AdObjCycle listener)
        {
            this.on_adCycle_userRequest = listener.OnAdCycle_userRequest;
            this.on_adCycle_startLoad = listener.OnAdCycle_startLoad;
            this.on_adCycle_loadSuccess = listener.OnAdCycle_loadSuccess;
            this.on_adCycle_loadFailed = listener.OnAdCycle_loadFailed;
            this.on_adCycle_showSuccess = listener.OnAdCycle_showSuccess;
            this.on_adCycle_showFailed = listener.OnAdCycle_showFailed;
            this.on_adCycle_didClicked = listener.OnAdCycle_didClicked;
            this.on_adCycle_didSkip = listener.OnAdCycle_didSkip;
            this.on_adCycle_didClosed = listener.OnAdCycle_didClosed;
            this.on_adCycle_adPaid = listener.OnAdCycle_adPaid;
        }
    }

    /// <summary>
    /// Adds the login channel to the inherited success and fail callbacks; Login fills all three.
    /// </summary>
    class LoginParam : Callback<UserInfo>
    {
        public string channel;
    };
    /// <summary>
    /// Adds the channel to the untyped callbacks; Logout fills all three.
    /// </summary>
    class LogoutParam : Callback
    {
        public string channel;
    };
}
