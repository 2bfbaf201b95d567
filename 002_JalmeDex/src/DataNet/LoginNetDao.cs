/*
 * Login-side helpers: remembering the last login server in PlayerPrefs, starting login and logout
 * through DataNetManager, banning or deleting the current account, and reading server time. Before
 * IsLogin and AccountLogin hand off to DataNetManager, CheckLoginServer makes sure a server name
 * is stored. It reads NetGateDao.serverUrlsModel, so NetGateDao.GetAllServers must have loaded the
 * server list first.
 */
using System;
using UnityEngine;

namespace DataNet
{
    public class LoginNetDao
    {
        const string LAST_LOGIN_SERVER_KEY = "_local_lastLoginServer";

        const string DATE_TIME_GET = "/game/login/getTime";
        const string DELETE_ACCOUNT = "/game/login/deleteAccountData";
        const string BAN_ACCOUNT = "/game/login/banAccount";
        /// <summary>
        /// Only sends when DataNetManager.IsLocalLogin() holds, otherwise it reports code 3 at once
        /// without any request. A null description sends no form at all.
        /// </summary>
        public static void BanAccount(string description,Action<int> onFinish)
        {
            if (DataNetManager.IsLocalLogin())
            {
                MyWWWForm wf = null;
                if (description != null)
                {
                    wf = new MyWWWForm();
                    wf.AddField("description", description);
                }
                DataNetManager.SendMsg(BAN_ACCOUNT, wf, (result, msg) =>
                {
                    if (onFinish != null)
                    {
                        onFinish.Invoke(result);
                    }
                });
            }
            else
            {
                onFinish?.Invoke(3);
            }
        }
        /// <summary>
        /// Same as the overload above, without a description.
        /// </summary>
        public static void BanAccount(Action<int> onFinish)
        {
            if (DataNetManager.IsLocalLogin())
            {
                DataNetManager.SendMsg(BAN_ACCOUNT, null, (result, msg) =>
                {
                    if (onFinish != null)
                    {
                        onFinish.Invoke(result);
                    }
                });
            }
            else
            {
                onFinish?.Invoke(3);
            }
        }

        /// <summary>
        /// Three cases. If no name is stored, the best server's name is saved. If the stored name
        /// is still in the list, NetGateDao.SetNowServer switches to it. If it has vanished, the
        /// best server's name overwrites the saved key.
        /// </summary>
        static void CheckLoginServer()
        {
            // Defaults to null, and IsNullOrEmpty treats a missing key and an empty value alike.
            string lastLoginServerName = PlayerPrefs.GetString(LAST_LOGIN_SERVER_KEY, null);

            if (string.IsNullOrEmpty(lastLoginServerName))
            {

                lastLoginServerName = NetGateDao.serverUrlsModel.GetBestServer().serverName;
                PlayerPrefs.SetString(LAST_LOGIN_SERVER_KEY, lastLoginServerName);
            }
            else
            {
                var lastServer = NetGateDao.serverUrlsModel.GetServerByName(lastLoginServerName);
                if (lastServer != null)
                {
                    NetGateDao.SetNowServer(lastServer.serverName);
                }
                else
                {
                    var newServer = NetGateDao.serverUrlsModel.GetBestServer();
                    lastLoginServerName = newServer.serverName;
                    PlayerPrefs.SetString(LAST_LOGIN_SERVER_KEY, lastLoginServerName);
                }
            }
        }

        public static void IsLogin(Action<int> onFinish)
        {
            CheckLoginServer();
            DataNetManager.IsLogin(onFinish);
        }

        public static void AccountLogin(string account,string version, Action<int> onFinish)
        {
            CheckLoginServer();
            DataNetManager.AccountLogin(account,version,onFinish);
        }
        public static void AccountLogOut(Action<int> onFinish)
        {
            DataNetManager.AccountLogOut(onFinish);
        }

        /// <summary>
        /// Parses the body with DateTime.Parse. Both a parse failure and a failure code fall back
        /// to the local DateTime.Now, and a parse failure still reports result 0, so the code alone
        /// does not show which clock was used.
        /// </summary>
        public static void GetDateTime(Action<int, DateTime> onFinish)
        {
            DataNetManager.SendMsg(DATE_TIME_GET, null, (result, msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        DateTime dateTime;
                        try
                        {
                            dateTime = DateTime.Parse(msg);
                        }
                        catch
                        {
                            dateTime = DateTime.Now;
                        }
                        onFinish.Invoke(result, dateTime);
                    }
                    else
                    {
                        Debug.Log(result + "," + msg);
                        onFinish.Invoke(result, DateTime.Now);
                    }
                }
            });
        }

        public static void DeleteCurrentAccount(Action<int> onFinish)
        {
            // The callback is handed directly to SendMsg, so it receives the raw result code.
            DataNetManager.SendMsg(DELETE_ACCOUNT, null, onFinish);
        }

        /// <summary>
        /// Result codes for login calls. The values jump from 2 to 7, so compare against the named
        /// members, not a range.
        /// </summary>
        public enum NetLoginResult
        {
            SUCCESS = 0,
            FAILED = 1,
            TIME_OUT = 2,
            DEVICE_NO_MATCH = 7,//设备ID也不相同
            ACCOUNT_BAN =8,//封禁
        }
    }
}
