/*
 * Holds tuning values as one serializable Unity object: on/off switches, gold and gem cost tiers,
 * base combat stats, clear-count unlock thresholds, drop rates and equipment power settings. The
 * class has no methods. Every value is a public field, most of them with a default. Fields marked
 * HideInInspector are still serialized but are hidden in the inspector. The small classes below
 * group per-entry settings. Two of them have a _Sct twin with the same field names, typed as
 * ObscuredInt instead of int.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;

[Serializable]
public class ValsFromFile
{
    public bool _encrypt = false;

    //游戏开关
    public int _banCheat = 1;
    public int _banDataCover = 1;

    //----version cfgs-----
    [Header("---version cfgs---")]
    public int _resetPerkCode;
    public int _resetAreaTaskCode;
    public int _resetRandProp;
    /// <summary>
    /// Cost arrays come in gold and gem pairs whose defaults have matching lengths: three tiers
    /// here (30000 gold beside 30 gems, up to 300000 beside 300), and five for loot time.
    /// </summary>
    public int[] _packExGoldCost = new int[]{ 30000, 100000, 300000 };
    public int[] _packExGemCost = new int[]{ 30, 100, 300 };
    public int[] _lootTimeGoldCost = new int[] { 120000, 480000, 1200000, 1800000, 3000000 };
    public int[] _lootTimeGemCost = new int[] { 60, 120, 240, 320, 480 };
    /// <summary>
    /// Five entries, the same count as the two loot time arrays above.
    /// </summary>
    public int[] _lootRefreshShopCost = new int[] { 20000, 120000, 400000, 800000, 1200000 };
    /// <summary>
    /// This field has no initializer, so it stays null in a ValsFromFile built with new until
    /// serialized data fills it. The same holds for _MonExPowerCfgs, the Vector3 arrays and the
    /// other reference fields below that have no initializer.
    /// </summary>
    public buyShardCfg[] _buyShardCfgs;
    /// <summary>
    /// Six ascending thresholds, from 1 to 100.
    /// </summary>
    public int[] _arenaLv = new int[] { 1, 20, 40, 60, 80, 100 };
    public int _arenaWinScore = 2;
    public int _arenaLoseScore = 1;
    /// <summary>
    /// HideInInspector only hides the field in the Unity inspector; because it is public, it is
    /// still serialized and kept.
    /// </summary>
    [HideInInspector]
    public string[] _shardDropCfgDatas;

    //----version data-----
    //--数据
    [Header("---data---")]
    public float _funcFactor_base = 0.8f;
    public float _funcFactor_power = 1.5f;
    public float[] _funcFactor_add = new[] { 5f, 16f, 21f, 26f, 31f };

    public float _rangeDisNear = 9f;
    public float _rangeDisFar = 9f;
    public float _rangeDamage_x_min = 0.2f;
    public float _poisonToDamage = 0.2f;

    /// <summary>
    /// There are two parallel sets of seven base stats, an unsuffixed set and a _mon set, all
    /// defaulting to 50. When adding a stat, keep the two sets aligned field by field.
    /// </summary>
    public float _base_atkP = 50f;
    public float _base_defP = 50f;
    public float _base_atkM = 50f;
    public float _base_defM = 50f;
    public float _base_atk = 50f;
    public float _base_hp = 50f;
    public float _base_shield = 50f;

    public float _base_atkP_mon = 50f;
    public float _base_defP_mon = 50f;
    public float _base_atkM_mon = 50f;
    public float _base_defM_mon = 50f;
    public float _base_atk_mon = 50f;
    public float _base_hp_mon = 50f;
    public float _base_shield_mon = 50f;

    public int _itemLvMaxBase = 20;
    public int _itemLvMaxPerQuality = 10;
    public float _dropInInfinite = 0.01f;
    public float _dropWithBless = 0.1f;
    public float _dropEquipInInfinite = 0.002f;
    public float _dropEquipWithBless = 0.01f;
    /// <summary>
    /// The unlock thresholds are plain ints with no checks in this class, and several share the
    /// default 200.
    /// </summary>
    public int _unlockSmeltOnClear = 3;
    public int _unlockAgentiaOnClear = 10;
    public int _unlockGhostOnClear = 200;
    public int _unlockS3OnClear = 200;
    public int _unlockS4OnClear = 200;
    public int _unlockS6OnClear = 200;
    public int _unlockS7OnClear = 30;
    public int _unlockPerkOnClear =11;
    public int _unlockShopOnClear = 15;
    public int _unlockArenaOnClear = 50;
    public int _unlockWarehouseClear = 200;
    public int _unlockSeasonCardClear = 200;
    public int _unlockSeasonOnClear = 200;
    public int _unlockSeasonRaceOnClear = 200;
    public int _unlockNewcomerRankOnClear = 13;
    public int _newcomerRankShowingHours = 24;
    public int _unlockBreakupOnClear = 91;
    public int _unlockBDRecommendationOnClear = 13;
    public int _guideLoginOnClear = 27;
    public int _guideAutoFindPath = 60;
    public float _shardDropRate = 0.05f;
    public float _shardDropRateInInfinite = 0.0003f;
    public int _buyShardCount = 6;
    public int _dropPerkCost = 100;
    public int _exPerkMaxCount = 20;
    public int _perkResetFreeLevels = 30;
    public int _skinSlot = 150;
    public float _divideScale = 0.5f;
    public float _divideCheckSize = 0.5f;
    public double _freeDailyLootTime = 60;
    public double _freeWeekendLootTime = 120;
    public int _monthlyAwardGem= 200;
    public int _freeDailyShardNum = 3;
    public int _freeWeekendShardNum = 6;
    public float _arenaBattleTime = 60f;
    public float _dungeonRecoveryRate = 0.8f; // S7失败残血回血率   BALANCE!!!
    public int _dungeonUnlockAddShardCount = 6;

    /// <summary>
    /// The same start stage is stored twice, as the string "T5" and as the hidden int 5. This class
    /// has no code that keeps them in step, so edit both together.
    /// </summary>
    public string _failLoseStartDungeon = "T5"; //副本失败，次日开始地牢关卡
    [HideInInspector]
    public int _failLoseStartDungeon_int = 5;

    //装备强度系数 + 设定 items
    public float _equipMaxPower = 1f;
    [HideInInspector]
    public string _equipPowerRate = "(0.6|0.0|0.4)(0.9|0.4|0.6)(1|0.6|1)"; //( min | x/2 | max )( ratio | ratio | ratio )
    [HideInInspector]
    public string _equipPowerUpdateRate = "(0|0.03|1)(0|0.1|0.6)(0|0.16|0.4)(0|0.2|0.2)"; // min | ratioA | ratioB
    [HideInInspector]
    public float _equipPackRate = 0.2f;
    [HideInInspector]
    public int[] _unlockPackLevel = new int[] { 20, 40, 60 };
    [HideInInspector]
    public float[] _eqlevelCoefficient = new float[] { 2, 2, 10f };
    [HideInInspector]
    public int[] _addEqlevel = new int[] { 1, 1, 3 };
    /// <summary>
    /// Each pack's default quality rates sum to 1 (0.1 + 0.2 + 0.7).
    /// </summary>
    [HideInInspector]
    public float[] _equipQualityRate_pack1 = new float[] { 0.1f, 0.2f, 0.7f };
    [HideInInspector]
    public float[] _equipQualityRate_pack2 = new float[] { 0.1f, 0.2f, 0.7f };
    [HideInInspector]
    public float[] _equipQualityRate_pack3 = new float[] { 0.1f, 0.2f, 0.7f };
    /// <summary>
    /// Three entries that sum to 0.02 by default (0.01 + 0.005 + 0.005).
    /// </summary>
    public float[] _exclusiveEqRate = new float[] { 0.01f, 0.005f, 0.005f };
    public float _equipPower_rateAdd = 1;
    public float _freezeIgnoreTime = 2f;

    public float _forceDamage_xMax = 5f;

    public float _runePuppetSearchDis = 8f;
    public float _rateManaSwitchCost = 0.005f;

    public float _waitSkillAddDamage_xMaxSec = 10f;

    public float _rateAgentiaItem = 0.1f;
    public int _agentiaAnimalMatMaxCount =200;

    public int _arenaFreeRefreshCount = 5;

    public MonExPowerCfg[] _MonExPowerCfgs;

    [Header("————装备分解————")]
    public float _breakupGiftScore = 10f;
    public float _breakupAddScore = 1f;
    public int _breakRewardMaxCount = 99;

    public int _dailyPackCount = 3;
    public int _weekPackCount = 3;
    public int _reviewGuideUnlockLevel = 24;
    public int _reviewGuideAwardGem = 200;
    public int _smeltEqLvAdd = 10;
    public Vector3[] _equipPower_Rate;
    public Vector3[] _equipPower_updateRate;

    public string[] _equipItemRandomPool;
    public int[] _equipQualityCount_pack;
    public string _equipItemID_pack1;
    public string _equipItemID_pack2;
    public string _equipItemID_pack3;
    [HideInInspector]
    public string[] _equipPowercfgs;
    public string[] _enchantMaterials;

    public int _s2DeptMaxCount = 20;
    public int _s2DeptRemoveCompensation = 200;
    public int _reviveConsumeGem = 10;

    public int _seasonNumber = 1;

    [HideInInspector]
    public string _suitRateStr ;
    public string _qqGroupKey = "QQ_GROUP_KEY_PLACEHOLDER";
    public int _qqGroupNum = 0;
    public string _qqGroupiOSKey = "QQ_GROUP_IOS_KEY_PLACEHOLDER";
    public string _banItemIDList = "";
    public float _highDropRate = 0.2f;

    [HideInInspector]
    public string[] _randPropLvCfgs;

    /// <summary>
    /// Seven ascending values, from 21 to 201.
    /// </summary>
    public int[] _areaGuide = new int[] { 21, 31, 61, 91, 121, 161, 201 };

    public string _breakupLoot;

    public int _endlessDayCount = 30;
    public int _endlessMultipleMaxCount = 20;

    public bool _isOpenGameVersionCode = true;

    public int _newPowerSkillLv = 30;
    public int _newPowerOffLineLv = 30;
    public int _handBookBuyEqNumMax = 200;
    public int _legendPropForgeMintmarkCost = 3000;
    public int _legendPropForgeIntensifyCost = 3000;
    public int _legendPropForgeIntensifyExCost = 3000;
    public float _legendPropForgeIntensifyAddVal = 0.2f;
    public float[] _ghostGemPerM;
    public int[] _equipGroupGoldCost;
    public int[] _equipGroupGemCost;
    public int[] _perksGroupGoldCost;
    public int[] _perksGroupGemCost;
    public EndlessChallengeConsumeCfg[] _endlessCost;
}

/// <summary>
/// Pairs a count with a gold cost; the _endlessCost array at the end of ValsFromFile is made of
/// these.
/// </summary>
[Serializable]
public class EndlessChallengeConsumeCfg
{
    public int _count;
    public int _goldCost;
}

/// <summary>
/// Has the same two fields as EndlessChallengeConsumeCfg, typed as ObscuredInt from the anti-cheat
/// toolkit. ObscuredInt keeps its value encoded in memory and converts implicitly to and from int.
/// </summary>
[Serializable]
public class EndlessChallengeConsumeCfg_Sct
{
    public ObscuredInt _count;
    public ObscuredInt _goldCost;
}

[Serializable]
public class buyShardCfg
{
    [HideInInspector]
    public string _name;
    public int[] _buyShardGoldCost;
    public int[] _buyShardGemCost;
}
[Serializable]
public class buyShardCfg_Sct
{
    [HideInInspector]
    public string _name;
    public ObscuredInt[] _buyShardGoldCost;
    public ObscuredInt[] _buyShardGemCost;
}
[Serializable]
public class CfgShardDrop
{
    [HideInInspector]
    public string _name;
    public CommonCode.KeyValI[] _shardDrop;
}
