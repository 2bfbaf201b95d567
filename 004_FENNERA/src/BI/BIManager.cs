/*
 * Central BI tracker that collects events from the static Track and UserProperty calls and from
 * the ad, IAP, scene and crash listeners it creates. Custom events are enriched with FPS, super
 * properties, preset device fields and timed durations before sending. Each payload is then split
 * into top-level fields and a nested properties object, and the JSON is handed to BIConsumer.
 * Until the module loader's promise resolves, sends are queued in trackCache and replayed by
 * OnLoadComplete. File storage keeps the distinct id, account id and static super properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENNERA.Executor;
using FENNERA.Extension;
using UnityEngine;

namespace FENNERA.BI
{
    internal class BIManager : SGSingleton<BIManager>, ApplicationExecutor.Listener, Priority, AccountExecutor.Listener
    {
        #region base
        public static string TAG = "BI";
        /// <summary>
        /// Keeps the listener objects created in RegisterBaseEvent referenced by the manager.
        /// </summary>
        private List<object> ListenEvents = new List<object>();
        /// <summary>
        /// Maps an event name to the SGPlayTimer.PlayingTime at which TimeEvent started it; the
        /// next custom event with that name consumes the entry.
        /// </summary>
        private Dictionary<string, long> mTimeEvents = new Dictionary<string, long>();
        /// <summary>
        /// Deferred sends recorded while isLoadComplete is false; each closure re-enters the same
        /// send method once loading finishes.
        /// </summary>
        private List<Action> trackCache = new List<Action>();

        /// <summary>
        /// Device and app fields built in OnLoadComplete and later extended with Firebase and
        /// Adjust values; null until loading completes.
        /// </summary>
        private Dictionary<string, object> mPresetProperties;
        //事件超级属性
        private Dictionary<string, object> superStaticProperties;
        /// <summary>
        /// Evaluated on every custom event; null means no dynamic super properties are added.
        /// </summary>
        private Func<Dictionary<string, object>> superDynamicPropertiesFunc;

        private bool isLoadComplete = false;
        /// <summary>
        /// False only for the first Start event, which marks that event as a launch rather than a
        /// return from background.
        /// </summary>
        private bool isResume = false;

        [UnityEngine.Scripting.Preserve]
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void OnSubsystemRegistration()
        {
            Debug.Log("BIManager.OnSubsystemRegistration");
            // Accessing Instance creates the singleton before the first scene loads, and listener
            // registration follows at once, independent of load completion.
            var instance = BIManager.Instance;
            instance.RegisterBaseEvent();
        }

        public string ModuleName => "BI";
        public int Priority => 1;
        public string accountId { get; private set; }
        public string distinctId { get; private set; }

        [UnityEngine.Scripting.Preserve]
        protected override void Init()
        {
            // Everything below waits for the module loader. The Firebase and Adjust callbacks are
            // attached only after OnLoadComplete has created mPresetProperties, which they write
            // into. Events sent before those values arrive lack these keys.
            ModulesExecutor.GetLoadCompletePromise().WhenSuccess(res =>
            {
                OnLoadComplete();

                FirebaseExecutor.FirebaseInstallId.WhenSuccess(installId => { mPresetProperties["firebase_FID"] = installId ?? ""; });
                AdjustExecutor.AdjustAttribution.WhenSuccess(ascribe =>
                {
                    // A null attribution adds nothing. Otherwise a missing network is recorded as
                    // organic and the other missing fields as empty strings.
                    if (ascribe == null) return;
                    mPresetProperties["adjust_adid"] = ascribe.adid ?? "";
                    mPresetProperties["adjust_attr_network"] = ascribe.network ?? "organic";
                    mPresetProperties["adjust_campaign"] = ascribe.campaign ?? "";
                    mPresetProperties["adjust_adgroup"] = ascribe.adgroup ?? "";
                    mPresetProperties["adjust_creative"] = ascribe.creative ?? "";
                });
            });
        }

        private void OnLoadComplete()
        {
            // Both ids are read from file storage; accountId can remain null or empty when no
            // account is stored.
            accountId = FileStorageExecutor.ReadFile("BI_AccountId");
            distinctId = FileStorageExecutor.ReadFile("BI_DccountId");

            // When no distinct id is stored, a fresh GUID is created and persisted, so later
            // launches reuse it.
            if (string.IsNullOrEmpty(distinctId))
            {
                distinctId = Guid.NewGuid().ToString();
                FileStorageExecutor.WriteFile("BI_DccountId", distinctId);
            }

            // Restores the static super properties saved by SuperProperty.SetStatic, converting
            // the stored JSON back into a dictionary.
            var presetSuperStaticStr = FileStorageExecutor.ReadFile("BI_StaticProperties");
            if (!string.IsNullOrEmpty(presetSuperStaticStr))
            {
                var jsonData = LitJson.JsonMapper.ToObject(presetSuperStaticStr);
                this.superStaticProperties = JsonDataConverter.ConvertToDictionary(jsonData);
            }

            mPresetProperties = new Dictionary<string, object>
            {
                { Constant.device_id, BIConfig.DeviceId },
                { Constant.lib, BIConfig.Lib },
                { Constant.lib_version, BIConfig.LibVersion },
                { Constant.service_version, BIConfig.ServiceVersion },
                { Constant.bundle_id, BIConfig.BundleId },
                { Constant.app_version, BIConfig.AppVersion },
                { Constant.screen_width, BIConfig.ScreenWidth },
                { Constant.screen_height, BIConfig.ScreenHeight },
                { Constant.os_version, BIConfig.OsVersion },
                { Constant.device_model, BIConfig.DeviceModel },
                { Constant.reg_time, BIConfig.RegTime }
            };

            // The flag must be set before the flush, because a cached closure calls the same send
            // method, which would otherwise queue it again instead of sending it.
            isLoadComplete = true;

            // The install check runs before the cache is replayed, so the Install event is sent
            // ahead of any events queued earlier.
            CheckInstallEvent();
            //send cache event
            FlushEventCaches();
        }

        private void FlushEventCaches()
        {
            // Snapshot then clear, so a closure that adds to trackCache during replay does not
            // modify the collection being enumerated.
            var cache = trackCache.ToArray();
            trackCache.Clear();
            foreach (var action in cache)
            {
                action?.Invoke();
            }
        }

        private void RegisterBaseEvent()
        {
            ApplicationExecutor.RegisterListener(this);
            // The direct call sends the launch's Start event while isResume is still false, and
            // starts the End timer.
            OnApplicationShow();

            AccountExecutor.RegisterListener(this);

            //create event
            ListenEvents.Add(new AdEvent());
            ListenEvents.Add(new IAPEvent());
            ListenEvents.Add(new SceneEvent());
            ListenEvents.Add(new CrashEvent());
        }

        private Dictionary<string, object> GetDynamicSuperProperties()
        {
            if (superDynamicPropertiesFunc == null) return null;
            try
            {
                // Invoked per event, so the callback can reflect current state. Its result is
                // validated with the whitelist on and dropped entirely if the check fails.
                var properties = superDynamicPropertiesFunc.Invoke();
                if (!BIRuleCheck.CheckProperties(properties, true))
                    return null;
                return properties;
            }
            catch (Exception e)
            {
                // Exceptions from the callback are logged and the event is still sent, only
                // without dynamic properties.
                SGLog.Error(TAG, "spuer dynamic func invoke err:" + e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// User events skip the FPS, super, preset and duration properties: only the caller's keys
        /// plus type, and the identity fields added in SendEvent, are sent.
        /// </summary>
        private void SendUserEvent(Dictionary<string, object> properties)
        {
            if (!isLoadComplete)
            {
                trackCache.Add(() => { SendUserEvent(properties); });
                return;
            }

            properties = properties ?? new Dictionary<string, object>();
            SendEvent(properties);
        }

        private void SendCustomEvent(Dictionary<string, object> properties)
        {
            if (!isLoadComplete)
            {
                trackCache.Add(() => { SendCustomEvent(properties); });
                return;
            }

            // Layers are added in this order: FPS, static super, dynamic super, the event's own
            // properties, then preset properties. Which value wins on a shared key is decided by
            // MergeDictionary.
            var eventProperties = new Dictionary<string, object>()
            {
                { Constant.fps, SG_FpsEvents.RealTimeFPS },
            };

            //添加静态超级属性
            eventProperties.MergeDictionary(superStaticProperties);

            //添加动态超级属性
            eventProperties.MergeDictionary(GetDynamicSuperProperties());

            //添加事件自身属性
            eventProperties.MergeDictionary(properties);

            //添加预置属性
            eventProperties.MergeDictionary(mPresetProperties);

            //统计时长事件属性添加
            var eventName = (string)eventProperties[Constant.event_name];
            // Consumes any timer that TimeEvent started for this name. A start at PlayingTime 5000
            // and a send at 12500 give 7500, stored as 7.5 after dividing by 1000. Without a timer
            // the result is 0 and no duration key is added.
            var duration = RemoveTimeEvent(eventName);
            if (duration > 0)
            {
                eventProperties[Constant.duration] = (float)(duration / 1000.0);
            }

            SendEvent(eventProperties);
        }

        /// <summary>
        /// Keys placed at the top level of the sent JSON; every other key is nested under
        /// properties.
        /// </summary>
        private static readonly string[] ExternalPropertyList = new[]
        {
            Constant.account_id,
            Constant.distinct_id,
            Constant.type,
            Constant.ip,
            Constant.uuid,
            Constant.time,
            Constant.event_id,
            Constant.event_name,
            Constant.first_check_id,
        };

        /// <summary>
        /// 数据发送
        /// </summary>
        private void SendEvent(Dictionary<string, object> properties)
        {
            // Example: {type: track, event_name: Start, resume_from_background: true} becomes
            // top-level type and event_name plus a properties object holding
            // resume_from_background.
            var SendDataDict = new Dictionary<string, object>();
            var eventDict = new Dictionary<string, object>();
            foreach (var kvp in properties)
            {
                if (ExternalPropertyList.Contains(kvp.Key))
                {
                    SendDataDict[kvp.Key] = kvp.Value;
                }
                else
                {
                    eventDict[kvp.Key] = kvp.Value;
                }
            }

            // Each send gets a fresh uuid and a UTC timestamp with milliseconds. account_id and
            // distinct_id are read at send time, so queued events carry the ids current when they
            // are replayed.
            var extraProperties = new Dictionary<string, object>()
            {
                { Constant.account_id, accountId },
                { Constant.distinct_id, distinctId },
                { Constant.uuid, Guid.NewGuid().ToString() },
                { Constant.time, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                { "properties", eventDict }
            };

            //添加传出属性
            SendDataDict.MergeDictionary(extraProperties);

            BIConsumer.Instance.SendLog(LitJson.JsonMapper.ToJson(SendDataDict));
        }

        private void CheckInstallEvent()
        {
            // Install is tracked once per installation: the flag is written after tracking, and
            // any non-empty stored value suppresses the event.
            var key = "BI_is_Install";
            var readInstall = FileStorageExecutor.ReadFile(key);
            if (!string.IsNullOrEmpty(readInstall))
                return;

            BIManager.Track(Event.Install);
            FileStorageExecutor.WriteFile(key, "1");
        }

        #endregion

        #region executor

        public void OnApplicationShow()
        {
            // whitelistCheck is false here, so the built-in resume_from_background key bypasses
            // the whitelist.
            Track(Event.Start, new Dictionary<string, object>
            {
                { Constant.resume_from_background, isResume }
            }, false);
            // Starts the session timer that the matching End event consumes for its duration. If
            // an End timer is already running, TimeEvent keeps the earlier start.
            TimeEvent(Event.End);
            isResume = true;
        }


        void ApplicationExecutor.Listener.OnApplicationHide()
        {
            // The End event consumes the session timer started on show and so carries the session
            // duration.
            Track(Event.End);
            Flush();
        }

        void ApplicationExecutor.Listener.OnGameMouseButtonDown()
        {
        }

        void AccountExecutor.Listener.OnAccountDidChange(AccountInfo newInfo, AccountInfo oldInfo)
        {
            // The role id serves as the account id; a null newInfo or roleInfo counts as no
            // account.
            var newAccount = newInfo?.roleInfo?.roleId;
            var oldAccount = accountId;

            if (newAccount == oldAccount) return;
            accountId = newAccount;
            // A null or empty account deletes the stored id instead of writing an empty value.
            if (string.IsNullOrEmpty(accountId))
                FileStorageExecutor.DeleteFile("BI_AccountId");
            else
                FileStorageExecutor.WriteFile("BI_AccountId", accountId);

            // The distinct id survives going from no account to an account, but is regenerated
            // when leaving one: null to A keeps it, while A to B or A to null renews it.
            if (!string.IsNullOrEmpty(oldAccount)) //切换账户，重新生成distinctId
            {
                distinctId = Guid.NewGuid().ToString();
                FileStorageExecutor.WriteFile("BI_DccountId", distinctId);
            }
        }

        #endregion

        #region api

        /// <summary>
        /// Only the first call per name counts until the timer is consumed, so repeated calls do
        /// not reset the start time.
        /// </summary>
        public static void TimeEvent(string eventName)
        {
            if (BIManager.Instance.mTimeEvents.ContainsKey(eventName))
                return;
            BIManager.Instance.mTimeEvents[eventName] = SGPlayTimer.PlayingTime;
        }

        /// <summary>
        /// Returns the PlayingTime elapsed since TimeEvent and removes the timer, so each timer
        /// yields a duration once. A negative difference becomes 0, and an unknown name returns 0.
        /// </summary>
        public static long RemoveTimeEvent(string eventName)
        {
            var mTimeEvents = BIManager.Instance.mTimeEvents;
            if (mTimeEvents.ContainsKey(eventName))
            {
                long eventBeginStamp = 0;
                if (mTimeEvents.ContainsKey(eventName))
                {
                    var beginTime = mTimeEvents[eventName];
                    mTimeEvents.Remove(eventName);
                    eventBeginStamp += SGPlayTimer.PlayingTime - beginTime;
                }

                return Math.Max(0, eventBeginStamp);
            }

            return 0;
        }


        /// <summary>
        /// Validates the caller's properties and copies them so the caller's dictionary is left
        /// unchanged. It then adds the reserved keys and sends through SendCustomEvent.
        /// Dictionary.Add throws on an existing key, so callers must not supply type or event_name
        /// themselves.
        /// </summary>
        public static void Track(string eventName, Dictionary<string, object> properties = null, bool whitelistCheck = true)
        {
            if (!BIRuleCheck.CheckProperties(properties, whitelistCheck))
                return;

            properties = properties ?? new Dictionary<string, object>();

            var manager = BIManager.Instance;
            var mergedProperties = new Dictionary<string, object>(properties);
            mergedProperties.Add(Constant.type, "track");
            mergedProperties.Add(Constant.event_name, eventName);
            manager.SendCustomEvent(mergedProperties);
        }

        /// <summary>
        /// Also adds first_check_id, which SendEvent lifts to the top level next to the type track.
        /// </summary>
        public static void TrackFirst(string eventName, string eventId, Dictionary<string, object> properties = null, bool whitelistCheck = true)
        {
            if (!BIRuleCheck.CheckProperties(properties, whitelistCheck))
                return;

            properties = properties ?? new Dictionary<string, object>();

            var manager = BIManager.Instance;
            var mergedProperties = new Dictionary<string, object>(properties);
            mergedProperties.Add(Constant.type, "track");
            mergedProperties.Add(Constant.event_name, eventName);
            mergedProperties.Add(Constant.first_check_id, eventId);
            manager.SendCustomEvent(mergedProperties);
        }

        /// <summary>
        /// Sends type track_update with event_id at the top level; TrackOverwrite below differs
        /// only in sending track_overwrite.
        /// </summary>
        public static void TrackUpdate(string eventName, string eventId, Dictionary<string, object> properties = null, bool whitelistCheck = true)
        {
            if (!BIRuleCheck.CheckProperties(properties, whitelistCheck))
                return;

            properties = properties ?? new Dictionary<string, object>();

            var manager = BIManager.Instance;
            var mergedProperties = new Dictionary<string, object>(properties);
            mergedProperties.Add(Constant.type, "track_update");
            mergedProperties.Add(Constant.event_name, eventName);
            mergedProperties.Add(Constant.event_id, eventId);
            manager.SendCustomEvent(mergedProperties);
        }

        public static void TrackOverwrite(string eventName, string eventId, Dictionary<string, object> properties = null, bool whitelistCheck = true)
        {
            if (!BIRuleCheck.CheckProperties(properties, whitelistCheck))
                return;

            properties = properties ?? new Dictionary<string, object>();

            var manager = BIManager.Instance;
            var mergedProperties = new Dictionary<string, object>(properties);
            mergedProperties.Add(Constant.type, "track_overwrite");
            mergedProperties.Add(Constant.event_name, eventName);
            mergedProperties.Add(Constant.event_id, eventId);
            manager.SendCustomEvent(mergedProperties);
        }

        /// <summary>
        /// Flush and SetTrackStatus pass straight through to BIConsumer and change no state in this
        /// class.
        /// </summary>
        public static void Flush()
        {
            BIConsumer.Instance.Flush();
        }

        public static void SetTrackStatus(BITrackStatus status)
        {
            BIConsumer.Instance.SetTrackStatus(status);
        }

        /// <summary>
        /// Each operation validates, copies and tags type with the operation name, then sends
        /// through SendUserEvent, so none of them receive super or preset properties.
        /// </summary>
        public static class UserProperty
        {
            public static void Set(Dictionary<string, object> properties, bool whitelistCheck = true)
            {
                if (!BIRuleCheck.CheckProperties(properties, whitelistCheck))
                    return;

                properties = properties ?? new Dictionary<string, object>();

                var manager = BIManager.Instance;
                var mergedProperties = new Dictionary<string, object>(properties);
                mergedProperties.Add(Constant.type, "user_set");
                manager.SendUserEvent(mergedProperties);
            }

            public static void SetOnce(Dictionary<string, object> properties, bool whitelistCheck = true)
            {
                if (!BIRuleCheck.CheckProperties(properties, whitelistCheck))
                    return;

                properties = properties ?? new Dictionary<string, object>();

                var manager = BIManager.Instance;
                var mergedProperties = new Dictionary<string, object>(properties);
                mergedProperties.Add(Constant.type, "user_setOnce");
                manager.SendUserEvent(mergedProperties);
            }

            /// <summary>
            /// Rejects a null or empty list and checks the names with a separate CheckProperties
            /// overload. It then sends each name as a key with the value 0.
            /// </summary>
            public static void UnSet(List<string> names, bool whitelistCheck = true)
            {
                if (names == null || names.Count == 0)
                    return;

                if (!BIRuleCheck.CheckProperties(names))
                    return;

                var properties = new Dictionary<string, object>();
                foreach (var name in names)
                {
                    properties[name] = 0;
                }

                var manager = BIManager.Instance;
                var mergedProperties = new Dictionary<string, object>(properties);
                mergedProperties.Add(Constant.type, "user_unset");
                manager.SendUserEvent(mergedProperties);
            }

            public static void Add(Dictionary<string, object> properties, bool whitelistCheck = true)
            {
                // Uses CheckPropertiesNumber instead of CheckProperties; it is the only user
                // operation with a different check.
                if (!BIRuleCheck.CheckPropertiesNumber(properties, whitelistCheck))
                    return;

                properties = properties ?? new Dictionary<string, object>();

                var manager = BIManager.Instance;
                var mergedProperties = new Dictionary<string, object>(properties);
                mergedProperties.Add(Constant.type, "user_add");
                manager.SendUserEvent(mergedProperties);
            }

            public static void Append(Dictionary<string, object> properties, bool whitelistCheck = true)
            {
                if (!BIRuleCheck.CheckProperties(properties, whitelistCheck))
                    return;

                properties = properties ?? new Dictionary<string, object>();

                var manager = BIManager.Instance;
                var mergedProperties = new Dictionary<string, object>(properties);
                mergedProperties.Add(Constant.type, "user_append");
                manager.SendUserEvent(mergedProperties);
            }

            public static void UniqAppend(Dictionary<string, object> properties, bool whitelistCheck = true)
            {
                if (!BIRuleCheck.CheckProperties(properties, whitelistCheck))
                    return;

                properties = properties ?? new Dictionary<string, object>();

                var manager = BIManager.Instance;
                var mergedProperties = new Dictionary<string, object>(properties);
                mergedProperties.Add(Constant.type, "user_uniq_append");
                manager.SendUserEvent(mergedProperties);
            }

            /// <summary>
            /// Sends only the type user_del, with no validation and no properties.
            /// </summary>
            public static void Delete()
            {
                var manager = BIManager.Instance;
                var mergedProperties = new Dictionary<string, object>
                {
                    { Constant.type, "user_del" }
                };
                manager.SendUserEvent(mergedProperties);
            }
        }

        public static class SuperProperty
        {
            /// <summary>
            /// Returns a copy made by a JSON round trip, so changing the result does not alter the
            /// stored properties; returns null when none are set.
            /// </summary>
            public static Dictionary<string, object> GetStatic()
            {
                var properties = BIManager.Instance.superStaticProperties;
                if (properties == null)
                    return null;

                return JsonDataConverter.ConvertToDictionary(LitJson.JsonMapper.ToObject(LitJson.JsonMapper.ToJson(properties)));
            }

            public static void SetStatic(Dictionary<string, object> propertys)
            {
                // If the check passes, null clears the properties and deletes the stored file.
                // Otherwise the dictionary is normalised through a JSON round trip, replaces the
                // previous set wholesale rather than merging, and is persisted for OnLoadComplete
                // to restore.
                if (!BIRuleCheck.CheckProperties(propertys, true))
                    return;

                var jsonData = propertys == null ? null : LitJson.JsonMapper.ToObject(LitJson.JsonMapper.ToJson(propertys));
                var manager = BIManager.Instance;
                manager.superStaticProperties = propertys == null ? null : JsonDataConverter.ConvertToDictionary(jsonData);

                if (manager.superStaticProperties == null)
                {
                    FileStorageExecutor.DeleteFile("BI_StaticProperties");
                    return;
                }

                FileStorageExecutor.WriteFile("BI_StaticProperties", LitJson.JsonMapper.ToJson(manager.superStaticProperties));
            }

            /// <summary>
            /// Replaces any earlier callback; passing null stops dynamic properties from being
            /// added.
            /// </summary>
            public static void SetDynamics(Func<Dictionary<string, object>> func)
            {
                BIManager.Instance.superDynamicPropertiesFunc = func;
            }
        }

        #endregion
    }
}
