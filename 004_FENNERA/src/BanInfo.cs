/*
 * Ban record with a type code, ban timestamp and remaining amount. MutableCopy returns a
 * field-by-field copy of these three values.
 */
using UnityEngine.Scripting; 

namespace FENNERA {
    public class BanInfo {
        public int type;
        public long ban_at;
        public long remain;

        internal BanInfo MutableCopy() {
            return new BanInfo {
                type = this.type,
                ban_at = this.ban_at,
                remain = this.remain,
            };
        }
    } 
}
