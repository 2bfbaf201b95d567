/*
 * Client-side wrappers for the gang, gang-battle and boss-damage HTTP endpoints, with all state
 * held in static fields. Most methods build a MyWWWForm, send it through DataNetManager.SendMsg to
 * serverAddress plus an endpoint path, and in the reply callback treat code 0 as success: they
 * parse the JSON text with JsonUtility into an entity for the caller, or on failure log and pass
 * null or the raw code. The player's identity comes from initGangParame and the battle activity
 * from initGangFightParame; GetMyGangInfo can fill in a missing gang or member id, and
 * getGangBattleInfo records the battle and enemy ids that the stronghold and record calls read.
 * Many methods check these fields first and report code 1 or 10024 without sending anything, so
 * the expected order is LoadGangServerUrl, the init calls and GetMyGangInfo, then
 * getGangBattleInfo before the fight calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace DataNet
{
    class GangNetDao
    {

        /// <summary>
        /// Endpoint paths, joined to serverAddress when sent. GETGANGURL is the exception:
        /// LoadGangServerUrl sends it through the SendMsg overload that takes no server address,
        /// because that call is what produces the gang server address in the first place.
        /// </summary>
        public const string GETGANGURL = "/game/login/getGangUrl";
        public const string SEARCHGANGBYID = "/game/gang/searchGangById";
        public const string GETGANGLIST = "/game/gang/getGangList";
        public const string CREATEGANG = "/game/gang/createGang";
        public const string GETAPPLYLIST = "/game/gang/getApplyList";
        public const string GETMYAPPLYLIST = "/game/gang/getMyApplyList";
        public const string GETINVITLIST = "/game/gang/getInvitList";
        public const string APPLYENTERGANG = "/game/gang/applyEnterGang";
        public const string INVITENTERGANG = "/game/gang/invitEnterGang";
        public const string AGREEENTERGANG = "/game/gang/agreeEnterGang";
        public const string GETMYGANGINFO = "/game/gang/getMyGangInfo";
        public const string SETMEMBERIDENTITY = "/game/gang/setMemberIdentity";
        public const string REMOVEMEMBER = "/game/gang/removeGangMember";
        public const string GETGANGMEMBERLIST = "/game/gang/getGangMemberList";
        public const string GETGANGSIMPLEMEMBERLIST = "/game/gang/getGangSimpleMemberList";
		public const string GETGANGMEMBERBYID = "/game/gang/getGangMemberById";
		public const string GETGANGNEWUPLOG = "/game/gang/getGangNewUpLog";
        public const string SETGANGNOTICE = "/game/gang/setGangNotice";
		public const string SETGANGINTRODUCE = "/game/gang/setGangIntroduce";
		public const string UPGANGENTERCOND = "/game/gang/updateEnterGangCond";
		public const string GETALLGANGBUFF = "/game/gang/getAllGangBuff";
        public const string GETGANGACTIVBUFF = "/game/gang/getGangActivBuff";
		public const string UPDATEMEMBERSCORING = "/game/gang/updateMemberScoring";
        public const string UPDATEMEMBERINFO = "/game/gang/updateMemberInfo";
        public const string DELGANG = "/game/gang/delGang";
        public const string CHECKMEMBERIDENTITY = "/game/gang/checkMemberIdEntity";
        public const string GETGANGTIPSLIST = "/game/gang/getGangTipsList";
        
        /// <summary>
        /// Gang-battle endpoints. Most of the methods that use them need ACTIVITYID from
        /// initGangFightParame, and some also need the battle state that getGangBattleInfo records.
        /// </summary>
        public const string GETMATCHINFO = "/game/gangfight/getMatchInfo";
        public const string STARTMATCHFIGHT = "/game/gangfight/startMatchFight";
        public const string CANCELMATH = "/game/gangfight/cancelMath";
        public const string SAVEMEMBERBD = "/game/gangfight/saveMemberBD";
        public const string GETGANGALLBD = "/game/gangfight/getGangAllBD";
        public const string GETGANGBDBYGLOBID = "/game/gangfight/getGangDBByGlobId";
        public const string GETGANGDBBYID = "/game/gangfight/getGangDBById";
        public const string GETGANGBATTLEINFO = "/game/gangfight/getGangBattleInfo";
        public const string GETGANGBATTLEINFOBYID = "/game/gangfight/getGangBattleInfoById";
        public const string GETGANGSTRONGHOLDINFO = "/game/gangfight/getGangStrongholdInfo";
        public const string GETGANGFIGHTRECORD = "/game/gangfight/getGangFightRecord";
        public const string GETGANGFIGHTRECORDBYBATTLEID = "/game/gangfight/getGangFightRecordByBattleIdNew";
		public const string GETGANGFIGHTRANK = "/game/gangfight/getGangFightRank";
        public const string GETGANGFIGHTRANKBYGANGID = "/game/gangfight/getGangFightRankByGangId";
        public const string GETGANGFIGHTRANKBYGANGIDNEW = "/game/gangfight/getGangFightRankByGangIdNew";
        public const string CONFIGDEFENSE = "/game/gangfight/configDefense";
        public const string REPLACEDEFENSE = "/game/gangfight/replyDefense";
        public const string ATTACKSTRONGHOLD = "/game/gangfight/attackStronghold";
        public const string SAVEGANGFIGHTRECORD = "/game/gangfight/saveGangFightRecordNew";

		/// <summary>
		/// Boss damage endpoint. BossDamageRecord sends it to the same serverAddress as the gang
		/// calls.
		/// </summary>
		public const string DAMAGERECORD = "/hunting/boss/damageRecord";
       
        //统计数据
        public static Dictionary<string, int> useStatistics = new Dictionary<string, int>();
        public static Dictionary<string, long> startTimeStatistics = new Dictionary<string, long>();

        //我的帮会Id，不开源
        private static int MYGANGID;
        //我的帮会成员Id，不开源
        private static int MYMEMBERID;
        //我的用户Id，不开源
        private static string MYGLOBLID;

        //帮战活动Id
        private static int ACTIVITYID;
        /// <summary>
        /// Id of the current battle, taken from the entity returned by getGangBattleInfo. It stays
        /// 0 until that call succeeds, and while it is 0, getGangStrongholdInfo refuses to run.
        /// </summary>
        private static int MYGANGBATTLEID;
        /// <summary>
        /// The other gang in the current battle, set by getGangBattleInfo. getGangStrongholdInfo
        /// sends it when asked for the enemy's strongholds.
        /// </summary>
        private static int  ENEMYGANGID;
        //仅限跨服活动
        private static string MYSERVERNAME;
        /// <summary>
        /// Returns the milliseconds between time and 1970-01-01 taken as a local time. For example,
        /// a time exactly one second after that local midnight gives 1000, and a time before it
        /// gives a negative value.
        /// </summary>
        public static long ConvertDateTimeLong(DateTime time)
        {
            // The 1970 date is converted with the current time zone, so the result counts from
            // local midnight rather than UTC midnight.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // The cast to long drops any fraction of a millisecond.
            long t = (long)(time - startTime).TotalMilliseconds;  //相差毫秒数
            return t;
        }

        public static void statistics(string reqName)
        {
        }

        /// <summary>
        /// Stores the player's identity for later requests. Methods that guard on MYGANGID,
        /// MYMEMBERID or MYGLOBLID treat 0 or an empty id as "not initialized" and fail with code 1
        /// before this has run. MYSERVERNAME is stored here as given.
        /// </summary>
        public static void initGangParame(string myGloblId, string myServerName, int myGangId, int myMemberId)
        {
            MYGLOBLID = myGloblId;
            MYGANGID = myGangId;
            MYMEMBERID = myMemberId;
            MYSERVERNAME = myServerName;
        }
        /// <summary>
        /// Sets the battle activity id. getMatchInfo, startMatchFight, cancelMath,
        /// getGangBattleInfo, getGangFightRecord and delGang return 10024 while this is 0.
        /// </summary>
        public static void initGangFightParame(int activityId)
        {
            ACTIVITYID = activityId;
        }

        /// <summary>
        /// Chooses the host for every gang request. When DataNetConfig.Instance.testGang is set,
        /// the configured test server wins; otherwise the value comes from
        /// NetGateDao.serverUrlsModel.gangServerAddress, which LoadGangServerUrl overwrites on
        /// success.
        /// </summary>
        static string serverAddress
        {
            get
            {
                if (DataNetConfig.Instance.testGang)
                {
                    return DataNetConfig.Instance.testGangServer;
                }

                return NetGateDao.serverUrlsModel.gangServerAddress;
            }
        }

        /// <summary>
        /// Fetches the gang server address and stores it where serverAddress reads it. onFinish
        /// receives the result code whether or not the address was stored.
        /// </summary>
        public static void LoadGangServerUrl(Action<int> onFinish)
        {
            DataNetManager.SendMsg(GETGANGURL, (MyWWWForm)null, (result, msg) =>
            {
                if (result == 0)
                {
                    // The whole reply text is taken as the address, with no parsing.
                    NetGateDao.serverUrlsModel.gangServerAddress = msg;
                    Debug.Log("帮会地址" + msg);
                    
                }
                onFinish?.Invoke(result);
            }, 0f);
        }

        /// <summary>
        /// Reports damage dealt to a boss and returns the parsed BossInfo. On a nonzero code the
        /// message is logged and the callback gets null.
        /// </summary>
        public static void BossDamageRecord(int bossId, int userId, long damage, Action<int, BossInfo> onFinish)
        {

            MyWWWForm form = new MyWWWForm();
            form.AddField("bossId", bossId);
            form.AddField("userId", userId);
            // serverTag is whatever DataNetManager.nowServerName holds when the call is made.
            form.AddField("serverTag", DataNetManager.nowServerName);
            // damage is a long and is sent as its decimal text. For example, 12345678901 goes out
            // as "12345678901".
            form.AddField("damage", damage.ToString());
           
            DataNetManager.SendMsg(serverAddress, DAMAGERECORD, form, (code, msg) =>
            {
                // Every reply callback in this class calls statistics with its endpoint path
                // before it handles the result code.
                statistics(DAMAGERECORD);
                if (code == 0)
                {
                    // JsonUtility fills a new BossInfo from the reply text. Fields named in the
                    // JSON but absent from the class are ignored.
                    var info = JsonUtility.FromJson<BossInfo>(msg);
                    onFinish?.Invoke(code,info);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code,null);
                }

            }, 0);
        }
       
        /// <summary>
        /// 获得成员信息
        /// </summary>
        /// <param name="memberId"></param>
        /// <param name="onFinish"></param>
        /// <returns></returns>
        public static void getGangMemberById(int memberId, Action<int, GangMemberEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("memberId", memberId);
            DataNetManager.SendMsg(serverAddress, GETGANGMEMBERBYID, form, (code, msg) =>
            {
                statistics(GETGANGMEMBERBYID);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangMemberEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);
        }
        /// <summary>
        /// 简扼的成员列表
        /// </summary>
        /// <param name="gangId"></param>
        /// <param name="onFinish"></param>
		/// <returns></returns>
        public static void getGangSimpleMemberList(int gangId, Action<int, GangSimpleMmeberList> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("gangId", gangId);
            DataNetManager.SendMsg(serverAddress, GETGANGSIMPLEMEMBERLIST, form, (code, msg) =>
            {
                statistics(GETGANGSIMPLEMEMBERLIST);
                if (code == 0)
                {
                    var entity =  JsonUtility.FromJson<GangSimpleMmeberList>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);
        }

        /// <summary>
        /// Same request as the parameterless overload below, but for a caller-supplied gang id and
        /// without the initialization check.
        /// </summary>
        public static void getGangMemberList(int gangId, Action<int, GangMemberListEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("gangId", gangId);
            DataNetManager.SendMsg(serverAddress, GETGANGMEMBERLIST, form, (code, msg) =>
            {
                statistics(GETGANGMEMBERLIST);
                if (code == 0)
                {
                    var entity =  JsonUtility.FromJson<GangMemberListEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);
        }


        /// <summary>
        /// 查看成员列表（帮会主界面用这个）
        /// </summary>
        /// <param name="onFinish"></param>
        public static void getGangMemberList( Action<int, GangMemberListEntity> onFinish)
        {
            if (MYGANGID == 0)
            {
                Debug.Log("未初始化参数");
                // Code 1 is a local failure. The callback is invoked with null and no request is
                // sent.
                onFinish?.Invoke(1,null);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("gangId", MYGANGID);
            DataNetManager.SendMsg(serverAddress, GETGANGMEMBERLIST, form, (code, msg) =>
            {
                statistics(GETGANGMEMBERLIST);
                if (code == 0)
                {
                   var entity =  JsonUtility.FromJson<GangMemberListEntity>(msg);
                   onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);
        }

        /// <summary>
        /// Asks the server to change another member's identity on behalf of the stored MYMEMBERID.
        /// The enum is sent as its integer value.
        /// </summary>
        public static void setMemberIdentity(int setMemberId, GangIdentity identity, Action<int, string> onFinish)
        {
            if (MYMEMBERID == 0)
            {
                Debug.Log("未初始化参数");
                // On a local failure the callback gets an empty string rather than null, unlike
                // the entity-returning methods.
                onFinish?.Invoke(1, "");
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("myMemberId", MYMEMBERID);
            form.AddField("setMemberId", setMemberId);
            form.AddField("identity", (int)identity);
            DataNetManager.SendMsg(serverAddress, SETMEMBERIDENTITY, form, (code, msg) =>
            {
                statistics(SETMEMBERIDENTITY);
                if (code == 0)
                {
                    onFinish?.Invoke(code, msg);
                }
                else
                {
                    // Only the numeric code is logged here; the server message is still passed to
                    // the callback.
                    Debug.Log(code);
                    onFinish?.Invoke(code, msg);
                }

            }, 0);
        }

        /// <summary>
        ///    我踢出他
        /// </summary>
        /// <param name="memberId"></param>
        /// <param name="onFinish"></param>
        public static void myOtherRemoveMember(int memberId, Action<int, string> onFinish)
        {
           
            MyWWWForm form = new MyWWWForm();
            form.AddField("myMemberId", memberId);
            form.AddField("removeMemberId", memberId);
            DataNetManager.SendMsg(serverAddress, REMOVEMEMBER, form, (code, msg) =>
            {
                statistics(REMOVEMEMBER);
                if (code == 0)
                {
                    onFinish?.Invoke(code, msg);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code, msg);
                }

            }, 0);


        }
        /// <summary>
        /// 我自己 退出
        /// </summary>
        public static void myRemoveMember(Action<int, string> onFinish)
        {
            if (MYMEMBERID == 0)
            {
                Debug.Log("未初始化参数");
                onFinish?.Invoke(1, "");
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("myMemberId", MYMEMBERID);
            form.AddField("removeMemberId", MYMEMBERID);
            DataNetManager.SendMsg(serverAddress, REMOVEMEMBER, form, (code, msg) =>
            {
                statistics(REMOVEMEMBER);
                if (code == 0)
                {
                    onFinish?.Invoke(code, msg);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code, msg);
                }

            }, 0);
        }


        /// <summary>
        /// 管理删除 成员
        /// </summary>
        /// <param name="removeMemberId"></param>
        /// <param name="onFinish"></param>
        public static void removeMember(int removeMemberId, Action<int, string> onFinish)
        {
            if (MYMEMBERID == 0)
            {
                Debug.Log("未初始化参数");
                onFinish?.Invoke(1, "");
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("myMemberId", MYMEMBERID);
            form.AddField("removeMemberId", removeMemberId);
            DataNetManager.SendMsg(serverAddress, REMOVEMEMBER, form, (code, msg) =>
            {
                statistics(REMOVEMEMBER);
                if (code == 0)
                {
                    onFinish?.Invoke(code, msg);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code, msg);
                }

            }, 0);
        }


		/// <summary>
		/// 获取我的帮派 这类接口是有开源参数
		/// </summary>
		public static void GetMyGangInfo(Action<int, GangInfoEntity> onFinish)
        {
            
            // Only the global id is required. MYGANGID may still be 0 and is sent as 0.
            if (MYGLOBLID == null || MYGLOBLID.Equals(""))
            {
                Debug.Log("未初始化参数");
                // The callback receives code 1 before Season7.S7Dao.InitGangParams is called, so
                // this call fails whatever that method does, and the caller has to request again.
                onFinish?.Invoke(1, null);
                Season7.S7Dao.InitGangParams();
                return;
            }
            
            MyWWWForm form = new MyWWWForm();
			form.AddField("myGloblId", MYGLOBLID);
			form.AddField("gangId",MYGANGID);
            DataNetManager.SendMsg(serverAddress, GETMYGANGINFO, form, (code, msg) =>
            {
                statistics(GETMYGANGINFO);
                if (code == 0)
                {
                    var entity =  JsonUtility.FromJson<GangInfoEntity>(msg);
                    // Each stored id is filled only when it is still 0. A later reply for a
                    // different gang does not overwrite an id that is already set.
                    if (MYGANGID == 0)
                    {
                        MYGANGID = entity.gangId;
                    }
                    if (MYMEMBERID == 0)
                    {
                        var members = entity.gangMembers;
                        // Takes the id of the first member whose globlId equals MYGLOBLID. If no
                        // member matches, MYMEMBERID stays 0 and the guarded member calls keep
                        // failing with code 1.
                        foreach (var member in members)
                        {
                            if (member.globlId == MYGLOBLID)
                            {
                                MYMEMBERID = member.id;
                                break;
                            }
                        }
                    }
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code, null);
                }
            }, 0);

        }

        /// <summary>
        /// 获得帮会列表
        /// </summary>
        /// <param name="isMax">1 我加入过的帮会 0 未满帮会</param>
        /// <param name="enterCond">
        /// EnterOnlyInvit=1
        /// EnterFreExamine = 2,
        /// EnterLvNotEnough = 3,
        /// EnterPower = 4,
        /// EnterClose = 5,
		/// </param>
        /// <param name="onSuccess"></param>
        /// <param name="onFaill"></param>
        public static void getGangList(int isMax, int enterCond, Action<GangInfoListEntity> onSuccess, Action<int> onFaill)
        {
            if (MYGLOBLID == null || MYGLOBLID.Equals(""))
            {
                Debug.Log("需要初始化我的全局id");
                onFaill?.Invoke(1);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            // isMax and enterCond are sent as plain integers and are not checked against the
            // values listed in the summary.
            form.AddField("isMax", isMax);
            form.AddField("enterCond", enterCond);
			form.AddField("myGloblId", MYGLOBLID);
            DataNetManager.SendMsg(serverAddress, GETGANGLIST, form, (result, msg) =>
            {
                statistics(GETGANGLIST);
                if (result == 0)
                {
                    var entity = JsonUtility.FromJson<GangInfoListEntity>(msg);
                    onSuccess?.Invoke(entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFaill?.Invoke(result);

                }

            }, 0);
        }

        
        /// <summary>
        /// Looks up a gang by id. The caller's global id is sent under the key myglobId, which is
        /// spelled differently from the myGloblId used elsewhere; keys go to the server exactly as
        /// written.
        /// </summary>
        public static void searchGangById(string myglobId,int gangId, Action<GangInfoEntity> onSuccess, Action<int> onFaill)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("gangId", gangId);
			form.AddField("myglobId", myglobId);
            DataNetManager.SendMsg(serverAddress, SEARCHGANGBYID, form, (result, msg) =>
            {
                statistics(SEARCHGANGBYID);
                if (result == 0)
                {
                    var entity = JsonUtility.FromJson<GangInfoEntity>(msg);
                    onSuccess?.Invoke(entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFaill?.Invoke(result);

                }

            }, 0);
        }

        /// <summary>
        /// Convenience overload that sends an empty myglobId.
        /// </summary>
        public static void searchGangById(int gangId, Action<GangInfoEntity> onSuccess, Action<int> onFaill)
        {
            searchGangById("",gangId,onSuccess,onFaill);
        }

        
        /// <summary>
        /// 解散帮会
        /// </summary>
        /// <param name="onFinish"></param>
        public static void delGang( Action<int> onFinish)
        {
            if (ACTIVITYID == 0)
            {
                Debug.Log("需要初始化帮会活动id");
                onFinish?.Invoke(10024);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("myGloblId", MYGLOBLID);
            // The key is spelled activitId here and in getGangBattleInfo, but activityId in the
            // other fight calls.
            form.AddField("activitId", ACTIVITYID);
            DataNetManager.SendMsg(serverAddress, DELGANG, form, (result, msg) =>
            {
                statistics(DELGANG);
                if (result == 0)
                {
                    onFinish?.Invoke(result);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(result);

                }

            }, 0);
        }
		#region 帮会消息

		/// <summary>
		/// 帮会消息
		/// </summary>
        public static void getGangTipsList(string globalId,Action<int,GangTipsEntityList> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("globalId", globalId);
            DataNetManager.SendMsg(serverAddress, GETGANGTIPSLIST, form, (result, msg) =>
            {
                statistics(GETGANGTIPSLIST);
                if (result == 0)
                {
                    var entity = JsonUtility.FromJson<GangTipsEntityList>(msg);
                    onFinish?.Invoke(result, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(result,null);

                }
            }, 0);
        }
        /// <summary>
        /// 基本信息
        /// </summary>
        /// <param name="globalId"></param>
        /// <param name="onFinish"></param>
        public static void checkMemberIdEntity(string globalId, Action<int, SimpleGangMemberInfo> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("globalId", globalId);
            DataNetManager.SendMsg(serverAddress, CHECKMEMBERIDENTITY, form, (result, msg) =>
            {
                statistics(CHECKMEMBERIDENTITY);
                if (result == 0)
                {
                    var entity = JsonUtility.FromJson<SimpleGangMemberInfo>(msg);
                    onFinish?.Invoke(result, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(result,null);

                }

            }, 0);
        }
        #endregion

        /// <summary>
        /// 创建帮会
        /// </summary>
        /// <param name="gameUserName">用户名称</param>
        /// <param name="gangName">帮会名字</param>
        /// <param name="serverName">服务器名称</param>
        /// <param name="enterCondition">条件</param>
        /// <param name="notice">公告 长度小于等于50</param>
        /// <param name="onFinish"></param>
        public static void createGang(string gameUserName, string gangName, string serverName, EnterGangCondtion enterCondition, string notice, Action<int> onFinish)
        {
            createGang(gameUserName, gangName, serverName, enterCondition, notice, "", 0, onFinish);
        }

        public static void createGang(string gameUserName, string gangName, string serverName, EnterGangCondtion enterCondition, string notice, string introduce, int masterLv, Action<int> onFinish)
        {
            createGang(gameUserName, gangName, serverName, enterCondition, notice, introduce, masterLv, "",  onFinish);
        }

        /// <summary>
        /// Full create request. The creator is the stored MYGLOBLID, which is not checked here.
        /// enterCondition is sent as its integer value.
        /// </summary>
        public static void createGang(string gameUserName, string gangName, string serverName, EnterGangCondtion enterCondition, string notice,
            string introduce, int masterLv, string playerHead, Action<int> onFinish)
        {

            MyWWWForm form = new MyWWWForm();
            form.AddField("myGlobalId", MYGLOBLID);
            form.AddField("gameUserName", gameUserName);
            form.AddField("gangName", gangName);
            form.AddField("serverName", serverName);
            form.AddField("enterCondition", (int)enterCondition);
            // The summary limits notice to 50 characters, but no length check happens before
            // sending.
            form.AddField("notice", notice);
            form.AddField("introduce", introduce);
            form.AddField("masterLv", masterLv);
            form.AddField("playerHead", playerHead);
            DataNetManager.SendMsg(serverAddress, CREATEGANG, form, (result, msg) =>
            {
                statistics(CREATEGANG);
                if (result == 0)
                {
                    onFinish?.Invoke(result);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(result);

                }

            }, 0);
        }

        /// <summary>
        /// Lists applications to the player's gang through the stored MYGANGID. There is no zero
        /// check, so before initialization the request carries gang id 0.
        /// </summary>
        public static void getApplyList(Action<int, GangOptMsgListEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("gangId", MYGANGID);
            DataNetManager.SendMsg(serverAddress, GETAPPLYLIST, form, (result, msg) =>
            {
                statistics(GETAPPLYLIST);
                if (result == 0)
                {
                    var entity = JsonUtility.FromJson<GangOptMsgListEntity>(msg);
                    onFinish?.Invoke(result, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(result, null);

                }

            }, 0);
        }

        /// <summary>
        /// 我申请过的
        /// </summary>
        /// <param name="onFinish"></param>
        public static void getMyApplyList(Action<int, GangOptMsgListEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("myGloblId", MYGLOBLID);
            DataNetManager.SendMsg(serverAddress, GETMYAPPLYLIST, form, (result, msg) =>
            {
                statistics(GETMYAPPLYLIST);
                if (result == 0)
                {
                    var entity = JsonUtility.FromJson<GangOptMsgListEntity>(msg);
                    onFinish?.Invoke(result, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(result, null);

                }

            }, 0);
        }


        /// <summary>
        /// Invitations by player: the global id is filled in and gangId is sent as 0. The overload
        /// below does the reverse, so each request carries one real key and one blank key.
        /// </summary>
        public static void getInvitList(string myGloblId, Action<int, GangOptMsgListEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("myGloblId", myGloblId);
            form.AddField("gangId", 0);
            DataNetManager.SendMsg(serverAddress, GETINVITLIST, form, (result, msg) =>
            {
                statistics(GETINVITLIST);
                if (result == 0)
                {
                    var entity = JsonUtility.FromJson<GangOptMsgListEntity>(msg);
                    onFinish?.Invoke(result, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(result, null);

                }

            }, 0);
        }

        /// <summary>
        /// 管理员用
        /// </summary>
        /// <param name="onFinish"></param>
        public static void getInvitList(int gangId, Action<int, GangOptMsgListEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("myGloblId", "");
            form.AddField("gangId", gangId);
            DataNetManager.SendMsg(serverAddress, GETINVITLIST, form, (result, msg) =>
            {
                statistics(GETINVITLIST);
                if (result == 0)
                {
                    var entity = JsonUtility.FromJson<GangOptMsgListEntity>(msg);
                    onFinish?.Invoke(result, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(result, null);

                }

            }, 0);
        }

        /// <summary>
        /// Overloads default playerLv to 0 and then playerHead to an empty string before reaching
        /// the full request.
        /// </summary>
        public static void applyEnterGang(int gangId, string gangName, string gameUserName, string serverName, Action<int> onFinish)
        {
            applyEnterGang(gangId, gangName, gameUserName, serverName, 0, onFinish);
        }

        public static void applyEnterGang(int gangId, string gangName, string gameUserName, string serverName, int playerLv, Action<int> onFinish)
        {
            applyEnterGang(gangId, gangName, gameUserName, serverName, playerLv, "", onFinish);
        }

        public static void applyEnterGang(int gangId, string gangName, string gameUserName, string serverName, int playerLv, string playerHead, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("gangId", gangId);
            form.AddField("gangName", gangName);
            // The applicant is always the stored MYGLOBLID, not a parameter.
            form.AddField("globlId", MYGLOBLID);
            form.AddField("gameUserName", gameUserName);
            form.AddField("serverName", serverName);
            form.AddField("playerLv", playerLv);
            form.AddField("playerHead", playerHead);
            DataNetManager.SendMsg(serverAddress, APPLYENTERGANG, form, (result, msg) =>
            {
                statistics(APPLYENTERGANG);
                if (result == 0)
                {
                    onFinish?.Invoke(result);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(result);

                }

            }, 0);
        }

        /// <summary>
        /// Overloads default the invited player's level to 0 and head to an empty string.
        /// </summary>
        public static void invitEnterGang(string invitGloblId, string invitUserName, string invitServerName, Action<int> onFinish)
        {
            invitEnterGang(invitGloblId, invitUserName, invitServerName, 0, onFinish);
        }


        public static void invitEnterGang(string invitGloblId, string invitUserName, string invitServerName, int invitPlayerLv, Action<int> onFinish)
        {
            invitEnterGang(invitGloblId, invitUserName, invitServerName, invitPlayerLv, "", onFinish);
        }

        public static void invitEnterGang(string invitGloblId, string invitUserName, string invitServerName, int invitPlayerLv, string invitPlayerHead, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            // The inviting member is the stored MYMEMBERID, with no zero check here.
            form.AddField("myMemberId", MYMEMBERID);
            form.AddField("invitGloblId", invitGloblId);
            form.AddField("invitUserName", invitUserName);
            form.AddField("invitServerName", invitServerName);
            form.AddField("invitPlayerLv", invitPlayerLv);
            form.AddField("invitPlayerHead", invitPlayerHead);
            DataNetManager.SendMsg(serverAddress, INVITENTERGANG, form, (result, msg) =>
            {
                statistics(INVITENTERGANG);
                if (result == 0)
                {
                    onFinish?.Invoke(result);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(result);

                }

            }, 0);
        }

        /// <summary>
        /// Answers an application or invitation message identified by optMsgId. optType is sent as
        /// given, and the acting player is MYGLOBLID.
        /// </summary>
        public static void agreeEnterGang(int optMsgId, int optType, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("myGloblId", MYGLOBLID);
            form.AddField("optType", optType);
            form.AddField("optMsgId", optMsgId);
            DataNetManager.SendMsg(serverAddress, AGREEENTERGANG, form, (result, msg) =>
            {
                statistics(AGREEENTERGANG);
                if (result == 0)
                {
                    onFinish?.Invoke(result);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(result);

                }

            }, 0);
        }


		/// <summary>
		///  目前按现在限制规则和客户端规则 只取50条成员升级日志
		/// </summary>
		public static void getGangNewUpLog(Action<int, GangMemberUpLogListEntity> onFinish)
		{
			MyWWWForm form = new MyWWWForm();
			form.AddField("gangId", MYGANGID);
			DataNetManager.SendMsg(serverAddress, GETGANGNEWUPLOG, form, (result, msg) =>
			{
				statistics(GETGANGNEWUPLOG);
				if (result == 0)
				{
					var entity = JsonUtility.FromJson<GangMemberUpLogListEntity>(msg);
					onFinish?.Invoke(result, entity);
				}
				else
				{
					Debug.Log(msg);
					onFinish?.Invoke(result, null);

				}

			}, 0);
		}

		/// <summary>
		/// Updates the notice as member MYMEMBERID. On success the callback gets an empty string
		/// instead of the server text; on failure it gets the server message.
		/// </summary>
		public static void setGangNotice(string setNotice, Action<int, string> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("myGangMemberId", MYMEMBERID);
            form.AddField("gangNotice", setNotice);
            DataNetManager.SendMsg(serverAddress, SETGANGNOTICE, form, (code, msg) =>
            {
                statistics(SETGANGNOTICE);
                if (code == 0)
                {
                    onFinish?.Invoke(code, "");
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code, msg);
                }

            }, 0);
        }
		/// <summary>
		/// Same pattern as setGangNotice, but for the introduction text.
		/// </summary>
		public static void setGangIntroduce(string introduce, Action<int, string> onFinish)
		{
			MyWWWForm form = new MyWWWForm();
			form.AddField("myGangMemberId", MYMEMBERID);
			form.AddField("introduce", introduce);
			DataNetManager.SendMsg(serverAddress, SETGANGINTRODUCE, form, (code, msg) =>
			{
				statistics(SETGANGINTRODUCE);
				if (code == 0)
				{
					onFinish?.Invoke(code, "");
				}
				else
				{
					Debug.Log(msg);
					onFinish?.Invoke(code, msg);
				}

			}, 0);
		}

		/// <summary>
		/// Changes the gang's entry condition. The enum goes out as its integer under the key
		/// upEnterGangCond.
		/// </summary>
		public static void upEnterGangCond(EnterGangCondtion enterGangCond, Action<int, string> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("myMemberId", MYMEMBERID);
            form.AddField("upEnterGangCond", (int)enterGangCond);
            DataNetManager.SendMsg(serverAddress, UPGANGENTERCOND, form, (code, msg) =>
            {
                statistics(UPGANGENTERCOND);
                if (code == 0)
                {
                    onFinish?.Invoke(code, "");
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code, msg);
                }

            }, 0);
        }

		


        #region 帮会Buff

        /// <summary>
        /// Fetches the full buff list. It sends a null form, so the request carries no fields.
        /// </summary>
        public static void getAllGangBuff(Action<int, GangBufferListEntity> onFinish)
        {
            DataNetManager.SendMsg(serverAddress, GETALLGANGBUFF, (MyWWWForm)null, (code, msg) =>
            {
                statistics(GETALLGANGBUFF);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangBufferListEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code, null);

                }

            }, 0);
        }

        /// <summary>
        /// Overload that sends an empty playerHead.
        /// </summary>
        public static void updateMemberInfo(int memberId, int playerLv, string gameUserName,Action<int> onFinish)
        {
            updateMemberInfo(memberId,playerLv,gameUserName,"",onFinish);
        }

        /// <summary>
        /// Updates name, level and head for an explicit member id. The callback receives only the
        /// result code.
        /// </summary>
        public static void updateMemberInfo(int memberId, int playerLv, string gameUserName, string playerHead,Action<int> onFinish)
        {

            MyWWWForm form = new MyWWWForm();
            form.AddField("memberId", memberId);
            form.AddField("playerLv", playerLv);
            form.AddField("gameUserName", gameUserName);
            form.AddField("playerHead", playerHead);
            DataNetManager.SendMsg(serverAddress, UPDATEMEMBERINFO, form, (code, msg) =>
            {
                statistics(UPDATEMEMBERINFO);
                if (code == 0)
                {
                    onFinish?.Invoke(code);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code);
                }

            }, 0);
        }

        /// <summary>
        /// Sends a score for the stored MYMEMBERID and fails locally with code 1 if that id is 0.
        /// </summary>
        public static void updateMemberScoring(int scoring, Action<int> onFinish)
        {
            if (MYMEMBERID == 0)
            {
                Debug.Log("未初始帮会参数");
                onFinish?.Invoke(1);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("myMemberId", MYMEMBERID);
            form.AddField("scoring", scoring);
            DataNetManager.SendMsg(serverAddress, UPDATEMEMBERSCORING, form, (code, msg) =>
            {
                statistics(UPDATEMEMBERSCORING);
                if (code == 0)
                {
                    onFinish?.Invoke(code);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code);
                }

            }, 0);
        }
        /// <summary>
        /// Fetches the active buffs. The guard checks only MYMEMBERID, so MYGANGID is sent even
        /// when it is 0.
        /// </summary>
        public static void getGangActivBuff(Action<int, GangActivBuffListEntity> onFinish)
        {
            if (MYMEMBERID == 0)
            {
                Debug.Log("未初始帮会参数");
                onFinish?.Invoke(1, null);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("gangId", MYGANGID);
            form.AddField("myMemberId", MYMEMBERID);
            DataNetManager.SendMsg(serverAddress, GETGANGACTIVBUFF, form, (code, msg) =>
            {
                statistics(GETGANGACTIVBUFF);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangActivBuffListEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log(msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);
        }

		#endregion


		#region  帮会战相关接口

		/// <summary>
		/// 获取帮战的匹配进度
		/// </summary>
		/// <param name="onFinish"></param>
		public static void getMatchInfo(Action<int, GangMatchEntity> onFinish)
        {
            if (ACTIVITYID == 0)
            {
                Debug.Log("未初始化帮战活动ID");
                // 10024 is the local code this class uses for a missing activity id. The request
                // is not sent.
                onFinish?.Invoke(10024, null);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("activityId", ACTIVITYID);
            form.AddField("gangId", MYGANGID);
            DataNetManager.SendMsg(serverAddress, GETMATCHINFO, form, (code, msg) =>
            {
                statistics(GETMATCHINFO);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangMatchEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log(code + ":" + msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);

        }

        /// <summary>
        /// 开始匹配
        /// </summary>
        /// <param name="onFinish"></param>
        public static void startMatchFight(Action<int> onFinish)
        {

			if (ACTIVITYID == 0)
			{
				Debug.Log("未初始化帮战活动ID");
				onFinish?.Invoke(10024);
				return;
			}
			MyWWWForm form = new MyWWWForm();
			form.AddField("activityId", ACTIVITYID);
			form.AddField("myMemberId", MYMEMBERID);
            DataNetManager.SendMsg(serverAddress, STARTMATCHFIGHT, form, (code, msg) =>
            {
                statistics(STARTMATCHFIGHT);
                if (code == 0)
                {
                    onFinish?.Invoke(code);
                }
                else
                {
                    Debug.Log(code + ":" + msg);
                    onFinish?.Invoke(code);
                }

            }, 0);
        }


        /// <summary>
        /// Uploads this player's data under a numeric type. The result code always reaches the
        /// callback, and only failures are logged.
        /// </summary>
        public static void saveMemberBD(int type, string myData, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("myGloblId", MYGLOBLID);
            form.AddField("type", type);
            form.AddField("data", myData);
			DataNetManager.SendMsg(serverAddress, SAVEMEMBERBD, form, (code, msg) =>
            {
                statistics(SAVEMEMBERBD);
                if (code != 0)
                {
                    Debug.Log("保存失败" + msg);
                }
                onFinish?.Invoke(code);

            }, 0);
        }

        /// <summary>
        /// 通过全局Id获得 上次活动的帮会BD
        /// </summary>
        /// <param name="globlId"></param>
        /// <param name="onFinish"></param>
        public static void getGangDBByGlobId(string globlId,Action<int, GangFightBDEntity> onFinish)
        {
            if (globlId == null || globlId.Equals(""))
            {
                Debug.Log("参数不正确");
                onFinish?.Invoke(1, null);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("myGloblId", globlId);
            DataNetManager.SendMsg(serverAddress, GETGANGBDBYGLOBID, form, (code, msg) =>
            {
                statistics(GETGANGBDBYGLOBID);
                if (code == 0)
                {
                    var entity =  JsonUtility.FromJson<GangFightBDEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log("全局id获取BD失败:" + code + "->msg:" + msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);




        }

        /// <summary>
        /// 通过帮会Id获得当前活动的 某人的BD
        /// </summary>
        /// <param name="bdId"></param>
        /// <param name="onFinish"></param>
        public static void getGangDBById(int bdId, Action<int, GangFightBDEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("bdId", bdId);
            DataNetManager.SendMsg(serverAddress, GETGANGDBBYID, form, (code, msg) =>
            {
                statistics(GETGANGDBBYID);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangFightBDEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log("全局id获取BD失败:" + code + "->msg:" + msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);




        }

        /// <summary>
        /// Fetches every entry saved for the stored gang and fails with code 1 if MYGANGID is 0.
        /// </summary>
        public static void getGangAllBD(Action<int, GangFightBDListEntity> onFinish)
        {
            if (MYGANGID == 0)
            {
                Debug.Log("没有找到我的帮会信息");
                onFinish?.Invoke(1, null);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("gangId", MYGANGID);
            DataNetManager.SendMsg(serverAddress, GETGANGALLBD, form, (code, msg) =>
            {
                statistics(GETGANGALLBD);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangFightBDListEntity>(msg);

                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log("获取帮会所有BD失败" + code);
                    onFinish?.Invoke(code, null);
                }

            }, 0);
        }

        /// <summary>
        /// Cancels matching. The activity id is checked first, with code 10024, and then the member
        /// id, with code 1, so a caller missing both sees 10024.
        /// </summary>
        public static void cancelMath(Action<int> onFinish)
        {
            if (ACTIVITYID == 0)
            {
                Debug.Log("没有初始化帮战活动id");
                onFinish?.Invoke(10024);
                return;
            }
            if (MYMEMBERID == 0)
            {
                Debug.Log("我帮会成员id");
                onFinish?.Invoke(1);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("activityId", ACTIVITYID);
            form.AddField("myMemberId", MYMEMBERID);
            DataNetManager.SendMsg(serverAddress, CANCELMATH, form, (code, msg) =>
            {
                statistics(CANCELMATH);
                if (code == 0)
                {

                    onFinish?.Invoke(code);
                }
                else
                {
                    Debug.Log("取消帮战失败" + code);
                    onFinish?.Invoke(code);
                }

            }, 0);
        }

        /// <summary>
        /// Fetches a battle by explicit id. Unlike getGangBattleInfo, it leaves the stored battle
        /// and enemy ids unchanged.
        /// </summary>
        public static void getGangBattleInfoById(int battleId, Action<int, GangBattleEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("battleId", battleId);
            DataNetManager.SendMsg(serverAddress, GETGANGBATTLEINFOBYID, form, (code, msg) =>
            {
                statistics(GETGANGBATTLEINFOBYID);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangBattleEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log("获取对战信息失败:" + msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);
        }

        /// <summary>
        /// Fetches the current battle for the stored gang and activity. Either id being 0 gives
        /// 10024 without a request.
        /// </summary>
        public static void getGangBattleInfo(Action<int, GangBattleEntity> onFinish)
        {
            if (MYGANGID == 0 || ACTIVITYID == 0)
            {
                Debug.Log("找不到帮会或帮战活动");
                onFinish?.Invoke(10024, null);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("activitId", ACTIVITYID);
            form.AddField("myGangId", MYGANGID);
            DataNetManager.SendMsg(serverAddress, GETGANGBATTLEINFO, form, (code, msg) =>
            {
                statistics(GETGANGBATTLEINFO);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangBattleEntity>(msg);
                    // This and the next line record the battle state that getGangStrongholdInfo
                    // and saveGangFightRecord read, so this call has to succeed before them.
                    MYGANGBATTLEID = entity.id;
                    // Whichever side is not MYGANGID becomes the enemy. For example, with MYGANGID
                    // 5, oneGangId 5 and twoGangId 9, ENEMYGANGID becomes 9; if MYGANGID matched
                    // neither side, oneGangId would be chosen.
                    ENEMYGANGID = entity.oneGangId == MYGANGID ? entity.twoGangId : entity.oneGangId;
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log("获取对战信息失败:" + msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);
        }

        /// <summary>
        /// Fetches one side's strongholds in the current battle. It needs both MYGANGBATTLEID and
        /// MYGANGID, and fails with code 1 otherwise.
        /// </summary>
        public static void getGangStrongholdInfo(StrongholdType strongholdType, Action<int, GangStrongholdEntity> onFinish)
        {
            if (MYGANGBATTLEID == 0 || MYGANGID == 0)
            {
                Debug.Log("找不到对战信息或帮会信息");
                onFinish?.Invoke(1, null);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            // The battle id goes out under the key battileId as written.
            form.AddField("battileId", MYGANGBATTLEID);

            // MYSTRONGHOLD sends the player's own gang id; any other StrongholdType sends
            // ENEMYGANGID. With the example above, those are 5 and 9.
            if (strongholdType == StrongholdType.MYSTRONGHOLD)
            {
                form.AddField("gangId", MYGANGID);
            }else
            {
                form.AddField("gangId", ENEMYGANGID);
            }
            DataNetManager.SendMsg(serverAddress, GETGANGSTRONGHOLDINFO, form, (code, msg) =>
            {
                statistics(GETGANGSTRONGHOLDINFO);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangStrongholdEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log("获取据点信息失败:" + msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);
        }

        /// <summary>
        /// Fetches the fight records of a battle by explicit id.
        /// </summary>
        public static void getGangFightRecordByBattleId(int battleId, Action<int, GangFightRecordListEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("battleId", battleId);
            DataNetManager.SendMsg(serverAddress, GETGANGFIGHTRECORDBYBATTLEID, form, (code, msg) =>
            {
                statistics(GETGANGFIGHTRECORDBYBATTLEID);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangFightRecordListEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log("获取记录失败code:" + code + "->msg:" + msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);
        }



        /// <summary>
        /// 获取所有帮战记录
        /// </summary>
        /// <param name="onFinish"></param>
        public static void getGangFightRecord(int gangId,Action<int, GangFightRecordListEntity> onFinish)
        {
            if (ACTIVITYID == 0)
            {
                Debug.Log("帮战获得未初始化");
                onFinish?.Invoke(10024, null);
                return;
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("gangId", gangId);
            form.AddField("activityId", ACTIVITYID);
            DataNetManager.SendMsg(serverAddress, GETGANGFIGHTRECORD, form, (code, msg) =>
            {
                statistics(GETGANGFIGHTRECORD);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangFightRecordListEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    Debug.Log("获取记录失败code:" + code + "->msg:" + msg);
                    onFinish?.Invoke(code, null);
                }

            }, 0);
        }

		/// <summary>
		/// Overload that uses the stored MYGANGID without a zero check.
		/// </summary>
		public static void getGangFightRankByGangId(Action<int, GangFightRankEntity> onFinish)
		{
			getGangFightRankByGangId(MYGANGID, onFinish);
		}

		/// <summary>
		/// Requests a gang's rank. Failures are not logged here, and the callback gets null.
		/// </summary>
		public static void getGangFightRankByGangId(int gangId, Action<int, GangFightRankEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("gangId", gangId);
           
            DataNetManager.SendMsg(serverAddress, GETGANGFIGHTRANKBYGANGID, form, (code, msg) =>
            {
                statistics(GETGANGFIGHTRANKBYGANGID);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangFightRankEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    onFinish?.Invoke(code, null);
                }
            }, 0);

        }

        /// <summary>
        /// Variant that names the activity explicitly instead of relying on stored state.
        /// </summary>
        public static void getGangFightRankByGangIdNew(int gangId, int activityId, Action<int, GangFightRankEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("gangId", gangId);
            form.AddField("activityId", activityId);

            DataNetManager.SendMsg(serverAddress, GETGANGFIGHTRANKBYGANGIDNEW, form, (code, msg) =>
            {
                statistics(GETGANGFIGHTRANKBYGANGIDNEW);
                if (code == 0)
                {
                    var entity = JsonUtility.FromJson<GangFightRankEntity>(msg);
                    onFinish?.Invoke(code, entity);
                }
                else
                {
                    onFinish?.Invoke(code, null);
                }
            }, 0);

        }

        /// <summary>
        /// Passes ACTIVITYID as it stands, which is 0 if initGangFightParame was never called.
        /// </summary>
        public static void getGangFightRank(Action<int, GangFightRankListEntity> onFinish)
        {
            getGangFightRank(ACTIVITYID, onFinish);
        }

		/// <summary>
		/// Fetches the rank list for an activity. The stored MYGANGID is sent under myGangId
		/// alongside it.
		/// </summary>
		public static void getGangFightRank(int activityId, Action<int, GangFightRankListEntity> onFinish)
		{
			MyWWWForm form = new MyWWWForm();
			form.AddField("activityId", activityId);
			form.AddField("myGangId", MYGANGID);
			DataNetManager.SendMsg(serverAddress, GETGANGFIGHTRANK, form, (code, msg) =>
			{
				statistics(GETGANGFIGHTRANK);
				if (code == 0)
				{
					var entity = JsonUtility.FromJson<GangFightRankListEntity>(msg);
					onFinish?.Invoke(code, entity);
				}
				else
				{
					onFinish?.Invoke(code, null);
				}

			}, 0);
		}




		/// <summary>
		/// 保存帮战记录
		/// </summary>
		/// <param name="gangStrongNum">攻击的据点</param>
		/// <param name="nullStarNum">通过的关卡</param>
		/// <param name="showData">上阵的人（6个英雄的BD，1个助战英雄的BD）</param>
        /// <param name="killNum">英雄击杀副将数量</param>
		/// <param name="onFinish"></param>
        public static void saveGangFightRecord(int gangStrongNum, int nullStarNum, string showData, int killNum, Action<int,string> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("mygangId", MYGANGID);
            form.AddField("gangBattleId", MYGANGBATTLEID);
            form.AddField("myGloblId", MYGLOBLID);
            form.AddField("gangStrongNum", gangStrongNum);
            // The nullStarNum parameter is sent under the key starNum.
            form.AddField("starNum", nullStarNum);
            form.AddField("showData", showData);
            form.AddField("killNum", killNum);
			DataNetManager.SendMsg(serverAddress, SAVEGANGFIGHTRECORD, form, (code, msg) =>
            {
                statistics(SAVEGANGFIGHTRECORD);
                if (code != 0)
                {
                    Debug.Log("保存失败code:" + code + "->msg:" + msg);
                }
                // The callback gets the code and the server message in both outcomes, and failures
                // are also logged.
                onFinish?.Invoke(code,msg);

            }, 0);
        }

        /// <summary>
        /// Overload that sends a killNum of 0.
        /// </summary>
        public static void saveGangFightRecord(int gangStrongNum, int starNum, string showData, Action<int, string> onFinish)
        {
            saveGangFightRecord(gangStrongNum, starNum, showData, 0,onFinish);
        }
		/// <summary>
		/// 替换防守降杀，英雄英雄
		/// </summary>
		/// <param name="strongholdId"></param>
		/// <param name="strongNum"></param>
		/// <param name="defenseDatas"></param>
		/// <param name="otherData"></param>
		/// <param name="onFinish"></param>
		public static void replaceDefense(int strongholdId, int strongNum, List<GangFightDefenseData> defenseDatas, string otherData, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("strongholdId", strongholdId);
            form.AddField("strongNum", strongNum);

            // The list is wrapped in ReplaceDefenseDataList because JsonUtility.ToJson cannot
            // serialize a bare List as the top-level value; the JSON therefore has a defenseDatas
            // property holding the array.
            ReplaceDefenseDataList defDataList = new ReplaceDefenseDataList();
            defDataList.defenseDatas = defenseDatas;
            form.AddField("defenseData", JsonUtility.ToJson(defDataList));
            form.AddField("otherData", otherData);
            DataNetManager.SendMsg(serverAddress, REPLACEDEFENSE, form, (code, msg) =>
            {
                statistics(REPLACEDEFENSE);
                if (code != 0)
                {
                    Debug.Log("保存失败code:" + code + "->msg:" + msg);
                }
                onFinish?.Invoke(code);

            }, 0);
        }

        /// <summary>
        /// Places one saved entry at a position in a stronghold. The bdId parameter goes out under
        /// the key dbId.
        /// </summary>
        public static void configDefense(int strongholdId, int strongNum, int bdId, int pos, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("strongholdId", strongholdId);
            form.AddField("strongNum", strongNum);
            form.AddField("dbId", bdId);
            form.AddField("pos", pos);

            DataNetManager.SendMsg(serverAddress, CONFIGDEFENSE, form, (code, msg) =>
            {
                statistics(CONFIGDEFENSE);
                if (code != 0)
                {
                    Debug.Log("保存失败code:" + code + "->msg:" + msg);
                }
                onFinish?.Invoke(code);

            }, 0);
        }

        /// <summary>
        /// Reports an attack on a stronghold, sending MYGANGID under the key myGlobalId together
        /// with the stronghold id and number; failures are logged and the code is always forwarded.
        /// </summary>
        public static void attackStronghold(int strongholdId, int strongNum,  Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("myGlobalId", MYGANGID);
            form.AddField("strongholdId", strongholdId);
            form.AddField("strongNum", strongNum);
            DataNetManager.SendMsg(serverAddress, ATTACKSTRONGHOLD, form, (code, msg) =>
            {
                statistics(ATTACKSTRONGHOLD);
                if (code != 0)
                {
                    Debug.Log("进攻失败code:" + code + "->msg:" + msg);
                }
                onFinish?.Invoke(code);

            }, 0);
        }

        #endregion

    }
}
