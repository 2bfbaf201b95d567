/*
 * Wraps the game's asynchronous DataNet server calls in static helpers that report back through
 * success and failure callbacks. The calls cover gate maintenance and server choice, login and
 * logout, save slots, item comments, redemption codes, arena data, bound accounts, season data,
 * global rankings, purchase checks and log sending. Many wrappers first pass the integer result
 * code to sendGaServerCallBack, which builds an analytics key from the code and the calling
 * method's name. They then branch on NetGateErrorCode.Success. Static fields cache the save-slot
 * list, slot user names, item comments, the last season JSON stored and gate status flags. The
 * stored account pair lives in PlayerPrefs. At start-up, CheckServerMaintain ends in CheckServers,
 * whose best-server address comes before login; login compares the local account id before and
 * after it signs in.
 */
using System;
using UnityEngine;
using CommonCode;
using System.Collections.Generic;
using DataNet;

namespace JalmeDex
{

    /// <summary>
    /// 对DataNetManager的辅助封装
    /// Function ex
    /// </summary>
    public static class Ex_DataNetOp
    {
        /// <summary>
        /// 存档个数
        /// </summary>
        public const int _saveInfoNum = 10;
        /// <summary>
        /// Last role entity received by getServerRoleInfoByOrder; cleanLocalSaveInfoList resets it
        /// to null along with the slot cache.
        /// </summary>
        public static UserInfoEntity _userInfoEntity = null;

        /// <summary>
        /// PlayerPrefs key names used by _rwSystemAccount for its first and second stored elements;
        /// the getter treats an empty value under the first key as "no stored account".
        /// </summary>
        private const string _userSystemAccountID = "_userSystemAccountID";
        private const string _userSystemAccountPsw = "_userSystemAccountPsw";

        #region 基础方法

        /// <summary>
        /// 检测服务器是否在维护
        /// </summary>
        /// <param name="onOk"></param>
        /// <param name="onMaintain"> </param>
        /// <param name="onError"></param>
        public static void CheckServerMaintain(Action<string> onOk, Action<long> onMaintain, Action<int> onError)
        {
            // Every decision happens inside the response callback, so the maintenance request is
            // sent even in offline mode and nothing is reported until the gate answers.
            NetGateDao.GetAllMaintainMsgs((result, maitanMsg) => {
                
                // In offline mode the maintenance result is ignored and a server list is still
                // requested, but its failure path is mapped to onOk("offlineMode"). The caller
                // therefore gets onOk either way: a server address on success, otherwise the
                // literal "offlineMode".
                if(Vals.Inst._offlineMode)
                {//游戏性能分析用-离线模式
                    CheckServers(onOk, (i)=> onOk?.Invoke("offlineMode"));
                    return;
                }

                Debug.Log("获取维护信息:" + result);
                // Reported before the success check, so failed maintenance requests also reach
                // analytics.
                sendGaServerCallBack(result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    // A null entity, a null list or an empty list all mean nothing is under
                    // maintenance, so control goes straight on to fetching the recommended server.
                    if (maitanMsg == null || maitanMsg.list == null || maitanMsg.list.Count <= 0)
                    {
                        //没有维护
                        Debug.Log("未在维护");
                        CheckServers(onOk, onError);
                    }
                    else
                    {
                        //维护中
                        MaintainMsgEntity allServerMintenance = maitanMsg.list.Find((MaintainMsgEntity val) => { return val.serverName == "all"; });
                        // An entry named "all" with positive leftSeconds blocks every server: its
                        // remaining seconds go to onMaintain and no server list is requested. An
                        // "all" entry with zero or negative seconds is ignored and per-server
                        // entries are checked instead.
                        if (allServerMintenance != null && allServerMintenance.leftSeconds > 0)
                        {
                            Debug.Log("全部服务器维护中：" + maitanMsg.list[0].beginTime + "-" + maitanMsg.list[0].endTime);
                            onMaintain?.Invoke(allServerMintenance.leftSeconds);
                        }
                        else
                        {
                            // Per-server entries are matched against the name read by
                            // getServerName from PlayerPrefs; "unknown" is that getter's default
                            // when nothing has been stored yet.
                            string curSeverName = getServerName();
                            if (CommonCode.Ex.isNotNull(curSeverName) && curSeverName != "unknown")
                            {
                                bool isMaintain = false;
                                // Every entry whose name matches and still has time left calls
                                // onMaintain, so onMaintain can fire more than once; CheckServers
                                // runs only when no entry matched.
                                foreach (var p in maitanMsg.list)
                                {
                                    if (p.serverName == curSeverName && p.leftSeconds > 0)
                                    {
                                        isMaintain = true;
                                        Debug.Log("服务器维护中：" + p.beginTime + "-" + p.endTime);
                                        onMaintain?.Invoke(p.leftSeconds);
                                    }
                                }
                                if (!isMaintain)
                                {
                                    Debug.Log("未在维护");
                                    CheckServers(onOk, onError);
                                }
                            }
                            else
                            {
                                // With no stored name, the server list is fetched first and the
                                // stored name is read again inside its callback. The same
                                // per-server match then decides between onMaintain and onOk. When
                                // the name is still missing or "unknown", the address goes to onOk
                                // without any match.
                                CheckServers(val => {
                                    curSeverName = getServerName();
                                    if (CommonCode.Ex.isNotNull(curSeverName) && curSeverName != "unknown")
                                    {
                                        bool isMaintain = false;
                                        foreach (var p in maitanMsg.list)
                                        {
                                            if (p.serverName == curSeverName && p.leftSeconds > 0)
                                            {
                                                isMaintain = true;
                                                Debug.Log("服务器维护中：" + p.beginTime + "-" + p.endTime);
                                                onMaintain?.Invoke(p.leftSeconds);
                                            }
                                        }
                                        if (!isMaintain)
                                        {
                                            Debug.Log("未在维护");
                                            onOk?.Invoke(val);
                                        }
                                    }
                                    else
                                    {
                                        Debug.Log("未在维护");
                                        onOk?.Invoke(val);
                                    }
                                }, onError);
                            }
                        }
                    }
                }
                else
                {
                    // A failed maintenance request goes to onError with the raw result code, and
                    // no server list is requested.
                    onError?.Invoke(result);
                }
            });
        }

        /// <summary>
        /// Queries the single backup maintenance message instead of the full list. A null entity or
        /// leftSeconds of zero or less counts as no maintenance, and onOk receives the literal
        /// "ok", not a server address. This path does not report to analytics.
        /// </summary>
        public static void checkGateMaintainMsg(Action<string> onOk, Action<long> onMaintain, Action<int> onError)
        {
            NetGateDao.GetBackUpMaintainMsg((result, msgEntity) => {
                if (result == (int)NetGateErrorCode.Success)
                {
                    if (msgEntity == null || msgEntity.leftSeconds <= 0)
                    {
                        //没有维护
                        onOk?.Invoke("ok");
                    }
                    else
                    {
                        //维护中
                        onMaintain?.Invoke(msgEntity.leftSeconds);
                    }
                }
                else
                {
                    onError?.Invoke(result);
                }
            });
        }


        /// <summary>
        /// 请求推荐服务器
        /// </summary>
        /// <param name="onOk"></param>
        /// <param name="onError"></param>
        public static void CheckServers(Action<string> onOk, Action<int> onError)
        {
            // Requests the server list; on success only the best server's address reaches onOk,
            // and failures pass the raw code to onError.
            NetGateDao.GetAllServers((result, sModle) => {

                sendGaServerCallBack(result);

                Debug.Log("获取所有服务器列表:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    // GetBestServer picks the server; the loop below only logs every entry's name
                    // and address and does not affect the result.
                    var theBest = sModle.GetBestServer();
                    Debug.Log("推荐服务器为:" + theBest.serverName + ',' + theBest.address);
                    for (int i = 0; i < sModle.servers.Count; i++)
                    {
                        var data = sModle.servers[i];
                        Debug.Log(data.serverName + ":" + data.address);
                    }

                    onOk?.Invoke(theBest.address);
                }
                else
                {
                    onError?.Invoke(result);
                }
            });
        }

