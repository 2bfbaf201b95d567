/*
 * Runs a Unity test harness that drives the gang, chat, account, first-kill and boss-hunting
 * network calls from the Inspector. On Start it points the gateway at localPath and asks for
 * maintenance information. If no maintenance is running, it fetches and logs the server list.
 * After that, Update watches the public debug flags: it clears each flag that is set and calls its
 * matching send method once. The send methods read the public parameter fields and store replies
 * in the public result fields, so some calls depend on earlier ones, such as GetUsersList filling
 * gameUsers before any call that indexes gameUsers[0].
 */
using Coffee.UIExtensions;
using Network;
using Network.Msg;
using FENNERA;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// As a MonoBehaviour this runs only when attached to a GameObject. Unity invokes Start once
    /// and Update every frame, and the public serializable fields below can be edited in the
    /// Inspector to set request parameters or inspect results.
    /// </summary>
    public class GangTestNet :  MonoBehaviour
    {
        /// <summary>
        /// Default gateway address. A value set in the Inspector replaces it before Start reads it
        /// and passes it to DataNetConfig.
        /// </summary>
        public string localPath = "http://localhost:8080/NetGate";
        private void Start()
        {
            // The gateway address is set before the maintenance request below, which is the first
            // gateway call this component makes.
            DataNetConfig.Instance.SetNetGateUrl(localPath);
            Debug.Log("使用本地网关地址11:"+ localPath);
            // Only a result of 0 is examined further. A null message, or a leftSeconds of 0 or
            // less, means no maintenance, and only then is the server list requested. For example,
            // leftSeconds = 120 logs the begin and end times and stops. Any nonzero result logs
            // just the code.
            NetGateDao.GetMaintainMsg((result, maitanMsg) =>
            {
                Debug.Log("获取维护信息:" + result);
                if (result == 0)
                {
                    if (maitanMsg == null || maitanMsg.leftSeconds <= 0)
                    {
                      
                        Debug.Log("未在维护");
                        GetAllServers();
                        return;
                    }
                    else
                    {
                        Debug.Log("服务器维护中：" + maitanMsg.beginTime + "-" + maitanMsg.endTime);
                    }
                }
            });
        }

        public void GetAllServers()
        {
            // On result 0 it asks the returned model for its recommended server, then logs the
            // name and address of every entry in servers. The recommended server's fields are read
            // directly, so the reply is expected to contain one.
            NetGateDao.GetAllServers((result, sModle) =>
            {
                Debug.Log("获取所有服务器列表:" + result);
                if (result == 0)
                {
                    ServerEntity recommandServer = sModle.GetBestServer();
                    Debug.Log("推荐服务器为:" + recommandServer.serverName + "," + recommandServer.address);
                    for (int i = 0; i < sModle.servers.Count; i++)
                    {
                        ServerEntity se = sModle.servers[i];
                        Debug.Log(se.serverName + ":" + se.address);
                    }
                }
            });
        }

        public void loadGangServerUrl()
        {
            // Only a result above zero is treated as failure and logged as an error. A result of
            // 0, or any negative value, reaches the success log.
            GangNetDao.LoadGangServerUrl((result) =>
            {
                if (result > 0)
                {
                    Debug.LogError("加载公会服务器失败");
                    return;
                }
                Debug.Log("加载帮会服务器成功");
            });
        }

        /// <summary>
        /// account is used by the login, bind and third-party upload calls. globalId is overwritten
        /// by GetUsersList and is compared with member globlIds in sendGetMyGangInfo and sent by
        /// the tips, identity-check and BD lookups.
        /// </summary>
        public string account;
        public string globalId;
        /// <summary>
        /// sendSaveFirstKill and sendSaveAwardLog read only tagIds[0], so the list needs at least
        /// one entry for them. sendGetNewFirstKill sends the whole list.
        /// </summary>
        public List<string> tagIds = new List<string>();
        /// <summary>
        /// Written by sendGetMyGangInfo. gangId feeds initGangParame and sendGetGangSimpleMember;
        /// memberId feeds initGangParame only.
        /// </summary>
        public int gangId = 0;
        public int memberId = 0;

        /// <summary>
        /// version is sent with account login. serverName is sent with gang invitations and join
        /// applications, while sendCreateGang uses DataNetManager.nowServerName instead.
        /// </summary>
        public string version = "1.0.070";
        public string serverName = "n_server1";

        //================创建帮会参数==================================
        public string userName;
        /// <summary>
        /// createGangName and enterGangCond feed sendCreateGang, and enterGangCond also feeds
        /// sendUpGangEnterCond. applyEnterGangId and applyEnterGangName below feed
        /// sendApplyEnterGang.
        /// </summary>
        public string createGangName;
        public EnterGangCondtion enterGangCond;
        public int applyEnterGangId = 0;

        public string applyEnterGangName;
        /// <summary>
        /// invitGloblId and invitUserName feed sendInvitEnterGang. setMemberId and idEntity feed
        /// sendSetMemberIdentity.
        /// </summary>
        public string invitGloblId;
        public string invitUserName;
        public int setMemberId = 0;
        public GangIdentity idEntity;
        /// <summary>
        /// optMsgId is the message accepted by agreeEnterGang, removeMemberId is passed to
        /// sendRemoveGangMember, and getMemberId is passed to sendGetMemberById. sendGangChatMsg
        /// holds the text that SendGangChatMsg sends.
        /// </summary>
        public int optMsgId = 0;
        public int removeMemberId = 0;
        public int getMemberId = 0;
        public string sendGangChatMsg;
        /// <summary>
        /// bossActivityId is passed to the first-kill save, award-log and lookup calls. activityId
        /// is passed to initGangFightParame.
        /// </summary>
        public int bossActivityId = 1;
        public int activityId = 1;
        public int activBuffId = 0;

        //================帮会战==================================
        public int strongholdId = 0;
        /// <summary>
        /// strongholdId and strongholdNum are sent by the attack, defense-configuration and
        /// defense-replacement calls, and bdId and pos are added for defense configuration.
        /// strongholdNum is also matched against stronghold data ids in sendReplaceDefense.
        /// </summary>
        public int strongholdNum = 0;
        public int bdId = 0;
        public int pos = 0;
        /// <summary>
        /// Inspector trigger flags. Update checks each one every frame, sets it back to false and
        /// calls one method, so ticking a box sends one request. Boxes ticked in the same frame
        /// fire in the order Update tests them, which is not the declaration order.
        /// </summary>
        public bool debugInitGangService = false;
        public bool debugLoadGangAddress = false;
        public bool debugGetMyGangInfo = false;
        public bool debugGetGangList = false;
        public bool debugSendSearchGangById = false;
        public bool debugCreateGang = false;
        public bool debugApplayEnterGang = false;
        public bool debugInvitEnterGang = false;
        public bool debugGetApplyList = false;
        public bool debugGetMyApplyList = false;
        public bool debugGetInvitList = false;
        public bool debugAgreeEnterGang = false;
        public bool debugGetMemberList = false;
        public bool debugSetMemberIdentity = false;
        public bool debugRemoveMember = false;
        public bool debugGetGangMemberUpLog = false;
        public bool debugGameUserList = false;
        public bool debugBinAccount = false;
        public bool debugSysLogin = false;
        public bool debugAccountLogin = false;
        public bool debugUploadAgentData = false;
        public bool debugGetMemberById = false;
        public bool debugChatServer = false;
        public bool debugInitChatServer = false;
        public bool debugSendChatMsg = false;
        public bool debugTCPRegistHander = false;
        public bool debugSetNotice = false;
        public bool debugSetGangIntroduce = false;
        public bool debugUpEnterGangCond = false;
        public bool debugAllGangBuff = false;
        public bool debugGetGangActivBuff = false;
        public bool debugUpdateMembeScoring = false;
        public bool debugUpdateMemberInfo = false;
        public bool debugInitGangFightParame = false;
        public bool debugGetMatchInfo = false;
        public bool debugStartMatchFight = false;
        public bool debugDeleteThirdAccount = false;
        public bool debugSaveBD = false;
        public bool debugGetGangAllBD = false;
        public bool debugCancelMath = false;
        public bool debugGetGangBattleInfo = false;
        public bool debugGetGangBattleInfoById = false;
        public bool debugGetGangStrongholdInfo = false;
        public bool debugGetGangFightRecord = false;
        public bool debugGetGangFightRecordByBattleId = false;
        public bool debugGetGangFightRank = false;
        public bool debugGetGangFightRankByGangId = false;
        public bool debugConfigDefence = false;
        public bool debugAttackStronghold = false;
        public bool debugSaveGangFightRecord = false;
        public bool debugTestLog = false;
        public bool debugDelGang = false;
        public bool debugGetGangDBByGlobId = false;
        public bool debugGangDBById = false;
        public bool debugGetGangOnline = false;
        public bool debugReplaceDefense = false;
        public bool debugCheckMemberIdEntity = false;
        public bool debugGetGangTipsList = false;
        public bool debugLoadGameConfig = false;
        public bool debugSaveFirstKill = false;
        public bool debugGetNewFirstKill = false;
        public bool debugSaveAwardLog = false;
        public bool debugUpdateKillInfo = false;
        public bool debugDelAllBindAccount = false;
        public bool debugGetGangSimpleMember = false;
        public bool debugWeiHuMsg = false;
        public bool debugBossDamageRecord = false;
        public bool debugBossRank = false;
        public bool debugBossRankAll = false;

        public string searchGangByName;

        /// <summary>
        /// Result holders written by the callbacks. All of them except gameUsers and
        /// gangSimpleMemberDomain are assigned only on code 0, so a failed request leaves the
        /// previous contents in place. GetUsersList appends to gameUsers instead of replacing it.
        /// </summary>
        public List<GangBufferEntity> gangBuffers;
        public List<UserInfoEntity> gameUsers;
        public List<GangMemberEntity> gangMembers;
        public List<GangOptMsgEntity> applyList;
        public List<GangOptMsgEntity> myApplyList;
        public List<GangOptMsgEntity> invitList;
        public List<GangMemberUpLogEntity> memberUpLogs;
        public List<GangActivBuffEntity> activBuffs;
        public List<GangFightBDEntity> gangAllbds;
        public List<GangFightRankEntity> gangFightRanks;
        public GangFightRankEntity myRank;
        public List<GangFightRecordEntity> gangFightRecords;
        public List<GangSimpleMemberDomain> gangSimpleMemberDomain;
        public GangMemberEntity gangMemberEntity;
        public GangMatchEntity gangMatchInfo;
        public GangBattleEntity gangBattleEntity;
        public GangStrongholdEntity gangStrongholdEntity;
        public GangFightBDEntity gangFightBd;
        public FirstKillListEntity firstKillEntitys;
        /// <summary>
        /// Each flag is cleared before its method runs, so an exception thrown by that method does
        /// not make the same request repeat on the next frame.
        /// </summary>
        void Update()
        {
            if (debugWeiHuMsg)
            {
                debugWeiHuMsg = false;
                sendWeiHu();
            }
            if (debugDelGang)
            {
                debugDelGang = false;
                sendDelGang();
            }
            //===========================================
            if (debugAccountLogin)
            {
                debugAccountLogin = false;
                // The best server is taken from NetGateDao.serverUrlsModel at the moment the flag
                // is seen, so that model has to hold a server list by then. DoLogin then runs as a
                // coroutine on this component.
                StartCoroutine(DoLogin(NetGateDao.serverUrlsModel.GetBestServer().address));
            }
            //===========================================
            if (debugGameUserList)
            {
                debugGameUserList = false;
                // Loads the role list that fills gameUsers, globalId and userName, which several
                // later requests read.
                GetUsersList();
            }
            //===========================================
            if (debugLoadGangAddress)
            {
                debugLoadGangAddress = false;
                loadGangServerUrl();
            }
            //===========================================
            if (debugCreateGang)
            {
                debugCreateGang = false;
                sendCreateGang();
            }
            //===========================================
            if (debugBinAccount)
            {
                debugBinAccount = false;
                BindToThirdPartAccount();
            }
            //===========================================
            if (debugSysLogin)
            {
                debugSysLogin = false;
                SystemLogin();
            }
            //===========================================
            if (debugUploadAgentData)
            {
                debugUploadAgentData = false;
                updateThirdData();
            }
            //===========================================
            if (debugSendSearchGangById)
            {
                debugSendSearchGangById = false;
                sendSearchGangById();
            }
            //===========================================
            if (debugGetGangList)
            {
                debugGetGangList = false;
                sendGetGangList();
            }
            //===========================================
            if (debugGetMyGangInfo)
            {
                debugGetMyGangInfo = false;
                // Refreshes gangId, memberId and gangMembers from the server.
                sendGetMyGangInfo();
            }
            //===========================================
            if (debugInitGangService)
            {
                debugInitGangService = false;
                // initGangParame sends gangId and memberId, which sendGetMyGangInfo fills in. Run
                // that request first if those fields should reflect the server.
                initGangParame();
            }
            //===========================================
            if (debugApplayEnterGang)
            {
                debugApplayEnterGang = false;
                sendApplyEnterGang();
            }
            //===========================================
            if (debugInvitEnterGang)
            {
                debugInvitEnterGang = false;
                sendInvitEnterGang();
            }
            //===========================================
            if (debugGetApplyList)
            {
                debugGetApplyList = false;
                sendGetApplayList();
            }
            //===========================================
            if (debugGetMyApplyList)
            {
                debugGetMyApplyList = false;
                sendGetMyApplayList();
            }
            //===========================================
            if (debugGetInvitList)
            {
                debugGetInvitList = false;
                sendGetInvitList();
            }
            //===========================================
            if (debugAgreeEnterGang)
            {
                debugAgreeEnterGang = false;
                agreeEnterGang();
            }
            //===========================================
            if (debugGetMemberList)
            {
                debugGetMemberList = false;
                sendGetMemberList();
            }
            //===========================================
            if (debugRemoveMember)
            {
                debugRemoveMember = false;
                sendRemoveGangMember();
            }
            //===========================================
            if (debugGetGangMemberUpLog)
            {
                debugGetGangMemberUpLog = false;
                sendGetGangMemberUpLog();
            }
            //===========================================
            if (debugSetMemberIdentity)
            {
                debugSetMemberIdentity = false;
                sendSetMemberIdentity();
            }
            //===========================================
            if (debugGetMemberById)
            {
                debugGetMemberById = false;
                sendGetMemberById();
            }
            //===========================================
            if (debugChatServer)
            {
                debugChatServer = false;
                // Loads the chat server address. initChatServer, TCPRegistHander and
                // SendGangChatMsg below use the TCP client.
                sendLoadChatServer();
            }
            //===========================================
            if (debugInitChatServer)
            {
                debugInitChatServer = false;
                initChatServer();
            }
            //===========================================
            if (debugSendChatMsg)
            {
                debugSendChatMsg = false;
                SendGangChatMsg();
            }
            //===========================================
            if (debugTCPRegistHander)
            {
                debugTCPRegistHander = false;
                TCPRegistHander();
            }
            //===========================================
            if (debugSetNotice)
            {
                debugSetNotice = false;
                sendSetNotice();
            }
            //===========================================
            if (debugSetGangIntroduce)
            {
                debugSetGangIntroduce = false;
                sendSetGangIntroduce();
            }
            //===========================================
            if (debugUpEnterGangCond)
            {
                debugUpEnterGangCond = false;
                sendUpGangEnterCond();
            }
            //===========================================
            if (debugAllGangBuff)
            {
                debugAllGangBuff = false;
                sendAllGangBuff();
            }
            //===========================================
            if (debugGetGangActivBuff)
            {
                debugGetGangActivBuff = false;
                sendGetGangActivBuff();
            }
            //===========================================
            if (debugUpdateMembeScoring)
            {
                debugUpdateMembeScoring = false;
                updateMembeScoring();
            }
            //===========================================
            if (debugUpdateMemberInfo)
            {
                debugUpdateMemberInfo = false;
                updateMemberInfo();
            }
            //===========================================
            if (debugGetMatchInfo)
            {
                debugGetMatchInfo = false;
                sendMatchFight();
            }
            //===========================================
            if (debugInitGangFightParame)
            {
                debugInitGangFightParame = false;
                initGangFightParame();
            }
            //===========================================
            if (debugStartMatchFight)
            {
                debugStartMatchFight = false;
                sendStartMatchFight();
            }
            //===========================================
            if (debugDeleteThirdAccount)
            {
                debugDeleteThirdAccount = false;
                sendDeleteThirdAccount();
            }
            //===========================================
            if (debugSaveBD)
            {
                debugSaveBD = false;
                sendSaveDB();
            }
            //===========================================
            if (debugGetGangAllBD)
            {
                debugGetGangAllBD = false;
                sendGetGangAllBD();
            }
            //===========================================
            if (debugCancelMath)
            {
                debugCancelMath = false;
                sendCancelMath();
            }
            //===========================================
            if (debugGetGangBattleInfo)
            {
                debugGetGangBattleInfo = false;
                sendGetGangBattleInfo();
            }
            //===========================================
            if (debugGetGangBattleInfoById)
            {
                debugGetGangBattleInfoById = false;
                sendGetGangBattleInfoById();
            }
            //===========================================
            if (debugGetGangStrongholdInfo)
            {
                debugGetGangStrongholdInfo = false;
                sendGetGangStrongholdInfo();
            }
            //===========================================
            if (debugTestLog)
            {
                debugTestLog = false;
                sendTestLog();
            }
            //===========================================
            if (debugSaveGangFightRecord)
            {
                debugSaveGangFightRecord = false;
                sendSaveGangFightRecord();
            }
            //===========================================
            if (debugGetGangFightRank)
            {
                debugGetGangFightRank = false;
                sendGetGangFightRank();
            }
            //===========================================
            if (debugGetGangFightRankByGangId)
            {
                debugGetGangFightRankByGangId = false;
                sendGetGangFightRankByGangId();
            }
            //===========================================
            if (debugGetGangFightRecord)
            {
                debugGetGangFightRecord = false;
                sendGetGangFightRecord();
            }
            //===========================================
            if (debugGetGangFightRecordByBattleId)
            {
                debugGetGangFightRecordByBattleId = false;
                sendGetGangFightRecordByBattleId();
            }

            //===========================================
            if (debugConfigDefence)
            {
                debugConfigDefence = false;
                sendConfigDefence();
            }
            //===========================================
            if (debugAttackStronghold)
            {
                debugAttackStronghold = false;
                sendAttackStronghold();
            }
            //===========================================
            if (debugGetGangDBByGlobId)
            {
                debugGetGangDBByGlobId = false;
                sendGetGangBDByGloblId();
            }
            //===========================================
            if (debugGangDBById)
            {
                debugGangDBById = false;
                getGangDBById();
            }
            //===========================================
            if (debugGetGangOnline)
            {
                debugGetGangOnline = false;
                // Logs the online count and then closes the message server connection, so this
                // flag ends the TCP session.
                debugGetGangOnlineNum();
            }
            //===========================================
            if (debugReplaceDefense)
            {
                debugReplaceDefense = false;
                sendReplaceDefense();
            }
            if (debugCheckMemberIdEntity)
            {
                debugCheckMemberIdEntity = false;
                sendCheckMemberIdEntity();
            }
            if (debugGetGangTipsList)
            {
                debugGetGangTipsList = false;
                sendGetGangTipsList();
            }
            if (debugLoadGameConfig)
            {
                debugLoadGameConfig = false;
                sendLoadGameConfig();
            }
            if (debugSaveFirstKill)
            {
                debugSaveFirstKill = false;
                sendSaveFirstKill();
            }
            if (debugGetNewFirstKill)
            {
                debugGetNewFirstKill = false;
                sendGetNewFirstKill();
            }
            if (debugSaveAwardLog)
            {
                debugSaveAwardLog = false;
                sendSaveAwardLog();
            }
            if (debugUpdateKillInfo)
            {
                debugUpdateKillInfo = false;
                sendUpdateKillInfo();
            }
            //===========================================
            if (debugGetGangSimpleMember)
            {
                debugGetGangSimpleMember = false;
                sendGetGangSimpleMember();
            }
            //===========================================
            if (debugDelAllBindAccount)
            {
                debugDelAllBindAccount = false;
                sendDelAllAccount();
            }
            if (debugBossDamageRecord)
            {
                debugBossDamageRecord = false;
                sendBossDamageRecord();
            }
            //===========================================
            if (debugBossRank)
            {
                debugBossRank = false;
                sendGetBossRank();
            }
            //===========================================
            if (debugBossRankAll)
            {
                debugBossRankAll = false;
                sendGetBossRankAll();
            }
        }

        public void sendGetBossRankAll() {
            // Requests the rank list for the current season from Vals_Season and logs the damage
            // of each row on code 0. Other codes produce no output.
            HuntingBossDao.GetBossRankAll(Vals_Season.Inst._seasonID, (code, bossRankList) => {
                if (code == 0)
                {
                    for (int i = 0; i < bossRankList.rows.Count; i++)
                    {
                        Debug.Log(bossRankList.rows[i].damage);
                    }
                }
            });
        }

        public void sendGetBossRank()
        {
            // Same as the all-ranks request, with 1 passed as the extra first argument.
            HuntingBossDao.GetBossRank(1, Vals_Season.Inst._seasonID, (code, bossRankList) => {
                if (code == 0)
                {
                    for (int i = 0; i < bossRankList.rows.Count; i++)
                    {
                        Debug.Log(bossRankList.rows[i].damage);
                    }
                }
            });
        }

        public void sendBossDamageRecord()
        {
            // The integer overload has an exclusive upper bound, so the damage is between 1000 and
            // 9999.
            var tmpdamage = UnityEngine.Random.RandomRange(1000, 10000);
            // Reports the random damage against boss 1 for the first loaded user, so gameUsers
            // must hold at least one entry.
            GangNetDao.BossDamageRecord(1, gameUsers[0].id, tmpdamage, (code, bossInfo) =>
            {
                if (code == 0)
                {
                    Debug.Log(bossInfo.bossId);
                    Debug.Log(bossInfo.sumDamage);
                    Debug.Log(bossInfo.firstDamage);

                    // This runs only in the success branch, so a failed damage report never
                    // produces a user record. It sends the firstDamage from the reply, not
                    // tmpdamage, together with the user's name and the current season id.
                    HuntingBossDao.UserDamageRecord(1, 1, gameUsers[0].id, bossInfo.firstDamage, gameUsers[0].userName, Vals_Season.Inst._seasonID, (recordCode, count) =>
                    {
                        Debug.Log(recordCode);
                    });
                }
                else
                {
                    Debug.Log("失败");
                }
            });
        }

        public void sendDelAllAccount()
        {
            // Logs the returned code whatever its value.
            GlobalAccountDao.DelAllBindAccount(new Action<int>((code) => {
                Debug.Log(code);
            }));
        }

        public void sendUpdateKillInfo()
        {
            // Uses the first loaded user's id and a fixed text. A fixed marker is logged for every
            // reply code.
            FirstKillDao.updateKillInfo(gameUsers[0].id, 1, "testsave", (code) =>
            {
                Debug.Log("====");
            });
        }

        public void sendSaveAwardLog()
        {
            // Needs both gameUsers and tagIds to be non-empty, because only their first entries
            // are sent. The result is logged whatever its value.
            FirstKillDao.saveAwardLog(gameUsers[0].id, tagIds[0], "dsada", bossActivityId, (result) =>
            {
                Debug.Log("存储领奖记录结果" + result);
            });
        }
        public void sendGetGangSimpleMember()
        {
            // Unlike the other list requests, this stores rows whatever the code is.
            GangNetDao.getGangSimpleMemberList(gangId, (code, memberList) => {
                gangSimpleMemberDomain = memberList.rows;
            });
        }
        public void sendSaveFirstKill()
        {
            // Sends the first user's id and first tag id with fixed text, fixed numbers and
            // bossActivityId, then logs the result code.
            FirstKillDao.saveFirstKill(gameUsers[0].id, tagIds[0], "TESTETSTTTTT", 1, 1, bossActivityId, (code) =>
            {
                Debug.Log("保存结果" + code);
            });
        }
        public void sendGetNewFirstKill()
        {
            // The lambda parameter has the same name as the field, so the assignment needs this.
            // to reach the field.
            FirstKillDao.getNewFirstKill(tagIds, bossActivityId, (code, firstKillEntitys) =>
            {
                if (code == 0)
                {
                    this.firstKillEntitys = firstKillEntitys;
                }
                else
                {
                    Debug.Log("获取失败" + code);
                }
            });
        }
        public void sendLoadGameConfig()
        {
            // Requests the game configuration under the fixed key "test" and logs either the
            // configuration or the failure code.
            NetGateDao.LoadGameConfig("test", (code, gameconfig) =>
            {
                if (code == 0)
                {
                    Debug.Log(gameconfig);
                }
                else
                {
                    Debug.Log(code);
                }
            });
        }


        public void sendGetGangTipsList()
        {
            // Requests the tips for globalId. On code 0 it logs the globlId and type of each
            // entry.
            GangNetDao.getGangTipsList(globalId, (code, gangTipsEntityList) =>
            {
                Debug.Log("code:" + code);
                if (code == 0)
                {
                    for (int i = 0; i < gangTipsEntityList.rows.Count; i++)
                    {
                        GangTipsEntity gangTips = gangTipsEntityList.rows[i];
                        Debug.Log("gangTips.globlId:" + gangTips.globlId);
                        Debug.Log("gangTips.type:" + gangTips.type);
                    }
                }
            });
        }
        public void sendCheckMemberIdEntity()
        {
            // The identity and member id are logged for every code, not only on success.
            GangNetDao.checkMemberIdEntity(globalId, (code, simpleGangMemberInfo) =>
            {
                Debug.Log("code:" + code);
                Debug.Log("gangIdentity:" + simpleGangMemberInfo.identity);
                Debug.Log("memberId:" + simpleGangMemberInfo.memberId);

            });
        }
        public void sendReplaceDefense()
        {
            // Requires gangStrongholdEntity from sendGetGangStrongholdInfo. The loop has no break,
            // so when several entries share the id, the last one wins. For example, strongholdNum
            // 2 with entry ids 1, 2 and 2 sends the third entry's defenseData. If nothing matches,
            // defences stays null and the request is not sent.
            List<GangFightDefenseData> defences = null;
            for (int i = 0; i < gangStrongholdEntity.strongholdData.Count; i++)
            {
                GangStrongholdData etrongholdData = gangStrongholdEntity.strongholdData[i];
                if (strongholdNum == etrongholdData.id)
                {
                    defences = etrongholdData.defenseData;
                }
            }
            if (defences == null)
            {
                Debug.Log("找不到要替换的数据");
                return;
            }
            // Sends strongholdId and strongholdNum with the found list and the fixed string
            // "test", then logs the result code.
            GangNetDao.replaceDefense(strongholdId, strongholdNum, defences, "test", (code) =>
            {
                Debug.Log("替换结果:" + code);
            });
        }

        public void sendGetGangBDByGloblId()
        {
            // Looks up the BD for globalId and keeps it in gangFightBd on code 0.
            GangNetDao.getGangDBByGlobId(globalId, (code, gangFightBd) =>
            {
                if (code == 0)
                {
                    this.gangFightBd = gangFightBd;
                }
                else
                {
                    Debug.Log("获取帮会bd失败" + code);
                }
            });
        }
        public void getGangDBById()
        {
            // Uses the fixed id 1 and only logs the returned code. The entity is not stored.
            GangNetDao.getGangDBById(1, (code, gangFightBDEntity) =>
            {
                Debug.Log("dbId获取BD数据" + code);
            });
        }
        public void sendAttackStronghold()
        {
            // Targets the stronghold given by strongholdId and strongholdNum. Only success is
            // logged.
            GangNetDao.attackStronghold(strongholdId, strongholdNum, (code) =>
            {
                if (code == 0)
                {
                    Debug.Log("进攻成功");
                }
            });
        }
        public void sendConfigDefence()
        {
            // Places bdId at position pos in the stronghold given by strongholdId and
            // strongholdNum. Only success is logged.
            GangNetDao.configDefense(strongholdId, strongholdNum, bdId, pos, (code) =>
            {
                if (code == 0)
                {
                    Debug.Log("配置防守成功");
                }
            });
        }
        public void sendSaveGangFightRecord()
        {
            // Saves a record with fixed ids 1 and 2 and an empty JSON object, and logs the reply
            // message on success.
            GangNetDao.saveGangFightRecord(1, 2, "{}", (code, msg) =>
            {
                if (code == 0)
                {
                    Debug.Log("保存帮战记录成功" + msg);
                }
            });
        }
        public void sendGetGangFightRankByGangId()
        {
            // Looks up the rank of the fixed gang id 53. It logs the code first, then the gang
            // name and rank on success or the code again on failure.
            GangNetDao.getGangFightRankByGangId(53, (code, gangRankInfo) =>
            {
                Debug.Log(code);
                if (code == 0)
                {
                    Debug.Log(gangRankInfo.gangName);
                    Debug.Log("名次" + gangRankInfo.rankNum);
                }
                else
                {
                    Debug.Log("失败code" + code);
                }
            });
        }
        public void sendGetGangFightRank()
        {
            // Stores the rank rows and this gang's own rank together, only on code 0.
            GangNetDao.getGangFightRank(1, (code, gangFightRankList) =>
            {
                if (code == 0)
                {
                    gangFightRanks = gangFightRankList.rows;
                    myRank = gangFightRankList.myRank;
                }
            });
        }

        public void sendGetGangFightRecordByBattleId()
        {
            // Both this and sendGetGangFightRecord write gangFightRecords, so the field holds
            // whichever reply last succeeded. This one uses the fixed argument 10, the other uses
            // 5.
            GangNetDao.getGangFightRecordByBattleId(10, (code, gangFightRecords) =>
            {
                if (code == 0)
                {
                    this.gangFightRecords = gangFightRecords.rows;
                }
            });
        }
        public void sendGetGangFightRecord()
        {
            GangNetDao.getGangFightRecord(5, (code, gangFightRecords) =>
            {
                if (code == 0)
                {
                    this.gangFightRecords = gangFightRecords.rows;
                }
            });
        }

        public void sendTestLog()
        {
        }
        public void sendGetGangStrongholdInfo()
        {
            // Loads this gang's own strongholds. The stored entity is what sendReplaceDefense
            // searches.
            GangNetDao.getGangStrongholdInfo(StrongholdType.MYSTRONGHOLD, (code, gangStrongholdEntity) =>
            {
                if (code == 0)
                {
                    this.gangStrongholdEntity = gangStrongholdEntity;
                }
                else
                {
                    Debug.Log("获取帮会据点信息");
                }
            });
        }
        public void sendGetGangBattleInfoById()
        {
            // Both this and sendGetGangBattleInfo write gangBattleEntity. This one asks for the
            // fixed id 2.
            GangNetDao.getGangBattleInfoById(2, (code, gangBattleEntity) =>
            {
                if (code == 0)
                {
                    this.gangBattleEntity = gangBattleEntity;
                }
                else
                {
                    Debug.Log("获取帮战列表失败" + code);
                }
            });
        }
        public void sendGetGangBattleInfo()
        {
            GangNetDao.getGangBattleInfo((code, gangBattleEntity) =>
            {
                if (code == 0)
                {
                    this.gangBattleEntity = gangBattleEntity;
                }
                else
                {
                    Debug.Log("获取帮战列表失败" + code);
                }

            });
        }
        public void sendCancelMath()
        {
            // Logs the outcome of cancelling the match, including the code on failure.
            GangNetDao.cancelMath((code) =>
            {
                if (code == 0)
                {
                    Debug.Log("取消匹配成功");
                }
                else
                {
                    Debug.Log("取消失败" + code);
                }
            });
        }
        public void sendGetGangAllBD()
        {
            // Stores all BD rows of the gang on code 0. A failure logs the code.
            GangNetDao.getGangAllBD((code, allBDList) =>
            {
                if (code == 0)
                {
                    gangAllbds = allBDList.rows;
                }
                else
                {
                    Debug.Log("获取帮会所有BD失败" + code);
                }
            });
        }
        public void sendSaveDB()
        {
            // Saves an empty JSON object under the fixed id 1. Every nonzero code reaches the same
            // failure log.
            GangNetDao.saveMemberBD(1, "{}", (code) =>
            {
                if (code == 0)
                {
                    Debug.Log("保存BD成功");
                }
                else
                {
                    Debug.Log("保存BD 异常失败");
                }
            });
        }

        public void sendDeleteThirdAccount()
        {
            // Sends a fixed account string with "test" and logs the returned code.
            GlobalAccountDao.DeleteThirdAccount("tester2@mail.example", "test", (code) =>
            {
                Debug.Log(code);
            });
        }

        /// <summary>
        /// 初始化帮会战参数
        /// </summary>
        public void initGangFightParame()
        {
            // Only activityId is sent, and there is no callback, so nothing is logged.
            GangNetDao.initGangFightParame(activityId);
        }

        public void sendMatchFight()
        {
            // Stores the match information on code 0. A failure logs the code.
            GangNetDao.getMatchInfo((code, gangMatchInfo) =>
            {
                if (code == 0)
                {
                    this.gangMatchInfo = gangMatchInfo;
                }
                else
                {
                    Debug.Log("获取匹配信息失败" + code);
                }

            });
        }

        public void sendStartMatchFight()
        {
            // Starts matching and logs either success or the failure code.
            GangNetDao.startMatchFight((code) =>
            {
                if (code == 0)
                {
                    Debug.Log("匹配成功");
                }
                else
                {
                    Debug.Log("匹配失败" + code);
                }
            });
        }

        public void updateMemberInfo()
        {
            // Sends fixed values for both ids, the name and the head text. Only success is logged.
            GangNetDao.updateMemberInfo(2, 20, "testUpdateMemberName", "testHead", (code) =>
            {
                if (code == 0)
                {
                    Debug.Log("修改成功");
                }
            });
        }

        public void updateMembeScoring()
        {
            // Sends the fixed score 10 and logs either success or the failure code.
            GangNetDao.updateMemberScoring(10, (code) =>
            {
                if (code == 0)
                {
                    Debug.Log("更新帮会成员积分成功");
                }
                else
                {
                    Debug.Log("更新帮会成员积分失败" + code);
                }
            });
        }

        public void sendGetGangActivBuff()
        {
            // Stores the activated buffs on code 0.
            GangNetDao.getGangActivBuff((code, gangActivBuffs) =>
            {
                if (code == 0)
                {
                    activBuffs = gangActivBuffs.rows;
                }
                else
                {
                    Debug.Log("获取帮会已激活buff失败");
                }
            });
        }
        public void testEncode()
        {
        }

        public void sendAllGangBuff()
        {
            // Stores the full buff list on code 0. A failure logs the code.
            GangNetDao.getAllGangBuff((code, gangBufferList) =>
            {
                if (code == 0)
                {
                    gangBuffers = gangBufferList.rows;
                    Debug.Log("获取buff列表成功");
                }
                else
                {
                    Debug.Log("获取buff列表失败,错误代码:" + code);
                }
            });
        }
        public void sendUpGangEnterCond()
        {
            // Sends enterGangCond. On failure it logs the message returned with the code rather
            // than the code itself.
            GangNetDao.upEnterGangCond(enterGangCond, (code, msg) =>
            {
                if (code == 0)
                {
                    Debug.Log("更新成功");
                }
                else
                {
                    Debug.Log(msg);
                }
            });
        }

        public void sendSetGangIntroduce()
        {
            // Sends an empty introduction. On failure it logs the returned message.
            GangNetDao.setGangIntroduce("", (code, msg) =>
            {
                if (code == 0)
                {
                    Debug.Log("设置简介成功");
                }
                else
                {
                    Debug.Log(msg);
                }
            });
        }
        public void sendSetNotice()
        {
            // Sets the notice to the fixed text "test". On failure it logs the returned message.
            GangNetDao.setGangNotice("test", (code, msg) =>
            {
                if (code == 0)
                {
                    Debug.Log("设置成功");
                }
                else
                {
                    Debug.Log(msg);
                }
            });
        }

        public void TCPRegistHander()
        {
            // Registers a handler keyed by ResChatMessageMessage.MSGID. The incoming message is
            // cast to that class, so the handler relies on the id matching that message type. It
            // then logs the content and creation time.
            TCPClientManager.Instance.RegistHandler(ResChatMessageMessage.MSGID, (msg) =>
            {
                ResChatMessageMessage resch = (ResChatMessageMessage)msg;
                Debug.Log("收到消息:" + resch.getMsgContent());
                Debug.Log("收到消息:" + resch.getCreateTime());
            });

        }

        public void SendGangChatMsg()
        {
            // Sends the text in the sendGangChatMsg field through the chat manager of the client
            // that initChatServer initializes.
            TCPClientManager.Instance.getChatManager().sendGangChatMsg(sendGangChatMsg);
        }

        public void SystemLogin()
        {
            // Logs in with account and a fixed second argument. The first delegate is empty, and
            // only the second one logs its result.
            Ex_DataNetOp.SystemLogin(account, "1234", () =>
            {
            }, (result) =>
            {
                Debug.Log("系统账号登录" + result);
            });
        }

        private IEnumerator DoLogin(string serverUrl)
        {
            // The server URL is set before AccountLogin is called.
            DataNetManager.SetServerUrl(serverUrl);
            // wait is captured by the callback below. The loop yields one frame at a time until
            // the callback clears it. If the callback has already run when the loop starts, the
            // coroutine ends at once.
            bool wait = true;
            DataNetManager.AccountLogin(account, version, (result) =>
            {
                Debug.Log("登录" + serverUrl + ",结果:" + result);
                wait = false;
            });
            while (wait)
            {
                yield return null;
            }
        }
        public void initChatServer()
        {
            // Initializes the TCP client with a fixed token string and the number 59. Only code 0
            // is logged.
            TCPClientManager.Instance.Init("YOUR_CHAT_TOKEN", 59, (code) =>
            {
                if (code == 0)
                {
                    Debug.Log("注册成功");
                }
            });
        }
        public void initGangParame()
        {
            // Passes fixed id and server strings, not the globalId and serverName fields, together
            // with the gangId and memberId fields. No callback is given.
            GangNetDao.initGangParame("YOUR_GLOBAL_ID", "n_server1", gangId, memberId);
        }

        public void sendGetMemberById()
        {
            // Looks up getMemberId and stores the member on code 0. Otherwise it logs the code.
            GangNetDao.getGangMemberById(getMemberId, (code, memberEntity) =>
            {
                if (code == 0)
                {
                    gangMemberEntity = memberEntity;
                }
                else
                {
                    Debug.Log(code);
                }
            });
        }

        public void sendSetMemberIdentity()
        {
            // Applies idEntity to setMemberId. Only success is logged.
            GangNetDao.setMemberIdentity(setMemberId, idEntity, (code, msg) =>
            {
                if (code == 0)
                {
                    Debug.Log("设置身份成员成功");
                }
            });
        }

        public void sendRemoveGangMember()
        {
            // Removes removeMemberId. Only success is logged.
            GangNetDao.removeMember(removeMemberId, (code, msg) =>
            {
                if (code == 0)
                {
                    Debug.Log("移除成员成功");
                }
            });
        }
        public void sendGetApplayList()
        {
            // Stores the applications to this gang on code 0.
            GangNetDao.getApplyList((code, optMsgList) =>
            {
                if (code == 0)
                {
                    applyList = optMsgList.rows;
                }
            });
        }
        public void sendGetMyApplayList()
        {
            // Stores this user's own applications on code 0.
            GangNetDao.getMyApplyList((code, optMsgList) =>
            {
                if (code == 0)
                {
                    myApplyList = optMsgList.rows;
                }
            });
        }
        public void sendGetInvitList()
        {
            // Two requests go out back to back, one with an empty string and one with 0. Both
            // write invitList on code 0, so the field holds whichever successful reply arrives
            // last.
            GangNetDao.getInvitList("", (code, gangOptList) =>
            {
                if (code == 0)
                {
                    invitList = gangOptList.rows;
                }
            });
            GangNetDao.getInvitList(0, (code, gangOptList) =>
            {
                if (code == 0)
                {
                    invitList = gangOptList.rows;
                }
            });
        }
        public void sendInvitEnterGang()
        {
            // Invites invitGloblId under invitUserName, using the serverName field. Only success
            // is logged.
            GangNetDao.invitEnterGang(invitGloblId, invitUserName, serverName, (code) =>
            {
                if (code == 0)
                {
                    Debug.Log("邀请成功");
                }
            });
        }
        public void sendApplyEnterGang()
        {
            // Applies to applyEnterGangId with userName and serverName. Only success is logged.
            GangNetDao.applyEnterGang(applyEnterGangId, applyEnterGangName, userName, serverName, (code) =>
            {
                if (code == 0)
                {
                    Debug.Log("申请加入帮会成功");
                }

            });
        }
        public void agreeEnterGang()
        {
            // Answers the message optMsgId with the fixed value 1 and logs the code.
            GangNetDao.agreeEnterGang(optMsgId, 1, (code) => { Debug.Log(code); });
        }

        public void sendGetMyGangInfo()
        {
            // On code 0 it records gangId, then scans the members for the one whose globlId equals
            // globalId and records that member's id. Without a match, memberId keeps its previous
            // value. Example: globalId "g2" with members (id 7, "g1") and (id 9, "g2") sets
            // memberId to 9. The list is kept in gangMembers, which sendGetMemberList also writes.
            GangNetDao.GetMyGangInfo((code, gangInfo) =>
            {
                if (code == 0)
                {
                    gangId = gangInfo.gangId;
                    foreach (GangMemberEntity gangMemberEntity in gangInfo.gangMembers)
                    {
                        if (gangMemberEntity.globlId == globalId)
                        {
                            memberId = gangMemberEntity.id;
                            break;
                        }
                    }
                    gangMembers = gangInfo.gangMembers;

                    Debug.Log("======================================================");
                    Debug.Log("帮会Id" + gangInfo.gangId);
                    Debug.Log("帮会经验" + gangInfo.exp);
                    Debug.Log("帮会创建时间" + gangInfo.createTime);
                    Debug.Log("帮会成员数量" + gangInfo.gangMembers.Count);
                    Debug.Log("帮会名称" + gangInfo.gangName);
                    Debug.Log("帮会会长id" + gangInfo.masterGloblId);
                    Debug.Log("帮会会长名称" + gangInfo.masterGUserName);
                    Debug.Log("帮会公告" + gangInfo.notice);
                    Debug.Log("入帮条件" + gangInfo.enterGangCond);
                    Debug.Log("头衔经验" + gangInfo.titleExp);
                    Debug.Log("帮战胜利次数" + gangInfo.victorNum);
                    Debug.Log("帮战失败次数" + gangInfo.failNum);
                    Debug.Log("当前帮战活动id" + gangInfo.curActivityId);
                    Debug.Log("当前帮战开始时间" + gangInfo.startTime);
                    Debug.Log("当前帮战结束时间" + gangInfo.endTime);
                    Debug.Log("帮会最大可加入人数" + gangInfo.maxLimit);
                    Debug.Log("帮会简介" + gangInfo.introduce);
                    Debug.Log("帮会会长等级" + gangInfo.masterLv);
                    Debug.Log("======================================================");
                }
                else
                {
                    Debug.Log("code" + code);
                }
            });
        }
        public void sendGetGangMemberUpLog()
        {
            // Stores the newest member update log rows on code 0.
            GangNetDao.getGangNewUpLog((code, gangMemberUpLogs) =>
            {
                if (code == 0)
                {
                    memberUpLogs = gangMemberUpLogs.rows;
                }
            });
        }

        public void sendGetGangList()
        {
            // Requests the list with the fixed arguments 1 and 0. Success and failure come through
            // separate delegates instead of one code-based callback, and each gang's fields are
            // logged.
            GangNetDao.getGangList(1, 0, (gangInfos) =>
            {
                foreach (GangInfoEntity gangInfo in gangInfos.rows)
                {
                    Debug.Log("======================================================");
                    Debug.Log("帮会Id" + gangInfo.gangId);
                    Debug.Log("帮会经验" + gangInfo.exp);
                    Debug.Log("帮会创建时间" + gangInfo.createTime);
                    Debug.Log("帮会成员数量" + gangInfo.gangMembers.Count);
                    Debug.Log("帮会名称" + gangInfo.gangName);
                    Debug.Log("帮会会长id" + gangInfo.masterGloblId);
                    Debug.Log("帮会会长名称" + gangInfo.masterGUserName);
                    Debug.Log("帮会公告" + gangInfo.notice);
                    Debug.Log("是否已申请" + gangInfo.isApplay);
                    Debug.Log("maxLimit" + gangInfo.maxLimit);
                    Debug.Log("======================================================");
                }
            }, (errcode) =>
            {
                Debug.LogError("sendGetGangList：" + errcode);
            });
        }

        public void sendSearchGangById()
        {
            // Searches for the fixed gang id 1. Success and failure use separate delegates, and
            // every field is logged at error level.
            GangNetDao.searchGangById(1, (gangInfo) =>
            {
                Debug.LogError("帮会Id" + gangInfo.gangId);
                Debug.LogError("帮会经验" + gangInfo.exp);
                Debug.LogError("帮会创建时间" + gangInfo.createTime);
                Debug.LogError("帮会成员数量" + gangInfo.gangMembers.Count);
                Debug.LogError("帮会名称" + gangInfo.gangName);
                Debug.LogError("帮会会长id" + gangInfo.masterGloblId);
                Debug.LogError("帮会会长名称" + gangInfo.masterGUserName);
                Debug.LogError("帮会会长等级" + gangInfo.masterLv);
                Debug.LogError("帮会公告" + gangInfo.notice);
            }, (errorCode) =>
            {
                Debug.LogError("搜索帮会失败" + errorCode);
            });
        }

        public void sendGetMemberList()
        {
            // Replaces gangMembers with the returned rows on code 0.
            GangNetDao.getGangMemberList((code, memberlist) =>
            {
                if (code == 0)
                {
                    gangMembers = memberlist.rows;
                }
            });
        }
        public void sendCreateGang()
        {
            // Creates the gang under the first loaded user's name, not the userName field, on
            // DataNetManager.nowServerName. It passes createGangName and enterGangCond with fixed
            // texts, the number 10 and a fixed head string.
            GangNetDao.createGang(gameUsers[0].userName, createGangName, DataNetManager.nowServerName, enterGangCond, "test", "testin", 10, "GangtestHead", (result) =>
            {
                if (result == 0)
                {
                    Debug.Log("创建帮会成功");
                }
            });
        }
        public void sendLoadChatServer()
        {
            // On success, the chat server host and port are read from
            // NetGateDao.serverUrlsModel.chatServerAddress.
            NetGateDao.LoadChatServer((code) =>
            {
                if (code == 0)
                {
                    Debug.Log("地址" + NetGateDao.serverUrlsModel.chatServerAddress.address);
                    Debug.Log("端口" + NetGateDao.serverUrlsModel.chatServerAddress.port);
                    Debug.Log("加载聊天服务地址成功");
                }
            });
        }

        public void debugGetGangOnlineNum()
        {
            // Logs the gang online count, then closes the message server connection through
            // closeMSGServer.
            Debug.Log("在线人数:" +
                TCPClientManager.Instance.getServerManager().getGangOnlineNum());
            TCPClientManager.Instance.closeMSGServer();
        }

        public void BindToThirdPartAccount()
        {
            // Binds account with the fixed type string "test" and logs the result.
            GlobalAccountDao.BindToThirdAccount(account, "test", (result) =>
            {
                Debug.Log("绑定第三方账号:" + result);
            });
        }

        public void updateThirdData()
        {
            // Uploads a fixed single-quoted payload string for account under "test" and logs the
            // code.
            GlobalAccountDao.upLoadThirdData(account, "{'agentEmail':'agent@mail.example','name':'测试'}", "test", (code) =>
            {
                Debug.Log(code);
            });
        }

        public void GetUsersList()
        {
            // On result 0 every returned role is appended to gameUsers without clearing it first.
            // If the list is empty, archive 0 is loaded instead. Otherwise globalId and userName
            // are taken from gameUsers[0], which is the first role ever loaded. For example, a
            // first reply [A] and a second reply [B] leave gameUsers as [A, B] and globalId as
            // A's.
            UserNetDao.GetList((result, entity) =>
            {
                Debug.Log("获取角色列表:" + result);
                if (result == 0)
                {
                    foreach (UserInfoEntity userInfo in entity.list)
                    {
                        gameUsers.Add(userInfo);
                    }
                    if (entity.list.Count <= 0)
                    {
                        UserNetDao.LoadArchiveByOrder(0, (int code, UserArchiveEntity UserArchiveEntity) =>
                          {
                              Debug.Log("加载用户成功");
                          });
                    }
                    else
                    {
                        globalId = gameUsers[0].globalId;
                        userName = gameUsers[0].userName;
                        Debug.Log("角色列表信息:" + JsonUtility.ToJson(entity));
                    }
                }
            });
        }
        public void sendDelGang()
        {
            // Deletes the current gang and logs either success or the failure code.
            GangNetDao.delGang((code) =>
            {
                if (code == 0)
                {
                    Debug.Log("删除帮会成功");
                }
                else
                {
                    Debug.Log("删除帮会失败" + code);
                }
            });
            
        }
        public void sendWeiHu()
        {
            // Logs the returned maintenance message object whatever the result.
            NetGateDao.GetAllMaintainMsgs((result, mainatainMsg) =>
            {
                Debug.Log(mainatainMsg);
            });
        }
    }
}
