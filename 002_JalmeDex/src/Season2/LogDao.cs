/*
 * Keeps the season log newest-first: AddLog inserts at index 0, drops the last entry once the
 * count exceeds maxLogCount, then notifies listeners.
 */
using System;


namespace Season2
{
    public class LogDao
    {
        public static event Action<LogDomain> onAddLogEvent;


        public static void AddLog(LogDomain logDomain)
        {
            Season2Data.Data.log.logs.Insert(0, logDomain);
            if(Season2Data.Data.log.logs.Count > SingletonConfig<Season2Config>.instance.data.maxLogCount)
            {
                Season2Data.Data.log.logs.RemoveAt(Season2Data.Data.log.logs.Count - 1);
            }
            onAddLogEvent?.Invoke(logDomain);
        }
    }
}
