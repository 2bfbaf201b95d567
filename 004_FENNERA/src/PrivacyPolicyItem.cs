/*
 * Pairs a privacy policy type with a URL string.
 */
using UnityEngine.Scripting; 

namespace FENNERA {
    [System.Serializable]
    public class PrivacyPolicyItem {
        [Preserve]
        public PrivacyPolicyType type;

        [Preserve]
        public string url;

    }
}
