/*
 * Builds the level's event content list, settles rewards for time away, and drives map progress
 * while the level runs. loadPresetAndRandom is the entry point for content. It either draws fresh
 * preset and weighted random entries, or hands off to LoadSpecifyEvents, which rebuilds only the
 * saved events whose status is not yet true. Both paths register event keys in _contentInfoKeys
 * and the battle's rEvtState, and move the first "addTrap" entry into rwStaticContentData. They
 * then fill _contentData with leading null slots followed by the entries. coUpdateMap later passes
 * _contentData and rwStaticContentData to _endMap once no further map can be loaded.
 * checkOfflineRes turns capped offline minutes into gold, shards, exp and items, saves, and opens
 * the results panel.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using Season7;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public abstract partial class Game_Level : CommonCode.Game_Cell, CommonCode.IProduct
    {
        #region 地图事件
        //读档用 覆盖特定事件数据
        private void LoadSpecifyEvents()
        {
            // Rebuilds the event list from scratch, so only the keys kept in specifyEventsData are
            // registered after loading a save.
            Ui_Battle battle = Glb<Ui_Battle>.Inst;
            battle.rEvtState.clearEvts();

            for (int i = 0; i < specifyEventsData.eventKeys.Count; i++)
                battle.rEvtState.addEvt(specifyEventsData.eventKeys[i]);

            // Starts with every saved key; keys whose saved status is true are removed below,
            // leaving the events still to run. The content lines below are filtered against this
            // list.
            List<string> unFinishEvents = new List<string>();
            unFinishEvents.AddRange(specifyEventsData.eventKeys);
            //第一次打开存档时响应
            foreach (KeyValuePair<string, bool> item in specifyEventsData.eventStatus)
            {
                battle.rEvtState.SetEventStatus(item.Key, item.Value);
                if (item.Value)
                {
                    // List.Remove drops only the first match, so a key saved twice stays in the
                    // unfinished list once.
                    unFinishEvents.Remove(item.Key);
                }
            }
            // Cleared so that the next call to loadPresetAndRandom draws fresh content instead of
            // restoring again.
            specifyEventsData = null;
            battle.rEvtState.refreshState();

            // When set, _repPresetContent replaces the level's configured preset list.
            string[] presetContents = _repPresetContent != null ? _repPresetContent : _data._presetContent;
            List<string[]> eventContents = new List<string[]>(5);
            if (presetContents!=null && presetContents.Length >0)
            {
                    foreach (string line in presetContents)
                    {
                        // Preset lines that Game_SaveLoad marks as ended for this level id are
                        // never restored.
                        if (!Game_SaveLoad.isPresetContentEnd(_data._id, line))
                        {
                            //防备策划案配错字符串
                            string[] infos = line.Split(' ');
                            // The event key is the second space-separated token of the line, read
                            // through getVal with a fallback so a short line does not index past
                            // the array.
                            string eventKey = CommonCode.Ex.getVal(infos, 1, "");
                            if (unFinishEvents.Contains(eventKey))
                            {
                                // Each entry is tagged with its source; later code reads element 1
                                // as the content line.
                                eventContents.Add(Vals.wrap("preset", line));
                            }
                        }
                    }
            }
            // Random entries are not drawn by weight here. Every unended random entry whose key is
            // still unfinished is restored, because the draw already happened in the session that
            // was saved.
            if (_data._randomContentNum > 0 && _data._randomContent != null && _data._randomContent.Length > 0)
            {
                foreach (string content in _data._randomContent)
                {
                    // Entries have the form "weight/content". For example, "30/x y" gives rate 30
                    // and content "x y".
                    int slashI = content.IndexOf('/');
                    int rate = -1;
                    int.TryParse(content.Substring(0, slashI), out rate);
                    // The pre-increment moves past the slash, so the content excludes it.
                    string xx = content.Substring(++slashI);
                    if (!Game_SaveLoad.isRandomContentEnd(_data._id, xx))
                    {
                        string[] infos = xx.Split(' ');
                        string eventKey = CommonCode.Ex.getVal(infos, 1, "");
                        if (unFinishEvents.Contains(eventKey))
                        {
                            eventContents.Add(Vals.wrap("random", xx));
                        }
                    }
                }
            }

            //check
            if (eventContents.Count < 1)
            {
                // Nothing left to restore, so _contentData stays empty after the Clear in
                // loadPresetAndRandom.
                return;
            }

            // Keys are appended to any existing list rather than replacing it.
            if (_contentInfoKeys == null)
                _contentInfoKeys = new List<string>();
            var cfgs = battle.rLevelContentCfgs;
            for (int i = 0; i < eventContents.Count; i++)
            {
                string[] infos = eventContents[i][1].Split(' ');
                _contentInfoKeys.Add(CommonCode.Ex.getVal(infos, 1, ""));
            }

            // Only the first entry containing "addTrap" is pulled out, into rwStaticContentData,
            // so it is not interleaved with the rest. The break also stops the loop from
            // continuing over shifted indices after RemoveAt.
            for (int i = 0; i < eventContents.Count; i++)
            {
                string[] arr = eventContents[i];
                if (arr[1].Contains("addTrap"))
                {
                    rwStaticContentData = arr;
                    eventContents.RemoveAt(i);
                    break;
                }
            }

            //内容打乱穿插
            _contentData.Add(null);
            // Random.Range with ints excludes the maximum. With one event this adds 1 to 3 more
            // nulls, so 2 to 4 null slots come first. With two events it adds 1 or 2 more nulls.
            // With zero events (only a trap was found) or three or more, there is a 50% chance of
            // one extra null.
            if (eventContents.Count == 1)
            {
                int interval = UnityEngine.Random.Range(1, 4);
                for (int i = 0; i < interval; i++)
                    _contentData.Add(null);
            }
            else if (eventContents.Count == 2)
            {
                int interval = UnityEngine.Random.Range(1, 3);
                for (int i = 0; i < interval; i++)
                    _contentData.Add(null);
            }
            else if (UnityEngine.Random.Range(0, 2) == 1)//加空间 概率
            {
                _contentData.Add(null);
            }
            _contentData.AddRange(eventContents);
        }

        /// <summary>
        /// Entry point for building content. It always clears _contentData first, so repeated calls
        /// never accumulate old entries.
        /// </summary>
        protected void loadPresetAndRandom()
        {
            _contentData.Clear();
            // One-shot flag: it suppresses all content for this load, discards any saved event
            // data, and resets itself.
            if (ignoreEvent)
            {
                specifyEventsData = null;
                ignoreEvent = false;
                return;
            }

            // Saved event data takes precedence over a fresh draw.
            if (specifyEventsData != null)
            {
                //load specify events
                LoadSpecifyEvents();
                return;
            }

            Ui_Battle battle = Glb<Ui_Battle>.Inst;
            battle.rEvtState.clearEvts();
            string[] presetContents = _repPresetContent != null ? _repPresetContent : _data._presetContent;
            List<string[]> eventContents = new List<string[]>(5);
            if (presetContents != null && presetContents.Length > 0)
            {
                foreach (string line in presetContents)
                {
                    // Unlike the restore path, every unended preset line is taken, with no status
                    // filtering.
                    if (!Game_SaveLoad.isPresetContentEnd(_data._id, line))
                    {
                        eventContents.Add(Vals.wrap("preset", line));
                    }
                }
            }
            if (_data._randomContentNum > 0 && _data._randomContent != null  && _data._randomContent.Length > 0)
            {
                if (eventContents == null)
                {
                    eventContents = new List<string[]>();
                }

                // Candidate pool of (weight, content) pairs for the random entries that are not
                // yet ended.
                List<KeyValuePair<int, string>> li = new List<KeyValuePair<int, string>>(_data._randomContent.Length);
                for (int j = 0; j < _data._randomContent.Length; j++)
                {
                    string content = _data._randomContent[j];
                    int slashI = content.IndexOf('/');
                    int rate = -1;
                    int.TryParse(content.Substring(0, slashI), out rate);
                    string xx = content.Substring(++slashI);
                    if (!Game_SaveLoad.isRandomContentEnd(_data._id, xx))
                        li.Add(Vals.pair(rate, xx));
                }

                // Draws _randomContentNum entries without replacement. Once the pool is empty,
                // getRandomContent returns null and the draw is skipped, so fewer entries than
                // _randomContentNum may be added.
                for (int j = 0; j < _data._randomContentNum; j++)
                {
                    string res = getRandomContent(li);
                    if (res != null)
                        eventContents.Add(Vals.wrap("random", res));
                }
            }

            //check
            if (eventContents.Count < 1)
            {
                return;
            }

            if (_contentInfoKeys == null)
                _contentInfoKeys = new List<string>();
            var cfgs = battle.rLevelContentCfgs;
            for (int i = 0; i < eventContents.Count; i++)
            {
                string[] infos = eventContents[i][1].Split(' ');
                _contentInfoKeys.Add(CommonCode.Ex.getVal(infos, 1, ""));
                // Reads _contentInfoKeys[i], which matches the key just appended only if the list
                // was empty before this loop.
                battle.rEvtState.addEvt(_contentInfoKeys[i]);
            }

            // Called after all keys are registered.
            battle.rEvtState.refreshState();

            for (int i = 0; i < eventContents.Count; i++)
            {
                string[] arr = eventContents[i];
                if (arr[1].Contains("addTrap"))
                {
                    rwStaticContentData = arr;
                    eventContents.RemoveAt(i);
                    break;
                }
            }

            //内容打乱穿插
            _contentData.Add(null);
            if (eventContents.Count == 1)
            {
                int interval = UnityEngine.Random.Range(1, 4);
                for (int i = 0; i < interval; i++)
                    _contentData.Add(null);
            }
            else if (eventContents.Count == 2)
            {
                int interval = UnityEngine.Random.Range(1, 3);
                for (int i = 0; i < interval; i++)
                    _contentData.Add(null);
            }
            else if (UnityEngine.Random.Range(0, 2) == 1)//加空间 概率
            {
                _contentData.Add(null);
            }
            _contentData.AddRange(eventContents);
        }

        /// <summary>
        /// Weighted pick using cumulative sums. Each weight goes through Ex.max with 1. For weights
        /// 30 and 10 the pool is [30, 40], and a roll in 0..39 picks the first entry if below 30,
        /// otherwise the second. The picked entry is removed from the list, so repeated calls never
        /// return it twice.
        /// </summary>
        private string getRandomContent(List<KeyValuePair<int, string>> list, bool removeRes = true)
        {
            int total = 0;
            List<int> ratePool = new List<int>(list.Count);
            foreach (KeyValuePair<int, string> pair in list)
            {
                total += CommonCode.Ex.max(pair.Key, 1);
                ratePool.Add(total);
            }
            // For an empty list total is 0, Range(0, 0) returns 0, no slot matches, and null is
            // returned.
            int randResult = UnityEngine.Random.Range(0, total);
            int n = ratePool.Count;
            for (int i = 0; i < n; i++)
            {
                if (randResult < ratePool[i])
                {
                    string res = list[i].Value;
                    list.RemoveAt(i);
                    return res;
                }
            }
            return null;
        }
        #endregion

        #region 后台操作 离线收益
        /// <summary>
        /// Pausing records the local clock. On resume after more than 3 minutes away, the game is
        /// reloaded from the net save slot. This is skipped if the first-play guide is incomplete
        /// or a purchase is in progress.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)//处理后台时间
            {
                _pauseTime = DateTime.Now.Ticks;
            }
            else
            {
                double ts = TimeSpan.FromTicks(DateTime.Now.Ticks - _pauseTime).TotalMinutes;
                // For example, a pause at 10:00 and a resume at 10:05 gives 5 minutes, which is
                // above 3, so the game reloads.
                if (ts > 3d)
                {
                    if (!Game_SaveLoad.isGuideComplete("_guide_firstPlay", false))
                        return;
                    //游戏获得焦点
                    if (Purchaser.Instance.rIsBuying)
                    {
                        return;
                    }

                    Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
                }
            }
        }

        protected void saveOpOnPause()
        {
            // The recorded last-online server time is the baseline that checkOfflineRes subtracts
            // from to measure time away.
            Game_SaveLoad.rwLastTimeOnline = Game_SaveLoad.rTimeOnServer;
            Game_SaveLoad.wFirstPlay = false;
        }

        protected void checkOfflineRes(int oldKillPerMin)
        {
            //update 讨伐 1.10
            Game_SaveLoad.rwGoldOffset = 0;

            // If the save still shows the player in the arena, the configured lose score is added
            // and the result goes through Ex.max with 0. The flag is then cleared so this applies
            // only once.
            if (Game_SaveLoad.rwIsInArena)
            {
                Game_SaveLoad.rwArenaScore = CommonCode.Ex.max(Game_SaveLoad.rwArenaScore + (int)Vals.Inst._exVals._arenaLoseScore, 0);
                Game_SaveLoad.rwIsInArena = false;
            }

            //update 讨伐 checkDailyReset
            Game_SaveLoad.checkDailyReset();

            // The kill rate is capped at 100 per minute. While the new-power activity is open and
            // the role level is below the configured threshold, it is set to 100 outright, even
            // when lower (40 becomes 100).
            if (oldKillPerMin > 100 ||
                (Vals_GameActivity.Inst.rIsOpenNewPower && Game_SaveLoad.rwRoleLv < (int)Vals.Inst._exVals._newPowerOffLineLv))
                oldKillPerMin = 100;
            // Uses server time without offset minus the last-online ticks.
            TimeSpan offlineTs = TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServerNoOffset - Game_SaveLoad.rwLastTimeOnline);
            double offlineMinDouble = offlineTs.TotalMinutes;
            double offlineDayDouble = offlineTs.TotalDays;

            // Analytics events for returns after at least 7 days and, in addition, after at least
            // 30 days.
            if (offlineDayDouble >= 7.0)
            {
                Game_ExFunc.sendGa("user", "return_7", Game_SaveLoad.rwRoleLv + "_" + Game_SaveLoad.rwReachLevel);
                if (offlineDayDouble >= 30.0)
                {
                    Game_ExFunc.sendGa("user", "return_30", Game_SaveLoad.rwRoleLv + "_" + Game_SaveLoad.rwReachLevel);
                }
            }

            // Offline minutes are capped at 1440. Double-offline minutes add at most the same
            // amount again. For example, 2000 minutes offline with 300 stored gives oldMin 1440,
            // dblOfflineLeft 300 and totalMin 1740. With 100 minutes offline and 300 stored, 100
            // are used and deducted later.
            double oldMin = offlineMinDouble > 1440d ? 1440d : offlineMinDouble;
            int dblOfflineLeft = CommonCode.Ex.min(Game_SaveLoad.rwDoubleOffline, (int)oldMin);
            double totalMin = oldMin + dblOfflineLeft;
            int totalGoldGet = 0, totalShardGet = 0, totalExpGet = 0, totalItemExpGet = 0;
            List<Game_Item> resItemList = new List<Game_Item>();

            //set loot time left
            Glb<Ui_Battle>.Inst.setLootTimeLeft(Game_SaveLoad.rwLootTimeLeft);

            // Invoked once with totalMin; every reward below scales with the kill count derived
            // from it.
            new Action<double>(calMin =>
            {
                ObscuredFloat expRate = Vals.Inst._exVals._dropInInfinite;
                float equipRate = (float)Vals.Inst._exVals._dropEquipInInfinite * (1 + Game_GlbRtData.rGlbRtData(_exData_addItemDropRate));
                //dungeon shard drop from level monster
                float goldRate = (float)expRate * (1 + Game_GlbRtData.rGlbRtData(_exData_addDropGoldRate));
                ObscuredFloat shardRate = Check.isDungeonUnlocked() ? Vals.Inst._exVals._shardDropRateInInfinite : (ObscuredFloat)0f;
                // For example, 100 kills per minute over 200 minutes gives killNum 20000.
                double killNum = oldKillPerMin * calMin;
                int calcobj = (int)(equipRate * killNum);
                // Average of the level's min and max gold drop, times the rate and kills, then
                // multiplied by the gold bonus. The int cast truncates at each step.
                int goldCount = (int)((_data._dropGold._min + _data._dropGold._max) * 0.5f * goldRate * killNum);
                goldCount = (int)(goldCount * (1 + Game_GlbRtData.rGlbRtData(_exData_addDropGold)));
                // The shard rate is zero unless the dungeon is unlocked.
                int shardBase = (int)((float)shardRate * killNum);
                int expBase = (int)((double)_data._dropExp * (float)expRate * killNum);
                expBase += (int)(expBase * Game_GlbRtData.rGlbRtData(_exData_addRoleExp));
                int itemExpBase = (int)((double)_data._dropItemExp * (float)expRate * killNum);
                itemExpBase += (int)(itemExpBase * Game_GlbRtData.rGlbRtData(_exData_addItemExp));

                totalGoldGet += goldCount;
                totalShardGet += shardBase;
                totalExpGet += expBase;
                totalItemExpGet += itemExpBase;

                CommonCode.Ex.log($"掉率 {_data._rDropItemCfg._dropItemRate} 击杀 {killNum} 掉落 x{calcobj}");

                //dungeon shard
                for (int i = 0; i < shardBase; i++)
                {
                    if (Game_SaveLoad.isShardFull())
                        break;
                    Game_ExFunc.addDungeonShard(1f);
                }

                // One loot roll per computed drop. Rolls with no loaded object are skipped without
                // a retry, so fewer items may result.
                for (int m = 0; m < calcobj; ++m)
                {
                    Data_Level_DropItemCfg itemList = _data._rDropItemCfg;
                    RefGameObject lootResRef = Vals.Inst.randLoot(_data._dropLoot, false);

                    if (lootResRef == null || lootResRef.loaded == null)
                    {
                        continue;
                    }
                    GameObject addObj = lootResRef.loaded;

                    Game_Item item = addObj.GetComponent<Game_Item>();
                    // Equipment is generated at the level's drop level plus the addDropLv bonus;
                    // runes via genNewRune; any other type is added by prefab name.
                    if (item.rType == eItemType.equip)
                    {
                        Game_SaveLoad.addItem(Game_ItemEquip.genNewEquip(addObj.name, itemList._dropItemLv + (int)Game_GlbRtData.rGlbRtData("addDropLv"), itemList._dropItemQuality, (item as Game_ItemEquip).rSubType, itemList._dropItemPowerCfg));
                    }
                    else if (item.rType == eItemType.rune)
                    {
                        Game_SaveLoad.addItem(Game_ItemRune.genNewRune(addObj.name, 1));
                    }
                    else
                    {
                        Game_SaveLoad.addItem(addObj.name);
                    }
                    resItemList.Add(item);
                }

                // Raised once per settlement, regardless of the amount earned.
                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.offlineEarnings, 0, -1, 1);
            }).Invoke(totalMin);


            // Captured before gold is added, so the panel can show the before and after values.
            int oldGold = Game_SaveLoad.rwGold;

            // Season bonuses are computed on the totals. Bonus shards are granted in a separate
            // loop because the lambda has already finished.
            totalGoldGet += S7BuffDao.GetOffLineGold(totalGoldGet);
            var bonusShard = S7BuffDao.GetOffLineDungeonShard(totalShardGet);
            totalShardGet += bonusShard;
            for (int i = 0; i < bonusShard; i++)
            {
                if (Game_SaveLoad.isShardFull())
                    break;
                Game_ExFunc.addDungeonShard(1f);
            }

            if (totalGoldGet > 0)
            {
                Game_SaveLoad.rwGold += totalGoldGet;
            }

            // oldExp copies the gained exp total, not the player's stored exp.
            int oldExp = totalExpGet;
            if (totalExpGet > 0)
            {
                Game_SaveLoad.rwExp += totalExpGet;
            }
            if (totalItemExpGet > 0)
            {
                Game_SaveLoad.rwEquipExp += totalItemExpGet;
            }
            // Only the double minutes actually used are deducted.
            if (dblOfflineLeft > 0)
                Game_SaveLoad.rwDoubleOffline -= dblOfflineLeft;
            Game_SaveLoad._rtIsFirstGameStart = false;

            // Rewards are stored before the results panel opens.
            Game_SaveLoad.save();

            // An existing global instance of the panel is destroyed before a new one is created
            // and initialised.
            GameObject pfb = Vals.Inst._ui_refs._uiOfflineRes.loaded;
            GameObject inst = pfb.getGlbInst();
            if (inst != null)
                inst.safeDestory();
            pfb.glbInst().GetComponent<Ui_OfflineRes>().init(_data, oldMin, resItemList,
                oldGold, totalGoldGet, totalShardGet, totalExpGet, oldExp, totalItemExpGet,
                () =>
                {
                    // This callback given to the panel runs the upgrade checks, saves again,
                    // validates data, then restores iOS purchases.
                    Game_ExFunc.checkPlayerUpgrade();
                    Game_ExFunc.checkEquipUpgrade(true);
                    Game_SaveLoad.save(true);

                    Check.checkData();

                    Purchaser.Instance.restoreIOSIAP();
                }, oldKillPerMin, dblOfflineLeft);
        }
        #endregion

        #region 地图生成
        public List<Game_TileMap> loadedMap { get { return _loadedMap; } }

        /// <summary>
        /// Adds each dungeon level skill as a passive skill. Missing or dead roles, a missing
        /// player, and roles on the player's own layer are skipped, as are empty names and skills
        /// with no prefab.
        /// </summary>
        public virtual void addLevelSkill(Game_Role role, bool bActive = true)
        {
            if (_levelSkill_dungeon.Count < 1)
            {
                return;
            }
            if (role == null || !role.rIsAlive)
            {
                return;
            }
            Game_Role player = rPlayer;
            if (player == null)
            {
                return;
            }
            if (role.gameObject.layer == player.gameObject.layer)
            {
                return;
            }
            //add passive skill for role
            foreach (string skill in _levelSkill_dungeon)
            {
                if (CommonCode.Ex.isNull(skill))
                        continue;

                Game_RoleSkill skInst = Game_RoleSkill.getPfb(skill);
                if (skInst == null)
                    continue;
                role.setPassiveSkill(skInst.name, skInst.name, null, 0, null);
            }
        }

        /// <summary>
        /// Waits the saved delay in real time, unaffected by timeScale, then sets it to 0.1 for
        /// later loads. It then spawns monsters in the second loaded map and, if the start guide
        /// talk is unfinished, waits until its callback fires.
        /// </summary>
        protected IEnumerator firstEnemyLoad()
        {
            float delay = Game_SaveLoad.rwFirstEnemyDelay;
            yield return new WaitForSecondsRealtime(delay);
            Game_SaveLoad.rwFirstEnemyDelay = 0.1f;

            //load monster in first map
            genMapMon(_loadedMap[1]);

            int guideTalkId = _data._guideTalkID_levelStart;
            if (guideTalkId > 0 && !Game_SaveLoad.isGuideTalkComplete(guideTalkId))
            {
                bool waitGuide = true;
                Ui_Guide_Talk.showGuide(guideTalkId, () =>
                {
                    waitGuide = false;
                });
                while (waitGuide)
                {
                    yield return null;
                }
            }
        }

        public virtual Vector3 getPlayerStartPos()
        {
            Game_TileMap map = _loadedMap[0];
            var gpos = map.rData._startGridPos;
            Game_TileMap_Grid grid = map.getGrid(gpos.x, gpos.y);
            // Falls back to a random ground grid when the start grid has no tile or holds a
            // map-block object.
            if (grid.rwTile == null || (grid.rwMisc != null && grid.rwMisc.tag == eTag.map_block.ToString()))
            {
                CommonCode.Ex.log("start pos blocked");
                grid = map.randGetGroundGrid();
            }
            return grid.rCenterPos.fitOnTerrain();
        }

        //update 讨伐
        public System.Collections.Generic.List<string[]> contentData
        {
            get { return this._contentData; }
        }

        public List<string> rContentInfoKeys
        {
            get
            {
                return _contentInfoKeys;
            }
        }

        //update 讨伐 用于传递炸开怪物系统 添加陷阱内容
        public string[] rwStaticContentData { get; set; }

        protected void initTouchPlane()
        {
            GameObject plane = new GameObject("touchPlane");
            plane.tag = eTag.col_touchPlane.ToString();
            plane.layer = Ex.toInt(eLayer.ui);
            plane.transform.parent = Game_TileMap.rRootTrans;
            BoxCollider col = plane.AddComponent<BoxCollider>();
            // A very large, thin collider placed one unit below the root catches touches anywhere
            // on the terrain.
            col.size = new Vector3(100000000, 1, 100000000);
            col.center = new Vector3(0, -1, 0);
            plane.AddComponent<Ui_On3dTerrainTouch>();
            _touchPlane = plane;
        }

        /// <summary>
        /// Runs every frame. It waits for a player, advances stay and loot timers, opens the next
        /// map once monsters are cleared, and turns the camera on first entry into a map.
        /// </summary>
        protected IEnumerator coUpdateMap()
        {
            Game_TileMap_Grid standGrid;
            Game_TileMap stayMap;

            while (true)
            {
                if (_player == null)
                {
                    yield return null;
                    continue;
                }

                float tDeltaTime;
                // While the global stop flag is set, the loot timer and stay time do not advance.
                if (Game_GlbRtData._gStopLootTimeCost)
                    tDeltaTime = 0;
                else
                    tDeltaTime = Time.deltaTime;
                JalmeDex.Game_SaveLoad.btRec_updateLevelStayTime(tDeltaTime);

                if (_isInfinite)
                {
                    // The frame time is scaled by _toMin before being subtracted from the saved
                    // loot time.
                    Game_SaveLoad.rwLootTimeLeft -= tDeltaTime * _toMin;
                    Glb<Ui_Battle>.Inst.setLootTimeLeft(Game_SaveLoad.rwLootTimeLeft);
                }

                //enter portal
                Vector3 playerPos = _player.rTrans.position;
                _oldPlayerHitPos = _player.rHitPos;
                standGrid = Game_TileMap.getStandGrid(playerPos);

                if (standGrid == null)
                {
                    yield return null;
                    continue;
                }

                stayMap = standGrid.rMap;

                if (stayMap == null)
                {
                    yield return null;
                    continue;
                }

                // With no move target set, the auto-move point is the destination of the current
                // map's exit bridge.
                if (_stayMovePos == Vector3.zero && stayMap.rwExitBridge != null)
                {
                    rGogogoPos = stayMap.rwExitBridge.rDest.rCenterPos;
                }

                // _lastMonCount holds the previous frame's count, so a map opens only after no
                // team-1 roles are found on two consecutive frames. More than 3 loaded maps
                // triggers an unload first. When loadMap returns null, the end map receives the
                // content list and the trap data.
                if (!stayMap.rwIsOpen && GameRolesManager.rTeam_1_Count < 1 && _lastMonCount < 1)
                {
                    stayMap.rwIsOpen = true;
                    //删除之前地图
                    if (_loadedMap.Count > 3)
                    {
                        unloadMap();
                    }
                    //加载新地图
                    if (loadMap(null, true) == null)
                    {
                        _endMap.delayLoadOrGen(_contentData, rwStaticContentData, true);
                        _endMap.rwIsOpen = true;
                    }
                }
                _lastMonCount = GameRolesManager.rTeam_1_Count;

                // On the first visit to each non-end map, the camera yaw eases linearly over 1
                // second to a random angle between 305 and 325 degrees. This is skipped when the
                // camera is locked, and the tween kills itself if a lock appears mid-way.
                if (!_enterMapSet.Contains(stayMap.name) && stayMap != _endMap)
                {
                    if (_randRot != null)
                        _randRot.Kill();
                    if (CommonCode.Glb<Game_CamMgr>.Inst.lockedObj == null)
                    {
                        Vector3 angles = CommonCode.Glb<Game_CamMgr>.Inst.rChaseTrans.localEulerAngles;
                        Vector3 newAngles = angles;
                        newAngles.y = 315f + UnityEngine.Random.Range(-10f, 10f);
                        _randRot = DOTween.To(() => 0f, (float val) =>
                        {
                            if (!CommonCode.Glb<Game_CamMgr>.hasInst)
                                return;
                            if (CommonCode.Glb<Game_CamMgr>.Inst.lockedObj != null)
                            {
                                _randRot.Kill();
                                _randRot = null;
                                return;
                            }
                            CommonCode.Glb<Game_CamMgr>.Inst.rChaseTrans.localEulerAngles = Vector3.Lerp(angles, newAngles, val);
                        }, 1f, 1f).SetEase(Ease.Linear);
                    }
                    _enterMapSet.Add(stayMap.name);
                }

                yield return null;
            }
        }

        protected string genMapId()
        {
            // Pre-increments the counter, so _mapId 4 yields "room_5" and each call returns a new
            // id.
            return string.Format("room_{0}", ++_mapId);
        }
        #endregion

        public Game_TileMap rEndMap { get { return _endMap; } }
    }
}
