/*
 * Keeps the season's activity log, newest first and capped at a configured length, and announces
 * each added entry through a static event. The convenience overloads build an entry stamped with
 * the current time. They choose a random description variant for the log type from the language
 * config and pass the entry to the core AddLog.
 */
using CommonCode;
using Season2;
using System;
using UnityEngine;

namespace Season4
{
    public class S4LogDao
    {
        public static event Action<S4LogDomain> onAddLogEvent;
        public static void AddLog(S4LogDomain logDomain)
        {
            // Inserting at index 0 keeps the newest entry first. When the count then exceeds
            // maxLogCount, the last (oldest) entry is dropped, at most one per call.
            Season4Data.Data.self.log.logs.Insert(0, logDomain);

            if (Season4Data.Data.self.log.logs.Count > Season4Config.instance.data.maxLogCount)
            {
                Season4Data.Data.self.log.logs.RemoveAt(Season4Data.Data.self.log.logs.Count - 1);
            }

            // Subscribers are notified after the list is updated, so they see the new entry
            // already in place.
            onAddLogEvent?.Invoke(logDomain);
        }
        public static void AddLog(S4LogType type, string value)
        {
            try
            {
                // A null value makes an entry that holds only a description index; a non-null
                // value is stored alongside the index. Any exception, such as a log type with no
                // info set, is logged and the entry is skipped.
                S4LogDomain domain = new S4LogDomain();
                domain.logType = type;
                domain.createTime = Season2Util.GetNowTimeStr();
                if (value!=null)
                {
                    S4ComParamLogInfoBean info = new S4ComParamLogInfoBean();
                    var infoSet = LangSingletonConfig<Season4LogLangConfig>.instance.GetInfoSet(type);
                    // The int overload of Random.Range excludes its upper bound, so the index
                    // falls in 0 to desList.Count - 1.
                    info.desIndex = UnityEngine.Random.Range(0, infoSet.desList.Count);
                    info.value = value;
                    domain.info = info.GetInfoString();
                }
                else
                {
                    S4ComLogInfoBean info = new S4ComLogInfoBean();
                    var infoSet = LangSingletonConfig<Season4LogLangConfig>.instance.GetInfoSet(type);
                    info.desIndex = UnityEngine.Random.Range(0, infoSet.desList.Count);
                    domain.info = info.GetInfoString();
                }
                AddLog(domain);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Two-value variant. Unlike the overload above it has no try/catch, so failures propagate
        /// to the caller.
        /// </summary>
        public static void AddProxyLog(S4LogType type,string value1,string value2)
        {
            S4LogDomain domain = new S4LogDomain();
            domain.logType = type;
            domain.createTime = Season2Util.GetNowTimeStr();
            ProxyLogInfoBean info = new ProxyLogInfoBean();
            var infoSet = LangSingletonConfig<Season4LogLangConfig>.instance.GetInfoSet(type);
            info.desIndex = UnityEngine.Random.Range(0, infoSet.desList.Count);
            info.value1 = value1;
            info.value2 = value2;
            domain.info = info.GetInfoString();
            AddLog(domain);
        }
    }
}
