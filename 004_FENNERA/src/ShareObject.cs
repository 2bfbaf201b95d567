/*
 * Serializable holder for a single system share ID string.
 */
using UnityEngine.Scripting; 

namespace FENNERA {
    [System.Serializable]
    public class ShareObject {
        // 系统分享ID
        [Preserve]
        public string id;
    }
}
