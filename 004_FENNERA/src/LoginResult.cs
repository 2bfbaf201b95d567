/*
 * Holds an AccountInfo with gateway URL, server id and status strings.
 */
using UnityEngine.Scripting;

namespace FENNERA
{
    public class LoginResult
    {
        public AccountInfo accountInfo;
        [Preserve] public string gateway_url;
        [Preserve] public string server_id;
        [Preserve] public string status;
    }
}