        static void DoLogin(Action onOk, Action<int> onError)
        {
            // Login is tried in a fixed order. First the auto third-party login matching the
            // version type's auto-login type, when FindLogin returns one of that kind. Then the
            // account pair stored in PlayerPrefs. Last the local account id.
            var loginSDk = BRIVERA.FENNERA_Login.FindLogin(Vals.Inst._versionType.GetAutoThirdLoginType()) as BRIVERA.Login_AutoLoginThird;
            if(loginSDk != null)
            {
                loginSDk.AutoLoginThird(onOk, onError);
                return;
            }
            
            // The stored pair is read twice through _rwSystemAccount. With no "@" in the first
            // element it is a third-party id, and the second element is passed as the platform.
            // With "@" it is an email and the second element is the password.
            if (_rIsEmailLogin)
            {
                if (!_rwSystemAccount[0].Contains("@"))
                {
                    ThirdPartyLogin(_rwSystemAccount[0], _rwSystemAccount[1], onOk, onError);
                }
                else
                {
                    SystemLogin(_rwSystemAccount[0], _rwSystemAccount[1], onOk, onError);
                }
            }
            else
            {
                // With nothing stored, the DataNet login uses the account id already held in
                // Game_SaveLoad.
                var accId = Game_SaveLoad.rLocalAccountId;
                Debug.Log("login acc : " + accId);
                loginDataNet(accId, onOk, onError);
            }
        }

        /// <summary>
        /// 登录账号
        /// </summary>
        /// <param name="onOk"></param>
        /// <param name="onError"></param>
        public static void login(Action onOk, Action<int> onError)
        {
            // The local account id is captured before the login attempt so it can be compared with
            // the id written by the successful login callback.
            var oldAccountId = Game_SaveLoad.rLocalAccountId;
            DoLogin(() => {
                var newAccountId = Game_SaveLoad.rLocalAccountId;
                // When login switched to a different account, saves 0, 1, 2 and 100 are cleared.
                // Any exception there is swallowed, so onOk still runs after a partial clear. An
                // unchanged id keeps local saves untouched.
                if (oldAccountId != newAccountId)
                {
                    try
                    {
                        Game_SaveLoad.clearSave(0, null, null);
                        Game_SaveLoad.clearSave(1, null, null);
                        Game_SaveLoad.clearSave(2, null, null);
                        Game_SaveLoad.clearSave(100, null, null);
                    }
                    catch
                    {
                    }
                }
                // onError is passed straight to DoLogin, so a failed login never reaches the
                // clearing step.
                onOk?.Invoke();
            }, onError);
        }

        static void loginDataNet(string account, Action onOk, Action<int> onError)
        {
            // The application version string is sent with the account name on every DataNet login.
            LoginNetDao.AccountLogin(account, Application.version, (result) => {

                sendGaServerCallBack(result);

                if (result == (int)NetGateErrorCode.Success)
                {
                    // Copies the DataNetManager account name and key into Game_SaveLoad; login
                    // relies on this write to detect an account change.
                    Game_SaveLoad.rLocalAccountId = DataNetManager.localAccountName;
                    Game_SaveLoad.rLocalAccountPkey = DataNetManager.accountPKey;
                    Ex.log("DataNet login");
                    onOk?.Invoke();
                }
                else
                {
                    Ex.log("DataNet login error : " + result);
                    onError?.Invoke(result);
                }
            });
        }

        /// <summary>
        /// 账号是否是登录状态
        /// </summary>
        /// <param name="onRes"></param>
        public static void isLogin(Action<int> onRes)
        {
            // Passes the raw result code to onRes, so callers decide for themselves what counts as
            // logged in.
            LoginNetDao.IsLogin((result) => {

                sendGaServerCallBack(result);

                Ex.log("is login : " + result);
                onRes?.Invoke(result);
            });
        }

        public static void checkIsLogin(Action onOk, Action onError = null)
        {
            // The screen stays locked while the request runs. Both wrapped callbacks unlock it
            // before calling the caller's callback, and the error wrapper also shows the
            // no-network message box.
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
            Action newOk = () => { Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null); onOk?.Invoke(); };
            Action newError = () => {
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                Game_ExFunc.popMsgBox("error", "ui_error_updateItem_noNet", "ok", true);
                onError?.Invoke();

            };
            
            LoginNetDao.IsLogin((result) => {

                sendGaServerCallBack(result);

                Ex.log("is login : " + result);
                // Success unlocks and calls onOk. PermissSessionFail triggers a full login, and
                // its success leads to the same unlocked onOk, while its failure leads to the
                // error box. Any other code shows the error box at once.
                if (result == (int)NetGateErrorCode.Success)
                {
                    newOk?.Invoke();
                }
                else if (result == (int)NetGateErrorCode.PermissSessionFail)
                {
                    //权限验证错误需要重新登录
                    login(newOk, (res) => { newError?.Invoke();});
                }
                else
                {
                    newError?.Invoke();
                }
                    
            });
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        public static void logOut(Action onOk = null, Action<int> onFail = null)
        {
            // On success the caller's onOk runs first and then the static onLogOut hook; on
            // failure only onFail receives the code and the hook is not called.
            LoginNetDao.AccountLogOut((result) => {

                sendGaServerCallBack(result);

                Ex.log("DataNet logOut : " + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke();
                    onLogOut?.Invoke();
                }
                else
                {
                    onFail?.Invoke(result);
                }
            });
        }

        /// <summary>
        /// 删除角色
        /// </summary>
        /// <param name="order"></param>
        /// <param name="onOk"></param>
        public static void deleteRoleOnServer(int order, Action onOk, Action<int> onFail)
        {
            // Deletes the server role at the given slot order; the local slot cache is not changed
            // here, so getSaveInfoList(true) is needed to drop the slot.
            UserNetDao.Delete(order,(result)=>{

                sendGaServerCallBack(result);

                Debug.Log("删除角色:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke();
                }
                else
                {
                    onFail?.Invoke(result); 
                }
            });
        }

        /// <summary>
        /// 获取服务器时间
        /// </summary>
        /// <param name="onOk"></param>
        /// <param name="onError"></param>
        public static void getTimeOnServer(Action<long> onOk, Action onError)
        {
            // In offline mode no request is made and the device's local DateTime.Now ticks are
            // returned at once.
            if(Vals.Inst._offlineMode)
            {//游戏性能分析用-离线模式
                onOk?.Invoke(DateTime.Now.Ticks);
                return;
            }
            LoginNetDao.GetDateTime((result, time) => {

                sendGaServerCallBack(result);

                if (result == (int)NetGateErrorCode.Success)
                {
                    Ex.log("DataNet get server time:" + result + "," + time.ToString("yyyy-MM-dd HH:mm:ss"));
                	// Passes ticks: 100-nanosecond units since year 1, so one second is 10,000,000
                	// ticks.
                	onOk?.Invoke(time.Ticks);
                }
                else
                {
                    Ex.log("get server time failed!");
                	onError?.Invoke();
                }
            });
        }

#endregion


        #region 用户基础信息

        /// <summary>
        /// Slot cache indexed by userOrder, with _saveInfoNum (10) entries. Null means not loaded;
        /// getSaveInfoList fills it and saveInfoToServer patches it. _userNames uses the same
        /// indexing and is replaced whenever the list is refreshed.
        /// </summary>
        static SaveInfo[] _saveInfoList = null;
        static string[] _userNames = new string[_saveInfoNum];

        /// <summary>
        /// 存档是否绑定角色ID
        /// </summary>
        /// <param name="slotIndex"></param>
        /// <returns></returns>
        public static string getUserName(int slotIndex)
        {
            // Reads the name cached by the last successful getSaveInfoList; anything that fails
            // the null check comes back as an empty string.
            var userName = Ex.getVal<string>(_userNames, slotIndex, "");
            if (!Ex.isNotNull(userName)) { return ""; }
            return userName;
        }

        public static void cleanLocalSaveInfoList()
        {
            // Forces the next getSaveInfoList to hit the server; _userNames is left as it was
            // until that refresh replaces it.
            _saveInfoList = null;
            _userInfoEntity = null;
        }

