/*
 * Holds the game's tunable values (unlock thresholds, drop rates, costs, base stats, arena and
 * dungeon settings) in a Unity component reached through a lazily loaded static instance. Most
 * numbers use the anti-cheat library's obscured types, which keep values encrypted in memory and
 * convert implicitly to and from plain numbers. Field initializers and Inspector edits supply the
 * defaults. load_exVals then overwrites most fields from a ValsFromFile object, converting plain
 * arrays and nested config entries into their obscured forms. loadExMons is a separate entry point
 * that rebuilds the monster power table from JSON records, grouped by power type.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Readers get these values through Inst rather than a scene reference, so one shared instance
/// serves the whole game.
/// </summary>
public class Vals_exVals : MonoBehaviour
{
	/// <summary>
	/// Cache for Inst. It stays null until the first access loads the resource.
	/// </summary>
	private static Vals_exVals _buf;

	#region version cfgs
	/// <summary>
	/// Every field in this region is overwritten by load_exVals, so the defaults here only last
	/// until a config file is applied.
	/// </summary>
	[Header("---version cfgs---")]
	public ObscuredInt _resetPerkCode = 0;
	public ObscuredInt _resetAreaTaskCode = 0;
	[Header("是否启用存档加密")]
	public bool _encrypt = false;
	public ObscuredInt _resetRandProp = 0;
	public ObscuredInt _banCheat = 1;
	public ObscuredInt _banDataCover = 1;
	#endregion

	#region data
	/// <summary>
	/// Defaults in this region are also replaced by load_exVals. The exceptions are fields it never
	/// assigns, such as _spellSingMaxTime, _autoPathDis, _equipPower_Rate, _equipPower_updateRate
	/// and _MonExPowerCfgs.
	/// </summary>
	[Header("---data---")]
	public ObscuredFloat _funcFactor_base = 0.8f;					//功能开启系数 底数
	public ObscuredFloat _funcFactor_power = 1.5f;					//功能开启系数 幂数
	public ObscuredFloat[] _funcFactor_add = new ObscuredFloat[] { 5, 16, 21, 26, 31 };								//休闲模式,时间段价值加成(小时、值)
	public ObscuredFloat _rangeDisNear = 9;							//目标距离 近战 超出范围进入追踪 会受远程怪移速影响
	public ObscuredFloat _rangeDisFar = 9;							//目标距离 远程(火球怪等)受近战怪影响离开战斗位
	public ObscuredFloat _rangeDamage_x_min = 0.2f;					//目标距离衰减 最小倍率

	public ObscuredFloat _poisonToDamage = 0.2f;                    //中毒伤害转换伤害比例

	//玩家基础数据（随等级自动加到玩家）
	public ObscuredFloat _base_atkP = 50;
	public ObscuredFloat _base_defP = 50;
	public ObscuredFloat _base_atkM = 50;
	public ObscuredFloat _base_defM = 50;
	public ObscuredFloat _base_atk = 50;
	public ObscuredFloat _base_hp = 50;
	public ObscuredFloat _base_shield = 50;

	//幼怪基础数据（随等级自动加到玩家）
	public ObscuredFloat _base_atkP_mon = 50;
	public ObscuredFloat _base_defP_mon = 50;
	public ObscuredFloat _base_atkM_mon = 50;
	public ObscuredFloat _base_defM_mon = 50;
	public ObscuredFloat _base_atk_mon = 50;
	public ObscuredFloat _base_hp_mon = 50;
	public ObscuredFloat _base_shield_mon = 50;

	public ObscuredInt _itemLvMaxBase = 20;
	public ObscuredInt _itemLvMaxPerQuality = 10;
	/// <summary>
	/// Filled only by loadExMons, one entry per distinct power type. load_exVals does not touch it.
	/// </summary>
	public MonExPowerCfg[] _MonExPowerCfgs;

	public ObscuredFloat _dropInInfinite = 0.01f;					//掉落幸运符概率
	public ObscuredFloat _dropWithBless = 0.1f;						//掉落幸运符概率
	public ObscuredFloat _dropEquipInInfinite = 0.002f;				//掉落装备概率
	public ObscuredFloat _dropEquipWithBless = 0.01f;				//掉落装备概率
	public ObscuredInt _unlockSmeltOnClear = 3;						//关卡结束解锁熔炼炉	XXX <= 关卡名称
	public ObscuredInt _unlockAgentiaOnClear = 10;					//关卡结束解锁炼金炉
	public ObscuredInt _unlockGhostOnClear = 200;             //关卡结束解锁幽灵加速
	public ObscuredInt _unlockS3OnClear = 200;                //关卡结束解锁制作台
	public ObscuredInt _unlockS4OnClear = 200;                //关卡结束解锁圣痕
	public ObscuredInt _unlockS6OnClear = 200;                //关卡结束解锁物品商店
	public ObscuredInt _unlockS7OnClear = 30;                 //关卡结束解锁神诫
	public ObscuredInt _unlockPerkOnClear = 11;               //关卡结束解锁加点     
	public ObscuredInt _unlockShopOnClear = 15;               //关卡结束解锁商店
	public ObscuredInt _unlockArenaOnClear = 50;              //关卡结束解锁竞技场
	public ObscuredInt _unlockWarehouseClear = 200;              //关卡结束解锁物品仓库
	public ObscuredInt _unlockSeasonCardClear = 200;             //关卡结束解锁赛季通行证
	public ObscuredInt _unlockSeasonOnClear = 200;               //关卡结束解锁赛季战场
	public ObscuredInt _unlockSeasonRaceOnClear = 200;           //关卡结束解锁赛季竞技场
	public ObscuredInt _unlockNewcomerRankOnClear = 13;       //关卡结束解锁新秀榜单
	public ObscuredInt _newcomerRankShowingHours = 24;        //Q6关卡后，会显示新秀榜多少小时
	public ObscuredInt _unlockBreakupOnClear = 91;            //关卡结束解锁分解功能  分解礼包
	public ObscuredInt _unlockBDRecommendationOnClear = 13;   //关卡结束解锁首充推荐功能 _BDRecommendation
	public ObscuredInt _guideLoginOnClear = 27;               //新手引导  关卡 结束后执行登陆指引
	public ObscuredInt _guideAutoFindPath = 60;               //新手引导  关卡 结束后自主副本 能自动寻路 没有建筑的路标
	public ObscuredFloat _shardDropRate = 0.05f;				//幸运符掉落率		
	public ObscuredFloat _shardDropRateInInfinite = 0.0003f;	//闯关模式尝试获得高等幸运符概率

	public ObscuredInt[] _packExGoldCost_Sct;//扩 背包遗物容量
	public ObscuredInt[] _packExGemCost_Sct;//扩 背包遗物容量
	public ObscuredInt[] _lootTimeGoldCost_Sct;//掠夺时间 减时间 消耗
	public ObscuredInt[] _lootTimeGemCost_Sct;//掠夺时间 减时间 消耗
	public ObscuredInt[] _lootRefreshShopCost_Sct;//掠夺 刷新商店消耗

	public buyShardCfg_Sct[] _buyShardCfgs_Sct;
	public ObscuredInt _buyShardCount = 6;
	public ObscuredInt _dropPerkCost = 100;           //BOOS掉落技能的金币
	public ObscuredInt _exPerkMaxCount = 20;          //扩展独行侠技能的最大数量
	public ObscuredFloat _divideScale = 0.5f;					//分身减小到的大小
	public ObscuredFloat _divideCheckSize = 0.5f;				//分身碰撞检测大小(仅用于怪与怪的碰撞)

	public ObscuredDouble _freeDailyLootTime = 60;		//免费领取每日掠夺资源的时间
	public ObscuredDouble _freeWeekendLootTime = 120;	//免费领取周末掠夺资源的时间
	public ObscuredInt _monthlyAwardGem = 200;			//月卡钻石数
	public ObscuredInt _freeDailyShardNum = 3;			//每日免费获得的分身数量
	public ObscuredInt _freeWeekendShardNum = 6;		//周末应该免费获得的分身数量
	public ObscuredInt[] _arenaLv;                      //竞技场可挑战的关卡，不可挑战时提示
	public ObscuredInt _arenaWinScore;                  //竞技场胜利奖励分数
	public ObscuredInt _arenaLoseScore;                 //竞技场失败奖励分数
	public ObscuredFloat _arenaBattleTime = 60;         //竞技场对战时间(秒)
	public ObscuredFloat _dungeonRecoveryRate = 0.8f;   //地下城自动回复的比例

	/// <summary>
	/// Effective dungeon recovery rate. It starts from _dungeonRecoveryRate and raises it when the
	/// privilege package is owned. Reading it does not change the stored base value.
	/// </summary>
	public ObscuredFloat rDungeonRecoveryRate
    {
        get
        {
			ObscuredFloat tRate = _dungeonRecoveryRate;
			// Any privilege level of 1 or more adds the bonus. The level itself does not scale the
			// bonus, because the package data is always fetched for index 1.
			if(JalmeDex.Game_SaveLoad.rwPrivilegePackageDungeonLv >= 1)
            {
				// The sum is capped at 1 but has no lower bound. For example, a base of 0.8 plus a
				// package value of 0.3 gives 1.1, which is clamped to 1. A package value of 0.1
				// gives 0.9.
				tRate = Mathf.Min( (float)tRate+JalmeDex.PrivilegePackageIapConfig.instance.GetDungeonPackageData(1)._value, 1);
			}
			return tRate;
        }
    }

	public ObscuredInt _legendPropForgeMintmarkCost = 3000;				//传说物品锻造消耗 改标记
	public ObscuredInt _legendPropForgeIntensifyCost = 3000;			//传说物品锻造消耗 属性改良
	public ObscuredInt _legendPropForgeIntensifyExCost = 3000;			//传说物品锻造消耗 附加属性改良
	public ObscuredFloat _legendPropForgeIntensifyAddVal = 0.2f;		//传说物品锻造消耗 附加属性改良值

	public string _failLoseStartDungeon = "T5";	//失败后惩罚掉入关卡名
	public ObscuredInt _dungeonUnlockAddShardCount = 6;	//地下城解锁时增加角色的数量

	/// <summary>
	/// Hidden from the Inspector and loaded from its own config field. Nothing in this class
	/// derives it from _failLoseStartDungeon, so the string and the number must be kept consistent
	/// in the config file.
	/// </summary>
	[HideInInspector] public ObscuredInt _failLoseStartDungeon_int = 5;	//失败后惩罚掉入关卡名

	public ObscuredFloat _equipMaxPower = 1f;       //装备线性后半段正常系数
	public ObscuredFloat _equipPackRate = 0.2f;		//装备宝箱 装备线性之外随机系数
	public ObscuredFloat[] _exclusiveEqRate;        //专属装备解锁的比率
	public ObscuredFloat _equipPower_rateAdd = 1f;  //装备等效战斗力加强系数
	/// <summary>
	/// load_exVals never assigns this field, so the serialized or default value stays in force.
	/// </summary>
	public ObscuredFloat _spellSingMaxTime = 2;		//法术吟唱最大时间 单位 秒
	public ObscuredFloat _freezeIgnoreTime = 2;		//冰冻按抗性减免后的实际时间
	public ObscuredFloat _forceDamage_xMax = 5;		//狂躁怪随血量重生伤害的最大倍数
	public ObscuredFloat _runePuppetSearchDis = 8;	//守护者巨像寻怪范围
	public ObscuredFloat _rateManaSwitchCost = 0.005f;	//武器切换在蓝是几分之一

	public ObscuredFloat _waitSkillAddDamage_xMaxSec = 10;	//进入待命伤害增加的秒数

	/// <summary>
	/// A plain float, not an obscured one, and load_exVals does not set it. Only the Inspector
	/// value applies.
	/// </summary>
	[Header("摇杆模式下，自动寻怪时，判断范围")]
	public float _autoPathDis = 10;

	public ObscuredFloat _rateAgentiaItem = 0.1f;	//炼金秘法中，制作物品概率

	public ObscuredInt _agentiaAnimalMatMaxCount = 200;	//仅用于预加载炼金中的动物，若准备材料超过该值则展示6种动物

	public ObscuredInt _arenaFreeRefreshCount = 5;	//竞技场免费刷新次数

	[Header("————装备分解————")]
	public ObscuredFloat _breakupGiftScore = 10;		//分解礼包 分数
	public ObscuredFloat _breakupAddScore = 1;		//装备分解 分数

	public ObscuredInt _dailyPackCount = 3; //分解礼包 每日购买次数
	public ObscuredInt _weekPackCount = 3;	//分解礼包 每周购买次数

	public ObscuredInt _breakRewardMaxCount = 99;   //分解消碎，属性 数值的上限

	public ObscuredInt _reviewGuideUnlockLevel = 24;	//看公收益-Q4_3-展示备注
	public ObscuredInt _reviewGuideAwardGem = 200;		//看公收益-Q4_3-展示备注

	public ObscuredInt _smeltEqLvAdd = 10;			//每次熔炼增加的等级

	public ObscuredInt _reviveConsumeGem = 10;		//复活花费
	[Header("赛季编号")]
	public ObscuredInt _seasonNumber = 1;			//赛季编号
	public ObscuredInt _s2DeptMaxCount = 20;					//S2,塔防 第2层每次 密室数量

	public ObscuredInt _s2DeptRemoveCompensation = 200;		//S2被遣散材料分解获得的材料补偿

	[Header("新手助力配置")]
	public ObscuredInt _newPowerSkillLv = 30;	//新手助力功能 技能等级超过该值则自动判断关闭
	public ObscuredInt _newPowerOffLineLv = 30;	//新手助力功能 离线等级超过该值则自动判断关闭
	public ObscuredInt _perkResetFreeLevels = 30;		//新手重生免费等级
	public ObscuredInt _skinSlot = 150;			//皮肤槽位等级开放
	public string _qqGroupKey = "YOUR_QQ_GROUP_KEY";
	public int _qqGroupNum = 0;
	public string _qqGroupiOSKey = "YOUR_QQ_GROUP_IOS_KEY";
	public string _banItemIDList = "";//该来源地掉落的物品id

	public ObscuredFloat _highDropRate = 0.2f;		//幸运符 提升几率

	#region 区域迷宫(挑战)
	/*--------区域关卡--------*/
	//区域 关卡 免费次数
	public ObscuredInt[] _areaGuide = new ObscuredInt[] { 21, 31, 61, 91, 121, 161, 201 };
	#endregion
	#region 无限地下城
	/*--------无限地下城--------*/
	public ObscuredInt _endlessDayCount = 30;			//建筑扩建材料每日获得
	[Header("图鉴兑换装备的上限")]
	public ObscuredInt _handBookBuyEqNumMax = 200;		//图鉴兑换装备的上限
	public ObscuredInt _endlessMultipleMaxCount = 20;	//设定无限关卡(挂机)最大倍率
	public EndlessChallengeConsumeCfg_Sct[] _endlessCost;
	#endregion
	#region 抽卡
	public bool _isOpenGameVersionCode = true;
	#endregion

	#region 属性生成
	/// <summary>
	/// Like _equipPower_updateRate, this array is not assigned by load_exVals and keeps its
	/// serialized contents.
	/// </summary>
	public Vector3[] _equipPower_Rate;				//装备战力属性生成_基础值_1.2min
	public Vector3[] _equipPower_updateRate;		//装备战力属性生成_升级值_5min 每级最大限制 攻击 防御 生命(固定值生成吧)
	public string[] _enchantMaterials;				//附魔消耗物品
	public string _breakupLoot;						//分解能获得的奖励 遗物分解
	#endregion

	[Header("—————幽灵加速每分钟花费的钻石—————")]
	public ObscuredFloat[] _ghostGemPerM;           //幽灵加速每分钟花费的钻石

	public ObscuredInt[] _equipGroupGoldCost;		//装备合成卡池金币消耗
	public ObscuredInt[] _equipGroupGemCost;		//装备合成卡池金币消耗
	public ObscuredInt[] _perksGroupGoldCost;		//技能合成卡池金币消耗
	public ObscuredInt[] _perksGroupGemCost;		//技能合成卡池金币消耗
	#endregion


