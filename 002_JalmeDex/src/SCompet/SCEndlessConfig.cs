/*
 * Holds the endless season-competition configuration: serializable runtime settings, plus Json*
 * twins whose Parse methods turn text-friendly fields (comma-separated ranges, space-separated
 * skill specs) into those runtime types. SCEndlessConfig is the singleton entry point. On init it
 * may replace its affix ban data from a hot-fix text file. GetLevelData picks the floor-range
 * group for a difficulty and asks it to build a Data_Level from a generator seeded by seed minus
 * floor, so equal seed and floor give equal levels. Shop, rank reward and monster skill settings
 * offer their own lookups; the shop draws from UnityEngine.Random instead of a seeded generator.
 */
using CommonCode;
using SCompet;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using Ex = CommonCode.Ex;
namespace SCompet
{
    /// <summary>
    /// Text-side form of a mode affix setting; Parse produces the runtime SCEModeAffixSetting.
    /// </summary>
    [Serializable]
    public class JsonSCEModeAffixSetting
    {
        /// <summary>
        /// The two weight settings are assigned as they are. The three pools are filled in low,
        /// mid, high order. Entries whose own Parse returns null are dropped, so a runtime pool can
        /// hold fewer entries than its source list.
        /// </summary>
        public SCEModeAffixSetting Parse()
        {
            SCEModeAffixSetting setting = new SCEModeAffixSetting();
            setting.normalLvWeight = this.normalLvWeight;
            setting.bossLvWeight = this.bossLvWeight;
            ParseAffixPool(lowAffixPool, setting.lowAffixPool);
            ParseAffixPool(midAffixPool, setting.midAffixPool);
            ParseAffixPool(highAffixPool, setting.highAffixPool);
            return setting;
        }
        /// <summary>
        /// Appends to the target list rather than replacing it, so entries the target already held
        /// stay in front. A null strPool throws in the foreach.
        /// </summary>
        private void ParseAffixPool(List<JsonSCEAffixDomain> strPool, List<SCEAffixDomain> affixPool)
        {
            foreach (var json in strPool)
            {
                var domain = json.Parse();
                if (domain != null)
                {
                    affixPool.Add(domain);
                }
            }
        }
        public SCAffixWeightSetting normalLvWeight = new SCAffixWeightSetting();
        public SCAffixWeightSetting bossLvWeight = new SCAffixWeightSetting();
        public List<JsonSCEAffixDomain> lowAffixPool = new List<JsonSCEAffixDomain>();
        public List<JsonSCEAffixDomain> midAffixPool = new List<JsonSCEAffixDomain>();
        public List<JsonSCEAffixDomain> highAffixPool = new List<JsonSCEAffixDomain>();
    }
}
namespace SCompet
{
    /// <summary>
    /// ConfigPath gives the config's load location and CreateAssetMenu lets the asset be created
    /// from the Unity editor; SingletonConfig supplies the shared instance.
    /// </summary>
    [ConfigPath("Config_SCompet/SCEndlessConfig"), CreateAssetMenu(fileName = "SCEndlessConfig", menuName = "SeasonCompet/SCEndlessConfig")]
    public class SCEndlessConfig : SingletonConfig<SCEndlessConfig>
    {
        /// <summary>
        /// Override of the base initialization hook; it only runs HotReadData, so the hot-fix ban
        /// data replaces the serialized affixBan whenever the file has text.
        /// </summary>
        protected override void OnInit()
        {
            this.HotReadData();
        }
        private void HotReadData()
        {
            // A null or empty read leaves the serialized affixBan in place; only a non-empty
            // string is parsed and assigned.
            string affixBanStr = SingletonUnity<SG_HotFix>.Instance.SynRead("scompet_endlessAffixBan.txt");
            if (!string.IsNullOrEmpty(affixBanStr))
            {
                SCEAffixBanData json = CommonCode.JsonRW.loadStr<SCEAffixBanData>(affixBanStr, false);
                this.affixBan = json;
            }
        }
        /// <summary>
        /// Scans the groups in list order and uses the first whose end (_startLevel + _levelCount)
        /// is above floor, so the list must be ordered by _startLevel. With groups (start 1, count
        /// 10) and (start 11, count 20): floor 5 uses the first, floor 15 the second (15 &lt; 31),
        /// and floor 40 matches none. A floor below the first start still matches the first group,
        /// and GetLevel clamps its offset to 0. An empty group list throws at the fallback index.
        /// </summary>
        public Data_Level GetLevelData(int floor, SCDifficultyMode difMode, int seed)
        {
            Data_Level data = null;
            var lvDataGroup = this.data._normal._lvs;
            // Any mode other than Hard reads the normal list.
            if (difMode == SCDifficultyMode.Hard) lvDataGroup = this.data._hard._lvs;
            for (int i = 0; i < lvDataGroup.Count; i++)
            {
                var tmpData = lvDataGroup[i];
                if (floor < tmpData._startLevel + tmpData._levelCount)
                {
                    data = tmpData.GetLevel(floor, seed);
                    break;
                }
            }
            // Floors past the last group reuse it. There lvPer is capped at 1, so elite and
            // strengthen rates stop growing, but addLv in GetLevel is not capped, so monster level
            // and power bonuses keep rising with the floor.
            if (data == null)
            {
                data = lvDataGroup[lvDataGroup.Count - 1].GetLevel(floor, seed);
            }
            // Overwrites the plain numeric id GetLevel set, e.g. "Hard_15", so the same floor gets
            // distinct ids per difficulty.
            data._id = difMode.ToString() + "_" + floor.ToString();
            return data;
        }
        public SCEndlessConfigData data = new SCEndlessConfigData();
        public SCEAffixBanData affixBan = new SCEAffixBanData();
        public SCEndlessAffixSetting affixSet = new SCEndlessAffixSetting();
        public SCEndlessShopSetting shopSet = new SCEndlessShopSetting();
        public SCEFloorRewardSetting floorRewardSet = new SCEFloorRewardSetting();
        public SCERankRewardSettting rankRewardSet = new SCERankRewardSettting();
        public SCMonSkillSetting monSkills = new SCMonSkillSetting();
    }
    [Serializable]
    public class SCEndlessConfigData
    {
        /// <summary>
        /// The editor header marks this list as the elite and strengthened monster skills to strip.
        /// </summary>
        [Header("需要去掉的精英怪与加强怪的技能")]
        public List<string> _excludeEliteSkills = new List<string>();
        /// <summary>
        /// Money granted per purchase; GetBuyMoneyCost prices each purchase.
        /// </summary>
        public DInt _moneyNumPerBuy = 200;
        public DInt[] _buyMoneyCosts = new DInt[0];
        public SCEModeSetting _normal = new SCEModeSetting();
        public SCEModeSetting _hard = new SCEModeSetting();
        /// <summary>
        /// buyCount indexes the price table, and counts past its end reuse the last price. With
        /// costs [10, 20, 40]: buyCount 0 gives 10, 2 gives 40, 5 gives 40. An empty table returns
        /// 0. A negative buyCount indexes out of range.
        /// </summary>
        public int GetBuyMoneyCost(int buyCount)
        {
            if (this._buyMoneyCosts.Length == 0)
                return 0;
            if (buyCount >= this._buyMoneyCosts.Length)
                return this._buyMoneyCosts[this._buyMoneyCosts.Length - 1];
            return this._buyMoneyCosts[buyCount];
        }
    }
    /// <summary>
    /// Settings for one difficulty; SCEndlessConfigData keeps one for normal and one for hard.
    /// </summary>
    [Serializable]
    public class SCEModeSetting
    {
        public DInt _reviveMoneyCost;
        public float _moneyToGoldMul = 0.5f;
        public float _dieLeftMoneyMul = 0.5f;
        public DInt _maxFloor = 500;
        public float _eliteMaxRate;
        public float _strengthMaxRate;
        public SCMonDropMoneySetting _dropMoneySet = new SCMonDropMoneySetting();
        /// <summary>
        /// Floor-range groups read by GetLevelData, which needs them in ascending _startLevel
        /// order.
        /// </summary>
        public List<SCData_Level_Endless> _lvs = new List<SCData_Level_Endless>();
    }
    [Serializable]
    public class SCMonDropMoneySetting
    {
        public SCMonDropMonySetDomain _normal = new SCMonDropMonySetDomain();
        public SCMonDropMonySetDomain _elite = new SCMonDropMonySetDomain();
        public SCMonDropMonySetDomain _boss = new SCMonDropMonySetDomain();
    }
    [Serializable]
    public class SCMonDropMonySetDomain
    {
        public float _dropRate;
        public Vector2Int _valueRange;
        /// <summary>
        /// Read on every access, so a change in the affix controller's moneyAddRate shows at once:
        /// a base rate of 0.2 with moneyAddRate 0.5 gives 0.3.
        /// </summary>
        public float rCurDropRate { get { return this._dropRate * (1f + Season2.ASingleton<SCAffixController>.instance.moneyAddRate); } }
    }
    /// <summary>
    /// Per-group growth values; GetLevel scales each one by how far the floor sits into its group.
    /// </summary>
    [Serializable]
    public class SCLevelEndless_offsetInGroup
    {
        public int _mon_lv_ofs;
        public float _mon_exPower_ofs;
        public float _elite_baseRate;
        public float _elite_rate_ofs;
        public float _strengthen_baseRate;
        public float _strengthen_rate_ofs;
    }
    /// <summary>
    /// One floor range with its map, monster and boss pools; GetLevel builds a single floor from
    /// them.
    /// </summary>
    [Serializable]
    public class SCData_Level_Endless
    {
        public int _startLevel;
        public int _levelCount;
        public int _dropExp;
        public int _dropItemExp;
        public int _bossExp;
        public int _bossItemExp;
        public LevelEndLess_Pool_Maps[] _pool_maps;
        public LevelEndLess_Pool_Mons[] _pool_mons;
        public LevelEndLess_Pool_Boss[] _pool_bosses;
        public SCLevelEndless_offsetInGroup _levelAddVals;
        public LevelEndless_PresetContent[] _contentCfgs;
        public float _totalContentRate;
        public Data_Level GetLevel(int floor, int seed)
        {
            //数据
            float level = floor - this._startLevel; level = Mathf.Max(level, 0);
            // Boss floors end in 3, 6 or 0: floors 13, 16 and 20 are boss floors, 14 is not. The
            // level computed just above is the floor's offset inside the group, clamped at 0.
            var flag = floor % 10;
            bool isBoss = flag == 3 || flag == 6 || flag == 0;
            Data_Level data = new Data_Level();
            data._id = floor + "";
            data._bossExp = this._bossExp; data._bossItemExp = this._bossItemExp;
            data._dropExp = this._dropExp; data._dropItemExp = this._dropItemExp;

            //生成隔离随机器
            Season4.MyRandom rd = new Season4.MyRandom(seed - floor);

            // The generator is seeded with seed minus floor and its draws run in a fixed order:
            // content, map, monster pack, then boss on boss floors. Adding, removing or reordering
            // a Rand call changes every level generated from existing seeds.
            var rdContent = this.getRandContent(rd);
            // Non-empty content becomes a one-element array; otherwise an empty array, never null.
            if (rdContent.isNotNull())
                data._presetContent = new string[] { rdContent };
            else
                data._presetContent = new string[0];

            // An empty or null map pool cannot supply an index here;
            // Json_SCData_Level_Endless.Parse only logs in that case.
            int index = rd.Rand(0, this._pool_maps.Length);
            var rdPollMap = this._pool_maps[index];
            // Map-side fields are taken from the pool entry as they are, with no per-floor change.
            data._startRoom = rdPollMap._startRoom;
            data._roomList = rdPollMap._roomList;
            data._bridgeLen = rdPollMap._bridgeLen;
            data._lockMapMonNum = rdPollMap._mapMonNum;
            data._light = rdPollMap._light;
            data._fog = rdPollMap._fog;
            data._weather = rdPollMap._weather;

            //随机一波怪
            int randMonIndex = rd.Rand(0, this._pool_mons.Length);
            // The second draw picks the monster pack; its count goes over unchanged.
            var rdPoolMon = this._pool_mons[randMonIndex];
            data._monNum = rdPoolMon._monNum;

            // Progress through the group, capped at 1. For start 11, count 20: floor 21 gives
            // level 10 and lvPer 0.5, so the elite rate is base + ofs × 0.5. Floor 40, reached
            // through the fallback, gives level 29, capped to 1.
            var lvPer = level / (this._levelCount * 1.0f); lvPer = Mathf.Min(1, lvPer);
            var lowBaseRate = _levelAddVals._elite_baseRate + _levelAddVals._elite_rate_ofs * lvPer;
            data._eliteRate = lowBaseRate;
            var strengthRate = _levelAddVals._strengthen_baseRate + _levelAddVals._strengthen_rate_ofs * lvPer;
            data._strengthenRate = strengthRate;

            // New packs and arrays are built and every entry comes from copy(), so the bonus loop
            // at the end writes into these entries and not into the pool entries that later calls
            // reuse.
            data._monList = new Data_Level_MonPack[rdPoolMon._monList.Length];
            for (int i = 0; i < rdPoolMon._monList.Length; i++)
            {
                data._monList[i] = new Data_Level_MonPack();
                data._monList[i]._tag = rdPoolMon._monList[i]._tag;
                data._monList[i]._refList = new Data_Level_MonCfg[rdPoolMon._monList[i]._refList.Length];
                for (int j = 0; j < rdPoolMon._monList[i]._refList.Length; j++)
                {
                    data._monList[i]._refList[j] = rdPoolMon._monList[i]._refList[j].copy();
                }
            }
            // A new list starts from the pool's preload names, so adding the boss name leaves the
            // pool's array as it was.
            var monPlist = new List<string>(rdPoolMon._monPreload);
            // Boss floors take the boss room from the same map entry. The boss draw happens only
            // here, so non-boss floors make one draw fewer.
            if (isBoss)
            {
                data._bossRoom = rdPollMap._bossRoom;
                var rdPoolBoss = this._pool_bosses[rd.Rand(0, this._pool_bosses.Length)];
                // The boss pack is copied like the monsters above, so the floor bonus below does not pile up on
                // the shared pool entry.
                data._boss = new Data_Level_MonPack();
                data._boss._tag = rdPoolBoss._boss._tag;
                data._boss._refList = Array.ConvertAll(rdPoolBoss._boss._refList, m => m.copy());
                // Entry type and wave come from the chosen boss entry unchanged; its name is added
                // to the preload list.
                data._bossEnterType = rdPoolBoss._bossEnterType;
                data._bossWave = rdPoolBoss._bossWave;
                monPlist.Add(rdPoolBoss._bossName);
            }
            else
            {
                // Non-boss floors get fresh empty objects rather than null for the boss room and
                // boss pack.
                data._bossRoom = new RefGameObject();
                data._boss = new Data_Level_MonPack();
            }
            data._monPreload = monPlist.ToArray();

            //每关加成
            var addLv = level / (this._levelCount * 1.0f); var realLvAdd = (int)(addLv * this._levelAddVals._mon_lv_ofs);
            // addLv is the same ratio as lvPer but uncapped, and realLvAdd truncates. With count
            // 20, _mon_lv_ofs 10 and level 15: addLv 0.75 and realLvAdd 7 (7.5 cut down). With
            // _mon_exPower_ofs 2, power rises by 1.5. At level 40 in a fallback group, addLv is 2
            // and realLvAdd 20.
            var sumAddPower = addLv * _levelAddVals._mon_exPower_ofs;
            // The same level and power bonus goes to every monster in every pack.
            for (int i = 0; i < data._monList.Length; i++)
            {
                for (int j = 0; j < data._monList[i]._refList.Length; j++)
                {
                    data._monList[i]._refList[j]._lv += realLvAdd;
                    data._monList[i]._refList[j]._exPower += sumAddPower;
                }
            }
            // The boss entries get the identical bonus on boss floors.
            for (int i = 0; i < data._boss._refList.Length; i++)
            {
                data._boss._refList[i]._lv += realLvAdd;
                data._boss._refList[i]._exPower += sumAddPower;
            }
            return data;
        }
        /// <summary>
        /// Weighted pick over _contentCfgs. With rates 30, 50, 20 (total 100): a roll of 25 picks
        /// the first, 60 the second (30 ≤ 60 &lt; 80), 90 the third. When _contentCfgs is null no
        /// draw is made, so the map and monster picks then read different random values than they
        /// would with a content list.
        /// </summary>
        private string getRandContent(Season4.MyRandom rd)
        {
            if (this._contentCfgs == null)
                return "";
            var rdVal = rd.Rand(0f, this._totalContentRate);
            int min = 0;
            foreach (var cfg in this._contentCfgs)
            {
                min += cfg._rate;
                if (rdVal < min)
                    return cfg._content;
            }
            return "";
        }
    }
    /// <summary>
    /// Text-side form of a floor-range group; Parse converts it into SCData_Level_Endless.
    /// </summary>
    [Serializable]
    public class Json_SCData_Level_Endless
    {
        public int _startLevel;
        public int _levelCount;
        public int _dropExp;
        public int _dropItemExp;
        public int _bossExp;
        public int _bossItemExp;
        public Json_endLess_poolMap[] _poolMaps;
        public Json_endless_poolMons[] _poolMons;
        public Json_endless_poolBoss[] _poolBosses;
        public LevelEndless_PresetContent[] _presetContentGroup;
        public SCLevelEndless_offsetInGroup _leveAddVals;
        /// <summary>
        /// Copies fields, wraps each pool entry in its runtime type and precomputes the content
        /// weight total. Field names change on the way: _leveAddVals becomes _levelAddVals and
        /// _presetContentGroup becomes _contentCfgs.
        /// </summary>
        public SCData_Level_Endless Parse()
        {
            SCData_Level_Endless data = new SCData_Level_Endless();
            data._startLevel = this._startLevel;
            data._levelCount = this._levelCount;
            if (this._poolMaps != null)
            {
                data._pool_maps = new LevelEndLess_Pool_Maps[this._poolMaps.Length];
                for (int i = 0; i < this._poolMaps.Length; i++)
                {
                    LevelEndLess_Pool_Maps map = new LevelEndLess_Pool_Maps(this._poolMaps[i]);
                    // Map pool entries are named by position ("map_0", "map_1", …) and monster
                    // packs likewise ("monGroup_0", …); boss entries get no name here.
                    map._mapPackName = "map_" + i;
                    data._pool_maps[i] = map;
                }
            }
            // A missing or empty map pool is only logged in red; parsing goes on and returns the
            // group.
            if (data._pool_maps == null || data._pool_maps.Length < 1)
                CommonCode.Ex.log($"赛季竞赛无尽楼层关卡： {data._startLevel} 地图池为空！", Color.red);
            if (this._poolMons != null)
            {
                data._pool_mons = new LevelEndLess_Pool_Mons[this._poolMons.Length];
                for (int i = 0; i < this._poolMons.Length; i++)
                {
                    LevelEndLess_Pool_Mons map = new LevelEndLess_Pool_Mons(_poolMons[i]);
                    map._monPackName = "monGroup_" + i;
                    data._pool_mons[i] = map;
                }
            }
            if (this._poolBosses != null)
            {
                data._pool_bosses = new LevelEndLess_Pool_Boss[this._poolBosses.Length];
                for (int i = 0; i < this._poolBosses.Length; i++)
                {
                    LevelEndLess_Pool_Boss map = new LevelEndLess_Pool_Boss(_poolBosses[i]);
                    data._pool_bosses[i] = map;
                }
            }
            // The growth values object and the content array are assigned, not rebuilt, so the
            // runtime group shares them with this json object.
            data._levelAddVals = this._leveAddVals;
            data._dropExp = this._dropExp;
            data._dropItemExp = this._dropItemExp;
            data._bossExp = this._bossExp;
            data._bossItemExp = this._bossItemExp;
            data._contentCfgs = this._presetContentGroup;
            // Sum of all content rates, the roll range for getRandContent; it stays 0 when there
            // are no content configs.
            data._totalContentRate = 0;
            if (data._contentCfgs != null)
            {
                foreach (var cfg in data._contentCfgs)
                {
                    data._totalContentRate += cfg._rate;
                }
            }
            return data;
        }
    }
    /// <summary>
    /// Text form of one drop setting whose range is written "min,max".
    /// </summary>
    [Serializable]
    public class JsonSCMonDropMonySetDomain
    {
        public float _dropRate;
        public string _valueRange;
        /// <summary>
        /// "5,10" becomes the range (5, 10). A string with fewer than two parts or with non-numbers
        /// throws, and a null _valueRange throws on Split.
        /// </summary>
        public SCMonDropMonySetDomain Parse()
        {
            var domain = new SCMonDropMonySetDomain() { _dropRate = this._dropRate };
            var strs = _valueRange.Split(',');
            int min = int.Parse(strs[0]);
            int max = int.Parse(strs[1]);
            domain._valueRange = new Vector2Int(min, max);
            return domain;
        }
    }
    [Serializable]
    public class JsonSCMonDropMoneySetting
    {
        public string _normal;
        public string _elite;
        public string _boss;
        /// <summary>
        /// Parses the three monster-class drop strings into one runtime setting.
        /// </summary>
        public SCMonDropMoneySetting Parse()
        {
            return new SCMonDropMoneySetting()
            {
                _normal = this.ParseDrop(this._normal),
                _elite = this.ParseDrop(this._elite),
                _boss = this.ParseDrop(this._boss),
            };
        }
        /// <summary>
        /// Each string is "rate,min,max": "0.3,5,10" gives rate 0.3 and range (5, 10). The split on
        /// commas comes before float.Parse, which uses the current culture's number format.
        /// </summary>
        private SCMonDropMonySetDomain ParseDrop(string str)
        {
            var domain = new SCMonDropMonySetDomain();
            var strs = str.Split(',');
            domain._dropRate = float.Parse(strs[0]);
            int valueMin = int.Parse(strs[1]);
            int valueMax = int.Parse(strs[2]);
            domain._valueRange = new Vector2Int(valueMin, valueMax);
            return domain;
        }
    }
    [Serializable]
    public class JsonSCEModeSetting
    {
        public int _reviveMoneyCost;
        public float _moneyToGoldMul = 0.5f;
        public float _dieLeftMoneyMul = 0.5f;
        public int _maxFloor = 500;
        public float _eliteMaxRate;
        public float _strengthMaxRate;
        public JsonSCMonDropMoneySetting _dropMoneySet = new JsonSCMonDropMoneySetting();
        public List<Json_SCData_Level_Endless> _lvs = new List<Json_SCData_Level_Endless>();
        /// <summary>
        /// Copies the scalars, parses the drop settings and parses each level group in list order,
        /// keeping the order GetLevelData relies on.
        /// </summary>
        public SCEModeSetting Parse()
        {
            var mode = new SCEModeSetting();
            mode._moneyToGoldMul = this._moneyToGoldMul; mode._dieLeftMoneyMul = this._dieLeftMoneyMul;
            mode._reviveMoneyCost = this._reviveMoneyCost;
            mode._maxFloor = this._maxFloor;
            mode._eliteMaxRate = this._eliteMaxRate;
            mode._strengthMaxRate = this._strengthMaxRate;
            mode._dropMoneySet = this._dropMoneySet.Parse();
            foreach (var json in this._lvs)
            {
                mode._lvs.Add(json.Parse());
            }
            return mode;
        }
    }
    [Serializable]
    public class JsonSCEndlessConfigData
    {
        public List<string> _excludeEliteSkills = new List<string>();
        public int _moneyNumPerBuy = 200;
        public string _buyMoneyCosts;
        public JsonSCEModeSetting _normal = new JsonSCEModeSetting();
        public JsonSCEModeSetting _hard = new JsonSCEModeSetting();
        /// <summary>
        /// Builds the runtime data; both difficulty modes are parsed through
        /// JsonSCEModeSetting.Parse.
        /// </summary>
        public SCEndlessConfigData Parse()
        {
            var data = new SCEndlessConfigData();
            // The names are copied into the new data's own list.
            data._excludeEliteSkills.AddRange(this._excludeEliteSkills);
            data._moneyNumPerBuy = this._moneyNumPerBuy;
            // "200,400,800" gives three prices. A null string throws, and an empty one yields a
            // single empty part that int.Parse rejects, so at least one number is required.
            var strs = this._buyMoneyCosts.Split(',');
            data._buyMoneyCosts = new DInt[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                data._buyMoneyCosts[i] = int.Parse(strs[i]);
            }
            data._normal = this._normal.Parse();
            data._hard = this._hard.Parse();
            return data;
        }
    }
    [Serializable]
    public class SCEndlessShopSetting
    {
        /// <summary>
        /// Range of how many items one shop roll offers, inclusive on both ends; RandomItems adds 1
        /// to the upper bound for the integer Random.Range.
        /// </summary>
        public Vector2Int countRange = new Vector2Int(5, 8);
        public List<SCShopItemDomain> items = new List<SCShopItemDomain>();
        /// <summary>
        /// Wraps the index around the list: with 5 items, index 7 gives item 2. An empty list
        /// returns null. A negative index stays negative under C# %, e.g. -1, and indexes out of
        /// range.
        /// </summary>
        public SCShopItemDomain GetItem(int itemIndex)
        {
            if (this.items.Count == 0) return null;
            itemIndex %= this.items.Count;
            return this.items[itemIndex];
        }
        /// <summary>
        /// Weighted pick without replacement: each picked item leaves the candidate list and its
        /// weight leaves the total.
        /// </summary>
        public List<SCShopItemEntity> RandomItems()
        {
            List<SCShopItemEntity> results = new List<SCShopItemEntity>();
            //随机几个宝物
            int perPickCount = UnityEngine.Random.Range(this.countRange.x, this.countRange.y + 1);
            //项目的总权重
            float sumWeight = 0;
            // Every item starts as a candidate and the total weight is summed once before the
            // rounds.
            List<int> allPickItemIndex = new List<int>();
            for (int i = 0; i < this.items.Count; i++)
            {
                sumWeight += this.items[i].weight;
                allPickItemIndex.Add(i);
            }
            // If more picks are asked for than items exist, the later rounds find no candidate and
            // add nothing, so the result can be shorter than perPickCount.
            for (int i = 0; i < perPickCount; i++)
            {
                // Walks cumulative weights. With weights 1, 3, 6 (sum 10): a roll of 0.5 picks the
                // first, 2 the second, 7 the third. After the third is taken the sum becomes 4 and
                // only the first two remain.
                var rd = UnityEngine.Random.Range(0, sumWeight);
                float sumRate = 0;

                for (int j = 0; j < allPickItemIndex.Count; j++)
                {
                    var itemIndex = allPickItemIndex[j];
                    var tmpItemDomain = this.items[itemIndex];
                    sumRate += tmpItemDomain.weight;
                    if (rd < sumRate)
                    {
                        SCShopItemEntity itemEntity = new SCShopItemEntity();
                        itemEntity.index = itemIndex;
                        // Stock per offered item, drawn inclusively from the item's count range.
                        itemEntity.leftCount = UnityEngine.Random.Range(tmpItemDomain.count.x, tmpItemDomain.count.y + 1);
                        results.Add(itemEntity);
                        // Removal stops the item from being offered twice, and the weight
                        // subtraction keeps the roll range matched to the remaining candidates.
                        allPickItemIndex.RemoveAt(j);
                        sumWeight -= tmpItemDomain.weight;
                        break;
                    }
                }
            }
            return results;
        }
    }
    [Serializable]
    public class SCShopItemDomain
    {
        public RefGameObject item;
        /// <summary>
        /// Base price; rCurrentCost scales it by 1 + shopMoneyAddRate and rounds, e.g. 200 with
        /// 0.15 gives 230.
        /// </summary>
        public DInt cost;
        public float weight;
        public Vector2Int count;
        //当前购买所需的费用
        public DInt rCurrentCost { get => Mathf.RoundToInt(this.cost * (1f + Season2.ASingleton<SCAffixController>.instance.shopMoneyAddRate)); }
    }
    [Serializable]
    public class JsonSCShopItemDomain
    {
        public string item;
        public int cost;
        public float weight;
        public string count;
        /// <summary>
        /// The asset load only checks that "ShopItem_SCompet/&lt;item&gt;" exists; the domain keeps
        /// the path in a RefGameObject, not the loaded object. A missing asset logs an error and
        /// returns null, which the shop Parse skips. count is written "min,max".
        /// </summary>
        public SCShopItemDomain Parse()
        {
            string assetPath = "ShopItem_SCompet/" + this.item;
            var res = ResLoader.Load<ASCShopItem>(assetPath);
            if (res == null)
            {
                Debug.LogError("未找到赛季竞赛商店配置:" + this.item);
                return null;
            }
            SCShopItemDomain domain = new SCShopItemDomain();
            var rf = new RefGameObject();
            rf.rwAssetPath = assetPath;
            domain.item = rf;
            domain.cost = this.cost;
            domain.weight = this.weight;
            var strs = this.count.Split(',');
            int min = int.Parse(strs[0]);
            int max = int.Parse(strs[1]);
            domain.count = new Vector2Int(min, max);
            return domain;
        }
    }
    [Serializable]
    public class JsonSCEndlessShopSetting
    {
        public string countRange;
        public List<JsonSCShopItemDomain> items = new List<JsonSCShopItemDomain>();
        /// <summary>
        /// countRange is written "min,max", e.g. "5,8". Items whose Parse returns null are left
        /// out.
        /// </summary>
        public SCEndlessShopSetting Parse()
        {
            SCEndlessShopSetting setting = new SCEndlessShopSetting();
            var strs = countRange.Split(',');
            int min = int.Parse(strs[0]);
            int max = int.Parse(strs[1]);
            setting.countRange = new Vector2Int(min, max);

            foreach (var json in this.items)
            {
                var domain = json.Parse();
                if (domain != null)
                {
                    setting.items.Add(domain);
                }
            }
            return setting;
        }
    }
    [Serializable]
    public class SCERankRewardSettting
    {
        public int maxRank = 100;
        public List<SCERankRewardDomain> list = new List<SCERankRewardDomain>();
        /// <summary>
        /// Scans from the end and returns the last entry whose rank is at or below the given rank,
        /// so the list must be ascending by rank. With ranks 1, 11, 51: rank 30 gives the 11 entry,
        /// 200 gives the 51 entry, and 0 gives null. maxRank is not checked here.
        /// </summary>
        public SCERankRewardDomain GetReward(int rank)
        {
            for (int i = this.list.Count - 1; i >= 0; i--)
            {
                if (rank >= this.list[i].rank)
                    return list[i];
            }
            return null;
        }
    }
    [Serializable]
    public class SCERankRewardDomain
    {
        public int rank;
        public List<SCERewardDomain> rewards = new List<SCERewardDomain>();
    }
    [Serializable]
    public class JsonSCERankRewardSettting
    {
        public int maxRank = 100;
        public List<JsonSCERankRewardDomain> list = new List<JsonSCERankRewardDomain>();
        /// <summary>
        /// Copies maxRank and parses each entry in order, keeping the ascending order GetReward
        /// relies on.
        /// </summary>
        public SCERankRewardSettting Parse()
        {
            SCERankRewardSettting setting = new SCERankRewardSettting();
            setting.maxRank = maxRank;
            foreach (var json in list)
            {
                setting.list.Add(json.Parse());
            }
            return setting;
        }
    }
    [Serializable]
    public class JsonSCERankRewardDomain
    {
        public int rank;
        public List<JsonSCERewardDomain> rewards = new List<JsonSCERewardDomain>();
        public SCERankRewardDomain Parse()
        {
            SCERankRewardDomain domain = new SCERankRewardDomain();
            domain.rank = rank;
            foreach (var json in rewards)
            {
                domain.rewards.Add(json.Parse());
            }
            return domain;
        }
    }
    [Serializable]
    public class SCMonSkillSetting
    {