        /// <summary>
        /// 获取存档信息列表(不包含绑定的角色名字)
        /// </summary>
        /// <param name="forceRefresh"></param>
        /// <param name="onOk"></param>
        /// <param name="onError"></param>
        public static void getSaveInfoList(bool forceRefresh, Action<SaveInfo[]> onOk, Action onError)
        {
            // forceRefresh only drops the cache, so the server branch below runs.
            if (forceRefresh)
            {
                _saveInfoList = null;
            }
            if (_saveInfoList == null)
            {
                UserNetDao.GetList((result, entity) => {

                    sendGaServerCallBack(result);

                    Ex.log("DataNet get saveList:" + result);
                    if (result == (int)NetGateErrorCode.Success)
                    {
                        // Both arrays are rebuilt from scratch on each successful fetch, so slots
                        // the server no longer returns become null.
                        _saveInfoList = new SaveInfo[_saveInfoNum];
                        _userNames = new string[_saveInfoNum];
                        // The loop stops at whichever is smaller, the list count or 10. Each entry
                        // is stored by its userOrder, not by loop position, so list order does not
                        // matter. For example, one entry with userOrder 2 fills only index 2.
                        for (int i = 0; i < entity.list.Count && i < _saveInfoNum; i++)
                        {
                            var uiE = entity.list[i];
                            // Entries without info text are skipped, as is the slot reserved for
                            // season races, so that slot stays null.
                            if (Ex.isNotNull(uiE.info) && uiE.userOrder != Game_SaveLoad.rSeasonRaceSlot)   //排除赛季竞赛存档位
                            {
                                _saveInfoList[uiE.userOrder] = JsonRW.loadStr<SaveInfo>(uiE.info, false);
                                _userNames[uiE.userOrder] = uiE.userName;
                            }
                        }
                        onOk?.Invoke(_saveInfoList);
                    }
                    else
                    {
                        onError?.Invoke();
                    }
                });
            }
            else
            {
                // The cached path calls onOk synchronously with the same array instance the cache
                // holds, so changes to it change the cache.
                onOk?.Invoke(_saveInfoList);
            }
        }
    

        /// <summary>
        /// 获取单个存档信息
        /// </summary>
        /// <param name="order"></param>
        /// <param name="onOk"></param>
        /// <param name="onFial"></param>
        public static void getServerRoleInfoByOrder(int order, Action<UserInfoEntity> onOk=null, Action<int> onFial=null)
        {
            // On success it also records the role's real id in Game_SaveLoad.rwRoleId_real;
            // saveToServer later sends that id to check the archive owner.
            UserNetDao.GetInfoByOrder(order, (code, infos) => {

                sendGaServerCallBack(code);

                if (code == (int)NetGateErrorCode.Success)
                {
                    _userInfoEntity = infos;
                    Game_SaveLoad.rwRoleId_real = infos.id;
                    onOk?.Invoke(infos);
                }
                else
                {
                    onFial?.Invoke(code);
                }
            });
        }

        public static void getServerRoleIdReal()
        {
            // Same request for the current net save slot, but only the real role id is updated;
            // failures are reported to analytics and otherwise ignored.
            UserNetDao.GetInfoByOrder(Game_SaveLoad.rwNetSaveSlot, (code, infos) => {
                sendGaServerCallBack(code);
                if (code == (int)NetGateErrorCode.Success)
                {
                    Game_SaveLoad.rwRoleId_real = infos.id;
                }
            });
        }

        public static void saveInfoToServer(int slotIndex, string userName, int lv, Action onOk, Action onError, float vipLv, float playTime, int createSeasonNum,string _headid)
        {
            // A negative lv uploads an empty info string instead of a serialized SaveInfo; lv 0 or
            // above serializes name, level, VIP level, play time, creation season number and head
            // id.
            var info = lv > -1 ? new SaveInfo() : null;
            if (info != null)
            {
                info._userName = userName;
                info._lv = lv;
                info._vipLv = vipLv;
                info._time = playTime;
                info._createSeasonNum = createSeasonNum;
                info._headid = _headid;
            }
            
            Ex.log("saveinfo to server index : " + slotIndex);
            UserNetDao.SaveInfoByOrder(slotIndex, userName, info!=null? JsonRW.saveStr(info, false, -1):"",
                (result) => {

                    sendGaServerCallBack(result);

                    Ex.log("save saveInfo to server : " + slotIndex + " res : " + result);
                    if (result == (int)NetGateErrorCode.Success)
                    {
                        // On success the cached slot is patched in place, creating it when empty,
                        // with name, level and VIP level only. With no cache loaded, a background
                        // refresh with empty callbacks starts instead.
                        if (_saveInfoList != null)
                        {
                            if (_saveInfoList[slotIndex] == null) { _saveInfoList[slotIndex] = new SaveInfo(); }
                            _saveInfoList[slotIndex]._userName = userName;
                            _saveInfoList[slotIndex]._lv = lv;
                            _saveInfoList[slotIndex]._vipLv = vipLv;
                        }
                        else
                        {
                            getSaveInfoList(false, _ => { }, () => { });
                        }

                        onOk?.Invoke();
                    }
                    else
                    {
                        // onError runs first. On PermissSessionFail a background login then starts
                        // with empty callbacks, and the save itself is not retried.
                        onError?.Invoke();
                        if (result == (int)NetGateErrorCode.PermissSessionFail)
                        {
                            //权限验证错误需要重新登录
                            login(() => { },
                                (res) => { });
                        }
                    }
                });
        }

        /// <summary>
        /// 保存到服务器
        /// </summary>
        /// <param name="slotIndex"></param>
        /// <param name="saveStr"></param>
        /// <param name="onOk"></param>
        /// <param name="onError"></param>
        public static void saveToServer(int slotIndex, string saveStr, Action onOk, Action onError)
        {
            // Captured before the request because the callback runs later on a different stack.
            // Frames 4 and 3 count up from getMethodName itself, so they name the callers two and
            // one levels above saveToServer.
            string methodName = getMethodName(4) + ":" + getMethodName(3);
            Ex.log("save to server index : " + slotIndex);
            // The real role id goes with the save. ArchiveUserIdError comes back when the server
            // finds it does not match the slot; a value of 0 is sent as "0" if
            // getServerRoleInfoByOrder never ran.
            var saveId = Game_SaveLoad.rwRoleId_real.ToString();
            UserNetDao.SaveArchiveNewVerify(slotIndex, saveStr, Game_SaveLoad.rwGem, saveId,
                (result) => {

                    sendGaServerCallBack(result);
                    Ex.log("DataNet save to server :" + result);
                    
                    switch(result)
                    {
                        case (int)NetGateErrorCode.Success:
                            onOk?.Invoke();
                            break;
                        case (int)NetGateErrorCode.ArchiveUserIdError:      //存档角色ID不匹配
                            onError?.Invoke();
                            // A role mismatch is logged locally in red and sent as a game log with
                            // the role id, the slot and the captured caller names, after onError
                            // has run.
                            Ex.log($"{saveId} => {slotIndex} : {methodName}", Color.red);
                            (DataNet.LogTag.Error).SendGameLog("存档异常", $"角色不匹配：{saveId} => {slotIndex} : {methodName}");
                            break;
                        default:
                            onError?.Invoke();
                            break;
                    }
                });
        }

        /// <summary>
        /// 覆盖云端锁槽存档
        /// </summary>
        /// <param name="slotIndex"></param>
        /// <param name="saveStr"></param>
        /// <param name="onOk"></param>
        /// <param name="onError"></param>
        public static void SaveArchiveByOrder(int slotIndex, string saveStr, Action onOk, Action onError)
        {
            Ex.log("save to server index : " + slotIndex);
            // Unlike saveToServer, this overwrite sends no role id, so it gets no owner check.
            UserNetDao.SaveArchiveByOrder(slotIndex, saveStr, Game_SaveLoad.rwGem,
                (result) => {

                    sendGaServerCallBack(result);
                    Ex.log("DataNet save to server :" + result);
                    if (result == (int)NetGateErrorCode.Success)
                    {
                        onOk?.Invoke();
                    }
                    else
                    {
                        onError?.Invoke();
                    }
                });
        }

