/*
 * Routes analytics events and remote-config reads from game code to a registered Handle through
 * static methods on one shared instance. Handles come and go through RegisterHandle and
 * RemoveHandle. Every other call looks up a handle at the moment it runs, so nothing is buffered
 * for a handle registered later. Each event method except CustomEvent asks GetItem with
 * ExecuteType.ChainFlashback for a single handle and drops the call when it gets null. CustomEvent
 * instead hands a callback to SyncExecuteAll with the same execute type.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FENNERA.Executor
{
    public class GaExecutor : SingletonExecutor<GaExecutor, GaExecutor.Handle>
    {
        /// <summary>
        /// Contract for the analytics backend. The int parameters (adAction, progressionStatus,
        /// flowType and the rest) are forwarded untouched, so their meaning is whatever the handle
        /// assigns.
        /// </summary>
        public interface Handle : Priority
        {
            bool IsRemoteConfigsReady { get; }

            string GetRemoteConfigsValueAsString(string key);

            void CustomEvent(string eventName, string[] datas, string value);

            void NewAdEvent(int adAction, int adType, string adSdkName, string adPlacement, int noAdReason, long duration, IDictionary<string, object> customFields, bool mergeFields);

            void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string store, string signature, IDictionary<string, object> customFields, bool mergeFields);

            void NewDesignEvent(string eventName, double eventValue, IDictionary<string, object> customFields, bool mergeFields);

            void NewProgressionEvent(int progressionStatus, string progression01, string progression02, string progression03, int score, IDictionary<string, object> customFields, bool mergeFields);

            void NewResourceEvent(int flowType, string currency, float amount, string itemType, string itemId, IDictionary<string, object> customFields, bool mergeFields);
        }

        /// <summary>
        /// Passes through the instance's IsEffective flag and does not look at remote-config
        /// readiness.
        /// </summary>
        public static bool IsSupport => Instance.IsEffective;

        public static bool IsRemoteConfigsReady
        {
            get
            {
                // Gives false rather than an error when no handle is found, so polling before
                // registration simply reads as not ready.
                Handle handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
                if (handle == null) return false;
                return handle.IsRemoteConfigsReady;
            }
        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        public static string GetRemoteConfigsValueAsString(string key)
        {
            // Gives null when no handle is found, which a caller cannot tell apart from a handle
            // returning null for an unknown key.
            Handle handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (handle == null) return null;
            return handle.GetRemoteConfigsValueAsString(key);
        }

        public static void CustomEvent(string eventName, string[] datas, string value)
        {
            // Unlike the other event methods, this one does not stop at a single handle: the
            // callback goes to SyncExecuteAll, with the arguments captured as they are, including
            // the datas array reference.
            Instance.SyncExecuteAll((item) =>
            {
                item.CustomEvent(eventName, datas, value);
            }, ExecuteType.ChainFlashback);
        }

        /// <summary>
        /// 新广告统计埋点
        /// </summary>
        public static void NewAdEvent(int adAction, int adType, string adSdkName, string adPlacement, int noAdReason, long duration, IDictionary<string, object> customFields, bool mergeFields)
        {
            // Every New*Event method follows this shape: one handle lookup per call, a silent
            // return when none is found, and the arguments forwarded unchanged, including the
            // customFields dictionary and the mergeFields flag.
            Handle handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (handle == null) return;
            handle.NewAdEvent(adAction, adType, adSdkName, adPlacement, noAdReason, duration, customFields, mergeFields);
        }

        /// <summary>
        /// 新内购统计埋点
        /// </summary>
        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string store, string signature, IDictionary<string, object> customFields, bool mergeFields)
        {
            Handle handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (handle == null) return;
            handle.NewBusinessEvent(currency, amount, itemType, itemId, cartType, receipt, store, signature, customFields, mergeFields);
        }

        /// <summary>
        /// 新设计统计埋点
        /// </summary>
        public static void NewDesignEvent(string eventName, double eventValue, IDictionary<string, object> customFields, bool mergeFields)
        {
            Handle handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (handle == null) return;
            handle.NewDesignEvent(eventName, eventValue, customFields, mergeFields);
        }

        /// <summary>
        /// 新关卡统计埋点
        /// </summary>
        public static void NewProgressionEvent(int progressionStatus, string progression01, string progression02, string progression03, int score, IDictionary<string, object> customFields, bool mergeFields)
        {
            Handle handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (handle == null) return;
            handle.NewProgressionEvent(progressionStatus, progression01, progression02, progression03, score, customFields, mergeFields);
        }

        /// <summary>
        /// 新资源统计埋点
        /// </summary>
        /// <param name="flowType">ResourceFlowType.Source ResourceFlowType.Sink</param>
        public static void NewResourceEvent(int flowType, string currency, float amount, string itemType, string itemId, IDictionary<string, object> customFields, bool mergeFields)
        {
            // flowType stays an int here, and the values named in the param note are for the
            // handle to interpret.
            Handle handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (handle == null) return;
            handle.NewResourceEvent(flowType, currency, amount, itemType, itemId, customFields, mergeFields);
        }
    }
}
