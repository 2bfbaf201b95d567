/*
 * Converts an AccountInfo into a bridge-facing AccountItem by copying its fields. Each bound
 * channel name, both in the array and as dictionary keys, is passed through
 * AccountChannelMapper.SwitchString, while dictionary values are copied unchanged.
 */
using FENNERA.Executor;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;

namespace FENNERA.Bridge
{
    class AccountItem
    {
        /// <summary>
        /// Unity's [Preserve] keeps these fields from being removed by code stripping; banInfo and
        /// roleInfo are declared without it.
        /// </summary>
        [Preserve]
        public string accountId;
        [Preserve]
        public string cipher;
        [Preserve]
        public string token;
        [Preserve]
        public long token_expire_at;
        [Preserve]
        public string[] bindChannels;
        [Preserve]
        public Dictionary<string,string> bindChannelInfo;
        [Preserve]
        public string gameClientId;
        public BanInfo banInfo;
        public AccountRole roleInfo;

        /// <summary>
        /// Returns null for a null input, so callers can convert an absent account without checking
        /// first.
        /// </summary>
        static internal AccountItem CreateAccountItem(AccountInfo info)
        {
            if (info == null)
                return null;
            AccountItem item = new AccountItem
            {
                accountId = info.accountId,
                cipher = info.cipher,
                token = info.token,
                token_expire_at = info.token_expire_at,
                bindChannels = info.bindChannels?.Select(item => AccountChannelMapper.SwitchString(item)).ToArray(),
                gameClientId = info.gameClientId,
                banInfo = info.banInfo,
                roleInfo = info.roleInfo,
            };
            // The dictionary is left null when the source has none. Add throws if two source keys
            // map to the same string through SwitchString.
            if (info.bindChannelInfo != null)
            {
                item.bindChannelInfo = new Dictionary<string, string>();
                foreach(var pair in info.bindChannelInfo)
                {
                    item.bindChannelInfo.Add(AccountChannelMapper.SwitchString(pair.Key), pair.Value);
                }
            }
            return item;
        }
    }
}