        public static void loadFromServer(int slotIndex, Action<long, string> onOk, Action onError)
        {
            // Offline mode returns time 0 and the literal "offlineMode" as save data without any
            // request.
            if(Vals.Inst._offlineMode)
            {//游戏性能分析用-离线模式
                onOk?.Invoke(0, "offlineMode");
                return;
            }
            UserNetDao.LoadArchiveByOrder(slotIndex, (result, data) => {

                sendGaServerCallBack(result);

                Ex.log("DataNet load from server :" + result);

                if (result == (int)NetGateErrorCode.Success)
                {
                    DateTime saveTim;
                    saveTim = new DateTime();
                    // A parsed save time is returned as ticks plus Game_SaveLoad.rZoneOffset. An
                    // unparsable time returns 0 but still delivers the data, so callers must treat
                    // 0 as unknown.
                    if(DateTime.TryParse(data.saveTime, out saveTim))
                        onOk?.Invoke(saveTim.Ticks + Game_SaveLoad.rZoneOffset, data.data);
                    else
                        onOk?.Invoke(0, data.data);
                }
                else
                {
                    onError?.Invoke();
                }
            });
        }

        #endregion


        #region 评论
        /// <summary>
        /// 物品评论缓存
        /// </summary>
        static Dictionary<string, List<ItemComment>> _commentCache = new Dictionary<string, List<ItemComment>>(32);
        /// <summary>
        /// 获取评论列表
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="onOk"></param>
        /// <param name="onError"></param>
        public static void getCommentList(string itemId, Action<List<ItemComment>> onOk, Action onError)
        {
            // Comments are requested per item in the current language. The cache entry for that
            // item is replaced only on success, and failures keep the previous cached list.
            ItemViewNetDao.List(itemId, CommonCode.LangPack.rLangType, (result, list) => {

                sendGaServerCallBack(result);

                Ex.log("DataNet getCommentList:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    var newList = new List<ItemComment>(16);
                    foreach (var i in list)
                    {
						long tim = 0;
						// A createTime that is not a plain integer leaves the timestamp at 0.
						long.TryParse(i.createTime, out tim);
                        var ic = new ItemComment(i.id, i.itemId, i.userName, i.content, i.thumbCount, tim);
                        newList.Add(ic);
                    }
                    onOk?.Invoke(newList);
                    // Cached after onOk runs, so getCacheCommentList called inside onOk still
                    // returns the previous list or null.
                    _commentCache[itemId] = newList;
                }
                else
                {
                    onError?.Invoke();
                }
            });
        }

        //取本地缓存的评论,取出的List不可修改
        public static List<ItemComment> getCacheCommentList(string itemId)
        {
            // Returns null when the item has never been fetched or was cleared; the same list
            // instance the cache holds is returned.
            List<ItemComment> theList = null;
            _commentCache.TryGetValue(itemId, out theList);
            return theList;
        }

        /// <summary>
        /// 手动清除评论缓存
        /// </summary>
        /// <param name="itemId">null为全部清除</param>
        public static void clearCacheCommentList(string itemId=null)
        {
            // A null id empties the whole cache; any other id removes only that item, and a
            // missing id does nothing.
            if (itemId == null) { _commentCache.Clear(); }
            else
            {
                _commentCache.Remove(itemId);
            }
        }

        /// <summary>
        /// 请求评论
        /// </summary>
        /// <param name="slotIndex"></param>
        /// <param name="itemId"></param>
        /// <param name="msg"></param>
        /// <param name="onOk"></param>
        /// <param name="onError"></param>
        public static void sendComment(int slotIndex, string itemId, string msg, Action onOk, Action onError)
        {
            // The comment cache is not updated, so getCacheCommentList keeps the earlier list
            // until getCommentList or clearCacheCommentList runs.
            ItemViewNetDao.Send(slotIndex, itemId, msg, CommonCode.LangPack.rLangType, (result) => {

                sendGaServerCallBack(result);

                Ex.log("DataNet sendComment:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke();
                }
                else
                {
                    onError?.Invoke();
                }
            });
        }

        /// <summary>
        /// 点赞
        /// </summary>
        /// <param name="commentId"></param>
        /// <param name="saveSlot"></param>
        /// <param name="onOk"></param>
        /// <param name="onError"></param>
        public static void thumbUp(int commentId, int saveSlot, Action onOk, Action onError)
        {
            // Like sendComment, a successful thumb-up leaves cached comments and their thumb
            // counts unchanged.
            ItemViewNetDao.ThumbUp(commentId, saveSlot, (result) => {

                sendGaServerCallBack(result);

                Ex.log("DataNet thumbUp:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke();
                }
                else
                {
                    onError?.Invoke();
                }
            });
        }

        #endregion


        #region 领取兑换码

        public static void codeGift(bool isCheck, int saveSlot, string code, Action<string> onOk, Action<int> onError)
        {
            // isCheck is passed on to CheckOrReceive. On success the server's message string goes
            // to onOk; otherwise the raw code goes to onError so callers can tell the cases apart.
            RedemptionCodeDao.CheckOrReceive(isCheck, saveSlot, code, (result, msg) => {

                sendGaServerCallBack(result);

                Ex.log("codeGift:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke(msg);
                }
                else
                {
                    onError?.Invoke(result);
                }
            });
        }

        #endregion

        #region 竞技场
        /// <summary>
        /// 获取竞技场分数
        /// </summary>
        /// <param name="saveSlot">保存位置</param>
        /// <param name="onOk">成功</param>
        /// <param name="onError">失败</param>
        public static void getArenaScore(int saveSlot, Action<int> onOk, Action onError)
        {
            // Only the score integer reaches onOk; failures carry no code.
            ArenaNetDao.GetScore(saveSlot, (result, score) => {

                sendGaServerCallBack(result);

                Ex.log("getArenaData:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke(score);
                }
                else
                {
                    onError?.Invoke();
                }
            });
        }

        /// <summary>
        /// 获取竞技场数据
        /// </summary>
        /// <param name="saveSlot">保存位置(0,1,2)</param>
        /// <param name="onOk">成功</param>
        /// <param name="onError">失败</param>
        public static void getArenaData(int saveSlot, Action<ArenaRoleInfo> onOk, Action onError)
        {
            ArenaNetDao.Load(saveSlot, (result, entData) => {

                sendGaServerCallBack(result);

                Ex.log("getArenaData:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    // Server fields are copied into an ArenaRoleInfo. The role data is
                    // decompressed only when it is detected as GZIP, so uncompressed data still
                    // loads, and then it is passed through Check.CheckArenaData.
                    ArenaRoleInfo entD = new ArenaRoleInfo();
                    entD._id = entData.id;
                    entD._userId = entData.userId;
                    entD._arenaLv = entData.lv;
                    entD._arenaScore = entData.score;
                    entD._arenaTag = entData.tag;
                    entD._roleLv = entData.roleLv;
                    string userData = entData.data;
                    if (CommonCode.SG_GZIP.isGZIPData(entData.data))
                    {
                        userData = CommonCode.SG_GZIP.Decompress(entData.data);
                    }
                    entD._roleData = Check.CheckArenaData(userData);
                    onOk?.Invoke(entD);
                }
                else
                {
                    onError?.Invoke();
                }
            });
        }

        /// <summary>
        /// 设置竞技场信息
        /// </summary>
        /// <param name="saveSlot">保存位置</param>
        /// <param name="arenaLv">战斗等级(0-64)</param>
        /// <param name="arenaScore">战斗点数</param>
        /// <param name="arenaTag">用于辨认让玩家知道这是谁</param>
        /// <param name="roleData">角色数据</param>
        /// <param name="onOk">成功</param>
        /// <param name="onError">失败</param>
        public static void setArenaData(int saveSlot, int arenaLv, int arenaScore, string arenaTag, int roleLv,
            int eqQuality, string roleData, Action onOk, Action onError)
        {
            // Role data is always compressed before upload, matching the GZIP check on load. When
            // the version bans arena, a ban request is sent first, its result is ignored, and the
            // data is still uploaded.
            roleData = CommonCode.SG_GZIP.Compress(roleData);
            if(Vals_Version.Inst._isBanArena)
            {
                banArena(saveSlot);
            }
            
            ArenaNetDao.SetAll(saveSlot, arenaLv, arenaScore, roleLv, eqQuality, arenaTag, roleData, (result) => {

                sendGaServerCallBack(result);

                Ex.log("setArenaData:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke();
                }
                else
                {
                    onError?.Invoke();
                }
            });
        }

