/*
 * Rolls and grants the rewards of the opened boxes for a floor, then reveals them one card at a
 * time in a scrolling list. Show destroys the old cards, resolves the floor's loot table ids,
 * caches level data and starts DoShow. DoShow builds rewards through CreateRewards, then clears
 * the box counts and saves before the animated reveal. CreateRewards first runs
 * AddEndlessMultiple, which records extra rolls in the endless multiple award store; it then rolls
 * each box kind's weighted pool, writes each pick straight into the save and merges currency and
 * ore picks into one card per type. Card clicks are ignored until the reveal ends; after that they
 * open a rune/material panel or an equipment detail view.
 */
using CommonCode;
using DG.Tweening;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using Season;
using Season6;
using UnityEngine;
using UnityEngine.UI;

namespace SBox
{
    public class SBoxRewardListShow : MonoBehaviour
    {
        /// <summary>
        /// Cards created by the last reveal; Show destroys and clears them so repeated opens don't
        /// stack cards.
        /// </summary>
        List<SBoxRewardCanvasItem> _nowItems = new List<SBoxRewardCanvasItem>();
        /// <summary>
        /// Set by Show and invoked by Hide after the panel is deactivated.
        /// </summary>
        private Action _onClose;
        public GameObject okBtt;
        public RectTransform contentRt;
        public SBoxRewardCanvasItem itemPre;
        [SerializeField]
        JalmeDex.Ui_Desc_ItemEquip _equipDesc;

        public Image equipShowIcon;
        public Material superMat;

        public SBoxRewardRuneOrMatDesPanel runeOrMatDesPanel;
        private void Start()
        {
            // The template card stays hidden; DoShow clones it under the same parent for each
            // reward.
            itemPre.gameObject.SetActive(false);
            runeOrMatDesPanel.gameObject.SetActive(false);
            _equipDesc.gameObject.SetActive(false);
        }
        /// <summary>
        /// Floor and loot table ids are cached by Show and read later by CreateRewards and the Rand
        /// helpers, so Show must run before the reveal starts.
        /// </summary>
        int _floor;
        /// <summary>
        /// Probability that a random rune, equipment or material roll becomes super; Show takes it
        /// from config using the total number of boxes held.
        /// </summary>
        float _fineRate;
        string _mainLoot;
        string _runeLowLoot;
        string _runeHighLoot;
        string _matLowLoot;
        string _matHighLoot;
        /// <summary>
        /// Must run while the box counts are still set, because it reads their total for the fine
        /// rate and DoShow later rolls from the same counts.
        /// </summary>
        public void Show(int floor, Action onClose)
        {
            this.gameObject.SetActive(true);
            _onClose = onClose;
            okBtt.SetActive(false);
            _floor = floor;
            int boxCount = SBoxData.Data.GetBoxTotalCount();
            _fineRate = SingletonConfig<SBoxConfig>.instance.data.GetRewardFineRate(boxCount);
            //清空上次的数据
            {
                // Cards whose objects were already destroyed compare as null in Unity and are
                // skipped.
                foreach (var item in _nowItems)
                {
                    if (item != null)
                        GameObject.Destroy(item.gameObject);
                }
                _nowItems.Clear();
            }

            // Each id is the loot table of that type with the highest unlock level the floor has
            // reached; see GetDropLootName.
            _mainLoot = GetDropLootName(LootType.Main, floor);
            _runeLowLoot = GetDropLootName(LootType.chest_rune_low, floor);
            _runeHighLoot = GetDropLootName(LootType.chest_rune_high, floor);
            _matLowLoot = GetDropLootName(LootType.chest_mat_low, floor);
            _matHighLoot = GetDropLootName(LootType.chest_mat_high, floor);
            // Level data is indexed from zero and capped at floor 500, so floor 750 reads the same
            // entry as floor 500 (index 499).
            int floorIndex = _floor;
            if (floorIndex > 500)
            {
                floorIndex = 500;
            }
            _levelData = Vals.Inst.getLevelByIndex(floorIndex - 1);
            // The reveal runs as a coroutine on this component, which needs the object active; the
            // first line of Show ensures that.
            StartCoroutine(DoShow());
        }

