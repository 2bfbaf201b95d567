/*
 * Wraps account operations against two kinds of endpoint: /account paths go to the login server at
 * the address held in NetGateDao.serverUrlsModel, and /game paths go through the SendMsg overloads
 * that take no address. Most public methods check their inputs or login state first and report
 * status 1 without sending anything when these are missing. Otherwise they build a MyWWWForm, post
 * it, and pass an integer status, plus parsed JSON where there is any, to the callback. Login and
 * user-list flows take two steps: the login server returns a LoginResponseEntity, and its account
 * name and token are then presented to a game server. Shared state lives in DataNetManager
 * (globalAccount, account, accountType); it is read to choose a branch and written when a bind
 * creates a new global account.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// Static-only class: its own fields are constants, and all mutable state it reads or writes
    /// sits in DataNetManager and NetGateDao.
    /// </summary>
    public class GlobalAccountDao
    {
        /// <summary>
        /// Each /account path that is sent from this class is posted with loginServerAddress as the
        /// explicit target.
        /// </summary>
        private const string LS_CREATE_SYSTEM_ACCOUNT = "/account/createSystem";//创建字符账号
        private const string LS_BIND_SYSTEM_ACCOUNT = "/account/bindSystem";//绑定字符账号
        private const string LS_CREATE_THIRD_ACCOUNT = "/account/createThirdAccount";//创建第三方账号
        private const string LS_BIND_THIRD_ACCOUNT = "/account/bindThird";//绑定第三方账号
        private const string LS_UP_THIRD_DATA = "/account/uploadData"; //更新第三方账号
        private const string LS_CHANGE_PASSWORD = "/account/systemChangePassword";//同步修改账号密码
        private const string LS_LOGIN = "/account/systemLogin";//字符账号登录获取玩家列表

        private const string LS_SET_LOGIN_SERVER = "/account/setLoginServer";//登陆服务器设置最新的更改服务器

        private const string LS_THIRD_PART_LOGIN = "/account/thirdLogin";//第三方账号登录获取玩家列表
        private const string LS_THIRD_LOGIN_OR_CREATE = "/account/thirdLoginOrCreate";//第三方账号登录获取玩家列表，若账号不存在直接创建
        /// <summary>
        /// The path string is sent exactly as written.
        /// </summary>
        private const string LS_THIRD_LOGIN_OR_CREATE_TOKEN = "/account/thirdLoginOrCreateByToken";//第三方账号登录获取玩家列表，若账号不存在直接创建

        private const string LS_GET_BIND_LIST = "/account/getBindList";///获取字符账号和第三方账号信息列表

        private const string FIND_PASSWORD = "/account/findPassword";//找回密码
        private const string DELETETHIRDACCOUNT = "/account/delThirdAccount"; //解绑第三方账号 


        private const string DELALLACCOUNT = "/account/delAllBind";

        private const string LS_SWITCH_SERVER = "/account/switchServer";//切换服务器


        //迁移账号
        private const string ACCOUNTMIGRATE = "/account/accountMigrate";
        private const string QUERYACCOUNTMIGRATE = "/account/queryAccountMigrate";
        private const string CHANGESTEAMBINDING = "/account/changeSteamBinding";//将steam绑定账号切换到当前修改的账号上
        
        /// <summary>
        /// The /game paths are sent without an explicit address, except GS_GET_USER_LIST, which
        /// goes to the address of a server looked up by name.
        /// </summary>
        private const string GS_BIND_ACCOUNT = "/game/login/bindAccount";//游戏服务器绑定账号
        private const string GS_GLOBAL_LOGIN = "/game/login/globalAccountLogin";//游戏服务器登录（使用全局账号）
        private const string GS_GET_USER_LIST = "/game/login/globalAccountGetUserList";//获取用户列表（使用全局账号）

        private const string GS_GET_ACCOUNTBINDCODE = "/game/login/generateAccountBindCode";//获取账号绑定码

        private const string GS_GETACCOUNTCODENUM = "/game/login/getTodayBindCodeRemainingGenTimes";//获取账号绑定码剩余生成次数

        private const string GS_SWITCH_SERVER = "/game/gameUser/switchServer";//游戏服务器玩家角色切换服务器

        /// <summary>
        /// A getter rather than a cached copy, so each request reads whatever login server address
        /// serverUrlsModel holds at that moment.
        /// </summary>
        private static string loginServerAddress
        {
            get { return NetGateDao.serverUrlsModel.loginServerAddress; }
        }
        
        //******获取最优服务器、切换服务器

        /// <summary>
        /// 切换为最优服务器（状态：0=成功， 1=参数错误， 3=网络连接出错， 10=服务器返回错误,传入的服务器不存在， 11=新区）
        /// </summary>
        /// <param name="onFinish"></param>
        public static void SwitchToBestServer(Action<int> onFinish)
        {
            // Only system (character) accounts may switch; any other account type gets status 1
            // and no request is made.
            if (DataNetManager.accountType != AccountType.System)
            {
                onFinish?.Invoke(1);
                return;
            }
            // The best-server lookup reports a status and a candidate server; a non-zero status is
            // forwarded unchanged and no switch happens.
            NetGateDao.GetBestServer((result, server) =>
            {
                if (result == 0)
                {
                    // Compares the best server held by serverUrlsModel with the one just returned;
                    // equal names give status 20 and no request, e.g. both named "A" gives 20,
                    // while "A" versus "B" switches to "B".
                    if (NetGateDao.serverUrlsModel.GetBestServer().serverName.Equals(server.serverName))
                    {
                        onFinish?.Invoke(20);
                    }
                    else
                    {
                        // SwitchToServer repeats the account-type check, and its final status
                        // reaches the same callback.
                        SwitchToServer(server.serverName, onFinish);
                    }
                }
                else
                {
                    onFinish?.Invoke(result);
                }
            });
        }
        
        ///<summary>
        /// 切换服务器（状态：0=成功， 1=参数错误， 3=网络连接出错， 10=服务器返回错误,传入的服务器不存在， 11=新区）
        /// </summary>
        /// <param name="toServer">将要切换到的服务器</param>
        /// <param name="onFinish"></param>
        public static void SwitchToServer(string toServer, Action<int> onFinish)
        {
            if (DataNetManager.accountType != AccountType.System)
            {
                onFinish?.Invoke(1);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("toServer", toServer);
            // Only a status comes back from this call; no response body is used.
            DataNetManager.SendMsg(GS_SWITCH_SERVER, form, (result)=>{
                if (result == 0)
                {
                    //因为切换服务器时，服务器把用户踢下线，客户端必须退出当前账号
                    LoginNetDao.AccountLogOut(null);
                    // The logout just above is given a null callback, so the caller is told only
                    // the switch status and never the logout outcome.
                    onFinish?.Invoke(result);
                }
                else
                {
                    onFinish?.Invoke(result);
                }
            });
        }
        
        
        /******** 账号连接
         */
        /// <summary>
        /// 是否新账号，true：为新账号，一般需要绑定第三方账号
        /// </summary>
        /// <returns></returns>
        public static bool IsNewAccount()
        {
            // Null and empty both count as new here, while BindToSystemAccount and
            // BindToThirdAccount test only for null, so an empty string counts as new here yet
            // still takes their global-account branch.
            return string.IsNullOrEmpty(DataNetManager.globalAccount);
        }

        /// <summary>
        /// 解绑所有账号，包括随机账号和账号池账号 （状态：0=成功， 1=参数错误， 3=网络连接出错， 10=服务器返回错误）
        /// </summary>
        /// <param name="onFinish"></param>
        public static void DelAllBindAccount(Action<int> onFinish)
        {
            // A global account is required; with none, status 1 is reported and nothing is sent.
            if (string.IsNullOrEmpty(DataNetManager.globalAccount))
            {
                onFinish?.Invoke(1);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("account", DataNetManager.globalAccount);
            // Only the status reaches the caller; the response text is not read.
            DataNetManager.SendMsg(loginServerAddress, DELALLACCOUNT, form, (result, msg) =>
            {
                if (onFinish != null)
                {
                    //失败或者成功判断
                    if (result == 0)
                    {
                        onFinish(result);
                    }
                    else
                    {
                        onFinish(result);
                    }
                }
            });
        }

        /// <summary>
        /// 用于绑定账号界面获取绑定列表信息，获取当前账号绑定的账号信息列表（状态：0=成功， 1=参数错误， 3=网络连接出错， 10=服务器返回错误）
        /// </summary>
        /// <param name="onFinish"></param>
        public static void GetBindAccountList(Action<int, List<BindAccountInfoEntity>> onFinish)
        {
            // With no global account the callback gets status 1 and a null list.
            if (string.IsNullOrEmpty(DataNetManager.globalAccount))
            {
                onFinish?.Invoke(1, null);
                return;
            }
            MyWWWForm bindForm = new MyWWWForm();
            bindForm.AddField("account", DataNetManager.globalAccount);
            DataNetManager.SendMsg(loginServerAddress, LS_GET_BIND_LIST, bindForm, (result, msg) =>
            {
                if (onFinish != null)
                {
                    if (result==0)
                    {
                        // The reply is a JSON object whose list field holds the array, because
                        // JsonUtility cannot parse a bare top-level array.
                        JsonListHelpEntity<BindAccountInfoEntity> loginEntity = JsonUtility.FromJson<JsonListHelpEntity<BindAccountInfoEntity>>(msg);
                        onFinish(result, loginEntity.list);
                    }
                    else
                    {
                        // Failures give a null list, not an empty one, so callers must test for
                        // null.
                        onFinish(result, null);
                    }
                }
            });
        }
        
        /// <summary>
        /// 通过第三方账号得到账号服务器上的用户列表  返回3=系统错误
        /// </summary>
        /// <param name="thirdAccount"></param>
        /// <param name="platform"></param>
        /// <param name="onFinish"></param>
        public static void GetThirdAccountUserList(string thirdAccount, string platform, Action<int, AccountUsersEntity> onFinish)
        {
            // Both the account name and the platform are required; either one null or empty gives
            // status 1.
            if (string.IsNullOrEmpty(thirdAccount) || string.IsNullOrEmpty(platform))
            {
                onFinish?.Invoke(1, null);
                return;
            }
            MyWWWForm form = new MyWWWForm(); 
            form.AddField("accountName", thirdAccount);
            form.AddField("platform" ,platform);
            // Step one: the login server looks up the third-party account by name and platform
            // only and returns its account name, token and last server.
            DataNetManager.SendMsg(loginServerAddress, LS_THIRD_PART_LOGIN, form, (result, msg) =>
            {
                if (result == 0)
                {
                    LoginResponseEntity loginEntity = JsonUtility.FromJson<LoginResponseEntity>(msg);
                    // Step two: the token is presented to the game server named by lastServer, and
                    // that server's status becomes the final result.
                    GetUsersListAtGameServer(loginEntity.lastServer, loginEntity.accountName, loginEntity.token, onFinish);
                }
                else
                {
                    onFinish?.Invoke(result, null);
                }
            });
        }

        /// <summary>
        /// 通过系统化账号得到账号服务器上的用户列表
        /// </summary>
        /// <param name="systemAccount"></param>
        /// <param name="password"></param>
        /// <param name="onFinish"></param>
        public static void GetSystemAccountUserList(string systemAccount, string password, Action<int, AccountUsersEntity> onFinish)
        {
            if (string.IsNullOrEmpty(systemAccount) || string.IsNullOrEmpty(password))
            {
                onFinish?.Invoke(1, null);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("accountName", systemAccount);
            form.AddField("password", password);
            // Same two-step flow as GetThirdAccountUserList, but authenticated by password; a
            // login-server failure ends the flow before any game server is contacted.
            DataNetManager.SendMsg(loginServerAddress, LS_LOGIN, form, (result, msg) =>
            {
                if (result == 0)
                {
                    LoginResponseEntity loginEntity = JsonUtility.FromJson<LoginResponseEntity>(msg);
                    GetUsersListAtGameServer(loginEntity.lastServer, loginEntity.accountName, loginEntity.token, onFinish);
                }
                else
                {
                    onFinish?.Invoke(result, null);
                }
            });
        }

        /// <summary>
        /// 获取账号服务器上的用户列表
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="accountName"></param>
        /// <param name="token"></param>
        /// <param name="onFinish"></param>
        private static void GetUsersListAtGameServer(string serverName, string accountName, string token, Action<int, AccountUsersEntity> onFinish)
        {
            // The server is resolved by name through serverUrlsModel; a name it does not know
            // gives status 1 and no request.
            ServerEntity serverEntity = NetGateDao.serverUrlsModel.GetServerByName(serverName);
            if (serverEntity == null)
            {
                Debug.Log("对应的服务器为空");
                onFinish?.Invoke(1, null);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("account", accountName);
            form.AddField("token", token);
            // Posted to that server's own address, not through the address-less overload, so the
            // list comes from the named server.
            DataNetManager.SendMsg(serverEntity.address, GS_GET_USER_LIST, form, (result, msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        // On status 0 the reply is parsed straight into AccountUsersEntity; on
                        // other statuses the caller gets null.
                        AccountUsersEntity userList =  JsonUtility.FromJson<AccountUsersEntity>(msg);
                        onFinish(result, userList);
                    }
                    else
                    {
                        onFinish(result, null);
                    }
                }
            });
        }

        /// <summary>
        /// 获取账号绑定码
        /// </summary>
        /// <param name="onFinish"></param>
        public static void GetAccountCode(Action<int, string> onFinish)
        {
            // Posts with a null form; the request carries no fields from this method.
            DataNetManager.SendMsg(GS_GET_ACCOUNTBINDCODE, null, (result, msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        AccountCodeEntity entity = null;
                        // A parse failure is swallowed, so the caller can get status 0 together
                        // with a null code and must check the string as well as the status.
                        try
                        {
                            entity = JsonUtility.FromJson<AccountCodeEntity>(msg);
                        }
                        catch (Exception e)
                        {
                            entity = null;
                        }
                        onFinish(result, entity?.accountBindCode);
                    }
                    else
                    {
                        // Non-zero statuses are logged with the raw message before the null code
                        // is reported.
                        Debug.Log(result + "," + msg);
                        onFinish(result, null);
                    }
                }
            });
        }

        /// <summary>
        /// 获取账号绑定码剩余生成次数
        /// </summary>
        /// <param name="onFinish"></param>
        public static void GetAccountCodeNum(Action<int, int> onFinish)
        {
            DataNetManager.SendMsg(GS_GETACCOUNTCODENUM, null, (result, msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        AccountCodeTimesEntity entity = null;
                        try
                        {
                            entity = JsonUtility.FromJson<AccountCodeTimesEntity>(msg);
                        }
                        catch (Exception e)
                        {
                            entity = null;
                        }
                        // When parsing fails the count falls back to 0 while the status stays 0; a
                        // failed request also reports 0.
                        onFinish(result, entity != null ? entity.remainingTimes : 0);
                    }
                    else
                    {
                        Debug.Log(result + "," + msg);
                        onFinish(result, 0);
                    }
                }
            });
        }
        
        /// <summary>
        ///  将steam绑定账号切换到当前修改的账号上 
        /// </summary>
        /// <param name="accountBindCode"></param>
        /// <param name="steamAccountName"></param>
        /// <param name="onFinish"></param>
        public static void UseAccountCodeBindSteam(string accountBindCode,string steamAccountName,Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("accountBindCode", accountBindCode);
            form.AddField("steamAccountName", steamAccountName);
            // The bind code and Steam account name are posted as given, and the login server's
            // status goes straight to onFinish.
            DataNetManager.SendMsg(loginServerAddress, CHANGESTEAMBINDING, form, onFinish);
        }

        /// <summary>
        /// 绑定到系统账号 （状态：0=成功， 1=参数错误， 2=账号或密码错误， 3=网络连接出错， 10=服务器返回错误）
        /// </summary>
        /// <param name="systemAccount"></param>
        /// <param name="password"></param>
        /// <param name="onFinish"></param>
        public static void BindToSystemAccount(string systemAccount, string password, Action<int> onFinish)
        {
            // Both fields must be non-empty, or status 1 is reported before any login-state check.
            if (string.IsNullOrEmpty(systemAccount) || string.IsNullOrEmpty(password))
            {
                onFinish?.Invoke(1);
                return;
            }
            // Order matters: an existing global account wins and the system account is attached to
            // it. Only without one is the local game account used to create a new global account.
            // Having neither is reported as status 3.
            if (DataNetManager.globalAccount != null)
            {
                DoBindSystemAccountToGlobal(systemAccount, password, onFinish);
            }
            else if (DataNetManager.account != null)
            {
                DoBindSystemAccountToLocal(systemAccount, password, onFinish);
            }
            else
            {
                onFinish?.Invoke(3);
                Debug.LogError("当前未登录");
            }
        }

        /// <summary>
        /// 把一个系统账号绑定到一个已存在的全球账户上（状态：0=成功， 1=参数错误， 3=网络连接出错， 10=服务器返回错误）
        /// </summary>
        /// <param name="systemAccount"></param>
        /// <param name="password"></param>
        /// <param name="onFinish"></param>
        private static void DoBindSystemAccountToGlobal(string systemAccount, string password, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("systemAccount", systemAccount);
            form.AddField("password", password);
            // The global account tells the login server which existing account the system login is
            // attached to.
            form.AddField("account", DataNetManager.globalAccount);
            DataNetManager.SendMsg(loginServerAddress, LS_BIND_SYSTEM_ACCOUNT, form, onFinish);
        }

        /// <summary>
        /// 创建一个系统账户，并绑定到当前账号（状态：0=成功， 1=参数错误， 2=账号或密码错误， 3=网络连接出错， 10=服务器返回错误）
        /// </summary>
        /// <param name="systemAccount"></param>
        /// <param name="password"></param>
        /// <param name="onFinish"></param>
        private static void DoBindSystemAccountToLocal(string systemAccount, string password, Action<int> onFinish)
        {
            // The best server's name is recorded as bindServer for the new account; if there is no
            // best server, status 1 is reported and nothing is sent.
            ServerEntity serverEntity = NetGateDao.serverUrlsModel.GetBestServer();
            if (serverEntity == null)
            {
                Debug.LogError("无服务器");
                onFinish?.Invoke(1);
                return;
            }

            MyWWWForm form = new MyWWWForm();
            form.AddField("accountName", systemAccount);
            form.AddField("password", password);
            form.AddField("bindServer", serverEntity.serverName);
            // bindAccount ties the new system account to the game account that is currently logged
            // in.
            form.AddField("bindAccount", DataNetManager.account);
            DataNetManager.SendMsg(loginServerAddress, LS_CREATE_SYSTEM_ACCOUNT, form, (result, msg) =>
            {
                if (result == 0)
                {
                    // On success the response body itself is the new global account id. It is
                    // stored before the game-server bind, so later calls already see it even if
                    // that bind fails.
                    string globalAccount = msg;
                    DataNetManager.globalAccount = globalAccount;
                    // Chains into the game-server bind, whose status becomes the final result of
                    // the whole call.
                    DoBindAtGameServer(globalAccount, onFinish);
                }
                else
                {
                    onFinish?.Invoke(result);
                }
            });
        }

        /// <summary>
        /// 游戏服务器绑定全球账户 （状态：0=成功， 1=参数错误， 2=该角色已绑定， 3=网络连接出错， 10=服务器返回错误）
        /// </summary>
        /// <param name="globalAccount"></param>
        /// <param name="onFinish"></param>
        private static void DoBindAtGameServer(string globalAccount, Action<int> onFinish)
        {
            //通知游戏绑定
            MyWWWForm form = new MyWWWForm();
            // Both the global id and the local game account are posted so the game server can link
            // the two.
            form.AddField("globalAccount", globalAccount);
            form.AddField("account", DataNetManager.account);
            DataNetManager.SendMsg(GS_BIND_ACCOUNT, form, onFinish);
        }
        
        
        /// <summary>
        /// 上传第三方数据
        /// </summary>
        /// <param name="thirdAccount"></param>
        /// <param name="agentData"></param>
        /// <param name="platform"></param>
        /// <param name="onFinish"></param>
        public static void upLoadThirdData(string thirdAccount, string agentData, string platform,Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("thirdAccount", thirdAccount);
            form.AddField("platform", platform);
            form.AddField("agentData", agentData);
            // Here code is the status and result is the response text, the reverse of how the
            // other callbacks in this class name their parameters.
            DataNetManager.SendMsg(loginServerAddress, LS_UP_THIRD_DATA, form, (code, result) =>
            {
                if (code ==0)
                {
                    Debug.Log("更新第三方数据成功");
                }
                else
                {
                    Debug.Log("更新第三方数据失败" + result);
                }
                // The status is forwarded after logging, whether the upload succeeded or failed.
                onFinish?.Invoke(code);
            });
        }

        /// <summary>
        /// 绑定到第三方账号 （状态：0=成功， 1=参数错误， 2=该账号已绑定， 3=网络连接出错， 10=服务器返回错误）
        /// </summary>
        /// <param name="account"></param>
        /// <param name="platform"></param>
        /// <param name="onFinish"></param>
        public static void BindToThirdAccount(string account, string platform, Action<int> onFinish)
        {
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(platform))
            {
                onFinish?.Invoke(1);
                return;
            }
            // Same branch order as BindToSystemAccount: global account first, then local account,
            // otherwise status 3.
            if (DataNetManager.globalAccount != null)
            {
                DoBindThirdAccountToGlobal(account, platform, onFinish);
            }
            else if (DataNetManager.account != null)
            {
                DoBindThirdAccountToLocal(account, platform, onFinish);
            }
            else
            {
                onFinish?.Invoke(3);
                Debug.LogError("当前未登录");
            }
        }

        /// <summary>
        /// 把一个第三方绑定到一个已存在的全球账户上 （状态：0=成功， 1=参数错误， 2=该账号已绑定， 3=网络连接出错， 10=服务器返回错误）
        /// </summary>
        /// <param name="thirdAccount"></param>
        /// <param name="platform"></param>
        /// <param name="onFinish"></param>
        private static void DoBindThirdAccountToGlobal(string thirdAccount, string platform, Action<int> onFinish)
        {
            ServerEntity serverEntity = NetGateDao.serverUrlsModel.GetBestServer();
            if (serverEntity == null)
            {
                Debug.LogError("无服务器");
                onFinish?.Invoke(1);
                return;
            }

            MyWWWForm form = new MyWWWForm();
            form.AddField("thirdAccount", thirdAccount);
            form.AddField("platform", platform);
            form.AddField("account", DataNetManager.globalAccount);
            // The third-party identity is attached to the existing global account posted as
            // "account".
            DataNetManager.SendMsg(loginServerAddress, LS_BIND_THIRD_ACCOUNT, form, onFinish);
        }

        /// <summary>
        /// 创建一个第三方账户，并绑定到当前账号（状态：0=成功， 1=参数错误，2=该账号已绑定， 3=网络连接出错， 10=服务器返回错误）
        /// </summary>
        /// <param name="thirdAccount"></param>
        /// <param name="platform"></param>
        /// <param name="onFinish"></param>
        private static void DoBindThirdAccountToLocal(string thirdAccount, string platform, Action<int> onFinish)
        {
            // The best server's name becomes bindServer for the newly created account; with no
            // best server, status 1 is reported.
            ServerEntity serverEntity = NetGateDao.serverUrlsModel.GetBestServer();
            if (serverEntity == null)
            {
                Debug.LogError("无服务器");
                onFinish?.Invoke(1);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("accountName", thirdAccount);
            form.AddField("platform", platform);
            form.AddField("bindServer", serverEntity.serverName);
            form.AddField("bindAccount", DataNetManager.account);
            DataNetManager.SendMsg(loginServerAddress, LS_CREATE_THIRD_ACCOUNT, form, (result, msg) =>
            {
                if (result == 0)
                {
                    // As in the system-account case, the response body is the new global id and is
                    // stored before the game-server bind runs.
                    string globalAccount = msg;
                    DataNetManager.globalAccount = globalAccount;
                    DoBindAtGameServer(globalAccount, onFinish);
                }
                else
                {
                    onFinish?.Invoke(result);
                }
            });
        }


        /// <summary>
        /// 系统账号登录
        /// </summary>
        /// <param name="systemAccount"></param>
        /// <param name="password"></param>
        /// <param name="onFinish"></param>
        public static void SystemAccountLogin(string systemAccount, string password, string version, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("accountName", systemAccount);
            form.AddField("password", password);
            // Step one authenticates at the login server; step two, inside the callback, logs in
            // at the game server with the returned token.
            DataNetManager.SendMsg(loginServerAddress, LS_LOGIN, form, (result, msg) =>
            {
                if (result == 0) //账号和密码验证正确
                {
                    LoginResponseEntity loginEntity = JsonUtility.FromJson<LoginResponseEntity>(msg);
                    // NetGateDao.SetNowServer runs before LoginAtGameServer sends its request; a
                    // null lastServer leaves the current server unchanged.
                    if (loginEntity.lastServer != null)
                    {
                        //返回最后一个服务器，设置为当前服务器
                        NetGateDao.SetNowServer(loginEntity.lastServer);
                    }
                    LoginAtGameServer(loginEntity.accountName, loginEntity.token, version, (result2, msg2) =>
                    {
                        if (result2 == 0) //在游戏服务器登陆成功
                        {
                            // Session state is recorded only after both steps succeed;
                            // OnSuccessLogin receives the game server's raw reply, the entered
                            // credentials, the global account name and the System type.
                            DataNetManager.OnSuccessLogin(msg2, systemAccount, password, loginEntity.accountName, AccountType.System, version);
                        }
                        // Once step one has passed, the caller sees the game-server status rather
                        // than the login-server one.
                        onFinish?.Invoke(result2);
                    });
                }
                else
                {
                    onFinish?.Invoke(result);
                }
            });
        }

        /// <summary>
        /// 第三方账号登录
        /// </summary>
        /// <param name="thirdAccount"></param>
        /// <param name="platform"></param>
        /// <param name="onFinish"></param>
        public static void ThirdPartAccountLogin(string thirdAccount, string platform, string version, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("accountName", thirdAccount);
            form.AddField("platform", platform);
            // The third-party account is identified by name and platform only; no password is
            // sent.
            DataNetManager.SendMsg(loginServerAddress, LS_THIRD_PART_LOGIN, form, (result, msg) =>
            {
                if (result == 0) //账号和密码验证正确
                {
                    LoginResponseEntity loginEntity = JsonUtility.FromJson<LoginResponseEntity>(msg);
                    if (loginEntity.lastServer != null)
                    {
                        //返回最后一个服务器，设置为当前服务器
                        NetGateDao.SetNowServer(loginEntity.lastServer);
                    }
                    LoginAtGameServer(loginEntity.accountName, loginEntity.token, version, (result2, msg2) =>
                    {
                        if (result2 == 0) //在游戏服务器登陆成功
                        {
                            // No password is kept for third-party logins: null is passed and the
                            // type is Third.
                            DataNetManager.OnSuccessLogin(msg2, thirdAccount, null, loginEntity.accountName, AccountType.Third, version);
                        }
                        onFinish?.Invoke(result2);
                    });
                }
                else
                {
                    onFinish?.Invoke(result);
                }
            });
        }

        /// <summary>
        /// 游戏服务器登录
        /// </summary>
        /// <param name="account"></param>
        /// <param name="token"></param>
        /// <param name="version"></param>
        /// <param name="onFinish"></param>
        private static void LoginAtGameServer(string account, string token, string version, Action<int, string> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("account", account);
            form.AddField("token", token);
            // Besides the token, the form carries the device id, the client version,
            // DataNetManager's sgCode and crcCode, and Unity's runtime platform enum name, such as
            // "WindowsPlayer".
            string deviceId = DataNetManager.GetDeviceId();
            form.AddField("deviceId", deviceId);
            form.AddField("version", version);
            form.AddField("sgCode", DataNetManager.sgCode);
            form.AddField("crcCode", DataNetManager.crcCode);
            form.AddField("rtPlatform", Application.platform.ToString());
            // The callback receives the raw response text, which the login flows pass on to
            // OnSuccessLogin.
            DataNetManager.SendMsg(GS_GLOBAL_LOGIN, form, onFinish);
        }

        ///<summary>
        /// 设置使用全局账号登陆时的登陆服务器
        /// </summary>
        /// <param name="serverName">服务器名字</param>
        /// <param name="onFinish">完成回调</param>
        public static void SetNowLoginServer(string serverName, Action<int> onFinish)
        {
            // Only a non-null global account can set the login server; otherwise status 1 is
            // reported and nothing is sent.
            if (DataNetManager.globalAccount == null)
            {
                Debug.LogError("当前未使用全局账号登录");
                onFinish?.Invoke(1);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("accountName", DataNetManager.globalAccount);
            form.AddField("serverName", serverName);
            DataNetManager.SendMsg(loginServerAddress, LS_SET_LOGIN_SERVER, form, onFinish);
        }

        /// <summary>
        /// 同步修改字符账号密码
        /// </summary>
        /// <param name="account"></param>
        /// <param name="oldPassword"></param>
        /// <param name="newPassword"></param>
        /// <param name="onFinish"></param>
        public static void ChangeSystemPassword(string account, string oldPassword, string newPassword, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("account", account);
            form.AddField("oldPassword", oldPassword);
            form.AddField("newPassword", newPassword);
            // The account and both passwords are posted as given, and only the status is returned.
            DataNetManager.SendMsg(loginServerAddress, LS_CHANGE_PASSWORD, form, onFinish);

        }

        public static void FindPassword(string account,SystemLanguage language , Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("accountName", account);
            // The language goes as the SystemLanguage enum name; for example,
            // SystemLanguage.English is sent as "English".
            form.AddField("language", language.ToString());
            DataNetManager.SendMsg(loginServerAddress, FIND_PASSWORD, form, onFinish);
        }


        //解绑第三方账号
        public static void DeleteThirdAccount(string accountName, string platform,Action<int>onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("accountName", accountName);
            form.AddField("platform", platform);
            // Only the status is used; on failure it is logged and then forwarded unchanged.
            DataNetManager.SendMsg(loginServerAddress, DELETETHIRDACCOUNT, form, (code) =>
            {
                if (code == 0)
                {
                    onFinish?.Invoke(code);
                }
                else
                {
                    Debug.Log("解绑失败"); 
                    onFinish?.Invoke(code); 
                }
            });
        }


        /// <summary>
        /// 第三方账号登录获取玩家列表，若账号不存在直接创建
        /// </summary>
        /// <param name="thirdAccount"></param>
        /// <param name="platform"></param>
        /// <param name="version"></param>
        /// <param name="onFinish"></param>
        public static void ThirdLoginOrCreate(string thirdAccount, string platform, string version, Action<int> onFinish)
        {
            // Unlike ThirdPartAccountLogin, this needs the best server before sending, because its
            // name goes as bindServer for the case where the account is created.
            ServerEntity serverEntity = NetGateDao.serverUrlsModel.GetBestServer();
            if (serverEntity == null)
            {
                Debug.LogError("无服务器");
                onFinish?.Invoke(1);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("accountName", thirdAccount);
            form.AddField("platform", platform);
            form.AddField("bindServer", serverEntity.serverName);
            // After the request, the flow matches ThirdPartAccountLogin: set the last server, log
            // in at the game server, then record the session on success.
            DataNetManager.SendMsg(loginServerAddress, LS_THIRD_LOGIN_OR_CREATE, form, (result, msg) =>
            {
                if (result == 0) //账号和密码验证正确
                {
                    LoginResponseEntity loginEntity = JsonUtility.FromJson<LoginResponseEntity>(msg);
                    if (loginEntity.lastServer != null)
                    {
                        //返回最后一个服务器，设置为当前服务器
                        NetGateDao.SetNowServer(loginEntity.lastServer);
                    }
                    LoginAtGameServer(loginEntity.accountName, loginEntity.token, version, (result2, msg2) =>
                    {
                        if (result2 == 0) //在游戏服务器登陆成功
                        {
                            DataNetManager.OnSuccessLogin(msg2, thirdAccount, null, loginEntity.accountName, AccountType.Third, version);
                        }
                        onFinish?.Invoke(result2);
                    });
                }
                else
                {
                    onFinish?.Invoke(result);
                }
            });
        }


        /// 第三方账户token登录，若账号不存在直接创建
        public static void ThirdLoginTokenOrCreate(string token, string thirdAccount, string platform, string version, Action<int> onFinish)
        {
            // Same flow as ThirdLoginOrCreate, but a token is sent too and the account field is
            // named thirdAccount instead of accountName.
            ServerEntity serverEntity = NetGateDao.serverUrlsModel.GetBestServer();
            if (serverEntity == null)
            {
                Debug.LogError("无服务器");
                onFinish?.Invoke(1);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("token", token);
            form.AddField("thirdAccount", thirdAccount);
            form.AddField("platform", platform);
            form.AddField("bindServer", serverEntity.serverName);
            DataNetManager.SendMsg(loginServerAddress, LS_THIRD_LOGIN_OR_CREATE_TOKEN, form, (result, msg) =>
            {
                if (result == 0) //账号和密码验证正确
                {
                    LoginResponseEntity loginEntity = JsonUtility.FromJson<LoginResponseEntity>(msg);
                    if (loginEntity.lastServer != null)
                    {
                        //返回最后一个服务器，设置为当前服务器
                        NetGateDao.SetNowServer(loginEntity.lastServer);
                    }
                    LoginAtGameServer(loginEntity.accountName, loginEntity.token, version, (result2, msg2) =>
                    {
                        if (result2 == 0) //在游戏服务器登陆成功
                        {
                            // The third-party account name, not the token, is stored as the login
                            // name.
                            DataNetManager.OnSuccessLogin(msg2, thirdAccount, null, loginEntity.accountName, AccountType.Third, version);
                        }
                        onFinish?.Invoke(result2);
                    });
                }
                else
                {
                    onFinish?.Invoke(result);
                }
            });
        }



        /// <summary>
        /// 迁移账号
        /// </summary>
        public static void AccountMigrate(string token, string email, string password, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("token", token);
            form.AddField("accountName", DataNetManager.globalAccount);
            // The account is identified by the current global account together with
            // DataNetManager.accountPKey; the email and password are posted as given.
            form.AddField("key", DataNetManager.accountPKey);
            form.AddField("email", email);
            form.AddField("passwd", password);
            DataNetManager.SendMsg(loginServerAddress, ACCOUNTMIGRATE, form, (result) =>
            {
                // onFinish is invoked without a null check, so callers must pass a callback.
                onFinish(result);
            });
        }
        /// <summary>
        /// 查询迁移账号申请是否在审核
        /// </summary>
        public static void queryAccountMigrate(Action<int, AccountTransferEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("accountName", DataNetManager.globalAccount);
            DataNetManager.SendMsg(loginServerAddress, QUERYACCOUNTMIGRATE, form, (result, msg) =>
            {
                // The entity stays null for any non-zero status and is parsed only on 0; onFinish
                // must be non-null here as well.
                AccountTransferEntity accountEntity = null;
                if (result == 0)
                {
                    accountEntity = JsonUtility.FromJson<AccountTransferEntity>(msg);
                }
                onFinish(result, accountEntity);
            });
        }



    }
}
