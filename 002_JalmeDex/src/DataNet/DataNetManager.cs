/*
 * Runs every HTTP request of the client as a coroutine on one hidden MonoBehaviour and keeps the
 * login session in static fields. SendMsg starts DoAccess on the lazily created Instance. DoAccess
 * bs1-encodes the form body, PUTs it with the stored cookie for that server, waits up to a
 * timeout, and updates traffic counters. It then decodes the reply into a code and a
 * Base64-decoded message for the caller. A successful login stores the token, keys and account
 * data from the reply and arms a heartbeat, which Update sends every 300 seconds while a token
 * exists. Logout and an authentication failure in the heartbeat both clear the token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using FENNERA;


namespace DataNet
{
    public class DataNetManager : MonoBehaviour
    {
        /// <summary>
        /// Result of one request as the net layer reports it; the values are the server's SystemCode.
        /// </summary>
        public enum MsgRecvResult
        {
            SUCCESS = SystemCode.SUCCESS,
            FAILED_NET = SystemCode.FAILED,
        }

        /// <summary>
        /// Shape of every decoded reply: code is a SystemCode value, and msg is Base64 text that
        /// DoAccess decodes before handing it on.
        /// </summary>
        [Serializable]
        class ResponseDataDomain
        {
            public int code;
            public string msg;
            public string nonce;
        }
        /// <summary>
        /// Login reply fields. OnSuccessLogin copies TK into token_id, SK into security_key and AK
        /// into account_id.
        /// </summary>
        [Serializable]
        class LoginResponseDomain
        {
            public string TK;
            public string AK;
            public string SK;
            public string accountPKey;
            public string accountName;
        }
        /// <summary>
        /// Every request carries the header x-p-mode: bs1, matching the bs1 encoding applied to the
        /// body and undone on the reply.
        /// </summary>
        private const string P_MODE = "x-p-mode";
        private const string BS1 = "bs1";
        private const string GET_SECURITY_KEY = "/game/login/getKey";
        private const string LOGIN = "/game/login/loginN";
        private const string LOGOUT = "/game/gameUser/logout";
        private const string IS_LOGIN = "/game/gameUser/isLogin";
        private const string HEART_BEAT = "/game/login/newHeartBeat";
        static string _netGateUrl;
        static string _serverUrl;
        static string _nowServerName;
        static string _nowServerNum;
        static AccountType _accountType;
        static string _globalAccount;
        static string _account;
        static string _version;
        static string _password;
        static string _localAccountName;
        static string _accountPKey;
        /// <summary>
        /// Replaced with the SK value from each successful login.
        /// </summary>
        static string security_key = "1234abcd";
        /// <summary>
        /// token_id null means not logged in. IsLocalLogin, IsLogin, AccountLogOut and Update all
        /// test it, and logout or a heartbeat authentication failure set it back to null.
        /// </summary>
        static string token_id = null;
        static string account_id = null;
        /// <summary>
        /// Holds one session id per server URL, captured from the SESSIONID response header and
        /// sent back as a JSESSIONID cookie. Each server therefore keeps its own session, and
        /// entries are only overwritten, never removed.
        /// </summary>
        static Dictionary<string, string> _sessionMap = new Dictionary<string, string>();
        /// <summary>
        /// Seconds DoAccess waits when a call passes a timeOut of 0 or less. It is reset to
        /// DataNetConfig's default when Instance is first created.
        /// </summary>
        static int _timeOut = 10;
        public static string rToken { get { return token_id; } }
        /// <summary>
        /// 本地登陆角色名
        /// </summary>
        public static string localAccountName { get { return _localAccountName; } }
        /// <summary>
        /// 账号的唯一主键
        /// </summary>
        public static string accountPKey { get { return _accountPKey; } }
        /// <summary>
        /// 万恶的登陆密码
        /// </summary>
        public static string password { get { return _password; } }
        public static string nowServerName { get { return _nowServerName; } }
        public static string nowServerNum { get { return _nowServerNum; } }
        public static string serverUrl { get { return _serverUrl; } }
        public static string account { get { return _account; } }
        public static string version { get { return _version; } }
        public static string globalAccount { get { return _globalAccount; } set { _globalAccount = value; } }
        public static AccountType accountType { get { return _accountType; } }
        public static string accountId { get { return account_id; } }
        public static int TimeOut { get { return _timeOut; } set { _timeOut = value; } }

        /// <summary>
        /// 无登陆事件
        /// </summary>
        public static event Action noLoginEvent;
        /// <summary>
        /// 所有通信的服务器地址都记录下来
        /// </summary>
        public static event Action<string, string> visitServerEvent;

        public static string GetDeviceId() { return Vals.Inst.GetDeviceId(); }

        static string _sgCode;
        public static string sgCode {
            get {
                // Computed once and cached. On Android it comes from SpriteRectCheck.GetValue; a
                // null result or any other platform gives "", so the login form never gets null.
                if (_sgCode == null && Application.platform == RuntimePlatform.Android)
                {
                    _sgCode = SpriteRectCheck.GetValue();
                }
                if (_sgCode == null)
                {
                    _sgCode = "";
                }
                return _sgCode;
            }
        }

        static string _crcCode;
        public static string crcCode
        {
            get
            {
                // Cached on first read. Android uses CheckFileUtil.Readil2cpp and every other
                // platform, the editor included, uses IosCrc.v. Because a null result is stored as
                // "", the platform call runs at most once.
                if (_crcCode == null)
                {
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        _crcCode = CheckFileUtil.Readil2cpp();
                    }
                    else
                    {
                        _crcCode = IosCrc.v();
                    }
                }
                if (_crcCode == null)
                {
                    _crcCode = "";
                }
                return _crcCode;
            }
        }
        /// <summary>
        /// 访问服务器的统计信息
        /// </summary>
        /// <returns></returns>
        public static DataNetVisitServerData GetVisitServerData() { return _visitSData.Clone(); }

        /// <summary>
        /// Traffic counters split by IsClubStatics: club paths go to _clubSData, everything else to
        /// _visitSData. Only _visitSData is exposed through GetVisitServerData.
        /// </summary>
        static DataNetVisitServerData _visitSData = new DataNetVisitServerData();
        static DataNetVisitServerData _clubSData = new DataNetVisitServerData();
        static DataNetManager _instance;
        public static DataNetManager Instance
        {
            get
            {
                // Coroutines need a live MonoBehaviour, so the first SendMsg or login creates a
                // hidden, unsaved GameObject that survives scene loads. Creation also resets the
                // timeout and both counters' start times.
                if(_instance == null)
                {
                    GameObject go = new GameObject("DataNet");
                    _instance = go.AddComponent<DataNetManager>();
                    go.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSave;
                    DontDestroyOnLoad(go);
                    //重置超时时间
                    _timeOut = DataNetConfig.Instance.defaultTimeOut;
                    //重置访问服务器数据信息
                    _visitSData.Clear();
                    _visitSData.startTime = Time.realtimeSinceStartup;
                    //重置组队信息统计
                    _clubSData.Clear();
                    _clubSData.startTime = Time.realtimeSinceStartup;
                    // sgCode is read again here on Android, even if the property already cached a
                    // value.
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        _sgCode = SpriteRectCheck.GetValue();
                    }
                    if (_sgCode == null)
                    {
                        _sgCode = "";
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// 设置当前服务器地址
        /// </summary>
        /// <param name="url"></param>
        public static void SetServerUrl(string url)
        {
            _serverUrl = url;
        }
        public static void SetServer(ServerEntity server)
        {
            _serverUrl = server.address;
            _nowServerName = server.serverName;
            _nowServerNum = server.serverNum;
            // A null serverNum is stored as "", so nowServerNum is never null after this call.
            if (_nowServerNum == null) _nowServerNum = "";
        }
        /// <summary>
        /// 查询本地是否已经登陆(此功能用于从场景返回主界面使用)
        /// </summary>
        /// <returns></returns>
        public static bool IsLocalLogin() { return token_id != null; }
        public static void IsLogin(Action<int> onFinish)
        {
            // With no local token this reports NO_LOGIN at once without sending a request.
            // Otherwise it asks the server with an empty body.
            if (token_id == null)
            {
                if (onFinish != null) onFinish(SystemCode.NO_LOGIN);
                return;
            }
            SendMsg(IS_LOGIN, null, (result, msg) =>
            {
                if (onFinish != null) onFinish(result);
            });
        }
        /// <summary>
        /// 普通账号登陆
        /// </summary>
        /// <param name="account"></param>
        /// <param name="version"></param>
        /// <param name="onFinish"></param>
        public static void AccountLogin(string account, string version, Action<int> onFinish)
        {
            // Besides the account and version, the form carries the device id, the sgCode and
            // crcCode values and the platform name.
            string deviceId = GetDeviceId();
            var wf = new MyWWWForm();
            wf.AddField("account", account);
            wf.AddField("deviceId", deviceId);
            wf.AddField("version", version);
            wf.AddField("sgCode", sgCode);
            wf.AddField("crcCode", crcCode);
            wf.AddField("rtPlatform", Application.platform.ToString());
            SendMsg(LOGIN, wf, (result, msg) =>
            {
                if (result == SystemCode.SUCCESS)
                {
                    // No password parameter exists here, so password resolves to the static
                    // property and the previously stored password is kept. The global account is
                    // set to null and the type to Local.
                    OnSuccessLogin(msg, account, password, null, AccountType.Local, version);
                }
                else
                {
                    Debug.Log(msg);
                }
                if (onFinish != null) onFinish(result);
            });
        }
        /// <summary>
        /// Heartbeat state is reset first, through Instance, which creates the manager if needed.
        /// Every session field is then overwritten, so values from an earlier login, such as the
        /// global account, are replaced even when null.
        /// </summary>
        public static void OnSuccessLogin(string msg, string account, string password, string globalAccount, AccountType type, string version)
        {
            Instance.InitAfterLogin();
            var lrd = JsonUtility.FromJson<LoginResponseDomain>(msg); 
            _localAccountName = lrd.accountName;
            _accountPKey = lrd.accountPKey;
            token_id = lrd.TK;
            security_key = lrd.SK;
            account_id = lrd.AK;
            _account = account;
            _password = password;
            _globalAccount = globalAccount;
            _accountType = type;
            _version = version;
        }
        /// <summary>
        /// 退出服务器
        /// </summary>
        public static void AccountLogOut(Action<int> onFinish)
        {
            if (token_id != null)
            {
                SendMsg(LOGOUT, null, (result, msg) =>
                {
                    // SUCCESS, NO_LOGIN and MUL_LOGIN all count as logged out: the token and
                    // account names are cleared and the caller always sees SUCCESS. Any other code
                    // leaves the session intact and is passed on.
                    switch (result)
                    {
                        case SystemCode.SUCCESS:
                        case SystemCode.NO_LOGIN:
                        case SystemCode.MUL_LOGIN:
                            token_id = null;
                            _account = null;
                            _globalAccount = null;
                            if (onFinish != null) onFinish(SystemCode.SUCCESS);
                            break;
                        default:
                            if (onFinish != null) onFinish(result);
                            break;
                    }
                });
            }
            else
            {
                // With no token there is nothing to end on the server, so SUCCESS is reported
                // without a request.
                if (onFinish != null) onFinish(SystemCode.SUCCESS);
            }

        }
        #region 发消息
        /// <summary>
        /// Two overloads take an explicit server URL and two use _serverUrl; the Action&lt;int&gt;
        /// variants drop the message. Each only starts a coroutine, so the call returns before the
        /// request is sent and onFinish runs on a later frame.
        /// </summary>
        public static void SendMsg(string serverUrl, string  dataUrl, MyWWWForm wf, Action<int, string> onFinish, float timeOut = 0)
        {
            Instance.StartCoroutine(DoAccess(serverUrl, dataUrl, wf, onFinish, timeOut));
        }
        public static void SendMsg(string serverUrl, string  dataUrl, MyWWWForm wf, Action<int> onFinish, float timeOut = 0)
        {
            Instance.StartCoroutine(DoAccess(serverUrl, dataUrl, wf, (result, msg) =>
            {
                if (onFinish != null) onFinish(result);
            }, timeOut));
        }

        public static void SendMsg(string dataUrl, MyWWWForm wf, Action<int, string> onFinish, float timeOut = 0)
        {
            Instance.StartCoroutine(DoAccess(_serverUrl, dataUrl, wf, onFinish, timeOut));
        }
        public static void SendMsg(string dataUrl, MyWWWForm wf, Action<int> onFinish, float timeOut = 0)
        {
            Instance.StartCoroutine(DoAccess(_serverUrl, dataUrl, wf, (result, msg) =>
            {
                if (onFinish != null) onFinish(result);
            }, timeOut));
        }
        /// <summary>
        /// Reports one result per call: FAILED with no network, TIME_OUT, FAILED with the transport
        /// error, FAILED for an unreadable reply, or the server's code and decoded message.
        /// </summary>
        static IEnumerator DoAccess(string url, string dataUrl, MyWWWForm wf, Action<int, string> onFinish, float timeOut)
        {
            Debug.Log(url + dataUrl);
            // An empty server URL only logs an error. The request still goes out to the bare path.
            if (string.IsNullOrEmpty(url))
            {
                Debug.LogError("连接的服务器地址不能为空");
            }
            // Without network reachability the callback gets FAILED at once. No request is sent,
            // and no statistics or visit event are recorded.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                if (onFinish != null) onFinish(SystemCode.FAILED, "未连接到网络");
                yield break;
            }
            #region 加密
            byte[] data = null;
            // With no form, data stays null and the PUT carries no body.
            if (wf != null)
            {
                data = wf.data;
                data = SecurityUtil.EncodeBytes_bs1(data, 0);
            }
            #endregion
            var www = UnityWebRequest.Put(url + dataUrl, data);
            www.SetRequestHeader(P_MODE, BS1);
            www.SetRequestHeader("Content-type", "application/x-www-form-urlencoded;charset=utf-8");
            string sessionid = null;
            // The first request to a server finds no stored session, so it carries no cookie.
            _sessionMap.TryGetValue(url, out sessionid);
            if (sessionid != null)
            {//将下载好的sessionId传回服务器
                www.SetRequestHeader("Cookie", "JSESSIONID=" + sessionid);
            }
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SendWebRequest();
            float beginTime = Time.realtimeSinceStartup;
            float waitTime = DataNetManager.TimeOut;
            // The wait is TimeOut unless the caller passed a positive timeOut. For example,
            // TimeOut 10 with timeOut 3 gives 3 seconds, and timeOut 0 gives 10. It is measured
            // with realtimeSinceStartup, so Time.timeScale does not stretch it.
            if (timeOut > 0) waitTime = timeOut;
            bool isTimeOut = false;
            while (!www.isDone)
            {
                if (beginTime + waitTime > Time.realtimeSinceStartup)
                {
                    yield return null;
                }
                else
                {
                    // The loop ends with the request still running. It is aborted at the end of
                    // this method.
                    isTimeOut = true;
                    break;
                }
            }
            #region 统计信息
            // Counters are updated for every request that was sent, including failed and timed-out
            // ones, before the caller's callback runs.
            if (IsClubStatics(url, dataUrl))
            {
                _clubSData.visitCount++;
                _clubSData.upLoadLength += www.uploadedBytes;
                _clubSData.downLoadLength += www.downloadedBytes;
                ShowStatisMsg(_clubSData, "组队");
            }
            else
            {
                _visitSData.visitCount++;
                _visitSData.upLoadLength += www.uploadedBytes;
                _visitSData.downLoadLength += www.downloadedBytes;
                ShowStatisMsg(_visitSData, "非组队");
            }
            #endregion
            if (visitServerEvent != null) visitServerEvent(url, dataUrl);
            if (onFinish != null)
            {
                if (isTimeOut)
                {
                    Debug.Log("Connect time out.");
                    onFinish(SystemCode.TIME_OUT, "Connect time out.");
                }
                else
                {
                    if (www.error != null)
                    {
                        Debug.Log(url + "," + dataUrl);
                        Debug.Log("error:" + www.error);
                        onFinish(SystemCode.FAILED, www.error);
                    }
                    else
                    {
                        int result = 0; string msg = null;
                        try
                        {
                            //得到会话ID
                            string serverSessionId = www.GetResponseHeader("SESSIONID");
                            if (serverSessionId != null)
                            {
                                _sessionMap[url] = serverSessionId;
                            }
                            ResponseDataDomain rdd;
                            #region 解密
                            var bs = www.downloadHandler.data;
                            bs = SecurityUtil.DecodeBytes_bs1(bs, 0);
                            // Decoding happens in two stages: the bs1-decoded bytes are UTF-8 JSON
                            // of ResponseDataDomain, and msg inside it is Base64 of UTF-8 text.
                            rdd = JsonUtility.FromJson<ResponseDataDomain>(System.Text.Encoding.UTF8.GetString(bs));
                            if (rdd.msg != null)
                            {
                                var bs1 = Convert.FromBase64String(rdd.msg);
                                string j = System.Text.Encoding.UTF8.GetString(bs1);
                                rdd.msg = j;
                            }
                            #endregion
                            // noLoginEvent fires before the caller's callback sees the NO_LOGIN
                            // code.
                            if (rdd.code == SystemCode.NO_LOGIN && noLoginEvent != null)
                            {
                                noLoginEvent();
                            }
                            result = rdd.code;
                            msg = rdd.msg;
                        }
                        catch
                        {
                            // Any decoding failure (bs1, JSON or Base64) becomes FAILED, with the
                            // raw response text appended to the message.
                            result = SystemCode.FAILED;
                            msg = "数据解析出错:" + www.downloadHandler.text;
                        }
                        onFinish(result, msg);
                    }
                }
            }
            // Abort and Dispose run on every path that reaches here, which also stops a request
            // that timed out.
            www.Abort();
            www.Dispose();
        }
        /// <summary>
        /// 是否为组队数据统计
        /// </summary>
        /// <param name="url"></param>
        /// <param name="dataUrl"></param>
        /// <returns></returns>
        static bool IsClubStatics(string url, string dataUrl)
        {
            // Only the path prefix decides: paths under /game/clubProxy/ or /game/club/ count as
            // club traffic.
            if (dataUrl.StartsWith("/game/clubProxy/") || dataUrl.StartsWith("/game/club/"))
            {
                return true;
            }
            return false;
        }
        static void ShowStatisMsg(DataNetVisitServerData vData, string pre)
        {
            // Runs only in the editor with showStatistics on. Rates are totals divided by seconds
            // since the counter's start. For example, 30 visits in 60 s gives 0.5 per second, and
            // 2048 bytes uploaded in 2 s gives 1 kb/s.
            if (Application.isEditor && DataNetConfig.Instance.showStatistics)
            {//只在编辑器下打开访问调试信息
                float costTime = Time.realtimeSinceStartup - vData.startTime;
                // Guards against dividing by zero when no time has passed since the start.
                if (costTime > 0)
                {
                    float qps = vData.visitCount / costTime;
                    float upLoad = vData.upLoadLength / (costTime * 1024f);
                    float downLoad = vData.downLoadLength / (costTime * 1024f);

                    Debug.Log("*******" + pre + "网络统计信息************");
                    Debug.Log(pre + "吞吐量:" + qps.ToString() + "次/每秒,总访问次数:" + vData.visitCount.ToString());
                    Debug.Log(pre + "上传数据:" + upLoad.ToString() + "kb/s,总上传数据:" + (vData.upLoadLength / 1024f).ToString() + "kb");
                    Debug.Log(pre + "下载数据:" + downLoad.ToString() + "kb/s，总下载数据:" + (vData.downLoadLength / 1024f).ToString() + "kb");
                }
            }

        }
        #endregion
        //----------------------------------------------------------------------
        private void OnApplicationQuit()
        {
            // _hasQuit makes the logout run once. It is sent with a null callback, so the token is
            // cleared only if the reply arrives before the process ends.
            if (!_hasQuit)
            {
                _hasQuit = true;
                //通知服务器
                AccountLogOut(null);
            }
        }
        static bool _hasQuit;
        #region 心跳监测
        public static event Action<int, int> heartBeatFailEvent;
        const float HEART_INTERVAL = 300f;
        void Update()
        {
            if (token_id != null)
            {
                // The heartbeat runs only while logged in and while no heartbeat is in flight. The
                // next time is set before sending, so a slow reply cannot trigger a second beat.
                if (_nextHeartCheckTime < Time.realtimeSinceStartup && !_checking)
                {
                    _nextHeartCheckTime = Time.realtimeSinceStartup + HEART_INTERVAL;
                    HeartBeat();
                }
            }
        }
        void InitAfterLogin()
        {
            _failTry = 0;
            _checking = false;
            // The first heartbeat comes 300 seconds after login.
            _nextHeartCheckTime = Time.realtimeSinceStartup + HEART_INTERVAL;
        }
        bool _checking;
        int _failTry;
        float _nextHeartCheckTime;
        void HeartBeat()
        {
            // _checking blocks Update until FinishHeartBeat runs. The heartbeat request sends no
            // form.
            _checking = true;
            SendMsg(HEART_BEAT, null, FinishHeartBeat);
        }
        void FinishHeartBeat(int result, string msg)
        {
            // Consecutive failures are counted. NO_LOGIN or MUL_LOGIN clears the session, reports
            // the count, then resets it. Other failures, such as a timeout or no network, retry
            // after 5 seconds and report the running count, so three failed beats in a row report
            // 1, 2 and 3.
            if (result != SystemCode.SUCCESS)
            {
                _failTry++;
                if (result == SystemCode.NO_LOGIN
                     || result == SystemCode.MUL_LOGIN)
                {//认证失败,登陆失败,重新登陆
                    // Clearing the token also stops Update from sending further heartbeats until
                    // the next login.
                    token_id = null;
                    _account = null;
                    _globalAccount = null;
                    if (DataNetManager.heartBeatFailEvent != null)
                    {
                        DataNetManager.heartBeatFailEvent(result, _failTry);
                    }
                    _failTry = 0;
                }
                else
                {//下次检测心跳时间周期缩短
                    _nextHeartCheckTime = Time.realtimeSinceStartup + 5;
                    if (DataNetManager.heartBeatFailEvent != null)
                    {
                        DataNetManager.heartBeatFailEvent(result, _failTry);
                    }
                }
            }
            else
            {
                _failTry = 0;
            }
            _checking = false;
        }
        #endregion
    }
}
