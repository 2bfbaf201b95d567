/*
 * Holds five attribution strings: adid, network, campaign, adgroup and creative. Each is marked
 * Preserve so that Unity's code stripping keeps it.
 */
using UnityEngine.Scripting;

namespace FENNERA
{
    public class AdjustAttribution
    {
        [Preserve]
        public string adid;
        [Preserve]
        public string network;
        [Preserve]
        public string campaign;
        [Preserve]
        public string adgroup;
        [Preserve]
        public string creative;
    }
}