        [UnityEngine.SerializeField]
        public CfgMonSkills[] normal, hard;
        /// <summary>
        /// Hard reads the hard array and every other mode the normal one. Returns null when no
        /// entry has the requested monster type; otherwise the entry's own getMonSkills result for
        /// the floor.
        /// </summary>
        public List<RefGameObject>[] GetMonSkills(SCDifficultyMode difMode, JalmeDex.MonType type, int floor)
        {
            var list = normal;
            if (difMode == SCDifficultyMode.Hard) list = hard;
            List<RefGameObject>[] result = null;
            var cfgMonSkills = CommonCode.Ex.find(list, (val) => { return val._type == type; });
            if (cfgMonSkills != null)
                result = cfgMonSkills.getMonSkills(floor, false);
            return result;
        }
    }

    [Serializable]
    public class JsonSCMonSkillSetting
    {
        public jsonCfgMonSkills[] normal;
        public jsonCfgMonSkills[] hard;
        /// <summary>
        /// Each difficulty is parsed on its own, so entries merge only within the same array.
        /// </summary>
        public SCMonSkillSetting Parse()
        {
            return new SCMonSkillSetting()
            {
                normal = ParseList(normal),
                hard = ParseList(hard)
            };
        }
        /// <summary>
        /// A null list throws at the log line. Each entry yields one config whose tag is
        /// "&lt;tag&gt;_&lt;type&gt;"; a later entry with the same tag and type is merged into the
        /// earlier one instead of being added.
        /// </summary>
        private JalmeDex.CfgMonSkills[] ParseList(JalmeDex.jsonCfgMonSkills[] list)
        {
            List<JalmeDex.CfgMonSkills> result = new List<JalmeDex.CfgMonSkills>();
            Debug.Log(string.Format("jsonCfgMonSkills : {0}", list.Length));
            foreach (var json in list)
            {
                JalmeDex.CfgMonSkills cell = new JalmeDex.CfgMonSkills();
                // The monster type name is parsed case-insensitively; an unknown name throws.
                cell._type = (JalmeDex.MonType)Enum.Parse(typeof(JalmeDex.MonType), json.type, true);
                cell._tag = json.tag + "_" + cell._type;
                cell._randCount = json.randCount;
                var skillStrs = json.bindSkills;
                cell._bindSkills = new JalmeDex.MonSkillCfg[skillStrs.Length];
                for (int i = 0; i < skillStrs.Length; i++)
                {
                    // Each skill string is "name [type [flag]]" split on spaces: "A B C" gives
                    // name A, skill type B and the once-per-level flag, because C is present.
                    var skillStr = skillStrs[i].Split(' ');
                    var skillCfg = new JalmeDex.MonSkillCfg();
                    skillCfg._name = skillStr[0];
                    // Every skill of an entry takes the entry's unlock and ban levels.
                    skillCfg._unLockLv = json.unLockLv;
                    skillCfg._banLv = json.banLv;
                    var skill = JalmeDex.Game_RoleSkill.getPfb(skillStr[0]);
                    Ex.assert(skill, "no perk skill : " + skillStr[0]);
                    // The stored path uses the found prefab's name, which can differ from the
                    // written skill name.
                    skillCfg._skill.rwAssetPath = string.Format("pfb/skill/{0}", skill.name);
                    if (skillStr.Length > 1 && skillStr[1].isNotNull())
                        skillCfg._skillType = (JalmeDex.eRoleSkillType)Enum.Parse(typeof(JalmeDex.eRoleSkillType), skillStr[1]);
                    // Only the presence of a non-empty third token counts; its text is not read.
                    if (skillStr.Length > 2 && skillStr[2].isNotNull())
                        skillCfg._levelOnlyOne = true;
                    cell._bindSkills[i] = skillCfg;
                }
                // The random pool strings follow the same "name [type [flag]]" format as the bound
                // skills.
                var randSkillStrs = json.randSkillPool;
                cell._randSkillPool = new JalmeDex.MonSkillCfg[randSkillStrs.Length];
                for (int i = 0; i < randSkillStrs.Length; i++)
                {
                    var skillStr = randSkillStrs[i].Split(' ');
                    var skillCfg = new JalmeDex.MonSkillCfg();
                    skillCfg._name = skillStr[0];
                    skillCfg._unLockLv = json.unLockLv;
                    skillCfg._banLv = json.banLv;
                    var skill = JalmeDex.Game_RoleSkill.getPfb(skillStr[0]);
                    Ex.assert(skill, "no perk skill : " + skillStr[0]);
                    skillCfg._skill.rwAssetPath = string.Format("pfb/skill/{0}", skill.name);
                    if (skillStr.Length > 1 && skillStr[1].isNotNull())
                        skillCfg._skillType = (JalmeDex.eRoleSkillType)Enum.Parse(typeof(JalmeDex.eRoleSkillType), skillStr[1]);
                    if (skillStr.Length > 2 && skillStr[2].isNotNull())
                        skillCfg._levelOnlyOne = true;
                    cell._randSkillPool[i] = skillCfg;
                }
                // On a tag match the earlier config keeps the larger randCount and gets both skill
                // arrays concatenated, earlier entries first: bound [a, b] plus [c] gives [a, b,
                // c], and randCount 2 and 3 gives 3.
                bool hadAdd = true;
                //已经添加过的就不添加了，直接合并
                foreach (var old in result)
                {
                    if (old._tag == cell._tag)
                    {
                        if (cell._randCount > old._randCount)
                            old._randCount = cell._randCount;
                        JalmeDex.MonSkillCfg[] monSkillCfgs = new JalmeDex.MonSkillCfg[cell._bindSkills.Length + old._bindSkills.Length];
                        int t = 0;
                        for (int i = 0; i < old._bindSkills.Length; i++)
                        {
                            // Each merged config is a new object with its fields copied over, so
                            // the merged arrays hold fresh configs.
                            var skillCfg = new JalmeDex.MonSkillCfg();
                            skillCfg._name = old._bindSkills[i]._name;
                            skillCfg._unLockLv = old._bindSkills[i]._unLockLv;
                            skillCfg._banLv = old._bindSkills[i]._banLv;
                            skillCfg._skill = old._bindSkills[i]._skill;
                            skillCfg._skillType = old._bindSkills[i]._skillType;
                            skillCfg._levelOnlyOne = old._bindSkills[i]._levelOnlyOne;
                            monSkillCfgs[t] = skillCfg;
                            t++;

                        }
                        for (int i = 0; i < cell._bindSkills.Length; i++)
                        {
                            var skillCfg = new JalmeDex.MonSkillCfg();
                            skillCfg._name = cell._bindSkills[i]._name;
                            skillCfg._unLockLv = cell._bindSkills[i]._unLockLv;
                            skillCfg._banLv = cell._bindSkills[i]._banLv;
                            skillCfg._skill = cell._bindSkills[i]._skill;
                            skillCfg._skillType = cell._bindSkills[i]._skillType;
                            skillCfg._levelOnlyOne = cell._bindSkills[i]._levelOnlyOne;
                            monSkillCfgs[t] = skillCfg;
                            t++;

                        }
                        old._bindSkills = monSkillCfgs;
                        monSkillCfgs = new JalmeDex.MonSkillCfg[cell._randSkillPool.Length + old._randSkillPool.Length];
                        t = 0;
                        for (int i = 0; i < old._randSkillPool.Length; i++)
                        {
                            var skillCfg = new JalmeDex.MonSkillCfg();
                            skillCfg._name = old._randSkillPool[i]._name;
                            skillCfg._unLockLv = old._randSkillPool[i]._unLockLv;
                            skillCfg._banLv = old._randSkillPool[i]._banLv;
                            skillCfg._skill = old._randSkillPool[i]._skill;
                            skillCfg._skillType = old._randSkillPool[i]._skillType;
                            skillCfg._levelOnlyOne = old._randSkillPool[i]._levelOnlyOne;
                            monSkillCfgs[t] = skillCfg;
                            t++;

                        }
                        for (int i = 0; i < cell._randSkillPool.Length; i++)
                        {
                            var skillCfg = new JalmeDex.MonSkillCfg();
                            skillCfg._name = cell._randSkillPool[i]._name;
                            skillCfg._unLockLv = cell._randSkillPool[i]._unLockLv;
                            skillCfg._banLv = cell._randSkillPool[i]._banLv;
                            skillCfg._skill = cell._randSkillPool[i]._skill;
                            skillCfg._skillType = cell._randSkillPool[i]._skillType;
                            skillCfg._levelOnlyOne = cell._randSkillPool[i]._levelOnlyOne;
                            monSkillCfgs[t] = skillCfg;
                            t++;
                        }
                        old._randSkillPool = monSkillCfgs;
                        // Marks the entry as merged so it is not also added as a separate config.
                        hadAdd = false;
                        break;
                    }
                }
                if (hadAdd)
                {
                    result.Add(cell);
                }
            }
            // The result keeps first-seen order of the distinct tags.
            return result.ToArray();
        }
    }
}
