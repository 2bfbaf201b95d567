/*
 * Turns one endless-mode segment's JSON record into pools of map packs, monster packs and bosses,
 * along with the segment's shared drop settings. From that data it builds a fresh Data_Level for
 * any floor in the segment. Parse must run first, and the constructor calls it. Parse fills the
 * pools through the pool classes' constructors, which split comma- and space-separated strings
 * into asset paths and weighted lists. getLevel picks a map pack, a monster pack and, on boss
 * floors, a boss at random; it then raises monster strength by progress through the segment and
 * raises drop item levels by the last passed checkpoint. getLevelForRace does the same work with
 * monster and boss packs chosen by the caller.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    [System.Serializable]
    public class Data_Level_Endless
    {
        /// <summary>
        /// Shared instance from the parameterless constructor; Parse never runs on it, so its pools
        /// and _checkPoints stay null.
        /// </summary>
        static public Data_Level_Endless _null = new Data_Level_Endless();

        /// <summary>
        /// Set by Parse to _startLevel as text, so a segment starting at floor 41 has the id "41".
        /// </summary>
        [HideInInspector] public string _id;
        /// <summary>
        /// First floor of the segment, counted from 1; getLevel takes a 0-based index, so floor 41
        /// is index 40.
        /// </summary>
        public int _startLevel;
        public int _levelCount;
        /// <summary>
        /// Last floor of the segment, inclusive: a start of 41 with 20 floors gives 60.
        /// </summary>
        [HideInInspector] public int _endLevel { get { return _startLevel + _levelCount - 1; } }
        /// <summary>
        /// Floor offsets inside the segment, where 0 is the first floor. An offset listed here is
        /// not a flow level. The loot bonus scans this array from the end.
        /// </summary>
        public int[] _checkPoints;
        public int _blockBelowLv;
        public int _unlockOnClearLv;
        public LevelEndLess_Pool_Maps[] _pool_maps;
        public LevelEndLess_Pool_Mons[] _pool_mons;
        public LevelEndLess_Pool_Boss[] _pool_bosses;
        /// <summary>
        /// Bonuses that getLevel scales by the floor's progress through the segment, so the first
        /// floor gets none of them.
        /// </summary>
        public LevelEndless_offsetInGroup _levelAddVals;

        public float _dropGoldRate;
        public RandIntPack _eliteItemNum = new RandIntPack();       // 精英怪数量
        public ValMinMax _dropGold = new ValMinMax(0, 0);      // [普通怪]金币掉落 （金币只掉落1次，超过max时不掉落）
        public int _dropExp;                                                 // [普通怪]经验掉落 （目前只在eliteStartCount时掉落）
        public int _dropItemExp;                                         // [普通怪]道具精华掉落（依附在经验球上）
        public string _dropLoot;                                              // [普通怪]道具掉落包裹
        [SerializeField] Data_Level_DropItemCfg[] _dropItemCfgs = new Data_Level_DropItemCfg[0];   // [普通怪]道具掉落配置
        public RandIntPack _dropItemNum = new RandIntPack();       // [普通怪]道具掉落数量

        public ValMinMax _bossGold = new ValMinMax(0, 0);         // [Boss]金币掉落
        public int _bossExp;                                                  // [Boss]经验
        public int _bossItemExp;                                          // [Boss]道具精华
        public string _bossLoot;                                               // [Boss]道具掉落包裹
        public string _bossLootEx;                                           // [Boss]额外道具掉落包裹
        [SerializeField] Data_Level_DropItemCfg[] _bossItemCfgs = new Data_Level_DropItemCfg[0];   // [Boss]道具掉落配置
        [SerializeField] Data_Level_DropItemCfg[] _bossItemCfgs_bless = new Data_Level_DropItemCfg[0];   // [Boss]祝福包裹的道具掉落配置
        public RandIntPack _bossItemNum = new RandIntPack();       // [Boss]道具掉落数量

        public LevelEndless_PresetContent[] _contentCfgs; // 预设关卡 几率配置
        /// <summary>
        /// Sum of all _contentCfgs weights, computed at the end of Parse; getRandContent draws a
        /// number below it.
        /// </summary>
        public int _totalContentRate;

        /// <summary>
        /// Matched to floors by _levelOffset in getLevel only; getLevelForRace ignores them.
        /// </summary>
        public LevelEndless_guideTalkPair[] _guideTalkPairs;

        public Data_Level_Endless() { }
        /// <summary>
        /// Parses at once, so the instance is ready for getLevel after construction.
        /// </summary>
        public Data_Level_Endless(Json_Level_Endless jsonLevel)
        {
            Parse(jsonLevel);
        }
        /// <summary>
        /// Converts every field of the JSON record and splits its strings into arrays here, so
        /// getLevel does no text parsing. A block whose source string is null or empty leaves its
        /// field at the default, such as an empty drop config array or a 0 gold range.
        /// </summary>
        public void Parse(Json_Level_Endless jsonLevel)
        {
            _startLevel = jsonLevel._startLevel;
            // The id is the first floor number as text.
            _id = _startLevel.ToString();
            _blockBelowLv = jsonLevel._blockBelowLv;
            _checkPoints = jsonLevel._checkPoints;

            // 解析地图池
            if (jsonLevel._poolMaps != null)
            {
                _pool_maps = new LevelEndLess_Pool_Maps[jsonLevel._poolMaps.Length];
                for (int i = 0; i < jsonLevel._poolMaps.Length; i++)
                {
                    var m_temp_map = new LevelEndLess_Pool_Maps(jsonLevel._poolMaps[i]);
                    // Pack names follow array position ("map_0", "map_1", ...), so reordering the
                    // JSON entries renames the packs.
                    m_temp_map._mapPackName = "map_" + i;
                    _pool_maps[i] = m_temp_map;
                }
            }
            // This only logs; the segment is still kept, and getLevel draws a map pack from this
            // pool for every floor.
            if (_pool_maps == null || _pool_maps.Length < 1)
            {
                Ex.log("endless level " + _id + " pool maps is empty！", Color.red);
            }

            // 解析怪物池
            _levelCount = jsonLevel._levelCount;
            if (jsonLevel._poolMons != null)
            {
                _pool_mons = new LevelEndLess_Pool_Mons[jsonLevel._poolMons.Length];
                for (int i = 0; i < jsonLevel._poolMons.Length; i++)
                {
                    var m_temp_mons = new LevelEndLess_Pool_Mons(jsonLevel._poolMons[i]);
                    // Named by position in the same way as the map packs: "monGroup_0",
                    // "monGroup_1", ...
                    m_temp_mons._monPackName = "monGroup_" + i;
                    _pool_mons[i] = m_temp_mons;
                }
            }

            // 解析Boss池
            if (jsonLevel._poolBosses != null)
            {
                // Boss packs get no name; getLevel picks one at random and getLevelForRace picks
                // one by index.
                _pool_bosses = new LevelEndLess_Pool_Boss[jsonLevel._poolBosses.Length];
                for (int i = 0; i < jsonLevel._poolBosses.Length; i++)
                {
                    var m_temp_bosses = new LevelEndLess_Pool_Boss(jsonLevel._poolBosses[i]);
                    _pool_bosses[i] = m_temp_bosses;
                }
            }

            // LevelEndless_offsetInGroup is a class, so this is the same object the JSON record
            // holds; getLevel only reads it.
            _levelAddVals = jsonLevel._leveAddVals;

            if (Ex.isNotNull(jsonLevel._eliteItemNum))
            {
                // Entries are "value weight", separated by commas. ", " becomes "," first, because
                // otherwise " 2 40".Split(' ') would yield a leading empty token and shift the
                // value and weight. For example, "1 60, 2 40" becomes value 1 with weight 60 and
                // value 2 with weight 40.
                string[] strs_valNums = jsonLevel._eliteItemNum.Trim().Replace(", ", ",").Split(',');
                _eliteItemNum._valList = new RandValInt[strs_valNums.Length];
                for (int i = 0; i < strs_valNums.Length; i++)
                {
                    string[] params2 = strs_valNums[i].Split(' ');
                    RandValInt temp_randVal = new RandValInt();
                    temp_randVal._val = params2.getVal(0, 1);
                    temp_randVal._rate = params2.getVal(1, 1);

                    _eliteItemNum._valList[i] = temp_randVal;
                }
            }

            _dropGoldRate = jsonLevel._dropGoldRate;

            if (Ex.isNotNull(jsonLevel._dropGold))
            {
                // Two space-separated numbers, for example "10 30", which gives min 10 and max 30.
                string[] minMax = jsonLevel._dropGold.Split(' ');
                _dropGold._min = minMax.getVal(0, 0);
                _dropGold._max = minMax.getVal(1, 0);

                // Normal exp and item essence are read only inside this block, so a segment with
                // no _dropGold string also drops 0 exp.
                _dropExp = jsonLevel._dropExp;
                _dropItemExp = jsonLevel._dropItemExp;
            }

            if (Ex.isNotNull(jsonLevel._dropItem))
            {
                _dropLoot = jsonLevel._dropItem;

                // _dropItemCfg and _dropItemNum are split with no null check, so both must be
                // filled whenever _dropItem is.
                string[] strs_cfgStr = jsonLevel._dropItemCfg.Split(',');
                _dropItemCfgs = new Data_Level_DropItemCfg[strs_cfgStr.Length];
                for (int i = 0; i < strs_cfgStr.Length; i++)
                {
                    _dropItemCfgs[i] = Data_Level.ReadDropCfg(strs_cfgStr[i]);
                }

                // Uses the same "value weight, value weight" format as _eliteItemNum above.
                string[] strs_valNums = jsonLevel._dropItemNum.Trim().Replace(", ", ",").Split(',');
                _dropItemNum._valList = new RandValInt[strs_valNums.Length];
                for (int i = 0; i < strs_valNums.Length; i++)
                {
                    string[] params2 = strs_valNums[i].Split(' ');
                    RandValInt temp_randVal = new RandValInt();
                    temp_randVal._val = params2.getVal(0, 1);
                    temp_randVal._rate = params2.getVal(1, 1);

                    _dropItemNum._valList[i] = temp_randVal;
                }
            }

            if (Ex.isNotNull(jsonLevel._bossGold))
            {
                // "min max" is read the same way as the normal gold range; boss exp and essence
                // again depend on this string being present.
                string[] minMax = jsonLevel._bossGold.Split(' ');
                _bossGold._min = minMax.getVal(0, 0);
                _bossGold._max = minMax.getVal(1, 0);

                _bossExp = jsonLevel._bossExp;
                _bossItemExp = jsonLevel._bossItemExp;
            }

            if (Ex.isNotNull(jsonLevel._bossItem))
            {
                _bossLoot = jsonLevel._bossItem;
                _bossLootEx = jsonLevel._bossLootEx;

                // _bossItemCfg and _bossItemNum are split unchecked, so both must be filled
                // whenever _bossItem is.
                string[] strs_cfgStr = jsonLevel._bossItemCfg.Split(',');
                _bossItemCfgs = new Data_Level_DropItemCfg[strs_cfgStr.Length];
                for (int i = 0; i < strs_cfgStr.Length; i++)
                {
                    _bossItemCfgs[i] = Data_Level.ReadDropCfg(strs_cfgStr[i]);
                }

                // 祝福包裹的道具掉落配置，未配置时沿用普通配置
                if (Ex.isNotNull(jsonLevel._bossItemCfg_bless))
                {
                    string[] strs_cfgStr_bless = jsonLevel._bossItemCfg_bless.Split(',');
                    _bossItemCfgs_bless = new Data_Level_DropItemCfg[strs_cfgStr_bless.Length];
                    for (int i = 0; i < strs_cfgStr_bless.Length; i++)
                    {
                        _bossItemCfgs_bless[i] = Data_Level.ReadDropCfg(strs_cfgStr_bless[i]);
                    }
                }
                else
                {
                    // With no bless string, the normal boss config string is parsed again into a
                    // separate array instead of sharing _bossItemCfgs.
                    _bossItemCfgs_bless = new Data_Level_DropItemCfg[strs_cfgStr.Length];
                    for (int i = 0; i < strs_cfgStr.Length; i++)
                    {
                        _bossItemCfgs_bless[i] = Data_Level.ReadDropCfg(strs_cfgStr[i]);
                    }
                }

                string[] strs_valNums = jsonLevel._bossItemNum.Trim().Replace(", ", ",").Split(',');
                _bossItemNum._valList = new RandValInt[strs_valNums.Length];
                for (int i = 0; i < strs_valNums.Length; i++)
                {
                    string[] params2 = strs_valNums[i].Split(' ');
                    RandValInt temp_randVal = new RandValInt();
                    temp_randVal._val = params2.getVal(0, 1);
                    temp_randVal._rate = params2.getVal(1, 1);

                    _bossItemNum._valList[i] = temp_randVal;
                }
            }

            _contentCfgs = jsonLevel._presetContentGroup;
            _guideTalkPairs = jsonLevel._guideTalkPairs;
            // Reset before summing, so calling Parse again does not add to an old total.
            _totalContentRate = 0;
            if (_contentCfgs != null)
            {
                foreach(var one in _contentCfgs)
                {
                    _totalContentRate += one._rate;
                }
            }
        }

        /// <summary>
        /// Weighted pick by running sum. With weights 2 and 3 (total 5), Random.Range(0, 5) gives 0
        /// to 4: values 0 and 1 pick the first entry, and 2 to 4 pick the second. Null configs
        /// return "". A total of 0 also ends in "", because Random.Range returns 0 and no running
        /// sum is above 0.
        /// </summary>
        public string getRandContent()
        {
            if(_contentCfgs == null)
            {
                return "";
            }

            int randVal = Random.Range(0, _totalContentRate);
            int curRate = 0;
            foreach(var one in _contentCfgs)
            {
                curRate += one._rate;
                if(randVal < curRate)
                {
                    return one._content;
                }
            }

            return "";
        }

        /// <summary>
        /// Takes a 0-based floor index and returns null outside the segment. With start 41 and 20
        /// floors, indexes 40 to 59 (floors 41 to 60) are accepted, while 39 and 60 return null;
        /// levelOffset then runs from 0 to 19. Every call draws new random packs, so two calls for
        /// the same index can differ.
        /// </summary>
        public Data_Level getLevel(int index)
        {
            if (index >= _endLevel)
            {
                return null;
            }

            if (index < _startLevel - 1)
            {
                return null;
            }

            int levelOffset = index + 1 - _startLevel;
            // Boss floors depend on the absolute floor number ending in 3, 6 or 0 (for example 43,
            // 46 and 50), not on the segment offset.
            bool is_boss_level = (index + 1) % 10 == 3 || (index + 1) % 10 == 6 || (index + 1) % 10 == 0;

            Data_Level level = new Data_Level();
            level._id = (index + 1).ToString();

            // _checkPoints holds offsets, so with a start of 41 an entry of 9 marks floor 50.
            level._isFlowLevel = !_checkPoints.contains(levelOffset); //不是检查点的才是流程关卡
            level._blockBelowLv = _blockBelowLv;
            level._unlockOnClearLv = _unlockOnClearLv;
            level._bossExp = _bossExp;
            level._bossGold = _bossGold;
            level._bossItemExp = _bossItemExp;
            level._bossItemNum = _bossItemNum;
            level._bossLoot = _bossLoot;
            level._bossLootEx = _bossLootEx;
            level._dropExp = _dropExp;
            level._dropGold = _dropGold;
            level._dropGoldRate = _dropGoldRate;
            level._dropItemExp = _dropItemExp;
            level._dropItemNum = _dropItemNum;
            level._dropLoot = _dropLoot;
            level._eliteItemNum = _eliteItemNum;

            // The loot bonus below changes _dropItemLv on the three arrays returned here; the
            // scalar drop settings above are passed on unchanged.
            level._dropItemCfgs = level.copyCfgs(_dropItemCfgs);
            level._bossItemCfgs = level.copyCfgs(_bossItemCfgs);
            level._bossItemCfgs_bless = level.copyCfgs(_bossItemCfgs_bless);

            // Empty content becomes an empty array, not an array holding one empty string.
            var randContent = getRandContent();
            if(Ex.isNotNull(randContent))
            {
                level._presetContent = new string[] { randContent };
            }
            else
            {
                level._presetContent = new string[] { };
            }

            // 地图包
            var randMapPack = _pool_maps.randGet();
            level._startRoom = randMapPack._startRoom;
            level._roomList = randMapPack._roomList;
            level._bridgeLen = randMapPack._bridgeLen;
            level._lockMapMonNum = randMapPack._mapMonNum;
            level._light = randMapPack._light;
            level._fog = randMapPack._fog;
            level._weather = randMapPack._weather;

            // 怪物包
            var randMonsPack = _pool_mons.randGet();
            level._monNum = randMonsPack._monNum;
            level._strengthenRate = randMonsPack._strengthenRate;
            level._eliteRate = randMonsPack._eliteRate;
            // The level's monster list gets new arrays at both depths, filled from copy() of each
            // pool entry. The strength bonus below adds to _lv, _exPower and _equipPower on these
            // entries.
            level._monList = new Data_Level_MonPack[randMonsPack._monList.Length];
            for (int i = 0; i < level._monList.Length; i++)
            {
                level._monList[i] = new Data_Level_MonPack();
                level._monList[i]._tag = randMonsPack._monList[i]._tag;
                level._monList[i]._refList = new Data_Level_MonCfg[randMonsPack._monList[i]._refList.Length];
                for (int j = 0; j < randMonsPack._monList[i]._refList.Length; j++)
                {
                    level._monList[i]._refList[j] = randMonsPack._monList[i]._refList[j].copy();
                }
            }

            // Starts from the pack's preload names; boss floors append the chosen boss's name.
            var preloadList = new List<string>(randMonsPack._monPreload);

            if (is_boss_level)
            {
                // boss
                level._bossRoom = randMapPack._bossRoom;
                var randBoss = _pool_bosses.randGet();
                level._boss = randBoss._boss;
                level._bossEnterType = randBoss._bossEnterType;
                level._bossWave = randBoss._bossWave;

                preloadList.Add(randBoss._bossName);
            }
            else
            {
                // Non-boss floors get empty objects rather than null for the boss room and boss
                // pack.
                level._bossRoom = new RefGameObject() { };
                level._boss = new Data_Level_MonPack() { };
            }

            level._monPreload = preloadList.ToArray();

            // -----------强度随无限关推进而增加--------------------
            float escapeRate = (levelOffset * 1.0f) / _levelCount;

            // escapeRate is levelOffset / _levelCount, from 0 on the first floor up to just under
            // 1 on the last. With 20 floors, offset 10 and _mon_lv_ofs 8, the monster level bonus
            // is (int)(0.5 × 8) = +4; the two power bonuses scale the same way but stay
            // fractional.
            int monExtraLv = (int)(escapeRate * _levelAddVals._mon_lv_ofs);
            float monExtraExPower = escapeRate * _levelAddVals._mon_exPower_ofs;
            float monExtraEquipPower = escapeRate * _levelAddVals._mon_equipPower_ofs;
            // Applied only when the three bonuses add up to more than 0, so the first floor keeps
            // the pool's values.
            if (monExtraLv + monExtraExPower + monExtraEquipPower > 0)
            {
                foreach (var monPack in level._monList)
                {
                    foreach (var monCfg in monPack._refList)
                    {
                        monCfg._lv += monExtraLv;
                        monCfg._exPower += monExtraExPower;
                        monCfg._equipPower += monExtraEquipPower;
                    }
                }
            }

            // -----------奖励掉落品提升--------------------
            // 奖励
            escapeRate = 0;
            // The loot rate uses checkpoints instead of the plain offset. Scanning from the end,
            // the first checkpoint below levelOffset sets the rate to (checkpoint + 1) /
            // _levelCount; if no checkpoint is below it, the rate stays 0. For example,
            // checkpoints {4, 9} with 20 floors at offset 12 find 9, giving 10 / 20 = 0.5.
            for (int i = _checkPoints.Length - 1; i >= 0; i--)
            {
                if (_checkPoints[i] < levelOffset)
                {
                    escapeRate = (_checkPoints[i] + 1) * 1.0f / _levelCount;
                    break;
                }
            }

            // The rate is capped at 1, then the bonus is rounded down to a multiple of 5: rate 0.5
            // with _dropItem_lv_ofs 30 gives (int)(15 / 5) × 5 = 15, and with 18 it gives (int)(9
            // / 5) × 5 = 5.
            int lootLvExtra = (int)(Ex.min(escapeRate, 1) * _levelAddVals._dropItem_lv_ofs / 5) * 5;
            // The bonus is always a multiple of 5, so this test skips only zero and negative
            // bonuses.
            if (lootLvExtra > 1)
            {
                // Each config's level is raised and then, if above 1, rounded down to a multiple
                // of 5: 12 + 15 = 27 becomes 25. A level of 1 or less is left as is.
                foreach (var one in level._bossItemCfgs)
                {
                    one._dropItemLv += lootLvExtra;

                    if (one._dropItemLv > 1)
                    {
                        one._dropItemLv -= one._dropItemLv % 5;
                    }
                }

                // The same raise and round-down is applied to the normal-monster drop configs.
                foreach (var one in level._dropItemCfgs)
                {
                    one._dropItemLv += lootLvExtra;

                    if (one._dropItemLv > 1)
                    {
                        one._dropItemLv -= one._dropItemLv % 5;
                    }
                }

                // And to the bless configs, which are edited independently of _bossItemCfgs.
                foreach (var one in level._bossItemCfgs_bless)
                {
                    one._dropItemLv += lootLvExtra;

                    if (one._dropItemLv > 1)
                    {
                        one._dropItemLv -= one._dropItemLv % 5;
                    }
                }
            }

            // Every pair whose offset matches writes the talk ids, so if offsets repeat, the last
            // matching pair in the array wins.
            if (_guideTalkPairs != null)
            {
                foreach (var pair in this._guideTalkPairs)
                {
                    if (pair._levelOffset.Equals(levelOffset))
                    {
                        level._guideTalkID = pair._guideTalkID;
                        level._guideTalkID_bossDead = pair._guideTalkID_bossDead;
                        level._guideTalkID_levelStart = pair._guideTalkID_levelStart;
                    }
                }
            }

            return level;
        }

        /// <summary>
        /// Builds a level like getLevel, but the monster pack and boss are picked by index. There
        /// is no floor-range check, no preset content and no guide talk, and _isFlowLevel is always
        /// false. A negative _bossIndex means no boss. The map pack is still random.
        /// </summary>
        public Data_Level getLevelForRace(int index, int _monsterIndex, int _bossIndex)
        {
            // index is not checked here, so levelOffset can fall outside 0 to _levelCount - 1. The
            // strength rate then follows it past 1, while the loot rate is still capped at 1.
            int levelOffset = (index + 1) - _startLevel;
            bool is_boss_level = (_bossIndex >= 0);

            Data_Level level = new Data_Level();
            level._id = (index + 1).ToString();

            level._isFlowLevel = false;
            level._blockBelowLv = _blockBelowLv;
            level._unlockOnClearLv = _unlockOnClearLv;
            level._bossExp = _bossExp;
            level._bossGold = _bossGold;
            level._bossItemExp = _bossItemExp;
            level._bossItemNum = _bossItemNum;
            level._bossLoot = _bossLoot;
            level._bossLootEx = _bossLootEx;
            level._dropExp = _dropExp;
            level._dropGold = _dropGold;
            level._dropGoldRate = _dropGoldRate;
            level._dropItemExp = _dropItemExp;
            level._dropItemNum = _dropItemNum;
            level._dropLoot = _dropLoot;
            level._eliteItemNum = _eliteItemNum;

            level._dropItemCfgs = level.copyCfgs(_dropItemCfgs);
            level._bossItemCfgs = level.copyCfgs(_bossItemCfgs);
            level._bossItemCfgs_bless = level.copyCfgs(_bossItemCfgs_bless);

            level._presetContent = new string[] { };

            // 地图包
            var randMapPack = _pool_maps.randGet();
            level._startRoom = randMapPack._startRoom;
            level._roomList = randMapPack._roomList;
            level._bridgeLen = randMapPack._bridgeLen;
            level._lockMapMonNum = randMapPack._mapMonNum;
            level._light = randMapPack._light;
            level._fog = randMapPack._fog;
            level._weather = randMapPack._weather;

            // 怪物包
            _monsterIndex = Mathf.Clamp(_monsterIndex, 0, _pool_mons.Length - 1);
            var randMonsPack = _pool_mons[_monsterIndex];
            level._monNum = randMonsPack._monNum;
            level._strengthenRate = randMonsPack._strengthenRate;
            level._eliteRate = randMonsPack._eliteRate;
            level._monList = new Data_Level_MonPack[randMonsPack._monList.Length];
            for (int i = 0; i < level._monList.Length; i++)
            {
                level._monList[i] = new Data_Level_MonPack();
                level._monList[i]._tag = randMonsPack._monList[i]._tag;
                level._monList[i]._refList = new Data_Level_MonCfg[randMonsPack._monList[i]._refList.Length];
                for (int j = 0; j < randMonsPack._monList[i]._refList.Length; j++)
                {
                    level._monList[i]._refList[j] = randMonsPack._monList[i]._refList[j].copy();
                }
            }

            var preloadList = new List<string>(randMonsPack._monPreload);

            if (is_boss_level)
            {
                // Clamped only after the sign check, so -1 still means no boss while 99 picks the
                // last boss.
                _bossIndex = Mathf.Clamp(_bossIndex, 0, _pool_bosses.Length - 1);
                // boss
                level._bossRoom = randMapPack._bossRoom;
                var randBoss = _pool_bosses[_bossIndex];
                level._boss = randBoss._boss;
                level._bossEnterType = randBoss._bossEnterType;
                level._bossWave = randBoss._bossWave;

                preloadList.Add(randBoss._bossName);
            }
            else
            {
                level._bossRoom = new RefGameObject() { };
                level._boss = new Data_Level_MonPack() { };
            }

            level._monPreload = preloadList.ToArray();

            // -----------强度随无限关推进而增加--------------------
            float escapeRate = (levelOffset * 1.0f) / _levelCount;

            int monExtraLv = (int)(escapeRate * _levelAddVals._mon_lv_ofs);
            float monExtraExPower = escapeRate * _levelAddVals._mon_exPower_ofs;
            float monExtraEquipPower = escapeRate * _levelAddVals._mon_equipPower_ofs;
            if (monExtraLv + monExtraExPower + monExtraEquipPower > 0)
            {
                foreach (var monPack in level._monList)
                {
                    foreach (var monCfg in monPack._refList)
                    {
                        monCfg._lv += monExtraLv;
                        monCfg._exPower += monExtraExPower;
                        monCfg._equipPower += monExtraEquipPower;
                    }
                }
            }

            // -----------奖励掉落品提升--------------------
            escapeRate = 0;
            // Same checkpoint-based loot rate as getLevel, computed from this call's levelOffset.
            for (int i = _checkPoints.Length - 1; i >= 0; i--)
            {
                if (_checkPoints[i] < levelOffset)
                {
                    escapeRate = (_checkPoints[i] + 1) * 1.0f / _levelCount;
                    break;
                }
            }

            int lootLvExtra = (int)(Ex.min(escapeRate, 1) * _levelAddVals._dropItem_lv_ofs / 5) * 5;
            if (lootLvExtra > 1)
            {
                foreach (var one in level._bossItemCfgs)
                {
                    one._dropItemLv += lootLvExtra;

                    if (one._dropItemLv > 1)
                    {
                        one._dropItemLv -= one._dropItemLv % 5;
                    }
                }

                foreach (var one in level._dropItemCfgs)
                {
                    one._dropItemLv += lootLvExtra;

                    if (one._dropItemLv > 1)
                    {
                        one._dropItemLv -= one._dropItemLv % 5;
                    }
                }

                foreach (var one in level._bossItemCfgs_bless)
                {
                    one._dropItemLv += lootLvExtra;

                    if (one._dropItemLv > 1)
                    {
                        one._dropItemLv -= one._dropItemLv % 5;
                    }
                }
            }

            return level;
        }
    }

    /// <summary>
    /// Raw map pack record; LevelEndLess_Pool_Maps parses its strings into references and pairs.
    /// </summary>
    public class Json_endLess_poolMap
    {
        public string _desc;
        public int _bridgeLen;
        public string _startRoom;
        public string _roomList;
        public string _bossRoom;

        /// <summary>
        /// Comma-separated "key value" pairs; an empty string leaves the parsed array null.
        /// </summary>
        public string _light = "";
        public string _fog = "";
        public string _weather = "";

        public int _mapMonNum;
    }

    [System.Serializable]
    public class LevelEndLess_Pool_Maps
    {
        // 地图包名 : map_1 , map_2 , map_3
        [HideInInspector] public string _mapPackName;

        public int _bridgeLen;                       // 桥梁
        public CommonCode.RefGameObject _startRoom = new CommonCode.RefGameObject() { };      // 起始地图
        public CommonCode.RandRefPack _roomList = new CommonCode.RandRefPack() { };     // 地图池
        public CommonCode.RefGameObject _bossRoom = new CommonCode.RefGameObject() { };       // BOSS地图

        /// <summary>
        /// The value of each pair names a light state, a fog state, or an environment prefab under
        /// pfb/env, respectively.
        /// </summary>
        public CommonCode.KeyValStr[] _light;
        public CommonCode.KeyValStr[] _fog;
        public CommonCode.KeyValStr[] _weather;

        public int _mapMonNum;

        /// <summary>
        /// Each block runs only when its source string is non-empty; otherwise the field keeps its
        /// initial value (an empty reference, an empty pack or a null array).
        /// </summary>
        public LevelEndLess_Pool_Maps(Json_endLess_poolMap json_map)
        {
            _bridgeLen = json_map._bridgeLen;
            _mapMonNum = json_map._mapMonNum;

            if (Ex.isNotNull(json_map._light))
            {
                var params1 = json_map._light.Trim().Split(',');
                _light = new CommonCode.KeyValStr[params1.Length];
                for (int i = 0; i < params1.Length; i++)
                {
                    _light[i] = new CommonCode.KeyValStr();
                    var params2 = params1[i].Trim().Split(' ');
                    _light[i]._key = params2.getVal(0, "");
                    _light[i]._val = params2.getVal(1, "");
                    
                    // The light manager is loaded from "Light" once per entry. An unknown light
                    // state is logged, but the entry stays in the array.
                    if (!CommonCode.ResLoader.Load<JalmeDex.Game_LightMgr>("Light").hasLightState(_light[i]._val))
                    {
                        Ex.log("startRoom : " + json_map._startRoom + " in endless pool map no lightState : " + _light[i]._val, Color.red);
                        continue;
                    }
                }
            }

            if (Ex.isNotNull(json_map._fog))
            {
                var params1 = json_map._fog.Trim().Split(',');
                _fog = new CommonCode.KeyValStr[params1.Length];
                for (int i = 0; i < params1.Length; i++)
                {
                    _fog[i] = new CommonCode.KeyValStr();
                    var params2 = params1[i].Trim().Split(' ');
                    _fog[i]._key = params2.getVal(0, "").Trim();
                    _fog[i]._val = params2.getVal(1, "").Trim();

                    // Fog values are checked against the same manager; unknown fog states are
                    // logged and kept.
                    if (!CommonCode.ResLoader.Load<JalmeDex.Game_LightMgr>("Light").hasFogState(_fog[i]._val))
                    {
                        Ex.log("startRoom : " + json_map._startRoom + " in endless pool map no lightState : " + _fog[i]._val, Color.red);
                        continue;
                    }
                }
            }

            if (Ex.isNotNull(json_map._weather))
            {
                var params1 = json_map._weather.Trim().Split(',');
                _weather = new CommonCode.KeyValStr[params1.Length];
                for (int i = 0; i < params1.Length; i++)
                {
                    _weather[i] = new CommonCode.KeyValStr();
                    var params2 = params1[i].Trim().Split(' ');
                    _weather[i]._key = params2.getVal(0, "").Trim();
                    _weather[i]._val = params2.getVal(1, "").Trim();

                    // A weather value must name a loadable prefab under pfb/env; a missing one is
                    // logged and kept.
                    if(CommonCode.ResLoader.Load<GameObject>(string.Format("pfb/env/{0}", _weather[i]._val)) == null)
                    {
                        Ex.log("startRoom : " + json_map._startRoom + " in endless pool map no lightState : " + _weather[i]._val, Color.red);
                        continue;
                    }
                }
            }

            // 起始地图
            if (Ex.isNotNull(json_map._startRoom))
            {
                // Only the first space-separated token is the map name; anything after it is
                // ignored.
                var params1 = json_map._startRoom.Trim().Split(' ');
                var mapName = params1.getVal(0, "");
                var assetPath = string.Format("pfb/map/{0}", mapName);

                _startRoom.rwAssetPath = assetPath;
            }

            // 地图池
            if (Ex.isNotNull(json_map._roomList))
            {
                // Entries are "name weight": "a 3, b 1" becomes pfb/map/a with weight 3 and
                // pfb/map/b with weight 1.
                string[] params1 = json_map._roomList.Trim().Replace(", ", ",").Split(',');
                _roomList._refList = new CommonCode.RandRef[params1.Length];
                for (int i = 0; i < params1.Length; i++)
                {
                    string[] params2 = params1[i].Split(' ');
                    var mapName = params2.getVal(0, "");
                    var rate = params2.getVal(1, 1);
                    string assetPath = string.Format("pfb/map/{0}", mapName);

                    _roomList._refList[i] = new CommonCode.RandRef()
                    {
                        _objType = { rwAssetPath = assetPath },
                        _rate = rate
                    };
                }
            }

            // boss地图
            if (Ex.isNotNull(json_map._bossRoom))
            {
                // The whole string is used as the map name without splitting, and Ex.assert checks
                // that the prefab loaded.
                var assetPath = string.Format("pfb/map/{0}", json_map._bossRoom);
                _bossRoom.rwAssetPath = assetPath;
                Ex.assert(_bossRoom.loaded, "no map at " + assetPath);
            }
        }
    }

    /// <summary>
    /// Raw monster pack record; the _monList strings are parsed by Data_Level.ReadMonPacks.
    /// </summary>
    public class Json_endless_poolMons
    {
        public int _monNum;     // 出怪总量
        public float _strengthenRate;     // 强化几率
        public float _eliteRate;        // 精英怪几率
        public string[] _monList;
    }

    [System.Serializable]
    public class LevelEndLess_Pool_Mons
    {
        // 怪物包名 : monGroup_1  monGroup_2  monGroup_3 ....
        [HideInInspector] public string _monPackName;

        public int _monNum;     // 出怪总量
        public float _strengthenRate;     // 强化几率
        public float _eliteRate;        // 精英怪几率
        public Data_Level_MonPack[] _monList = new Data_Level_MonPack[0];

        public string[] _monPreload;

        /// <summary>
        /// ReadMonPacks fills the list it is handed, and that list becomes _monPreload; getLevel
        /// copies it and appends the boss name.
        /// </summary>
        public LevelEndLess_Pool_Mons(Json_endless_poolMons json_mons)
        {
            _monNum = json_mons._monNum;
            _strengthenRate = json_mons._strengthenRate;
            _eliteRate = json_mons._eliteRate;

            var temp_list = new List<string>();
            _monList = Data_Level.ReadMonPacks(json_mons._monList, temp_list);
            _monPreload = temp_list.ToArray();
        }
    }

    /// <summary>
    /// Raw boss record; _boss is parsed by Data_Level.ReadMonList.
    /// </summary>
    public class Json_endless_poolBoss
    {
        public string _bossEnterType;
        public string _boss;
        public string _bossWave;
    }

    [System.Serializable]
    public class LevelEndLess_Pool_Boss
    {
        public string _bossName;
        public eBossEnterType _bossEnterType;
        public Data_Level_MonPack _boss;
        public string _bossWave;

        /// <summary>
        /// The boss pack must hold at least one reference because [0] is read. More than one only
        /// logs, and the first one names the boss. The list handed to ReadMonList is discarded, and
        /// getLevel adds _bossName to the preload list instead.
        /// </summary>
        public LevelEndLess_Pool_Boss(Json_endless_poolBoss json_boss)
        {
            _bossEnterType = json_boss._bossEnterType.toEnum<eBossEnterType>();
            _boss = Data_Level.ReadMonList(json_boss._boss, new List<string>());

            if(_boss._refList.Length > 1)
            {
                Ex.log("无限关卡下" + _bossName + "对应的boss数量不对，请检查配置！", Color.red);
            }

            _bossName = _boss._refList[0]._monRef.rResName;

            _bossWave = json_boss._bossWave;
        }
    }

    /// <summary>
    /// Offsets for full progress through a segment. getLevel scales the monster values by
    /// levelOffset / _levelCount and _dropItem_lv_ofs by the checkpoint rate.
    /// </summary>
    [System.Serializable]
    public class LevelEndless_offsetInGroup
    {
        public int _mon_lv_ofs;     // 怪物等级
        public float _mon_exPower_ofs;      // 怪物额外战力修正
        public float _mon_equipPower_ofs;   // 怪物装备战力修正
        /// <summary>
        /// The bonus derived from this is rounded down to a multiple of 5 before it is applied.
        /// </summary>
        public float _dropItem_lv_ofs;      // 掉落物品等级
    }

    [System.Serializable]
    public class LevelEndless_PresetContent
    {
        public int _rate;       // 权重
        /// <summary>
        /// getRandContent returns this string, and getLevel places it as the only element of
        /// _presetContent.
        /// </summary>
        public string _content;
    }

    [System.Serializable]
    public class LevelEndless_guideTalkPair
    {
        /// <summary>
        /// Offset inside the segment, where 0 is the first floor, compared with getLevel's
        /// levelOffset.
        /// </summary>
        public int _levelOffset;
        public int _guideTalkID;
        public int _guideTalkID_bossDead;
        public int _guideTalkID_levelStart;
    }
}
