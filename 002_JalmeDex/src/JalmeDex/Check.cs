/*
 * Answers gameplay questions from save progress, config tables and the current level, and repairs
 * equipment data in the save. Each feature gate compares Game_SaveLoad.rwReachLevel with a
 * threshold in Vals, using the same minus-one rule. The level and mode queries read
 * Game_Level.rwInst, its name and mode, and the season battle managers. CheckRandomProps is the
 * main repair pass. It runs through dungeon shards, equip groups, the bag, the warehouse, the temp
 * item tables and shop sales, and builds up compensation in one CheckResetData. It writes those
 * totals back to Game_SaveLoad at the end. hasUIObjOver keeps its raycast scratch objects in
 * static fields that every call shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Sirenix.OdinInspector;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// 常用判定定义
    /// </summary>
    public static class Check
    {
        /// <summary>
        /// Scratch pointer data for hasUIObjOver. It is created on the first call, bound to
        /// whatever EventSystem.current is at that moment, and reused after that, so only its
        /// position changes from call to call.
        /// </summary>
        private static PointerEventData _eventData;
        private static RaycastResult _checkRay;
        /// <summary>
        /// Shared result buffer. hasUIObjOver clears it before every RaycastAll, so results from an
        /// earlier call never leak into the next one, and no new list is allocated per call.
        /// </summary>
        private static List<RaycastResult> _checkResults = new List<RaycastResult>();

        /// <summary>    
        /// 无网
        /// </summary>
        public static bool isNoNet
        {
            get
            {
                // Only NotReachable counts as no network. Carrier data and local network both give
                // false.
                return Application.internetReachability == NetworkReachability.NotReachable;
            }
        }

        /// <summary>
        /// 熔炼解锁
        /// </summary>
        public static bool isSmeltUnlocked()
        {
            // Unlock rule used by most gates below: the config value is the level whose clear
            // unlocks the feature, and it is compared with rwReachLevel minus one. Example: a
            // config of 10 unlocks once rwReachLevel is 9 or more. The (int) cast cuts off any
            // fraction, so 10.7 behaves as 10.
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockSmeltOnClear - 1;
        }

        /// <summary>
        /// 符文分解解锁
        /// </summary>
        public static bool isBreakupUnlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockBreakupOnClear - 1;
        }

        /// <summary>
        /// 心像解锁
        /// </summary>
        public static bool isAgentiaUnlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockAgentiaOnClear - 1;
        }

        /// <summary>
        /// 幽灵解锁
        /// </summary>
        public static bool isGhostUnlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockGhostOnClear - 1;
        }
        /// <summary>
        /// 仓库解锁
        /// </summary>
        public static bool isWareHouseUnlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockWarehouseClear - 1;
        }

        /// <summary>
        /// Same minus-one rule, using the season card threshold.
        /// </summary>
        public static bool isNewSeasonCardUnlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockSeasonCardClear - 1;
        }

        public static bool isLegendPropForgeUnlock()
        {
            // This gate depends on completed runs, not on reached level: it opens once the endless
            // boss completion count for argument 500 is above zero.
            return Game_SaveLoad.getEndlessBossCompleteTimes(500) > 0;
        }

        /// <summary>
        /// 梦魇解锁
        /// </summary>
        public static bool isS3Unlocked()
        {
            // Same minus-one rule, using the S3 threshold. The S4, S6 and S7 gates below follow
            // the same pattern with their own config fields.
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockS3OnClear - 1;
        }
        /// <summary>
        /// 合约解锁
        /// </summary>
        public static bool isS4Unlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int)Vals.Inst._exVals._unlockS4OnClear - 1;
        }
        /// <summary>
        /// 阵前兽解锁
        /// </summary>
        public static bool isS6Unlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int)Vals.Inst._exVals._unlockS6OnClear - 1;
        }
        /// <summary>
        /// S7赛季解锁
        /// </summary>
        public static bool isS7Unlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockS7OnClear - 1;
        }

        /// <summary>
        /// S7-局内特质解锁
        /// </summary>
        public static bool isPerkUnlocked()
        {
            // Perk and BD recommendation gates use separate thresholds, so they can open at
            // different levels from the S7 season gate.
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockPerkOnClear - 1;
        }
        
        /// <summary>
        /// S7-BD推荐解锁
        /// </summary>
        public static bool isBDRecommendationUnlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockBDRecommendationOnClear - 1;
        }

        /// <summary>
        /// 商店解锁
        /// </summary>
        public static bool isShopUnlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockShopOnClear - 1;
        }


        /// <summary>
        /// 遗迹解锁
        /// </summary>
        public static bool isDungeonUnlocked()
        {
            // The dungeon threshold comes from the first dungeon entry, index 0, not from _exVals.
            // A later dungeon's own unlock level plays no part here.
            return Game_SaveLoad.rwReachLevel >= Vals.Inst.getDungeon(0)._unlockOnClearLv - 1;
        }
        /// <summary>
        /// Overload for a caller-supplied reach level, so a level other than the saved rwReachLevel
        /// can be tested. It uses the same index-0 threshold and minus-one rule.
        /// </summary>
        public static bool isDungeonUnlocked(int reachLv)
        {
            return reachLv >= Vals.Inst.getDungeon(0)._unlockOnClearLv - 1;
        }
        /// <summary>
        /// 钢铁风暴解锁
        /// </summary>
        public static bool isArenaUnlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockArenaOnClear - 1;
        }
        /// <summary>
        /// 钢铁风暴解锁
        /// </summary>
        public static bool isArenaUnlocked(int reachLv)
        {
            // Same as the parameterless arena gate, but with an explicit reach level instead of
            // the saved one.
            return reachLv >= (int)Vals.Inst._exVals._unlockArenaOnClear - 1;
        }
        /// <summary>
        /// 新星排名解锁
        /// </summary>
        public static bool isNewcomerRankUnlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockNewcomerRankOnClear - 1;
        }

        /// <summary>
        /// 苍蚀排名解锁
        /// </summary>
        public static bool isSeasonUnlocked()
        {
            // The season lock flag wins over progress: while it is set, the result is false at any
            // reach level.
            if (Vals_Season.Inst._isSeasonLock) return false;
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockSeasonOnClear - 1;
        }

        /// <summary>
        /// 苍蚀比拼解锁
        /// </summary>
        public static bool isSeasonCompetUnlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._unlockSeasonRaceOnClear - 1;
        }
        
        /// <summary>
        /// 达到引导关
        /// </summary>
        public static bool isReachGuideLevel()
        {
            // Same threshold rule, applied to the guide-login trigger level instead of a feature.
            return Game_SaveLoad.rwReachLevel >= (int)Vals.Inst._exVals._guideLoginOnClear - 1;
        }

        /// <summary>
        /// 达到通关关系
        /// </summary>
        public static bool isDailyPackUnlocked(int unlockLevel)
        {
            // The caller supplies the unlock level. Example: unlockLevel 5 gives true once
            // rwReachLevel is 4 or more.
            return Game_SaveLoad.rwReachLevel >= unlockLevel - 1;
        }

        public static bool isInSeasonActivity()
        {
            // Reads a static running flag on the activity battle manager. No instance lookup is
            // involved.
            return SeasonActivity.SABattleManager.rRunning;
        }

        public static bool isInSeasonWildpark()
        {
            // Reads rRunning from the SingletonUnity instance of the wildpark battle manager,
            // without the hasInstance guard that isCantOpenBackpack applies first.
            return SingletonUnity<SeasonWildpark.SWBattleManager>.Instance.rRunning;
        }
        

        /// <summary>
        /// AI寻路解锁
        /// </summary>
        public static bool isAutoFindPathUnlocked()
        {
            return Game_SaveLoad.rwReachLevel >= (int) Vals.Inst._exVals._guideAutoFindPath - 1;
        }

        public static bool isCanEnterOtherGameplay()
        {
            // Any active special mode blocks entry: endless, S3/S4/S6/S7 battles, arena, dungeon,
            // boss fight, season competition, activity or wildpark. Only the boss-fight clause
            // checks Game_Level.rwInst for null before using it. The property checks before it
            // handle a missing level themselves.
            if (isInEndlessLevel || isS3Battle || isS4Battle || isS6Battle || isS7Battle || isInArena() || isDungeonLevel || (Game_Level.rwInst != null && Game_Level.rwInst.rIsInBossFight) || Game_SaveLoad.inSeasonCompet || isInSeasonActivity() || SingletonUnity<SeasonWildpark.SWBattleManager>.Instance.rRunning)
                return false;
            return true;
        }
        
        public static bool isPlayerAlive()
        {
            // Precondition: Game_Level.rwInst must exist. Only the player reference is
            // null-checked, and a dead player also gives false.
            var player = Game_Level.rwInst.rPlayer;
            if (player == null|| !player.rIsAlive) return false;
            return true;
        }

        public static bool isCantOpenBackpack()
        {
            // The activity manager decides its own backpack restriction. The wildpark manager
            // blocks the backpack for its whole run.
            if (SeasonActivity.SABattleManager.isCantOpenBackpack())
                return true;
            // hasInstance is checked first, so no wildpark instance is touched when none exists.
            if (SingletonUnity<SeasonWildpark.SWBattleManager>.hasInstance && SingletonUnity<SeasonWildpark.SWBattleManager>.Instance.rRunning)
                return true;
            return false;
        }

        /// <summary>
        /// 玩家是否可见
        /// </summary>
        /// <returns></returns>
        public static bool isPlayerVisible()
        {
            var player = Game_Level.rwInst.rPlayer;
            // Like isPlayerAlive, but stealth also counts as not visible. The same precondition
            // applies: Game_Level.rwInst must be non-null.
            if (player == null|| !player.rIsAlive|| player.rwStealth) return false;
            return true;
        }

        /// <summary>
        /// boss战...
        /// </summary>
        public static bool isInBossFight()
        {
            // Reads the boss-fight flag directly. Game_Level.rwInst must be non-null.
            return Game_Level.rwInst.rIsInBossFight;
        }

        /// <summary>
        /// 装备附魔是否解锁
        /// </summary>
        public static bool isEquipEnchantUnlocked(this Game_ItemEquip_Save itemSave)
        {
            return true;
        }


        /// <summary>
        /// 是否是降幅关卡
        /// </summary>
        public static bool isLevelDropLow
        {
            get
            {
                Game_Level lv = Game_Level.rwInst;
                // Returns false outside any level. The remaining checks all need the level
                // instance.
                if (lv == null) return false;
                //增益关排除(1级怪增益关，与无尽关比较 玩家有200%伤害加成)
                if(lv.rMode.isNotNull())return false;

                // Endless level ids never count as reduced-drop levels, whatever their kill count.
                if (lv.rData._id.isEndlessLevel()) return false;

                int monsterTotalNum = lv.rData._monNum;
                // A level counts as reduced-drop only once the saved kill count for its id reaches
                // the level's monster total. Example: _monNum 30 with 30 kills gives true; with 29
                // kills it gives false.
                if (Game_SaveLoad.getLevelKill(lv.rData._id) < monsterTotalNum) return false;
                return true;
            }
        }


        /// <summary>
        /// 是否处于关卡中
        /// </summary>
        public static bool isInLevel()
        {
            // Reads the static in-level flag. No level instance is needed for this call.
            return Game_Level.rIsInLevel;
        }

        /// <summary>
        /// 是否是无限关
        /// </summary>
        public static bool isLevelInfinite
        {
            get
            {
                // Dungeon levels are left out even when their instance reports rIsInfinite.
                // Game_Level.rwInst must be non-null.
                return Game_Level.rwInst.rIsInfinite && !isDungeonLevel;
            }
        }
        public static bool isDungeonLevel
        {
            get
            {
                if (!Game_Level.rIsInLevel) return false;
                // Dungeon levels are recognized only by a level object name starting with "T".
                return Game_Level.rwInst.name.StartsWith("T");
            }
        }

        /// <summary>
        /// 判断当前是否是主线关卡
        /// </summary>
        public static bool isMainLevel
        {
            get
            {
                if (!Game_Level.rIsInLevel) return false;
                //主线关卡判断逻辑：类型是普通关卡并且id在 有效区间内
                try
                {
                    // Main levels have a purely numeric name from 1 to the total normal level
                    // count. A non-numeric name makes int.Parse throw, and the catch turns that
                    // into false. Example with 100 normal levels: "57" gives true, while "0",
                    // "101" and "T3" give false.
                    int index = int.Parse(Game_Level.rwInst.name);
                    if (index < 1 || index > Vals.Inst.getTotalNormalLevelCount()) return false;
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 梦魇战斗
        /// </summary>
        public static bool isS3Battle { get { return Season3.S3SpaceManager.IsInRunning; } }
       
        /// <summary>
        /// Battle state comes from the S4 manager's running flag, not from the current level
        /// instance.
        /// </summary>
        public static bool isS4Battle { get { return Season4.S4BattleManager.IsInRunning; } }

        /// <summary>
        /// Same as isS4Battle, but for the S6 manager.
        /// </summary>
        public static bool isS6Battle { get { return Season6.S6BattleManager.IsInRunning; } }

        /// <summary>
        /// S7 is detected by the runtime type of the current level instance. isInS7 below tests the
        /// object name instead.
        /// </summary>
        public static bool isS7Battle { get { return Game_Level.rwInst != null && Game_Level.rwInst is Season7.Game_Level_S7; } }

        /// <summary>
        /// 阵前兽关卡中
        /// </summary>
        public static bool isS6Level { get { if (Season6.S6BattleManager.IsInRunning) return true; return false; } }

        /// <summary>
        /// Same value as isS4Battle, written as an if statement.
        /// </summary>
        public static bool isS4Level { get { if (Season4.S4BattleManager.IsInRunning) return true; return false; } }
        /// <summary>
        /// 是否处于常规关卡或者无尽关卡
        /// </summary>
        public static bool isMainAndEndlessLevel { get { return isInEndlessLevel || isMainLevel; } }

        /// <summary>
        /// 是否是无尽关
        /// </summary>
        public static bool isInEndlessLevel
        {
            get
            {
                if (!Game_Level.rIsInLevel) return false;
                // Each link of the chain is null-checked before the id test. The id goes through
                // isEndlessLevel with checkNext false.
                return Game_Level.rwInst.rData != null && Game_Level.rwInst.rData._id != null && isEndlessLevel(Game_Level.rwInst.rData._id);
            }
        }

        public static bool isEndlessLevel(this string id, bool checkNext = false)
        {
            // Stays at -1 when the id does not parse, and -1 is never at or above the level count,
            // so a bad or null id gives false.
            int index = -1;
            try
            {
                // Ids are 1-based. Without checkNext, one is subtracted to get a zero-based index.
                // With checkNext the id itself is used as the index, which asks whether the level
                // after this id is endless.
                index = int.Parse(id) - (checkNext ? 0 : 1);
            }
            catch
            {
            }

            // Example with N normal levels: id "N" gives index N-1 and false, while "N+1" gives
            // index N and true. With checkNext, id "N" gives index N and true.
            if (index >= Vals.Inst.getTotalNormalLevelCount()) return true;
            return false;
        }

        public static bool isCommonLevel(this string id)
        {
            try
            {
                // Compares the raw id with the count, without subtracting one. Example with 100
                // normal levels: "99" gives true, "100" gives false, and a non-numeric id gives
                // false through the catch.
                return int.Parse(id) < Vals.Inst.getTotalNormalLevelCount();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 是否是无限关boss战
        /// </summary>
        public static bool isInEndlessBossLevel
        {
            get
            {
                if (!Game_Level.rIsInLevel) return false;
                if (Game_Level.rwInst.rMode.isNull()) return false;
                // Endless boss levels are identified by the exact mode string
                // "Game_Level_FightBoss". A level with no mode gives false.
                return Game_Level.rwInst.rMode == "Game_Level_FightBoss";
            }
        }
        public static bool isInArena()
        {
            if (Game_Level.rwInst == null) return false;
            // Arena detection is by level object name only.
            return Game_Level.rwInst.name == "ArenaBattle";
        }
        public static bool isInS7()
        {
            if (Game_Level.rwInst == null) return false;
            return Game_Level.rwInst.name == "Game_Level_S7";
        }
        public static bool isArenaPlayer(Game_Role role)
        {
            if (Game_Level.rwInst == null) return false;
            // Arena players are the level's own player or any role whose object name is "vsRole".
            // That second name marks the opponent side.
            if (role == Game_Level.rwInst.rPlayer || role.name == "vsRole")
                return true;
            return false;
        }
        public static bool isArenaMapOutOfDate()
        {
            // A stored tick value of zero means no map was generated yet, so it counts as out of
            // date.
            if (Game_SaveLoad.rwArenaMapGenTicks == 0) return true;
            var genTime = TimeSpan.FromTicks(Game_SaveLoad.rwArenaMapGenTicks);
            // The stored ticks are read as a span from the tick origin. Whole days are kept and
            // one is added, which gives the start of the next tick-day. Example: a map made
            // 738000.75 days in expires once server time passes 738001 days.
            var outTime = TimeSpan.FromDays((int)genTime.TotalDays + 1);//第二天后开启
            return Game_SaveLoad.rDateOnServer.Ticks > outTime.Ticks;
        }
        #region 装备相关



        /// <summary>
        /// lock内的元素无法添加
        /// </summary>
        public static bool isLockEquip()
        {
            // The backpack UI must exist and be in breakup mode for equipment to be locked.
            if (CommonCode.Glb<Ui_Backpack>.hasInst && CommonCode.Glb<Ui_Backpack>.Inst.isInBreakUp)
                return true;
            return false;
        }

        public static bool isMaxQuality(eItemQuality qua)
        {
            // Only unique counts as the top quality. rMaxItemQuality returns the same value.
            return qua == eItemQuality.unique;
        }

        public static eItemQuality rMaxItemQuality { get { return eItemQuality.unique; } }

        /// <summary>
        /// 奥术宠物
        /// </summary>
        /// <returns></returns>
        public static bool hasSummon()
        {
            // Scans team 0 for summon roles. A summon whose game name contains "role_guideMan" is
            // not counted.
            var list = GameRolesManager.rTeam_0;
            foreach (var v in list)
            {
                if (v.rMisc._roleType == eRoleType.summon)
                {
                    if (!v.rGameName.Contains("role_guideMan"))
                        return true;
                }
            }
            return false;
        }


        public static bool isNatureMonster(this Game_Role role)
        {
            // Anything on the player team is never a natural monster, whatever its role type.
            if (GameRolesManager.rIsPlayerTeam(role)) return false;
            switch (role.rMisc._roleType)
            {
                case eRoleType.mon:
                case eRoleType.boss:
                    return true;
                case eRoleType.summon:
                    // A summon takes its status from its summoner, so a summon of a natural
                    // monster is also one. A summon with no summoner is not.
                    if (role.rwSummoner != null)
                        return role.rwSummoner.rIsNatureMonster;
                    return false;
                default:
                    return false;
            }
        }

        #endregion

        #region 判定全状态

        /// <summary>
        /// Projects the object's world position to the screen through Camera.main and raycasts the
        /// EventSystem there. Only the topmost hit is judged. The result is false with no hit, a
        /// "touchPlane" hit, a hit outside layer 5 (Unity's UI layer), or a hit whose transform is
        /// in checkTrans. A null checkTrans accepts any UI hit.
        /// </summary>
        public static bool hasUIObjOver(GameObject chckeOne, Transform[] checkTrans)
        {
            //获取点击对象UI
            try
            {
                if (_eventData is null)
                {
                    // Built once and reused. Later calls only overwrite its position.
                    _eventData = new PointerEventData(EventSystem.current);
                }
                _eventData.position = Camera.main.WorldToScreenPoint(chckeOne.transform.position);
                _checkResults.Clear();
                // RaycastAll sorts its results, so index 0 below is the front-most raycast target.
                EventSystem.current.RaycastAll(_eventData, _checkResults);
                if (_checkResults.Count < 1) return false;
                _checkRay = _checkResults[0];
                //道具栏下方的物品互斥
                if (_checkRay.gameObject.name == "touchPlane") return false;
                if (_checkRay.gameObject.layer != 5) return false;
                //是否是UI顶层
                if (checkTrans == null) return true;
                if (checkTrans.contains(_checkRay.gameObject.transform)) return false;
                return true;
            }
            catch
            {
                // Any exception, such as a missing main camera or EventSystem, gives false.
                return false;
            }
        }

        /// <summary>
        /// 改ban的道具
        /// </summary>
        public static bool checkBanItem(string itemStr, string[] banItem)
        {
            // The first field of the parsed item string is the prefab id. The check runs on the
            // prefab's name, not on the raw string.
            string[] itemData = itemStr.toItemData();
            Game_Item item = Game_Item.getPfb(itemData[0]);
            if (item)
            {
                int idx = banItem.findIndex(val => val == item.name);
                if (idx >= 0)
                {
                    // A match sends an account ban request with the item name, then returns true.
                    // Callers in this class ignore the return value, so the ban request is the
                    // effect that counts for them.
                    Ex_DataNetOp.banAccount("改ban掉道具:" + item.name);
                    return true;
                }
            }
            else
                return false;
            return false;
        }
        #endregion

        #region 装备参与buff
        /// <summary>
        /// 装备参数套装属性
        /// </summary>
        public static string[] getEquipSuits()
        {
            // Names of suits that are active on the current equipment. Entries are added in the
            // order the suits were first met.
            List<string> li = new List<string>();

            var suits = new Dictionary<string, int>();

            // If rEquips is not a string array, the cast gives null and an empty result.
            string[] equips = Game_SaveLoad.rEquips as string[];
            if (equips == null) return li.ToArray();
            // Counts one piece per suit name. Null or empty names are ignored, so a missing extra
            // suit adds nothing.
            Action<string> spSuit = (spName) =>
              {
                  if (spName.isNotNull())
                  {
                      if (suits.ContainsKey(spName))
                      {
                          suits[spName]++;
                      }
                      else
                      {
                          suits.Add(spName, 1);
                      }
                  }
              };

            //本地套系加成;
            for (int i = 0; i < equips.Length; i++)
            {
                if (equips[i] == null)
                {
                    continue;
                }
                // Each slot adds both its main and extra suit name. Slot 1 is skipped when it
                // holds a two-hander, so a two-handed weapon that fills both slots counts as one
                // piece.
                string[] itemData = Ex.toItemData(equips[i]);
                Game_ItemEquip it = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
                Game_ItemEquip_Save data = Game_ItemEquip_Save.loadStr(itemData[1]);
                //双手武器只取一次，套装参数3件==1，不减去装备自带
                if (i == 1 && it.rEquipType == eItemEquipType.hand_two)
                {
                    continue;
                }
                spSuit(data._suitName);
                spSuit(data._exSuitName);
            }
            //保底class两件=套2;
            foreach (var k in suits.Keys)
            {
                // A suit needs at least two pieces before its config is looked up, and its first
                // tier's _needs must also be met. Example: 3 pieces with a first tier needing 2 is
                // active. A single piece is never active, even if its tier needs only 1.
                if (suits[k] >= 2)//保底class两件=套2
                {
                    var cfg = Vals.Inst._suitCfgs.getSuitCfg(k);
                    if (cfg != null)
                    {
                        var suitProps = cfg._data_SpSuitProps;
                        if (suitProps.Length > 0)
                        {
                            if (suitProps[0]._needs <= suits[k])
                            {
                                li.Add(k);
                            }
                        }
                    }
                }
            }
            return li.ToArray();
        }

        public static string getEquipSuitsStr()
        {
            // Joins the active suit names with "&" and removes the "suitProp_spName_suit_" prefix
            // everywhere. Example: "suitProp_spName_suit_a" and "suitProp_spName_suit_b" become
            // "a&b". No suits give an empty string.
            string[] suits = getEquipSuits();
            string str = "";
            for (int i = 0; i < suits.Length; i++)
            {
                if (i > 0) str += "&";
                str += suits[i];
            }
            return str.Replace("suitProp_spName_suit_", "");
        }
        #endregion

        #region 检测本地存档正确性...
        public static void checkData()
        {
        }

        #endregion
        /// <summary>
        /// 随机属性是否满级
        /// </summary>
        /// <param name="lvPropData"></param>
        public static bool isRandPropMax(object[] lvPropData)
        {
            // Layout of lvPropData: index 0 is the rand-prop data id, index 1 is checked as a
            // skill id, and the next-to-last element is the level. The roll sits at index 5 for
            // normal props and at index 4 for skill props.
            bool isMax = false;
            //dataId
            string id = lvPropData.getVal(1, "");
            //等级
            int level = lvPropData.getVal(lvPropData.Length - 2, 0);
            //是否技能
            bool isSkill = Game_RoleSkill.getPfb(id) != null;
            // A prop is maxed when its localized text, filled in with the current roll, matches
            // the text filled in with a roll of 1. Rolls that round to the same displayed value
            // count as maxed. Example: with a whole-number format, 19.6 and 20.0 both show 20.
            if (!isSkill)
            {
                string dataId = lvPropData.getVal(0, "");
                float oldRand = lvPropData.getVal(5, 0f);

                Data_ItemRandProp dataA = Vals.Inst.getItemRandProp(dataId);
                if (dataA == null)
                {
                    // A prop with no config is reported as not maxed.
                    return false;
                }

                float oldVal = dataA.getRateVal(oldRand, level);
                //属性等级1
                float new1 = dataA.getRateVal(1f, level);
                string oldGemDesc = string.Format(dataA._desc.local(), oldVal);
                string upGemDesc = string.Format(dataA._desc.local(), new1);
                if (oldGemDesc == upGemDesc)
                {
                    isMax = true;
                }
            }
            else
            {
                string dataId = lvPropData.getVal(0, "");
                float oldRand =  lvPropData.getVal(4, 0f);

                Data_ItemRandProp dataA =  Vals.Inst.getItemRandProp(dataId);
                if (dataA == null)
                {
                    return false;
                }

                int oldVal = dataA.getRateValI(oldRand, level);
                //属性等级1
                int new1 = dataA.getRateValI(1f, level);
                // Skill descriptions hold "(a b)" groups after the text. Removing ")" and
                // splitting on "(" gives the text and then one "a b" pair per group. Each pair
                // becomes a + b × value. Example: "Deal {0}(10 2)" with values 3 and 5 gives 16
                // and 20, so the prop is not maxed.
                string[] aBs = dataA._desc.local().Replace(")", "").Split('(');
                string old0 = aBs[0];
                float[] _oldVal = new float[aBs.Length - 1];
                float[] _newVal = new float[aBs.Length - 1];
                for (int i = 1; i < aBs.Length; i++)
                {
                    var ar = aBs[i].Split(' ');
                    float a = ar.getVal(0, 0f);
                    float b = ar.getVal(1, 0f);
                    float _old = a + (b * oldVal);
                    _oldVal[i - 1] = _old;
                    float _new = a + (b * new1);
                    _newVal[i - 1] = _new;
                }

                string oldGemDesc = CommonCode.Ex.formatWithArray(old0.local(), _oldVal);
                string upGemDesc = CommonCode.Ex.formatWithArray(old0.local(), _newVal);

                if (oldGemDesc == upGemDesc)
                {
                    isMax = true;
                }
            }

            return isMax;
        }

        #region 宝石同步验证
        /// <summary>
        /// 随机属性纠错
        /// </summary>
        public static void CheckRandomProps()
        {
            //碎片去重
            List<KeyValuePair<string, int>> rubbish =
                Game_SaveLoad.getDungeonShards(shardId =>
                {
                    // Shard ids with no config, or with config marked special, are returned as
                    // (id, count) pairs to be replaced.
                    var dshard = Vals.Inst.getDungeonShard(shardId);
                    //缺失的，特殊的
                    if (dshard == null || dshard._isSpecial)
                    {
                        return true;
                    }

                    return false;
                });
            int totalAddNum = 0;
            if (rubbish.Count > 0)
            {
                foreach (var item in rubbish)
                {
                    // Each bad shard stack is removed in full, and then the same number of
                    // replacement shards is looked for.
                    CommonCode.Ex.log($"已删除碎片：{item.Key.local()} = {item.Value}", Color.red);
                    //删除旧碎片
                    Game_SaveLoad.addDungeonShard(item.Key, -item.Value, false, false);

                    // The affix is the part of the id before the first "_", in upper case.
                    // Example: "abc_3" gives "ABC".
                    var sameAffix = item.Key.Split('_')[0].ToUpper();
                    //随机返回相同词缀碎片，失败则随机为普通碎片
                    var newShards = Vals.Inst.getDungeonShards(sameAffix, item.Value);
                    if (newShards == null)
                    {
                        CommonCode.Ex.log($"没有找到对应词缀:{item.Key}={item.Value},随机投放", Color.yellow);
                        // Fallback when no shards share the affix. The dungeon clear count picks
                        // the drop table, so it must be a valid index into _cfgShardDrops.
                        // item.Value shards are then drawn at random from that table.
                        int randLevel = Vals.Inst.getDungeonClearCount();
                        var crd = Vals.Inst._cfgShardDrops[randLevel];
                        var levelCounts = crd._shardDrop;
                        newShards = Vals.Inst.randDungeonShards(levelCounts, item.Value);
                    }

                    //新碎片添加
                    if (newShards != null)
                    {
                        // Replacement shards are added one at a time. totalAddNum grows by the
                        // original stack size, not by newShards.Length.
                        for (int i = 0, imax = newShards.Length; i < imax; i++)
                        {
                            var shard = newShards[i];
                            Game_SaveLoad.addDungeonShard(shard._id, 1, false, true);
                        }

                        totalAddNum += item.Value;
                    }
                    else
                    {
                        CommonCode.Ex.log($"随机投放也没有找到对应词缀:{item.Key}={item.Value}", Color.yellow);
                    }
                }
            }

            // Written even when zero. The total shard numbers are recalculated only after every
            // removal and addition above.
            Game_SaveLoad.rwDungeonShardResetCount = totalAddNum;
            Game_SaveLoad.reCalTotalShardNums();

            //接下来检查物品:
            Bp_dataHelper.checkOldItems();
            // One tally object collects compensation counts from every pass below: equip groups,
            // bag, warehouse, temp tables and shop. They are applied together at the end.
            CheckResetData data = new CheckResetData();
            // The ban list is a comma-separated config string. Every item string visited below is
            // checked against it.
            var banItemList = Vals.Inst._exVals._banItemIDList.Split(',');
            List<string> ite = new List<string>();
            // Runs over each unlocked equip group. ite holds the strings already processed in the
            // group, so a two-hander stored in both slot 0 and slot 1 is repaired only once.
            for (int i = 0; i < Game_SaveLoad.rwEquipGroupUnlockCount; ++i)
            {
                object[] equips = Game_SaveLoad.rwEquipsGroup(i);
                ite.Clear();
                foreach (string item in equips)
                {
                    if (item.isNotNull())
                    {
                        if (!ite.Contains(item))
                        {
                            #region 旧瑕疵品，补终极变体
                            // The variant fix runs first. The ban check uses the original string.
                            // If the variant fix changed the string, it is written back at the
                            // slot that held it.
                            var oStr = checkErrorVariant(item);
                            checkBanItem(item, banItemList);
                            if (oStr != item)
                            {
                                int _item = Game_SaveLoad.isGroupEquiped(equips, oStr);
                                equips[_item] = oStr;
                            }
                            #endregion
                            ite.Add(oStr);
                            var idataA = oStr.toItemData();
                            Game_Item itB = Game_Item.getPfb(idataA[0]);
                            // A smelt-type item in an equip slot is removed from the slot. Its
                            // bare prefab id goes to the bag, and its save data is queued for
                            // old-smelt compensation.
                            if (itB.rType == eItemType.smelt)
                            {
                                int _item = Game_SaveLoad.isGroupEquiped(equips, oStr);
                                equips[_item] = null;
                                Game_SaveLoad.addItem(idataA[0], 1);
                                data.oldSmeltEquip++;
                                checkOldSmeltItem(idataA);
                            }
                            else
                            {
                                Game_ItemEquip_Save a;
                                var iA = itB as Game_ItemEquip;
                                a = Game_ItemEquip_Save.loadStr(idataA[1]);
                                // A slot whose save data cannot be parsed is cleared, and nothing
                                // is returned to the bag.
                                if (a == null)
                                {
                                    int _item = Game_SaveLoad.isGroupEquiped(equips, oStr);
                                    equips[_item] = null;
                                }
                                else
                                {
                                    var dictA = a.getRandProps();//随机属性
                                    // idx starts as the maximum number of random props this
                                    // equipment may hold, and the overflow check below counts it
                                    // down.
                                    int idx = a.getRandPropNumMax(false);
                                    //随机属性数据校正
                                    var crrRandPropDatas = new List<string>();
                                    foreach (var keyval in dictA)
                                    {
                                        string dataId = keyval.getVal(0, "");
                                        //属性过多/过阶/类型不匹配，则移除
                                        Data_ItemRandProp _itrA = Vals.Inst.getItemRandProp(dataId);
                                        string tags = a.getRandPropAllowType(iA, false);

                                        // A prop is removed when it has no config, needs a higher
                                        // quality than the equipment has, or has allowed-type tags
                                        // that do not match the equipment's tags. Each removal is
                                        // counted for stone compensation. The level at the
                                        // next-to-last index sorts it into the upgrade-1 or
                                        // upgrade-2 tally, and a maxed roll is counted separately.
                                        if (_itrA == null || _itrA._allowQuality > a._quality ||
                                            (_itrA._allowType.isNotNull() && !CommonCode.Ex.hasMatchWords(tags, _itrA._allowType)))
                                        {
                                            string reason = "";
                                            if (_itrA == null)
                                            {
                                                reason = "未配置随机属性";
                                            }
                                            else if (_itrA._allowQuality > a._quality)
                                                reason =
                                                $"等级不够{_itrA._allowQuality}>{a._quality}";
                                            else
                                            {
                                                reason = "类型不匹配" + _itrA._allowType + " ：" + tags;
                                            }

                                            crrRandPropDatas.Add(dataId);
                                            CommonCode.Ex.log("remove:" + dataId + " 原因：" + reason,
                                                Color.yellow);
                                            data.stoneAddNum++;
                                            int _addLv = keyval.getVal(keyval.Length - 2, 0);
                                            if (_addLv == 1) data.stoneUpg1Num++;
                                            else if (_addLv == 2) data.stoneUpg2Num++;

                                            if (Check.isRandPropMax(keyval))
                                            {
                                                data.stoneMaxNum++;
                                            }
                                        }

                                        //不符合条件的，删除
                                        if (dictA.Count > idx)
                                        {
                                            // Overflow trim. Props are visited in dictionary
                                            // order, and each one uses up one unit of idx while
                                            // idx is above zero. After that, every prop not
                                            // already marked is removed and reported. Example: max
                                            // 3 with 5 props keeps the first three and removes the
                                            // last two. Props removed as invalid still use up
                                            // allowance here.
                                            if (idx > 0)
                                            {
                                                idx--;
                                            }
                                            else
                                            {
                                                if (crrRandPropDatas.IndexOf(dataId) > -1)
                                                {
                                                    continue;
                                                }

                                                int _addLv = keyval.getVal(keyval.Length - 2, 0);

                                                crrRandPropDatas.Add(dataId);
                                                Ex_DataNetOp.SendGameLog(
                                                    DataNet.LogTag.Error, "随机属性异常",
                                                    $"超量随机属性：{dataId}=>{_addLv}" + $"@id={a._id}");
                                            }
                                        }
                                    }

                                    // Removal happens after the loop, because dictA is a live view
                                    // of the prop dictionary, and changing it during foreach would
                                    // throw.
                                    foreach (var k in crrRandPropDatas)
                                    {
                                        a.removeRandProp(k, false);
                                    }

                                    a.checkExSuit();


                                    //附加字符串若不存在则重置
                                    if (a._randPropLegend.isNotNull() && Vals_LegendProp.Inst.GetLegendPropCfg(a.rRandPropLegend) == null)
                                    {
                                        // A legend prop whose id has no config is cleared and its
                                        // values set to zero. The count later pays out refine
                                        // items, essence and gems.
                                        a._randPropLegend = "";
                                        a._randPropLegendVal = 0;
                                        a._randPropLegendExVal = 0;
                                        data.removeLegendpropCount++;
                                    }

                                    //重铸检查
                                    if (!a.rCanRebuild)
                                    {
                                        // count makes reBuildEquipCount rise only once per
                                        // equipment. isSingle gives the 10-point bonus only once,
                                        // for equipment with two or more rebuild slots. Every
                                        // other refreshed slot adds 2. Example: two variant slots
                                        // give 10 + 2 = 12. One slot on single-slot equipment
                                        // gives 2.
                                        bool isSingle = false;
                                        bool count = true;
                                        for (int ii = 0; ii < a._rebuildProps.Length; ii++)
                                        {
                                            string s = a._rebuildProps[ii];
                                            if (s == null)
                                            {
                                                a.RefreshRebuildEquip(iA, ii);
                                            }
                                            else if (s == rebuildId.ex_randPropPool.ToString() &&
                                                     a._exRandPropPool.isNull())
                                            {
                                                // An ex_randPropPool slot with an empty pool gets a
                                                // new pool built from the equipment's allowed-type
                                                // tags.
                                                a._exRandPropPool = a.getExRandEquipType(a.getRandPropAllowType(iA, false),rebuildId.ex_randPropPool.ToString());
                                            }
                                            else if (s == rebuildId.dataMainChange_wp.ToString() &&
                                                     a._changeMainType.isNull())
                                            {
                                                a.randChangeWPDataMain(iA);
                                            }
                                            else if (s == rebuildId.variant.ToString() || s == rebuildId.ex_enchant.ToString())
                                            {
                                                a= a.RefreshRebuildEquip(iA, ii);
                                                data.reBuildCount++;
                                                if (count)
                                                {
                                                    data.reBuildEquipCount++; count = false;
                                                }
                                                if (a._rebuildProps.Length >= 2 && !isSingle)
                                                {
                                                    isSingle = true;
                                                    data.addRebuildCount += 10;
                                                }
                                                else
                                                {
                                                    data.addRebuildCount += 2;
                                                }
                                            }
                                        }

                                        // After the slot pass, matching ids in the first two slots
                                        // cause slot 0 to be rerolled. If both slots belong to the
                                        // same non-empty _mutex group, slot 1 is rerolled.
                                        if (a._rebuildProps.Length > 1) {
                                            if (a._rebuildProps[0] == a._rebuildProps[1])
                                            {
                                                a =a.RefreshRebuildEquip(iA, 0);
                                            }
                                            var rep = Vals_Rebuild.Inst.GetRebuildProp(a.rRebuildProps[0]);
                                            var rep2 = Vals_Rebuild.Inst.GetRebuildProp(a.rRebuildProps[1]);
                                            if (rep._mutex.isNotNull() && rep2._mutex.isNotNull() && rep._mutex == rep2._mutex) {
                                                a = a.RefreshRebuildEquip(iA, 1);
                                            }
                                        }
                                    }

                                    // Rune repair. max is the number of slots currently unlocked.
                                    // RuneRecord holds the singleton rune names already kept on
                                    // this equipment.
                                    var runes = a._rune;
                                    var max = iA.getUnlockSlotNum(a);
                                    var RuneRecord = new List<string>();
                                    for (int ia = 0; ia < runes.Length; ia++)
                                    {
                                        string runeStr = runes[ia];
                                        if (runeStr.isNull()) continue;
                                        string[] runeDatas = runeStr.Split('+');
                                        var runeName = runeDatas[0];
                                        var rune = Game_Item.getPfb(runeName) as Game_ItemRune;
                                        if (rune == null) continue;
                                        // A rune string with no "+" data part is replaced by a
                                        // fresh level-1 rune string. Any put-back below still
                                        // returns the original string.
                                        if (runeDatas.Length <= 1)
                                            a._rune[ia] = Game_ItemRune.genNewRune(runeName, 1);
                                        if (rune.rRuneType.isNull()) continue;
                                        // Put-back empties the slot, returns the rune string to
                                        // the bag, and sets the global put-back flag.
                                        Action putBack = () =>
                                        {
                                            a._rune[ia] = null;
                                            Game_SaveLoad.addItem(runeStr, 1, false);
                                            Game_SaveLoad.rwIsRunePutBack = true;
                                            CommonCode.Ex.log("移除身上装备上符文：" + runeName, Color.red);
                                        };
                                        // Runes in slots at or beyond the unlocked count are
                                        // returned. Example: 3 unlocked slots means slots 3 and up
                                        // are emptied.
                                        if (ia >= max)
                                        {
                                            putBack.Invoke();
                                            continue;
                                        }

                                        // The rune's host skill is the bound skill. When an
                                        // enchant is present, the enchant skill at the parsed
                                        // level is used instead. A value of "true" or any
                                        // non-numeric value maps to level 0.
                                        GameObject binded = iA.rBindSkill.loaded;
                                        if (a._enchant.isNotNull())
                                        {
                                            int lv = 0;
                                            if ((a._enchant == "true" || !int.TryParse(a._enchant, out lv))) lv = 0;
                                            if (iA.rEnchantSkill[lv].loaded != null)
                                                binded = iA.rEnchantSkill[lv].loaded;
                                        }

                                        var skill = binded.GetComponent<Game_RoleSkill>();
                                        // The rune's type must be in the skill's allowed words,
                                        // and its name must not be in the skill's space-separated
                                        // deny list.
                                        if (!skill.rRuneTypeAllowed.containWords(rune.rRuneType) ||
                                            skill.rRuneDontAllowed.isNotNull() &&
                                            skill.rRuneDontAllowed.Split(' ').containWord(rune.name))
                                        {
                                            putBack.Invoke();
                                            continue;
                                        }

                                        // Only the first copy of a singleton rune stays on the
                                        // equipment. Later copies are returned.
                                        if (rune.rSingleton)
                                        {
                                            if (RuneRecord.Contains(runeName))
                                            {
                                                putBack.Invoke();
                                                continue;
                                            }

                                            RuneRecord.Add(runeName);
                                        }
                                    }

                                    // The repaired save is written back. When slots 0 and 1 hold
                                    // the same string, which marks a two-hander, both get the new
                                    // string so they stay equal.
                                    string newPari = Game_ItemEquip.updateSaveData(oStr, a);
                                    //新数据替换原数据
                                    int pos = Game_SaveLoad.isGroupEquiped(equips, oStr);
                                    if (pos == 0)
                                    {
                                        var end = equips[0] as string;
                                        var next = equips[1] as string;
                                        if (end == next)
                                        {
                                            equips[0] = newPari;
                                            equips[1] = newPari;
                                        }
                                        else
                                        {
                                            equips[pos] = newPari;
                                        }
                                    }
                                    else
                                    {
                                        equips[pos] = newPari;
                                    }
                                }
                            }
                        }
                        else if (item.isNotNull() && ite.Contains(item) && equips.Length > 1 && item == (equips[1] as string))
                        {
                            #region 旧瑕疵品，补终极变体
                            // Second copy of a string already handled, found in slot 1. If the
                            // item is one-handed it should not fill two slots, so slot 1 is
                            // cleared and an error log is sent.
                            var oStr = checkErrorVariant(item);
                            checkBanItem(item, banItemList);
                            if (oStr != item)
                            {
                                int _item = Game_SaveLoad.isGroupEquiped(equips, oStr);
                                equips[_item] = oStr;
                            }
                            #endregion

                            var idataA = oStr.toItemData();
                            Game_Item itB = Game_Item.getPfb(idataA[0]);
                            if (itB.rType != eItemType.smelt)
                            {
                                var iA = itB as Game_ItemEquip;
                                var a = Game_ItemEquip_Save.loadStr(idataA[1]);
                                if (a != null)
                                {
                                    if (iA != null && iA.rEquipType == eItemEquipType.hand_one)
                                    {
                                        equips[1] = null;
                                        Ex_DataNetOp.SendGameLog(
                                            DataNet.LogTag.Error, "装备异常",
                                            $"清除副手异常置换装备：{a._id}=>{oStr}");
                                    }
                                }
                            }
                        }

                    }
                }
                // The group array is saved once all its slots have been checked.
                Game_SaveLoad.SetEquips(equips, i);
            }

            //物品清单检查
            var saveData = Game_SaveLoad.getGroupItems(ItemGroup.Equip, null);
            // Bag pass. data.Check reports the old and new strings through callbacks. The bag is
            // changed only when an old string was reported and the final new string differs from
            // the stored one: one copy is removed and the new one added.
            foreach (var equipStr in saveData)
            {
                string wNewPari = "";
                string wOldPari = "";
                data.Check(equipStr, banItemList,
                    item => { wOldPari = item; },
                    item => { wNewPari = item; });
                if (wOldPari.isNotNull() && equipStr != wNewPari)
                {
                    Game_SaveLoad.addItem(equipStr, -1);
                    Game_SaveLoad.addItem(wNewPari, 1, false);
                }
            }

            //仓库检查
            var warehouseSaveInfo = WarehouseSave.instance.GetSaveInfo(ItemGroup.Equip);
            // Warehouse pass. Each non-null page is rebuilt into a new page object with the same
            // page number. Item strings are replaced in place on the existing entries.
            for (int page = 0; page < warehouseSaveInfo._items.Count; page++)
            {
                var warehousePageInfo = warehouseSaveInfo._items[page];
                if (warehousePageInfo == null || warehousePageInfo._items == null)
                {
                    continue;
                }

                var pageNew = new WarehousePageInfo();
                pageNew._page = warehousePageInfo._page;
                pageNew._items = new List<WarehouseSaveItemInfo>();
                foreach (var pageItem in warehousePageInfo._items)
                {
                    string wNewPari = "";
                    string wOldPari = "";
                    data.Check(pageItem._item, banItemList,
                        item => { wOldPari = item; },
                        item => { wNewPari = item; });
                    if (wOldPari.isNotNull() && pageItem._item != wNewPari)
                    {
                        pageItem._item = wNewPari;
                    }

                    pageNew._items.Add(pageItem);
                }

                warehouseSaveInfo._items[page] = pageNew;
            }

            // Repairs one temp item table whose keys are item strings. Changes are collected in
            // remove and applied after the loop, because changing a Hashtable while enumerating it
            // breaks the enumerator.
            Action<Hashtable, string> err = (tempItems, tempID) =>
            {
                if (tempItems.Count > 0)
                {
                    var iter = tempItems.GetEnumerator();
                    Dictionary<string, string> remove = new Dictionary<string, string>();
                    while (iter.MoveNext())
                    {
                        var var = iter.Entry;
                        string _itemStr0 = var.Key.ToString();
                        string _itemStr = checkErrorVariant(_itemStr0);
                        checkBanItem(_itemStr0, banItemList);
                        if (_itemStr != _itemStr0)
                        {
                            remove.Add(_itemStr0, _itemStr);
                        }
                        else
                        {
                            string[] idataA = Ex.toItemData((string)var.Key);
                            Game_Item itB = Game_Item.getPfb(idataA[0]);
                            if (itB != null)
                            {
                                if (itB.rType == eItemType.enchant)
                                {
                                    // Enchant items are moved from this temp table to hidden
                                    // storage.
                                    Game_SaveLoad.changeTempToHide(idataA[0], tempID);
                                }
                                else if (itB.rType == eItemType.rune && idataA.Length <= 1)
                                {
                                    // A bare rune id with no data part is swapped for a fresh
                                    // level-1 rune string.
                                    remove.Add(_itemStr0, Game_ItemRune.genNewRune(var.Key.ToString(), 1));
                                }
                                else if (idataA.Length >= 2)
                                {
                                    if (itB.rType == eItemType.smelt)
                                    {
                                        // A smelt item found here is converted through addItem:
                                        // one copy of the full string is removed, its bare id is
                                        // added, and it is queued for compensation.
                                        Game_SaveLoad.addItem(_itemStr, -1);
                                        Game_SaveLoad.addItem(idataA[0], 1);
                                        data.oldSmeltEquip++;
                                        checkOldSmeltItem(idataA);
                                    } else if (itB.rType == eItemType.equip)
                                    {
                                        Game_ItemEquip itemA = itB as Game_ItemEquip;
                                        if (itemA == null)
                                        {
                                            continue;
                                        }


                                        Game_ItemEquip_Save a = Game_ItemEquip_Save.loadStr(idataA[1]);
                                        // Validity and overflow are checked by
                                        // CheckRandPropValidation. The trim below only acts if
                                        // props still exceed the maximum afterwards.
                                        CheckRandPropValidation(itemA, a);

                                        var dictA = a.getRandProps();
                                        int idx = a.getRandPropNumMax(false);
                                        //超限校正
                                        if (dictA.Count > idx)
                                        {
                                            List<string> toRemove = new List<string>();
                                            //随机属性数据校正
                                            foreach (var keyval in dictA)
                                            {
                                                string dataId = keyval.getVal(0, "");
                                                if (idx > 0)
                                                {
                                                    idx--;
                                                }
                                                else
                                                {
                                                    if (toRemove.IndexOf(dataId) > -1)
                                                    {
                                                        continue;
                                                    }

                                                    int _addLv = keyval.getVal(keyval.Length - 2, 0);

                                                    toRemove.Add(dataId);
                                                    Ex_DataNetOp.SendGameLog(
                                                        DataNet.LogTag.Error, "随机属性异常",
                                                        $"超量随机属性：{dataId}=>{_addLv}" + $"@id={a._id}");
                                                }
                                            }

                                            foreach (var k in toRemove)
                                            {
                                                a.removeRandProp(k, false);
                                            }
                                        }
                                        a.checkExSuit();

                                        //附加字符串若不存在则重置
                                        if (a._randPropLegend.isNotNull() && Vals_LegendProp.Inst.GetLegendPropCfg(a.rRandPropLegend) == null)
                                        {
                                            a._randPropLegend = "";
                                            a._randPropLegendVal = 0;
                                            a._randPropLegendExVal = 0;
                                            data.removeLegendpropCount++;
                                        }
                                        //重铸检查
                                        if (!a.rCanRebuild)
                                        {
                                            // Same rebuild counting as the equip-group pass. This
                                            // pass has no duplicate or mutex check on the first
                                            // two slots.
                                            bool isSingle = false;
                                            bool count = true;
                                            for (int ii = 0; ii < a._rebuildProps.Length; ii++)
                                            {
                                                string s = a._rebuildProps[ii];
                                                if (s == null)
                                                {
                                                    a.RefreshRebuildEquip(itemA, ii);
                                                }
                                                else if (s == rebuildId.ex_randPropPool.ToString() &&
                                                         a._exRandPropPool.isNull())
                                                {
                                                    a._exRandPropPool = a.getExRandEquipType(a.getRandPropAllowType(itemA, false), rebuildId.ex_randPropPool.ToString());
                                                }
                                                else if (s == rebuildId.dataMainChange_wp.ToString() &&
                                                         a._changeMainType.isNull())
                                                {
                                                    a.randChangeWPDataMain(itemA);
                                                }
                                                else if (s == rebuildId.variant.ToString() || s == rebuildId.ex_enchant.ToString())
                                                {
                                                    a = a.RefreshRebuildEquip(itemA, ii);
                                                    data.reBuildCount++;
                                                    if (count)
                                                    {
                                                        data.reBuildEquipCount++; count = false;
                                                    }
                                                    if (a._rebuildProps.Length >= 2 && !isSingle)
                                                    {
                                                        isSingle = true;
                                                        data.addRebuildCount += 10;
                                                    }
                                                    else
                                                    {
                                                        data.addRebuildCount += 2;
                                                    }
                                                }
                                            }
                                        }

                                        var runes = a._rune;
                                        var max = itemA.getUnlockSlotNum(a);
                                        var RuneRecord = new List<string>();
                                        // Same rune rules as the equip-group pass. Here the loop
                                        // index is named iA, and the returned runes also go to the
                                        // bag.
                                        for (int iA = 0; iA < runes.Length; iA++)
                                        {
                                            string runeStr = runes[iA];
                                            if (runeStr.isNull()) continue;
                                            string[] runeDatas = runeStr.Split('+');
                                            var runeName = runeDatas[0];
                                            var rune = Game_Item.getPfb(runeName) as Game_ItemRune;
                                            if (rune == null) continue;
                                            if (runeDatas.Length <= 1)
                                                a._rune[iA] = Game_ItemRune.genNewRune(runeName, 1);
                                            if (rune.rRuneType.isNull()) continue;
                                            Action putBack = () =>
                                            {
                                                a._rune[iA] = null;
                                                Game_SaveLoad.addItem(runeStr, 1, false);
                                                Game_SaveLoad.rwIsRunePutBack = true;
                                                CommonCode.Ex.log("移除备用背包装备上符文：" + runeName, Color.red);
                                            };
                                            if (iA >= max)
                                            {
                                                putBack.Invoke();
                                                continue;
                                            }

                                            GameObject binded = itemA.rBindSkill.loaded;
                                            if (a._enchant.isNotNull())
                                            {
                                                int lv = 0;
                                                if ((a._enchant == "true" || !int.TryParse(a._enchant, out lv))) lv = 0;
                                                if (itemA.rEnchantSkill[lv].loaded != null)
                                                    binded = itemA.rEnchantSkill[lv].loaded;
                                            }

                                            var skill = binded.GetComponent<Game_RoleSkill>();
                                            if (!skill.rRuneTypeAllowed.containWords(rune.rRuneType) ||
                                                skill.rRuneDontAllowed.isNotNull() &&
                                                skill.rRuneDontAllowed.Split(' ').containWord(rune.name))
                                            {
                                                putBack.Invoke();
                                                continue;
                                            }

                                            if (rune.rSingleton)
                                            {
                                                if (RuneRecord.Contains(runeName))
                                                {
                                                    putBack.Invoke();
                                                    continue;
                                                }

                                                RuneRecord.Add(runeName);
                                            }
                                        }

                                        string newPari = Game_ItemEquip.updateSaveData(_itemStr, a);
                                        
                                        // Every valid equipment key is queued for replacement,
                                        // even when nothing changed. The apply step below then
                                        // re-adds it with value 1.
                                        remove.Add(_itemStr, newPari);
                                    }
                                }
                            }
                        }
                    }

                    // The old key is removed, and the new key is added with value 1 only if it is
                    // absent. The old entry's stored value is not carried over. Example: an old
                    // key holding 3 becomes a new key holding 1.
                    foreach (var temp in remove)
                    {
                        tempItems.Remove(temp.Key);
                        if (!tempItems.ContainsKey(temp.Value))
                        {
                            tempItems.Add(temp.Value, 1);
                        }
                    }
                }
            };
            // Two temp tables are repaired, with ids "2" and "". Each id is also passed on for
            // moving enchants.
            err(Game_SaveLoad.getTempItems("2"), "2");
            err(Game_SaveLoad.getTempItems(""), "");


            // Shop sales map item strings to sale records, and the records are object arrays.
            // Smelt items are remapped to their bare id. Equipment gets its random and legend
            // props validated.
            var shop = Game_SaveLoad.rShopSales;
            if (shop.Count > 0)
            {
                Dictionary<string, string> toReplace = new Dictionary<string, string>();
                foreach (DictionaryEntry entry in shop)
                {
                    var pai = entry.Key as string;

                    var idataA = pai.toItemData();
                    if (idataA.Length >= 2)
                    {
                        Game_ItemEquip itB = Game_Item.getPfb(idataA[0]) as Game_ItemEquip;
                        if (itB != null)
                        {
                            if (itB.rType == eItemType.smelt)
                            {
                                toReplace.Add(pai, idataA[0]);
                                data.oldSmeltEquip++;
                                checkOldSmeltItem(idataA);

                            }
                            else if (itB.rType == eItemType.equip)
                            {
                                Game_ItemEquip itemA = itB;

                                var a = Game_ItemEquip_Save.loadStr(idataA[1]);
                                CheckRandPropValidation(itemA, a);
                                CheckLegendProp(itemA, a);

                                string newPari = Game_ItemEquip.updateSaveData(pai, a);
                                toReplace.Add(pai, newPari);
                            }
                        }
                    }
                }

                // Replacement keys are merged. When the new key already exists, each record gets a
                // score: its count decoded from index 0, plus 100000 if the flag at index 1 is
                // true. The incoming record replaces the existing one only if its score is lower.
                // Example: existing 5 unflagged against incoming 3 flagged (100003) keeps the
                // existing record. Either way the old key is gone.
                foreach (var key in toReplace)
                {
                    object[] value = shop[key.Key] as object[];
                    shop.Remove(key.Key);
                    if (shop.ContainsKey(key.Value))
                    {
                        var existedSales = shop[key.Value] as object[];
                        int existedCount = Sec_Bit.decode(existedSales.getVal(0, 0), 1933332497);
                        if (existedSales.getVal(1, false))
                            existedCount += 100000;
                        int newCount = Sec_Bit.decode(value.getVal(0, 0), 1933332497);
                        if (value.getVal(1, false))
                            newCount += 100000;
                        if (newCount >= existedCount)
                            continue;
                    }

                    shop[key.Value] = value;
                }
            }
            // Stores the config's reset value in the save, whether or not anything was repaired.
            Game_SaveLoad.rwResetRandProp = (int) Vals.Inst._exVals._resetRandProp;


            CommonCode.Ex.log($"转换旧版本熔炼石：{data.oldSmeltEquip}个;补偿装备：{Game_SaveLoad.rwOldSmeltReset.Count}个", Color.red);
            CommonCode.Ex.log($"需补偿：新增石 = {data.stoneAddNum}；点铜石 = {data.stoneUpg1Num}；点金石 = {data.stoneUpg2Num}；最大石 = {data.stoneMaxNum}", Color.red);
            // The compensation array is written only when some stone count is nonzero. Its order
            // is: added, upgrade-1, upgrade-2, maxed.
            if (data.stoneAddNum + data.stoneUpg1Num + data.stoneUpg2Num + data.stoneMaxNum > 0)
            {
                Game_SaveLoad.rwRandPropClearAddItems = new[] { data.stoneAddNum,data.stoneUpg1Num, data.stoneUpg2Num, data.stoneMaxNum };
            }
            // Rebuild compensation fields are written only when points were earned. A run with no
            // rebuild changes leaves earlier values as they were.
            if(data.addRebuildCount > 0)
            {
                Game_SaveLoad._addreBuildCount = data.addRebuildCount;
                Game_SaveLoad._reBuildEquipCount = data.reBuildEquipCount;
                Game_SaveLoad._reBuildCount = data.reBuildCount;
            }

            if (data.removeLegendpropCount > 0)
            {
                // Legend removal payout. N removed props give N refine items, 2N essence and 500N
                // gems. Example: 3 removals give 3, 6 and 1500.
                Game_SaveLoad._removeLegendProp = data.removeLegendpropCount;
                int itemCount1 = Game_SaveLoad._removeLegendProp;
                int itemCount2 = Game_SaveLoad._removeLegendProp * 2;
                int gemCount = Game_SaveLoad._removeLegendProp * 500;
                Game_SaveLoad.addItem("equip_smelt_legendRefine", itemCount1);
                Game_SaveLoad.addItem("equip_smelt_legendEssence", itemCount2);
                Game_SaveLoad.rwGem += gemCount;
            }

            WarehouseSave.Recycle();
        }

        //旧瑕疵品，补终极变体
        static string checkErrorVariant(string oldStr)
        {
            // The variant fix applies only while rwPatchCode is below 2. Once the patch code
            // reaches 2, every string is returned unchanged.
            try
            {
                if (Game_SaveLoad.rwPatchCode < 2)
                {
                    var itemdata = oldStr.toItemData();
                    var itB = Game_Item.getPfb(itemdata[0]);
                    if (itB == null)
                        return oldStr;
                    if (itemdata.Length < 2)
                        return oldStr;
                    if (itB.rType != eItemType.equip)
                        return oldStr;
                    var itemeq = itB as Game_ItemEquip;
                    var saveHasVariant = Game_ItemEquip_Save.loadStr(itemdata[1]);
                    foreach (var pt in saveHasVariant.rRebuildProps)
                    {
                        // An equipment save with a "variant" rebuild prop, on a prefab with no
                        // original rebuild prop and with variants available, is rebuilt as a
                        // randomly chosen variant prefab name, "+", and the save JSON. Only the
                        // first matching prop counts.
                        if (pt.Equals(rebuildId.variant.ToString()) && itemeq.rOrigRebuildProp.isNull() && itemeq.hasVariant)
                        {
                            return $"{itemeq.getRandVariantEquip().loaded.name}+{CommonCode.JsonRW.saveStr(saveHasVariant, false)}";                            
                        }
                    }
                    return oldStr;
                }
            }
            catch
            {
            }
            // Strings that are not equipment, have no data part, or throw during parsing come back
            // unchanged.
            return oldStr;
        }
        #endregion
        #region

        /// <summary>
        /// Mutable tally shared by every repair pass in CheckRandomProps. It counts removed props
        /// by kind, old smelt conversions, rebuild refresh points, refreshed equipment and slots,
        /// and cleared legend props.
        /// </summary>
        public class CheckResetData
        {

            /// <summary>
            /// Each removed invalid random prop adds one here. The next two fields count removed
            /// props whose level was 1 or 2.
            /// </summary>
            public int stoneAddNum = 0;
            public int stoneUpg1Num = 0;
            public int stoneUpg2Num = 0;
            /// <summary>
            /// Removed props whose roll was already maxed, as judged by isRandPropMax.
            /// </summary>
            public int stoneMaxNum = 0;
            public int oldSmeltEquip = 0;
            /// <summary>
            /// Rebuild points: 10 for the first refresh on equipment with two or more slots, 2 for
            /// every other refreshed slot.
            /// </summary>
            public int addRebuildCount = 0;
            public int reBuildEquipCount = 0;
            public int reBuildCount = 0;

            public int removeLegendpropCount = 0;


            /// <summary>
            /// Repairs one equipment string. onRemoveItem gets the old string and onAddItem gets
            /// the new one. When both are the same, callers treat the item as unchanged. Bag counts
            /// do not change inside Check; callers apply the swap themselves.
            /// </summary>
            public void Check(string itemStr0, string[] banItemList, Action<string> onRemoveItem,
                Action<string> onAddItem)
            {
                // If the variant fix changes the string, the callbacks fire twice, once here and
                // once at the end. Callers keep the last value, so they end up with the final
                // string. If an early return follows, they keep the variant pair from here.
                var itemStr = checkErrorVariant(itemStr0);
                checkBanItem(itemStr0, banItemList);
                if (itemStr != itemStr0)
                {
                    onRemoveItem?.Invoke(itemStr0);
                    onAddItem?.Invoke(itemStr);
                }

                var idataA = itemStr.toItemData();
                Game_Item itB = Game_Item.getPfb(idataA[0]);
                if (itB == null)
                {
                    return;
                }

                if (idataA.Length < 2)
                {
                    return;
                }

                if (itB.rType != eItemType.equip)
                {
                    return;
                }

                Game_ItemEquip itemA = itB as Game_ItemEquip;
                var a = Game_ItemEquip_Save.loadStr(idataA[1]);
                if (itemA == null || a == null)
                {
                    // A missing equipment prefab or unparseable save reports only a removal.
                    // onAddItem is not called, so the caller's new string stays at its previous
                    // value.
                    onRemoveItem?.Invoke(itemStr);
                    return;
                }

                var dictA = a.getRandProps();
                var toRemove = new List<string>();
                var idx = a.getRandPropNumMax(false);
                foreach (var keyval in dictA)
                {
                    string dataId = keyval.getVal(0, "");
                    Data_ItemRandProp _itrA = Vals.Inst.getItemRandProp(dataId);
                    string tags =a.getRandPropAllowType(itemA, false);
                    if (_itrA == null || _itrA._allowQuality > a._quality ||
                        (_itrA._allowType.isNotNull() && !CommonCode.Ex.hasMatchWords(tags, _itrA._allowType)))
                    {
                        // The same three validity rules and stone tallies as the equip-group pass
                        // are applied, but this tally object is updated directly.
                        toRemove.Add(dataId);
                        CommonCode.Ex.log("remove:" + dataId, Color.yellow);
                        stoneAddNum++;
                        int _addLv = keyval.getVal(keyval.Length - 2, 0);
                        if (_addLv == 1) stoneUpg1Num++;
                        else if (_addLv == 2) stoneUpg2Num++;

                        if (isRandPropMax(keyval))
                        {
                            stoneMaxNum++;
                        }                       
                    }
                    // Overflow trim. While idx is above zero, each prop uses one unit. After that,
                    // props not already marked are removed and reported. Example: max 2 with 4
                    // props removes the third and fourth.
                    if (dictA.Count > idx)
                    {
                        if (idx > 0)
                        {
                            idx--;
                        }
                        else if (toRemove.IndexOf(dataId) <= -1)
                        {
                            int _addLv = keyval.getVal(keyval.Length - 2, 0);
                            toRemove.Add(dataId);
                            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Error, "随机属性异常", $"超量随机属性：{dataId}=>{_addLv}" + $"@id={a._id}");
                        }
                    }
                }

                foreach (var k in toRemove)
                {
                    a.removeRandProp(k, false);
                }

                // Rebuild repair using this object's counters. counxCut plays the role of the
                // once-per-equipment flag.
                if (!a.rCanRebuild)
                {
                    bool isSingle = false;
                    bool counxCut = true;
                    for (int ii = 0; ii < a._rebuildProps.Length; ii++)
                    {
                        string s = a._rebuildProps[ii];
                        if (s == null)
                        {
                            a.RefreshRebuildEquip(itemA, ii);
                        }
                        else if (s == rebuildId.ex_randPropPool.ToString() &&
                                 a._exRandPropPool.isNull())
                        {
                            a._exRandPropPool = a.getExRandEquipType(a.getRandPropAllowType(itemA, false), rebuildId.ex_randPropPool.ToString());
                        }
                        else if (s == rebuildId.dataMainChange_wp.ToString() &&
                                 a._changeMainType.isNull())
                        {
                            a.randChangeWPDataMain(itemA);
                        }
                        else if (s == rebuildId.variant.ToString() || s == rebuildId.ex_enchant.ToString())
                        {
                            a = a.RefreshRebuildEquip(itemA, ii);
                            reBuildCount++;
                            if (counxCut)
                            {
                                reBuildEquipCount++; counxCut = false;
                            }
                            if (a._rebuildProps.Length >= 2 && !isSingle)
                            {
                                isSingle = true;
                                addRebuildCount += 10;
                            }
                            else
                            {
                                addRebuildCount += 2;
                            }
                        }
                    }

                    // The first two rebuild slots must differ and must not share a non-empty mutex
                    // group.
                    if (a._rebuildProps.Length > 1)
                    {
                        if (a._rebuildProps[0] == a._rebuildProps[1])
                        {
                            a = a.RefreshRebuildEquip(itemA, 0);
                        }
                        var rep = Vals_Rebuild.Inst.GetRebuildProp(a.rRebuildProps[0]);

                        var rep2 = Vals_Rebuild.Inst.GetRebuildProp(a.rRebuildProps[1]);
                        if (rep._mutex.isNotNull() && rep2._mutex.isNotNull() && rep._mutex == rep2._mutex)
                        {
                            a = a.RefreshRebuildEquip(itemA, 1);
                        }
                    }

                }

                { //附加字符串若不存在则重置
                    if (a._randPropLegend.isNotNull() && Vals_LegendProp.Inst.GetLegendPropCfg(a.rRandPropLegend) == null)
                    {
                        a._randPropLegend = "";
                        a._randPropLegendVal = 0;
                        a._randPropLegendExVal = 0;
                        removeLegendpropCount++;
                    }
                }

                // Rune repair with the same slot, host-skill and singleton rules as in
                // CheckRandomProps. Returned runes go to the bag immediately.
                var runes = a._rune;
                var max = itemA.getUnlockSlotNum(a);
                var RuneRecord = new List<string>();
                for (int iA = 0; iA < runes.Length; iA++)
                {
                    string runeStr = runes[iA];
                    if (runeStr.isNull()) continue;
                    string[] runeDatas = runeStr.Split('+');
                    var runeName = runeDatas[0];
                    var rune = Game_Item.getPfb(runeName) as Game_ItemRune;
                    if (rune == null) continue;
                    if (runeDatas.Length <= 1)
                        a._rune[iA] = Game_ItemRune.genNewRune(runeName, 1);
                    if (rune.rRuneType.isNull()) continue;
                    Action putBack = () =>
                    {
                        a._rune[iA] = null;
                        Game_SaveLoad.addItem(runeStr, 1, false);
                        Game_SaveLoad.rwIsRunePutBack = true;
                        CommonCode.Ex.log("移除装备上的符文：" + runeName, Color.red);
                    };
                    if (iA >= max)
                    {
                        putBack.Invoke();
                        continue;
                    }

                    GameObject binded = itemA.rBindSkill.loaded;
                    if (a._enchant.isNotNull())
                    {
                        int lv = 0;
                        if ((a._enchant == "true" || !int.TryParse(a._enchant, out lv))) lv = 0;
                        if (itemA.rEnchantSkill[lv].loaded != null) binded = itemA.rEnchantSkill[lv].loaded;
                    }

                    var skill = binded.GetComponent<Game_RoleSkill>();
                    if (!skill.rRuneTypeAllowed.containWords(rune.rRuneType) ||
                        skill.rRuneDontAllowed.isNotNull() && skill.rRuneDontAllowed.Split(' ').containWord(rune.name))
                    {
                        putBack.Invoke();
                        continue;
                    }

                    if (rune.rSingleton)
                    {
                        if (RuneRecord.Contains(runeName))
                        {
                            putBack.Invoke();
                            continue;
                        }

                        RuneRecord.Add(runeName);
                    }
                }

                // checkExSuit runs only after props, rebuilds and runes are fixed. The
                // reserialized string is then reported as the new item.
                a.checkExSuit();
                string newPari = Game_ItemEquip.updateSaveData(itemStr, a);

                // For a valid equipment save both callbacks always fire, even when nothing
                // changed. Callers compare the strings to decide whether to swap.
                onRemoveItem?.Invoke(itemStr);
                onAddItem?.Invoke(newPari);
            }
        }
        #endregion

        #region 变异属性/成长属性

        /// <summary>
        /// 速通立杖关键
        /// </summary>
        public static bool IsEquipSubBtnOpened = false;
        
        #endregion

        #region 装备节点

        /// <summary>
        /// 随机属性校验
        /// </summary>
        public static void CheckRandPropValidation(Game_ItemEquip itemEquip, Game_ItemEquip_Save equipSave, System.Action<int> onRemove = null)
        {
            // A live view of the prop values. Removals are collected and applied only after the
            // loop.
            Dictionary<string, object[]>.ValueCollection dictA = equipSave.getRandProps();//随机属性
            List<string> crrRandPropDatas = new List<string>();
            int count = 0;
            foreach (object[] keyval in dictA)
            {
                string dataId = keyval.getVal(0, "");
                //属性过多/过阶，则移除
                Data_ItemRandProp _itrA = Vals.Inst.getItemRandProp(dataId);
                string tags = equipSave.getRandPropAllowType(itemEquip, false);
                // Removal happens for any of the three validity failures, or by position. count
                // includes invalid props, so once the count reaches the maximum, every later prop
                // goes. Example: max 2 with [A valid, B invalid, C valid] removes B and C and
                // keeps only A.
                if (_itrA == null || _itrA._allowQuality > equipSave._quality
                  || (_itrA._allowType.isNotNull() && !CommonCode.Ex.hasMatchWords(tags, _itrA._allowType))
                   || count >= equipSave.getRandPropNumMax(false)
                   )
                {
                    crrRandPropDatas.Add(dataId);
                    CommonCode.Ex.log("移除无效随机属性:" + dataId, Color.red);
                }
                count++;
            }
            foreach (string k in crrRandPropDatas)
            {
                equipSave.removeRandProp(k, false);

            }
            // The callback gets the number of random props removed. The rebuild check then gets
            // the same callback, so it may be called a second time with its own count.
            if (crrRandPropDatas.Count > 0 && onRemove != null)
            {
                onRemove(crrRandPropDatas.Count);
            }

            // Rebuild validation always follows, even when no random props were removed.
            checkRebuildPropValidation(itemEquip, equipSave, onRemove);
        }


        /// <summary>
        /// 传奇属性校验
        /// </summary>
        public static void CheckLegendProp(Game_ItemEquip itemEquip, Game_ItemEquip_Save equipSave, System.Action<int> onRemove = null)
        {
            // A legend prop id with no config is cleared and both values set to zero. Nothing is
            // counted or reported.
            if (equipSave.rRandPropLegend.isNotNull() && Vals_LegendProp.Inst.GetLegendPropCfg(equipSave.rRandPropLegend) == null)
            {
                equipSave._randPropLegend = "";
                equipSave._randPropLegendVal = 0;
                equipSave._randPropLegendExVal = 0;
            }
        }

        /// <summary>
        /// 重铸属性校验
        /// </summary>
        public static void checkRebuildPropValidation(Game_ItemEquip itemEquip, Game_ItemEquip_Save equipSave, System.Action<int> onRemove = null)
        {
            int count = 0;
            // The loop stops before the last rebuild slot. Example: with 3 slots only slots 0 and
            // 1 are checked here, and with 1 slot none are. Null slots, unconfigured ids, and ids
            // whose tags fail the allowed types are rerolled.
            for (int ii = 0; ii < equipSave.rRebuildProps.Length - 1; ii++)
            {
                if (equipSave.rRebuildProps[ii] == null)
                {
                    equipSave.RefreshRebuildEquip(itemEquip, ii);
                    count++;
                }
                else
                {
                    var rep = Vals_Rebuild.Inst.GetRebuildProp(equipSave.rRebuildProps[ii]);
                    if (rep == null || !rep._tags.hasMatchWords(equipSave.getRandPropAllowType(itemEquip, true)))
                    {
                        equipSave.RefreshRebuildEquip(itemEquip, ii);
                        count++;
                    }
                }
            }

            // Matching first two slots reroll slot 0. A shared non-empty mutex group rerolls slot
            // 1. Each reroll adds to the reported count.
            if (equipSave.rRebuildProps.Length > 1)
            {
                if (equipSave.rRebuildProps[0] == equipSave.rRebuildProps[1])
                {
                    equipSave.RefreshRebuildEquip(itemEquip, 0);
                    count++;
                }
                var rep = Vals_Rebuild.Inst.GetRebuildProp(equipSave.rRebuildProps[0]);

                var rep2 = Vals_Rebuild.Inst.GetRebuildProp(equipSave.rRebuildProps[1]);
                if (rep._mutex.isNotNull() && rep2._mutex.isNotNull() && rep._mutex == rep2._mutex)
                {
                    equipSave.RefreshRebuildEquip(itemEquip, 1);
                    count++;
                }
            }

            // Extra suit, extra prop pool and main-type change data are kept only while a rebuild
            // slot still grants them. Otherwise they are set to null.
            if (!equipSave.rRebuildProps.contains(rebuildId.ex_suit.ToString()))
            {
                equipSave._exSuitName = null;
            }
            if (!equipSave.rRebuildProps.contains(rebuildId.ex_randPropPool.ToString()))
            {
                equipSave._exRandPropPool = null;
            }
            if (!equipSave.rRebuildProps.contains(rebuildId.dataMainChange_wp.ToString()))
            {
                equipSave._changeMainType = null;

            }
            // One callback covers all rebuild rerolls. A count of zero sends nothing.
            if (count > 0 && onRemove != null)
            {
                onRemove(count);
            }
        }


        /// <summary>
        /// 更新装备信息
        /// </summary>
        /// <param name="oldItemStr">旧串</param>
        /// <param name="newItemStr">新串串</param>
        [Sirenix.OdinInspector.Button("更新装备信息")]
        public static void UpdateEquipSave(string oldItemStr, string newItemStr,bool isVariant = false)
        {
            // Identical strings return at once, so no slot or bag change happens.
            if (oldItemStr == newItemStr) return;
            int idx = Game_SaveLoad.FindGroupEquipID(oldItemStr);
            // isEquiped returns -1 when the string is not in the active equipment. Any other value
            // means the player's live equipment must be updated as well.
            var isEqiped = Game_SaveLoad.isEquiped(oldItemStr) != -1;
            string[] itemData = oldItemStr.toItemData();
            object[] equips = Game_SaveLoad.rwEquipsGroup(idx);
            //旧装备索引
            int i = Game_SaveLoad.isGroupEquiped(equips, oldItemStr);
            // The old string was found in a group: the slot is replaced in the save. Otherwise the
            // swap happens in the bag.
            if (idx != -1)
            {
                string wStr = newItemStr;
                if (isVariant)
                {
                    // After a variant change, the new prefab's equip type value must equal the
                    // slot index. On a mismatch the slot is emptied and the new item goes to the
                    // bag below.
                    Game_ItemEquip itB = Game_Item.getPfb(newItemStr.toItemData()[0]) as Game_ItemEquip;
                    if(itB.rEquipType != (eItemEquipType)i)
                    {
                        CommonCode.Ex.log($"变体后装备位置不匹配：{i}=>{itB.rEquipType}", Color.yellow);
                        wStr = null;//位置不对，就失败.. 弃弹secBag。
                    }
                }


                //新数据替换原数据
                if (i == 0)
                {
                    var end = equips[0] as string;
                    var next = equips[1] as string;
                    // Slots 0 and 1 holding the same string mark a two-hander, so both are
                    // replaced together.
                    if (end == next)
                    {
                        equips[0] = wStr;
                        equips[1] = wStr;
                    }
                    else
                    {
                        equips[i] = wStr;
                    }
                }
                else
                {
                    equips[i] = wStr;
                }
                Game_SaveLoad.SetEquips(equips, idx);
                //如果是装备栏装备替换
                if (isEqiped)
                {
                    // Updates the live player only when the item was in the active equipment,
                    // using the same slot index.
                    CommonCode.Glb<Game_Level>.Inst.rPlayer.setEquip(i, wStr, false, -1);
                }
                //宽容设计
                if (wStr==null && newItemStr.isNotNull())
                {
                    // When a variant no longer fits its slot, the new item is added to the bag, so
                    // it remains with the player.
                    Game_SaveLoad.addItem(newItemStr, 1);
                } 
            }
            else
            {
                // The item was in no equip group, so one copy of the old string in the bag is
                // replaced by the new one.
                Game_SaveLoad.addItem(oldItemStr, -1);
                Game_SaveLoad.addItem(newItemStr, 1);
            }
        }
        /// <summary>
        /// 打造后的插槽数获取
        /// </summary>
        public static int getUnlockSlotNum(this Game_ItemEquip itemEquip, Game_ItemEquip_Save equipSave)
        {
            // Extra slots granted by the save are added to the quality-based count in the overload
            // below.
            int slotExMax = equipSave.getExSolt();
            return getUnlockSlotNum(itemEquip, equipSave._quality, slotExMax);
        }


        /// <summary>
        /// 打造后的插槽数获取
        /// </summary>
        public static int getUnlockSlotNum(this Game_ItemEquip itemEquip, eItemQuality quality, int exMax = 0)
        {
            int[] slotCfg = itemEquip.rSlotCfg;

            // Slot config forms: empty gives 0, one value gives that value, and two values give
            // the lower of quality + base and cap. Extra slots are then added, and the total is
            // capped at limitMaxSlot. Example: [1,4], quality value 2, 1 extra gives min(3,4)=3,
            // then 4, then min(4,6)=4.
            int num = 0;
            if (slotCfg.Length < 1)
                num = 0;
            else if (slotCfg.Length < 2)
                num = slotCfg[0];
            else
                num = CommonCode.Ex.min((int)quality + slotCfg[0], slotCfg[1]);

            num += exMax;
            return CommonCode.Ex.min(num, limitMaxSlot);
        }

        /// <summary>
        /// Shared upper limit for the three slot-count methods here. It is a mutable static with a
        /// default of 6.
        /// </summary>
        public static int limitMaxSlot = 6;
        /// <summary>
        /// 打造前的插槽数获取
        /// </summary>
        public static int getSlotInitNum(this Game_ItemEquip itemEquip, Game_ItemEquip_Save equipSave)
        {
            // Base slots before forging: the first config value, or 1 if there is none, plus extra
            // slots, capped at limitMaxSlot.
            return CommonCode.Ex.min(itemEquip.rSlotCfg.getVal(0, 1) + equipSave.getExSolt(), limitMaxSlot);
        }

        /// <summary>
        /// 打造到最大时的插槽数获取
        /// </summary>
        public static int getSlotMaxNum(this Game_ItemEquip itemEquip, Game_ItemEquip_Save equipSave)
        {
            // Slots at full forging: the second config value, or 4 if there is none, plus extra
            // slots, capped at limitMaxSlot.
            return CommonCode.Ex.min(itemEquip.rSlotCfg.getVal(1, 4) + equipSave.getExSolt(), limitMaxSlot);
        }

        #endregion

        #region 装备商店节点
        /// <summary>
        /// Queues an old smelt item's save JSON for compensation. It is skipped when there is no
        /// data part, when the save cannot be parsed, or when the quality value is not a defined
        /// enum member.
        /// </summary>
        static void checkOldSmeltItem(string[] itemData)
        {
            if (itemData.Length < 2)
            {
                return;
            }

            Game_ItemEquip_Save data = Game_ItemEquip_Save.loadStr(itemData[1]);
            if (data == null)
            {
                return;
            }
            if (!System.Enum.IsDefined(typeof(eItemQuality), data._quality))
            {//品质为none不处理
                return;
            }

            Game_SaveLoad.rwOldSmeltReset.Add(itemData[1]);
        }
        #endregion
        #region 数据校正
        /// <summary>
        /// Repairs arena role data stored as JSON. Input that cannot be parsed gives an empty
        /// string. Otherwise the data is reserialized, even if nothing changed.
        /// </summary>
        public static string CheckArenaData(this string origData)
        {
            ArenaRoleInfo_SubDataV2 ss = CommonCode.JsonRW.loadStr<ArenaRoleInfo_SubDataV2>(origData);
            if (ss == null) return "";
            object[] equips = ss._equips;
            for (int d = 0; d < equips.Length; d++)
            {
                string item = equips[d] as string;
                if (!item.isNull())
                {
                    // Each non-empty equip string must have a data part at index 1. A save that
                    // cannot be parsed empties the slot.
                    var itemDatas = item.toItemData();
                    Game_ItemEquip_Save a = Game_ItemEquip_Save.loadStr(itemDatas[1]);
                    if (a == null)
                    {
                        equips[d] = null;
                    }
                    else
                    {
                        var dictA = a.getRandProps();//随机属性
                        List<string> ite = new List<string>();
                        foreach (object[] keyval in dictA)
                        {
                            string dataId = keyval.getVal(0, "");
                            // Only props with no config are removed here. Quality, type and count
                            // limits are not applied to arena data.
                            if (Vals.Inst.getItemRandProp(dataId) == null)
                            {
                                ite.Add(dataId);
                            }
                        }
                        if (ite.Count >= 1)
                        {
                            foreach (string k in ite)
                            {
                                a.removeRandProp(k, false);
                            }
                            // The equip string is rebuilt only when some prop was removed.
                            // Untouched slots keep their original string.
                            string newPari = Game_ItemEquip.updateSaveData(item, a);
                            equips[d] = newPari;
                        }
                    }
                }
            }
            ss._equips = equips;
            return CommonCode.JsonRW.saveStr(ss, false);
        }
        #endregion
    }
}
