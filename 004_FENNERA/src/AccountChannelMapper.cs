/*
 * Converts between AccountChannel values and their string form: hykb maps to and from "3839", and
 * every other channel uses its enum name.
 */
using System;

namespace FENNERA
{
    public static class AccountChannelMapper
    {
        public static string SwitchString(AccountChannel channel)
        {
            if (AccountChannel.hykb == channel) {
                return "3839";
            }
            return channel.ToString();
        }

        public static AccountChannel SwitchChannel(string channel)
        {
            if ("3839" == channel) {
                return AccountChannel.hykb;
            }
            // Enum.Parse throws for names that are not members of AccountChannel.
            return (AccountChannel)Enum.Parse(typeof(AccountChannel), channel);
        }
    }
}
