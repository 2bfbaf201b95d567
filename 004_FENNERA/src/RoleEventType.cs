using UnityEngine;

namespace FENNERA
{
    /// <summary>
    /// Role event notification type
    /// </summary>
    public enum RoleEventType
    {
        /// <summary>
        /// Create role.
        /// </summary>
        ROLE_Create,
        /// <summary>
        /// Select role.
        /// </summary>
        ROLE_Select,
    }
}
