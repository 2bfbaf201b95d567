/*
 * Carries one account role's ids, new-role flag, gateway address and server id. Every field is
 * marked Preserve so that Unity's code stripping keeps it.
 */
using UnityEngine.Scripting;

namespace FENNERA
{
    public class AccountRole
    {
        [Preserve]
        public string roleId;
        [Preserve]
        public string shortId;
        [Preserve]
        public bool isNew;
        [Preserve]
        public string gateway_url;
        [Preserve]
        public string server_id;

        /// <summary>
        /// Copies the fields one by one. They are strings and a bool, so the copy shares nothing
        /// changeable with this role.
        /// </summary>
        internal AccountRole MutableCopy()
        {
            return new AccountRole()
            {
                roleId = roleId,
                shortId= shortId,
                isNew= isNew,
                gateway_url= gateway_url,
                server_id = server_id
            };
        }
       
    }
}
