/*
 * Holds the client-side Season 4 state for one player: identity, per-player progress in self, the
 * shared map and battle data in global, and the club's info, members, proxies and chat. Loader
 * methods take server replies, and LoadBattleData ends by calling RefreshPointsStatus. That method
 * adds up every member's progress per point, marks points Occupied, reveals neighbours, unlocks
 * the next area and records one-time log entries through S4LogDao. Query methods then read the
 * refreshed statuses to decide attackability, shop buff unlocks and bonuses from occupied buff
 * towers and area affixes. The log bean classes at the end turn log entries into a quote-free JSON
 * string and into colored UI text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using DataNet;
using UnityEngine;

namespace Season4
{
    /// <summary>
    /// Marked [Serializable], so Unity serialization covers its public fields; all state lives in
    /// these fields and the Load and Refresh methods change it in place.
    /// </summary>
    [Serializable]
    public class Season4Entity
    {
        public int userId;
        public string userName;
        public string serverName;
        /// <summary>
        /// Compared with clubInfo.leaderId in IsLeader and passed to ClubNetDao.FinishMap when the
        /// last castle falls.
        /// </summary>
        public string userGId;
        /// <summary>
        /// The player's member id in the club; battle entries and proxies (fromId, toId) are
        /// matched against it to tell the player's own records from other members'.
        /// </summary>
        public int memberId;
        public string lastGetChatTime;
        public MapPointStatus justBPOldStatus;
        /// <summary>
        /// -1 means no point; LoadMapData resets it to -1 whenever a different map is loaded.
        /// </summary>
        public int justBattleGpIndex = -1;
        /// <summary>
        /// Per-player data (progress points, logs, buffs, proxy positions, physical) that survives
        /// map reloads of the same map id.
        /// </summary>
        public S4SelfDataEntity self = new S4SelfDataEntity();
        /// <summary>
        /// Shared data: the current map, its finish flag, the leader's mark and look points, and
        /// every member's battle progress.
        /// </summary>
        public S4GlobalDataEntity global = new S4GlobalDataEntity();
        public      S4ClubInfoEntity          clubInfo    = new();
        public      List<S4ClubUserEntity>    clubMembers = new();
        /// <summary>
        /// Replaced as a whole by LoadAllProxies; GetFromMyProxyStatus and CheckProxyFinishLog read
        /// it.
        /// </summary>
        public      List<S4ClubProxyEntity>   allProxies  = new();
        /// <summary>
        /// Kept free of duplicate ids and capped at 100 entries by AddChats; ClearClub empties it.
        /// </summary>
        public      List<S4ChatUserDomain>    chats       = new List<S4ChatUserDomain>();

        //判断分身，是否可用
        public bool IsValidMolizy(int areaIndex)
        {
            // The area counts only while its start point has left Missing and its end point is not
            // yet Occupied; once the end point is taken the doubling stops.
            var area = global.mapData.areas[areaIndex];
            if (area.points[area.startP].status == MapPointStatus.Missing || area.points[area.endP].status == MapPointStatus.Occupied)
            {
                return false;
            }

            // Even with the area open, the result is true only when the area's configured affix is
            // an S4MolizyAffix.
            var affix = SingletonConfig<Season4Config>.instance.affixes.GetAffix(area.affix);
            if (affix != null && affix is S4MolizyAffix)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when a map is loaded and its id equals the map the player last entered.
        /// </summary>
        public bool IsSameToLastMap()
        {
            return global.mapData != null && self.lastEnterMapId == global.mapData.id;
        }

        /// <summary>
        /// The reply's status is copied only if the player was already in a club; clubId is then
        /// set from the reply's club, or left 0 when the reply has none.
        /// </summary>
        public void LoadClub(S4GetClubInfoReplyEntity replyEntity)
        {
            if (self.clubId != 0)
            {
                self.status = replyEntity.status;
            }

            // Zeroed first so that a null club in the reply leaves no stale id behind;
            // LoadClubInfo sets it again when a club is present.
            self.clubId = 0;
            LoadClubInfo(replyEntity.club);
        }

        public void LoadClubInfo(S4ClubInfoEntity info)
        {
            // A null info is stored as is, which HasClub and IsLeader read as "no club".
            clubInfo = info;
            if (info == null)
            {
                self.clubId = 0;
            }
            else
            {
                self.clubId = info.id;
            }
        }

        //检查攻占数量是否己满足
        private bool IsFinishCount(MapAreaData area, int count)
        {
            // Taking the end point counts as finishing the area, whatever the number of other
            // occupied points.
            if (area.points[area.endP].status == MapPointStatus.Occupied)
            {
                return true;
            }

            // Counts Occupied points and stops as soon as the count reaches the target; with count
            // 3, the third occupied point found returns true.
            int index = 0;
            foreach (var point in area.points)
            {
                if (point.status == MapPointStatus.Occupied)
                {
                    index += 1;
                    if (index >= count)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsShopBuffUnlock(int index)
        {
            // No map, or a map with no areas, keeps every shop buff locked.
            if(@global.mapData == null || @global.mapData.areas.Count == 0) return false;
            //Debuffer: 攻占半数据点解锁
            //DebuffPrinceA: 攻占区域A达成条件后解锁
            //DebuffPrinceB: 攻占区域B达成条件后解锁
            //DebuffKingAB: 攻占半数A 和 半数据B解锁
            //DebuffKingT: 攻占城堡解锁

            int needCount = SingletonConfig<Season4Config>.instance.mapBuildSet.initPathCount / 2;
            // Even indices (0, 2, 4) unlock at half the configured path count occupied in areas 0,
            // 1 and 2; odd indices unlock when that area's end point is taken. Integer division:
            // an initPathCount of 7 gives a needCount of 3.
            if (index == 0)
            {
                MapAreaData area = global.mapData.areas[0];
                return IsFinishCount(area, needCount);
            }
            else if (index == 1)
            {
                MapAreaData area = global.mapData.areas[0];
                return area.points[area.endP].status == MapPointStatus.Occupied;
            }
            else if (index == 2)
            {
                MapAreaData area = global.mapData.areas[1];
                return IsFinishCount(area, needCount);
            }
            else if (index == 3)
            {
                MapAreaData area = global.mapData.areas[1];
                return area.points[area.endP].status == MapPointStatus.Occupied;
            }
            else if (index == 4)
            {
                MapAreaData area = global.mapData.areas[2];
                return IsFinishCount(area, needCount);
            }
            else
            {
                // Index 5 and any index outside 0 to 4 land here and test the end point of area 2.
                MapAreaData area = global.mapData.areas[2];
                return area.points[area.endP].status == MapPointStatus.Occupied;
            }
        }

        /// <summary>
        /// Returns a 1-based area number: the first area whose end point is not Occupied. With area
        /// 0 finished and area 1 not, it returns 2.
        /// </summary>
        public int MaximumUnlockArea()
        {
            for (int j = 0; j < global.mapData.areas.Count; j++)
            {
                var tmpArea = global.mapData.areas[j];
                if (tmpArea.points[tmpArea.endP].status != MapPointStatus.Occupied)
                {
                    return j + 1;
                }

                // When every area's end point is Occupied, the last area's number is returned, so
                // three finished areas give 3.
                if (j == global.mapData.areas.Count - 1 && tmpArea.points[tmpArea.endP].status == MapPointStatus.Occupied)
                {
                    return j + 1;
                }
            }

            // Reached only when the map has no areas.
            return 1;
        }

        /// <summary>
        /// Resets all club-bound state. LoadMapData(null) and LoadBattleData(null, null) clear the
        /// map, the mark data and the member battles; the RefreshPointsStatus inside LoadBattleData
        /// returns at once because no map is loaded.
        /// </summary>
        public void ClearClub()
        {
            clubInfo = null;
            LoadMapData(null, false);
            LoadBattleData(null, null);
            self.ClearForNewMapData();
            self.log.merbers.Clear();
            self.log.logs.Clear();
            self.teamMoney = 0;
            // An empty lastEnterMapId makes IsSameToLastMap false for any later map.
            self.lastEnterMapId = "";
            self.clubId = 0;
            self.status = 0;
            chats.Clear();
        }

        /// <summary>
        /// Merges chats by id. Entries already held and repeats inside the incoming list are
        /// skipped, so the first copy of each id wins.
        /// </summary>
        public void AddChats(List<S4ChatUserDomain> list)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }

            // Ids already held, plus each newly accepted id, so duplicates within the incoming
            // list are also dropped.
            List<int> tmpList = new List<int>();
            foreach (var chat in chats)
            {
                tmpList.Add(chat.id);
            }

            foreach (var tmpChat in list)
            {
                if (!tmpList.Contains(tmpChat.id))
                {
                    tmpList.Add(tmpChat.id);
                    chats.Add(tmpChat);
                }
            }

            // Trims from the front so that at most 100 chats remain; with 103 held, the first
            // three are removed.
            while (chats.Count > 100)
            {
                chats.RemoveAt(0);
            }
        }

        /// <summary>
        /// Diffs the new member list against the snapshot kept in self.log.merbers: a JoinClub log
        /// for every id the snapshot lacks, a LeaveClub log for every snapshot id now gone. The
        /// snapshot is then replaced and saved. With an empty snapshot, every member is logged as
        /// joining.
        /// </summary>
        public void LoadMemers(List<S4ClubUserEntity> members)
        {
            clubMembers = members;
            foreach (var member in members)
            {
                var log = self.log.GetMember(member.id);
                if (log == null)
                {
                    S4LogDao.AddLog(S4LogType.JoinClub, member.userName);
                }
            }

            // Leave detection uses the snapshot's stored userName, since a departed member no
            // longer appears in the new list.
            foreach (var member in self.log.merbers)
            {
                S4ClubUserEntity memberOther = null;
                foreach (var tmpMember in members)
                {
                    if (tmpMember.id == member.id)
                    {
                        memberOther = tmpMember;
                        break;
                    }
                }

                if (memberOther == null)
                {
                    S4LogDao.AddLog(S4LogType.LeaveClub, member.userName);
                }
            }

            // The snapshot is rebuilt only after both diffs, because the diffs read the old
            // snapshot.
            self.log.merbers.Clear();
            foreach (var tmpMember in members)
            {
                S4MemberLogEntity tmpEntity = new S4MemberLogEntity();
                tmpEntity.id = tmpMember.id;
                tmpEntity.userName = tmpMember.userName;
                self.log.merbers.Add(tmpEntity);
            }

            // Persists self so that the next call diffs against this member list.
            Season4Dao.SaveSelf(false);
        }

        /// <summary>
        /// The leader is the member whose userGId equals the club's leaderId; null when no member
        /// matches.
        /// </summary>
        public S4ClubUserEntity GetLeader()
        {
            foreach (var member in clubMembers)
            {
                if (member.userGId == clubInfo.leaderId)
                {
                    return member;
                }
            }

            return null;
        }

        public S4ClubUserEntity GetMemberByMId(int merberId)
        {
            foreach (var member in clubMembers)
            {
                if (member.id == merberId)
                {
                    return member;
                }
            }

            return null;
        }

        /// <summary>
        /// Sum of two parts: the percent of the first occupied buff tower carrying
        /// S4BattleProgressAddBuff (doubled when IsValidMolizy holds for that tower's area), plus
        /// whatever the affix of the area containing gpIndex adds. A percent of 5 in a valid Molizy
        /// area gives 10 before the affix part.
        /// </summary>
        public float GetBattleProgressAdd(int gpIndex, float bProgress)
        {
            //根据当前据点（分身据点攻占进度+该区域的影响力）
            float buffAdd = 0;
            // Only the first matching tower found by GetBuffAdd counts, so several such towers do
            // not stack.
            var buff = GetBuffAdd<S4BattleProgressAddBuff>(false, out int tmpAreaIndex);
            if (buff != null)
            {
                if (Season4Data.Data.IsValidMolizy(tmpAreaIndex))
                {
                    buffAdd = buff.percent * 2;
                }
                else
                {
                    buffAdd = buff.percent;
                }
            }

            // Splits the global point index into a point index and an area index, which pick the
            // area whose affix is asked.
            MapData.ChangeGlobalToLocal(gpIndex, out int pIndex, out int cIndex);
            var area = global.mapData.areas[cIndex];
            var affix = SingletonConfig<Season4Config>.instance.affixes.GetAffix(area.affix);
            if (affix != null)
            {
                buffAdd += affix.CalBattleProgressAdd(cIndex, pIndex, bProgress);
            }

            return buffAdd;
        }

        public float GetShopDiscount()
        {
            // Returns a price multiplier; 1 means no discount.
            var discountBuff = GetBuffAdd<S4BuffShopDiscount>(false, out int areaIndex);
            if (discountBuff != null)
            {
                //分身修正 二倍
                if (Season4Data.Data.IsValidMolizy(areaIndex))
                {
                    // The doubled effect applies the discount twice: a discount of 0.8 becomes
                    // 0.64.
                    return discountBuff.discount * discountBuff.discount;
                }
                else
                {
                    return discountBuff.discount;
                }
            }

            return 1;
        }

        public float GetRpmAdd()
        {
            // The buff's percent is doubled in a valid Molizy area, then divided by 100; without
            // an occupied tower carrying S4BuffRpmAdd the result is 0.
            var rpmBuff = GetBuffAdd<S4BuffRpmAdd>(false, out int areaIndex);
            if (rpmBuff != null)
            {
                //分身修正 二倍
                if (Season4Data.Data.IsValidMolizy(areaIndex))
                {
                    return rpmBuff.percent * 2 / 100;
                }
                else
                {
                    return rpmBuff.percent / 100;
                }
            }

            return 0;
        }

        public bool IsActiveShopBuff<T>() where T : AS4SpecialBuff
        {
            // A buff counts as active while its parsed expiry Ticks exceed rTimeOnServer.
            long serverTime = JalmeDex.Game_SaveLoad.rTimeOnServer;
            // Reads the buffs of the shared Season4Data.Data instance, not of this object.
            foreach (var buffData in Season4Data.Data.self.buffs)
            {
                // Each buff is parsed inside its own try, so one bad entry is skipped and the scan
                // goes on.
                try
                {
                    var expiredTime = Season2.DateUtil.ParseDateTimeOrZero(buffData.expiredTime).Ticks;
                    if (expiredTime > serverTime)
                    {
                        var shopbuffRef = SingletonConfig<Season4Config>.instance.GetShopBuffRef(buffData.index);
                        // Active only if the buff's configured prefab carries a component of type
                        // T.
                        if (shopbuffRef != null && shopbuffRef.loaded.GetComponent<T>() != null)
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Same scan as IsActiveShopBuff, but returns the first active buff's T component, or null
        /// when none matches.
        /// </summary>
        public T GetActiveShopBuff<T>() where T : AS4SpecialBuff
        {
            long serverTime = JalmeDex.Game_SaveLoad.rTimeOnServer;
            foreach (var buffData in Season4Data.Data.self.buffs)
            {
                try
                {
                    var expiredTime = Season2.DateUtil.ParseDateTimeOrZero(buffData.expiredTime).Ticks;
                    if (expiredTime > serverTime)
                    {
                        var shopbuffRef = SingletonConfig<Season4Config>.instance.GetShopBuffRef(buffData.index);
                        if (shopbuffRef != null)
                        {
                            var buff = shopbuffRef.loaded.GetComponent<T>();
                            if (buff != null)
                            {
                                return buff;
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        //获取Buff加成,返回加成，区域index
        public T GetBuffAdd<T>(bool debuff, out int areaIndex) where T : AS4SpecialBuff
        {
            // Scans areas and points in list order and returns the first T found on an occupied
            // tower of the requested kind (Debuff towers when debuff is true, Buff towers
            // otherwise), with areaIndex set to that tower's area; returns null with areaIndex -1
            // when none exists.
            areaIndex = -1;
            foreach (var area in global.mapData.areas)
            {
                foreach (var point in area.points)
                {
                    if (point.status == MapPointStatus.Occupied)
                    {
                        RefGameObject towerRef = null;
                        if (!debuff && point.towerType == TowerType.Buff)
                        {
                            // Tower configs are looked up by global position index, so the
                            // area-local point index is converted first.
                            int gpIndex = MapData.GetGlobalPosIndex(point.index, area.areaIndex);
                            towerRef = SingletonConfig<Season4Config>.instance.GetTowerBuffRef(gpIndex);
                        }
                        else if (debuff && point.towerType == TowerType.Debuff)
                        {
                            int gpIndex = MapData.GetGlobalPosIndex(point.index, area.areaIndex);
                            towerRef = SingletonConfig<Season4Config>.instance.GetTowerDeBuffRef(gpIndex);
                        }

                        if (towerRef != null)
                        {
                            var buff = towerRef.loaded.GetComponent<T>();
                            if (buff != null)
                            {
                                areaIndex = area.areaIndex;
                                return buff;
                            }
                        }
                    }
                }
            }

            return null;
        }

        //是否发送了代理点,是否已经代理了
        public void GetFromMyProxyStatus(int gpIndex, out bool has, out bool agree)
        {
            // Looks at proxies this player sent for gpIndex: agree and has are true when one was
            // agreed, has alone when one is still pending, and both false otherwise.
            has = false;
            agree = false;
            foreach (var proxy in allProxies)
            {
                if (proxy.gpIndex == gpIndex && proxy.fromId == memberId)
                {
                    // An agreed proxy settles the answer at once, so the scan stops here.
                    if (self.agreeProxied.Contains(proxy.id))
                    {
                        agree = true;
                        has = true;
                        return;
                    }

                    // A pending proxy sets has but the loop goes on, because a later entry may be
                    // agreed.
                    if (proxy.state == ClubProxyStatus.None)
                    {
                        has = true;
                    }
                }
            }
        }

        //如果有就给一个成员名
        public S4ClubUserEntity GetMemberById(int id)
        {
            // Linear search of clubMembers by member id; null when absent.
            foreach (var member in clubMembers)
            {
                if (member.id == id)
                {
                    return member;
                }
            }

            return null;
        }

        public void LoadAllProxies(List<S4ClubProxyEntity> list)
        {
            // The previous list is always dropped before loading.
            allProxies.Clear();

            // A null list means no proxies: the positions proxied to this player are cleared and
            // saved to the server, but only when there were any.
            if (list == null)
            {
                if (self.proxyPosList.Count > 0)
                {
                    self.proxyPosList.Clear();
                    Season4Dao.SaveSelfToServer();
                }
            }
            else
            {
                // Adds the positions of proxies agreed to this player without duplicates;
                // positions already in proxyPosList are never removed on this path.
                allProxies.AddRange(list);
                foreach (var proxy in allProxies)
                {
                    if (proxy.toId == memberId && proxy.state == ClubProxyStatus.Agree)
                    {
                        if (!self.proxyPosList.Contains(proxy.gpIndex))
                        {
                            self.proxyPosList.Add(proxy.gpIndex);
                        }
                    }
                }
            }
        }

        public void LoadToMyProxies(List<S4ClubProxyEntity> proxiesList)
        {
            // Adds agreed proxy positions for this player like LoadAllProxies, but leaves
            // allProxies alone and ignores a null list.
            if (proxiesList != null)
            {
                foreach (var proxy in proxiesList)
                {
                    if (proxy.toId == memberId && proxy.state == ClubProxyStatus.Agree)
                    {
                        if (!self.proxyPosList.Contains(proxy.gpIndex))
                        {
                            self.proxyPosList.Add(proxy.gpIndex);
                        }
                    }
                }
            }
        }

        public bool PointIsInBattle(int gpIndex)
        {
            MapPointData pointData = global.mapData.GetPos(gpIndex);
            // A point is in battle only if it is not an event point and its progress is strictly
            // between 0 and 100; both 0 and 100 return false.
            if (pointData.eventIndex < 0 && pointData.progress > 0 && pointData.progress < 100)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks run in this order and the first match decides. This method also writes one-time
        /// log entries when a buff tower or fort first becomes attackable, so calling it changes
        /// self.log.
        /// </summary>
        public bool IsAttackable(int gpIndex)
        {
            var pointData = global.mapData.GetPos(gpIndex, out int areaIndex);
            var areaData = global.mapData.areas[areaIndex];
            // Normal points are always attackable.
            if (pointData.type == MapPointType.Normal)
            {
                return true;
            }

            // Any point whose transLink partner is Occupied is attackable, whatever its type.
            if (pointData.transLink >= 0 && areaData.points[pointData.transLink].status == MapPointStatus.Occupied)
            {
                return true;
            }

            // A village opens with the S4LiaowtAffix area affix, or as soon as any one neighbour
            // is Occupied.
            if (pointData.type == MapPointType.Village)
            {
                var affix = SingletonConfig<Season4Config>.instance.affixes.GetAffix(areaData.affix);
                if (affix != null && affix is S4LiaowtAffix)
                {
                    return true;
                }

                foreach (var tmpIndex in pointData.neighbors)
                {
                    if (areaData.points[tmpIndex].status == MapPointStatus.Occupied)
                    {
                        //小城 一个占，就可攻击
                        return true;
                    }
                }

                return false;
            }

            // A tower opens with the S4GuchengAffix area affix; otherwise every Village or Normal
            // neighbour must be Occupied, and neighbours of other types are ignored.
            if (pointData.type == MapPointType.Tower)
            {
                var affix = SingletonConfig<Season4Config>.instance.affixes.GetAffix(areaData.affix);
                if (affix != null && affix is S4GuchengAffix)
                {
                    return true;
                }

                foreach (var tmpIndex in pointData.neighbors)
                {
                    var tmpData = areaData.points[tmpIndex];
                    if (tmpData.type == MapPointType.Village || tmpData.type == MapPointType.Normal)
                    {
                        //小城
                        if (tmpData.status != MapPointStatus.Occupied)
                        {
                            return false;
                        }
                    }
                }

                // Logged once per buff tower through buffAttackables; the affix shortcut above
                // returns before this, so no log is made on that path.
                if (pointData.towerType == TowerType.Buff && !self.log.buffAttackables.Contains(gpIndex))
                {
                    self.log.buffAttackables.Add(gpIndex);
                    var pName = SingletonConfig<Season4Config>.instance.nodeNames.GetName(gpIndex, pointData.type);
                    S4LogDao.AddLog(S4LogType.BuffAttackable, pName);
                }

                return true;
            }

            // A fort needs all of its neighbours Occupied and is logged once when it first passes.
            if (pointData.type == MapPointType.Fort)
            {
                foreach (var tmpIndex in pointData.neighbors)
                {
                    if (areaData.points[tmpIndex].status != MapPointStatus.Occupied)
                    {
                        return false;
                    }
                }

                if (!self.log.fortAttackables.Contains(gpIndex))
                {
                    self.log.fortAttackables.Add(gpIndex);
                    var pName = SingletonConfig<Season4Config>.instance.nodeNames.GetName(gpIndex, pointData.type);
                    S4LogDao.AddLog(S4LogType.FortAttackable, pName);
                }

                return true;
            }

            //其他点 -- 占有结束点
            if (areaData.points[areaData.endP].status != MapPointStatus.Occupied)
            {
                return false;
            }

            // Other types, such as the castle, also need the area's end point taken before the
            // all-neighbours test.
            foreach (var tmpIndex in pointData.neighbors)
            {
                if (areaData.points[tmpIndex].status != MapPointStatus.Occupied)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsInBattle()
        {
            if (global.mapData != null)
            {
                // A battle counts only for a map with an id and exactly three areas whose expiry,
                // parsed to Ticks, is still later than rTimeOnServer.
                if (!string.IsNullOrEmpty(global.mapData.id) && global.mapData.areas.Count == 3)
                {
                    long expired = Season2.DateUtil.ParseDateTimeOrZero(global.mapData.expiredTime).Ticks;
                    if (JalmeDex.Game_SaveLoad.rTimeOnServer < expired)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsFinishBattle()
        {
            if (global.mapData == null)
            {
                return false;
            }

            return global.mapData.finished;
        }

        /// <summary>
        /// True when the loaded map is the one self.nowMapId records; false with no map.
        /// </summary>
        public bool IsRightMap()
        {
            if (global.mapData != null && global.mapData.id == self.nowMapId)
            {
                return true;
            }

            return false;
        }

        public string GetMyTitle()
        {
            // totalMoney is cast to int before the title lookup.
            return SingletonConfig<Season4Config>.instance.data.GetTile((int) self.totalMoney);
        }

        public bool HasClub()
        {
            // A club id of 0 or less counts as no club.
            return clubInfo != null && clubInfo.id > 0;
        }

        public bool IsLeader()
        {
            if (clubInfo == null || clubInfo.id <= 0)
            {
                return false;
            }

            return userGId == clubInfo.leaderId;
        }

        /// <summary>
        /// A different map id, or null, wipes the per-map part of self and resets
        /// justBattleGpIndex; reloading the same id keeps the player's progress.
        /// </summary>
        public void LoadMapData(MapData mapData, bool finish)
        {
            global.mapData = mapData;
            global.mapFinish = finish;
            if (mapData == null || mapData.id != self.nowMapId)
            {
                self.ClearForNewMapData();
                justBattleGpIndex = -1;
                // New ids are stored in both self.points.mapId and self.nowMapId, so
                // RefreshPointsStatus and IsRightMap match the new map.
                if (mapData != null && mapData.id != null)
                {
                    self.points.mapId = mapData.id;
                    self.nowMapId = mapData.id;
                }
            }

            if (mapData != null && mapData.areas.Count == 3)
            {
                //兼容老地图-添加词缀
                if (mapData.areas[0].affix == 0 && mapData.areas[1].affix == 0)
                {
                    // Maps with three areas whose first two affixes are both 0 get affixes created
                    // from config.
                    SingletonConfig<Season4Config>.instance.CreateAffixesForOld(mapData);
                }
            }
        }

        public void LoadBattleData(List<S4MemberBattleEntity> userDatas, string markData)
        {
            // Mark data, member battles and the point refresh each run in their own try, so a
            // failure in one is logged and the later steps still run.
            try
            {
                global.markData.markPoints.Clear();
                global.markData.lookPoints.Clear();
                // An empty markData leaves both mark lists empty.
                if (!string.IsNullOrEmpty(markData))
                {
                    var tmpMarkData = JsonUtility.FromJson<MarkDataEnttiy>(markData);
                    global.markData.markPoints.AddRange(tmpMarkData.markPoints);
                    global.markData.lookPoints.AddRange(tmpMarkData.lookPoints);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            try
            {
                global.mermberBattles.Clear();
                if (userDatas != null)
                {
                    foreach (var member in userDatas)
                    {
                        // A member with empty data is still added, holding a default points
                        // entity.
                        var tmpData = new S4MemberBattleDataEntity();
                        tmpData.memberId = member.memberId;
                        if (!string.IsNullOrEmpty(member.data))
                        {
                            tmpData.points = JsonUtility.FromJson<S4MemberBattlePEnttiy>(member.data);
                            if (tmpData.memberId == memberId)
                            {
                                //看看会不会被跳回去丢失攻占上的进度
                                var tmpBuffer = new S4MemberBattlePEnttiy();
                                // For this player's own entry, the server copy is merged with
                                // local progress, keeping the larger value per key. Server 40
                                // against local 55 keeps 55, and keys held only locally are kept,
                                // so a stale server copy cannot roll progress back.
                                tmpBuffer.mapId = tmpData.points.mapId;
                                tmpBuffer.keys.AddRange(tmpData.points.keys);
                                tmpBuffer.values.AddRange(tmpData.points.values);
                                foreach (var keyName in self.points.keys)
                                {
                                    var tmpValue = self.points[keyName];
                                    if (tmpBuffer.ContainsKey(keyName))
                                    {
                                        tmpBuffer[keyName] = Mathf.Max(tmpBuffer[keyName], tmpValue);
                                    }
                                    else
                                    {
                                        tmpBuffer[keyName] = tmpValue;
                                    }
                                }

                                // The merged buffer takes the server's mapId and becomes the local
                                // progress.
                                self.points =tmpBuffer;
                            }
                        }
                        global.mermberBattles.Add(tmpData);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            try
            {
                //缺少的地块
                RefreshPointsStatus();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Logs a point's occupation once per global index through ocqList, with extra entries for
        /// buff towers and for the end point of each area.
        /// </summary>
        private void CheckOcqLog(int areaIndex, int pIndex)
        {
            int gpIndex = MapData.GetGlobalPosIndex(pIndex, areaIndex);
            if (!self.log.ocqList.Contains(gpIndex))
            {
                self.log.ocqList.Add(gpIndex);
                MapPointData pointData = global.mapData.GetPos(gpIndex);
                var pName = SingletonConfig<Season4Config>.instance.nodeNames.GetName(gpIndex, pointData.type);
                S4LogDao.AddLog(S4LogType.Ocp, pName);
                if (pointData.towerType == TowerType.Buff)
                {
                    S4LogDao.AddLog(S4LogType.GetTowerBuff, pName);
                }

                if (areaIndex == 0 && pIndex == global.mapData.areas[0].endP)
                {
                    S4LogDao.AddLog(S4LogType.FinishArea0, null);
                }
                else if (areaIndex == 1 && pIndex == global.mapData.areas[1].endP)
                {
                    S4LogDao.AddLog(S4LogType.FinishArea1, null);
                }
                else if (areaIndex == 2 && pIndex == global.mapData.areas[2].endP)
                {
                    S4LogDao.AddLog(S4LogType.FinishArea2, null);

                    // Taking area 2's end point also logs the castle of area 2 by name.
                    int cgpIndex = MapData.GetGlobalPosIndex(global.mapData.areas[2].castleP, 2);
                    var cName = SingletonConfig<Season4Config>.instance.nodeNames.GetName(cgpIndex, MapPointType.Castle);
                    S4LogDao.AddLog(S4LogType.FindCastle, cName);
                }
            }
        }

        public void RefreshPointsStatus()
        {
            // Nothing to refresh without a map id.
            if (global.mapData == null || string.IsNullOrEmpty(global.mapData.id))
            {
                return;
            }

            // Local progress recorded for another map is discarded and re-tagged with the current
            // map id.
            if (global.mapData != null && !string.IsNullOrEmpty(self.points.mapId) && self.points.mapId != global.mapData.id)
            {
                self.points.Clear();
                self.points.mapId = global.mapData.id;
            }

            // posBattleData is rebuilt from scratch on every refresh.
            var posShares = global.posBattleData;
            posShares.Clear();
            foreach (var userData in global.mermberBattles)
            {
                if (userData.memberId != memberId)
                {
                    // Other members' progress is summed only when it is tagged with this map or
                    // carries no map id; the player's own entry is skipped, since self.points
                    // holds the merged copy.
                    if (string.IsNullOrEmpty(userData.points.mapId) || userData.points.mapId == global.mapData.id)
                    {
                        foreach (var keyName in userData.points.keys)
                        {
                            var tmpValue = userData.points[keyName];
                            if (posShares.ContainsKey(keyName))
                            {
                                posShares[keyName] += tmpValue;
                            }
                            else
                            {
                                posShares[keyName] = tmpValue;
                            }
                        }
                    }
                }
            }

            // Own progress is added last. Members at 30 and 50 plus own 25 on one key give 105,
            // enough to occupy.
            foreach (var keyName in self.points.keys)
            {
                var tmpValue = self.points[keyName];
                if (posShares.ContainsKey(keyName))
                {
                    posShares[keyName] += tmpValue;
                }
                else
                {
                    posShares[keyName] = tmpValue;
                }
            }

            //占领地块
            foreach (var keyPair in posShares)
            {
                // Keys are global position indices as strings; the summed value becomes the
                // point's progress and may exceed 100.
                var pData = global.mapData.GetPos(keyPair.Key);
                pData.progress = keyPair.Value;
                if (pData.status != MapPointStatus.Occupied)
                {
                    // Points already Occupied keep that status; this method never reverts it.
                    var gpIndex = int.Parse(keyPair.Key);
                    MapData.ChangeGlobalToLocal(gpIndex, out int pIndex, out int aIndex);
                    // A total of 100 or more occupies the point and logs it.
                    if (keyPair.Value >= 100f)
                    {
                        pData.status = MapPointStatus.Occupied;
                        CheckOcqLog(aIndex, pIndex);
                        var aData = global.mapData.areas[aIndex];
                        //传送点
                        if (pData.transLink >= 0)
                        {
                            // A Missing transLink partner becomes Found, which also lets
                            // IsAttackable open the partner.
                            var tmpPData = aData.points[pData.transLink];
                            if (tmpPData.status == MapPointStatus.Missing)
                            {
                                tmpPData.status = MapPointStatus.Found;
                            }
                        }

                        //求情点
                        foreach (var tmpIndex in pData.neighbors)
                        {
                            // Unoccupied event points (eventIndex of 0 or more) next to a newly
                            // taken point are taken with it.
                            var tmpPData = aData.points[tmpIndex];
                            if (tmpPData.eventIndex >= 0 && tmpPData.status != MapPointStatus.Occupied)
                            {
                                tmpPData.status = MapPointStatus.Occupied;
                                CheckOcqLog(aIndex, tmpIndex);
                            }
                        }
                    }
                    else if (keyPair.Value > 0)
                    {
                        // The first progress on a point logs a Battle entry, and passing 70 logs
                        // once more; both lists stop repeats across refreshes.
                        if (!self.log.battleList.Contains(gpIndex))
                        {
                            self.log.battleList.Add(gpIndex);
                            var pName = SingletonConfig<Season4Config>.instance.nodeNames.GetName(gpIndex, pData.type);
                            S4LogDao.AddLog(S4LogType.Battle, pName);
                        }

                        if (keyPair.Value > 70 && !self.log.battleProgressList.Contains(gpIndex))
                        {
                            self.log.battleProgressList.Add(gpIndex);
                            var pName = SingletonConfig<Season4Config>.instance.nodeNames.GetName(gpIndex, pData.type);
                            S4LogDao.AddLog(S4LogType.Progress70, pName);
                        }
                    }
                }
            }

            // marked and nearFound are derived flags, cleared on every point before being rebuilt
            // below.
            foreach (var aData in global.mapData.areas)
            {
                foreach (var pData in aData.points)
                {
                    pData.marked = false;
                    pData.nearFound = false;
                }
            }

            foreach (var pIndex in global.markData.markPoints)
            {
                var pData = global.mapData.GetPos(pIndex);
                pData.marked = true;
            }

            // Look points chosen by the leader reveal Missing points; debuff towers revealed this
            // way are logged.
            foreach (var pIndex in global.markData.lookPoints)
            {
                var pData = global.mapData.GetPos(pIndex);
                if (pData.status == MapPointStatus.Missing)
                {
                    pData.status = MapPointStatus.Found;
                    if (pData.towerType == TowerType.Debuff)
                    {
                        var pName = SingletonConfig<Season4Config>.instance.nodeNames.GetName(pIndex, pData.type);
                        S4LogDao.AddLog(S4LogType.FindDeTower, pName);
                    }
                }
            }

            //占领据点 的 未占领的邻居点要变为发现点
            foreach (var aData in global.mapData.areas)
            {
                // Every non-castle Missing neighbour of an Occupied point becomes Found.
                foreach (var pData in aData.points)
                {
                    if (pData.status == MapPointStatus.Occupied)
                    {
                        foreach (var tmpIndex in pData.neighbors)
                        {
                            var tmpPData = aData.points[tmpIndex];
                            if (tmpPData.type != MapPointType.Castle)
                            {
                                if (tmpPData.status == MapPointStatus.Missing)
                                {
                                    tmpPData.status = MapPointStatus.Found;
                                    if (tmpPData.towerType == TowerType.Debuff)
                                    {
                                        int pIndex = MapData.GetGlobalPosIndex(tmpIndex, aData.areaIndex);
                                        var pName = SingletonConfig<Season4Config>.instance.nodeNames.GetName(pIndex, tmpPData.type);
                                        S4LogDao.AddLog(S4LogType.FindDeTower, pName);
                                    }
                                }
                            }
                        }
                    }
                }

                //如果占领了结束点。那么城堡也变成发现点
                if (aData.points[aData.endP].status == MapPointStatus.Occupied)
                {
                    // The castle is revealed only through its area's end point, never through
                    // neighbours; castleP below 0 means the area has none.
                    if (aData.castleP >= 0)
                    {
                        var pCastle = aData.points[aData.castleP];
                        if (pCastle.status == MapPointStatus.Missing)
                        {
                            pCastle.status = MapPointStatus.Found;
                        }
                    }
                }
            }

            //发现的点 影响力 的 没占领点 变 发现点
            foreach (var aData in global.mapData.areas)
            {
                foreach (var pData in aData.points)
                {
                    //发现点
                    if (pData.status == MapPointStatus.Found)
                    {
                        // Runs after the reveals above, so points found in this refresh also mark
                        // their Missing neighbours as nearFound. Forts, castles and buff towers
                        // never get nearFound.
                        foreach (var tmpIndex in pData.neighbors)
                        {
                            var tmpPData = aData.points[tmpIndex];
                            //不是城池，且未占有
                            if (tmpPData.type != MapPointType.Fort && tmpPData.type != MapPointType.Castle)
                            {
                                //buff只算确定发现的tower 或 攻打后发现的
                                if (tmpPData.type != MapPointType.Tower || tmpPData.towerType != TowerType.Buff)
                                {
                                    if (tmpPData.status == MapPointStatus.Missing)
                                    {
                                        tmpPData.nearFound = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //开启下一个区域
            for (int i = 0; i < global.mapData.areas.Count - 1; i++)
            {
                // Taking area i's end point reveals area i+1's start point; the last area has no
                // successor.
                var aData = global.mapData.areas[i];
                if (aData.points[aData.endP].status == MapPointStatus.Occupied)
                {
                    //解锁下一个地区的起始点
                    var n_aData = global.mapData.areas[i + 1];
                    var n_pData = n_aData.points[n_aData.startP];
                    if (n_pData.status == MapPointStatus.Missing)
                    {
                        n_pData.status = MapPointStatus.Found;
                    }
                }
            }

            //完成,第三个区域必须攻打开始点，才能攻打结束点，结束点占有，即城池占领
            var lastArea = global.mapData.areas[2];
            // The map counts as finished once the castle of area 2 is Occupied.
            var pCastleLast = lastArea.points[lastArea.castleP];
            if (pCastleLast.status == MapPointStatus.Occupied)
            {
                global.mapData.finished = true;
            }

            //判定代理攻
            CheckProxyFinishLog();
            // Both log checks run after the statuses above are final.
            CheckLookPointLog();

            //占领推图
            if (pCastleLast.status == MapPointStatus.Occupied && !global.mapFinish)
            {
                // Reported only while mapFinish is false; on result 0 the callback sets mapFinish
                // and copies the club's finish count from the reply.
                ClubNetDao.FinishMap(userGId, (result, domain) =>
                {
                    if (result == 0)
                    {
                        global.mapFinish = true;
                        clubInfo.finishCount = domain.finishCount;      //刷新一下
                    }
                });
            }

            //计算体力量-纳克尔
            self.maxPhy = (int)SingletonConfig<Season4Config>.instance.data.maxPhysical;
            // maxPhy starts from config. The first area in order 0 to 2 whose start point has left
            // Missing and whose affix is S4NailislAffix replaces it.
            for (int i = 0; i < 3; i++)
            {
                var area = global.mapData.areas[i];
                if (area.points[area.startP].status != MapPointStatus.Missing)
                {
                    var affix = SingletonConfig<Season4Config>.instance.affixes.GetAffix(area.affix);
                    if (affix != null && affix is S4NailislAffix nailisl)
                    {
                        // Starts at 1 and adds addPhy per Occupied non-event Normal or Village
                        // point: with addPhy 2 and four such points, maxPhy is 9.
                        int value = 1;
                        foreach (var point in area.points)
                        {
                            if (point.eventIndex < 0 && (point.type == MapPointType.Normal || point.type == MapPointType.Village))
                            {
                                if (point.status == MapPointStatus.Occupied)
                                {
                                    value += nailisl.addPhy;
                                }
                            }
                        }

                        self.maxPhy = value;
                        // Current physical is clamped to the new maximum.
                        self.physical = Math.Min(value, (int)self.physical);
                        // Only that first area counts; later areas are not checked.
                        break;
                    }
                }
            }
        }

        private void CheckProxyFinishLog()
        {
            // For proxies this player sent and saw agreed, logs FinishProxy once per proxy id when
            // the target point becomes Occupied.
            foreach (var proxy in allProxies)
            {
                if (proxy.fromId == memberId && self.agreeProxied.Contains(proxy.id))
                {
                    if (!self.log.proxyFinishList.Contains(proxy.id))
                    {
                        var pData = global.mapData.GetPos(proxy.gpIndex);
                        if (pData.status == MapPointStatus.Occupied)
                        {
                            // The id is recorded even when the delegate is no longer a member, so
                            // no log is made for it later.
                            self.log.proxyFinishList.Add(proxy.id);
                            var toMember = GetMemberById(proxy.toId);
                            if (toMember != null)
                            {
                                var pName = SingletonConfig<Season4Config>.instance.nodeNames.GetName(proxy.gpIndex, pData.type);
                                S4LogDao.AddProxyLog(S4LogType.FinishProxy, toMember.userName, pName);
                            }
                        }
                    }
                }
            }
        }

        private void CheckLookPointLog()
        {
            // Look and mark points are logged with the leader's name; with no leader found nothing
            // is recorded, so they are logged on a later refresh that finds one.
            var leader = GetLeader();
            if (leader != null)
            {
                foreach (var pIndex in global.markData.lookPoints)
                {
                    if (!self.log.lookPoints.Contains(pIndex))
                    {
                        self.log.lookPoints.Add(pIndex);
                        S4LogDao.AddLog(S4LogType.LookPoint, leader.userName);
                    }
                }

                foreach (var pIndex in global.markData.markPoints)
                {
                    if (!self.log.markPoints.Contains(pIndex))
                    {
                        self.log.markPoints.Add(pIndex);
                        S4LogDao.AddLog(S4LogType.Mark, leader.userName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Base for log entry payloads: a type tag plus a text form without double quotes, and a UI
    /// description each subclass builds.
    /// </summary>
    public abstract class AS4LogInfoBean
    {
        public const string GHOST_NAME_DELIMITER = "`";
        /// <summary>
        /// Private and not marked for serialization, so JsonUtility leaves it out of the info
        /// string; SetLogType must supply it again after parsing.
        /// </summary>
        private S4LogType _logType;

        public abstract string GetUIDescription(Color tipColor);

        public virtual S4LogType logType => _logType;

        public void SetLogType(S4LogType logType)
        {
            _logType = logType;
        }

        //方便训练 - 不能加引号
        public virtual string GetInfoString()
        {
            // Serializes public fields and swaps every double quote for "~", so the string holds
            // no quotes.
            return JsonUtility.ToJson(this).Replace("\"", "~");
        }

        //方便训练 - 不能加引号
        public virtual void ParseInfoString(string str)
        {
            // Turns "~" back into quotes, then overwrites this object's fields from the JSON.
            str = str.Replace("~", "\"");
            JsonUtility.FromJsonOverwrite(str, this);
        }

        /// <summary>
        /// Gives the same quote-free JSON as GetInfoString.
        /// </summary>
        public override string ToString()
        {
            return GetInfoString();
        }
    }

    [Serializable]
    public class ProxyLogInfoBean : AS4LogInfoBean
    {
        public string value1;
        public string value2;
        public int desIndex;

        /// <summary>
        /// Fills the description chosen by logType and desIndex: ${value1} as stored, ${value2}
        /// after local(), each wrapped in a rich-text color tag with the RGBA hex of tipColor
        /// (white gives FFFFFFFF).
        /// </summary>
        public override string GetUIDescription(Color tipColor)
        {
            string des = LangSingletonConfig<Season4LogLangConfig>.instance.GetInfoSet(logType).GetDescription(desIndex);
            string value = value2.local();
            return des.Replace("${value1}", $"<color=#{ColorUtility.ToHtmlStringRGBA(tipColor)}>{value1}</color>")
                      .Replace("${value2}", $"<color=#{ColorUtility.ToHtmlStringRGBA(tipColor)}>{value}</color>");
        }
    }

    [Serializable]
    public class S4ComLogInfoBean : AS4LogInfoBean
    {
        public int desIndex;

        /// <summary>
        /// Returns the description for logType and desIndex as is, with no placeholders filled.
        /// </summary>
        public override string GetUIDescription(Color tipColor)
        {
            return LangSingletonConfig<Season4LogLangConfig>.instance.GetInfoSet(logType).GetDescription(desIndex);
        }
    }

    [Serializable]
    public class S4ComParamLogInfoBean : AS4LogInfoBean
    {
        public string value;
        public int desIndex;

        public override string GetUIDescription(Color tipColor)
        {
            string des = LangSingletonConfig<Season4LogLangConfig>.instance.GetInfoSet(logType).GetDescription(desIndex);
            var newValue = value;
            // value is passed through local() only for log types whose IsLanguageKey holds;
            // otherwise it is shown as stored.
            if (logType.IsLanguageKey())
            {
                newValue = value.local();
            }

            // Only the ${value} placeholder is replaced, wrapped in a color tag from tipColor.
            return des.Replace("${value}", $"<color=#{ColorUtility.ToHtmlStringRGBA(tipColor)}>{newValue}</color>");
        }
    }
}