        /// <summary>
        /// 设置竞技场积分等级
        /// </summary>
        /// <param name="saveSlot"></param>
        /// <param name="arenaLv"></param>
        /// <param name="arenaScore"></param>
        /// <param name="onOk"></param>
        /// <param name="onError"></param>
        public static void setArenaData(int saveSlot, int arenaLv, int arenaScore, Action onOk, Action onError)
        {
            // Updates only level and score, so nothing is compressed and no ban check is made.
            ArenaNetDao.SetLvAndScore(saveSlot, arenaLv, arenaScore, result => {

                sendGaServerCallBack(result);

                Ex.log("setArenaDataLvScore:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke();
                }
                else
                {
                    onError?.Invoke();
                }
            });
        }

        /// <summary>
        /// 设置竞技场角色信息
        /// </summary>
        /// <param name="saveSlot"></param>
        /// <param name="arenaTag"></param>
        /// <param name="roleData"></param>
        /// <param name="onOk"></param>
        /// <param name="onError"></param>
        public static void setArenaData(int saveSlot, string arenaTag, int roleLv, int eqQuality, string roleData, Action onOk, Action onError)
        {
            // Same compression and ban handling as the full setArenaData, but level and score are
            // left unchanged.
            roleData = CommonCode.SG_GZIP.Compress(roleData);
            if(Vals_Version.Inst._isBanArena)
            {
                banArena(saveSlot);
            }
            ArenaNetDao.SetData(saveSlot, arenaTag, roleLv, eqQuality, roleData,result => {

                sendGaServerCallBack(result);

                Ex.log("setArenaDataRoleData:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke();
                }
                else
                {
                    onError?.Invoke();
                }
            });
        }

        /// <summary>
        /// 获取可匹配列表
        /// </summary>
        /// <param name="saveSlot">保存位置</param>
        /// <param name="onOk">成功</param>
        /// <param name="onError">失败</param>
        public static void getMatchPlayers(int saveSlot, List<ArenaMatchCondition> conditions, Action<List<ArenaMatchEntity>> onOk, Action onError)
        {
            // The condition list is passed through unchanged, and the server's match list goes to
            // onOk as received.
            ArenaNetDao.getMatchList(saveSlot, conditions, (result, matchList) => {

                sendGaServerCallBack(result);

                Ex.log("getMatchPlayers:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke(matchList);
                }
                else
                {
                    onError?.Invoke();
                }
            });
        }

        public static void getArenaMapData(int saveSlot, Action<string> onOk, Action onError)
        {
            ArenaNetDao.GetMatchData(saveSlot,(result,resData) => {

                sendGaServerCallBack(result);

                Ex.log("getArenaMapData:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    // Map data is decompressed only when it is detected as GZIP, mirroring
                    // setArenaMapData, which always compresses.
                    if (CommonCode.SG_GZIP.isGZIPData(resData))
                    {
                        resData = CommonCode.SG_GZIP.Decompress(resData);
                    }
                    onOk?.Invoke(resData);
                }
                else
                {
                    onError?.Invoke();
                }
            });
        }

        public static void setArenaMapData(int saveSlot, string mapData, Action onOk, Action onError, bool needCheck = false)
        {
            // With needCheck set and no earlier failed upload recorded, nothing is sent and onOk
            // runs at once.
            if(needCheck && !Game_SaveLoad.isNeedSaveMapAgain)
            {
                onOk?.Invoke();
                return;
            }
            mapData = CommonCode.SG_GZIP.Compress(mapData);
            ArenaNetDao.SetMatchData(saveSlot, mapData, (result) => {

                sendGaServerCallBack(result);

                Ex.log("setArenaMapData:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke();
                    // The flag is cleared on success and set on failure, so the next needCheck
                    // call retries only after a failed upload. onOk runs before the flag is
                    // cleared.
                    Game_SaveLoad.isNeedSaveMapAgain = false;
                }
                else
                {
                    onError?.Invoke();
                    Game_SaveLoad.isNeedSaveMapAgain = true;
                }
            });
        }

        public static void banArena(int saveSlot)
        {
            // Fire-and-forget: the result is discarded and no analytics are sent.
            ArenaNetDao.SetBan(saveSlot, true, (result) => { });
        }

        public static void banArenaAndSeason(int saveSlot)
        {
            ArenaNetDao.SetArenaAnSeasonBan(saveSlot, true, (result) => {});
        }

        public static void banAccount(string reason, Action onOk = null, Action onError = null)
        {
            // With _banCheat below 1 no ban request is made. Only an analytics event carrying the
            // server name, role id and reason is sent, and neither callback runs.
            if ((int)Vals.Inst._exVals._banCheat < 1)
            {
                Game_ExFunc.sendGa("cheat", new string[] { "needBan", getServerName() + "_" + Game_SaveLoad.rwRoleId, reason });
                return;
            }

            LoginNetDao.BanAccount(reason, (result) => {
                if (result == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke();
                }
                else
                {
                    onError?.Invoke();
                }
            }
            );
        }

        public static void GetRoleDataByUserID(int userID, Action<ArenaRoleInfo> onSuccess, Action onFail)
        {
            // Same field copying and decompression as getArenaData, but looked up by user id, and
            // without analytics.
            ArenaNetDao.GetDataByUserId(userID, (result, entData) => {
                if (result == (int)NetGateErrorCode.Success)
                {
                    ArenaRoleInfo entD = new ArenaRoleInfo();
                    entD._id = entData.id;
                    entD._userId = entData.userId;
                    entD._arenaLv = entData.lv;
                    entD._arenaScore = entData.score;
                    entD._arenaTag = entData.tag;
                    entD._roleLv = entData.roleLv;
                    string userData = entData.data;
                    if (CommonCode.SG_GZIP.isGZIPData(entData.data))
                    {
                        userData = CommonCode.SG_GZIP.Decompress(entData.data);
                    }
                    entD._roleData = Check.CheckArenaData(userData);
                    onSuccess?.Invoke(entD);
                }
                else
                {
                    onFail?.Invoke();
                }
            });
        }
        #endregion

        #region 系统账号
        /// <summary>
        /// 获取当前账号下的UserID
        /// </summary>
        public static void GetCurAccountUserID(int slotId, Action<int> OnFinish)
        {
            // Without a stored account no request is made and OnFinish receives 0.
            int id = 0;
            if(_rIsEmailLogin)
            {
                GetCurAccountUserID(_rwSystemAccount[0], _rwSystemAccount[1], slotId, OnFinish);
            }
            else
                OnFinish?.Invoke(id);
        }

        static void GetCurAccountUserID(string account, string platfom, int slotId, Action<int> OnFinish)
        {
            var fuc = new Action<int, DataNet.AccountUsersEntity>((result, data) => {

                sendGaServerCallBack(result);

                int id = 0;
                if (result == (int)NetGateErrorCode.Success)
                {
                    // Only entries with info are considered. A slot match returns its id at once;
                    // otherwise the first entry with info wins. Example: entries (order 2, id 7)
                    // then (order 0, id 9). slotId 0 gives 9 and slotId 5 gives 7.
                    for (int i = 0; i < data.list.Count; i++)
                    {
                        if (Ex.isNotNull(data.list[i].info))
                        {
                            if (id == 0)
                                id = data.list[i].id;

                            if (data.list[i].userOrder == slotId)
                            {
                                id = data.list[i].id;
                                OnFinish?.Invoke(id);
                                return;
                            }
                            //如果第一条不是当前槽位的就随便拿第一条
                            else if (id == 0)
                            {
                                id = data.list[i].id;
                            }
                        }
                    }
                    OnFinish?.Invoke(id);
                }
                else
                {
                    // Failure and an empty list both report id 0.
                    OnFinish?.Invoke(id);
                }
            });

            // As in DoLogin, "@" picks the system-account list and its absence the third-party
            // list; the second stored element is sent as the platform or the password.
            if (!account.Contains("@"))
            {
                GlobalAccountDao.GetThirdAccountUserList(account, platfom, fuc);
            }
            else
            {
                GlobalAccountDao.GetSystemAccountUserList(account, platfom, fuc);
            }
        }
        public static void ShowAccountBanTip(string account, string platfom, int slotId)
        {
            // The tip shows the localized banned text with the chosen user id appended, which is 0
            // when none was found.
            GetCurAccountUserID(account, platfom, slotId, (id)=> Ex.showTip(string.Format("tip_account_banned".local() + " ID:{0}", id), default, true, false, default));
        }
        /// <summary>
        /// 绑定系统账号
        /// </summary>
        /// <param name="email"></param>
        /// <param name="psw"></param>
        public static void BindToSystemAccount(string email, string psw, Action<int> OnFinish)
        {
            GlobalAccountDao.BindToSystemAccount(email, psw, (result) => {

                sendGaServerCallBack(result);

                Debug.Log("绑定系统账号:" + result);
                OnFinish?.Invoke(result);
            });
        }

