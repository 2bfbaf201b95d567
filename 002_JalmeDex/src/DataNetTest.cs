/*
 * A Unity test harness that calls the DataNet client's data-access classes and logs the result
 * code of each callback. The areas it covers are the gateway, login, global accounts, save slots,
 * arena, comments, redemption codes, notices and receipt checks. Start hooks the server-visit
 * event, can point the gateway at a local URL, and then checks maintenance; it fetches the server
 * list only when no maintenance window is active. Update polls boolean fields set in the
 * Inspector, clearing each flag before running its action so that one toggle fires one call. The
 * coroutines walk the server list cached in NetGateDao, waiting on each callback through a local
 * flag.
 */
using DataNet;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DataNetTest : MonoBehaviour
{
    /// <summary>
    /// The handler is subscribed before any request is made, so visits raised by the maintenance
    /// and server-list calls below can reach VisitServer.
    /// </summary>
    void Start()
    {
        DataNetManager.visitServerEvent += VisitServer;
        // useLocalAddress is read only here. SetNetGateUrl has to run before GetMaintainMsg so
        // that the maintenance query already goes to localPath; toggling the flag after Start has
        // no effect.
        if (useLocalAddress)
        {
            DataNetConfig.Instance.SetNetGateUrl(localPath);
            Debug.Log("使用本地网关地址:" + localPath);
        }
        NetGateDao.GetMaintainMsg((result, maitanMsg) =>
        {
            Debug.Log("获取维护信息:" + result);
            // A non-zero result is only logged, and the server list is not requested in that case.
            if(result==0)
            {
                // A null message, or leftSeconds of zero or below, counts as "not in maintenance".
                // For example, leftSeconds 0 leads to GetAllServers, while leftSeconds 120 only
                // logs the begin and end times.
                if (maitanMsg == null || maitanMsg.leftSeconds <= 0)
                {
                    Debug.Log("未在维护");
                    GetAllServers();
                }
                else
                {
                    Debug.Log("服务器维护中：" + maitanMsg.beginTime + "-" + maitanMsg.endTime);
                }
            }
            
        });
    }

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so the first argument is a string
    /// from "0" to "9999", for example "4821".
    /// </summary>
    public void SendGameLog()
    {
        GameLogDao.Send(Random.Range(0, 10000) + "", "hehe", (result) =>
         {
             Debug.Log("发送日志:" + result);
         });
    }

    /// <summary>
    /// Reads the static login state kept by DataNetManager and makes no network request.
    /// </summary>
    public void GetNowLoginInfo()
    {
        Debug.Log(DataNetManager.account + "," + DataNetManager.accountType + "," + DataNetManager.globalAccount);
    }

    /// <summary>
    /// Uses the same maintenance rule as Start, but it never goes on to fetch the server list.
    /// </summary>
    public void GetBackUpMaintainMsg()
    {
        NetGateDao.GetBackUpMaintainMsg((result, maitanMsg) => {
            Debug.Log("获取备用维护信息:" + result);
            if (result == 0)
            {
                if(maitanMsg==null||maitanMsg.leftSeconds<=0)
                {
                    Debug.Log("未在维护");
                }
                else
                {
                    Debug.Log("服务器维护中：" + maitanMsg.beginTime + "-" + maitanMsg.endTime);
                }
            }
        });
    }

    /// <summary>
    /// This version string is passed to every login path: Login, SystemAccountLogin,
    /// ThirdAccountLogin, DoLogin and DoCreateArenaValue.
    /// </summary>
    public string version="1";

    #region 用户

    /// <summary>
    /// The name and info text are written by SaveUserInfo into save order 0.
    /// </summary>
    public string arc1Name="存档一";
    public string arc1Info = "存档信息";

    public void GetAccountInfo()
    {
        UserNetDao.GetAccountInfo((result, msg) =>
        {
            Debug.Log("获取账号信息:" + result+","+msg);
        });
    }


    /// <summary>
    /// The payload sent by SetAccountInfo.
    /// </summary>
    public string accountInfo = "tttt";
    public void SetAccountInfo()
    {
        UserNetDao.SaveAccountInfo(accountInfo, (result) =>
        {
            Debug.Log("设置账号信息:" + result);
        });
    }


    public void SystemChangePassword()
    {
        // The account and both password arguments are fixed literals; the account and password
        // fields are not used here.
        GlobalAccountDao.ChangeSystemPassword("test@qq.com","123456","6789", (result) =>
          {
              Debug.Log("修改系统账号密码:" + result);
          });
    }

    public void FindPassword()
    {
        // Sends the account field together with the device's SystemLanguage enum value.
        GlobalAccountDao.FindPassword(account, Application.systemLanguage, (result) => 
        {
            print("找回密码:" + result);
        });
    }

    public void BanAccount()
    {
        LoginNetDao.BanAccount((result) =>
         {
             Debug.Log("禁用当前账号:" + result);
         });
    }

   

    /// <summary>
    /// Handler for DataNetManager.visitServerEvent. It logs the server URL and the data path joined
    /// together.
    /// </summary>
    public void VisitServer(string serverUrl, string dataUrl)
    {
        Debug.Log("访问服务器:" + serverUrl + dataUrl);
    }

    /// <summary>
    /// 删除某存档
    /// </summary>
    public void DeleteUser()
    {
        // Deletes the save at order 1, which is the same order that LoadUserInfo, SaveArchive and
        // LoadArchive use.
        UserNetDao.Delete(1, (result) =>
        {
            Debug.Log("删除角色:" + result);
        });
    }

    #region 赛季竟赛
    /// <summary>
    /// 获取赛季竞赛列表
    /// </summary>
    public void GetSeasonCompetList()
    {
        SeasonCompetDao.GetCompetList((result,list) =>
         {
             Debug.Log("获取赛季竞赛列表信息:"+result);
             // The list is touched only when the result is 0, so a failed call logs just its code.
             if(result==0)
             {
                 for (int i = 0; i < list.Count; i++)
                 {
                     var item = list[i];
                     // The index is printed from 1. JsonUtility.ToJson includes only the fields
                     // Unity can serialize.
                     Debug.Log("第" +(i+1)+":"+JsonUtility.ToJson(item));
                 }
             }
         });
    }

    #endregion

    #region 服务器列表
    /// <summary>
    /// 获取所有服务器列表
    /// </summary>
    public void GetAllServers()
    {
        // Also reached from Start once the maintenance check passes. The recommendation and the
        // listing are read only when the result is 0.
        NetGateDao.GetAllServers((result, sModle) =>
        {
            Debug.Log("获取所有服务器列表:" + result);
            if (result == 0)
            {
                // GetBestServer chooses among sModle's servers; the loop below then logs the name
                // and address of every entry.
                var server = sModle.GetBestServer();
                Debug.Log("推荐服务器为:" + server.serverName + "," + server.address);
                for (int i = 0; i < sModle.servers.Count; i++)
                {
                    var item = sModle.servers[i];
                    Debug.Log(item.serverName + ":" + item.address);
                }
            }
        });
    }
    #endregion

    #region 绑定系统账号
    /// <summary>
    /// 绑定系统账号
    /// </summary>
    public void BindToSystemAccount()
    {
        // Binds the current login to fixed test credentials rather than to the account and
        // password fields.
        GlobalAccountDao.BindToSystemAccount("test@qq.com", "123456", (result) =>
        {
            Debug.Log("绑定系统账号:" + result);
        });
    }
    /// <summary>
    /// 绑定第三方账号
    /// </summary>
    public void BindToThirdPartAccount()
    {
        // Fixed third-party account and type literals; the same pair is used by ThirdAccountLogin
        // and GetThirdAccountUsersList.
        GlobalAccountDao.BindToThirdAccount("fbUser@fb.com","fb", (result) =>
        {
            Debug.Log("绑定第三方账号:" + result);
        });
    }
    #endregion
    #region 全局账号登录
     /// <summary>
     /// 系统账号登录
     /// </summary>
    public void SystemAccountLogin()
    {
        // Logs in with the Inspector fields account and password plus version.
        GlobalAccountDao.SystemAccountLogin(account,password,version,(result) =>
        {
            Debug.Log("系统账号登录:" + result);
        });
    }
    /// <summary>
    /// 第三方账号登录
    /// </summary>
    public void ThirdAccountLogin()
    {
        GlobalAccountDao.ThirdPartAccountLogin("fbUser@fb.com","fb", version, (result) =>
         {
             Debug.Log("第三方账号登录:" + result);
         });
    }
    #endregion

    /// <summary>
    /// Set in the Inspector. account is read by Login, SystemAccountLogin and FindPassword, and
    /// password only by SystemAccountLogin.
    /// </summary>
    public string account;//当前登录账号
    public string password;//当前密码
    /// <summary>
    /// 登录账号
    /// </summary>
    public void Login()
    {
        LoginNetDao.AccountLogin(account, version, (result) =>
        {
            // A result of 0 is the only success code; any other value is logged as a failure with
            // its code.
            if (result == 0)
            {
                Debug.Log("登录成功");
            }
            else
            {
                Debug.Log("登录失败:" + result);
            }
        });
    }
    /// <summary>
    /// 登出账号
    /// </summary>
    public void LogOut()
    {
        LoginNetDao.AccountLogOut((result) =>
        {
            Debug.Log("登出:" + result);
        });
    }

    /// <summary>
    /// 保存存档
    /// </summary>
    public void SaveUserInfo()
    {
        // Writes to order 0. LoadUserInfo reads order 1, so the slot read back after a save is
        // order 0, which GetUserInfo fetches.
        UserNetDao.SaveInfoByOrder(0,arc1Name, arc1Info, (result) =>
         {
             if (result == 0)
             {
                 Debug.Log("保存成功");
             }
             else
             {
                 Debug.Log("保存失败");
             }
         });
    }
    /// <summary>
    /// 加载存档
    /// </summary>
    public void LoadUserInfo()
    {
        UserNetDao.GetInfoByOrder(1, (result, entity) =>
         {
             Debug.Log("获取角色信息:" + result);
             // The entity is serialized only when the result is 0.
             if (result == 0)
             {
                 Debug.Log("角色信息:" + JsonUtility.ToJson(entity));
             }
         });
    }
    /// <summary>
    /// 获取时间
    /// </summary>
    public void GetTime()
    {
        LoginNetDao.GetDateTime((result,time) =>
         {
             // Formats the returned time with a 24-hour pattern; the result code is logged
             // alongside it even when it is non-zero.
             Debug.Log("获取时间:" + result+","+time.ToString("yyyy-MM-dd HH:mm:ss"));
         });
    }
    /// <summary>
    /// 获取存档列表
    /// </summary>
    public void GetUsersList()
    {
        // The whole list entity is dumped as one JSON object when the result is 0.
        UserNetDao.GetList((result, entity) =>
        {
            Debug.Log("获取角色列表:" + result);
            if (result == 0)
            {
                Debug.Log("角色列表信息:" + JsonUtility.ToJson(entity));
            }
        });
    }

    public void GetUserInfo()
    {
        UserNetDao.GetInfoByOrder(0, (result, entity) =>
         {
             Debug.Log("获取角色0信息:" + result);
             if (result == 0)
             {
                 Debug.Log("角色列表信息:" + JsonUtility.ToJson(entity));
             }
         });
    }

    public void GetSystemAccountUsersList()
    {
        // Asks for the saves under a system account named by fixed literals, with no login through
        // the account field.
        GlobalAccountDao.GetSystemAccountUserList("test@qq.com", "123456", (result, entity) =>
         {
             Debug.Log("获取系统账号角色列表:" + result);
             if (result == 0)
             {
                 Debug.Log("角色列表信息:" + JsonUtility.ToJson(entity));
             }
         });
    }

    public void GetThirdAccountUsersList()
    {
        GlobalAccountDao.GetThirdAccountUserList("fbUser@fb.com", "fb", (result, entity) =>
        {
            Debug.Log("获取第三方账号角色列表:" + result);
            if (result == 0)
            {
                Debug.Log("角色列表信息:" + JsonUtility.ToJson(entity));
            }
        });
    }

    /// <summary>
    /// 获取全局账号绑定账号列表
    /// </summary>
    public void GetGlobalBindAccountList()
    {
        // Each bound account is logged with an index counted from 1, and only when the result is
        // 0.
        GlobalAccountDao.GetBindAccountList((result, list) =>
         {
             Debug.Log("获取全局账号绑定账号列表:" + result);
             if (result == 0)
             {
                 for (int i = 0; i < list.Count; i++)
                 {
                     var item = list[i];
                     Debug.Log("账号" + (i + 1) + ":" + JsonUtility.ToJson(item));
                 }
             }
         });
    }
    #region 游戏存档

    /// <summary>
    /// Payload and diamond count for SaveArchive. Both SaveArchive and LoadArchive use order 1, so
    /// a save followed by a load reads back this data.
    /// </summary>
    public string archiveData = "存档数据....";
    public int diamond = 1000;

    public void SaveArchive()
    {
        UserNetDao.SaveArchiveByOrder(1, archiveData, diamond, (result) =>
         {
             Debug.Log("保存存档:" + result);
         });
    }

    public void LoadArchive()
    {
        UserNetDao.LoadArchiveByOrder(1,(result,data) =>
        {
            Debug.Log("加载存档:" + result);
            if(result==0)
            {
                Debug.Log("存档数据:" + JsonUtility.ToJson(data));
            }
        });
    }
    #endregion

    #endregion

    #region 匹配

    public void GetMatchList()
    {
        // Builds the match conditions. The loop runs exactly once (i = 1), so one condition is
        // sent.
        List<ArenaMatchCondition> conditions = new List<ArenaMatchCondition>();
        for (int i = 1; i <= 1; i++)
        {
            ArenaMatchCondition condition = new ArenaMatchCondition();
            // lv is -1, the role-level range is 65 to 70 and count is 1; maxEqLv comes from
            // arenaMaxEqLv.
            condition.lv = -1;
            condition.minRoleLv = 65;
            condition.maxRoleLv = 70;
            condition.count = 1;
            condition.tags.Add("bow");
            condition.tags.Add("wand");
            condition.tags.Add("staff");
            condition.maxEqLv = arenaMaxEqLv;
            conditions.Add(condition);
        }
        // Callbacks with a result of 0 or 2001 get extra handling; any other code only produces
        // the first log line.
        ArenaNetDao.getMatchList(1, conditions, (result, list) =>
         {
             Debug.Log("获取匹配列表:" + result);
             if (result == 0)
             {
                 for (int i = 0; i < list.Count; i++)
                 {
                     var item = list[i];
                     // Entries in the returned list may be null, and these are logged as empty
                     // instead of being serialized.
                     if (item == null)
                     {
                         Debug.Log(i + ":空");
                     }
                     else
                     {
                         Debug.Log(i + ":" + JsonUtility.ToJson(item));
                     }

                 }
             }else if(result==2001)
             {
                 // Result 2001 is the code this handler reports as there not being enough match
                 // data.
                 Debug.Log("匹配数据不够");
             }
             
         });
    }

   
    #endregion

    #region 竞技场


    /// <summary>
    /// Set in the Inspector and read only by GetAreaDataByUserId.
    /// </summary>
    public int userId;

    /// <summary>
    /// 获取竞技场数据
    /// </summary>
    public void GetAreaDataByUserId()
    {
        // Looks up arena data by the userId field, while LoadAreaData below uses the fixed id 1.
        ArenaNetDao.GetDataByUserId(userId,(result,entity) => {
            Debug.Log("按角色ID加载竞技场数据:" + result);
            if (result == 0)
            {
                Debug.Log(JsonUtility.ToJson(entity));
            }
        });
    }

    public void GetGameStatus()
    {
        // The message is logged together with the code, whatever the result.
        NetGateDao.GetGameStatus((result,msg)=> {
            Debug.Log("获取游戏状态:" + result+","+msg);
        });
    }

    public void LoadAreaData()
    {
        ArenaNetDao.Load(1,(result, entity) => {
            Debug.Log("加载竞技场数据:"+result);
            if(result==0)
            {
                Debug.Log(JsonUtility.ToJson(entity));
            }
        });
    }
    /// <summary>
    /// 获取竞技场分数
    /// </summary>
    public void GetAreaScore()
    {
        // Requests the score for id 1; the score is logged only when the result is 0.
        ArenaNetDao.GetScore(1,(result,score) => {
            Debug.Log("获取竞技场分数:" + result);
            if (result == 0)
            {
                Debug.Log("分数为:"+score);
            }
        });
    }

    public void SetArena()
    {
        // The third argument is a random int from 0 to 199. DoCreateArenaValue also calls this
        // method after each successful login, so every test account gets its own random value.
        ArenaNetDao.SetAll(1, 1, Random.Range(0, 200), 1, -1, "战士", "", (result) =>
        {
            Debug.Log("设置竞技场数据：" + result);
        });
    }

    /// <summary>
    /// Used only when useLocalAddress is set at Start.
    /// </summary>
    public string localPath = "http://localhost:8080/NetGate";
    /// <summary>
    /// Copied into maxEqLv of the condition built in GetMatchList.
    /// </summary>
    public int arenaMaxEqLv = 1;

    public void SetMatchData()
    {
        // Stores text under id 1; GetMatchData reads the same id back.
        ArenaNetDao.SetMatchData(1, "这是匹配数据...",(result) =>
        {
            Debug.Log("设置匹配数据:" + result);
        });
    }

    public void GetMatchData()
    {
        ArenaNetDao.GetMatchData(1,(result,data) =>
        {
            Debug.Log("获取匹配数据:" + result+","+data);
        });
    }
    #endregion


    #region 游戏事件
    public void SendView()
    {
        // Application.systemLanguage.ToString() gives the enum name, for example "English".
        // GetViewList passes the same value, so it lists comments in the same language.
        ItemViewNetDao.Send(1, "item1", "hehe", Application.systemLanguage.ToString(), (result) => {
            Debug.Log("发送评论:" + result);
        });
    }

    public void GetViewList()
    {
        ItemViewNetDao.List("item1", Application.systemLanguage.ToString(),(result,list) => {
            Debug.Log("获取评论列表:" + result);
            if (result == 0)
            {
                // The list is wrapped in JsonListHelpEntity because JsonUtility cannot serialize a
                // bare List at the top level.
                Debug.Log(JsonUtility.ToJson(new JsonListHelpEntity<ItemViewEntity>() { list = list }));
            }
        });
    }

    public void ThumbUp()
    {
        // Uses the same pair, 16 and 1, as HasTumbUp, so HasTumbUp can report the thumb-up made
        // here.
        ItemViewNetDao.ThumbUp(16, 1,(result) =>
         {
             Debug.Log("点赞:" + result);
         });
    }

    public void HasTumbUp()
    {
        ItemViewNetDao.HasThumbUp(16, 1, (result, value) =>
          {
              Debug.Log("是否点赞:" + result + "," + value);
          });
    }
    #endregion

    /// <summary>
    /// useLocalAddress is read once, in Start.
    /// </summary>
    public bool useLocalAddress;
    public bool useNowArchive;

    /// <summary>
    /// Passed to both SetArenaBan and SetArenaAndSeasonBan for id 1.
    /// </summary>
    public bool ban;

    /// <summary>
    /// Inspector triggers. Update resets each of these to false and then calls the matching method
    /// once.
    /// </summary>
    public bool debugLogin;
    public bool debugSaveUserInfo;
    public bool debugGetTime;
    public bool debugLogOut;
    public bool debugSetArena;
    public bool debugGetAreaBuUserId;
    public bool debugGetArenaScore;
    public bool debugSaveArchive;
    public bool debugGetArchive;


    /// <summary>
    /// debug triggers BindToSystemAccount and debug2 triggers BindToThirdPartAccount.
    /// </summary>
    public bool debug;
    public bool debug2;
   

    /// <summary>
    /// testUrl is sent with no form when debugUrl is set.
    /// </summary>
    public string testUrl;
    public bool debugUrl;
    /// <summary>
    /// debugMulServers starts DoTestMulServers, debugXX starts DoTestXX, and
    /// debugChangeSystemPassword calls SystemChangePassword.
    /// </summary>
    public bool debugMulServers;
    public bool debugXX;
    public bool debugChangeSystemPassword;



    /// <summary>
    /// 测试代码
    /// </summary>
    public void DebugTest()
    {
        // Makes the same request as LoadUserInfo (order 1) but logs only the result code.
        UserNetDao.GetInfoByOrder(1, (result, obj) =>
        {
            Debug.Log("测试结果:" + result);
        });
    }

    public void IsLogin()
    {
        LoginNetDao.IsLogin((result) =>
        {
            Debug.Log("是否登录:" + result);
        });
    }

    /// <summary>
    /// redemptionCode is used by both redemption calls. chekRedemption and receiveRedemption are
    /// the Update triggers for them.
    /// </summary>
    public string redemptionCode;
    public bool chekRedemption;
    public bool receiveRedemption;
    /// <summary>
    /// 检查兑换码
    /// </summary>
    public void CheckRedemptionCode()
    {
        // true selects the check path for order 1; ReceiveRedemptionCode passes false with the
        // same code.
        RedemptionCodeDao.CheckOrReceive(true, 1, redemptionCode,(result,msg)=> {
            Debug.Log("检测兑换码:" + result+","+msg);
        });
    }
    /// <summary>
    /// 领取兑换码
    /// </summary>
    public void ReceiveRedemptionCode()
    {
        RedemptionCodeDao.CheckOrReceive(false, 1, redemptionCode, (result, msg) =>
        {
            Debug.Log("使用兑换码:" + result + "," + msg);
        });
    }

    /// <summary>
    /// 获取公告
    /// </summary>
    public void  GetNotice()
    {
        NoticeNetDao.GetNotice((result, entity) =>
         {
             Debug.Log("获取公告:" + result);
             // The notice is logged whenever an entity is returned, without looking at the result
             // code.
             if (entity != null)
             {
                 Debug.Log(entity.createTime + ":" + entity.content);
             }
         });
    }

    /// <summary>
    /// 设置竞技场禁用
    /// </summary>
    public void SetArenaBan()
    {
        ArenaNetDao.SetBan(1, ban, (result) =>
        {
            Debug.Log("设置竞技场禁用:" + result);
        });
    }

    public void SendPlayerView()
    {
        // Appending Time.time makes each sent text different from the one before.
        ViewNetDao.Send("gg_1.1", "这是测试评论"+Time.time, (result) =>
        {
            print("发送评论:" + result);
        });
    }

    public void SetArenaAndSeasonBan()
    {
        ArenaNetDao.SetArenaAnSeasonBan(1, ban, (result) =>
         {
             Debug.Log("同时设置竞技场与赛季禁用:" + result);
         });
    }

    public void IOSCheck()
    {
        // The receipt string is passed through unchanged; only the result code is logged.
        string receipt = "MIIT3QYJKoZIhvcNAQcCoIITzjCCE8oCAQExCzAJBgUrDgMCGgUAMIIDjgYJKoZIhvcNAQcBoIIDfwSCA3sxggN3MAoCARQCAQEEAgwAMAsCAQ4CAQEEAwIBaDALAgEZAgEBBAMCAQMwDQIBAwIBAQQFDAMxLjcwDQIBCgIBAQQFFgMxMiswDQIBDQIBAQQFAgMBX5AwDQIBEwIBAQQFDAMxLjcwDgIBAQIBAQQGAgQ596/XMA4CAQkCAQEEBgIEUDIzNDAOAgELAgEBBAYCBAXWfTIwDgIBEAIBAQQGAgQwe6EmMBACAQ8CAQEECAIGGXrfbWGuMBQCAQACAQEEDAwKUHJvZHVjdGlvbjAVAgECAgEBBA0MC2NvbS55ay5taW5pMBgCAQQCAQIEEIuXqcIfiRVjnKksPkXQa+owHAIBBQIBAQQUdzp2LrsYWnz+mzVA+I57H7fuUBcwHgIBCAIBAQQWFhQyMDE1LTA5LTIyVDE0OjM1OjExWjAeAgEMAgEBBBYWFDIwMTUtMDktMjJUMTQ6MzU6MTFaMB4CARICAQEEFhYUMjAxNS0wOS0yMlQxMzoxMDozNVowQgIBBwIBAQQ6sMXOzaM0CiOHHOmaFYAZDJrelcm5hujguq8sThZ1eWjwYNwKBa0o6/VKSN/5yMQuVe8Phfu+OUNlpjBYAgEGAgEBBFBMxrMdlwytvtuaXSXwZ8TiUzsLcrT514U68/dZzBEGaYU54Kxk4v/bLKUdZ9y7hdrFj4V7ex98aT5xIvqJcFl2KrDvBFrAaXh23U5qEiJvOjCCAVwCARECAQEEggFSMYIBTjALAgIGrAIBAQQCFgAwCwICBq0CAQEEAgwAMAsCAgawAgEBBAIWADALAgIGsgIBAQQCDAAwCwICBrMCAQEEAgwAMAsCAga0AgEBBAIMADALAgIGtQIBAQQCDAAwCwICBrYCAQEEAgwAMAwCAgalAgEBBAMCAQEwDAICBqsCAQEEAwIBATAMAgIGrwIBAQQDAgEAMAwCAgaxAgEBBAMCAQAwDwICBq4CAQEEBgIEPZUtkTAZAgIGpwIBAQQQDA44MDAwMDE4MDk3NTE0MTAZAgIGqQIBAQQQDA44MDAwMDE4MDk3NTE0MTAfAgIGqAIBAQQWFhQyMDE1LTA5LTIyVDE0OjM1OjExWjAfAgIGqgIBAQQWFhQyMDE1LTA5LTIyVDE0OjM1OjExWjAjAgIGpgIBAQQaDBhjb20ueWsubWluaS5zYmFnX2RpYW1vbmSggg5VMIIFazCCBFOgAwIBAgIIGFlDIXJ0nPwwDQYJKoZIhvcNAQEFBQAwgZYxCzAJBgNVBAYTAlVTMRMwEQYDVQQKDApBcHBsZSBJbmMuMSwwKgYDVQQLDCNBcHBsZSBXb3JsZHdpZGUgRGV2ZWxvcGVyIFJlbGF0aW9uczFEMEIGA1UEAww7QXBwbGUgV29ybGR3aWRlIERldmVsb3BlciBSZWxhdGlvbnMgQ2VydGlmaWNhdGlvbiBBdXRob3JpdHkwHhcNMTAxMTExMjE1ODAxWhcNMTUxMTExMjE1ODAxWjB4MSYwJAYDVQQDDB1NYWMgQXBwIFN0b3JlIFJlY2VpcHQgU2lnbmluZzEsMCoGA1UECwwjQXBwbGUgV29ybGR3aWRlIERldmVsb3BlciBSZWxhdGlvbnMxEzARBgNVBAoMCkFwcGxlIEluYy4xCzAJBgNVBAYTAlVTMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAtpPCtw8kXu3SNEjohQXjM5RmW+gnN797Q0nr+ckXlzNzMklKyG9oKRS4lKb0ZUs7R9fRLGZLuJjZvPUSUcvmL6n0s58c6Cj8UsCBostWYoBaopGuTkDDfSgu19PtTdmtivvyZ0js63m9Am0EWRj/jDefijfxYv+7ogNQhwrVkuCGEV4jRvXhJWMromqMshC3kSNNmj+DQPJkCVr3ja5WXNT1tG4DGwRdLBuvAJkX16X7SZHO4qERMV4ZAcDazlCDXsjrSTtJGirq4J+/0kZJnNiroYNhbA/B/LOtmXUq/COb7yII63tZFBGfczQt5rk5pjv35j7syqb7q68m34+IgQIDAQABo4IB2DCCAdQwDAYDVR0TAQH/BAIwADAfBgNVHSMEGDAWgBSIJxcJqbYYYIvs67r2R1nFUlSjtzBNBgNVHR8ERjBEMEKgQKA+hjxodHRwOi8vZGV2ZWxvcGVyLmFwcGxlLmNvbS9jZXJ0aWZpY2F0aW9uYXV0aG9yaXR5L3d3ZHJjYS5jcmwwDgYDVR0PAQH/BAQDAgeAMB0GA1UdDgQWBBR1diSia2IMlzSh+k5eCAwiv3PvvjCCAREGA1UdIASCAQgwggEEMIIBAAYKKoZIhvdjZAUGATCB8TCBwwYIKwYBBQUHAgIwgbYMgbNSZWxpYW5jZSBvbiB0aGlzIGNlcnRpZmljYXRlIGJ5IGFueSBwYXJ0eSBhc3N1bWVzIGFjY2VwdGFuY2Ugb2YgdGhlIHRoZW4gYXBwbGljYWJsZSBzdGFuZGFyZCB0ZXJtcyBhbmQgY29uZGl0aW9ucyBvZiB1c2UsIGNlcnRpZmljYXRlIHBvbGljeSBhbmQgY2VydGlmaWNhdGlvbiBwcmFjdGljZSBzdGF0ZW1lbnRzLjApBggrBgEFBQcCARYdaHR0cDovL3d3dy5hcHBsZS5jb20vYXBwbGVjYS8wEAYKKoZIhvdjZAYLAQQCBQAwDQYJKoZIhvcNAQEFBQADggEBAKA78Ye8abS3g3wZ9J/EAmTfAsmOMXPLHD7cJgeL/Z7z7b5D1o1hLeTw3BZzAdY0o2kZdxS/uVjHUsmGAH9sbICXqZmF6HjzmhKnfjg4ZPMEy1/y9kH7ByXLAiFx80Q/0OJ7YfdC46u/d2zdLFCcgITFpW9YWXpGMUFouxM1RUKkjPoR1UsW8jI13h+80pldyOYCMlmQ6I3LOd8h2sN2+3o2GhYamEyFG+YrRS0vWRotxprWZpKj0jZSUIAgTTPIsprWU2KxYFLw9fd9EFDkEr+9cb60gMdtxG9bOTXR57fegSAnjjhcgoc6c2DE1vEcoKlmRH7ODCibI3+s7OagO90wggQjMIIDC6ADAgECAgEZMA0GCSqGSIb3DQEBBQUAMGIxCzAJBgNVBAYTAlVTMRMwEQYDVQQKEwpBcHBsZSBJbmMuMSYwJAYDVQQLEx1BcHBsZSBDZXJ0aWZpY2F0aW9uIEF1dGhvcml0eTEWMBQGA1UEAxMNQXBwbGUgUm9vdCBDQTAeFw0wODAyMTQxODU2MzVaFw0xNjAyMTQxODU2MzVaMIGWMQswCQYDVQQGEwJVUzETMBEGA1UECgwKQXBwbGUgSW5jLjEsMCoGA1UECwwjQXBwbGUgV29ybGR3aWRlIERldmVsb3BlciBSZWxhdGlvbnMxRDBCBgNVBAMMO0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zIENlcnRpZmljYXRpb24gQXV0aG9yaXR5MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAyjhUpstWqsgkOUjpjO7sX7h/JpG8NFN6znxjgGF3ZF6lByO2Of5QLRVWWHAtfsRuwUqFPi/w3oQaoVfJr3sY/2r6FRJJFQgZrKrbKjLtlmNoUhU9jIrsv2sYleADrAF9lwVnzg6FlTdq7Qm2rmfNUWSfxlzRvFduZzWAdjakh4FuOI/YKxVOeyXYWr9Og8GN0pPVGnG1YJydM05V+RJYDIa4Fg3B5XdFjVBIuist5JSF4ejEncZopbCj/Gd+cLoCWUt3QpE5ufXN4UzvwDtIjKblIV39amq7pxY1YNLmrfNGKcnow4vpecBqYWcVsvD95Wi8Yl9uz5nd7xtj/pJlqwIDAQABo4GuMIGrMA4GA1UdDwEB/wQEAwIBhjAPBgNVHRMBAf8EBTADAQH/MB0GA1UdDgQWBBSIJxcJqbYYYIvs67r2R1nFUlSjtzAfBgNVHSMEGDAWgBQr0GlHlHYJ/vRrjS5ApvdHTX8IXjA2BgNVHR8ELzAtMCugKaAnhiVodHRwOi8vd3d3LmFwcGxlLmNvbS9hcHBsZWNhL3Jvb3QuY3JsMBAGCiqGSIb3Y2QGAgEEAgUAMA0GCSqGSIb3DQEBBQUAA4IBAQDaMgCWxVSU0zuCN2Z9LmjVw8a4yyaMSJDPEyRqRo5j1PDQEwbd2MTBNxXyMxM5Ji3OLlVA4wsDr/oSwucNIbjVgM+sKC/OLbNOr4YZBMbpUN1MKUcQI/xsuxuYa0iJ4Vud3kbbNYU17z7Q4lhLOPTtdVofXHAdVjkS5eENEeSJJQa91bQVjl7QWZeQ6UuB4t8Yr0R0HhmgOkfMkR066yNa/qUtl/d7u9aHRkKF61I9JrJjqLSxyo/0zOKzyEfgv5pZg/ramFMqgvV8ZS6V2TNd9e1lzDE3xVoE6Gvh54gDSnWemyjLSkCIZUN13cs6JSPFnlf4Ls7SqZJecy4vJXUVMIIEuzCCA6OgAwIBAgIBAjANBgkqhkiG9w0BAQUFADBiMQswCQYDVQQGEwJVUzETMBEGA1UEChMKQXBwbGUgSW5jLjEmMCQGA1UECxMdQXBwbGUgQ2VydGlmaWNhdGlvbiBBdXRob3JpdHkxFjAUBgNVBAMTDUFwcGxlIFJvb3QgQ0EwHhcNMDYwNDI1MjE0MDM2WhcNMzUwMjA5MjE0MDM2WjBiMQswCQYDVQQGEwJVUzETMBEGA1UEChMKQXBwbGUgSW5jLjEmMCQGA1UECxMdQXBwbGUgQ2VydGlmaWNhdGlvbiBBdXRob3JpdHkxFjAUBgNVBAMTDUFwcGxlIFJvb3QgQ0EwggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQDkkakJH5HbHkdQ6wXtXnmELes2oldMVeyLGYne+Uts9QerIjAC6Bg++FAJ039BqJj50cpmnCRrEdCju+QbKsMflZ56DKRHi1vUFjczy8QPTc4UadHJGXL1XQ7Vf1+b8iUDulWPTV0N8WQ1IxVLFVkds5T39pyez1C6wVhQZ48ItCD3y6wsIG9wtj8BMIy3Q88PnT3zK0koGsj+zrW5DtleHNbLPbU6rfQPDgCSC7EhFi501TwN22IWq6NxkkdTVcGvL0Gz+PvjcM3mo0xFfh9Ma1CWQYnEdGILEINBhzOKgbEwWOxaBDKMaLOPHd5lc/9nXmW8Sdh2nzMUZaF3lMktAgMBAAGjggF6MIIBdjAOBgNVHQ8BAf8EBAMCAQYwDwYDVR0TAQH/BAUwAwEB/zAdBgNVHQ4EFgQUK9BpR5R2Cf70a40uQKb3R01/CF4wHwYDVR0jBBgwFoAUK9BpR5R2Cf70a40uQKb3R01/CF4wggERBgNVHSAEggEIMIIBBDCCAQAGCSqGSIb3Y2QFATCB8jAqBggrBgEFBQcCARYeaHR0cHM6Ly93d3cuYXBwbGUuY29tL2FwcGxlY2EvMIHDBggrBgEFBQcCAjCBthqBs1JlbGlhbmNlIG9uIHRoaXMgY2VydGlmaWNhdGUgYnkgYW55IHBhcnR5IGFzc3VtZXMgYWNjZXB0YW5jZSBvZiB0aGUgdGhlbiBhcHBsaWNhYmxlIHN0YW5kYXJkIHRlcm1zIGFuZCBjb25kaXRpb25zIG9mIHVzZSwgY2VydGlmaWNhdGUgcG9saWN5IGFuZCBjZXJ0aWZpY2F0aW9uIHByYWN0aWNlIHN0YXRlbWVudHMuMA0GCSqGSIb3DQEBBQUAA4IBAQBcNplMLXi37Yyb3PN3m/J20ncwT8EfhYOFG5k9RzfyqZtAjizUsZAS2L70c5vu0mQPy3lPNNiiPvl4/2vIB+x9OYOLUyDTOMSxv5pPCmv/K/xZpwUJfBdAVhEedNO3iyM7R6PVbyTi69G3cN8PReEnyvFteO3ntRcXqNx+IjXKJdXZD9Zr1KIkIxH3oayPc4FgxhtbCS+SsvhESPBgOJ4V9T0mZyCKM2r3DYLP3uujL/lTaltkwGMzd/c6ByxW69oPIQ7aunMZT7XZNn/Bh1XZp5m5MkL72NVxnn6hUrcbvZNCJBIqxw8dtk2cXmPIS4AXUKqK1drk/NAJBzewdXUhMYIByzCCAccCAQEwgaMwgZYxCzAJBgNVBAYTAlVTMRMwEQYDVQQKDApBcHBsZSBJbmMuMSwwKgYDVQQLDCNBcHBsZSBXb3JsZHdpZGUgRGV2ZWxvcGVyIFJlbGF0aW9uczFEMEIGA1UEAww7QXBwbGUgV29ybGR3aWRlIERldmVsb3BlciBSZWxhdGlvbnMgQ2VydGlmaWNhdGlvbiBBdXRob3JpdHkCCBhZQyFydJz8MAkGBSsOAwIaBQAwDQYJKoZIhvcNAQEBBQAEggEAdMfoGM0PhidYlC0zD7AsHHFgOjZ53YlCXrO1PClO2E6fw+kHFFGt2vops5XbEWxaw7eMZCpOJDLifp/qMN5frevUoj0fLLKRUfmJttHDYcLack4Th4ZwhWyAo6ZIiTYp51U+Klpz5LNQ4+vkTmKlPH2OE81nuMW8PAiPpvymKjDF3eP5q52rUBceBgijSUGTl6OvJDBzORHh1AiWNQKIyCZdEologKlDaBA7eo57AAvLZl0UFTkmePVyqQEqgreN7P3b6K8FHjlE5rVoQU+m6Ep4uJEH+pfpMjQFy64t+JWOqjodBrMg3Xyhbqr5CmKKVSaIqHyq1tN4ShR7IOz0uQ==";
        // Besides the receipt, all three other arguments are fixed strings.
        IosVerifyDao.Check("xx","com.xx.yy","xx",receipt,(result) => {
            Debug.Log("ios验证结果:"+result);
        });
    }

    void Update()
    {
        // The ?. operator skips the invoke when cbEvent is null. The flag is cleared either way.
        if (debugEvent)
        {
            debugEvent = false;
            cbEvent?.Invoke();
        }

        if (debugLogin)
        {
            // Every flag in Update is cleared before its call. If the call throws, the flag is
            // already reset, so it is not retried on every frame.
            debugLogin = false;
            Login();
        }

        if (debugLogOut)
        {
            debugLogOut = false;
            LogOut();
        }

        if (debugSaveUserInfo)
        {
            debugSaveUserInfo = false;
            SaveUserInfo();
        }

        if (debugGetTime)
        {
            debugGetTime = false;
            GetTime();
        }

        if (debugSetArena)
        {
            debugSetArena = false;
            SetArena();
        }

        if (debugGetAreaBuUserId)
        {
            debugGetAreaBuUserId = false;
            GetAreaDataByUserId();
        }

        if (debugGetArenaScore)
        {
            debugGetArenaScore = false;
            GetAreaScore();
        }

        if (debugSaveArchive)
        {
            debugSaveArchive = false;
            SaveArchive();
        }

        if(debugGetArchive)
        {
            debugGetArchive = false;
            LoadArchive();
        }

        if (debug2)
        {
            debug2 = false;
            BindToThirdPartAccount();
        }

        if (debug)
        {
            debug = false;
            BindToSystemAccount();
        }

        if(debugUrl)
        {
            debugUrl = false;
            // Casting null to MyWWWForm makes the call bind to the overload that takes a form. No
            // form fields are sent, and the last argument is 0.
            DataNetManager.SendMsg(testUrl, (MyWWWForm)null, (result, msg) => {
                Debug.Log("测试结果:" + result+",msg:"+msg);
            },0);
        }

        if(chekRedemption)
        {
            chekRedemption = false;
            CheckRedemptionCode();
        }

        if(receiveRedemption)
        {
            receiveRedemption = false;
            ReceiveRedemptionCode();
        }

        if(debugMulServers)
        {
            debugMulServers = false;
            // StopAllCoroutines ends any coroutine running on this behaviour, including an earlier
            // test run. If both flags are set in the same frame, DoTestXX is started last and
            // stops DoTestMulServers.
            StopAllCoroutines();
            StartCoroutine(DoTestMulServers());
        }

        if(debugXX)
        {
            debugXX = false;
            StopAllCoroutines();
            StartCoroutine(DoTestXX());
        }

        if (debugChangeSystemPassword)
        {
            debugChangeSystemPassword = false;
            SystemChangePassword();
        }
    }

    public bool debugEvent;

    public UnityEvent cbEvent;

    /// <summary>
    /// Waits one frame and then queries each cached server in list order. Yielding a nested
    /// IEnumerator runs it to completion before the loop moves on.
    /// </summary>
    IEnumerator DoTestXX()
    {
        yield return null;
        for (int i = 0; i < NetGateDao.serverUrlsModel.servers.Count; i++)
        {
            var item = NetGateDao.serverUrlsModel.servers[i];
            yield return DoGetInfo(item.address);
        }
    }

    /// <summary>
    /// First logs into every cached server one after another, then waits a frame, then fetches info
    /// from each in the same order. Each step waits for the callback of the step before it.
    /// </summary>
    IEnumerator DoTestMulServers()
    {
        for (int i = 0; i < NetGateDao.serverUrlsModel.servers.Count; i++)
        {
            var item = NetGateDao.serverUrlsModel.servers[i];
            yield return DoLogin(item.address);
        }
        yield return null;
        for (int i = 0; i < NetGateDao.serverUrlsModel.servers.Count; i++)
        {
            var item = NetGateDao.serverUrlsModel.servers[i];
            yield return DoGetInfo(item.address);
        }
    }

    IEnumerator DoLogin(string serverUrl)
    {
        // The server URL is set before the login, so that login goes to this server. The account
        // literal "66" is used for every server.
        DataNetManager.SetServerUrl(serverUrl);
        bool wait = true;
        DataNetManager.AccountLogin("66", version, (result) =>
         {
             Debug.Log("登录" + serverUrl + ",结果:" + result);
             wait = false;
         });
        // Polls once per frame until the callback clears wait; if the callback never fires, this
        // coroutine never ends.
        while (wait)
        {
            yield return null;
        }
    }

    IEnumerator DoGetInfo(string serverUrl)
    {
        MyWWWForm form = new MyWWWForm();
        // The form field "order" set to 1 matches the slot that LoadUserInfo fetches through the
        // DAO.
        form.AddField("order", 1);
        bool wait = true;
        // Posts the form straight to the given server's path, without going through UserNetDao.
        // The msg text is logged alongside the result.
        DataNetManager.SendMsg(serverUrl, "/game/gameUser/getInfoByOrder", form, (result,msg) =>
        {
            Debug.Log("获取信息" + serverUrl + ",结果:" + result);
            Debug.Log("数据:" + msg);
            wait = false;
        }, 0);
        while (wait)
        {
            yield return null;
        }
    }


    /// <summary>
    /// Logs in accounts test0 through test99 one at a time, calling SetArena after each successful
    /// login. If test3 fails, the loop breaks, so only test0 to test2 are logged as completed.
    /// </summary>
    IEnumerator DoCreateArenaValue()
    {
        for (int i = 0; i < 100; i++)
        {
            bool wait = true;
            int code = 0;
            LoginNetDao.AccountLogin("test" + i, version, (result) =>
            {
                // The code is copied out of the callback so the check after waiting can decide
                // whether to stop; a non-zero code ends the whole run.
                code = result;
                if(result==0)
                {
                    SetArena();
                }
                wait = false;
            });
            while (wait)
            {
                yield return null;
            }
            if(code!=0)
            {
                break;
            }
            else
            {
                // Waits one more frame after a success before logging it and moving to the next
                // account.
                yield return null;
                Debug.Log("完成设置账号:test" + i);
            }
        }
    }
}
