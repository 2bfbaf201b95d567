// 游戏常量与配置类;

using CommonCode;
using JalmeDex;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Random = UnityEngine.Random;
using Ex = JalmeDex.Ex;

/// <summary>
/// Holds the game's configuration tables and answers queries about them, including levels, dungeons
/// and their shards, perks, loot, the level shop, item random properties, arena tiers and property
/// limits, from one lazily loaded instance. Inst loads the "Vals" asset through ResLoader on first
/// use. forceReloadVals then applies the hot-update text files read through SG_HotFix and rebuilds
/// the property-limit arrays, in that order. Most random choices share one pattern: build running
/// weight totals, roll a number below the total, and take the first bucket whose total is greater
/// than the roll. Progress checks combine these tables with save data read from Game_SaveLoad, such
/// as reach level, dungeon stars and shard completion.
/// </summary>
public class Vals : MonoBehaviour
{
    [Header("---版本配置---")]
    public bool _offlineMode = true;
    public bool _noGuideMode = true;
    /// <summary>
    /// The single loaded instance behind Inst. The `!_buf` tests use Unity's object truth check, so
    /// an instance that was destroyed counts as missing and gets loaded again.
    /// </summary>
    static Vals _buf;

    [Header("---RoleElemCharges---")]
    public RefGameObject _roleElemChargesMgr;

    [Header("---RoleSpellDusts---")]
    public RefGameObject _roleSpellDustMgr;

    public bool _unlockAllGift;

    public CfgShardDrop[] _cfgShardDrops;

    public static Hashtable RtRef = new Hashtable(32);

    #region LoadVals

    /// <summary>
    /// Returns the params array itself, so callers can build multi-value results inline. For
    /// example, getItemUpgradeInfo returns [level, exp, ratio, remaining] this way, and readers
    /// cast each slot back.
    /// </summary>
    public static object[] wrap(params object[] data)
    {
        return data;
    }

    /// <summary>
    /// With all-string arguments, overload resolution picks this one, so the result is typed
    /// string[] rather than object[].
    /// </summary>
    public static string[] wrap(params string[] data)
    {
        return data;
    }

    /// <summary>
    /// <para>rawdata对(类似c#7中的元组)</para>
    /// <para>用法如：var t = Vals.pair(1, 2);</para>
    /// </summary>
    public static KeyValuePair<TKey, TVal> pair<TKey, TVal>(TKey key, TVal val)
    {
        return new KeyValuePair<TKey, TVal>(key, val);
    }

    /// <summary>
    /// 数据配置;
    /// </summary>
    public static Vals Inst
    {
        get
        {
            // The first access, or any access after the instance is destroyed, runs the full
            // reload, hot-update files included.
            if (!_buf)
            {
                forceReloadVals();
            }
            return _buf;
        }
    }

    /// <summary>
    /// 更新cfg文件;
    /// </summary>
    public static void forceReloadVals()
    {
        // The asset is loaded only when no instance exists. Later calls reuse the same instance
        // and just reapply the overrides and limits.
        if (!_buf)
        {
            _buf = ResLoader.Load<Vals>("Vals");
        }
        // initPropLimits runs last because checkPropVal indexes _minProps and _maxProps, which
        // only it builds. HotFixValsCfg comes first and, through loadExVals, also refreshes shard
        // drops, random-property level rates and suit configs.
        _buf.HotFixValsCfg();
        _buf.HotUpdateLootCfg();
        _buf.HotFixItemRandPropUpCfg();
        _buf.initPropLimits();
    }

    //cfg目录
    public static string rCfgRootDir
    {
        // Every "/Assets" in the data path is replaced, so ".../Project/Assets" becomes
        // ".../Project/cfg".
        get { return Application.dataPath.Replace("/Assets", "/cfg"); }
    }

    // 版本号-指向Vals_Version;
    [HideInInspector] public int _patchCode => Vals_Version.Inst._patchCode;

    //版本类型
    [HideInInspector] public CurVersionType _versionType => Vals_Version.Inst._versionType;
    /// <summary>
    /// These forwarding properties hold no state. Each read goes straight to the other singleton's
    /// current instance.
    /// </summary>
    [HideInInspector] public DInt _gameVersionCode => Vals_Version.Inst._gameVersionCode;
    [HideInInspector] public Vals_exVals _exVals => Vals_exVals.Inst;
    [HideInInspector] public IAPPackCfgs _IAPPackCfgs => Vals_IAPCfg.Inst._IAPPackCfgs;
    [HideInInspector] public Data_IAP _IAPCfgs => Vals_IAPCfg.Inst._IAPCfgs;


    public string GetDeviceId()
    {
        // The cloud version type shares one fixed id. Every other version appends its enum name to
        // the hardware id, so one device gets a distinct id per version type.
        if (_versionType._curVersion == versionType.MiGuCloud)
        {
            return "migu_cloud_device";
        }
        else
        {
            return SystemInfo.deviceUniqueIdentifier + _versionType._curVersion.ToString();
        }
    }


    public Data_Level getLevel(string id)
    {
        // Numeric ids are treated as 1-based level numbers: "5" becomes index 4 and goes through
        // getLevelByIndex, so endless levels are reachable too. A failed parse leaves -1 and falls
        // back to an _id search of _levels. "0" also yields -1 and takes that search.
        int index = -1;
        try
        {
            index = int.Parse(id) - 1;
        }
        catch
        {
        }

        if (index != -1)
        {
            return getLevelByIndex(index);
        }

        return _levels.find((val) => val._id == id);
    }

    public Data_Level getLevelByIndex(int index)
    {
        // Indexes below the normal count read _levels directly. Indexes up to getTotalLevelCount
        // are offered to each endless config in turn until one returns a level. Example: 50 normal
        // levels and one endless range 51..80 gives index 60 (level 61) from the endless config.
        if (index < getTotalNormalLevelCount()) return _levels.getVal(index);
        else if (index < getTotalLevelCount())
        {
            Data_Level temp = null;
            foreach (Data_Level_Endless d in _levels_endless)
            {
                temp = d.getLevel(index);
                if (temp != null) return temp;
            }

            // No endless config claimed the index, so temp is still null here and null is returned
            // after the log.
            Ex.log($"获取无尽模式关卡错误：{index + 1}/{getTotalLevelCount()}", Color.red);
            return temp;
        }

        Ex.log($"获取关卡数超出最大值：{index + 1}/{getTotalLevelCount()}", Color.red);
        return null;
    }

    /// <summary>
    /// 获取有战斗的关卡;
    /// </summary>
    public Data_Level getCheckPointLevel(int index)
    {
        // Flow levels have no battle, so the search steps back one index at a time to the nearest
        // combat level. Example: if index 7 is a flow level and index 6 is a combat level, index 6
        // is returned. A null lookup ends the walk with null.
        Data_Level data_Level = getLevelByIndex(index);
        if (data_Level == null) return data_Level;
        if (data_Level._isFlowLevel)
        {
            return getCheckPointLevel(index - 1);
        }

        return data_Level;
    }

    public int getNextLevelId()
    {
        // A saved play level inside the normal range is returned unchanged. In the endless range
        // it moves forward past flow levels to the first combat level, or stops at
        // getTotalLevelCount if none remains.
        int playLevel = Game_SaveLoad.rwPlayLevel;
        if (playLevel >= Inst.getTotalNormalLevelCount())
        {
            for (; playLevel < Inst.getTotalLevelCount(); playLevel++)
            {
                if (!Inst.getLevelByIndex(playLevel)._isFlowLevel) break;
            }
        }

        return playLevel;
    }

    public int getLastLevelId()
    {
        // In the endless range, the reach level steps down until the level just before it (index
        // reachLevel - 1) is not a flow level. The result stays a 1-based count like the saved
        // value.
        int reachLevel = Game_SaveLoad.rwReachLevel;
        if (reachLevel >= Inst.getTotalNormalLevelCount())
        {
            for (; ; reachLevel--)
            {
                if (!Inst.getLevelByIndex(reachLevel - 1)._isFlowLevel) break;
            }
        }

        return reachLevel;
    }

    public int getTotalLevelCount()
    {
        // Endless levels count only when the first endless range starts right after the normal
        // ones (its _startLevel is 1-based). Example: 50 normal levels with endless 51..120 gives
        // 120, but an endless start of 60 leaves the total at 50.
        if (_levels_endless.Length != 0 && _levels_endless[0]._startLevel == _levels.Length + 1)
        {
            return _levels_endless[_levels_endless.Length - 1]._endLevel;
        }

        return _levels.Length;
    }

    public int getTotalNormalLevelCount()
    {
        return _levels.Length;
    }

    #endregion

    #region Level-Dungeon

    /// <summary>
    /// Used as the number of dungeons to scan by GetDungeonUnlockedName and getTotalDunegonStars,
    /// separately from _dungeons.Length.
    /// </summary>
    [HideInInspector] public int _rDungeonCount;

    public Data_Level getDungeon(int index)
    {
        // The first dungeon is passed as the fallback value that getVal returns for the index
        // lookup.
        return _dungeons.getVal(index, _dungeons[0]);
    }

    public Data_Level getDungeon(string id)
    {
        return _dungeons.find((val) => val._id == id);
    }

    public int getDungeonIndex(string id)
    {
        // Linear search by _id. A missing id is logged and gives -1, so callers indexing with the
        // result must check it.
        for (int i = 0, length = _dungeons.Length; i < length; i++)
        {
            if (_dungeons[i]._id == id) return i;
        }

        Debug.LogError("没有找到对应副本的序号：" + id);
        return -1;
    }

    /// <summary>
    /// 取得副本进度（当前副本序号）；
    /// </summary>
    public string getDungeonProc()
    {
        // Scans from the last dungeon down to index 1 and returns the id of the highest unlocked
        // one. Index 0 is never tested; it is the default when nothing above it is unlocked.
        for (int i = _dungeons.Length - 1; i > 0; i--)
        {
            if (isDungeonUnlocked(i))
            {
                return _dungeons.getVal(i, _dungeons[_dungeons.Length - 1])._id;
            }
        }

        return _dungeons[0]._id;
    }

