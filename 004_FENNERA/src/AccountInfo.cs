/*
 * Holds the signed-in account's identity, session token and its expiry, bound login channels with
 * per-channel details, ban state and role. The Preserve fields are marked so Unity's managed code
 * stripping keeps them. MutableCopy gives a detached copy for internal use.
 */
using System.Collections.Generic; 
using UnityEngine.Scripting; 

namespace FENNERA {
    public class AccountInfo {
        [Preserve]
        public string accountId;

        [Preserve]
        public string cipher;

        [Preserve]
        public string token;

        [Preserve]
        public long token_expire_at;

        [Preserve]
        public AccountChannel[] bindChannels;

        [Preserve]
        public Dictionary<AccountChannel, string> bindChannelInfo;

        [Preserve]
        public string gameClientId;

        public BanInfo banInfo;

        public AccountRole roleInfo;

        /// <summary>
        /// Copies the array and dictionary into new containers, so later edits to the copy's
        /// channel list or map leave this instance alone. bindChannels and bindChannelInfo must be
        /// non-null, or the Length read and the Dictionary constructor throw. Nested ban and role
        /// data are copied through their own MutableCopy only when present; otherwise they stay
        /// null.
        /// </summary>
        internal AccountInfo MutableCopy() {
            var copy = new AccountInfo();
            copy.accountId = this.accountId;
            copy.cipher = this.cipher;
            copy.token = this.token;
            copy.token_expire_at = this.token_expire_at;
            copy.bindChannels = new AccountChannel[this.bindChannels.Length];
            System.Array.Copy(this.bindChannels, copy.bindChannels, this.bindChannels.Length);
            copy.bindChannelInfo = new Dictionary<AccountChannel, string>(this.bindChannelInfo);
            copy.gameClientId = this.gameClientId;
            copy.banInfo = this.banInfo == null ? null : this.banInfo.MutableCopy();
            copy.roleInfo = this.roleInfo == null ? null : this.roleInfo.MutableCopy();
            return copy;
        }
    }
}
