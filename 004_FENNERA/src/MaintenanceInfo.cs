/*
 * Maintenance notice: a current time, start and end times, a title and body text.
 */
using UnityEngine.Scripting; 

namespace FENNERA {
    public class MaintenanceInfo {
        [Preserve]
        public long now;
        [Preserve]
        public long start_at;
        [Preserve]
        public long end_at;
        [Preserve]
        public string title;
        [Preserve]
        public string context;
    }
}
