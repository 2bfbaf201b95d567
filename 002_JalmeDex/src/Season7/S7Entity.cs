/*
 * Holds the client-side Season7 gang state (gang, match, battle, strongholds, fight records, chat
 * and invites) plus the persistent self record, and answers queries over it. The load and clear
 * methods replace pieces of this state, keep self's gang, member and battle ids in step, and call
 * S7Dao.InitGangParams after gang changes. The star queries turn zero-based stronghold indexes
 * into one-based ids and sum record stars. Chat is kept in time order and capped at 100 messages.
 * BD entities are indexed both by global id and by numeric id.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using DataNet;
using Season2;
using UnityEngine;

namespace Season7
{
    [Serializable]
    public class S7Entity
    {
        public GangFightRankListEntity rankListData = new GangFightRankListEntity();
        public List<GangFightRecordEntity> friendRecords = new List<GangFightRecordEntity>();
        public List<GangFightRecordEntity> enemyRecords = new List<GangFightRecordEntity>();
        public GangMatchEntity matchInfo = new GangMatchEntity();
        public GangBattleEntity battleInfo = new GangBattleEntity();
        public List<S7ChatMsgEntity> chatMsgs = new List<S7ChatMsgEntity>();

        public List<GangMemberUpLogEntity> gangLogs = new List<GangMemberUpLogEntity>();

        public GangOptMsgListEntity joinRequest = new GangOptMsgListEntity();
        public GangInfoEntity gangInfo = new GangInfoEntity();
        public List<GangSimpleMemberDomain> enemyMembers = new List<GangSimpleMemberDomain>();
        public GangStrongholdEntity friendBPData = new GangStrongholdEntity();
        public GangStrongholdEntity enemyBPData = new GangStrongholdEntity();
        public S7SelfEntity self = new S7SelfEntity();
        /// <summary>
        /// Starts far in the past, so the first time-based check treats the cached data as stale;
        /// ClearGang restores these starting values.
        /// </summary>
        public float lastLoadRankTime = -100000;
        /// <summary>
        /// Left out of serialization, unlike lastLoadRankTime above.
        /// </summary>
        [NonSerialized] public float lastLoadBattleRecordTime = -10000;
        [NonSerialized] public float lastLoadInvitedListTime = -10000;
        [NonSerialized] public float lastLoadInfoTime = -10000;
        [NonSerialized] public float lastLoadAllMemberDBTime = 0; // 加载所有成员信息驱动
        public List<string> waitSendChats = new List<string>();
        public List<GangOptMsgEntity> invitedList = new List<GangOptMsgEntity>();// 邀请上战舰的列表
        public List<GangOptMsgEntity> inviteMeList = new List<GangOptMsgEntity>();// 邀请参加战舰的列表
        /// <summary>
        /// Unread count for received live chat: raised in AddReceiveChatMsg, clamped to 99 when the
        /// list overflows, and zeroed by ClearGang.
        /// </summary>
        public int newChatMsgCount = 0;
        /// <summary>
        /// Stays true once any received message is an @ message; AddReceiveChatMsg only ever sets
        /// it.
        /// </summary>
        public bool hasAtMsg = false;
        public bool hasShowInviteMe = false;
        /// <summary>
        /// Per-instance callback raised for each new live message, after the duplicate check and
        /// before the message is inserted.
        /// </summary>
        public Action onNewChatMsg; // 收到聊天信息

        /// <summary>
        /// Static, so listeners hear battle info changes from any entity; raised by
        /// SetNullBattleInfo and LoadBattleInfo.
        /// </summary>
        public static event Action onLoadBattleInfoEvent;

        /// <summary>
        /// Returns the gang's interval time, or 86400 when gangInfo is null, as it is after
        /// ClearGang.
        /// </summary>
        public long GetBatteInterval()
        {
            if (gangInfo != null)
            {
                return gangInfo.intervalTime;
            }

            return 86400;
        }

        /// <summary>
        /// Uses the same 86400 fallback for the ready time when no gang info is loaded.
        /// </summary>
        public long GetReadyInterval()
        {
            if (gangInfo != null)
            {
                return gangInfo.readyTime;
            }

            return 86400;
        }

        /// <summary>
        /// Returns the first member whose identity is MASTER, or null when the gang info or its
        /// member list is missing.
        /// </summary>
        public GangMemberEntity GetGangMaster()
        {
            if (gangInfo != null && gangInfo.gangMembers != null)
            {
                foreach (var memberInfo in gangInfo.gangMembers)
                {
                    if (memberInfo.identity == GangIdentity.MASTER)
                    {
                        return memberInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Searches enemyMembers linearly by bdId; an unknown id counts as not banned.
        /// </summary>
        public bool IsEnemyBanByBDID(int bdId)
        {
            foreach (var info in enemyMembers)
            {
                if (bdId == info.bdId)
                {
                    return info.isBan;
                }
            }

            return false;
        }

        public GangSimpleMemberDomain GetEnemyMemberInfoByBdID(int bdId)
        {
            foreach (var info in enemyMembers)
            {
                if (bdId == info.bdId)
                {
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// Works like IsEnemyBanByBDID but over the own gang's members, and also returns false when
        /// gang info is missing.
        /// </summary>
        public bool IsFriendBanByBDID(int bdId)
        {
            if (gangInfo == null || gangInfo.gangMembers == null)
            {
                return false;
            }

            foreach (var info in gangInfo.gangMembers)
            {
                if (bdId == info.bdId)
                {
                    return info.isBan;
                }
            }

            return false;
        }

        /// <summary>
        /// Rewinding the timer makes the next time check see the gang info as stale.
        /// </summary>
        public void ClearLoadInfoCacheTime()
        {
            lastLoadInfoTime = -10000;
        }

        /// <summary>
        /// Expects gangInfo and its member list to be non-null; the gang is full once the member
        /// count reaches maxLimit, e.g. 30 of 30.
        /// </summary>
        public bool GangMemberIsFull()
        {
            return gangInfo.gangMembers.Count >= gangInfo.maxLimit;
        }

        /// <summary>
        /// Matches on globlId and requires loaded gang info with a member list.
        /// </summary>
        public bool IsGangMember(string userGID)
        {
            foreach (var memberEntity in gangInfo.gangMembers)
            {
                if (memberEntity.globlId == userGID)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasInviteUser(string userGID)
        {
            foreach (var gOptMsgEntity in invitedList)
            {
                if (gOptMsgEntity.globlId == userGID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Treats battle records as expired 30 seconds after the last load: loaded at 100 s, they
        /// are stale from just after 130 s of real time.
        /// </summary>
        public bool IsExpiredBattleRecord()
        {
            return lastLoadBattleRecordTime + 30f < Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Counts stars gained on an enemy stronghold. It sums the stars in friendRecords whose
        /// attackStrongNum equals pointIndex + 1, then caps the sum at that stronghold's limitNum
        /// when its data exists. Example: pointIndex 2 matches two records for stronghold 3 with 2
        /// stars each, giving 4, which is capped to 3 if limitNum is 3.
        /// </summary>
        public int GetEnemyPointStar(int pointIndex)
        {
            var enemyData = GetEnemyBPData(pointIndex);
            int starVal = GetStarByPointIndex(friendRecords, pointIndex);
            if (enemyData != null)
            {
                starVal = Mathf.Min(starVal, enemyData.limitNum);
            }

            return starVal;
        }
        /// <summary>
        /// Mirrors GetEnemyPointStar: sums enemyRecords against the own stronghold and caps the
        /// result at its limitNum.
        /// </summary>
        public int GetFriendPointStar(int pointIndex)
        {
            var friendData = GetFriendBPData(pointIndex);
            int starVal = GetStarByPointIndex(enemyRecords, pointIndex);
            if (friendData != null)
            {
                starVal = Mathf.Min(starVal, friendData.limitNum);
            }
            return starVal;
        }

        /// <summary>
        /// Converts the zero-based pointIndex to the one-based attackStrongNum before matching; no
        /// match gives 0.
        /// </summary>
        private int GetStarByPointIndex(List<GangFightRecordEntity> records, int pointIndex)
        {
            int starVal = 0;
            foreach (var record in records)
            {
                if (record.attackStrongNum == pointIndex + 1)
                {
                    starVal += record.starNum;
                }
            }

            return starVal;
        }

        /// <summary>
        /// Runs the same search as GetGangMaster: the first MASTER member, or null.
        /// </summary>
        public GangMemberEntity GetMaster()
        {
            if (gangInfo != null && gangInfo.gangMembers != null)
            {
                foreach (var gangMemberEntity in gangInfo.gangMembers)
                {
                    if (gangMemberEntity.identity == GangIdentity.MASTER)
                    {
                        return gangMemberEntity;
                    }
                }
            }

            return null;
        }
        public int GetFriendTotalWinStar()
        {
            return GetTotalWinStar(friendRecords);
        }
        public int GetEnemyTotalWinStar()
        {
            return GetTotalWinStar(enemyRecords);
        }
        /// <summary>
        /// Sums starNum over all given records; an empty list gives 0.
        /// </summary>
        private int GetTotalWinStar(List<GangFightRecordEntity> records)
        {
            int starVal = 0;
            foreach (var record in records)
            {
                starVal += record.starNum;
            }

            return starVal;
        }

        /// <summary>
        /// Sums one user's stars over friendRecords; GetFriendBattleCount counts the same matched
        /// records.
        /// </summary>
        public int GetFriendStarByUserGId(string userGId)
        {
            int starVal = 0;
            foreach (var record in friendRecords)
            {
                if (record.globalId == userGId)
                {
                    starVal += record.starNum;
                }
            }

            return starVal;
        }

        public int GetFriendBattleCount(string userGId)
        {
            int count = 0;
            foreach (var record in friendRecords)
            {
                if (record.globalId == userGId)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the first enemy record for stronghold pointIndex + 1; later records for that
        /// stronghold are never returned.
        /// </summary>
        public GangFightRecordEntity GetEnemyBattleRecord(int pointIndex)
        {
            foreach (var record in enemyRecords)
            {
                if (record.attackStrongNum == pointIndex + 1)
                {
                    return record;
                }
            }

            return null;
        }

        public GangFightRecordEntity GetFriendBattleRecord(int pointIndex)
        {
            foreach (var record in friendRecords)
            {
                if (record.attackStrongNum == pointIndex + 1)
                {
                    return record;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the own stronghold whose one-based id equals pointIndex + 1, so index 0 finds id
        /// 1; returns null when the data is missing.
        /// </summary>
        public GangStrongholdData GetFriendBPData(int pointIndex)
        {
            if (friendBPData != null && friendBPData.strongholdData != null)
            {
                foreach (var sData in friendBPData.strongholdData)
                {
                    if (sData.id == pointIndex + 1)
                    {
                        return sData;
                    }
                }
            }

            return null;
        }

        public GangStrongholdData GetEnemyBPData(int pointIndex)
        {
            if (enemyBPData != null && enemyBPData.strongholdData != null)
            {
                foreach (var sData in enemyBPData.strongholdData)
                {
                    if (sData.id == pointIndex + 1)
                    {
                        return sData;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A battle day is signalled only by battleStatus 1.
        /// </summary>
        public bool IsBattleDay()
        {
            return battleInfo != null && battleInfo.battleStatus == 1;
        }

        /// <summary>
        /// Valid only with a positive id; the enemy check below uses the same rule.
        /// </summary>
        public bool IsValidFiendBPtData()
        {
            return friendBPData != null && friendBPData.id > 0;
        }

        public bool IsValidEnemyBPData()
        {
            return enemyBPData != null && enemyBPData.id > 0;
        }

        // 清空战舰数据
        public void SetNullMatchInfo()
        {
            // Stores an empty match with id -100, a value IsValidMatchInfo accepts, so this
            // no-match state still counts as loaded.
            var emptyMatchInfo = new GangMatchEntity();
            emptyMatchInfo.id = -100;
            this.matchInfo = emptyMatchInfo;
        }

        /// <summary>
        /// Uses the same -100 placeholder for battle info, and notifies listeners of
        /// onLoadBattleInfoEvent.
        /// </summary>
        public void SetNullBattleInfo()
        {
            var emptyBattleInfo = new GangBattleEntity();
            emptyBattleInfo.id = -100;
            this.battleInfo = emptyBattleInfo;
            onLoadBattleInfoEvent?.Invoke();
        }

        // 设置战舰匹配信息
        public void LoadBattleInfo(GangBattleEntity battleEntity)
        {
            // battleEntity must be non-null, since its id is read. The entity is always stored,
            // but self is updated only for a positive id that differs from nowBattleInfoId. In
            // that case battleCount restarts at 0 and the id joins the capped joinedBattles list,
            // so reloading the same battle keeps the count.
            battleInfo = battleEntity;
            // 有取到值才覆盖
            if (battleInfo.id > 0 && battleInfo.id != self.nowBattleInfoId)
            {
                self.nowBattleInfoId = battleInfo.id;
                self.battleCount = 0;
                self.AddJoinedBattle(battleEntity.id);
            }

            onLoadBattleInfoEvent?.Invoke();
        }

        /// <summary>
        /// Counts as loaded for a real positive id or the -100 placeholder; id 0 and other negative
        /// ids count as not loaded.
        /// </summary>
        public bool IsValidMatchInfo()
        {
            return matchInfo != null && (matchInfo.id > 0 || matchInfo.id == -100);
        }
        
        public bool IsValidBattleInfo()
        {
            return battleInfo != null && (battleInfo.id > 0 || battleInfo.id == -100);
        }

        // 增加聊天消息
        public void AddReceiveChatMsg(S7ChatMsgEntity msgEntity, bool histroy = false)
        {
            // 自己发的不管，从本地记录
            if (!histroy && msgEntity.sendUserId == myUserGID)
            {
                // Live messages from the current user are dropped, because AddMyChatMsg already
                // stored them; history loads still include them.
                return;
            }

            // 去除一样的聊天记录
            foreach (var msg in chatMsgs)
            {
                // Duplicates are detected by createTime alone, so of two different messages with
                // the same timestamp only the first is kept.
                if (msg.createTime == msgEntity.createTime)
                {
                    return;
                }
            }

            // Only live messages count as unread and fire onNewChatMsg; history loads stay silent.
            if (!histroy)
            {
                newChatMsgCount++;
                onNewChatMsg?.Invoke();
            }

            // 本地不能依赖服务端的时间排序？
            bool hasAdd = false;
            // Keeps chatMsgs in ascending createTime order: the message goes before the first
            // entry that is not older than it. Example: with times 10, 20 and 30, a new 25 is
            // inserted at index 2; a new 40 finds no slot and is appended below.
            for (var i = 0; i < chatMsgs.Count; i++)
            {
                if (msgEntity.createTime <= chatMsgs[i].createTime)
                {
                    chatMsgs.Insert(i, msgEntity);
                    hasAdd = true;
                    break;
                }
            }

            if (!hasAdd)
            {
                chatMsgs.Add(msgEntity);
            }

            if (!hasAtMsg)
            {
                hasAtMsg = S7ChatUtil.IsAtMsg(msgEntity.msgContent);
            }
            


            // Caps the list at 100 by dropping the oldest entry, and clamps the unread count to
            // 99.
            if (chatMsgs.Count > 100)
            {
                chatMsgs.RemoveAt(0);
                newChatMsgCount = Mathf.Min(newChatMsgCount, 99);
            }
        }

        /// <summary>
        /// Stamps own messages from the game clock after DateUtil.ToGreenTime and appends them at
        /// the end with no sorting or duplicate check. The list is capped at 100 as for received
        /// chat, but the unread count is left alone.
        /// </summary>
        public S7ChatMsgEntity AddMyChatMsg(string msg)
        {
            var chatEntity = new S7ChatMsgEntity();
            chatEntity.sendUserId = S7Dao.myUserGID;
            chatEntity.msgContent = msg;
            var now = JalmeDex.Game_SaveLoad.rDateNow;
            now = DateUtil.ToGreenTime(now);
            chatEntity.createTime = DateUtil.GetTimeStamp(now);
            chatMsgs.Add(chatEntity);
            if (chatMsgs.Count > 100)
            {
                chatMsgs.RemoveAt(0);
            }

            return chatEntity;
        }

        /// <summary>
        /// Returns true when a member matches, and false when no member matches.
        /// </summary>
        public bool GangContainsMember(string userGID)
        {
            // Like IsGangMember, it needs gangInfo and its member list to be non-null.
            foreach (var gangMemberEntity in gangInfo.gangMembers)
            {
                if (gangMemberEntity.globlId == userGID)
                {
                    return true;
                }
            }

            return false;
        }

        public int GetFriendGangId()
        {
            if (gangInfo != null)
            {
                return gangInfo.gangId;
            }

            return 0;
        }

        /// <summary>
        /// Returns whichever side of the battle is not this gang: with oneGangId 5, twoGangId 9 and
        /// own gangId 9 it returns 5. If neither id matches, oneGangId is returned, and 0 comes
        /// back when battle or gang info is missing.
        /// </summary>
        public int GetEnemyGangId()
        {
            if (battleInfo != null && gangInfo != null)
            {
                if (battleInfo.oneGangId == gangInfo.gangId)
                {
                    return battleInfo.twoGangId;
                }
                else
                {
                    return battleInfo.oneGangId;
                }
            }

            return 0;
        }

        // 获取据点数据
        public int GetFriendUserPoint(string userGId)
        {
            // Finds the stronghold a user defends. The user's BD entity comes from the maps filled
            // by AddUserBD, then each stronghold's defense list is scanned for that entity's id.
            // Returns the zero-based index (stronghold id 3 gives 2), or -1 for an unknown user,
            // missing data or no match.
            var bd = GetUserBD(userGId);
            if (bd == null)
            {
                return -1;
            }

            if (friendBPData == null || friendBPData.strongholdData == null)
            {
                return -1;
            }

            int bdId = bd.id;
            foreach (var spData in friendBPData.strongholdData)
            {
                foreach (var defense in spData.defenseData)
                {
                    if (defense.gangMemberBDId == bdId)
                    {
                        return spData.id - 1;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// The current user's global id, read from S7Dao on each access.
        /// </summary>
        public string myUserGID => S7Dao.myUserGID;

        /// <summary>
        /// A null or empty id returns null without touching the map.
        /// </summary>
        public GangFightBDEntity GetUserBD(string userGId)
        {
            if (string.IsNullOrEmpty(userGId))
            {
                return null;
            }

            string key = userGId;
            if (_userBDs.ContainsKey(key))
            {
                return _userBDs[key];
            }

            return null;
        }

        public GangFightBDEntity GetUserBDById(int id)
        {
            if (_userBDsIdMap.ContainsKey(id))
            {
                return _userBDsIdMap[id];
            }

            return null;
        }

        /// <summary>
        /// bdEntity and its globlId must be non-null. The entity is indexed under both keys,
        /// overwriting any earlier entry under either one, so both lookups see the latest entity.
        /// </summary>
        public void AddUserBD(GangFightBDEntity bdEntity)
        {
            string key = bdEntity.globlId;
            _userBDs[key] = bdEntity;
            _userBDsIdMap[bdEntity.id] = bdEntity;
        }

        // battle info
        private Dictionary<string, GangFightBDEntity> _userBDs = new Dictionary<string, GangFightBDEntity>();

        /// <summary>
        /// Companion index to _userBDs, keyed by numeric BD id; both maps are filled only by
        /// AddUserBD.
        /// </summary>
        private Dictionary<int, GangFightBDEntity> _userBDsIdMap = new Dictionary<int, GangFightBDEntity>();

        // 是否战舰内的战舰长
        public bool IsMaster()
        {
            // Both role checks go through GetMyMemberInfo, so they return false until members that
            // include the current user are loaded.
            var memberInfo = GetMyMemberInfo();
            if (memberInfo != null && memberInfo.identity == GangIdentity.MASTER)
            {
                return true;
            }

            return false;
        }

        public bool IsAssistantOrMaster()
        {
            var memberInfo = GetMyMemberInfo();
            if (memberInfo == null)
            {
                return false;
            }

            return memberInfo.identity == GangIdentity.MASTER ||
                   memberInfo.identity == GangIdentity.ASSISTANTMASTER;
        }

        public GangMemberEntity GetMyMemberInfo()
        {
            string myGId = myUserGID;
            return GetFriendMemberInfoByUserGId(myGId);
        }

        public GangMemberEntity GetFriendMemberInfoByUserGId(string memberUserGId)
        {
            if (gangInfo != null && gangInfo.gangMembers != null)
            {
                foreach (var gangMemberEntity in gangInfo.gangMembers)
                {
                    if (gangMemberEntity.globlId == memberUserGId)
                    {
                        return gangMemberEntity;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Having a gang means gang info exists with a positive gangId; ClearGang makes this false
        /// by nulling gangInfo.
        /// </summary>
        public bool HasGang()
        {
            return gangInfo != null && gangInfo.gangId > 0;
        }

        /// <summary>
        /// Null info clears all gang state through ClearGang. Otherwise self takes the gang id as
        /// both current and old id, and takes the member id when the current user is in the member
        /// list. S7Dao.InitGangParams is called after that.
        /// </summary>
        public void LoadGangInfo(GangInfoEntity info)
        {
            gangInfo = info;
            if (info == null)
            {
                ClearGang();
                return;
            }

            self.gangId = info.gangId;
            self.oldGangId = info.gangId;
            // 设置战舰信息
            var memberInfo = GetMyMemberInfo();
            if (memberInfo != null)
            {
                self.memberId = memberInfo.id;
            }

            S7Dao.InitGangParams();
        }

        /// <summary>
        /// Replaces the logs; a null list just leaves them empty.
        /// </summary>
        public void LoadGangLogs(List<GangMemberUpLogEntity> list)
        {
            gangLogs.Clear();
            if (list != null)
            {
                gangLogs.AddRange(list);
            }
        }

        /// <summary>
        /// A null list is ignored. Otherwise gangInfo must be non-null: the list replaces its
        /// members, and self.memberId is refreshed if the current user is listed.
        /// </summary>
        public void LoadMembers(List<GangMemberEntity> list)
        {
            if (list != null)
            {
                gangInfo.gangMembers = list;
                var memInfo = GetMyMemberInfo();
                if (memInfo != null)
                {
                    self.memberId = memInfo.id;
                }
            }
        }

        /// <summary>
        /// Drops the gang: references become null and lists are emptied, so HasGang turns false.
        /// Methods that read gangInfo directly, such as IsGangMember, then need a new LoadGangInfo
        /// first.
        /// </summary>
        public void ClearGang()
        {
            gangInfo = null;
            matchInfo = null;
            battleInfo = null;
            friendBPData = null;
            enemyBPData = null;
            joinRequest = null;


            friendRecords.Clear();
            enemyRecords.Clear();
            waitSendChats.Clear();
            invitedList.Clear();
            inviteMeList.Clear();
            // Restoring the initial timer values makes every time check treat the data as stale
            // again.
            lastLoadRankTime = -100000;
            lastLoadBattleRecordTime = -10000;
            lastLoadInvitedListTime = -10000;
            lastLoadInfoTime = -10000;
            newChatMsgCount = 0;

            // Self's ids go to 0, but oldGangId is kept.
            self.nowBattleInfoId = 0;
            self.gangId = 0;
            self.memberId = 0;

            gangLogs.Clear();
            chatMsgs.Clear();
            S7Dao.InitGangParams();
        }
    }
}
