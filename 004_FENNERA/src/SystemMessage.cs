/*
 * Device and app details, all kept as strings: channel name, device model, OS version, package
 * name, app version, and host name and version.
 */
using UnityEngine.Scripting;

namespace FENNERA
{
    public class SystemMessage
    {
        [Preserve]
        public string channelName;
        [Preserve]
        public string deviceModel;
        [Preserve]
        public string osVersion;
        [Preserve]
        public string packageName;
        [Preserve]
        public string appVersion;
        [Preserve]
        public string hostName;
        [Preserve]
        public string hostVersion;
    }
}