        /// <summary>
        /// 检测第三方账号
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="plateform"></param>
        public static void CheckThirdAccount(string accountId, string plateform, Action<int, UserInfo[]> OnFinish)
        {
            GlobalAccountDao.GetThirdAccountUserList(accountId, plateform, (result, data) => {

                sendGaServerCallBack(result);

                // Ten placeholder entries with level 0 and name "--" are built first. OnFinish
                // always receives a full array, even on failure, so callers should check the
                // result code.
                UserInfo[] userInfos = new UserInfo[_saveInfoNum];
                for (int i = 0; i < userInfos.Length; i++)
                {
                    userInfos[i] = new UserInfo()
                    {
                        _lv = 0,
                        _userName = "--"
                    };
                }

                if (result == (int)NetGateErrorCode.Success)
                {
                    for (int i = 0; i < data.list.Count; i++)
                    {
                        if (Ex.isNotNull(data.list[i].info))
                        {
                            UserInfo userInfo = JsonRW.loadStr<UserInfo>(data.list[i].info, false);
                            if(userInfo != null && data.list[i].userOrder != Game_SaveLoad.rSeasonRaceSlot)    //排除赛季竞赛存档位;
                            {
                                // Parsed entries replace placeholders at their userOrder; the
                                // season-race slot and unparsable entries keep the placeholder.
                                userInfos[data.list[i].userOrder] = userInfo;
                            }
                        }
                    }
                    OnFinish?.Invoke(result, userInfos);
                }
                else
                {
                    OnFinish?.Invoke(result, userInfos);
                }
            });
        }

        /// <summary>
        /// 检测系统账号
        /// </summary>
        /// <param name="email"></param>
        /// <param name="psw"></param>
        public static void CheckAccount(string email, string psw, Action<int, UserInfo[]> OnFinish)
        {
            GlobalAccountDao.GetSystemAccountUserList(email, psw, (result, data) => {

                sendGaServerCallBack(result);

                // Same placeholder array and season-slot exclusion as CheckThirdAccount, but for
                // the email-and-password account list.
                UserInfo[] userInfos = new UserInfo[_saveInfoNum];
                for (int i = 0; i < userInfos.Length; i++)
                {
                    userInfos[i] = new UserInfo()
                    {
                        _lv = 0,
                        _userName = "--"
                    };
                }

                if (result == (int)NetGateErrorCode.Success)
                {
                    for (int i = 0; i < data.list.Count; i++)
                    {
                        if (Ex.isNotNull(data.list[i].info))
                        {
                            UserInfo userInfo = JsonRW.loadStr<UserInfo>(data.list[i].info, false);
                            if (userInfo != null && data.list[i].userOrder != Game_SaveLoad.rSeasonRaceSlot)    //排除赛季竞赛存档位;
                            {
                                userInfos[data.list[i].userOrder] = userInfo;
                            }
                        }
                    }
                    OnFinish?.Invoke(result, userInfos);
                }
                else
                {
                    OnFinish?.Invoke(result, userInfos);
                }
            });
        }

        /// <summary>
        /// 登录系统账号
        /// </summary>
        /// <param name="email"></param>
        /// <param name="psw"></param>
        public static void SystemLogin(string email, string psw, Action OnFinish, Action<int> onErrors)
        {
            // The application version is sent with the credentials, as in loginDataNet.
            GlobalAccountDao.SystemAccountLogin(email, psw, Application.version, (result) => {

                sendGaServerCallBack(result);

                Debug.Log("登陆系统账号:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {

                    // Writes the same Game_SaveLoad fields as loginDataNet, so login's
                    // account-change check works for system accounts too.
                    Game_SaveLoad.rLocalAccountId = DataNet.DataNetManager.localAccountName;
                    Game_SaveLoad.rLocalAccountPkey = DataNet.DataNetManager.accountPKey;
                    OnFinish?.Invoke();
                }
                else
                {
                    onErrors?.Invoke(result);
                }
            });
        }

        /// <summary> 记录是否邮箱登录 </summary>
        public static bool _rIsEmailLogin { get { return _rwSystemAccount != null; } }

        /// <summary>
        /// 获取/设置 记录id
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static string[] _rwSystemAccount
        {
            // Null or fewer than two elements deletes both PlayerPrefs keys, which makes
            // _rIsEmailLogin false; otherwise the first two elements are stored and extra ones are
            // ignored.
            set
            {
                if (value == null || value.Length < 2)
                {
                    PlayerPrefs.DeleteKey(_userSystemAccountID);
                    PlayerPrefs.DeleteKey(_userSystemAccountPsw);
                }
                else
                {
                    Debug.Log("记录账号：" + value[0]);
                    PlayerPrefs.SetString(_userSystemAccountID, value[0]);
                    PlayerPrefs.SetString(_userSystemAccountPsw, value[1]);
                }
            }
            // Each read builds a new array from PlayerPrefs, so changing an element of the result
            // is not saved; assign a whole array instead.
            get
            {
                if (Ex.isNull(PlayerPrefs.GetString(_userSystemAccountID, "")))
                {
                    return null;
                }
                else
                {
                    return new string[] { PlayerPrefs.GetString(_userSystemAccountID, ""), PlayerPrefs.GetString(_userSystemAccountPsw, "") };
                }
            }
        }

        /// <summary>
        /// 修改系统账号密码
        /// </summary>
        /// <param name="account"></param>
        /// <param name="oldPassword"></param>
        /// <param name="newPassword"></param>
        /// <param name="onFinish"></param>
        public static void changePsw(string account, string oldPassword, string newPassword, Action<int> onFinish)
        {
            // Passes the raw result code to onFinish; no analytics are sent and the stored account
            // pair is not updated with the new password.
            GlobalAccountDao.ChangeSystemPassword(account, oldPassword, newPassword, result => {
                onFinish?.Invoke(result);
            });

        }

        /// <summary>
        /// 判断是否是新账号
        /// </summary>
        /// <returns></returns>
        public static bool rIsNewAccount()
        {
            // Reads the account state synchronously; no request or callback is involved.
            return GlobalAccountDao.IsNewAccount();
        }
        /// <summary>
        /// 获取全局绑定账号列表
        /// </summary>
        /// <param name="onFinish"></param>
        /// <param name="onFail"></param>
        public static void GetGlobalBindAccountList(Action<List<BindAccountInfoEntity>> onFinish, Action<int> onFail)
        {
            // Each bound account is logged as JSON before the whole list goes to onFinish.
            GlobalAccountDao.GetBindAccountList((result, list) => {
                Debug.Log("获取全局账号绑定账号列表:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var accountInfo = list[i];
                        Debug.Log("账号" + (i + 1) + ":" + JsonUtility.ToJson(accountInfo));
                    }

                    onFinish?.Invoke(list);
                }
                else
                {
                    onFail?.Invoke(result);
                }
            });
        }

        /// <summary>
        /// 绑定第三方账号
        /// </summary>
        /// <param name="account"> </param>
        /// <param name="userInfo"></param>
        /// <param name="platform"></param>
        /// <param name="onFinish"></param>
        public static void BindThirdPartyAccount(string account, string userInfo, string platform, Action<int> onFinish)
        {
            // onFinish runs before the upload. The third-party user info is uploaded only after a
            // successful bind, with no callback, so upload failures go unnoticed here.
            GlobalAccountDao.BindToThirdAccount(account, platform, (res) => {
                onFinish?.Invoke(res);
                if (res == (int)NetGateErrorCode.Success)
                {
                    GlobalAccountDao.upLoadThirdData(account, userInfo, platform, null);
                }
            });
        }