    /// <summary>
    /// 判断副本是否存档中已经通关指定星级
    /// </summary>
    public bool isDungeonClear(string dungeonId, int starLevel = 0)
    {
        // The check is strict. With the default starLevel 0, any earned star counts as cleared.
        // With reachStar 2, starLevel 1 gives true and starLevel 2 gives false.
        int reachStar = getCurrentDungeonStarLevel(dungeonId);
        if (starLevel < reachStar)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 获得当前副本完成率（不包含已达成的词条）
    /// </summary>
    public float getCurrentDungeonRate(string dungeonId)
    {
        // The result is completed shards over countable shards. Special shards and shards locked
        // above the current star count are left out of both numbers. Example: 10 shards, 2 special
        // and 3 locked, leaves a denominator of 5, and 4 completed gives 0.8.
        List<Data_DungeonShard> allShard = getDungeonShardCfgs(dungeonId);
        float count = 0;
        int currentReachStar = getCurrentDungeonStarLevel(dungeonId);
        int banNum = 0;
        int specialNum = 0;
        foreach (Data_DungeonShard shardCfg in allShard)
        {
            if (shardCfg._isSpecial)
            {
                specialNum++;
                // A shard is checked for special before its lock, so a special shard is counted
                // only in specialNum, never in banNum.
                continue;
            }

            if (shardCfg._unLockStar > currentReachStar)
            {
                banNum++;
                continue;
            }

            if (Game_SaveLoad.isDungeonShardComplete(shardCfg._id)) count++;
        }

        // This warning counts special shards among the unlocked ones, while the returned rate
        // subtracts them.
        if ((allShard.Count - banNum) < 3)
        {
            CommonCode.Ex.logError("副本等级没有配置词缀");
        }

        return count / (allShard.Count - banNum - specialNum);
    }

    public bool isDungeonUnlocked(string dungeonId)
    {
        // Strips "T" and converts to a 0-based index, so "T3" checks index 2.
        return isDungeonUnlocked(int.Parse(dungeonId.Replace("T", "")) - 1);
    }

    public bool isDungeonUnlocked(int dungeonId)
    {
        Data_Level dTemp = Inst.getDungeon(dungeonId);
        // There are two unlock rules. A positive _unlockOnGetStar compares against the stars
        // earned across all dungeons. Otherwise the saved reach level must be at least
        // _unlockOnClearLv - 1; for example, _unlockOnClearLv 10 unlocks at reach level 9.
        if (dTemp._unlockOnGetStar > 0)
        {
            return getTotalDunegonStars() >= dTemp._unlockOnGetStar;
        }

        return Game_SaveLoad.rwReachLevel >= Inst.getDungeon(dungeonId)._unlockOnClearLv - 1;
    }

    public string GetDungeonUnlockedName()
    {
        // Names are "T" plus the 1-based index. The scan runs from the highest index, and "T1" is
        // the answer when none is unlocked.
        for (int i = _rDungeonCount - 1; i >= 0; i--)
        {
            if (isDungeonUnlocked(i))
            {
                return "T" + (i + 1);
            }
        }

        return "T1";
    }

    public int getDungeonClearCount()
    {
        int count = 0;
        // Counts consecutive unlocked dungeons starting at index 1 and stops at the first locked
        // one. Example: with 5 dungeons where indexes 1 to 3 are unlocked and 4 is locked, the
        // count is 3. The Min below keeps it at most Length - 1.
        for (int i = 1; i < _dungeons.Length; i++)
        {
            if (!isDungeonUnlocked(i))
            {
                break;
            }

            count++;
        }

        count = Mathf.Min(count, _dungeons.Length - 1);
        return count;
    }

    /// <summary>
    /// 获取副本等级（0-3）
    /// </summary>
    /// <param name="Tn">副本id，如：T1</param>
    public int getCurrentDungeonStarLevel(string Tn)
    {
        // Ids with no dungeon config give 0 without reading the save.
        if (Inst.getDungeon(Tn) == null)
        {
            return 0;
        }
        else
        {
            return Game_SaveLoad.getDungeonStarLevel(Tn);
        }
    }

    public int getTotalDunegonStars()
    {
        int count = 0;
        int i = 0;
        while (i < _rDungeonCount)
        {
            // i is incremented before the id is built, so the ids summed run from T1 to
            // T{_rDungeonCount}.
            i++;
            count += Game_SaveLoad.getDungeonStarLevel($"T{i}");
        }

        return count;
    }

    /// <summary>
    /// 获取当前副本失败惩罚的分数比例
    /// </summary>
    public float getDungeonFailLoseScore(string Tn)
    {
        // The penalty applies to the configured start dungeon by exact id, or to any dungeon whose
        // number is at least _failLoseStartDungeon_int (parsed in loadExVals). Example: with start
        // "T3", T2 gives 0 while T3 and T5 give _loseScore.
        if (Tn == _exVals._failLoseStartDungeon) return _loseScore;
        if (int.Parse(Tn.Replace("T", "")) >= _exVals._failLoseStartDungeon_int)
        {
            return _loseScore;
        }

        return 0;
    }

    /// <summary>
    /// Fixed fraction returned by getDungeonFailLoseScore for penalised dungeons.
    /// </summary>
    float _loseScore = 0.5f;

    /// <summary>
    /// 刷新全部副本拥有的星级
    /// </summary>
    public void refreshAllDungeonStarLevel()
    {
        foreach (Data_Level dLevel in _dungeons)
        {
            refreshDungeonStarLevel(dLevel);
        }
    }

    /// <summary>
    /// 刷新指定副本拥有的星级，并返回当前星级
    /// </summary>
    public int refreshDungeonStarLevel(Data_Level dungeonCfg)
    {
        string id = dungeonCfg._id;
        // Only ids starting with "T" are rated, and 3 stars is the ceiling: a saved 3 or more
        // returns 3 without checking shards.
        if (id.isNull() || !id.StartsWith("T")) return 0;
        int currentStar = Game_SaveLoad.getDungeonStarLevel(id);
        if (currentStar >= 3) return 3;
        List<Data_DungeonShard> allShard = getDungeonShardCfgs(id);
        // The 0.999 threshold stands in for a rate of 1 despite float division. On promotion every
        // shard of the dungeon has its completion cleared, so the next star is earned from zero.
        // The higher star can also unlock shards with a larger _unLockStar.
        if (getCurrentDungeonRate(id) > 0.999f)
        {
            Game_SaveLoad.addDungeonStarLevel(id);
            foreach (Data_DungeonShard shard in allShard)
            {
                Game_SaveLoad.clearDungeonShardComplete(shard._id);
            }

            return currentStar + 1;
        }

        return currentStar;
    }

    /// <summary>
    /// 检查副本是否本次需要显示星级获取动画
    /// </summary>
    public bool getIsDungeonLevelStarComplete(string Tn)
    {
        return false;
    }

    #endregion

    #region Level-PassiveSummon

    public void editor_loadLevels()
    {
    }

    public ArenaIndex[] arenaIndexList => _arenaIndex;

    public string randArenaId(int arenaLv)
    {
        // Entries are weighted by _val, with each weight counted as at least 1 through max(1).
        // Example: weights 0 and 3 become 1 and 3, giving totals 1 and 4; a roll of 0 picks the
        // first key, and rolls 1 to 3 pick the second. A null arena entry returns null.
        ArenaIndex rW = _arenaIndex.getVal(arenaLv);
        if (rW == null) return null;
        int totalRate = 0;
        int[] rateBuf = new int[rW._indexList.Length];
        for (int i = 0; i < rW._indexList.Length; i++)
        {
            KeyValI dir = rW._indexList[i];
            totalRate += dir._val.max(1);
            rateBuf[i] = totalRate;
        }

        int rand = Random.Range(0, totalRate);
        for (int i = 0; i < rW._indexList.Length; i++)
        {
            if (rand < rateBuf[i])
            {
                return rW._indexList[i]._key;
            }
        }

        return null;
    }

    #endregion

    #region Level-DungeonShard

    [Header("——副本——")]
    [SerializeField] public Dungeon_shard _vals_dungeon;

    [SerializeField] Data_Level[] _dungeons;

    //内存里添加的副本进度
    public Dictionary<string, float> _dungeonProcessAdd { get; set; } = new Dictionary<string, float>();

    [SerializeField] ArenaIndex[] _arenaIndex;

    [Header("---arena---")]
    public Sprite[] _arenaLvIcon;
    public Sprite[] _arenaLvFrame;
    public Sprite _origIcFrame;
    public Sprite[] _arenaIcFrame;

    public string[] _arenaLvFrameName = new string[]
    {
        "jingJi_qingTongTouXiangKuang", "jingJi_baiYinTouXiangKuang", "jingJi_huangJinTouXiangKuang",
        "jingJi_boJinTouXiangKuang", "jingJi_zuanShiTouXiangKuang", "jingJi_daShiTouXiangKuang"
    };

    [Header("---equip---")]
    public Sprite[] _equipFrame;
    public Sprite[] _equipFrameSquare;

    public JalmeDex.UI_Refs _ui_refs;

    [SerializeField] public Data_DungeonShard[] _dungeonShards;

    public Data_DungeonShard getDungeonShard(string id)
    {
        return _dungeonShards.find((val) => val._id == id);
    }

    //获取某一关卡的词缀配置
    public List<Data_DungeonShard> getDungeonShardCfgs(string levelId)
    {
        // Returns every shard whose _belong matches, in config order, including special shards and
        // shards still locked by star level. getCurrentDungeonRate sorts those out itself.
        List<Data_DungeonShard> list = new List<Data_DungeonShard>();
        foreach (Data_DungeonShard shardCfg in _dungeonShards)
        {
            if (shardCfg._belong == levelId)
            {
                list.Add(shardCfg);
            }
        }

        return list;
    }

    //获取拥有的某一级别关卡的词缀数量
    public int getDunegonShardNums(string levelId)
    {
        // Sums the saved owned count of each shard belonging to the level, not the number of shard
        // configs.
        int count = 0;
        foreach (Data_DungeonShard shardCfg in _dungeonShards)
        {
            if (shardCfg._belong == levelId)
            {
                count += Game_SaveLoad.getDungeonShardNum(shardCfg._id);
            }
        }

        return count;
    }

    /// <summary>
    /// 循环随机副本（按照传入的key及val随机副本词缀）
    /// </summary>
    /// <param name="rateCfg">key 词缀，val 权重</param>
    public Data_DungeonShard randDungeonShard(KeyValI[] rateCfg)
    {
        // Takes the first of a one-element draw. A failed draw in getDungeonShards comes back as
        // null.
        Data_DungeonShard[] rt = randDungeonShards(rateCfg, 1);
        if (rt == null) return null;
        return rt[0];
    }

    /// <summary>
    /// 循环随机副本（按照传入的key及val随机副本词缀）
    /// </summary>
    public Data_DungeonShard[] randDungeonShards(KeyValI[] rateCfg, int count)
    {
        // First a dungeon key is chosen by weight (each at least 1), then all count shards are
        // drawn from that one dungeon. Example: T1=2 and T2=3 give totals 2 and 5, so rolls 0-1
        // pick T1 and 2-4 pick T2.
        int totalrate = 0;
        int[] rateBuf = new int[rateCfg.Length];
        for (int i = 0; i < rateCfg.Length; i++)
        {
            KeyValI dir = rateCfg[i];
            totalrate += dir._val.max(1);
            rateBuf[i] = totalrate;
        }

        int rand = Random.Range(0, totalrate);
        KeyValI r = new KeyValI();
        for (int i = 0; i < rateBuf.Length; i++)
        {
            int buf = rateBuf[i];
            if (rand < buf)
            {
                r = rateCfg[i];
                break;
            }
        }

        return getDungeonShards(r._key, count);
    }

    public Data_DungeonShard randDungeonShard(string Tn)
    {
        Data_DungeonShard[] rt = getDungeonShards(Tn, 1);
        if (rt == null)
        {
            return null;
        }

        return rt[0];
    }

    /// <summary>
    /// 按照权重随机副本词缀
    /// </summary>
    /// <param name="Tn">如：T1</param>
    public Data_DungeonShard[] getDungeonShards(string Tn, int count)
    {
        // The pool holds the dungeon's non-special shards whose _unLockStar is within the saved
        // star level. Each draw is independent, so the same shard can appear more than once.
        // Example: weights 5, 0, 5 give totals 5, 5, 10; rolls 0-4 pick the first and 5-9 the
        // third, while the zero-weight shard is never picked.
        int starLevel = Game_SaveLoad.getDungeonStarLevel(Tn);
        List<Data_DungeonShard> dungeonShardList = _dungeonShards.findAll((val) => val._belong == Tn && val._unLockStar <= starLevel && !val._isSpecial);
        int[] rateBuf = new int[dungeonShardList.Count];
        int totalWeight = 0;
        //计算权重池
        for (int i = 0; i < dungeonShardList.Count; i++)
        {
            Data_DungeonShard data = dungeonShardList[i];
            totalWeight += data._weight;
            rateBuf[i] = totalWeight;
        }

        Data_DungeonShard[] final = new Data_DungeonShard[count];
        int rand = 0;
        for (int i = 0; i < count; i++)
        {
            // With an empty pool, or all weights zero, the total is 0. Random.Range(0, 0) then
            // returns 0, nothing matches, and the whole call returns null after the log.
            rand = Random.Range(0, totalWeight);
            bool findIt = false;
            for (int j = 0; j < dungeonShardList.Count; j++)
            {
                int buf = rateBuf[j];
                if (rand < buf)
                {
                    final[i] = dungeonShardList[j];
                    findIt = true;
                    break;
                }
            }

            if (findIt == false)
            {
                Debug.LogError("没有随机出符合条件的词缀？？？？" + rand + "/" + totalWeight);
                return null;
            }
        }

        return final;
    }

    #endregion

    #region Perk
    [SerializeField] private Data_Perk[] _perks;

    private Dictionary<string, Data_Perk> _perkBuf;

    public Data_Perk[] getPerks()
    {
        return _perks;
    }

    public Data_Perk getPerk(string perkId)
    {
        // The lookup table is built once, on first call, from _perks. If ids repeat, the later
        // perk wins. Later changes to _perks are not reflected in it.
        if (_perkBuf == null)
        {
            _perkBuf = new Dictionary<string, Data_Perk>(_perks.Length);
            foreach (Data_Perk perk in _perks)
            {
                _perkBuf[perk._id] = perk;
            }
        }

        Data_Perk perkCfg = null;
        // Outside play mode the array is searched directly, so inspector edits to _perks show up
        // even though the cached table is stale.
        if (Application.isPlaying)
        {
            _perkBuf.TryGetValue(perkId, out perkCfg);
        }
        else
        {
            perkCfg = _perks.find((val) => val._id == perkId);
        }

        if (perkCfg == null)
        {
            Debug.Log("no perk : " + perkId);
        }

        return perkCfg;
    }

    #endregion

    #region Energy-ExVals

    void loadExVals(ValsFromFile _exValsCfg)
    {
        // Turns an id such as "T3" into 3 for the numeric comparison in getDungeonFailLoseScore.
        _exValsCfg._failLoseStartDungeon_int = int.Parse(_exValsCfg._failLoseStartDungeon.Replace("T", ""));
        _IAPPackCfgs.editor_loadCfgs(_exValsCfg);
        loadRandPropLvCfg(_exValsCfg._randPropLvCfgs);
        _exVals.load_exVals(_exValsCfg);
        _exVals._equipPower_Rate = Game_ExFunc.phaseEquipPowerCfg(_exValsCfg._equipPowerRate);
        _exVals._equipPower_updateRate = Game_ExFunc.phaseEquipPowerCfg(_exValsCfg._equipPowerUpdateRate);

        //加载碎片掉落配置
        {
            // Each entry has the form "name: key=val, key=val", and every piece is trimmed.
            // Example: "boss: T1=3, T2=1" gives name "boss" with two KeyValI entries. Values go
            // through int.Parse, so a non-numeric value throws.
            string[] cfgStr = _exValsCfg._shardDropCfgDatas;
            _cfgShardDrops = new CfgShardDrop[cfgStr.Length];
            for (int i = 0, l = cfgStr.Length; i < l; i++)
            {
                string[] nameAndDatas = cfgStr[i].Trim().Split(':');
                string[] kAndVs = nameAndDatas.getVal( 1).Trim().Split(',');
                _cfgShardDrops[i] = new CfgShardDrop();
                _cfgShardDrops[i]._name = nameAndDatas.getVal( 0).Trim();
                _cfgShardDrops[i]._shardDrop = new KeyValI[kAndVs.Length];
                for (int j = 0, m = kAndVs.Length; j < m; j++)
                {
                    string[] kAndV = kAndVs[j].Trim().Split('=');
                    _cfgShardDrops[i]._shardDrop[j] = new KeyValI();
                    _cfgShardDrops[i]._shardDrop[j]._key = kAndV.getVal(0);
                    _cfgShardDrops[i]._shardDrop[j]._val = int.Parse(kAndV.getVal(1));
                }
            }
        }

        loadSuitCfgs(_exValsCfg._suitRateStr);
    }

    #endregion

    #region HotFix 热更新配置

    /// <summary>
    /// 热更新Vals配置文件
    /// </summary>
    public void HotFixValsCfg()
    {
        // A file with content replaces the matching serialized config. No content keeps what the
        // asset holds. Monster extra-power data is applied only when it parses to a non-empty
        // array.
        string data = SingletonUnity<SG_HotFix>.Instance.SynRead("exVals.txt");

        if (data.isNotNull())
        {
            Ex.log("exvals 有热更新内容",Color.red);
            ValsFromFile val = JsonRW.loadStr<ValsFromFile>(data, false);
            loadExVals(val);
        }

        //热更新怪物能力配置文件
        data = SingletonUnity<SG_HotFix>.Instance.SynRead("exMons.txt");
        if (data.isNotNull())
        {
            Ex.log("exMons 有热更新内容",Color.red);
            Json_MonExPower[] val = JsonRW.loadStr<Json_MonExPower[]>(data, false);
            if (val != null && val.Length != 0)
            {
                _exVals.loadExMons(val);
            }
        }
    }
    #endregion

    #region Level-ExpLvUp

    [SerializeField] int[] _playerUpgradeExp;
    [SerializeField] int[] _weaponUpgradeExp;
    [SerializeField] Sprite[] _weaponTypeIcons;

    public int getPlayerUpgradeExp(int lv)
    {
        // lv is a 0-based index. Levels past the table reuse the last entry, so experience needs
        // stay flat beyond the configured range.
        if (lv < _playerUpgradeExp.Length) return _playerUpgradeExp[lv];
        else return _playerUpgradeExp[_playerUpgradeExp.Length - 1];
    }

    /// <summary>
    /// The maximum level equals the number of configured experience steps.
    /// </summary>
    public int getPlayerMaxLv()
    {
        return _playerUpgradeExp.Length;
    }

    public Sprite[] rWeaponTypeIcons => _weaponTypeIcons;

    /// <summary>
    /// Same lookup as the player table: levels past the end reuse the last weapon entry.
    /// </summary>
    public int getWeaponUpgradeExp(int lv)
    {
        if (lv < _weaponUpgradeExp.Length) return _weaponUpgradeExp[lv];
        else return _weaponUpgradeExp[_weaponUpgradeExp.Length - 1];
    }

    public int getWeaponMaxLv()
    {
        return _weaponUpgradeExp.Length;
    }

    #endregion

    #region Item-upgrade

    [SerializeField] Vals_ItemUpgrade _itemUpgrade;

    public int getItemUpgradeExp(eItemQuality qua, int lv)
    {
        return _itemUpgrade.getUpdateExp(qua, lv);
    }

    public int getItemExp(eItemQuality qua, int lv)
    {
        return _itemUpgrade.getSmeltExp(qua, lv);
    }

    public int getRuneUpgradeExp(int lv,bool isForced)
    {
        return _itemUpgrade.getRuneUpgradeExp(lv,isForced);
    }
    public int getRuneSmeltExp(int lv,bool isForced)
    {
        return _itemUpgrade.getRuneSmeltExp(lv,isForced);
    }
    /// <summary>
    /// Returns [level, leftover exp, progress ratio, exp still needed]. An item at the highest
    /// quality that is already at its level cap returns [maxLv, 0, 0f, 1f] without spending any
    /// experience.
    /// </summary>
    public object[] getItemUpgradeInfo(Game_ItemEquip_Save baseItemSave, int addExp)
    {
        //根据当前品质等级来增加exp
        if (baseItemSave._quality == Check.rMaxItemQuality)
        {
            int maxLv = Vals.getItemLvMax(Check.rMaxItemQuality);
            if (baseItemSave._lv >= maxLv)
            {
                return Vals.wrap(maxLv, 0, 0f, 1f);
            }
        }

        int lv = baseItemSave._lv;
        int exp = baseItemSave._exp + addExp;
        int needExp = 0;
        // Each pass spends one level's requirement. Example: level 2 with 30 exp plus 100 added,
        // needing 50 at level 2 and 60 at level 3, leaves 20 at level 4. If level 4 needs 70, the
        // result is [4, 20, 0.2857, 50]. Exp is only reduced while it is at least needExp, so the
        // loop can end only through the inner return.
        while (exp > -1)
        {
            needExp = getItemUpgradeExp(baseItemSave._quality, lv);
            if (exp < needExp)
            {
                return Vals.wrap(lv, exp, exp / (float)needExp, needExp - exp);
            }
            else
            {
                lv++;
                exp -= needExp;
            }
        }

        throw new UnityException("can't reach here!");
    }
    public object[] getRuneUpgradeInfo(int runeLv,int runeExp,int addExp,bool isForced)
    {
        // Rune version of the same stepping. A negative starting sum skips the loop and returns
        // null.
        int lv = runeLv;
        int exp = runeExp + addExp;
        int needExp = 0;
        while (exp > -1)
        {
            needExp = getRuneUpgradeExp(lv,isForced);
            if (exp < needExp)
            {
                return Vals.wrap(lv, exp, exp / (float)needExp, needExp - exp);
            }
            else
            {
                lv++;
                exp -= needExp;
            }
        }

        return null;
    }

    /// <summary>
    /// Costs are a flattened table with one row per forge quality and maxQid + 1 columns per row.
    /// Example: maxQid 5 gives 6 columns, so forge 2 with material 3 reads index 15. Out-of-range
    /// inputs return -1.
    /// </summary>
    public int getItemUpgradeCost(int forgeQuality ,int matQuality)
    {
        int maxQid = (int) Check.rMaxItemQuality;
        int perNum = maxQid + 1;
        int index = matQuality + (forgeQuality) * perNum;
        if (matQuality < 0 || matQuality > maxQid || index <0 || index >=_itemUpgradeCost.Length)
            return -1;
        return _itemUpgradeCost[index];
    }
    
     [SerializeField] ObscuredInt[] _itemUpgradeCost;
    #endregion

    #region ItemRandProp

    [SerializeField] Data_ItemRandProp[] _itemRandPropCfg;

    /// <summary>
    /// Fills the shared id cache if it is empty. It returns the serialized array itself, so changes
    /// callers make to its entries affect later lookups.
    /// </summary>
    public Data_ItemRandProp[] itemRandPropCfg
    {
        get
        {
            // The id cache is static, so it is shared across instances and built on first use.
            if (_itemRandPropBuf == null)
            {
                _itemRandPropBuf = new Hashtable(128);
                foreach (var cfg in _itemRandPropCfg)
                {
                    _itemRandPropBuf[cfg._id] = cfg;
                }
            }

            return _itemRandPropCfg;
        }
    }

    public Data_ItemRandProp getItemRandProp(string id)
    {
        if (_itemRandPropBuf == null)
        {
            _itemRandPropBuf = new Hashtable(128);
            foreach (var cfg in _itemRandPropCfg)
            {
                _itemRandPropBuf[cfg._id] = cfg;
            }
        }

        // The Hashtable indexer gives null for an unknown id, and the as-cast passes that null
        // through.
        return _itemRandPropBuf[id] as Data_ItemRandProp;
    }

    /// <summary>
    /// Props needing a higher quality than allowed are removed. With a type given, props with an
    /// empty _allowType match every type. With no type, props tagged "sp" are removed. Draws are
    /// weighted and without replacement. Taking a prop with an _spName removes every _spName prop,
    /// itself included, so at most one appears. The result can be shorter than num when the pool
    /// runs out.
    /// </summary>
    public Data_ItemRandProp[] genItemRandProps(int num, string allowType = "", eItemQuality allowQuaility = eItemQuality.normal)
    {
        List<Data_ItemRandProp> tmp = new List<Data_ItemRandProp>(_itemRandPropCfg);
        if (allowType.isNotNull())
        {
            tmp.RemoveAll(val =>
            {
                if (allowQuaility < val._allowQuality) return true;
                if (val._allowType.isNull()) return false;
                return !allowType.hasMatchWords(val._allowType);
            });
        }
        else
        {
            tmp.RemoveAll(val =>
            {
                if (allowQuaility < val._allowQuality) return true;
                return val._allowType.hasMatchWords("sp");
            });
        }

        List<Data_ItemRandProp> final = new List<Data_ItemRandProp>(num);
        while (final.Count < num && tmp.Count > 0)
        {
            // Weights include any bonuses added by onCalItemRandProWeightMulAddEvent handlers for
            // this equip type.
            int randI = getRandIndex(allowType, tmp);
            Data_ItemRandProp randCfg = tmp[randI];
            if (randCfg._spName.isNull())
            {
                final.Add(randCfg);
                tmp.RemoveAt(randI);
            }
            else
            {
                final.Add(randCfg);
                tmp.RemoveAll(val => val._spName.isNotNull());
            }
        }

        return final.ToArray();
    }

    public Data_ItemRandProp[] getAllItemRandProps(string allowType = "", eItemQuality allowQuality = eItemQuality.normal, string[] ignoreIds = null,
        eSmeltRandPropTag tag = eSmeltRandPropTag.all)
    {
        // If any ignored id is a special (_spName) prop, every special prop is excluded, so a
        // second one cannot be offered.
        if (ignoreIds == null) ignoreIds = new string[0];
        bool admitSpProp = true;
        foreach (var id in ignoreIds)
        {
            if (getItemRandProp(id)._spName.isNotNull())
            {
                admitSpProp = false;
                break;
            }
        }

        List<Data_ItemRandProp> tmp = new List<Data_ItemRandProp>(_itemRandPropCfg);

        if (!admitSpProp)
        {
            tmp.RemoveAll(val => val._spName.isNotNull());
        }

        //根据筛选词条名单筛选词条
        if (tag != eSmeltRandPropTag.all)
        {
            List<Data_ItemRandProp> tempList = new List<Data_ItemRandProp>();
            foreach (var itemRandProp in tmp)
            {
                if (itemRandProp._tag.isNotNull())
                {
                    foreach (var itemTag in itemRandProp._tag.Split(','))
                    {
                        if (itemTag == tag.ToString())
                        {
                            tempList.Add(itemRandProp);
                        }
                    }
                }
            }

            tmp = tempList;
        }

        // Same quality and type rules as genItemRandProps, plus removal of the ignored ids. The
        // survivors are returned as a list, not a draw.
        if (allowType.isNotNull())
        {
            tmp.RemoveAll(val =>
            {
                if (ignoreIds.contains(val._id)) return true;
                if (allowQuality < val._allowQuality) return true;
                if (val._allowType.isNull()) return false;
                return !allowType.hasMatchWords(val._allowType);
            });
        }
        else
        {
            tmp.RemoveAll(val =>
            {
                if (ignoreIds.contains(val._id)) return true;
                if (allowQuality < val._allowQuality) return true;
                return val._allowType.hasMatchWords("sp");
            });
        }

        if (tmp.Count < 1)
            return new Data_ItemRandProp[0];

        getRandIndex(allowType, tmp);

        return tmp.ToArray();
    }

    /// <summary>
    /// Single weighted pick under the same filters as getAllItemRandProps, or null when nothing
    /// survives. The tag loop stops at the first matching tag, so each prop is added once.
    /// </summary>
    public Data_ItemRandProp genItemRandProps(string allowType = "", eItemQuality allowQuality = eItemQuality.normal, string[] ignoreIds = null, eSmeltRandPropTag tag = eSmeltRandPropTag.all)
    {
        if (ignoreIds == null) ignoreIds = new string[0];
        bool admitSpProp = true;
        foreach (var id in ignoreIds)
        {
            if (getItemRandProp(id)._spName.isNotNull())
            {
                admitSpProp = false;
                break;
            }
        }

        List<Data_ItemRandProp> tmp = new List<Data_ItemRandProp>(_itemRandPropCfg);
        if (!admitSpProp)
        {
            tmp.RemoveAll(val => val._spName.isNotNull());
        }

        //根据筛选词条名单筛选词条
        if (tag != eSmeltRandPropTag.all)
        {
            List<Data_ItemRandProp> tempList = new List<Data_ItemRandProp>();
            foreach (var itemRandProp in tmp)
            {
                if (itemRandProp._tag.isNotNull())
                {
                    foreach (var itemTag in itemRandProp._tag.Split(','))
                    {
                        if (itemTag == tag.ToString())
                        {
                            tempList.Add(itemRandProp);
                            break;
                        }
                    }
                }
            }

            tmp = tempList;
        }

        if (allowType.isNotNull())
        {
            tmp.RemoveAll(val =>
            {
                if (ignoreIds.contains(val._id)) return true;
                if (allowQuality < val._allowQuality) return true;
                if (val._allowType.isNull()) return false;
                return !allowType.hasMatchWords(val._allowType);
            });
        }
        else
        {
            tmp.RemoveAll(val =>
            {
                if (ignoreIds.contains(val._id)) return true;
                if (allowQuality < val._allowQuality) return true;
                return val._allowType.hasMatchWords("sp");
            });
        }

        if (tmp.Count < 1)
            return null;
        //得到条目比重
        int randI = getRandIndex(allowType, tmp);

        return tmp[randI];
    }

    /// <summary>
    /// Each subscriber returns an additive weight bonus for an (equip type, prop id) pair.
    /// </summary>
    public static event Func<string, string, float> onCalItemRandProWeightMulAddEvent;

    //算出随机词条比重的加成（key-词条ID, val-比重加成） 比重加成是 每项加成比重相加
    static float CalItemRandPropWeightMul(string equipType, string id)
    {
        // Starts at 1 and adds every handler's return. Walking GetInvocationList is needed because
        // invoking a multicast delegate directly yields only the last handler's value. Example:
        // handlers returning 0.5 and 0.25 give 1.75.
        float weightMul = 1;
        if (onCalItemRandProWeightMulAddEvent != null)
        {
            foreach (var d in onCalItemRandProWeightMulAddEvent.GetInvocationList())
            {
                weightMul += (float)d.DynamicInvoke(equipType, id);
            }
        }

        return weightMul;
    }


    /// <summary>
    /// Reused scratch list of running totals, cleared on each getRandIndex call. Overlapping calls
    /// on one instance would overwrite each other's totals.
    /// </summary>
    List<float> _tempWeightList = new List<float>();

    /// <summary>
    /// Builds running totals of weight times bonus, then rolls a float below or equal to the total.
    /// Example: weights 2 and 1 with bonus 1 give 2 and 3; a roll of 1.5 gives index 0, and 2.5
    /// gives index 1. When no total exceeds the roll, which includes a roll equal to the total,
    /// index 0 is returned.
    /// </summary>
    int getRandIndex(string equipType, List<Data_ItemRandProp> list)
    {
        float total = 0;
        _tempWeightList.Clear();
        for (int i = 0; i < list.Count; i++)
        {
            Data_ItemRandProp val = list[i];
            float itemWeight = CalItemRandPropWeightMul(equipType, val._id); //算出词条比重的加成
            total += val._weight * itemWeight;
            _tempWeightList.Add(total);
        }

        float randV = Random.Range(0f, total);
        for (int i = 0, l = _tempWeightList.Count; i < l; i++)
        {
            if (randV < _tempWeightList[i])
            {
                return i;
            }
        }

        return 0;
    }

    // 按品质随机词条等级
    public int genRandPropLv(eItemQuality itemQuality)
    {
        // Finds the config whose _id equals the quality's enum name. Its _lvRate entries are read
        // as probabilities and summed until they exceed a roll in [0, 1]. Example: [0.6, 0.3, 0.1]
        // with a roll of 0.75 gives level index 1. An unmatched quality, or rates whose sum stays
        // below the roll, gives 0.
        foreach (randPropLvCfg cfg in _randPropLvCfg)
        {
            if (cfg._id == itemQuality.ToString())
            {
                var randNum = UnityEngine.Random.Range(0f, 1f);
                var weight = 0f;
                for (int i = 0; i < cfg._lvRate.Length; i++)
                {
                    weight += cfg._lvRate[i];
                    if (weight > randNum)
                    {
                        return i;
                    }
                }
            }
        }

        return 0;
    }

    [SerializeField] randPropLvCfg[] _randPropLvCfg;

    void loadRandPropLvCfg(string[] resStr)
    {
        // Each line is "qualityName r0 r1 ...", separated by spaces. Rates are written into the
        // _lvRate array that randPropLvCfg provides, so it must have room for every rate on the
        // line.
        _randPropLvCfg = new randPropLvCfg[resStr.Length];
        for (int i = 0; i < resStr.Length; i++)
        {
            var elem = resStr[i];
            var cfg = new randPropLvCfg();
            string[] datas = elem.Split(' ');
            cfg._id = datas[0];
            for (int j = 1; j < datas.Length; j++)
            {
                cfg._lvRate[j - 1] = float.Parse(datas[j]);
            }

            _randPropLvCfg[i] = cfg;
        }
    }


    //词条热更
    public void HotFixItemRandPropUpCfg()
    {
        // Each JSON entry replaces the config with the same _id or is appended as a new one.
        // Entries absent from the file keep their serialized values.
        string randPropStr = SingletonUnity<SG_HotFix>.Instance.SynRead("cfg\\Fix\\item_randProps.txt");
        if (randPropStr.isNotNull())
        {
            Json_ItemRandProp[] TmpCfgList = JsonRW.loadStr<Json_ItemRandProp[]>(randPropStr, false);
            for (int i = 0; i < TmpCfgList.Length; i++)
            {
                var val = TmpCfgList[i];
                var cfg = new Data_ItemRandProp();

                cfg._id = val._id;
                cfg._spName = val._spName;

                cfg._allowType = val._allowType;
                cfg._allowQuality = val._allowQuality.toEnum<eItemQuality>(val._id);
                cfg._modType = val._modType;
                cfg._op = val._op;
                cfg._bindSkillName = val._bindSkillName;
                // The JSON stores this flag as an int, and only 1 counts as true.
                cfg._isBindCurrentSkill = val._isBindCurrentSkill == 1;
                cfg._weight = val._weight;
                cfg._desc = val._desc;
                cfg._tag = val._tag;
                cfg._valInterval = val._valInterval;

                // Ranges are written as "(min max)(min max)". Dropping the last character,
                // removing "(" and splitting on ")" turns "(1 5)(2 8)" into ["1 5", "2 8"]. Each
                // pair becomes a ValMinMax, with 0 and 1 as defaults for missing values.
                string rangeStr = val._valRange.Remove(val._valRange.Length - 1);
                rangeStr = rangeStr.Replace("(", "");
                string[] dataSplit = rangeStr.Split(')');
                ValMinMax[] valRange = new ValMinMax[dataSplit.Length];
                for (int j = 0; j < valRange.Length; j++)
                {
                    string[] mD = dataSplit[j].Split(' ');
                    // Array covariance lets the string[] be read through the object[]
                    // getVal<float> overload, which takes a default per slot.
                    object[] mDTemp = mD;

                    float min = mDTemp.getVal<float>(0, 0f);

                    float max = mDTemp.getVal<float>(1, 1f);
                    valRange[j]= new ValMinMax(min, max);
                }

                cfg._valRange = valRange;

                // Generation ranges use the same bracket format but carry a third value, an added
                // weight (default 1), stored as Vector3(min, max, weight).
                string genRange = val._valGenRange.Remove(val._valGenRange.Length - 1);
                genRange = genRange.Replace("(", "");
                string[] genDataSplit = genRange.Split(')');
                Vector3[] valGenRange = new Vector3[genDataSplit.Length];
                for (int j = 0; j < valGenRange.Length; j++)
                {
                    string[] mD = genDataSplit[j].Split(' ');
                    object[] mDTemp = mD;

                    float min = mDTemp.getVal<float>(0, 0f);

                    float max = mDTemp.getVal<float>(1, 1f);

                    float addW = mDTemp.getVal<float>(2, 1f);

                    valGenRange[j] = new Vector3(min, max, addW);
                }

                cfg._valGenRange = valGenRange;

                // A replacement keeps the array slot. An append copies everything into a new array
                // one element longer.
                int index = _itemRandPropCfg.findIndex((prop) => { return prop._id == cfg._id; });
                if (index >= 0)
                {
                    _itemRandPropCfg[index] = cfg;
                }
                else
                {
                    Data_ItemRandProp[] buf = new Data_ItemRandProp[_itemRandPropCfg.Length + 1];
                    Array.Copy(_itemRandPropCfg, buf, _itemRandPropCfg.Length);
                    buf[buf.Length - 1] = cfg;
                    _itemRandPropCfg = buf;
                }
            }

            // Clears the shared id cache so the next getItemRandProp rebuilds it from the updated
            // array.
            _itemRandPropBuf = null;
        }
    }

    public Data_SuitCfgs _suitCfgs = new Data_SuitCfgs();

    // 加载套装配置
    public void loadSuitCfgs(string genCfgStr)
    {
        _suitCfgs.loadCfg(genCfgStr);
    }

    #endregion

    #region Loot

    static Hashtable _itemRandPropBuf;

    [SerializeField]
    public Data_Loot[] _loot;

    public Vals_LootEx _lootEx;

    [SerializeField] Data_Shop[] _shop;

    /// <summary>
    /// 关卡商人的配置
    /// </summary>
    public Data_Shop getShopCfg(int levelIndex)
    {
        // Returns the last shop whose 1-based _levelStart is at or below the level, so _shop needs
        // ascending starts. Example: starts 1, 10, 20 with levelIndex 12 pick the second shop.
        // Index 0 is the fallback.
        for (int i = _shop.Length - 1; i > -1; i--)
        {
            if (levelIndex >= _shop[i]._levelStart - 1)
            {
                return _shop[i];
            }
        }

        return _shop[0];
    }

    /// <summary>
    /// 刷新关卡商人的内容
    /// </summary>
    /// <param name="banFree">是否禁止随机物品</param>
    public void randShopSales(int levelIndex, bool banFree = false)
    {
        // Previous sales are discarded and the new list is written to Game_SaveLoad.rShopSales.
        // Keys are a generated equip or rune id, or else the item name or season item ID. Each
        // value is [encoded gold cost, gem cost, count]. Sold names are appended to the saved
        // comma-separated ban string, and the save is written at the end.
        Game_SaveLoad.rShopSales.Clear();
        List<Data_ShopSale> list = getShopCfg(levelIndex).randSales(banFree);
        string banStr = Game_SaveLoad.rwShopBanItme;
        foreach (var saleCfg in list)
        {
            GameObject loaded = saleCfg._pfb.loaded;
            if (loaded)
            {
                Game_Item itemCfg = loaded.GetComponent<Game_Item>();
                if (banStr.isNull())
                {
                    banStr = itemCfg.name;
                }
                else
                {
                    banStr = banStr + "," + itemCfg.name;
                }

                if (itemCfg.rType == eItemType.equip)
                {
                    string id = Game_ItemEquip.genNewEquip(itemCfg.name, saleCfg._lv, saleCfg._quality,
                        (itemCfg as Game_ItemEquip).rSubType, saleCfg._dropItemPowerCfg, null);
                    // Gold cost is stored encoded by Sec_Bit with the same constant in every
                    // branch. Code reading rShopSales has to decode with that constant.
                    object[] val = Vals.wrap(
                        Sec_Bit.encode((int)saleCfg._cost, 1933332497),
                        saleCfg._costGem,
                        saleCfg._count
                    );
                    Game_SaveLoad.rShopSales[id] = val;
                }
                else if (itemCfg.rType == eItemType.rune)
                {
                    string id = Game_ItemRune.genNewRune(itemCfg.name, saleCfg._lv);
                    object[] val = Vals.wrap(
                        Sec_Bit.encode((int)saleCfg._cost, 1933332497),
                        saleCfg._costGem,
                        saleCfg._count
                    );
                    Game_SaveLoad.rShopSales[id] = val;
                }
                else
                {
                    object[] val = Vals.wrap(
                        Sec_Bit.encode((int)saleCfg._cost, 1933332497),
                        saleCfg._costGem,
                        saleCfg._count
                    );
                    Game_SaveLoad.rShopSales[itemCfg.name] = val;
                }
            }
            else if (Vals_Season.Inst.getAllS1BuffItems().FindIndex((val) => val.ID == saleCfg._itemID) >= 0)
            {
                if (banStr.isNull())
                {
                    banStr = saleCfg._itemID;
                }
                else
                {
                    banStr = banStr + "," + saleCfg._itemID;
                }

                object[] val = Vals.wrap(
                    Sec_Bit.encode((int)saleCfg._cost, 1933332497),
                    saleCfg._costGem,
                    saleCfg._count
                );
                Game_SaveLoad.rShopSales[saleCfg._itemID] = val;
            }
        }

        Game_SaveLoad.rwShopBanItme = banStr;
        // The refresh hint is raised only for normal refreshes; banFree refreshes leave it alone.
        if (!banFree)
        {
            Game_SaveLoad.rwShopRefreshHint = true;
        }

        Game_SaveLoad.save(false);
    }

    #endregion

    #region Loot

    [SerializeField] Data_SeasonLoot[] _seasonLoot;

    public Data_SeasonLoot[] rSeasonLoot => _seasonLoot;

    public string getLootId(string rawStr)
    {
        // The loot id is the first space-separated token, and an empty string comes back when
        // there is none.
        string[] rawData = rawStr.Split(' ');
        return rawData.getVal(0, "");
    }

    /// <summary>
    /// 获取loot中的物品
    /// </summary>
    /// <param name="isType">是否只取指定类型</param>
    public Game_Item[] GetLootItem(string lootId, bool isType = true, eItemType itemType = eItemType.equip)
    {
        // Collects items from refs whose prefab has a Game_Item, filtered to itemType when isType
        // is set. A missing loot, or an empty result, gives null.
        Data_Loot cfg = _loot.find((val) => val._id == lootId);

        if (cfg == null)
        {
            Debug.LogError($"没有找到{lootId}");
            return null;
        }

        List<Game_Item> items = new List<Game_Item>();
        foreach (RandRef itemRef in cfg._itemList._refList)
        {
            Game_Item item = itemRef._objType.loaded.GetComponent<Game_Item>();
            if (item != null)
            {
                if (isType)
                {
                    if (item.rType == itemType)
                    {
                        items.Add(item);
                    }
                }
                else
                {
                    items.Add(item);
                }
            }
        }

        if (items.Count == 0)
        {
            return null;
        }

        return items.ToArray();
    }

    /// <summary>
    /// 掉落装备
    /// </summary>
    public Game_Item[] GetLootItem(eItemType type, LootType lootTyp, bool isUnlock)
    {
        List<Game_Item> itemList = new List<Game_Item>();
        // Keeps loots of the given type. With isUnlock, a loot also needs _unlockLevel - 1 at or
        // below the endless record. Example: a record of 9 admits _unlockLevel 10 but not 11.
        List<Data_Loot> list = _loot.findAll(
            (val) => val._type == lootTyp && (!isUnlock || !(Game_SaveLoad.rwEndlessRecordLevel < val._unlockLevel - 1))
        );
        if (list.Count <= 0)
        {
            Debug.LogError("没有找到随机装备！");
            return null;
        }

        foreach (Data_Loot lootCfg in list)
        {
            foreach (RandRef itemRef in lootCfg._itemList._refList)
            {
                if (itemRef == null || itemRef._objType == null) continue;
                Game_Item item = itemRef._objType.loaded.GetComponent<Game_Item>();
                if (item == null)
                {
                    continue;
                }

                if (item.rType == type)
                {
                    // An item listed in several loots is returned once.
                    if (itemList.IndexOf(item) < 0)
                    {
                        itemList.Add(item);
                    }
                }
            }
        }

        if (itemList.Count == 0)
        {
            return null;
        }

        return itemList.ToArray();
    }

    /// <summary>
    /// 掉落装备
    /// </summary>
    public Game_Item[] randLoot(int count, eItemType type, LootType lootType, bool isUnlock)
    {
        // Each draw rebuilds the weighted list, so the same item can come out more than once. A
        // draw with no weight returns at once, leaving the later slots null.
        Game_Item[] final = new Game_Item[count];
        int count_ = 0;
        List<Data_Loot> list = _loot.findAll(
            (val) => val._type == lootType && (!isUnlock || !(Game_SaveLoad.rwEndlessRecordLevel < val._unlockLevel - 1))
        );
        if (list.Count <= 0)
        {
            Debug.LogError("没有找到随机装备！");
            return final.ToArray();
        }

        for (int c = 0; c < count; c++)
        {
            int rateTotal = 0;
            var rates = new List<KeyValuePair<int, Game_Item>>(128);
            foreach (Data_Loot lootCfg in list)
            {
                foreach (RandRef itemRef in lootCfg._itemList._refList)
                {
                    if (itemRef == null || itemRef._objType == null) continue;
                    Game_Item item = itemRef._objType.loaded.GetComponent<Game_Item>();
                    Game_Item buf = item;
                    if (type != buf.rType) continue;
                    rateTotal += itemRef._rate;
                    KeyValuePair<int, Game_Item> kVTemp = new KeyValuePair<int, Game_Item>(rateTotal, item);
                    rates.Add(kVTemp);
                }
            }

            if (rateTotal == 0)
            {
                return final.ToArray();
            }

            int finalRate = Ex.rand(0, rateTotal);
            // Takes the first entry whose running total is above the roll, so each item's share
            // equals its _rate over the total.
            KeyValuePair<int, Game_Item> kV = rates.Find(val => finalRate < val.Key);
            final[count_++] = kV.Value;
        }

        return final.ToArray();
    }

    /// <summary>
    /// 过滤已有装备并生成对应
    /// </summary>
    public Game_Item[] GetLootItems(Game_Item[] bands, LootType lootTyp, bool onlyEquip = true)
    {
        // Gathers items over every equip-type value, null_dontHave included, and removes repeats
        // across the per-type results.
        List<Game_Item> itemList = new List<Game_Item>();
        foreach (eItemEquipType equipType in Enum.GetValues(typeof(eItemEquipType)))
        {
            Game_Item[] temp = GetLootItems(bands, lootTyp, equipType, onlyEquip);
            if (temp == null) continue;
            foreach (Game_Item item in temp)
            {
                if (!itemList.Contains(item))
                {
                    itemList.Add(item);
                }
            }
        }

        return itemList.ToArray();
    }

    public Game_Item[] GetLootItems(Game_Item[] bands, LootType lootTyp, eItemEquipType curEqType, bool onlyEquip = true)
    {
        List<Game_Item> itemList = new List<Game_Item>();
        List<string> bandsRes = new List<string>();
        // The rGameName of each band item is compared against each ref's rResName to exclude items
        // already held.
        if (bands != null && bands.Length > 0)
        {
            foreach (Game_Item item in bands)
            {
                if (item == null) continue;
                if (!bandsRes.Contains(item.rGameName))
                {
                    bandsRes.Add(item.rGameName);
                }
            }
        }

        List<Data_Loot> list = _loot.findAll((val) => val._type == lootTyp);
        
        if (list.Count <= 0)
        {
            Debug.LogError("没有找到随机装备！");
            return null;
        }
        
        foreach (Data_Loot lootCfg in list)
        {
            foreach (RandRef itemRef in lootCfg._itemList._refList)
            {
                // With onlyEquip, refs with a resource name lacking "equip_" are skipped. Refs
                // with an empty name still pass.
                if (onlyEquip && itemRef._objType.rResName.isNotNull() && !itemRef._objType.rResName.Contains("equip_")) continue;
                if (bandsRes != null && bandsRes.Contains(itemRef._objType.rResName)) continue;
                Game_Item item = itemRef._objType.loaded.GetComponent<Game_Item>();
                Game_ItemEquip buf = item as Game_ItemEquip; 
                eItemEquipType bufEqType = buf != null ? buf.rEquipType : eItemEquipType.null_dontHave;
                // A specific curEqType must match exactly. With null_dontHave, only two-handed
                // equipment and items that are not equipment are kept.
                if (curEqType != eItemEquipType.null_dontHave)
                {
                    if (bufEqType != curEqType) continue;
                }
                else if (bufEqType != eItemEquipType.hand_two && eItemEquipType.null_dontHave != bufEqType)
                {
                    continue;
                }

                if (!itemList.Contains(item))
                {
                    itemList.Add(item);
                }
            }
        }

        return itemList.ToArray();
    }

    /// <summary>
    /// Weighted draws with repeats, under the same band, equip-only and equip-type filters as
    /// GetLootItems. Null is returned if the loot type is missing or any draw has no weight.
    /// </summary>
    public Game_Item[] randLoot(Game_Item[] bands, int count, int bandId, LootType lootTyp, eItemEquipType curEqType, bool onlyEquip = true)
    {
        Game_Item[] final = new Game_Item[count];
        int count_ = 0;
        List<string> bandsRes = new List<string>();
        if (bands.Length > 0)
        {
            foreach (Game_Item item in bands)
            {
                if (item == null) continue;
                if (!bandsRes.Contains(item.rGameName))
                {
                    bandsRes.Add(item.rGameName);
                }
            }
        }

        List<Data_Loot> list = _loot.findAll((val) => val._type == lootTyp);
        if (list.Count <= 0)
        {
            Debug.LogError("没有找到随机装备！");
            return null;
        }

        for (int c = 0; c < count; c++)
        {
            int rateTotal = 0;
            var rates = new List<KeyValuePair<int, Game_Item>>(128);
            foreach (Data_Loot lootCfg in list)
            {
                foreach (RandRef itemRef in lootCfg._itemList._refList)
                {
                    if (onlyEquip && itemRef._objType.rResName.isNotNull() && !itemRef._objType.rResName.Contains("equip_")) continue;
                    if (bandsRes != null && bandsRes.Contains(itemRef._objType.rResName)) continue;
                    Game_Item item = itemRef._objType.loaded.GetComponent<Game_Item>();
                    Game_ItemEquip buf = item as Game_ItemEquip;
                    eItemEquipType bufEqType = buf != null ? buf.rEquipType : eItemEquipType.null_dontHave;
                    if (curEqType != eItemEquipType.null_dontHave)
                    {
                        if (bufEqType != curEqType) continue;
                    }
                    else if (bufEqType != eItemEquipType.hand_two && eItemEquipType.null_dontHave != bufEqType)
                    {
                        continue;
                    }

                    rateTotal += itemRef._rate;
                    KeyValuePair<int, Game_Item> kVTemp = new KeyValuePair<int, Game_Item>(rateTotal, item);
                    rates.Add(kVTemp);
                }
            }

            if (rateTotal == 0)
            {
                return null;
            }

            int finalRate = Ex.rand(0, rateTotal);
            KeyValuePair<int, Game_Item> kV = rates.Find(val => finalRate < val.Key);
            final[count_++] = kV.Value;
        }

        return final;
    }

    /// <summary>
    /// Draws from the "allUnlockLoot" pool, excluding resources already held or drawn. When the
    /// pool is exhausted, the exclusions shrink to this call's earlier draws, the pack's saved
    /// bands are cleared, and the draw is retried once. If that also fails, the loop stops and the
    /// remaining slots stay null.
    /// </summary>
    public RefGameObject[] randLoot(RefGameObject[] bands, int count, int bandId, bool onlyEquip = true)
    {
        RefGameObject[] final = new RefGameObject[count];

        // 在这里过滤重复的掉落物 -----
        List<string> savedEquipRes = new List<string>();
        if (bands.Length > 0)
        {
            foreach (RefGameObject band in bands)
            {
                if (band == null) continue;
                if (!savedEquipRes.Contains(band.rResName))
                {
                    savedEquipRes.Add(band.rResName);
                }
            }
        }

        string id = "allUnlockLoot";
        List<string> neverBans = new List<string>();
        for (int i = 0; i < count; i++)
        {
            // A rate of 0 means the roll in randLoot never passes, so the draw always uses the
            // unlocked Main loots. Because the ban list is non-null, the main loot id stays in
            // that pool.
            RefGameObject itemCfg = randLoot(id, 0, onlyEquip, savedEquipRes);
            if (itemCfg != null)
            {
                final[i] = itemCfg;
                savedEquipRes.Add(itemCfg.rResName);
                neverBans.Add(itemCfg.rResName);
            }
            else if (savedEquipRes.Count > 0)
            {
                //万不得已的情况下，允许重复刷出之前的装备
                savedEquipRes.Clear();
                foreach (string res in neverBans)
                {
                    savedEquipRes.Add(res);
                }

                Game_SaveLoad.clearEquipPackBands(bandId);
                itemCfg = randLoot(id, 0, onlyEquip, savedEquipRes);
                if (itemCfg == null)
                {
                    Debug.LogError("没有找到随机装备！");
                    break;
                }

                final[i] = itemCfg;
                savedEquipRes.Add(itemCfg.rResName);
            }
            else
            {
                Debug.LogError("没有找到随机装备！");
                break;
            }
        }

        return final;
    }

    /// <summary>
    /// 根据权重随机loot中的物品
    /// </summary>
    /// <param name="lootName">首项为lootId，以空格分隔</param>
    public RefGameObject RandLootItem(string lootName)
    {
        // Only the first space-separated token names the loot. Refs whose prefab is not loaded are
        // skipped before weighting.
        string[] rawData = lootName.Split(' ');
        Data_Loot loot = _loot.find((val) => val._id == rawData[0]);
        if (loot == null)
        {
            Debug.LogError("没有找到Loot！");
            return null;
        }
        int rateTotal = 0;
        List<KeyValuePair<int, RefGameObject>> rates = new List<KeyValuePair<int, RefGameObject>>(128);
        foreach (RandRef refGameObject in loot._itemList._refList)
        {
            if (refGameObject._objType.loaded == null) continue;
            RefGameObject cfg = refGameObject._objType;
            if (cfg == null) continue;
            rateTotal += refGameObject._rate;
            KeyValuePair<int, RefGameObject> kVTemp = new KeyValuePair<int, RefGameObject>(rateTotal, cfg);
            rates.Add(kVTemp);
        }

        if (rateTotal == 0)
        {
            return null;
        }

        int finalRate = Ex.rand(0, rateTotal);
        KeyValuePair<int, RefGameObject> kV = rates.Find(val => finalRate < val.Key);
        return kV.Value;
    }

    public RefGameObject randLoot(string rawStr, bool onlyEquip = false, List<string> bandItemNames = null)
    {
        // The raw form is "lootId rate", and rate defaults to 0.5. Endless and dungeon levels
        // ignore it and draw from "allUnlockLoot" with rate 0 and season loot banned.
        string[] rawData = rawStr.Split(' ');
        string mainLootId = rawData.getVal(0, "");
        object[] rawObjs = rawData;
        float rate = rawObjs.getVal<float>(1, 0.5f); //通关后的随机权重
        var banSeason = false;
        if (Game_Level.rIsInLevel && Game_Level.rwInst.rIsInfinite)
        {
            mainLootId = "allUnlockLoot";
            rate = 0;
            banSeason = true;
        }
        else if (Check.isDungeonLevel)
        {
            mainLootId = "allUnlockLoot";
            rate = 0;
            banSeason = true;
        }

        return randLoot(mainLootId, rate, onlyEquip, bandItemNames, banSeason);
    }

    /// <summary>
    /// 随机掉落
    /// </summary>
    /// <param name="onlyEquip">是否只在装备中随机</param>
    public RefGameObject randLoot(string mainLootId, float rate, bool onlyEquip, List<string> bandItemNames = null, bool banSeason = false)
    {
        //先判断是否随机到己有装备的必掉组
        List<Data_Loot> list = null;
        // With probability rate, and only when no ban list is given, the draw uses just the main
        // loot. Otherwise it uses every unlocked Main-type loot and drops the main loot itself
        // when there is no ban list. Example: rate 0.5 sends about half the calls to the main
        // loot.
        if ((UnityEngine.Random.Range(0f, 1f) < rate) && (bandItemNames == null))
        {
            Data_Loot myLoot = _loot.find((val) => val._id.Equals(mainLootId));
            if (myLoot == null)
            {
                return null;
            }

            list = new List<Data_Loot>();
            list.Add(myLoot);
        }
        else
        {
            list = new List<Data_Loot>(_loot);
            list.RemoveAll((val) =>
            {
                //目前过滤方式是屏蔽当前装备必掉组中所有装备
                if (val._id.Equals(mainLootId) && (bandItemNames == null))
                {
                    return true;
                }

                //按需封禁赛季组
                if (banSeason && val._type == LootType.Season)
                {
                    return true;
                }

                if (val._type != LootType.Main)
                {
                    return true;
                }

                // The same unlock rule as elsewhere: a loot is hidden while the endless record is
                // below _unlockLevel - 1.
                return Game_SaveLoad.rwEndlessRecordLevel < val._unlockLevel - 1;
            });
            // If filtering leaves nothing, the main loot alone is used so a draw can still happen.
            if (list.Count < 1)
            {
                Data_Loot myLoot = _loot.find((val) => val._id.Equals(mainLootId));
                if (myLoot == null)
                {
                    return null;
                }

                list.Add(myLoot);
            }
        }

        int rateTotal = 0;
        List<KeyValuePair<int, RefGameObject>> rates = new List<KeyValuePair<int, RefGameObject>>(128);
        foreach (Data_Loot lootCfg in list)
        {
            foreach (RandRef refGameObject in lootCfg._itemList._refList)
            {
                if (onlyEquip && refGameObject._objType.rResName.isNotNull() && !refGameObject._objType.rResName.Contains("equip_")) continue;
                if ((bandItemNames != null) && bandItemNames.Contains(refGameObject._objType.rResName)) continue;
                rateTotal += refGameObject._rate;
                KeyValuePair<int, RefGameObject> kVTemp = new KeyValuePair<int, RefGameObject>(rateTotal, refGameObject._objType);
                rates.Add(kVTemp);
            }
        }

        if (rateTotal == 0)
        {
            return null;
        }

        int finalRate = Ex.rand(0, rateTotal);
        KeyValuePair<int, RefGameObject> kV = rates.Find(val => finalRate < val.Key);
        return kV.Value;
    }

    public List<RefGameObject> getEquipLoots(string rawStr, bool isContainRunes = true)
    {
        string[] rawData = rawStr.Split(' ');
        string mainLootId = rawData.getVal(0, "");
        Data_Loot myLoot = _loot.find((val) => val._id.Equals(mainLootId));
        if (myLoot == null)
        {
            return null;
        }

        List<Data_Loot> list = new List<Data_Loot>();
        list.Add(myLoot);
        List<RefGameObject> lootList = new List<RefGameObject>();
        foreach (Data_Loot lootCfg in list)
        {
            foreach (RandRef refGameObject in lootCfg._itemList._refList)
            {
                if(isContainRunes || !refGameObject._objType.rResName.Contains("rune"))
                    lootList.Add(refGameObject._objType);
            }
        }

        return lootList;
    }

    public List<RefGameObject> getDungeonDropEquips(string dungeonId)
    {
        return new List<RefGameObject>();
    }

    /// <summary>
    /// 热更新loot等掉落配置；
    /// </summary>
    public void HotUpdateLootCfg()
    {
        // Each file that has content replaces its table entirely instead of merging by id. Loots
        // missing from a non-empty loot.txt disappear.
        var lootData = SingletonUnity<SG_HotFix>.Instance.SynRead("loot.txt");
        var lootExData = SingletonUnity<SG_HotFix>.Instance.SynRead("lootEx.txt");
        if (lootData.isNotNull())
        {
            Json_Loot[] lootCfg = JsonRW.loadStr<Json_Loot[]>(lootData, false);
            _loot = new Data_Loot[lootCfg.Length];
            for (int i = 0; i < lootCfg.Length; i++)
            {
                Data_Loot buf = new Data_Loot(lootCfg[i]);
                _loot[i] = buf;
            }
        }

        if (lootExData.isNotNull())
        {
            Json_loot_exGroup[] lootExCfg = JsonRW.loadStr<Json_loot_exGroup[]>(lootExData, false);
            _lootEx._lootGroups = new Data_Loot_ExGroup[lootExCfg.Length];
            for (int i = 0; i < lootExCfg.Length; i++)
            {
                _lootEx._lootGroups[i] = new Data_Loot_ExGroup(lootExCfg[i]);
            }
        }
    }

    #endregion

    #region Level-ReativeEnergy

    [SerializeField] KeyValI[] _randPropRange; //词条点数配置

    /// <summary>
    /// Keys have the form "&lt;quality&gt;_&lt;count&gt;" and are matched by containing the quality
    /// name. Entries are weighted (each at least 1), and the number after the underscore is
    /// returned. Example: "rare_2"=3 and "rare_3"=1 give totals 3 and 4, so a roll of 3 returns 3.
    /// No match returns 0.
    /// </summary>
    public int getRandPropNum(eItemQuality qua)
    {
        string quaName = qua.ToString();
        List<KeyValI> cfgs = new List<KeyValI>(8);
        List<int> rateBuf = new List<int>(8);
        int totalRate = 0;
        foreach (KeyValI cfg in _randPropRange)
        {
            if (cfg._key.Contains(quaName))
            {
                cfgs.Add(cfg);
                totalRate += cfg._val.max(1);
                rateBuf.Add(totalRate);
            }
        }

        int rand = Random.Range(0, totalRate);
        for (int i = 0; i < rateBuf.Count; i++)
        {
            if (rand < rateBuf[i])
            {
                object[] keyParts = cfgs[i]._key.Split('_');
                return keyParts.getVal<int>(1, 0);
            }
        }

        return 0;
    }

    public static int getItemLvMax(eItemQuality qua)
    {
        // Example: a base of 20 and 10 per quality step give quality index 3 a cap of 50.
        return (int)Inst._exVals._itemLvMaxBase + (int)qua * (int)Inst._exVals._itemLvMaxPerQuality;
    }

    public static float funcFactor(float factor, int addLv, float exPower)
    {
        // factor is raised to at least 1. The result is base × factor^power + add[addLv], scaled
        // by 1 + exPower and floored. Example: base 2, power 1.5, factor 4 and add 4 give 20, and
        // exPower 0.25 gives 25. An addLv past the table uses a default value for add.
        factor = Mathf.Max(1f, factor);
        float baseVal = Inst._exVals._funcFactor_base;
        float power = Inst._exVals._funcFactor_power;
        float add = Inst._exVals._funcFactor_add.getVal(addLv, default(ObscuredFloat));
        return CommonCode.Ex.floor((baseVal * Mathf.Pow(factor, power) + add) * (1f + exPower));
    }

    #endregion

    #region Level-Param-dep

    [SerializeField] KeyValStr[] _runeTagNames;

    public string getRuneTagName(string tag)
    {
        // Tags with no configured name are returned unchanged.
        KeyValStr tagName = _runeTagNames.find((val) => val._key.Equals(tag));
        if (tagName == null)
        {
            return tag;
        }

        return tagName._val;
    }
    #endregion

    #region Level-itemEdit_dep

    [SerializeField] KeyValStr[] _itemLabel;

    public string getItemLabel(string tag)
    {
        // Same lookup as getRuneTagName: a label with no entry is returned as given.
        KeyValStr tagName = _itemLabel.find((val) => val._key.Equals(tag));
        if (tagName == null)
        {
            return tag;
        }

        return tagName._val;
    }

    #endregion

    #region Level-HitMsg

    public ValMinMax _hitMsgFlyHeight = new ValMinMax(1.1f, 1.5f);

    [Header("---HitMsg---")]
    public RefGameObject _ui3dWorld;
    public RefGameObject _ui3dWorld_StayMsg; //UI3DMsg_HpAndStay
    public RefGameObject _ui3dWorld_HitMsg; //UI3DMsg_HitAndBlock
    public RefGameObject _ui3dWorld_MissMsg; //UI3DMsg_Miss
    public RefGameObject _ui3dWorld_RiseMsg; //UI3DMsg_UpDown
    public RefGameObject _ui3dWorld_HintMsg; //UI3DMsg_Hint
    public RefGameObject _ui3dWorld_RatioMsg; //UI3DMsg_Hint
    public Color[] _damageColor;
    public Color _colorAddHp;
    public Color _colorAddBlock = new Color(1f, 0.5f, 0f);
    public Color _colorAddMana;

    public Curves _curves;

    public Color[] _itemQuaColorBright;
    public Color[] _itemQuaColorDark;
    public Color[] _skillQuaColorBright;
    public Color[] _skillQuaColorDark;
    public Color[] _spPropColor;
    public Color[] _runeTinyColor;
    public Color _runeTinyOutLineColor;
    public Color _runeFrameColor = new Color(1f, 1f, 1f, 1f);

    public int getArenaLv(int score)
    {
        // Thresholds must ascend. The arena level is the index of the first threshold above the
        // score. Example: [100, 300, 600] with score 300 gives 2, and any score of 600 or more
        // gives 3, the maximum.
        for (int i = 0; i < _exVals._arenaLv.Length; i++)
        {
            if (score < (int)_exVals._arenaLv[i])
            {
                return i;
            }
        }

        return _exVals._arenaLv.Length;
    }

    public int getArenaLvMax()
    {
        return _exVals._arenaLv.Length;
    }

    public MonExPowerGroup getMonExCfg(exPowerType type, int lv)
    {
        // Uses the first group of the requested type. Level ranges are inclusive at both ends. A
        // level below the first range gets an empty group, and a level above every range, or
        // between ranges, gets the last group. Example: ranges 1-10 and 11-20 give an empty group
        // for level 0 and the second group for level 25.
        for (int i = 0; i < _exVals._MonExPowerCfgs.Length; i++)
        {
            if (_exVals._MonExPowerCfgs[i]._type == type)
            {
                for (int j = 0; j < _exVals._MonExPowerCfgs[i]._exPowers.Length; j++)
                {
                    if (lv >= _exVals._MonExPowerCfgs[i]._exPowers[j]._rangeLevel.x && lv <= _exVals._MonExPowerCfgs[i]._exPowers[j]._rangeLevel.y)
                    {
                        return _exVals._MonExPowerCfgs[i]._exPowers[j];
                    }
                }

                if (lv < _exVals._MonExPowerCfgs[i]._exPowers[0]._rangeLevel[0])
                {
                    return new MonExPowerGroup();
                }

                return _exVals._MonExPowerCfgs[i]._exPowers[_exVals._MonExPowerCfgs[i]._exPowers.Length - 1];
            }
        }

        return new MonExPowerGroup();
    }

    public string getPropTypeName(string key)
    {
        // Unknown keys give an empty string.
        KeyValStr props = _propTypeNames.find((val) => val._key.Equals(key));
        if (props != null)
        {
            return props._val;
        }

        return "";
    }

    [SerializeField] KeyValStr[] _propTypeNames;

    public string[] getSkillPropTypeNames(string key)
    {
        // Keys are stored with a "skill_" prefix. The value is localized and then split on '$',
        // and a missing key throws.
        key = $"skill_{key}";
        KeyValStr props = _skillPropTypeName.find((val) => val._key.Equals(key));
        if (props != null)
        {
            return props._val.local().Split('$');
        }

        throw new UnityException("no skill prop : " + key);
    }

    [SerializeField] KeyValStr[] _skillPropTypeName;

    public eItemQuality getPackEquipQuality(int id, eItemQuality highQuality)
    {
        // rateCfg[i] is the weight for quality highQuality - i, so index 0 is the best quality.
        // Example: highQuality 4 with rates [1, 3, 6] totals 10, and a roll of 2 passes the first
        // sum of 1 and stops at 4, giving quality 3. Once i reaches the numeric value of
        // highQuality, normal is returned.
        float[] rateCfg = _IAPPackCfgs._equipQuality_cfgs[id]._rateCfg;
        float total = 0f;
        foreach (float rate in rateCfg)
        {
            total += rate;
        }

        float rand = Ex.rand(0f, total);
        float sum = 0f;
        for (int i = 0; i < rateCfg.Length; i++)
        {
            if ((int)highQuality - i == 0)
            {
                return eItemQuality.normal;
            }

            sum += rateCfg[i];
            if (sum > rand)
            {
                return (eItemQuality)((int)highQuality - i);
            }
        }

        Debug.LogError("随机品质错误");
        return (eItemQuality)((int)highQuality - 2);
    }

    #endregion

    #region WifeFace

    public RefGameObject _fatalMsg;

    public RefGameObject _fatalMsgR;

    public RefGameObject _hintPlayerMove;
    public RefGameObject _hintRoleSelect;
    public RefGameObject _hintArrow;

    #endregion

    #region Level-ExpItem

    public Vector3 _deadFlyVec; //怪物死亡后道具的飞行速度
    public RefGameObject _loadingClouds;

    public RefGameObject _dropIcon;
    public RefGameObject _dropShard;
    public KeyValSpr[] _shardIcon;

    public RefGameObject[] _dropGem; //参看typ3
    public RefGameObject[] _dropGold; //参看typ1
    public RefGameObject[] _dropCoin; //参看typ2
    public Vals_BossEnterCfg[] _bossEnterCfg;

    public RefGameObject _fxLvUp; //角色升级
    public float _dropIconFlyHeight = 6.0f;
    public float _dropGoldFlyHeight = 1.5f;

    #endregion

    #region Level-effect

    public RefGameObject _fxMonEnter;
    public RefGameObject _fxTeleportGate;
    public RefGameObject _fxTeleportEnter;

    public Game_RoleSkill_HitPower[] _defHitPower; //判定是按照顺序的
    public Game_RoleSkill_HitPower[] _defHitPower_Dead; //判定是按照顺序的

    public RoleKillCfg[] _roleKillCfg;
    public RefGameObject[] _roleKillFx;
    public RefGameObject[] _roleHitFx; //受击时显示的特效

    public float _roleRotAngleMax = 30f;
    public float _killTime = 3.5f;

    #endregion

    #region Level-itemTele_dep

    public RefGameObject[] _roleBloodRemain;//怪物死亡后显示的残留模型：顺序同_roleKillFx

    #endregion

    #region Level-endlessBoss

    [SerializeField] Data_Level_Endless[] _levels_endless;
    public Vals_EndlessBossLevel _levels_endLessBoss = new Vals_EndlessBossLevel();

    [LabelText("元素属性特效")]
    /// <summary>
    /// 顺序同exVals中的元素属性（元素类型顺序：none,fire,ice,thunder,poison,gravity;）
    /// </summary>	
    public RefGameObject[] _elementEffects;

    #endregion

    #region FX_Scale

    public float[] _fxScaleCfg;
    public float[] _buffScaleCfg;

    #endregion

    #region PKMode

    public RefGameObject _lightGiftItem;

    #endregion

    #region Level

    [HeaderAttribute("-Game Data-")]
    [SerializeField] Data_Level[] _levels;

    #endregion

    #region RefClass

    public RefGameObject _doorObj;

    public RefGameObject _pfbPlayer;
    public RefGameObject _pfbAnotherPlayer;
    public RefGameObject _pfbCompetitionPlayer;
    public RefGameObject _pfbGuideMan;
    public RefGameObject _pfbLevelBuffCaster;

    public GameObject _dummyWall;

    public Game_RoleSkill_Property[] _defSkillProps;

    #endregion

    

    #region MonsterConfig
    
    [HeaderAttribute("————怪物差异化配置————")]
    [SerializeField]
    private CfgMonSkills[] _monSkill_Levels;
    
    [SerializeField]
    private CfgMonSkills[] _monSkill_Dungeons;

    public GameObject _ui_Statu_Strengthen;
    public GameObject _ui_Statu_Elite;

    public EndlessMonResetData[] _endlessMonResetDatas;

    public static Action<MonType, List<RefGameObject>[]> onGetMonSkillsEvent;

    public Game_Role_Property[] getEndlessMonResetDatas(eRoleType type)
    {
        // Outside endless levels an empty array comes back, so callers can loop over it without a
        // null check.
        if (!Check.isInEndlessLevel)
        {
            return new Game_Role_Property[0];
        }

        foreach (EndlessMonResetData data in _endlessMonResetDatas)
        {
            if (data._roleType == type)
            {
                return data._restDatas;
            }
        }

        return new Game_Role_Property[0];
    }

    /// <summary>
    /// Unlike getEndlessMonResetDatas, there is no endless-level check here, and an unmatched type
    /// gives null rather than an empty array.
    /// </summary>
    public Game_Role_Property[] getEndlessMonResetDatasNoCheck(eRoleType type)
    {
        foreach (EndlessMonResetData data in _endlessMonResetDatas)
        {
            if (data._roleType == type)
            {
                return data._restDatas;
            }
        }

        return null;
    }

    //返回三个技能的集合
    public List<RefGameObject>[] getMonSkills(MonType type, bool isGetAll = false)
    {
        // The lists are passed to subscribers before being returned, so a handler can change them
        // in place. A null result is passed on as well.
        List<RefGameObject>[] rt = GetMonsterSkills(type, isGetAll);
        onGetMonSkillsEvent?.Invoke(type, rt);
        return rt;
    }

    List<RefGameObject>[] GetMonsterSkills(MonType type, bool isGetAll = false)
    {
        List<RefGameObject>[] rt = null;
        // Skills exist only inside a level, and dungeon levels use their own table. Any exception
        // from the level index or the skill lookup is swallowed and gives null.
        if (Game_Level.rIsInLevel)
        {
            CfgMonSkills cfgs = (Check.isDungeonLevel ? _monSkill_Dungeons : _monSkill_Levels).find(val => val._type == type);
            if (cfgs != null)
            {
                try
                {
                    int levelIndex = Game_Level.rwInst.GetLevel();
                    if (levelIndex < 0) return null;
                    rt = cfgs.getMonSkills(levelIndex, isGetAll);
                }
                catch
                {
                }
            }
        }

        return rt;
    }



    #endregion

    #region GameItemHandbook

    [HeaderAttribute("————图鉴————")]
    [SerializeField] private CfgHandbook[] _gameItemHandbook;

    public CfgHandbook getHandbookCfg(HandbookType type)
    {
        return _gameItemHandbook.find(val => val._type == type);
    }
    #endregion

    #region Vals_SeasonCardCfg

    [HeaderAttribute("————赛季卡————")]
    [SerializeField] Data_SeasonCard[] _seasonCard;

    public Data_SeasonCard SeasonCard
    {
        get
        {
            // Builds a new Data_SeasonCard from the fields of the entry with seasonCardNum 13,
            // rather than handing out the serialized entry.
            var cfg = _seasonCard.find(value => value.seasonCardNum == 13);
            if (cfg == null)
            {
                return null;
            }
            else
            {
                return new Data_SeasonCard(cfg.commonCard, cfg.highCard, cfg.seasonCardNum);
            }
        }
    }

    public Data_SeasonCard[] SeasonCardList
    {
        get
        {
            // Each entry is rebuilt the same way, so the returned array is separate from
            // _seasonCard.
            Data_SeasonCard[] cfg = new Data_SeasonCard[_seasonCard.Length];
            for (int i = 0; i < _seasonCard.Length; i++)
            {
                cfg[i] = new Data_SeasonCard(_seasonCard[i].commonCard, _seasonCard[i].highCard, _seasonCard[i].seasonCardNum);
            }
            
            return cfg;
        }
    }

    #endregion

    #region Vals_Prop_limit

    [HeaderAttribute("————属性限制————")]
    [SerializeField] Game_Role_Property_Limit[] _prop_limits;
    [SerializeField] Game_RoleSkill_Property_Limit[] _skillProp_limits;

    /// <summary>
    /// Bounds indexed by the int value of eRolePropType, filled by initPropLimits.
    /// </summary>
    float[] _minProps;
    float[] _maxProps;

    int _tempType;

    public Game_RoleSkill_Property_Limit[] rSkillProp_limits => _skillProp_limits;

    void initPropLimits()
    {
        // Every property starts unbounded, from float.MinValue to float.MaxValue, and then
        // configured limits overwrite their slots. The enum cast is used as an index, so
        // eRolePropType values must run from 0 to count - 1.
        int _count1 = Enum.GetValues(typeof(eRolePropType)).Length;
        _minProps = new float[_count1];
        _maxProps = new float[_count1];
        for (int i = 0; i < _count1; i++)
        {
            _minProps[i] = Single.MinValue;
            _maxProps[i] = Single.MaxValue;
        }

        foreach (Game_Role_Property_Limit limit in _prop_limits)
        {
            _minProps[(int) limit._type] = limit._minVal;
            _maxProps[(int) limit._type] = limit._maxVal;
        }
    }

    public float checkPropVal(float origVals, eRolePropType type)
    {
        _tempType = (int) type;
        // Only properties with a configured maximum are clamped; the rest pass through even if a
        // minimum was set. Example: limits 0..100 turn 130 into 100 and -5 into 0.
        if (_maxProps[_tempType] != float.MaxValue)
        {
            return origVals.min(_maxProps[_tempType]).max(_minProps[_tempType]);
        }
        else
        {
            return origVals;
        }
    }

    public bool isMaxPropVal(float origVals, eRolePropType type)
    {
        // Reads the serialized limits directly and uses the first entry of that type. Values at or
        // above the maximum count as maxed.
        foreach (Game_Role_Property_Limit limit in _prop_limits)
        {
            if (limit._type == type)
            {
                return origVals >= limit._maxVal;
            }
        }

        return false;
    }

    public float checkSkillPropVal(float origVal, eRoleSkillPropType type)
    {
        foreach (var skillProp in _skillProp_limits)
        {
            if (skillProp._type == type)
            {
                // Clamps with the first matching skill limit. Types without a limit are returned
                // unchanged.
                return origVal.min(skillProp._maxVal).max(skillProp._minVal);
            }
        }

        return origVal;
    }

    /// <summary>
    /// Shifts the bounds of every matching entry on this instance. The change adds up across calls
    /// and stays until the config is reloaded.
    /// </summary>
    public void addSkillPropVal(float minVal, float maxVal, eRoleSkillPropType type)
    {
        for (int i = 0; i < _skillProp_limits.Length; i++)
        {
            if (_skillProp_limits[i]._type == type)
            {
                _skillProp_limits[i]._minVal += minVal;
                _skillProp_limits[i]._maxVal += maxVal;
            }
        }
    }

    #endregion

    #region Game_Pack

    public int GetEquipPackMaxCount()
    {
        // One more than the combined length of the gold and gem cost lists.
        return _exVals._equipGroupGoldCost.Length + _exVals._equipGroupGemCost.Length + 1;
    }

    public int GetPerksPackMaxCount()
    {
        // Same count rule for perk packs, using the perk cost lists.
        return _exVals._perksGroupGoldCost.Length + _exVals._perksGroupGemCost.Length + 1;
    }

    #endregion

    #region Activity

    [HeaderAttribute("————活动————")]
    public Vector3Int _actStartTime;
    public Vector3Int _actEndTime;

    #endregion

    #region Patch_MakeUp

    [HeaderAttribute("————补偿————")]
    public RefGameObject[] _randPropClearAddItems;
    public RefGameObject _oldSmeltItemReset;

    #endregion
}
