/*
 * Writes Unity console messages prefixed "SGLog.TAG:"; Info prints only while the
 * assembly-internal IsDebug flag is true, and Warning and Error always print.
 */
using UnityEngine;

namespace FENNERA
{
    public sealed class SGLog
    {
        internal static bool IsDebug = true;

        public static void Info(string TAG, string msg)
        {
            if (IsDebug)
            {
                Debug.Log("SGLog." + TAG + ":" + msg);
            }
        }

        public static void Warning(string TAG, string msg)
        {
            Debug.LogWarning("SGLog." + TAG + ":" + msg);
        }

        public static void Error(string TAG, string msg)
        {
            Debug.LogError("SGLog." + TAG + ":" + msg);
        }
    }
}