        /// <summary>
        /// Level entry for the capped floor; it supplies the drop level, quality and power config
        /// used by RandEquip.
        /// </summary>
        Data_Level _levelData;


        /// <summary>
        /// True while DoShow is revealing cards; OnItemClick ignores clicks until it turns false.
        /// </summary>
        bool _showing = false;
        IEnumerator DoShow()
        {
            _showing = true;

            // Rewards are granted here, before the counts are cleared, so the save that follows
            // already holds them.
            List<SBoxRewardShowSetting> allRewards = CreateRewards();

            // Clearing the opened boxes and saving right after granting keeps the same boxes from
            // being rolled a second time.
            SBoxData.Data.Clear();
            Game_SaveLoad.save();//存储数据
            //调整container位置
            Vector2 size = contentRt.sizeDelta;
            // Content starts at 1080 units high and grows 330 per row past the first when there
            // are more than two rows of five. For example, 12 rewards give 3 rows and a height of
            // 1080 + 2 × 330 = 1740.
            size.y = 1080;
            int rowCount = Mathf.CeilToInt(allRewards.Count / 5.0f);
            if (rowCount > 2)
            {
                size.y += (rowCount - 1) * 330;
            }
            contentRt.sizeDelta = size;
            contentRt.anchoredPosition = new Vector2(0, 0);
            // Waits one frame so the resized content is laid out before cards are added.
            yield return null;

            for (int i = 0; i < allRewards.Count; i++)
            {
                SBoxRewardShowSetting setting = allRewards[i];
                // 使用Instantiate复制实例化
                var instance = GameObject.Instantiate<SBoxRewardCanvasItem>(itemPre, itemPre.transform.parent);
                // The clone must be activated because the template it copies is kept inactive.
                instance.gameObject.SetActive(true);
                _nowItems.Add(instance);
                // Each card's show animation must report completion before the next card is
                // created, so cards appear strictly in sequence.
                bool wait = true;
                instance.onClick = OnItemClick;
                instance.Show(setting, i, () =>
                {
                    wait = false;
                });
                while (wait)
                {
                    yield return null;
                }
                // From the eleventh card on, each new row scrolls the content up one row; at i =
                // 15 the target is (15 / 5 − 1) × 330 = 660.
                if (i >= 10 && i % 5 == 0)
                {
                    int y = (i / 5 - 1) * 330;
                    contentRt.DOAnchorPos(new Vector2(0, y), 0.3f);
                }
            }
            // The OK button appears only after every card has finished its show.
            okBtt.SetActive(true);
            _showing = false;
        }
        /// <summary>
        /// Rolls rewards for each of the three box kinds whose count is above zero, grants them
        /// into the save and returns the display settings. The config pool is copied per box kind,
        /// so removals never touch the config list. The number of picks is the sum of one roll in
        /// the count range per box; for example, 2 boxes with range (1, 3) give between 2 and 6
        /// picks.
        /// </summary>
        List<SBoxRewardShowSetting> CreateRewards()
        {
            // Endless bonus rolls happen first and go to a separate award store rather than into
            // the returned list.
            AddEndlessMultiple();
            List<SBoxRewardShowSetting> answer = new List<SBoxRewardShowSetting>();
            SBoxFloorConfigData floorData = SingletonConfig<SBoxConfig>.instance.data.GetFloor(_floor);

            List<SBoxRewardDomain> pool = new List<SBoxRewardDomain>();

            for (int boxIndex = 0; boxIndex < 3; boxIndex++)
            {
                DInt boxCount = SBoxData.Data.boxCounts[boxIndex];
                if (boxCount > 0)
                {
                    // Reports the box count to the task system once per box kind that has boxes.
                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.sBox, 0, -1, boxCount);
                    List<SBoxRewardDomain> poolRef = floorData.GetBoxRewardPool(boxIndex);
                    pool.Clear();
                    pool.AddRange(poolRef);
                    float totalWeight = 0;
                    foreach (var reward in pool)
                    {
                        totalWeight += reward.weight;
                    }
                    int itemCount = 0;
                    Vector2Int itemCountRange = floorData.GetBoxRewardCount(boxIndex);
                    for (int i = 0; i < boxCount; i++)
                    {
                        // Integer Random.Range excludes its max, so the +1 makes the configured
                        // range inclusive.
                        int num = UnityEngine.Random.Range(itemCountRange.x, itemCountRange.y + 1);
                        itemCount += num;
                    }
                    for (int j = 0; j < itemCount; j++)
                    {
                        // A pick can come back null once the pool is emptied; such picks are
                        // skipped.
                        SBoxRewardDomain reward = SelectOneReward(totalWeight, pool);
                        if (reward != null)
                        {
                            // Fixed rewards are drawn without replacement: they leave the pool and
                            // their weight is subtracted. The three random types stay in the pool
                            // and can be drawn again.
                            if (reward.type != SBoxRewardType.RandEquip && reward.type != SBoxRewardType.RandMat && reward.type != SBoxRewardType.RandRune)
                            {
                                pool.Remove(reward);
                                totalWeight -= reward.weight;
                            }
                            //根据类型确定数量
                            //添加到数据里
                            bool isSuper = false;
                            bool addSucc = true;
                            //这里需要添加到存档本体，这里的存档是自动保存的，在战斗结束前都不会写入硬盘
                            string extraStr = null;
                            Game_Item linkItem = null;
                            // Only the currency and ore cases keep this true, so they merge into
                            // one card per type and sum their counts.
                            bool doSetLinkItem = true;
                            switch (reward.type)
                            {
                                case SBoxRewardType.RandRune:
                                    doSetLinkItem = false;
                                    // Each random roll becomes super independently with
                                    // probability _fineRate, which switches to the high loot table
                                    // or the blessed boss config.
                                    if (UnityEngine.Random.Range(0f, 1f) < _fineRate)
                                    {
                                        isSuper = true;
                                    }
                                    extraStr = RandRune(isSuper, out linkItem);
                                    //读取数据
                                    if (extraStr == null)
                                    {
                                        addSucc = false;
                                    }
                                    else
                                    {
                                        // The rune is granted at level 1 from the prefab name
                                        // RandRune returns.
                                        Game_SaveLoad.addItem(Game_ItemRune.genNewRune(extraStr, 1), 1);
                                    }
                                    break;
                                case SBoxRewardType.RandEquip:
                                    doSetLinkItem = false;
                                    if (UnityEngine.Random.Range(0f, 1f) < _fineRate)
                                    {
                                        isSuper = true;
                                    }
                                    extraStr = RandEquip(isSuper, out linkItem);
                                    if (extraStr == null)
                                    {
                                        addSucc = false;
                                    }
                                    else
                                    {
                                        Game_SaveLoad.addItem(extraStr, 1);
                                    }
                                    break;
                                case SBoxRewardType.RandMat:
                                    doSetLinkItem = false;
                                    if (UnityEngine.Random.Range(0f, 1f) < _fineRate)
                                    {
                                        isSuper = true;
                                    }
                                    extraStr = RandMat(isSuper, out linkItem);
                                    if (extraStr == null)
                                    {
                                        addSucc = false;
                                    }
                                    else
                                    {
                                        // Materials the season table knows go to season storage;
                                        // all others go to the regular save.
                                        if (Vals_Season.Inst.getS1ItemData(extraStr) == null)
                                        {
                                            Game_SaveLoad.addItem(extraStr, 1);
                                        }
                                        else
                                        {
                                            SeasonDataOp.addItem(extraStr, 1);
                                        }
                                    }
                                    break;
                                case SBoxRewardType.Gold:
                                    Game_SaveLoad.rwGold += reward.count;
                                    break;
                                case SBoxRewardType.Gem:
                                    Game_SaveLoad.rwGem += reward.count;
                                    break;
                                case SBoxRewardType.Coin:
                                    Game_SaveLoad.rwCoin += reward.count;
                                    break;
                                case SBoxRewardType.Ore1:
                                    S6Dao.AddOre(S6OreType.Ore1, reward.count);
                                    break;
                                case SBoxRewardType.Ore2:
                                    S6Dao.AddOre(S6OreType.Ore2, reward.count);
                                    break;
                                case SBoxRewardType.Ore3:
                                    S6Dao.AddOre(S6OreType.Ore3, reward.count);
                                    break;
                                case SBoxRewardType.Ore4:
                                    S6Dao.AddOre(S6OreType.Ore4, reward.count);
                                    break;
                                // Fixed item rewards use the referenced prefab: equipment is
                                // generated at the reward's level and quality, runes at its level,
                                // and other items are added by prefab name with the reward's
                                // count. A prefab that isn't loaded drops the pick.
                                default:
                                    doSetLinkItem = false;
                                    GameObject objRef = reward.itemRef.loaded;
                                    if (objRef != null)
                                    {
                                        Game_Item item = objRef.GetComponent<Game_Item>();
                                        linkItem = item;
                                        if (item.rType == eItemType.equip)
                                        {
                                            extraStr = Game_ItemEquip.genNewEquip(item.name, reward.lv, reward.quality, (item as Game_ItemEquip).rSubType, null, null, true, 0, false, true, GenEquipType.ModPack);
                                            Game_SaveLoad.addItem(extraStr, 1);
                                        }
                                        else if (item.rType == eItemType.rune)
                                        {
                                            Game_SaveLoad.addItem(Game_ItemRune.genNewRune(item.name, reward.lv), 1);
                                        }
                                        else
                                        {
                                            Game_SaveLoad.addItem(objRef.name, reward.count);
                                        }
                                    }
                                    else
                                    {
                                        addSucc = false;
                                    }
                                    break;
                            }
                            // Only granted picks reach the display list.
                            if (addSucc)
                            {
                                SBoxRewardShowSetting setting = null;
                                if (doSetLinkItem)
                                {
                                    // Looks through earlier cards for one with the same reward
                                    // type to merge into.
                                    foreach (var element in answer)
                                    {
                                        if (element.reward.type == reward.type)
                                        {
                                            setting = element;
                                            break;
                                        }
                                    }
                                }
                                if (setting == null)
                                {
                                    setting = new SBoxRewardShowSetting();
                                    answer.Add(setting);
                                }
                                // On a merge the card takes the latest pick's fields while
                                // totalCount keeps adding up. For example, three Gold picks of 100
                                // show one card with 300.
                                setting.reward = reward;
                                setting.extraStr = extraStr;
                                setting.isSuper = isSuper;
                                setting.item = linkItem;
                                setting.totalCount += reward.count;
                            }
                        }
                    }
                }
            }
            return answer;
        }