        /// <summary>
        /// 登录第三方账号
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="platform"></param>
        public static void ThirdPartyLogin(string accountId, string platform, Action OnFinish, Action<int> onErrors)
        {
            // On success it copies the account name and key into Game_SaveLoad like the other
            // login paths.
            GlobalAccountDao.ThirdPartAccountLogin(accountId, platform, Application.version, (result) => {

                sendGaServerCallBack(result);

                Debug.Log("登陆第三方账号:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {

                    Game_SaveLoad.rLocalAccountId = DataNet.DataNetManager.localAccountName;
                    Game_SaveLoad.rLocalAccountPkey = DataNet.DataNetManager.accountPKey;
                    OnFinish?.Invoke();
                }
                else
                {
                    onErrors?.Invoke(result);
                }
            });
        }

        /// <summary>
        /// 解绑第三方账号
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="platform"></param>
        public static void unbindThirdAccount(string accountId, string platform, Action OnFinish, Action<int> onErrors)
        {
            // On success a game log records the real role id, platform and account id after
            // OnFinish runs.
            GlobalAccountDao.DeleteThirdAccount(accountId, platform, (result) => {

                sendGaServerCallBack(result);

                Debug.Log("解绑第三方账号:" + result);
                if (result == (int)NetGateErrorCode.Success)
                {
                    OnFinish?.Invoke();
                    (DataNet.LogTag.Action).SendGameLog("解绑第三方账号", $"{Game_SaveLoad.rwRoleId_real} : {platform} => {accountId}");
                }
                else
                {
                    onErrors?.Invoke(result);
                }
            });
        }
        #endregion

        #region 赛季活动相关
        /// <summary>
        /// 帮助获取当前赛季信息
        /// </summary>
        /// <param name="onOk"></param>
        /// <param name="onFail"></param>
        public static void GetNowSeasonInfo(Action<SeasonInfoEntity> onOk, Action onFail)
        {
            // Uses the season id from Vals_Season; this path sends no analytics.
            SeasonNetDao.GetSeasonInfo(Vals_Season.Inst._seasonID, (nResult, seasonInfo) => {
                if (nResult == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke(seasonInfo);
                }
                else
                {
                    onFail?.Invoke();
                }
            });
        }


        /// <summary>
        /// JSON from SeasonDataOp recorded at the last successful save; null until the first one,
        /// so the first call always uploads.
        /// </summary>
        static string _oldSeasonData = null;


        /// <summary>
        /// 保存赛季信息
        /// </summary>
        /// <param name="seasonStr"></param>
        /// <param name="onOk"></param>
        /// <param name="onFail"></param>
        public static void saveSeasonData(string seasonStr, Action onOk, Action onFail)
        {
            // Data id 1 is fixed here and in getSeasonData, so both read and write the same
            // record.
            int dataId = 1;
            var jsonData = Season.SeasonDataOp.GetJsonData();

            // The upload is skipped when the current season JSON equals the one recorded at the
            // last successful save. The comparison uses GetJsonData, not seasonStr, so the string
            // passed in does not affect the skip.
            if (_oldSeasonData == jsonData)
            {
                onOk?.Invoke();
                return;
            }
            SeasonNetDao.SetData(Game_SaveLoad.rwNetSaveSlot, dataId, seasonStr, resultSet => {
                if (resultSet != (int)NetGateErrorCode.Success)
                {
                    Ex.log($"set season data is failed! {resultSet}", Color.red);
                    onFail?.Invoke();
                }
                else
                {
                    onOk?.Invoke();
                    // Recorded only after success, so a failed save is retried on the next call.
                    _oldSeasonData = jsonData;
                }
            });
        }

        /// <summary>
        /// 获取赛季信息
        /// </summary>
        /// <param name="onOk"></param>
        /// <param name="onFail"></param>
        public static void getSeasonData(Action<UserSeasonEntity> onOk, Action onFail)
        {
            int dataId = 1;
            SeasonNetDao.GetAllData(Game_SaveLoad.rwNetSaveSlot, dataId, (resultGet, seasonEntity) => {
                if (resultGet == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke(seasonEntity);
                }
                else
                {
                    Ex.log("get season data is failed!", Color.red);
                    onFail?.Invoke();
                }
            });
        }

        /// <summary>
        /// 得到赛季排行版名次
        /// </summary>
        /// <param name="isNew">  </param>
        /// <param name="onOk"></param>
        /// <param name="onFail"></param>
        public static void getMyRand(bool isNew, Action<int> onOk, Action onFail)
        {
            int rankID = Vals_Season.Inst._seasonRankID;
            if (!isNew)
            {
                // Not new: total rank within the season rank id. New: new-player rank, which also
                // needs the rank time id.
                SeasonNetDao.GetMyRankInTotal(Game_SaveLoad.rwNetSaveSlot, rankID, (nMyRankResult, nMyRank) => {
                    if (nMyRankResult == (int)NetGateErrorCode.Success)
                    {
                        onOk?.Invoke(nMyRank);
                    }
                    else
                    {
                        Ex.log("Get my season rank is failed.", Color.red);
                        onFail?.Invoke();
                    }
                });
                return;
            }
            SeasonNetDao.GetMyRankInNewPlayer(Game_SaveLoad.rwNetSaveSlot, rankID, Vals_Season.Inst._seasonRankTimeID, (nMyRankResult, nMyRank) => {
                if (nMyRankResult == (int)NetGateErrorCode.Success)
                {
                    onOk?.Invoke(nMyRank);
                }
                else
                {
                    Ex.log("Get my season rank is failed.", Color.red);
                    onFail?.Invoke();
                }
            });
        }

        /// <summary>
        /// IsNewPlayer
        /// </summary>
        /// <param name="onOk"></param>
        /// <param name="onFail"></param>
        public static void checkIsNewPlayer(Action<bool> onOk, Action onFail)
        {
            int season = Vals_Season.Inst._seasonID; ;
            // onOk receives the server's flag for the current net save slot and season.
            SeasonNetDao.IsNewPlayer(Game_SaveLoad.rwNetSaveSlot, season, (result, msg) => {
                Ex.log($"判断是否为新玩家：{result}");
                if (result == (int)NetGateErrorCode.Success)
                {
                    Ex.log($"是否新玩家：{msg}");
                    onOk?.Invoke(msg);
                }
                else
                {
                    onFail?.Invoke();
                }
            });
        }

        #endregion

        #region 全局奇遇排行榜

        /// <summary>
        /// 获取全服新玩家排行榜
        /// </summary>
        /// <param name="onOk"></param>
        public static void getTotalRankList(Action<List<GlobalRankUserEntity>> onOk)
        {
            // The list is cached in Game_SaveLoad only when it is non-empty, so an empty result is
            // requested again on the next call.
            int maxCount = 500;      //取值范围1-500
            if (Game_SaveLoad.rwSeasonRankLikst == null)
            {
                GlobalRankDao.GetSeasonRankList(Vals_Season.Inst._seasonRankID, maxCount, Vals_Season.Inst._seasonRankTimeID, (result, rankList) => {
                    Ex.log($"获取赛季{Vals_Season.Inst._seasonRankID} 全服新人排行榜数据");
                    if (result == (int)NetGateErrorCode.Success)
                    {
                        Ex.log($"获取到全服新人排行榜数据 数量={rankList.Count}", Color.cyan);
                        if (rankList != null && rankList.Count > 0)
                        {
                            Game_SaveLoad.rwSeasonRankLikst = rankList;
                        }
                        onOk.Invoke(rankList);
                    }
                    else
                    {
                        // Failure passes null to onOk; there is no separate failure callback.
                        rankList = null;
                        onOk?.Invoke(rankList);
                    }

                });
                return;
            }
            // The cached path returns synchronously without checking for a change of season.
            onOk.Invoke(Game_SaveLoad.rwSeasonRankLikst);
        }