#region load

	/// <summary>
	/// Lazy accessor. The first read loads the "Vals_exVals" resource through ResLoader and caches
	/// it in _buf.
	/// </summary>
	public static Vals_exVals Inst {
		get {
			// The comparison uses Unity's overloaded null check. A cached object that has been
			// destroyed therefore counts as null and triggers a reload. A failed load also leaves
			// _buf null, so the next access tries again.
			if (_buf == null) {
				_buf = CommonCode.ResLoader.Load<Vals_exVals>("Vals_exVals");
			}
			return _buf;
		}
	}

	/// <summary>
	/// Copies the file config into this instance field by field. Scalars are assigned directly
	/// through the obscured types' implicit conversions. Arrays go through the
	/// toObscuredInt/toObscuredFloat helpers, and struct arrays through the two private builders
	/// below. The assignments are independent, so their order does not matter. Any field added to
	/// ValsFromFile must also be copied here, or it keeps its default value.
	/// </summary>
	public void load_exVals(ValsFromFile cfgs) {
		_resetPerkCode = cfgs._resetPerkCode;
		_resetAreaTaskCode = cfgs._resetAreaTaskCode;
		_encrypt = cfgs._encrypt;
		_resetRandProp = cfgs._resetRandProp;
		_banCheat = cfgs._banCheat;
		_banDataCover = cfgs._banDataCover;

		_funcFactor_base = cfgs._funcFactor_base;
		_funcFactor_power = cfgs._funcFactor_power;
		// Replaces the whole array rather than editing it, so the new length comes from the
		// config. Code that indexes _funcFactor_add must not assume the default five entries.
		_funcFactor_add = cfgs._funcFactor_add.toObscuredFloat();
		_rangeDisNear = cfgs._rangeDisNear;
		_rangeDisFar = cfgs._rangeDisFar;
		_rangeDamage_x_min = cfgs._rangeDamage_x_min;
		_poisonToDamage = cfgs._poisonToDamage;

		_base_atkP = cfgs._base_atkP;
		_base_defP = cfgs._base_defP;
		_base_atkM = cfgs._base_atkM;
		_base_defM = cfgs._base_defM;
		_base_atk = cfgs._base_atk;
		_base_hp = cfgs._base_hp;
		_base_shield = cfgs._base_shield;

		_base_atkP_mon = cfgs._base_atkP_mon;
		_base_defP_mon = cfgs._base_defP_mon;
		_base_atkM_mon = cfgs._base_atkM_mon;
		_base_defM_mon = cfgs._base_defM_mon;
		_base_atk_mon = cfgs._base_atk_mon;
		_base_hp_mon = cfgs._base_hp_mon;
		_base_shield_mon = cfgs._base_shield_mon;

		_itemLvMaxBase = cfgs._itemLvMaxBase;
		_itemLvMaxPerQuality = cfgs._itemLvMaxPerQuality;
		_dropInInfinite = cfgs._dropInInfinite;
		_dropWithBless = cfgs._dropWithBless;
		_dropEquipInInfinite = cfgs._dropEquipInInfinite;
		_dropEquipWithBless = cfgs._dropEquipWithBless;
		_unlockSmeltOnClear = cfgs._unlockSmeltOnClear;
		_unlockAgentiaOnClear = cfgs._unlockAgentiaOnClear;
		_unlockGhostOnClear = cfgs._unlockGhostOnClear;
		_unlockS3OnClear = cfgs._unlockS3OnClear;
		_unlockS4OnClear = cfgs._unlockS4OnClear;
		_unlockS6OnClear = cfgs._unlockS6OnClear;
		_unlockS7OnClear = cfgs._unlockS7OnClear;
		_unlockPerkOnClear = cfgs._unlockPerkOnClear;
		_unlockShopOnClear = cfgs._unlockShopOnClear;
		_unlockArenaOnClear = cfgs._unlockArenaOnClear;
		_unlockWarehouseClear = cfgs._unlockWarehouseClear;
		_unlockSeasonCardClear = cfgs._unlockSeasonCardClear;
		_unlockSeasonOnClear = cfgs._unlockSeasonOnClear;
		_unlockSeasonRaceOnClear = cfgs._unlockSeasonRaceOnClear;
		_unlockNewcomerRankOnClear = cfgs._unlockNewcomerRankOnClear;
		_newcomerRankShowingHours = cfgs._newcomerRankShowingHours;
		_unlockBreakupOnClear = cfgs._unlockBreakupOnClear;
		_unlockBDRecommendationOnClear = cfgs._unlockBDRecommendationOnClear;
		_guideLoginOnClear = cfgs._guideLoginOnClear;
		_guideAutoFindPath = cfgs._guideAutoFindPath;

		_shardDropRate = cfgs._shardDropRate;
		_shardDropRateInInfinite = cfgs._shardDropRateInInfinite;

		_packExGoldCost_Sct = cfgs._packExGoldCost.toObscuredInt();
		_packExGemCost_Sct = cfgs._packExGemCost.toObscuredInt();
		_lootTimeGoldCost_Sct = cfgs._lootTimeGoldCost.toObscuredInt();
		_lootTimeGemCost_Sct = cfgs._lootTimeGemCost.toObscuredInt();
		_lootRefreshShopCost_Sct = cfgs._lootRefreshShopCost.toObscuredInt();
		// Builds a new array of obscured entries instead of reusing the config objects. Afterwards
		// this instance holds no reference to the cfgs array itself.
		_buyShardCfgs_Sct = loadBuyShardCfg_Sct(cfgs._buyShardCfgs);
		_buyShardCount = cfgs._buyShardCount;
		_dropPerkCost = cfgs._dropPerkCost;
		_exPerkMaxCount = cfgs._exPerkMaxCount;
		_perkResetFreeLevels = cfgs._perkResetFreeLevels;
		_skinSlot = cfgs._skinSlot;
		_divideScale = cfgs._divideScale;
		_divideCheckSize = cfgs._divideCheckSize;

		_freeDailyLootTime = cfgs._freeDailyLootTime;
		_freeWeekendLootTime = cfgs._freeWeekendLootTime;
		_monthlyAwardGem = cfgs._monthlyAwardGem;
		_freeDailyShardNum = cfgs._freeDailyShardNum;
		_freeWeekendShardNum = cfgs._freeWeekendShardNum;

		_arenaLv = cfgs._arenaLv.toObscuredInt();
		_arenaWinScore = cfgs._arenaWinScore;
		_arenaLoseScore = cfgs._arenaLoseScore;
		_arenaBattleTime = cfgs._arenaBattleTime;

		_dungeonRecoveryRate = cfgs._dungeonRecoveryRate;

		_dungeonUnlockAddShardCount = cfgs._dungeonUnlockAddShardCount;

		_failLoseStartDungeon = cfgs._failLoseStartDungeon;
		// The string and integer forms of the failure dungeon are copied from separate config
		// fields. No check ties one to the other.
		_failLoseStartDungeon_int = cfgs._failLoseStartDungeon_int;

		_equipMaxPower = cfgs._equipMaxPower;
		_equipPackRate = cfgs._equipPackRate;
		_exclusiveEqRate = cfgs._exclusiveEqRate.toObscuredFloat();
		_equipPower_rateAdd = cfgs._equipPower_rateAdd;

		_enchantMaterials = cfgs._enchantMaterials;

		_freezeIgnoreTime = cfgs._freezeIgnoreTime;
		_forceDamage_xMax = cfgs._forceDamage_xMax;
		_runePuppetSearchDis = cfgs._runePuppetSearchDis;
		_rateManaSwitchCost = cfgs._rateManaSwitchCost;

		_waitSkillAddDamage_xMaxSec = cfgs._waitSkillAddDamage_xMaxSec;

		_rateAgentiaItem = cfgs._rateAgentiaItem;

		_agentiaAnimalMatMaxCount = cfgs._agentiaAnimalMatMaxCount;

		
		//分解礼包
		_breakupGiftScore = cfgs._breakupGiftScore;
		_breakupAddScore = cfgs._breakupAddScore;
		_breakupLoot = cfgs._breakupLoot;

		_dailyPackCount = cfgs._dailyPackCount;
		_weekPackCount = cfgs._weekPackCount;

		_breakRewardMaxCount = cfgs._breakRewardMaxCount;
		_arenaFreeRefreshCount = cfgs._arenaFreeRefreshCount;

		_reviewGuideUnlockLevel = cfgs._reviewGuideUnlockLevel;
		_reviewGuideAwardGem = cfgs._reviewGuideAwardGem;
		_smeltEqLvAdd = cfgs._smeltEqLvAdd;
		
		_ghostGemPerM = cfgs._ghostGemPerM.toObscuredFloat();

		_s2DeptMaxCount = cfgs._s2DeptMaxCount;
		_s2DeptRemoveCompensation = cfgs._s2DeptRemoveCompensation;
		_reviveConsumeGem = cfgs._reviveConsumeGem;

		_seasonNumber = cfgs._seasonNumber;

		_qqGroupKey = cfgs._qqGroupKey;
		_qqGroupNum = cfgs._qqGroupNum;
		_qqGroupiOSKey = cfgs._qqGroupiOSKey;
		_banItemIDList = cfgs._banItemIDList;

		_highDropRate = cfgs._highDropRate;

		_areaGuide = cfgs._areaGuide.toObscuredInt();

		_equipGroupGoldCost = cfgs._equipGroupGoldCost.toObscuredInt();
		_equipGroupGemCost = cfgs._equipGroupGemCost.toObscuredInt();
		_perksGroupGoldCost = cfgs._perksGroupGoldCost.toObscuredInt();
		_perksGroupGemCost = cfgs._perksGroupGemCost.toObscuredInt();


		_endlessDayCount = cfgs._endlessDayCount;
		_endlessMultipleMaxCount = cfgs._endlessMultipleMaxCount;

		_isOpenGameVersionCode = cfgs._isOpenGameVersionCode;
		_newPowerSkillLv = cfgs._newPowerSkillLv;
		_newPowerOffLineLv = cfgs._newPowerOffLineLv;
		_handBookBuyEqNumMax = cfgs._handBookBuyEqNumMax;

		// The endless challenge cost table is rebuilt from the config's entries, one _Sct entry
		// per source entry, in the same order.
		_endlessCost = loadEndlessChallengeConsume(cfgs._endlessCost);

		_legendPropForgeMintmarkCost		= cfgs._legendPropForgeMintmarkCost;
		_legendPropForgeIntensifyCost		= cfgs._legendPropForgeIntensifyCost;
		_legendPropForgeIntensifyExCost		= cfgs._legendPropForgeIntensifyExCost;
		_legendPropForgeIntensifyAddVal		= cfgs._legendPropForgeIntensifyAddVal;
	}



	/// <summary>
	/// Converts each plain buyShardCfg into a buyShardCfg_Sct at the same index. The name is copied
	/// and both cost arrays are turned into obscured int arrays. An empty input yields an empty
	/// array. A null input throws on Length before anything is built.
	/// </summary>
	buyShardCfg_Sct[] loadBuyShardCfg_Sct(buyShardCfg[] cfgs) {
		int len = cfgs.Length;
		var buf = new buyShardCfg_Sct[len];
		for (int i = 0; i < len; i++) {
			buyShardCfg cfg = cfgs[i];
			buyShardCfg_Sct c = new buyShardCfg_Sct() {
				_name = cfg._name,
				_buyShardGemCost = cfg._buyShardGemCost.toObscuredInt(),
				_buyShardGoldCost = cfg._buyShardGoldCost.toObscuredInt(),
            };

			buf[i] = c;
		}
		return buf;
	}
	/// <summary>
	/// Same pattern as loadBuyShardCfg_Sct for endless challenge costs. Each _count and _goldCost
	/// is assigned directly into the _Sct struct, so the result has the same length and order as
	/// cfgs.
	/// </summary>
	EndlessChallengeConsumeCfg_Sct[] loadEndlessChallengeConsume(EndlessChallengeConsumeCfg[] cfgs) {
		int len = cfgs.Length;
		var buf = new EndlessChallengeConsumeCfg_Sct[len];
		for (int i = 0; i < len; i++) {
			EndlessChallengeConsumeCfg cfg = cfgs[i];
			EndlessChallengeConsumeCfg_Sct c = new EndlessChallengeConsumeCfg_Sct() {
				_count = cfg._count,
				_goldCost = cfg._goldCost,
			};

			buf[i] = c;
		}
		return buf;
	}

	/// <summary>
	/// Rebuilds _MonExPowerCfgs from JSON records. Records are first grouped into per-type lists,
	/// in input order, then packed into one MonExPowerCfg per type. The old array is replaced
	/// completely, not merged.
	/// </summary>
	public void loadExMons(Json_MonExPower[] monExPowers) {
		Dictionary<exPowerType, List<MonExPowerGroup>> mons = new Dictionary<exPowerType, List<MonExPowerGroup>>();

		for (int i = 0; i < monExPowers.Length; i++) {
			Json_MonExPower monPower = monExPowers[i];
			
			// The record's type string is parsed into exPowerType, and records that parse to the
			// same value share one group list.
			exPowerType type	= monPower._type.toEnum<exPowerType>();
			var	group = new MonExPowerGroup();
			// _levels must have at least two entries. The first becomes the lower bound of the
			// level range and the second the upper bound.
			group._rangeLevel	= new Vector2Int(monPower._levels[0], monPower._levels[1]);
			group._ex_atk_x		= monPower._ex_atk_x;
			group._ex_damage_x	= monPower._ex_damage_x;
			group._ex_hp_x		= monPower._ex_hp_x;
			group._ex_def_x		= monPower._ex_def_x;
			// Ids count up from 1 within each type, following input order. For example, records of
			// types A, B, A get ids "1", "2" for A and "1" for B, and the final array has 2
			// entries.
			if(mons.ContainsKey(type))
            {
				group._id = (mons[type].Count+1).ToString(); 
				mons[type].Add(group);
			}
            else
            {
				group._id = "1";
				mons.Add(type, new List<MonExPowerGroup>() { group });
            }
        }

		// The array is sized to the number of distinct types, not the number of records.
		_MonExPowerCfgs = new MonExPowerCfg[mons.Count];
		int index = 0;
		// Entries are written in the dictionary's key enumeration order. The array index therefore
		// does not identify a type, and callers should match on _type or _name.
		foreach(var key in mons.Keys)
        {
			var cfg = new MonExPowerCfg();
			cfg._name = key.ToString();
			cfg._type = key;
			cfg._exPowers = mons[key].ToArray();
			_MonExPowerCfgs[index++] = cfg;
		}
	}
#endregion
}
