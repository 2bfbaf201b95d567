/*
 * Role records. RoleInfo holds a short ID, ban flag and creation time and copies itself field by
 * field. GetRolesReply wraps a role array. RoleLoginReply carries a token, its expiry and a short
 * ID.
 */
using UnityEngine.Scripting; 

namespace FENNERA {
    public class RoleInfo {
        public int short_id;
        public bool ban;
        public long created_at;

        internal RoleInfo MutableCopy() {
            return new RoleInfo {
                short_id = this.short_id,
                ban = this.ban,
                created_at = this.created_at,
            };
        }
    } 

    public class GetRolesReply {
        public RoleInfo[] roles;
    }

    public class RoleLoginReply {
        public string token;
        public long token_expire_at;
        public int short_id;
    }
}
