/*
 * Keeps the client's login state: per-channel login handlers and Login_Base objects, plus the list
 * of accounts bound to the current player. Login and SwitchAccount look up a handler in
 * LoginEventList and hand it the caller's callbacks. refreshAccountList fetches the bound accounts
 * and marks the list ready, which feeds RNeedLogin, IsChannelLogin, IsCurAccount and GetAccountID.
 * ChangeAccount and ClearAccountOnUnbind rewrite the stored system account when a channel is
 * unbound, moving to another bound account if one exists. All state is static and shared;
 * resetLoginStatus empties the list and drops the ready flag, so guarded queries report false
 * until the next successful refresh.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using JalmeDex;
using UnityEngine;
using Ex = JalmeDex.Ex;

namespace BRIVERA
{
    public class FENNERA_Login
    {
        public const float timeOutDelay = 15f;

        /// <summary>
        /// Handler signature for one channel: success is reported through onOk with an int code and
        /// failure through onFail; isSwitch is true when reached through SwitchAccount rather than
        /// Login.
        /// </summary>
        public delegate void OnLoginPlatform(Action<int> onOk, Action onFail, bool isSwitch = false);

        /// <summary>
        /// A key mapped to a null handler makes Login and SwitchAccount return without calling
        /// either callback.
        /// </summary>
        public static Dictionary<ChannelType, OnLoginPlatform> LoginEventList = new Dictionary<ChannelType, OnLoginPlatform>();
        private static Dictionary<ChannelType, Login_Base> _loginChannels = new Dictionary<ChannelType, Login_Base>();
        private static List<BindAccountInfoEntity> LoginAccountList = new List<BindAccountInfoEntity>();
        private static bool isAccountListReady = false;
        private static List<string> testAccounts = new List<string>() { "tester00@studio.example" };

        /// <summary>
        /// Registering the same channel twice replaces the earlier object instead of throwing as
        /// Dictionary.Add would.
        /// </summary>
        public static void RegisterLoginType(ChannelType type, Login_Base lb)
        {
            if (_loginChannels.ContainsKey(type))
            {
                _loginChannels[type] = lb;
                return;
            }
            _loginChannels.Add(type, lb);
        }

        /// <summary>
        /// Returns null for a channel that was never registered.
        /// </summary>
        public static Login_Base FindLogin(ChannelType type)
        {
            if (_loginChannels.ContainsKey(type))
            {
                return _loginChannels[type];
            }
            return null;
        }

        /// <summary>
        /// With no handler for the channel, onFail runs at once; otherwise the handler owns both
        /// callbacks.
        /// </summary>
        public static void Login(ChannelType type, Action<int> onOk, Action onFail)
        {
            Ex.log(string.Format("尝试登录：{0}", type));
            if (LoginEventList.ContainsKey(type))
            {
                LoginEventList[type]?.Invoke(onOk, onFail, false);
                return;
            }
            onFail?.Invoke();
        }

        public static void SwitchAccount(ChannelType type, Action<int> onOk, Action onFail)
        {
            Ex.log(string.Format("尝试切换账号：{0}", type));
            if (LoginEventList.ContainsKey(type))
            {
                LoginEventList[type]?.Invoke(onOk, onFail, true);
                return;
            }
            onFail?.Invoke();
        }

        public static bool RIsAccountReady => isAccountListReady;

        public static List<BindAccountInfoEntity> RAccountList => LoginAccountList;

        public static void refreshAccountList(Action<int> OnEnd = null)
        {
            // On success the fetched list replaces the current one; on failure the old list and
            // ready flag stay as they were and OnEnd gets 1 instead of 0.
            Ex_DataNetOp.GetGlobalBindAccountList((list) =>
            {
                LoginAccountList = list;
                foreach (var b in LoginAccountList)
                {
                    // An entry with no platform but a password and an @ in its name is treated as
                    // an email account, so later string matches against ChannelType.Email find it.
                    if (b.platform == null && b.password != null && b.accountName.Contains("@"))
                    {
                        b.platform = "Email";
                    }
                }
                isAccountListReady = true;
                OnEnd?.Invoke(0);
            }, (res) =>
            {
                Ex.log(string.Format("获取账号信息失败{0}", res), Color.red);
                OnEnd?.Invoke(1);
            });
        }

        public static void resetLoginStatus()
        {
            isAccountListReady = false;
            // Clears the list object in place, so references taken earlier from RAccountList also
            // become empty.
            LoginAccountList.Clear();
        }

        /// <summary>
        /// Login is needed only when forced and either the account is new or the ready list has no
        /// entry whose platform parses to a channel above None; an empty ready list gives true,
        /// while a list not yet loaded gives false.
        /// </summary>
        public static bool RNeedLogin
        {
            get
            {
                if (!Ex_DataNetOp.rForceLogin)
                {
                    return false;
                }
                if (Ex_DataNetOp.rIsNewAccount())
                {
                    return true;
                }
                if (!RIsAccountReady)
                {
                    return false;
                }
                foreach (var b in RAccountList)
                {
                    ChannelType c = ChannelType.None;
                    // When platform doesn't parse, TryParse sets c to the enum's default value.
                    Enum.TryParse<ChannelType>(b.platform, out c);
                    Ex.log(string.Format("账号类型：{0}=>{1}", b.platform, c));
                    if (c > ChannelType.None)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Compares platform with the enum name, so the match is case-sensitive and relies on the
        /// stored spelling or the Email fill-in from refreshAccountList.
        /// </summary>
        public static bool IsChannelLogin(ChannelType type)
        {
            if (!RIsAccountReady)
            {
                return false;
            }
            foreach (var c in RAccountList)
            {
                if (c.platform == type.ToString())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike IsChannelLogin, this doesn't check the ready flag and scans whatever list is
        /// held.
        /// </summary>
        public static bool IsCurAccount(ChannelType type, string id)
        {
            foreach (var b in RAccountList)
            {
                if (b.platform == type.ToString() && b.accountName == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first matching account name, or "X" when none matches.
        /// </summary>
        public static string GetAccountID(ChannelType type)
        {
            foreach (var b in RAccountList)
            {
                if (b.platform == type.ToString())
                {
                    return b.accountName;
                }
            }
            return "X";
        }

        public static void addTestAccount(string newEmail)
        {
            if (!testAccounts.Contains(newEmail))
            {
                testAccounts.Add(newEmail);
            }
        }

        public static bool IsTestAccount()
        {
            string accountId = GetAccountID(ChannelType.Email);
            // Length > 1 rules out the one-character "X" that GetAccountID returns when no email
            // account is bound.
            return accountId.Length > 1 && testAccounts.Contains(accountId);
        }

        /// <summary>
        /// _rwSystemAccount holds {account name, platform name}, except for email, where the second
        /// slot is the password (see the assignment below); an email account is therefore
        /// recognised by matching its name against the bound Email entry. If the stored account
        /// isn't on banType it returns true untouched; otherwise it switches to the first bound
        /// account on another platform, or returns false when none exists.
        /// </summary>
        public static bool ChangeAccount(ChannelType banType)
        {
            if (Ex_DataNetOp._rwSystemAccount[1] != banType.ToString() && !(banType == ChannelType.Email && IsCurAccount(ChannelType.Email, Ex_DataNetOp._rwSystemAccount[0])))
            {
                return true;
            }
            foreach (var b in RAccountList)
            {
                if (b.platform != banType.ToString())
                {
                    Ex_DataNetOp._rwSystemAccount = new string[] { b.accountName, b.platform == ChannelType.Email.ToString() ? b.password : b.platform };
                    Ex.log("账号切换到：" + b.platform + " => " + b.accountName);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The stored system account is set to null only when no other bound account can take its
        /// place.
        /// </summary>
        public static void ClearAccountOnUnbind(ChannelType type)
        {
            if (!ChangeAccount(type))
            {
                Ex_DataNetOp._rwSystemAccount = null;
            }
        }
    }
}
