/*
 * Rolls the rewards for a cleared level, drops them, and runs a timed damage event against a
 * single monster. dropLevelAward fills _bossTreasureBuf through addBossTreasure, which caps each
 * add. dropBossTreasue then shows that buffer and grants every entry to the save data.
 * clearBossTreasure runs each onAfterDropBossTreauseEvent subscriber one after another and then
 * leaves the buffer null. coChristmasEvent asks the player whether to take part, scores damage for
 * a limited time and drops items at score tiers; coCheckChristmasEnd tidies up the event UI and
 * icons once the monster is gone.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Rewired;
using CommonCode;
using JalmeDex;
using Spine;
using System.Linq;
using Spine.Unity;
using Season7;
using DG.Tweening;

namespace JalmeDex
{
    public abstract partial class Game_Level : Game_Cell, IProduct {

		/// <summary>
		/// Each subscriber receives a callback that it must invoke when done, because
		/// DoClearBossTreasure does not move on to the next subscriber until that callback runs.
		/// </summary>
		public static event Action<Action> onAfterDropBossTreauseEvent;

        /// <summary>
        /// Takes one of two paths. Outside dungeons, or when _exData has no non-empty "award" list,
        /// it rolls boss loot. Otherwise it rolls each dungeon award config. The extra-drop group
        /// at the end runs after either path.
        /// </summary>
        protected void dropLevelAward() {
            List<Vals_Dungeon.DungeonAward> dun_Awards = Ex.getVal<List<Vals_Dungeon.DungeonAward>>(_exData, "award", null);
            if(!Check.isDungeonLevel || dun_Awards == null || dun_Awards.Count <= 0)
            {
                // Rolls one batch of boss loot and hands each item string to onFunc. The same roll
                // logic can then feed either the treasure buffer or the endless multiple-award
                // store, with fresh random draws on every call.
                Action<Action<string>> makeLoot = (onFunc) => {
                    int num = _data._bossItemNum.randChoose();
                    for (int i = 0; i < num; i++)
                    {
                        // The second argument is true only for the first item of the batch (i ==
                        // 0).
                        RefGameObject loot = Vals.Inst.randLoot(_data._bossLoot, i == 0);
                        if (loot != null && loot.loaded != null)
                        {
                            Ex.log("final loot : " + loot.rResName);
                            GameObject bossLoot = loot.loaded;
                            Game_Item iiii = bossLoot.GetComponent<Game_Item>();
                            // Equipment becomes a generated equip string at the boss config level
                            // plus the global "addDropLv". Runes become a generated rune string,
                            // and any other item is passed on by its prefab name.
                            if (iiii.rType == eItemType.equip)
                            {
                                string t = Game_ItemEquip.genNewEquip(bossLoot.name, _data._rBossItemCfg._dropItemLv + (int)Game_GlbRtData.rGlbRtData("addDropLv"), _data._rBossItemCfg._dropItemQuality, (iiii as Game_ItemEquip).rSubType, _data._rBossItemCfg._dropItemPowerCfg, null, true);
                                onFunc(t);
                            }
                            else if (iiii.rType == eItemType.rune)
                            {
                                string t = Game_ItemRune.genNewRune(bossLoot.name, 1);
                                onFunc(t);
                            }
                            else
                            {
                                onFunc(bossLoot.name);
                            }
                        }
                    }
                };
                // This first batch goes to the buffer under the default cap of 10.
                makeLoot(str =>
                {
                    rwInst.addBossTreasure(str);
                });
                // In an endless level with a multiple count N > 0, N more independent batches are
                // rolled into the endless award store. For example, N = 2 gives three boss rolls
                // in total, and only the first one lands in the buffer.
                if((int)Game_SaveLoad.rwEndlessMultipleNum > 0 && Check.isInEndlessLevel)
                {
                    for (int i = 0; i < (int)Game_SaveLoad.rwEndlessMultipleNum; i++)
                    {
                        makeLoot(str =>
                        {
                            Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.item, str);
                        });
                    }
                }
            }
            else
            {
                // When isAdv is true, the global "addDropLv" and "subRate" bonuses are both forced
                // to 0 for every award config.
                bool isAdv = Ex.getVal<bool>(rwInst.ExData, "isAdv", false);
                foreach (Vals_Dungeon.DungeonAward cfg in dun_Awards)
                {
                    if (cfg == null) continue;

                    // For equipment this base roll is the final count before privilege. Other
                    // types replace it below.
                    int num = cfg._baseDropNum[0].randChoose();
                    int addlv = isAdv? 0 : (int)Game_GlbRtData.rGlbRtData("addDropLv");
                    int lootSubRate = isAdv ? 0 : (int)Game_GlbRtData.rGlbRtData("subRate");
                    Game_Item[] its = null;

                    // Non-equipment types add the config's _baseRate to lootSubRate, so the rune
                    // and final branches below also use this combined value. The pack is copied
                    // into new RandValInt objects so that the rates can be changed without
                    // touching cfg.
                    if (cfg._type != eItemType.equip)
                    {
                        lootSubRate += cfg._baseRate;
                        RandIntPack ratePack = new RandIntPack();
                        ratePack._valList = new RandValInt[cfg._baseDropNum[0]._valList.Length];
                        for (int i = 0; i < cfg._baseDropNum[0]._valList.Length; i++)
                        {
                            ratePack._valList[i] = new RandValInt();
                            ratePack._valList[i]._val = cfg._baseDropNum[0]._valList[i]._val;
                            ratePack._valList[i]._rate = cfg._baseDropNum[0]._valList[i]._rate;
                        }
                        // Every rate is scaled by 100, and every entry after the first is raised
                        // by lootSubRate percent. For example, rates [50, 30] with lootSubRate 20
                        // become [5000, 3600], which shifts the odds away from the first value.
                        for (int i = 0; i < ratePack._valList.Length; i++)
                        {
                            ratePack._valList[i]._rate *= 100;
                            if (i != 0)
                            {
                                ratePack._valList[i]._rate = (int)(ratePack._valList[i]._rate * (1f + lootSubRate / 100f));
                            }
                        }
                        ratePack.init();
                        // Only the non-adventure rune branch uses this count. The adventure-rune
                        // branch and the final branch re-roll num from the unscaled rates.
                        num = ratePack.randChoose();
                    }

                    // The privilege bonus is a flat number of extra items added to whichever count
                    // a branch ends up with.
                    int privilege = Season7.S7BuffDao.GetDungeonDropAdd();

                    if (Game_SaveLoad.rwPrivilegePackageDungeonLv >= 2) //特权包购买后才加成
                    {
                        // Adds Ex.max of the package value and 1.
                        privilege += (int)Ex.max((PrivilegePackageIapConfig.instance.GetDungeonPackageData(2)._value), 1);
                    }
                    num += privilege;

                    if (cfg._type == eItemType.equip)
                        its = Vals.Inst.randLoot(num, cfg._type, LootType.Main, true);
                    else if(cfg._type == eItemType.rune && !isAdv)
                        its = Vals.Inst.randLoot(num, cfg._type, LootType.Shop, true);
                    else if (cfg._type == eItemType.rune && isAdv)
                    {
                        // Rebuilds the count from the raw rates and subtracts lootSubRate from the
                        // first entry's weight only. For example, [50, 30] with lootSubRate 20
                        // becomes [30, 30]. Privilege is added again because num was replaced.
                        RandIntPack numPack = new RandIntPack();
                        numPack._valList = new RandValInt[cfg._baseDropNum[0]._valList.Length];
                        for (int i = 0; i < cfg._baseDropNum[0]._valList.Length; i++)
                        {
                            numPack._valList[i] = new RandValInt();
                            numPack._valList[i]._val = cfg._baseDropNum[0]._valList[i]._val;
                            numPack._valList[i]._rate = cfg._baseDropNum[0]._valList[i]._rate;
                        }
                        numPack._valList[0]._rate -= lootSubRate;
                        numPack.init();
                        num = numPack.randChoose();
                        num += privilege;

                        List<Game_Item> lst = new List<Game_Item>();
                        // Each item first picks a loot group by weight from cfg._loots, falling
                        // back to _data._bossLoot when no group matches.
                        for (int i = 0; i < num; i++)
                        {
                            int itemRan = 0;
                            string lootGroupID = _data._bossLoot;
                            int total = 0;
                            for (int j = 0; j < cfg._loots.Length; j++)
                            {
                                total += cfg._loots[j]._rate;
                            }
                            // Random.Range with int arguments excludes the upper bound. With rates
                            // [60, 40] and a roll of 75, the first test fails (75 < 60), itemRan
                            // becomes 60, and the second test passes (75 < 100). If every rate is
                            // 0, no group matches and the fallback stays.
                            int randomIndx = UnityEngine.Random.Range(0, total);
                            for (int j = 0; j < cfg._loots.Length; j++)
                            {
                                if(randomIndx < cfg._loots[j]._rate + itemRan)
                                {
                                    lootGroupID = cfg._loots[j]._loot;
                                    break;
                                }
                                else
                                {
                                    itemRan += cfg._loots[j]._rate;
                                }
                            }
                            
                            // The group "all" takes one rune from the shop pool instead of a loot
                            // group.
                            if (lootGroupID != "all")
                            {
                                RefGameObject loot = Vals.Inst.RandLootItem(lootGroupID);
                                if (loot != null && loot.loaded != null)
                                {
                                    Game_Item goldLoot = loot.loaded.GetComponent<Game_Item>();
                                    if (goldLoot)
                                    {
                                        lst.Add(goldLoot);
                                    }
                                }
                            }
                            else
                            {
                                Game_Item[] shopLoot = Vals.Inst.randLoot(1, cfg._type, LootType.Shop, true);
                                if (shopLoot != null && shopLoot.Length != 0)
                                {
                                    lst.Add(shopLoot[0]);
                                }
                            }
                        }

                        // its stays null when nothing was rolled, which skips the grant loop.
                        if (lst.Count > 0)
                            its = lst.ToArray();
                    }
                    else
                    {
                        // Every other type, such as enchant, medicine or smelt, uses the same
                        // weighted group pick as the adventure-rune branch, without the "all"
                        // case. its is set even when the list is empty.
                        RandIntPack numPack = new RandIntPack();
                        numPack._valList = new RandValInt[cfg._baseDropNum[0]._valList.Length];
                        for (int i = 0; i < cfg._baseDropNum[0]._valList.Length; i++)
                        {
                            numPack._valList[i] = new RandValInt();
                            numPack._valList[i]._val = cfg._baseDropNum[0]._valList[i]._val;
                            numPack._valList[i]._rate = cfg._baseDropNum[0]._valList[i]._rate;
                        }
                        numPack._valList[0]._rate -= lootSubRate;
                        numPack.init();
                        num = numPack.randChoose();
                        num += privilege;

                        List<Game_Item> lst = new List<Game_Item>();
                        for (int i = 0; i < num; i++)
                        {
                            int itemRan = 0;
                            string lootGroupID = _data._bossLoot;
                            int total = 0;
                            for (int j = 0; j < cfg._loots.Length; j++)
                            {
                                total += cfg._loots[j]._rate;
                            }
                            int randomIndx = UnityEngine.Random.Range(0, total);
                            for (int j = 0; j < cfg._loots.Length; j++)
                            {
                                if(randomIndx < cfg._loots[j]._rate + itemRan)
                                {
                                    lootGroupID = cfg._loots[j]._loot;
                                    break;
                                }
                                else
                                {
                                    itemRan += cfg._loots[j]._rate;
                                }
                            }
                            RefGameObject loot = Vals.Inst.RandLootItem(lootGroupID);
                            if (loot != null && loot.loaded != null)
                            {
                                Game_Item goldLoot = loot.loaded.GetComponent<Game_Item>();
                                if (goldLoot)
                                {
                                    lst.Add(goldLoot);
                                }
                            }
                        }

                        its = lst.ToArray();
                    }

                    if (its != null)
                    {

                        // Granted entries use a buffer cap of 15. Equipment also rolls a rebuild
                        // flag against _rebuildEqRate, and its level adds addlv, which is 0 in
                        // adventure mode.
                        for (int i = 0; i < its.Length; i++)
                        {
                            Game_Item lootPrefab = its[i];
                            if (lootPrefab.rType == eItemType.equip)
                            {
                                bool isRebuild = UnityEngine.Random.Range(0f, 1f) < _data._rebuildEqRate;
                                string tt = Game_ItemEquip.genNewEquip(lootPrefab.gameObject.name, _data._rBossItemCfg._dropItemLv + addlv, _data._rBossItemCfg._dropItemQuality, (lootPrefab as Game_ItemEquip).rSubType, _data._rBossItemCfg._dropItemPowerCfg, null, true, 0, isRebuild);
                                rwInst.addBossTreasure(tt, 15);
                            }
                            else if (lootPrefab.rType == eItemType.rune)
                            {
                                string tt = Game_ItemRune.genNewRune(lootPrefab.gameObject.name, 1);
                                rwInst.addBossTreasure(tt, 15);
                            }
                            else
                            {
                                rwInst.addBossTreasure(lootPrefab.gameObject.name, 15);
                            }
                        }
                    }

                    // Each award config counts once toward the generic dungeon task. It then
                    // counts once more toward a type-specific task for the five types below; any
                    // other type counts only toward the generic one.
                    if (cfg != null)
                    {
                        Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.dungeon, 0, -1, 1);
                    }

                    switch (cfg._type)
                    {
                        case eItemType.equip:
                            {
                                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.dungeonEquip, 0, -1, 1);
                                break;
                            }
                        case eItemType.rune:
                            {
                                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.dungeonRune, 0, -1, 1);
                                break;
                            }
                        case eItemType.enchant:
                            {
                                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.dungeonEnchant, 0, -1, 1);
                                break;
                            }
                        case eItemType.medicine:
                            {
                                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.dungeonMedicine, 0, -1, 1);
                                break;
                            }
                        case eItemType.smelt:
                            {
                                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.dungeonSmelt, 0, -1, 1);
                                break;
                            }
                    }
                }
            }
            

            //ExtraDrop
            Data_Loot_ExGroup exGp = Vals.Inst._lootEx.getLootGroup(_data._bossLootEx);
            // The extra drops come from the _bossLootEx group and are skipped when that group is
            // not found.
            if(exGp != null)
            {
                // Each entry of the group is rolled independently. An entry is skipped when the
                // random draw is above its rate, so a single call can give several extra drops or
                // none.
                Action<Action<Game_SaveLoad.eEndlessMultipleAwardType,string>> makeLoot = (onFunc) => {
                    foreach (Data_Loot_Ex kv in exGp._loots)
                    {
                        if (Ex.rand(0f, 1f) > kv.GetRate()) continue;
                        string loot = string.Empty;
                        {
                            // Shard drops choose only among dungeons that
                            // Vals.Inst.isDungeonUnlocked accepts.
                            if(kv._type == LootExType.DungeonShard)
                            {
                                RandStrPack packs = new RandStrPack();
                                List<RandValStr> lstPack = new List<RandValStr>();
                                for (int i = 0; i < kv._dropList._valList.Length; i++)
                                {
                                    if (Vals.Inst.isDungeonUnlocked(kv._dropList._valList[i]._val))
                                    {
                                        lstPack.Add(kv._dropList._valList[i]);
                                    }
                                }
                                packs._valList = lstPack.ToArray();
                                loot = packs.randChoose();
                            }
                            else
                            {
                                loot = kv._dropList.randChoose();
                            }
                        }
                        // Loot that Ex.isNull rejects is skipped before any type handling.
                        if (Ex.isNull(loot)) continue;

                        Game_SaveLoad.eEndlessMultipleAwardType eType = Game_SaveLoad.eEndlessMultipleAwardType.item;
                        switch (kv._type)
                        {
                            case LootExType.DungeonShard:
                                // A shard becomes "dungeonShard_" plus a shard id. dropBossTreasue
                                // strips that prefix again to grant a dungeon shard instead of an
                                // item.
                                if (!Vals.Inst.isDungeonUnlocked(loot)) continue;
                                loot = "dungeonShard_" + Vals.Inst.randDungeonShard(loot)._id;
                                eType = Game_SaveLoad.eEndlessMultipleAwardType.dungeonShard;
                                break;
                            case LootExType.Rune:
                                {
                                    // A rune entry is dropped unless its prefab exists and is a
                                    // rune. Other types pass through unchanged as item awards.
                                    Game_Item item = Game_Item.getPfb(loot);
                                    if (item == null || item.rType != eItemType.rune) continue;
                                    loot = Game_ItemRune.genNewRune(loot, 1);
                                }
                                break;
                        }
                        onFunc(eType,loot);
                    }
                };
                // Extra drops use cap 15. Because the boss path uses cap 10, a buffer already
                // holding 10 boss items can still take up to 5 extra drops.
                makeLoot((type, str) =>
                {
                    rwInst.addBossTreasure(str, 15);
                });
                // Repeats the extra-drop roll once per endless multiple, keeping the award type so
                // that shards stay shards.
                if ((int)Game_SaveLoad.rwEndlessMultipleNum > 0 && Check.isInEndlessLevel)
                {
                    for (int i = 0; i < (int)Game_SaveLoad.rwEndlessMultipleNum; i++)
                    {
                        makeLoot((type, str) =>
                        {
                            Game_SaveLoad.AddEndlessMultipleAward(type, str);
                        });
                    }
                }
            }
        }

        public void addBossTreasure(string itemStr, int maxCount = 10) 
        {
            // The cap is checked per call against the current count, so later adds with a larger
            // cap can still append after earlier adds with a smaller one stop.
            if (_bossTreasureBuf.Count >= maxCount) return;
            _bossTreasureBuf.Add(itemStr);
        }

        //drop boss treasure
        public virtual void dropBossTreasue(Vector3 pos)
        {
            // With an empty buffer, nothing is shown, granted or saved.
            if (_bossTreasureBuf.Count < 1)
                return;

            Glb.glbInst(Vals.Inst._ui_refs._uiBossTreasure.loaded).GetComponent<Ui_BossTreasure>().init(_bossTreasureBuf, pos);

            // Every entry adds a count of 1. Entries prefixed "dungeonShard_" go to the shard
            // store with the prefix removed, and all other entries go to the item store.
            foreach (string it in _bossTreasureBuf) 
            {
                if (it.StartsWith("dungeonShard_"))
                {
                    Game_SaveLoad.addDungeonShard(it.Replace("dungeonShard_", ""), 1, false);
                }
                else 
                {
                    Game_SaveLoad.addItem(it, 1, true, false);
                }
            }
            // Saves immediately only in dungeon levels with auto-save allowed. The "LevelDrop"
            // patch is completed in every case.
            if(Check.isDungeonLevel && SaveLoad._allowAutoSave) Game_SaveLoad.save();
            Game_Patchs.complete("LevelDrop");
        }

        //after drop boss treasure
        public void clearBossTreasure()
        {
            // Unity's string overload of StartCoroutine finds the coroutine by name, so renaming
            // DoClearBossTreasure without changing this string stops it from starting.
            StartCoroutine("DoClearBossTreasure");
        }

        /// <summary>
        /// Subscribers run in invocation order, one at a time. If a subscriber calls back
        /// synchronously, wait is already false and no frame is spent. If it never calls back, the
        /// coroutine waits forever and the buffer is never set to null.
        /// </summary>
        IEnumerator DoClearBossTreasure() 
        {
            if (_bossTreasureBuf != null && onAfterDropBossTreauseEvent != null)
            {
                Delegate[] funcs = onAfterDropBossTreauseEvent.GetInvocationList();
                for (int i = 0; i < funcs.Length; ++i)
                {
                    Action<Action> func = funcs[i] as Action<Action>;
                    bool wait = true;
                    func(() =>
                    {
                        wait = false;
                    });
                    while (wait) yield return null;
                }
            }
            // After all subscribers, or when there are none or the buffer is already null, one
            // more frame passes before the buffer is dropped.
            yield return null;
            _bossTreasureBuf = null;
        }
        /// <summary>
        /// The default lets the level stop. Subclasses can override both this hook and onBossEnter,
        /// which does nothing by default.
        /// </summary>
        public virtual bool onLevelStop() { return true; }
        protected virtual void onBossEnter() { }

        
        /// <summary>
        /// Waits while both _coAction and the monster are non-null. Unity's overloaded equality
        /// makes a destroyed monster compare equal to null, which ends the wait. It then re-enables
        /// the event state, hides the event UI and destroys every drop icon.
        /// </summary>
        IEnumerator coCheckChristmasEnd(Game_Role xuerenMon, IEnumerator _coAction) 
        {
            while (_coAction != null && xuerenMon != null) yield return null;
            if (Glb<Ui_Battle>.hasInst)
            {
                var ui_state = Glb<Ui_Battle_evtState>.Inst;
                if (ui_state != null)
                {
                    string key = "event_damageActivities";
                    ui_state.SetEventStatus(key, true);
                    ui_state.refreshState();
                }
                Glb<Ui_Battle>.Inst.rEvtBtnTimeGo.SetActive(false);
                Glb<Ui_Battle>.Inst.rUiDamage.SetActive(false);
            }
            if (dropList != null)
            {
                for (int i = 0; i < dropList.Count; ++i)
                {
                    if (dropList[i])
                    {
                        Ex_GameObject.safeDestory(dropList[i].gameObject);
                    }
                }
                dropList.Clear();
            }
        }

        IEnumerator coChristmasEvent(Game_TileMap map, Game_Role xuerenMon) 
        {
            // Detaches the activity's room-loaded and before-load handlers, then clears the
            // activity flags one frame later.
            Game_TileMap.onCreateCallback -= Vals_GameActivity.Inst.rDamageActivitiesCfg.OnRoomLoadEndActiviyEvent;
            onBeforeLoadLevelEvent -= Vals_GameActivity.Inst.rDamageActivitiesCfg.OnBeforeLoadLevelInActivityEvent;
            yield return null;
            Vals_GameActivity.Inst.rDamageActivitiesCfg._isExecuteActiviyEvent = false;
            Vals_GameActivity.Inst.rDamageActivitiesCfg.rwIsGenChristmasMon = false;
            // Picks a random ground grid, re-rolling while it holds a non-role object, and then
            // while its misc object is tagged map_block.
            Game_TileMap_Grid grid = map.randGetGroundGrid();
            while (grid.rwObj != null && !(grid.rwObj is Game_Role))
            {
                grid = map.randGetGroundGrid();
            }
            while (grid.rwMisc != null && grid.rwMisc.tag == eTag.map_block.ToString())
            {
                grid = map.randGetGroundGrid();
            }
            // The monster starts at level 1, hidden and immune to damage. It becomes hittable only
            // after the player accepts the challenge.
            xuerenMon.setLv(1, 0, 0f, 0f);
            xuerenMon.rwStealth = true;
            xuerenMon.rwIgnoreDamage = true;
            // While the map is still moving, the monster is placed 1000 units above the terrain
            // point.
            xuerenMon.rTrans.position = Game_ExFunc.fitOnTerrain(grid.rCenterPos) + (map.rIsMoveEnd ? Vector3.zero : new Vector3(0, 1000, 0));
            Game_ExFunc.instFxMonEnter(xuerenMon.rTrans.position);
            rGogogoPos = xuerenMon.rTrans.position;
            xuerenMon.changeAni("");
            yield return null;
            Ui_Battle ui_bt = Glb<Ui_Battle>.Inst;
            GameObject uiDamage = ui_bt.rUiDamage;
            Text textDamage = ui_bt.rTextDamage;
            Text textDamageDesc = ui_bt.rTextDamageDesc;
            Ex.textSet(textDamageDesc, "");
            textDamageDesc.transform.localScale = Vector3.one;
            GameObject uiTimeGo = ui_bt.rEvtBtnTimeGo;
            Ex.textSetLocal(uiTimeGo.transform.Find("btn").uiText("Text"), "ui_skip");
            Text uiTimeText = ui_bt.rEvtBtnTimeText;
            uiTimeText.color = uiTimeText.GetComponent<TweenColor_uGui>().rFrom;
            uiTimeText.GetComponent<TweenColor_uGui>().enabled = false;
            // score is the true damage total, curShowScore is the animated value on screen, and
            // offScore is the gap between them at the latest hit.
            long score = 0, curShowScore = score, offScore = score;
            // timeSpeed is the 0.5 s catch-up window for the displayed score, and timeLeft is the
            // 20 s event length.
            float timeSpeed = .5f, textTime = timeSpeed, curTime = 0;
            float timeLeft = 20;
            Game_ActivityDamage level = Vals_GameActivity.Inst.rDamageActivitiesCfg;
            // Shared teardown used by the skip button and by declining the prompt. It stops this
            // coroutine, restores the event state, hides the UI, destroys the drop icons and
            // deletes the monster once its "si" animation completes.
            Action onClose=()=> {
                if (_coChristmasEvent != null)
                {
                    StopCoroutine(_coChristmasEvent);
                }
                _coChristmasEvent = null;
                var ui_state = Glb<Ui_Battle_evtState>.Inst;
                if (ui_state != null)
                {
                    string key = "event_damageActivities";
                    ui_state.SetEventStatus(key, true);
                    ui_state.refreshState();
                }
                uiTimeGo.gameObject.SetActive(false);
                uiDamage.gameObject.SetActive(false);
                ui_bt.SetEvtBtnTimeCallBack = null;
                if (dropList != null)
                {
                    for (int i = 0; i < dropList.Count; ++i)
                    {
                        if (dropList[i])
                        {
                            Ex_GameObject.safeDestory(dropList[i].gameObject);
                        }
                    }
                    dropList.Clear();
                }
                xuerenMon.rAni.state.SetAnimation(0, "si", false).Complete += (t) =>{ xuerenMon.del(); };
            };
            ui_bt.SetEvtBtnTimeCallBack = () => onClose();
            // Only damage from casters on the team_0 layer that hit this monster adds to the
            // score. For example, with 100 displayed, a hit bringing score to 400 sets offScore to
            // 300 and restarts the catch-up window.
            Game_Event._onHitCallBack += (caster, target, oriDamage) => {
                if (caster == null || target == null) return;
                if (caster.gameObject.layer == Ex.toInt(eLayer.team_0) && target == xuerenMon)
                {
                    score += (long)oriDamage;
                    textTime = timeSpeed;
                    offScore = score - curShowScore;
                    curTime = 0;
                }
            };
            Ex.textSet(textDamage, score.ToString());
            Ex.textSet(uiTimeText, ((int)timeLeft).ToString() + Ex.local("ui_second"));
            // Waits until the player stands on a grid of this map before showing the prompt.
            while ((map.getGridByWordPos(rwInst.rPlayer.transform.position)) == null)
            {
                yield return null;
            }
            string oldState = Glb<Game_CamMgr>.Inst.rCurStateTag;
            Transform look = xuerenMon.transform.Find("pos");
            Glb<Game_CamMgr>.Inst.SetLookTrans(xuerenMon.transform, look);
            Glb<Game_CamMgr>.Inst.changeCamState("normal");
            Glb<Game_CamMgr>.Inst.LockState(xuerenMon.transform);
            // Time is almost frozen while the prompt box is open. Declining restores the camera
            // and time and closes the event, and accepting only sends an analytics event.
            Game_ExFunc.timeScaleSet(0.000001f);
            var uiBox = Glb.glbInst(Vals_GameActivity.Inst.rDamageActivitiesCfg._uiChristmasBox.loaded).GetComponent<Ui_ChristmasBox>();
            bool isOver = false;
            uiBox.Init("Ui_ChristmasBox_msg", (isChallenge) =>
            {
                if (!isChallenge)
                {
                    isOver = true;
                    Glb<Game_CamMgr>.Inst.UnLockState();
                    Glb<Game_CamMgr>.Inst.SetLookTrans(ui_bt.transform, rPlayer.transform);
                    Glb<Game_CamMgr>.Inst.changeCamState(oldState, 0.1f);
                    Game_ExFunc.timeScaleSet(1f);
                    onClose();
                }
                else
                {
                    Game_ExFunc.sendGa("gameActivity", "DamageActivities", "enter");
                }
            });
            // Unity null checks treat the destroyed box as null, so this loop ends once the box
            // closes.
            while (uiBox)
            {
                yield return null;
            }
            Glb<Game_CamMgr>.Inst.UnLockState();
            Glb<Game_CamMgr>.Inst.SetLookTrans(ui_bt.transform, rPlayer.transform);
            Glb<Game_CamMgr>.Inst.changeCamState(oldState);
            Game_ExFunc.timeScaleSet(1f);
            // isOver is set only by declining. In that case onClose has already run, so the
            // coroutine ends here.
            if (isOver)
            {
                yield break;
            }
            uiTimeGo.gameObject.SetActive(true);
            uiDamage.gameObject.SetActive(true);
            xuerenMon.rwStealth = false;
            xuerenMon.rwIgnoreDamage = false;
            int curDamageIndex = -1;
            DamageActivitiesDataCfg curDamageCfg = null;
            // Frames where the monster is gone or time is paused (timeScale at or below 0.001) are
            // skipped entirely, so the countdown does not advance during them.
            while (timeLeft > 0)
            {
                yield return null;
                if (xuerenMon == null || Time.timeScale <= .001f)
                {
                    continue;
                }
                uiTimeGo.gameObject.SetActive(true);
                uiDamage.gameObject.SetActive(true);
                if (curTime < timeSpeed)
                {
                    // Within the window, the display grows by (dt / 0.5) × offScore each frame and
                    // then snaps to score. For example, with offScore 300 and a 0.1 s frame, it
                    // grows by 60.
                    curShowScore += (long)((Glb.rGameDTime / timeSpeed) * offScore);
                    curTime += Glb.rGameDTime;
                }
                else
                {
                    curShowScore = score;
                }
                string str = Vals_GameActivity.Inst.rDamageActivitiesCfg.GetScoreStr(curShowScore);
                bool hasNewDamage = false;
                // Scanning starts after the last reached tier, so each tier pays out once. If the
                // display passes several thresholds in one frame, for example 0 to 6000 over tiers
                // at 1000 and 5000, every passed tier drops its items and the last one's text is
                // shown.
                for (int i = curDamageIndex + 1; i < Vals_GameActivity.Inst.rDamageActivitiesCfg._damageCfg.Length; ++i)
                {
                    if (curShowScore >= Vals_GameActivity.Inst.rDamageActivitiesCfg._damageCfg[i]._damageCondition)
                    {
                        hasNewDamage = true;
                        curDamageIndex = i;
                        curDamageCfg = Vals_GameActivity.Inst.rDamageActivitiesCfg._damageCfg[i];
                        for (int j = 0; j < curDamageCfg._awardCfg.Length; ++j)
                        {
                            if (!Ex.isNull(curDamageCfg._awardCfg[j]._item))
                            {
                                Game_Item it = Game_Item.getPfb(curDamageCfg._awardCfg[j]._item);
                                if (it == null)
                                    continue;
                                // Each award drops _count icons at the monster. They are kept in
                                // dropList so that teardown or the settlement screen can use them.
                                for (int m = 0; m < curDamageCfg._awardCfg[j]._count; ++m)
                                {
                                    Game_DropIcon icon = Game_Event.dropItemIcon(it, xuerenMon.transform.position, eItemQuality.normal);
                                    dropList.Add(icon);
                                }
                            }
                        }
                    }
                }
                if (hasNewDamage)
                {
                    // Stops any running scale tween and restarts the pop from 1.7 back to 1, so
                    // repeated tiers don't stack animations.
                    Ex.textSetLocal(textDamageDesc, curDamageCfg._languageID);
                    textDamageDesc.transform.DOKill();
                    textDamageDesc.transform.localScale = new Vector3(1.7f, 1.7f, 1);
                    textDamageDesc.transform.DOScale(Vector3.one, .5f).SetEase(Ease.OutBounce);
                    Ex.fmod_eventPlay("" ,"UI/event_snowman_judge");
                    Ex.delayCallAbsLite(0.2f, () => { GameObject.Instantiate(Vals_GameActivity.Inst.rDamageActivitiesCfg._fxChristmas_S.loaded, textDamageDesc.transform); });
                    GameObject.Instantiate(Vals_GameActivity.Inst.rDamageActivitiesCfg._fxChristmas_win.loaded, xuerenMon.transform);
                }
                Ex.textSet(textDamage, str);
                timeLeft -= Glb.rGameDTime;
                // In the last 5 seconds, the timer's color tween is switched on once.
                if (timeLeft < 5 && uiTimeText.GetComponent<TweenColor_uGui>().enabled == false)
                {
                    uiTimeText.GetComponent<TweenColor_uGui>().enabled = true;
                }
                // The time is shown rounded up, so a timeLeft of 4.3 reads as 5.
                Ex.textSet(uiTimeText, ((int)(timeLeft + 1)).ToString() + Ex.local("ui_second"));
            }
            Ex.textSet(uiTimeText, 0.ToString() + Ex.local("ui_second"));
            xuerenMon.rwStealth = false;
            xuerenMon.rwIgnoreDamage = false;
            bool isQuit = false;
            // When time runs out, the monster plays "si" and is deleted once the animation
            // completes. After that comes a 0.5 s wait in scaled time.
            xuerenMon.rAni.state.SetAnimation(0, "si", false).Complete += (t) => { isQuit = true; xuerenMon.del(); };
            while (!isQuit) yield return null;
            yield return new WaitForSeconds(0.5f);
            // The settlement screen receives the true score and the dropped icons. Its close
            // callback restores the event state and hides the event UI.
            Glb.glbInst(Vals_GameActivity.Inst.rDamageActivitiesCfg._damageActivitiesSettlement.loaded).GetComponent<Ui_DamageActivitiesSettlement>().Init(score, dropList, () => {
                var ui_state = Glb<Ui_Battle_evtState>.Inst;
                if (ui_state != null)
                {
                    string key = "event_damageActivities";
                    ui_state.SetEventStatus(key, true);
                    ui_state.refreshState();
                }
                uiDamage.gameObject.SetActive(false);
                uiTimeGo.gameObject.SetActive(false);
                _coChristmasEvent = null;
                ui_bt.SetEvtBtnTimeCallBack = null;
            });
            
            
        }
    }
}