        /// <summary>
        /// Runs only while the endless multiplier count is positive inside an endless level,
        /// repeating the roll that many times. Each repetition draws one pick per box rather than
        /// per rolled item count. Each pick is recorded through AddEndlessMultipleAward instead of
        /// being granted or shown. Equipment here is generated with GenEquipType.Normal.
        /// </summary>
        public void AddEndlessMultiple()
        {
            if (Game_SaveLoad.rwEndlessMultipleNum > 0 && Check.isInEndlessLevel)
            {
                for (int i = 0; i < Game_SaveLoad.rwEndlessMultipleNum; i++)
                {
                    SBoxFloorConfigData floorData = SingletonConfig<SBoxConfig>.instance.data.GetFloor(_floor);

                    List<SBoxRewardDomain> pool = new List<SBoxRewardDomain>();

                    for (int boxIndex = 0; boxIndex < 3; boxIndex++)
                    {
                        DInt boxCount = SBoxData.Data.boxCounts[boxIndex];
                        if (boxCount > 0)
                        {
                            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.sBox, 0, -1, boxCount);
                            List<SBoxRewardDomain> poolRef = floorData.GetBoxRewardPool(boxIndex);
                            pool.Clear();
                            pool.AddRange(poolRef);
                            float totalWeight = 0;
                            foreach (var reward in pool)
                            {
                                totalWeight += reward.weight;
                            }

                            for (int j = 0; j < boxCount; j++)
                            {
                                SBoxRewardDomain reward = SelectOneReward(totalWeight, pool);
                                if (reward != null)
                                {
                                    if (reward.type != SBoxRewardType.RandEquip && reward.type != SBoxRewardType.RandMat && reward.type != SBoxRewardType.RandRune)
                                    {
                                        pool.Remove(reward);
                                        totalWeight -= reward.weight;
                                    }
                                    //根据类型确定数量
                                    //添加到数据里
                                    bool isSuper = false;
                                    //这里需要添加到存档本体，这里的存档是自动保存的，在战斗结束前都不会写入硬盘
                                    string extraStr = null;
                                    Game_Item linkItem = null;
                                    switch (reward.type)
                                    {
                                        case SBoxRewardType.RandRune:
                                            if (UnityEngine.Random.Range(0f, 1f) < _fineRate)
                                            {
                                                isSuper = true;
                                            }
                                            extraStr = RandRune(isSuper, out linkItem);
                                            //读取数据
                                            if (extraStr == null)
                                            {
                                                // A random pick that yields nothing moves straight
                                                // to the next pick.
                                                continue;
                                            }
                                            else
                                            {
                                                string data = Game_ItemRune.genNewRune(extraStr, 1);
                                                Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.item, data, 1);
                                            }
                                            break;
                                        case SBoxRewardType.RandEquip:
                                            if (UnityEngine.Random.Range(0f, 1f) < _fineRate)
                                            {
                                                isSuper = true;
                                            }
                                            extraStr = RandEquip(isSuper, out linkItem);
                                            if (extraStr == null)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.item, extraStr, 1);
                                            }
                                            break;
                                        case SBoxRewardType.RandMat:
                                            if (UnityEngine.Random.Range(0f, 1f) < _fineRate)
                                            {
                                                isSuper = true;
                                            }
                                            extraStr = RandMat(isSuper, out linkItem);
                                            if (extraStr == null)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                if (Vals_Season.Inst.getS1ItemData(extraStr) == null)
                                                {
                                                    Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.item, extraStr, 1);
                                                }
                                                else
                                                {
                                                    Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.s1Mat, extraStr, 1);
                                                }
                                            }
                                            break;
                                        case SBoxRewardType.Gold:
                                            // Currencies and ores are recorded under their enum
                                            // name as a string key, with the reward count.
                                            Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.currency, Game_SaveLoad.eEndlessMultipleCurrencyType.gold.ToString(), reward.count);
                                            break;
                                        case SBoxRewardType.Gem:
                                            Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.currency, Game_SaveLoad.eEndlessMultipleCurrencyType.gem.ToString(), reward.count);
                                            break;
                                        case SBoxRewardType.Coin:
                                            Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.currency, Game_SaveLoad.eEndlessMultipleCurrencyType.coin.ToString(), reward.count);
                                            break;
                                        case SBoxRewardType.Ore1:
                                            Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.s6Ore, S6OreType.Ore1.ToString(), reward.count);
                                            break;
                                        case SBoxRewardType.Ore2:
                                            Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.s6Ore, S6OreType.Ore2.ToString(), reward.count);
                                            break;
                                        case SBoxRewardType.Ore3:
                                            Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.s6Ore, S6OreType.Ore3.ToString(), reward.count);
                                            break;
                                        case SBoxRewardType.Ore4:
                                            Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.s6Ore, S6OreType.Ore4.ToString(), reward.count);
                                            break;
                                        default:
                                            GameObject objRef = reward.itemRef.loaded;
                                            if (objRef != null)
                                            {
                                                Game_Item item = objRef.GetComponent<Game_Item>();
                                                linkItem = item;
                                                if (item.rType == eItemType.equip)
                                                {
                                                    string data = Game_ItemEquip.genNewEquip(item.name, reward.lv, reward.quality, (item as Game_ItemEquip).rSubType, null, null, true, 0, false, true, GenEquipType.Normal);
                                                    extraStr = data;
                                                    Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.item, data, reward.count);
                                                }
                                                else if (item.rType == eItemType.rune)
                                                {
                                                    string data = Game_ItemRune.genNewRune(item.name, reward.lv);
                                                    Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.item, data, reward.count);
                                                }
                                                else
                                                {
                                                    Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.item, objRef.name, reward.count);
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Scans every loot entry of the given type and keeps the id with the highest unlock level
        /// not above the floor, falling back to loot_1 when none qualifies. For example, with
        /// unlock levels 1, 100 and 300 and floor 250, the entry unlocking at 100 wins; with equal
        /// unlock levels the first one stays.
        /// </summary>
        string GetDropLootName(LootType type, int floor)
        {
            string star = "loot_1";
            int level = -1;
            for (int i = 0; i < Vals.Inst._loot.Length; i++)
            {
                Data_Loot element = Vals.Inst._loot[i];
                if (type != element._type)
                {
                    continue;
                }
                if (element._unlockLevel <= level)
                {
                    continue;
                }
                if (element._unlockLevel <= floor)
                {
                    level = element._unlockLevel;
                    star = element._id;
                }
            }
            return star;
        }

        /// <summary>
        /// Draws from the main loot table and builds equipment data at the level's boss drop level
        /// plus the global addDropLv bonus. A super roll uses the blessed config's level, quality
        /// and power settings instead. It returns null when nothing loads or the drop isn't
        /// equipment; in the latter case linkItem is already set.
        /// </summary>
        string RandEquip(bool isSuper, out Game_Item linkItem)
        {
            linkItem = null;
            CommonCode.RefGameObject lootRef = Vals.Inst.randLoot($"{_mainLoot} 1", true);
            if (lootRef == null || lootRef.loaded == null)
            {
                return null;
            }
            GameObject obj = lootRef.loaded;
            Game_Item item = obj.GetComponent<Game_Item>();
            linkItem = item;
            if (item.rType != eItemType.equip)
            {
                return null;
            }
            int lootMainLv;
            Vector3[] cfg;
            if (isSuper)
            {
                lootMainLv = _levelData._rBossItemCfg_bless._dropItemLv + (int)Game_GlbRtData.rGlbRtData("addDropLv");
                cfg = _levelData._rBossItemCfg_bless._dropItemPowerCfg;
            }
            else
            {
                lootMainLv = _levelData._rBossItemCfg._dropItemLv + (int)Game_GlbRtData.rGlbRtData("addDropLv");
                cfg = _levelData._rBossItemCfg._dropItemPowerCfg;
            }
            string data = Game_ItemEquip.genNewEquip(obj.name, lootMainLv, isSuper ? _levelData._rBossItemCfg_bless._dropItemQuality : _levelData._rBossItemCfg._dropItemQuality, (item as Game_ItemEquip).rSubType, cfg, null, true, 0, false, true, GenEquipType.ModPack);
            return data;
        }
        /// <summary>
        /// Draws one entry from the high or low rune table and returns the prefab name, which
        /// CreateRewards turns into a level-1 rune; drops that are not runes return null.
        /// </summary>
        string RandRune(bool isSuper, out Game_Item linkItem)
        {
            linkItem = null;
            CommonCode.RefGameObject lootRef;
            if (isSuper)
            {
                lootRef = Vals.Inst.randLoot(_runeHighLoot, 1f, false);
            }
            else
            {
                lootRef = Vals.Inst.randLoot(_runeLowLoot, 1f, false);
            }
            //更改为根据Rune类型抽取
            if (lootRef == null || lootRef.loaded == null)
            {
                return null;
            }
            Game_Item itemRef = lootRef.loaded.GetComponent<Game_Item>();

            linkItem = itemRef;
            if (itemRef != null && itemRef.rType == eItemType.rune)
            {
                return itemRef.name;
            }
            return null;
        }
        /// <summary>
        /// Same draw as RandRune but from the material tables, accepting any item type and
        /// returning its name.
        /// </summary>
        string RandMat(bool isSuper, out Game_Item linkItem)
        {
            linkItem = null;
            CommonCode.RefGameObject lootRef;
            if (isSuper)
            {
                lootRef = Vals.Inst.randLoot(_matHighLoot, 1f, false);
            }
            else
            {
                lootRef = Vals.Inst.randLoot(_matLowLoot, 1f, false);
            }
            if (lootRef == null || lootRef.loaded == null)
            {
                return null;
            }
            Game_Item itemRef = lootRef.loaded.GetComponent<Game_Item>();
            linkItem = itemRef;
            if (itemRef != null)
            {
                return itemRef.name;
            }
            return null;
        }

        /// <summary>
        /// Weighted pick: draws r in [0, totalWeight] and returns the first entry whose running
        /// weight sum exceeds r. For example, with weights 2, 3, 5 and r = 4.2, the sums are 2, 5,
        /// 10, so the second entry is picked. Callers keep totalWeight equal to the pool's sum; if
        /// r lands exactly on the full sum, null comes back.
        /// </summary>
        SBoxRewardDomain SelectOneReward(float totalWeight, List<SBoxRewardDomain> pool)
        {
            if (pool.Count == 0)
            {
                return null;
            }
            float r = UnityEngine.Random.Range(0, totalWeight);
            float currentWeight = 0;
            for (int i = 0; i < pool.Count; i++)
            {
                currentWeight += pool[i].weight;
                if (r < currentWeight)
                {
                    return pool[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Cards that are not equipment and have a linked item open the rune/material panel.
        /// Equipment cards open the detail view from the card's data string, parsing its second
        /// field as the equipment save. The icon gets the shimmer material tinted with the quality
        /// color for super rolls and no material otherwise. The enchant effect depends on whether
        /// the saved enchant is set.
        /// </summary>
        void OnItemClick(SBoxRewardCanvasItem item)
        {
            if (_showing)
            {
                return;
            }
            if (!item.isEquip)
            {
                if (item.showData.item != null)
                {
                    //提示
                    runeOrMatDesPanel.Show(item.showData.item);
                }
            }
            else
            {
                CommonCode.Ex_GameObject.to(_equipDesc.gameObject, true);
                string data = item.showData.extraStr;
                Game_ItemEquip_Save saveDataRef = Game_ItemEquip_Save.loadStr(data.toItemData()[1]);
                _equipDesc.init(data, "shop", item.showData.item as Game_ItemEquip, saveDataRef, -1, () =>
                {
                }, true);
                Game_Item itemData = item.showData.item;
                equipShowIcon.sprite = itemData.rIcon;
                equipShowIcon.color = Color.white;
                equipShowIcon.SetNativeSize();
                if (item.isSuper)
                {
                    equipShowIcon.material = superMat;//波光粼粼的材质
                    // The tint is looked up by the saved equipment's quality, so it matches the
                    // generated item rather than the prefab.
                    Color superColor = Vals.Inst._itemQuaColorBright.getVal((int)saveDataRef._quality);//颜色
                    equipShowIcon.material.SetColor("_TintColor", superColor);
                }
                else
                {
                    equipShowIcon.material = null;
                }
                Game_ExEffect.Inst.SetEnchant(equipShowIcon, saveDataRef._enchant.isNotNull(), false);
            }
        }

        /// <summary>
        /// Stops any running scroll tween on the content when the panel is disabled.
        /// </summary>
        private void OnDisable()
        {
            contentRt.DOKill();
        }
        /// <summary>
        /// Deactivates the panel first, then notifies the caller given to Show.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            _onClose?.Invoke();
        }
    }

    /// <summary>
    /// Detail panel that shows a rune or material reward's name, description and icon.
    /// </summary>
    public class SBoxRewardRuneOrMatDesPanel : MonoBehaviour
    {
        public System.Action onClose;

        public Text nameTxt;
        public Text desTxt;
        public Image[] iconImgs;
        public GameObject[] runeShows;
        public GameObject[] matShows;
        /// <summary>
        /// Shows the localized name and description. For runes, the description is replaced by
        /// rLvDesc.getVal at index 0, with rDesc as the second argument. Medicine items turn on the
        /// material parts and hide the rune parts; every other type gets the rune parts.
        /// </summary>
        public void Show(Game_Item item)
        {
            gameObject.SetActive(true);
            string nameStr = item.rGameName.local();
            string desStr = item.rDesc.local();
            if (item.rType == eItemType.rune)
            {
                Game_ItemRune rune = (Game_ItemRune)item;
                desStr = rune.rLvDesc.getVal(0, rune.rDesc).local();
            }
            nameTxt.text = nameStr;
            desTxt.text = desStr;
            // Every icon slot gets the same sprite, resized to its native size.
            foreach (var iconImg in iconImgs)
            {
                iconImg.sprite = item.rIcon;
                iconImg.SetNativeSize();
            }
            if (item.rType == eItemType.medicine)
            {
                foreach (var shows in matShows)
                {
                    shows.SetActive(true);
                }
                foreach (var shows in runeShows)
                {
                    shows.SetActive(false);
                }
            }
            else
            {
                foreach (var shows in matShows)
                {
                    shows.SetActive(false);
                }
                foreach (var shows in runeShows)
                {
                    shows.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Deactivates the panel, then invokes onClose if one is set.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            onClose?.Invoke();
        }
    }
}