        /// <summary>
        /// 获取全服赛季竞赛排行榜
        /// </summary>
        /// <param name="onOk"></param>
        public static void getTotalRaceRankList(Action<List<GlobalRankUserEntity>> onOk)
        {
            int maxCount = 500;      //取值范围1-500
            if (Game_SaveLoad.rwSeasonRaceRankLikst == null)
            {
                // The same caching as getTotalRankList, but keyed by the current competition id in
                // NetSeasonRace and cached in its own field.
                GlobalRankDao.GetCompetRankList(NetSeasonRace.rInst.rCurCompet.id, maxCount, (result, rankList) => {
                    Ex.log($"获取赛季{NetSeasonRace.rInst.rCurCompet} 全服竞赛排行榜数据");
                    if (result == (int)NetGateErrorCode.Success)
                    {
                        Ex.log($"获取到全服竞赛排行榜数据 数量={rankList.Count}", Color.cyan);
                        if (rankList != null && rankList.Count > 0)
                        {
                            Game_SaveLoad.rwSeasonRaceRankLikst = rankList;
                        }
                        onOk.Invoke(rankList);
                    }
                    else
                    {
                        rankList = null;
                        onOk?.Invoke(rankList);
                    }
                });
                return;
            }
            onOk.Invoke(Game_SaveLoad.rwSeasonRaceRankLikst);
        }
        /// <summary>
        /// 获取玩家新人排行
        /// </summary>
        /// <param name="onOK"></param>
        /// <param name="onFail"></param>
        public static void GetMySeasonRank(Action<int> onOK, Action onFail)
        {
            // Uses the same season rank id and time id as the new-player rank list; failures call
            // onFail without a code.
            GlobalRankDao.GetMySeasonRank(Game_SaveLoad.rwNetSaveSlot, Vals_Season.Inst._seasonRankID, Vals_Season.Inst._seasonRankTimeID,
                (result, rank) => {
                    if (result == (int)NetGateErrorCode.Success)
                    {
                        onOK?.Invoke(rank);
                    }
                    else
                    {
                        onFail.Invoke();
                    }
                });
        }

        /// <summary>
        /// 通过id获取其他玩家奇遇数据
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="onFinish"></param>
        public static void GetDataByUserId(int userId, string serverName, Action<GlobalRankUserDataEntity> onFinish)
        {
            // onFinish always runs, with the info on success or null on any failure.
            GlobalRankDao.GetDataByUserId(userId, serverName, (result, info) => {
                if (result == (int)NetGateErrorCode.Success)
                {
                    onFinish.Invoke(info);
                }
                else
                {
                    onFinish.Invoke(null);
                }
            });
        }
        #endregion

        #region 报错用

        /// <summary>
        /// 获取方法名字
        /// </summary>
        /// <param name="funId">0是自己，自己就是这个Ex_DataNetOp.getMethodName，System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name
        ///1是getMethodName的上一个方法，依次类推</param>
        /// <returns></returns>
        public static string getMethodName(int funId)
        {
            // The frame index counts from this method: 0 is getMethodName and 1 its caller. An
            // index past the stack top throws, and any exception returns the string "null".
            try
            {
                var methodName = new System.Diagnostics.StackTrace().GetFrame(funId).GetMethod().Name;
                if (Ex.isNull(methodName)) { return "null"; }
                // "<" is removed and the text before the first ">" is kept, so
                // "<saveToServer>b__1" becomes "saveToServer", while plain names pass unchanged.
                return methodName.Replace("<", string.Empty).Split('>')[0];
            }
            catch (Exception)
            {
                return "null";
            }
        }

        #endregion

        #region GA用
        public static void sendGaServerCallBack(this int result)
        {
            // A timeout while Check reports no network is recorded as NoNet, so the two failures
            // stay separate in analytics.
            if(result == (int)NetGateErrorCode.TimeOut && Check.isNoNet) { result = (int)NetGateErrorCode.NoNet; }
            System.Text.StringBuilder gaKey = new System.Text.StringBuilder();
            gaKey.Append("Server");
            gaKey.Append(":").Append("result");
            gaKey.Append(":").Append(result);
            // Frame 2 skips getMethodName and this method, naming the method that called it,
            // usually a response lambda reduced to its outer method. For example, result 5 from
            // CheckServers gives "Server:result:5:CheckServers".
            gaKey.Append(":").Append(getMethodName(2));

            Game_ExFunc.sendGa(gaKey.ToString());
        }
        public static string getServerName()
        {
            // Returns "unknown" when no best server was stored, which CheckServerMaintain treats
            // the same as a missing name.
            return PlayerPrefs.GetString("_netGate_best_server", "unknown");
        }
        #endregion

        /// <summary>
        /// Hook run by logOut after a successful logout, following the caller's own onOk.
        /// </summary>
        public static Action onLogOut = null;

        #region 维护模式

        /// <summary>
        /// Defaults hold until checkDataVersion succeeds: the code is not closed, login is forced
        /// and the login ban is off. checkDataVersion only moves each flag away from its default
        /// and never back.
        /// </summary>
        static bool _closeCode = false;
        static bool _forceLogin = true;
        static bool _forceBanWeChatLogin = false;
        /// <summary>
        /// 关停验证版本
        /// </summary>
        public static bool isCloseCode { get { return _closeCode; } }
        /// <summary>
        /// 是否强制所有玩家都重新登录
        /// </summary>
        public static bool rForceLogin { get { return _forceLogin; } }

        const string _banWeChatLogin = "banWXLogin";
        /// <summary>
        /// 微信强制登录
        /// </summary>
        public static bool rForceBanWeChatLogin { get { return _forceBanWeChatLogin; } }

        public static void checkDataVersion(Action onOk, Action onFail)
        {
            // The status is split on both the ASCII comma and the full-width comma, and empty
            // pieces are dropped. For example, "1.2.0,,5" yields two entries.
            NetGateDao.GetGameStatus((res, status) => {
                if (res == (int)NetGateErrorCode.Success)
                {
                    string[] theVersions = null;
                    if (Ex.isNotNull(status))
                    {
                        theVersions = status.Split(new char[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    
                    if (theVersions != null && theVersions.Length >= 1)
                    {
                        // Listing the running application version sets _closeCode; the
                        // _banWeChatLogin marker is honored only when that version is also listed.
                        if (theVersions.contains(UnityEngine.Application.version))
                        {
                            _closeCode = true;
                            if (theVersions.contains(_banWeChatLogin))
                            {
                                _forceBanWeChatLogin = true;
                            }

                        }
                            
                        
                        // Listing the current version type's _curVersion value, checked separately
                        // from the app version, turns off the forced login.
                        if (theVersions.contains(Vals.Inst._versionType._curVersion.ToString()))
                        {
                            _forceLogin = false;
                        }
                    }
                    onOk?.Invoke();
                }
                else
                {
                    onFail?.Invoke();
                }
            });
        }

        #endregion

        #region 苹果支付 验证
        public static void IOSIAPVerify( string productId, string receipt, Action<int> onResult)
        {
            string roleId = Game_SaveLoad.rwRoleId_real.ToString();
            // With no real role id recorded, the device's unique identifier is sent as the role id
            // instead.
            if(roleId.Equals("0"))
            {
                roleId = SystemInfo.deviceUniqueIdentifier;
            }
            
            IosVerifyDao.Check(roleId, Application.identifier, productId, receipt, (result)=>{
                onResult?.Invoke(result);
            });
        }
        #endregion

        public static void SendGameLog(this LogTag logTag, string tag, string content, LogScene logScene = LogScene.None, LogSourceType logSourceType = LogSourceType.None, Action<int> onFinish = null, bool sendImmediately = false)
        {
            // Forwards to the log manager with the final flag false; SendMergeLog differs only by
            // passing true.
            SG_LogManager.Instance.SendLog(logTag, logScene, logSourceType, tag, content, onFinish, sendImmediately, false);
        }

        /// <summary>
        /// 发送日志到运维平台（游戏分服）
        /// </summary>
        /// <param name="logTag"></param>
        /// <param name="tag"></param>
        /// <param name="content"></param>
        /// <param name="logScene"></param>
        /// <param name="logSourceType"></param>
        /// <param name="onFinish"></param>
        /// <param name="sendImmediately"></param>
        public static void SendMergeLog(this LogTag logTag, string tag, string content, LogScene logScene = LogScene.None, LogSourceType logSourceType = LogSourceType.None, Action<int> onFinish = null, bool sendImmediately = false)
        {
            // Same arguments as SendGameLog, but with the final flag true.
            SG_LogManager.Instance.SendLog(logTag, logScene, logSourceType, tag, content, onFinish, sendImmediately, true);
        }
    }
}
