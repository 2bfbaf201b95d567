/*
 * Holds the tuning data for legendary properties on equipment and the rules for rolling, checking
 * and describing them. Inst loads the component as a resource once, then HotFixBreakUpCfg reads
 * "randProp_Legend.txt" and, when it has content, loadDataFromCfg rebuilds the per-quality rate
 * tables and the property pool. randLegendProp uses those tables to decide whether a generated
 * item gets a property and, if so, draws one by weight from the pool entries that match the item.
 * The remaining methods look up pool entries by id, turn a stored 0..1 rate into a value, and
 * build description text and sorted lists for the UI. The rate arrays are indexed by
 * (int)eItemQuality, so they must stay in step with that enum.
 */
using CommonCode;
using DataNet;
using DG.Tweening;
using Season2;
using JalmeDex;
using Season3;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Ex = CommonCode.Ex;

/// <summary>
/// 属性池子 实体类
/// </summary>
public class Vals_LegendProp : MonoBehaviour {
    /// <summary>
    /// Cached singleton. Inst fills it on first access, so the hot-fix config is applied once per
    /// load.
    /// </summary>
    private static Vals_LegendProp _buf = null;
    /// <summary>
    /// Shape of the hot-fix JSON. loadDataFromCfg needs each per-quality float array to hold
    /// exactly one entry per eItemQuality name; an array of any other length is logged and skipped.
    /// </summary>
    [Serializable]
    public class legendPropCfg
    {
        /// <summary>
        /// Base chance per quality, copied into _origRateOfQua_UI and used as the first term of the
        /// roll in randLegendProp.
        /// </summary>
        public float[] _origRateOfQuas;
        /// <summary>
        /// Extra chance per quality for equipment-pack drops, copied into _exRate_EquipPack.
        /// </summary>
        public float[] _exRate_EquipPack;
        public exRate_FloorBoss _exRate_FloorBoss;                                                          // 敌方主线boss故事特殊属性的掉落率加成与等级间隔_bossFloorRange
        public exRate_FloorBoss[] _exRate_ModPacks;                                                                     // 每个MOD属性的掉落率加成
        public float[] _exRate_RebelBoss;                                                                               // 叛逆greenboss的属性倍率表，id为bossLv，不需要+1
        /// <summary>
        /// Break-up progress per property quality, copied into _qualityProgressOnBreakUp.
        /// </summary>
        public float[] _qualityProgressOnBreakUp;
        /// <summary>
        /// Weights per quality for getRandQuality, copied into _qualityPowerOnSmelt.
        /// </summary>
        public float[] _qualityPowerOnSmelt;
        /// <summary>
        /// Extra chance per quality for handbook drops, copied into _exRate_HandBook.
        /// </summary>
        public float[] _exRate_HandBook;
        /// <summary>
        /// Raw pool entries. Each one is turned into a legendProp by legendProp.init.
        /// </summary>
        public legendPropJson[] _propPool;
    }
    [Serializable]
    public class legendPropJson : Json_ItemRandProp {
        public string[] _banEquips;
        public int _banSmelt;
        public LegenPropTypeOnCreate _typeOnCreate;
        public string _valRangeEx;
        public string _propTag;//精华属性标签,用于记录对应技多的模式
    }

    /// <summary>
    /// Runtime pool that every lookup and roll in this class scans in order. loadDataFromCfg
    /// replaces it as a whole.
    /// </summary>
    public legendProp[] _propPool;
    [HeaderAttribute("游戏内公共资源")]
    public Color[] _descBgColor;                                                    // 精华属性描述farme图片
    public RefGameObject[] _fxBackQualiay;                                          // 背包中传奇装备不同品质光效(FxControl)
    public RefGameObject[] _fxBackQualiayEx;                                        // 背包中传奇装备不同品质光效(粒子特效) ( 没有配置贴纸的还使用FxControl, 保证兼容性 )
    public RefGameObject[] _fxWarehouseQualiay;                                     // 仓库中传奇装备不同品质光效(FxControl)
    public RefGameObject[] _fxWarehouseQualiayEx;                                   // 仓库中传奇装备不同品质光效(粒子特效) ( 没有配置贴纸的还使用FxControl, 保证兼容性 )
    public RefGameObject[] _fxDescIconQualiay;                                      // 详细描述中传奇装备图标不同品质光效
    public RefGameObject[] _fxDescIconQualiayEx;                                    // 详细描述中传奇装备图标不同品质光效(粒子特效) ( 没有配置贴纸的还使用FxControl, 保证兼容性 )
    public RefGameObject[] _fxDescMsgExQualiay;                                     // 详细描述属性光效(当前头盔才有)
    public RefGameObject[] _fxBattleSkillIconQualiay;                               // 战斗界面查看装备信息中传奇装备不同品质光效
    public RefGameObject[] _fxBattleSkillIconQualiayEx;                             // 战斗界面查看装备信息中传奇装备不同品质光效(粒子特效) ( 没有配置贴纸的还使用FxControl, 保证兼容性 )
    public RefGameObject[] _fxEquipPackIconQualiay;                                 // 装备宝箱中已鉴定传奇装备不同品质光效
    public RefGameObject[] _fxEquipPackIconQualiayEx;                               // 装备宝箱中已鉴定传奇装备不同品质光效(粒子特效) ( 没有配置贴纸的还使用FxControl, 保证兼容性 )
    public RefGameObject[] _fxForgeIconQualiay;                                     // 装备打造界面传奇装备不同品质光效
    public RefGameObject[] _fxForgeIconQualiayEx;                                   // 装备打造界面传奇装备不同品质光效(粒子特效) ( 没有配置贴纸的还使用FxControl, 保证兼容性 )
    public RefGameObject[] _arenaEquipQualiay;                                      // 竞技场选择装备不同品质光效
    public RefGameObject[] _arenaEquipQualiayEx;                                    // 竞技场选择装备不同品质光效(粒子特效) ( 没有配置贴纸的还使用FxControl, 保证兼容性 )
    public RefGameObject[] _legendPropForgeQualiay;                                 // 装备精华打造界面的传奇属性光效
    public RefGameObject[] _legendPropForgeQualiayEx;                               // 装备精华打造界面的传奇属性光效(粒子特效) ( 没有配置贴纸的还使用FxControl, 保证兼容性 )
    public RefGameObject _legendPropSmelt;                                          // 装备精华打造界面道具熔炼光效
    public RefGameObject _legendPropExSmelt;                                        // 装备精华打造界面道具熔炼光效(粒子特效)
    public RefGameObject _fxBackSemlt;                                              // 背包界面中选中传奇装备进入熔炼状态时背景光效
    public RefGameObject _uiLegendPropForge;                                        // 装备精华UI
    public RefGameObject _uiLegendPropList;                                         // 装备精华属性列表UI
    public RefGameObject _uiLegendPropHandbook;                                     // 装备精华回路库UI
    /// <summary>
    /// Loads the component and then applies the hot-fix file, in that order, so the file's values
    /// override the serialized ones.
    /// </summary>
    public static Vals_LegendProp Inst {
        get {
            if (_buf == null) {
                _buf = ResLoader.Load<Vals_LegendProp>("Vals_LegendProp");
                _buf.HotFixBreakUpCfg();
            }
            return _buf;
        }
    }
    /// <summary>
    /// When the file read returns nothing, the serialized values stay in use. Being public, it can
    /// also be called again to reload the config.
    /// </summary>
    public void HotFixBreakUpCfg() {
        var cfgData = SingletonUnity<SG_HotFix>.Instance.SynRead("randProp_Legend.txt");
        if (Ex.isNotNull(cfgData)) {
            legendPropCfg data = JsonRW.loadStr<legendPropCfg>(cfgData, false);
            loadDataFromCfg(data);
        }
    }
    /// <summary>
    /// Each per-quality table is rebuilt only when its config length equals the number of
    /// eItemQuality names; otherwise the error is logged and the previous table is kept. The boss
    /// tables and the pool are assigned without a length check.
    /// </summary>
    private void loadDataFromCfg(legendPropCfg data) {
        if (data == null) {
            return;
        }
        // 0、基础掉率
        int qualityMaxNum = Enum.GetNames(eItemQuality.normal.GetType()).Length;
        // Example: with five qualities, a config array of length 4 logs "4 != 5" and leaves
        // _origRateOfQua_UI unchanged.
        if (data._origRateOfQuas.Length != qualityMaxNum) {
            Ex.log(string.Format("传奇随机属性品质配置数量异常，配置长度 {0} != {1}", data._origRateOfQuas.Length, qualityMaxNum), Color.red);
        }
        else {
            _origRateOfQua_UI = new origRateOfQua[qualityMaxNum];
            for (int i = 0; i < qualityMaxNum; ++i) {
                _origRateOfQua_UI[i] = new origRateOfQua() { _quality = (eItemQuality)i, _rate = data._origRateOfQuas[i] };
            }
        }
        // 0.1 属性宝箱掉率
        if (data._exRate_EquipPack.Length != qualityMaxNum) {
            Ex.log(string.Format("传奇随机属性装备宝箱品质配置数量异常，配置长度 {0} != {1}", data._exRate_EquipPack.Length, qualityMaxNum), Color.red);
        }
        else {
            _exRate_EquipPack = new origRateOfQua[qualityMaxNum];
            for (int i = 0; i < qualityMaxNum; ++i) {
                _exRate_EquipPack[i] = new origRateOfQua() { _quality = (eItemQuality)i, _rate = data._exRate_EquipPack[i] };
            }
        }
        // 1、熔炼品质权重
        if (data._qualityPowerOnSmelt.Length != qualityMaxNum) {
            Ex.log(string.Format("传奇随机属性熔炼品质配置数量异常，配置长度 {0} != {1}", data._qualityPowerOnSmelt.Length, qualityMaxNum), Color.red);
        } else {
            _qualityPowerOnSmelt = new origRateOfQua[qualityMaxNum];
            for (int i = 0; i < qualityMaxNum; ++i) {
                _qualityPowerOnSmelt[i] = new origRateOfQua() { _quality = (eItemQuality)i, _rate = data._qualityPowerOnSmelt[i] };
            }
        }
        // 2、拆解进度品质权重
        if (data._qualityProgressOnBreakUp.Length != qualityMaxNum) {
            Ex.log(string.Format("传奇随机属性分解进度品质配置数量异常，配置长度 {0} != {1}", data._qualityProgressOnBreakUp.Length, qualityMaxNum), Color.red);
        } else {
            _qualityProgressOnBreakUp = new origRateOfQua[qualityMaxNum];
            for (int i = 0; i < qualityMaxNum; ++i) {
                _qualityProgressOnBreakUp[i] = new origRateOfQua() { _quality = (eItemQuality)i, _rate = data._qualityProgressOnBreakUp[i] };
            }
        }
        // 3、HandBook
        if (data._exRate_HandBook.Length != qualityMaxNum) {
            Ex.log(string.Format("传奇随机属性装备宝箱品质配置数量异常，配置长度 {0} != {1}", data._exRate_HandBook.Length, qualityMaxNum), Color.red);
        }
        else {
            _exRate_HandBook = new origRateOfQua[qualityMaxNum];
            for (int i = 0; i < qualityMaxNum; ++i) {
                _exRate_HandBook[i] = new origRateOfQua() { _quality = (eItemQuality)i, _rate = data._exRate_HandBook[i] };
            }
        }
        // 4、boss加成
        _exRate_FloorBoss = data._exRate_FloorBoss;
        _exRate_RebelBoss = data._exRate_RebelBoss;
        _exRate_ModPack = new exRate_ModPack() { _modLevelRate = data._exRate_ModPacks };

        // 5、属性池
        var len = data._propPool.Length;
        _propPool = new legendProp[data._propPool.Length];
        for (int i = 0; i < len; ++i) {
            _propPool[i] = new legendProp();
            _propPool[i].init(data._propPool[i]);
        }
        Ex.log(string.Format("精华属性更新完成,共{0}个", len));
    }

    // 随机到的属性1的百分比
    public KeyValuePair<string, float> randLegendProp(string tags, Game_ItemEquip equip, Game_ItemEquip_Save equipSave, GenEquipType genEquipType) {
        // 传奇属性匹配关键字

        eItemQuality fetchQua;
        // 掉落大概率与装备品质成正比，熔炼另有概率计算保证高品质
        float exRateLegen = Ex.rand(0, 1f) - _origRateOfQua_UI[(int)equipSave._quality]._rate;
        // Each bonus case adjusts the roll and then jumps to the Normal case, which holds the
        // shared selection logic. Any type without a case here gets no property.
        switch (genEquipType) {
            case GenEquipType.FloorBoss:                                                            // 怪物是BOSS，极大概率掉率加成
            {
                    // The floor bonus is interpolated from the endless record level, not from the
                    // current level.
                    exRateLegen -= _exRate_FloorBoss.getExRate(Game_SaveLoad.rwEndlessRecordLevel);
                    goto case GenEquipType.Normal;
                }
            case GenEquipType.RebelBoss:                                                            // 叛逆boss，专属掉落率加成
            {
                    var bossLv = 0;
                    if (S3SpaceManager.IsBattleBoss) {
                        bossLv = Season2.ASingleton<S3SpaceManager>.instance.s3BossDataLevel._layer;
                        Debug.Log("rebel boos Lv:" + bossLv);
                    }
                    // bossLv indexes the table directly with no +1, and stays 0 outside a boss
                    // battle; getRebelBossRate range-checks, so levels outside the table add nothing.
                    exRateLegen -= getRebelBossRate(bossLv, equipSave._quality);
                    goto case GenEquipType.Normal;
                }
            // The pack bonus is looked up by the item's quality, in the same way as the base rate.
            case GenEquipType.EquipPack:                                                            // ExRay_RandEquipPack.c 装备宝箱怪
            {
                    exRateLegen -= _exRate_EquipPack[(int)equipSave._quality]._rate;
                    goto case GenEquipType.Normal;
                }
            case GenEquipType.Smelt:
                {
                    // Smelting replaces the roll with -1. The base rate and the random draw are
                    // ignored, and a property is always drawn when any entry matches.
                    exRateLegen = -1f;
                    goto case GenEquipType.Normal;
                }
            case GenEquipType.ModPack:                                                                 // HeroMod_LegendPack.c 人物mod包属性中
                {
                    // The mod-pack bonus uses the current game level as the floor value for its
                    // bands.
                    exRateLegen -= _exRate_ModPack.getExRate(Game_Level.rwInst.GetLevel());
                    goto case GenEquipType.Normal;
                }
            case GenEquipType.HandBook: {
                    exRateLegen -= _exRate_HandBook[(int)equipSave._quality]._rate;
                    goto case GenEquipType.Normal;
                }
            default:
                return new KeyValuePair<string, float>(string.Empty, 0f);
            case GenEquipType.Normal:
                // A roll of 0 or more means the item gets no property.
                if (exRateLegen >= 0) {
                    return new KeyValuePair<string, float>(string.Empty, 0f);
                }

                // Maps the running total of weights to a pool index. Example: matching weights 3,
                // 5 and 2 give the keys 3, 8 and 10.
                Dictionary<int, int> rateList = new Dictionary<int, int>();
                int allRate = 0;
                // The target quality is drawn with smelt weights, capped at the item's own
                // quality, and is then lowered as needed below.
                fetchQua = getRandQuality(equipSave._quality);
                // When no entry matches the target quality, the target drops one step and the scan
                // repeats. At normal quality the failure is logged and the loop stops. A retry
                // happens only while rateList is empty, so allRate is still 0 at the start of each
                // pass.
                do {
                    // An entry qualifies only if its quality equals the current target, it is not
                    // smelt-banned during a smelt, its quality does not exceed the item's quality,
                    // and the item's name is not in its ban list.
                    Func<legendProp, bool> condition = (legendProp prop) => {
                        if (prop._allowQuality != fetchQua) {
                            return false;
                        }
                        if (prop._banSmelt && genEquipType == GenEquipType.Smelt) {
                            return false;
                        }
                        if (prop._allowQuality > equipSave._quality) {
                            return false;
                        }
                        if (prop._banEquips != null && prop._banEquips.contains(equip.name)) {
                            return false;
                        }
                        return true;
                    };
                    for (int i = 0; i < _propPool.Length; ++i) {
                        var propCfg = _propPool[i];
                        // Tag matching comes first, so the item's tags must satisfy the entry's
                        // allowed types before the other checks run.
                        if (propCfg._allowType.hasMatchWords(tags) && condition(propCfg)) {
                            allRate += propCfg._weight;
                            rateList.Add(allRate, i);
                        }
                    }
                    if (rateList.Count >= 1) {
                        break;
                    } else if (fetchQua > eItemQuality.normal) {
                        fetchQua = fetchQua - 1;
                    }
                    else {
                        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Error, "精华属性", "熔炼匹配失败：" + equip.rGameName.local());
                        break;
                    }
                } while(true);

                if (allRate != 0) {
                    // Weighted pick: the first key greater than ran wins. Example: with keys 3, 8
                    // and 10, ran = 4 selects the entry stored under 8.
                    var ran = Ex.rand(0, allRate);
                    foreach (var rateKv in rateList) {
                        if (ran < rateKv.Key) {
                            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Data, "精华属性", "通过" + genEquipType + "获得精华属性：" + _propPool[rateKv.Value]._id);
                            return new KeyValuePair<string, float>(_propPool[rateKv.Value]._id, Ex.rand(0, 1f));
                        }
                    }
                    // Reached if ran is not below any key, for example when the draw equals
                    // allRate. Control then falls through to the failure return.
                    CommonCode.Ex.logError("没有随机到精华属性，概率：" + ran + "/" + allRate);
                }
                else {
                    CommonCode.Ex.logError("没有匹配到精华属性，关键字：" + tags);
                }
                Ex_DataNetOp.SendGameLog(DataNet.LogTag.Error, "精华属性", genEquipType + "匹配失败：" + equip.rGameName.local());
                // On failure the id is empty, but the rate is random rather than 0.
                return new KeyValuePair<string, float>(string.Empty, Ex.rand(0, 1f));
        }
    }

    /// <summary>
    /// Linear search by id. Callers in this class treat a null result as an unknown id.
    /// </summary>
    public legendProp GetLegendPropCfg(string id) {
        return _propPool.find(val => val._id == id);
    }

    // 熔炼属性或随机属性时，获取的掉落属性品质
    eItemQuality getRandQuality(eItemQuality maxQua) {
        float allRate = 0;
        for (int i = 0; i <= (int)maxQua; ++i) {
            allRate += _qualityPowerOnSmelt[i]._rate;
        }
        // A zero or negative total leaves nothing to draw from, so the lowest quality is returned.
        if (allRate <= 0) {
            return eItemQuality.normal;
        }

        float ran = Ex.rand(0, allRate);
        for (int i = 0; i <= (int)maxQua; ++i) {
            ran -= _qualityPowerOnSmelt[i]._rate;
            if (ran < 0) {
                return (eItemQuality)i;
            }
        }
        // Reached only when the subtraction never goes below zero, for example when ran equals the
        // total.
        return eItemQuality.normal;
    }

    /// <summary>
    /// Progress comes from the property's own quality, not from the item's. An unknown id gives 0.
    /// </summary>
    public float getBreakUpProgress(string id) {
        legendProp propData = GetLegendPropCfg(id);
        if (propData == null) {
            return 0f;
        }
        return _qualityProgressOnBreakUp[(int)propData._allowQuality]._rate;
    }

    // 获取装备合法属性
    public List<string> getValidLegendPropIds(string name, string tags) {
        Ex.log("装备tags=" + tags);
        List<string> validProp = new List<string>();
        for (int i = 0; i < _propPool.Length; ++i) {
            legendProp propData = _propPool[i];
            if (propData._banEquips.contains(name)) {
                // 被ban的物品
                continue;
            }
            if (propData._allowType.hasMatchWords(tags) == false) {
                // 不满足tags的匹配条件
                continue;
            }
            validProp.Add(propData._id);
        }
        return validProp;
    }

    /// <summary>
    /// Parses an item string whose first part is the prefab name and whose second part is the
    /// equipment save. It returns null if parsing fails or the item is not equipment, and otherwise
    /// returns the matching pool entries, which may be an empty list.
    /// </summary>
    public List<legendProp> getValidLegendProp(string itemStr) {
        string[] itemData = itemStr.toItemData();
        if (itemData == null || itemData.Length<2) {
            return null;
        }
        var item = Game_Item.getPfb(itemData[0]);
        if (item == null) {
            return null;
        }
        var equip = item as Game_ItemEquip;
        if (equip == null) {
            return null;
        }

        var equipSave = Game_ItemEquip_Save.loadStr(itemData[1]);
        if (equipSave == null) {
            return null;
        }

        // Tags come from the save's allowed-type string for this equipment, so the result depends
        // on the stored item state as well as the prefab.
        var legendPropIds = Vals_LegendProp.Inst.getValidLegendPropIds(itemData[0], equipSave.getRandPropAllowType(equip, false));

        List<legendProp> list = new List<legendProp>();
        foreach (var id in legendPropIds) {
            var prop = Vals_LegendProp.Inst.GetLegendPropCfg(id);
            if (prop != null) {
                list.Add(prop);
            }
        }

        return list;
    }

    // 获取装备合法属性
    public bool checkHasValidLegendProp(string name, string tags) {
        int allSelect = 0;
        int smeltSelect = 0;
        for (int i = 0; i < _propPool.Length; ++i) {
            legendProp propData = _propPool[i];
            if (propData._banEquips.contains(name)) {                                   // 被ban的物品
                continue;
            }
            if (propData._allowType.hasMatchWords(tags) == false) {                     // 不满足tags的匹配条件
                continue;
            }
            // Example: a normal entry that allows smelting plus an epic entry that is smelt-banned
            // give allSelect 9 and smeltSelect 1. The method returns false and logs the missing
            // masterwork, perfect and legend generation bits and the missing masterwork and
            // perfect smelt bits.
            switch (propData._allowQuality) {
                case eItemQuality.normal:
                    allSelect |= 1;
                    if (!propData._banSmelt) {
                        smeltSelect |= 1;
                    }
                    break;
                case eItemQuality.masterwork:
                    allSelect |= 2;
                    if (!propData._banSmelt) {
                        smeltSelect |= 2;
                    }
                    break;
                case eItemQuality.perfect:
                    allSelect |= 4;
                    if (!propData._banSmelt) {
                        smeltSelect |= 4;
                    }
                    break;
                case eItemQuality.epic:
                    allSelect |= 8;
                    if (!propData._banSmelt) {
                        smeltSelect |= 8;
                    }
                    break;
                case eItemQuality.legend:
                    allSelect |= 16;
                    if (!propData._banSmelt) {
                        smeltSelect |= 16;
                    }
                    break;
            }

            // All five smelt bits being set implies all five generation bits are set too, so the
            // remaining entries need not be scanned.
            if (smeltSelect == 0b11111) {       // 31
                {
                    return true;
                }
            }
        }
        if ((allSelect & 0b00001) == 0) {         // 1
            Ex.log(name + "生成时没有匹配的白色品质精华属性", Color.red);
        }
        if ((allSelect & 0b00010) == 0) {         // 2
            Ex.log(name + "生成时没有匹配的绿色品质精华属性", Color.red);
        }
        if ((allSelect & 0b00100) == 0) {         // 4
            Ex.log(name + "生成时没有匹配的蓝色品质精华属性", Color.red);
        }
        if ((allSelect & 0b01000) == 0) {         // 8
            Ex.log(name + "生成时没有匹配的紫色色品质精华属性", Color.red);
        }
        if ((allSelect & 0b10000) == 0) {         // 16
            Ex.log(name + "生成时没有匹配的橙色品质精华属性", Color.red);
        }

        // Only the three lowest qualities are reported for smelting.
        if ((smeltSelect & 0b00001) == 0) {       // 1
            Ex.log(name + "精华熔炼时没有匹配的白色品质精华属性", Color.yellow);
        }
        if ((smeltSelect & 0b00010) == 0) {       // 2
            Ex.log(name + "精华熔炼时没有匹配的绿色品质精华属性");
        }
        if ((smeltSelect & 0b00100) == 0) {       // 4
            Ex.log(name + "精华熔炼时没有匹配的蓝色品质精华属性");
        }
        return false;
    }

    /// <summary>
    /// bossLv is used as a direct index. Levels outside the table return 0, so they add no bonus.
    /// </summary>
    public float getRebelBossRate(int bossLv, eItemQuality qua) {
        if (bossLv < 0 || bossLv >= _exRate_RebelBoss.Length) {
            return 0f;
        }
        return _exRate_RebelBoss[bossLv];
    }

    // 关于Boss装备的掉落加成，以及额外属性

    [Serializable]
    public class origRateOfQua {            // 不同品质的权重
        public eItemQuality _quality;
        public float _rate;
    }
    /// <summary>
    /// Base chance per quality, read at the start of randLegendProp.
    /// </summary>
    public origRateOfQua[] _origRateOfQua_UI;
    public origRateOfQua[] _exRate_EquipPack;                                           // 装备宝箱随机到的品质掉落率
    public origRateOfQua[] _qualityPowerOnSmelt;                                        // 进入熔炼时概率修正
    public origRateOfQua[] _qualityProgressOnBreakUp;                                   // 拆解时，熔炼能量计算
    public origRateOfQua[] _exRate_HandBook;                                            // 手册中的额外掉率加成

    [Serializable]
    public class exRate_FloorBoss {     // 敌方主线boss 掉率加成
        public int[] _floors = new int[2];
        public float[] _exRate = new float[2];
        public float getExRate(int floor) {
            Ex.log(string.Format("获取主线boss加成：{0} @ {1}", floor, Game_SaveLoad.rwPlayLevel));
            if (floor > _floors[1] || floor < _floors[0]) {
                return 0;
            }
            var percent = (float)(floor - _floors[0]) / (_floors[1] - _floors[0]);
            return _exRate[0] + (_exRate[1] - _exRate[0]) * percent;
        }
    }
    public exRate_FloorBoss _exRate_FloorBoss;

    [Serializable]
    public class exRate_ModPack {       // 每个MOD属性的掉落率加成
        public exRate_FloorBoss[] _modLevelRate = new exRate_FloorBoss[2];
        public float getExRate(int floor) {
            float exRate = 0;
            foreach (var modLevel in _modLevelRate) {
                exRate = modLevel.getExRate(floor);
                if (exRate > 0) {
                    return exRate;
                }
            }
            return 0;
        }
    }
    public exRate_ModPack _exRate_ModPack;

    public float[] _exRate_RebelBoss;                                                    // 叛逆greenboss的属性倍率表，id为bossLv，不需要+1

    [System.Serializable]
    public class legendProp : Data_ItemRandProp { //! 未来前端和后端，可能需要两套数据
                                                  //! 后端如果为了维护2个数据读取类的，会出bug，所以还是有前端进行配置
        public string[] _banEquips;                                                             // 不允许这些装备随机到该属性
        public bool _banSmelt;                                                                  // 是否展示在熔炼页中
        public LegenPropTypeOnCreate _typeOnCreate;                                             // 随机属性生成时的品质计算方式
        public CommonCode.ValMinMax[] _valRangeEx;                                              // 属性增幅范围
        public LegenPropTag[] _propTag;
        public void init(legendPropJson jsonData) {
            base._id = jsonData._id;
            base._spName = jsonData._spName;
            base._allowType = jsonData._allowType;
            // The quality name is converted to eItemQuality, with the entry id passed along to
            // toEnum.
            base._allowQuality = jsonData._allowQuality.toEnum<eItemQuality>(jsonData._id);
            base._modType = jsonData._modType;
            base._op = jsonData._op;
            base._bindSkillName = jsonData._bindSkillName;
            base._isBindCurrentSkill = jsonData._isBindCurrentSkill == 1;
            base._weight = jsonData._weight;
            base._desc = jsonData._desc;
            base._tag = jsonData._tag;

            _banEquips = jsonData._banEquips;                  // !!! banEquips是一对数组，格式错误可能会导致数组越界访问错误
            _banSmelt = jsonData._banSmelt == 1;
            _typeOnCreate = jsonData._typeOnCreate;
            _valInterval = jsonData._valInterval;
            // Tags are space-separated, and each part is converted to LegenPropTag.
            string[] tagStr = jsonData._propTag.Split(' ');
            _propTag = new LegenPropTag[tagStr.Length];
            for(var i =0; i < tagStr.Length; ++i) {
                _propTag[i] = tagStr[i].toEnum<LegenPropTag>("");
            }

            // 最大百分比
            // 修饰词范围
            string[] vals = jsonData._valRange.Remove(jsonData._valRange.Length - 1).Replace("(", "").Split(')');
            CommonCode.ValMinMax[] valRange = new CommonCode.ValMinMax[vals.Length];
            for (var i = 0; i < valRange.Length; ++i) {
                string[] minMax = vals[i].Split(' ');
                float min = minMax.getVal<float>(0, 0);
                float max = minMax.getVal<float>(1, 1);
                valRange[i] = new CommonCode.ValMinMax(min, max);
            }
            _valRange = valRange;
            // The enhanced range uses the same format. When it is missing, an error is logged and
            // _valRangeEx is left as it was.
            if (jsonData._valRangeEx.isNotNull()) {
                string[] valsEx = jsonData._valRangeEx.Remove(jsonData._valRangeEx.Length - 1).Replace("(", "").Split(')');
                CommonCode.ValMinMax[] valRangeEx = new CommonCode.ValMinMax[valsEx.Length];
                for (var i = 0; i < valRangeEx.Length; ++i) {
                    string[] minMax = valsEx[i].Split(' ');
                    float min = minMax.getVal<float>(0, 0);
                    float max = minMax.getVal<float>(1, 1);
                    valRangeEx[i] = new CommonCode.ValMinMax(min, max);
                }
                _valRangeEx = valRangeEx;
            }
            else {
                Debug.LogError($"{base._id}属性中，神铸配置为空");
            }

            // 属性生成范围
            string[] genVals = jsonData._valGenRange.Remove(jsonData._valGenRange.Length - 1).Replace("(", "").Split(')');
            Vector3[] valGenRange = new Vector3[genVals.Length];
            for (var i = 0; i < valGenRange.Length; ++i) {
                string[] minMax = genVals[i].Split(' ');
                float refVal = minMax.getVal<float>(0, 0);
                float min = minMax.getVal<float>(1, 1);
                float max = minMax.getVal<float>(2, 1);
                valGenRange[i] = new Vector3(refVal, min, max);
            }
            _valGenRange = valGenRange;
        }

        /// <summary>
        /// Only the first range is used to turn a rate into a value.
        /// </summary>
        public float getRateVal(float rate) {
            return rate.RateVal(_valRange[0]);
        }
        /// <summary>
        /// Rounded to the nearest integer by Mathf.RoundToInt.
        /// </summary>
        public int getRateValI(float rate) {
            return Mathf.RoundToInt(getRateVal(rate));
        }
    }

    /// <summary>
    /// 获取随机属性描述值
    /// </summary>
    /// <param name="id"></param>
    /// <param name="val"></param>
    /// <param name="isPropEx"></param>
    /// <returns></returns>
    public string GetRandPropDes(string id, float val = -1, bool isPropEx = false, string valColorMsg = "", string rangeValColorMsg = "") {
        StringBuilder sbMsg = new StringBuilder();
        legendProp mDataItem = Vals_LegendProp.Inst.GetLegendPropCfg(id);
        string propDesc = mDataItem._desc.local();

        float multiplier = 1;
        float startingValue = 0;

        // Only the first parenthesised group is read as the operator. Example: "(10 2)" gives a
        // start of 10 and a multiplier of 2.
        int beginIndex = propDesc.IndexOf("(");
        if (beginIndex >= 0) {
            int endIndex = propDesc.IndexOf(")");
            string operate = propDesc.Substring(beginIndex, endIndex - beginIndex + 1);
            propDesc = propDesc.Replace(operate, "");
            operate = operate.Substring(1, operate.Length - 2); // 获取op全部数据
            var opRate = operate.Split(' ');
            startingValue = opRate.getVal<float>(0, 0);
            multiplier = opRate.getVal<float>(1, 0);
        }


        // Each pass replaces the first remaining "{...}" with text that contains no braces, so the
        // loop ends once all placeholders are filled.
        while (true) {
            int tmpIndex = propDesc.IndexOf("{");
            if (tmpIndex < 0) {
                break;
            }
            int endIndex = propDesc.IndexOf("}");
            string tmpMsg = propDesc.Substring(tmpIndex, endIndex - tmpIndex + 1);
            sbMsg.Clear();
            // Plus and minus signs are stripped from inside the placeholder before it is used as a
            // format string.
            string filterOperater = tmpMsg.Replace("+", "");
            filterOperater = filterOperater.Replace("-", "");
            if (val >=0) {
                // Example: with start 10, multiplier 2 and a mapped value of 3, the placeholder
                // "{0:F1}" gives "16.0". A range of 1..5 then appends "(12.0-20.0)".
                float tmpVal = startingValue + mDataItem.getRateVal(val) * multiplier;
                string valMsg =  string.Format(filterOperater, tmpVal);
                if (valColorMsg.isNotNull()) {
                    valMsg = valMsg.rich(valColorMsg);
                }
                sbMsg.Append(valMsg);
            }
            CommonCode.ValMinMax[] rangeVal = isPropEx ? mDataItem._valRangeEx : mDataItem._valRange;
            foreach (var tmpRangeVal in rangeVal) {
                string rateVal = "";
                rateVal += "(";
                rateVal += string.Format(filterOperater, startingValue + tmpRangeVal._min * multiplier);
                rateVal += "-";
                rateVal += string.Format(filterOperater, startingValue + tmpRangeVal._max * multiplier);
                rateVal += ")";
                if (rangeValColorMsg.isNotNull()) {
                    rateVal = rateVal.rich(rangeValColorMsg);
                }
                sbMsg.Append(rateVal);
            }
            string realMsg = sbMsg.ToString();
            propDesc = propDesc.Replace(tmpMsg, realMsg);
        }
        return propDesc;
    }
    /// <summary>
    /// Produces a "title:description" line with the value highlighted. The value comes from the
    /// base or enhanced range, and rate 1 gives the maximum. The "(max)" marker is added when the
    /// current and maximum values format to the same text.
    /// </summary>
    public string GetRandPropDesNotRangeVal(string id, float propVal = 0, bool isPropEx = false, bool isIntensify = false) {
        legendProp propData = GetLegendPropCfg(id);
        float val = 0;
        float maxVal = 0;
        if (isPropEx) {
            val = GetPropExValFloat(id, propVal);
            maxVal = GetPropExValFloat(id, 1);
        }
        else {
            val = GetPropValFloat(id, propVal);
            maxVal = GetPropValFloat(id, 1);
        }
        // When the mod type names no role skill, the description is a single format string filled
        // with the value.
        if (null == Game_RoleSkill.getPfb(propData._modType)) {
            string desStr = string.Format(propData._desc.local().Replace("{", "<color=#ffea03ff>{").Replace("}", "}</color>"), val);
            string desStrMax = string.Format(propData._desc.local().Replace("{", "<color=#ffea03ff>{").Replace("}", "}</color>"), maxVal);
            // 处理一下最大值在配置表中设置对应万分之一的显示
            if (desStr == desStrMax) {
                desStr = string.Format(propData._desc.local().Replace("{", "<color=#ffea03ff>{").Replace("}", "}(max)</color>"), val);
            }
            var titlekey = isPropEx ? "ui_randPropLegendEx_title" : "ui_randPropLegend_title";
            if (isIntensify) {
                titlekey += "_intensify";
            }
            desStr = titlekey.local() + ":" + desStr;
            return desStr;
        }
        else {
            // For skill-bound entries, each "(min addon)" group after the text yields one
            // placeholder value, min + addon * val. Example: "{0} and {1}(5 2)(1 0.5)" with val 3
            // gives 11 and 2.5.
            string[] strArr = propData._desc.local().Replace(")", "").Split('(');
            string desText = strArr[0];
            float[] arr4Val = new float[strArr.Length - 1];
            float[] arr4MaxVal = new float[strArr.Length - 1];
            for (int i = 1; i < strArr.Length; i++) {
                string[] mainVal = strArr[i].Split(' ');
                float min = mainVal.getVal<float>(0, 0);
                float addon = mainVal.getVal<float>(1, 0);
                float tmpVal = min + addon * val;
                arr4Val[i - 1] = tmpVal;
                float tmpMaxVal = min + addon * maxVal;
                arr4MaxVal[i - 1] = tmpMaxVal;
            }
            // The text before the first "(" is passed through local() again before the
            // placeholders are filled.
            string desStr = desText.local().Replace("{", "<color=#ffea03ff>{").Replace("}", "}</color>").formatWithArray<float>(arr4Val);
            string desStrMax = desText.local().Replace("{", "<color=#ffea03ff>{").Replace("}", "}</color>").formatWithArray<float>(arr4MaxVal);
            // 处理一下最大值在配置表中设置对应万分之一的显示
            if (desStr == desStrMax) {
                desStr = desText.local().Replace("{", "<color=#ffea03ff>{").Replace("}", "}(max)</color>").formatWithArray<float>(arr4Val);
            }
            desText = desStr;
            // The title key depends on whether the enhanced range is used, and gets "_intensify"
            // appended when isIntensify is set.
            var titlekey = isPropEx ? "ui_randPropLegendEx_title" : "ui_randPropLegend_title";
            if (isIntensify) {
                titlekey += "_intensify";
            }
            desText = titlekey.local() + ":" + desText;
            return desText;
        }
    }
    /// <summary>
    /// 获取属性信息
    /// </summary>
    /// <param name="saveData"></param>
    /// <param name="curPropVal"></param>
    /// <param name="maxPropVal"></param>
    /// <param name="isPropEx"></param>
    public void GetPropInfo(Game_ItemEquip_Save saveData, out float curPropVal, out float maxPropVal, out bool isPropEx) {
        var propCfg = Inst.GetLegendPropCfg(saveData.rRandPropLegend);
        float propVal = Inst.GetPropValFloat(saveData.rRandPropLegend, saveData.rRandPropLegendVal);
        float baseMaxVal = Inst.GetPropValFloat(saveData.rRandPropLegend, 1);
        float reportedMaxVal;
        if (rIsPropMax(propCfg, propVal, baseMaxVal)) {
            if (propCfg._valRange[0]._min == 0 && propCfg._valRange[0]._max == 0) {
                curPropVal = propVal;
                maxPropVal = baseMaxVal;
                isPropEx = false;
                return;
            }
            isPropEx = true;
            curPropVal = Inst.GetPropExValFloat(saveData.rRandPropLegend, saveData.rRandPropLegendExVal);
            reportedMaxVal = Inst.GetPropExValFloat(saveData.rRandPropLegend, 1f);
        }
        else {
            isPropEx = false;
            curPropVal = propVal;
            reportedMaxVal = baseMaxVal;
        }
        maxPropVal = reportedMaxVal;
    }

    /// <summary>
    /// 获取属性信息
    /// </summary>
    /// <param name="saveData"></param>
    /// <param name="curPropVal"></param>
    /// <param name="maxPropVal"></param>
    /// <param name="isPropEx"></param>
    public void GetPropInfo(Game_ItemEquip_Save saveData, out int curPropVal, out int maxPropVal, out bool isPropEx) {
        var propCfg = Inst.GetLegendPropCfg(saveData.rRandPropLegend);
        int propVal = Inst.GetPropValInt(saveData.rRandPropLegend, saveData.rRandPropLegendVal);
        int baseMaxVal = Inst.GetPropValInt(saveData.rRandPropLegend, 1);
        int reportedMaxVal;
        if (rIsPropMax(propCfg, propVal, baseMaxVal)) {
            if (propCfg._valRange[0]._min == 0 && propCfg._valRange[0]._max == 0) {
                curPropVal = propVal;
                maxPropVal = baseMaxVal;
                isPropEx = false;
                return;
            }
            isPropEx = true;
            curPropVal = Inst.GetPropExValInt(saveData.rRandPropLegend, saveData.rRandPropLegendExVal);
            reportedMaxVal = Inst.GetPropExValInt(saveData.rRandPropLegend, 1f);
        }
        else {
            isPropEx = false;
            curPropVal = propVal;
            reportedMaxVal = baseMaxVal;
        }
        maxPropVal = reportedMaxVal;
    }

    /// <summary>
    /// Checks the item's stored base rate against rate 1 for its property.
    /// </summary>
    public bool rIsPropMax(Game_ItemEquip_Save equipSave) {
        legendProp propData = GetLegendPropCfg(equipSave.rRandPropLegend);
        float val = GetPropValFloat(equipSave.rRandPropLegend, equipSave.rRandPropLegendVal);
        float maxVal = GetPropValFloat(equipSave.rRandPropLegend, 1);
        return rIsPropMax(propData, val, maxVal);
    }

    /// <summary>
    /// An entry whose first range is 0..0 never counts as maximum. Otherwise it is maximum when the
    /// values are equal or when their descriptions format to the same text, using the same
    /// formatting as GetRandPropDesNotRangeVal.
    /// </summary>
    public bool rIsPropMax(legendProp randPropLegendCfg, float val, float maxVal) {
        if (randPropLegendCfg._valRange[0]._min == 0 && randPropLegendCfg._valRange[0]._max == 0) {
            return false;
        }
        if (val == maxVal) {
            return true;
        }
        if (null == Game_RoleSkill.getPfb(randPropLegendCfg._modType)) {
            string desStr = string.Format(randPropLegendCfg._desc.local().Replace("{", "<color=#ffea03ff>{").Replace("}", "}</color>"), val);
            string desStrMax = string.Format(randPropLegendCfg._desc.local().Replace("{", "<color=#ffea03ff>{").Replace("}", "}</color>"), maxVal);
            if (desStr == desStrMax) {
                return true;
            }
        }
        else {
            string[] strArr = randPropLegendCfg._desc.local().Replace(")", "").Split('(');
            string desText = strArr[0];
            float[] arr4Val = new float[strArr.Length - 1];
            float[] arr4MaxVal = new float[strArr.Length - 1];
            for (int i = 1; i < strArr.Length; i++) {
                string[] mainVal = strArr[i].Split(' ');
                float min = mainVal.getVal<float>(0, 0);
                float addon = mainVal.getVal<float>(1, 0);
                float tmpVal = min + addon * val;
                arr4Val[i - 1] = tmpVal;
                float tmpMaxVal = min + addon * maxVal;
                arr4MaxVal[i - 1] = tmpMaxVal;
            }
            string desStr = desText.local().Replace("{", "<color=#ffea03ff>{").Replace("}", "}</color>").formatWithArray(arr4Val);
            string desStrMax = desText.local().Replace("{", "<color=#ffea03ff>{").Replace("}", "}</color>").formatWithArray(arr4MaxVal);
            if (desStr == desStrMax) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// /// 统一转换为正确格式的内部数字
    /// </summary>
    /// <param name="id"></param>
    /// <param name="rate"></param>
    public float GetPropValFloat(string id, float rate) {
        legendProp propData = _propPool.find(val => val._id == id);
        if (propData == null) {
            Ex_DataNetOp.SendGameLog(LogTag.Error, "精华属性异常", "没找到ID=" + id);
            return 0;
        }
        return propData.getRateVal(rate);
    }
    // 统一转换为正确格式的内部数字
    public int GetPropValInt(string id, float rate) {
        legendProp propData = _propPool.find(val => val._id == id);
        if (propData == null) {
            Ex_DataNetOp.SendGameLog(LogTag.Error, "精华属性异常", "没找到ID=" + id);
            return 0;
        }
        return propData.getRateValI(rate);
    }
    // 统一转换为正确格式的内部数字
    public float GetPropExValFloat(string id, float rate) {
        legendProp propData = _propPool.find(val => val._id == id);
        if (propData == null) {
            Ex_DataNetOp.SendGameLog(LogTag.Error, "精华属性异常", "没找到ID=" + id);
            return 0;
        }
        return rate.RateVal(propData._valRangeEx[0]);
    }
    //统一转换为正确格式的内部数字
    public int GetPropExValInt(string id, float rate) {
        legendProp propData = _propPool.find(val => val._id == id);
        if (propData == null) {
            Ex_DataNetOp.SendGameLog(LogTag.Error, "精华属性异常", "没找到ID=" + id);
            return 0;
        }
        return Mathf.RoundToInt(rate.RateVal(propData._valRangeEx[0]));
    }

    /// <summary>
    /// Orders properties in four groups: new state first, then refresh state, then entries that
    /// have forge save data, then the rest. Within each group, higher qualities come first and
    /// input order is kept. New state takes precedence over refresh, and an item appearing twice in
    /// the same group is added once.
    /// </summary>
    public List<legendProp> SortPropList(List<legendProp> propList, bool checkLock, bool checkState) {
        // 排序，1锁定，2有状态，3不带状态，按品质由高到低排序
        Dictionary<eItemQuality, List<legendProp>> lockDict = new Dictionary<eItemQuality, List<legendProp>>();
        Dictionary<eItemQuality, List<legendProp>> unLockDict = new Dictionary<eItemQuality, List<legendProp>>();
        Dictionary<eItemQuality, List<legendProp>> newPropDict = new Dictionary<eItemQuality, List<legendProp>>();
        Dictionary<eItemQuality, List<legendProp>> refreshPropDict = new Dictionary<eItemQuality, List<legendProp>>();
        List<legendProp> list = new List<legendProp>();
        foreach (var item in propList) {
            // With checkLock off, every entry counts as having forge data. With it on, only
            // entries found in LegendPropForgeSave do.
            bool bLock = true;
            if (checkLock) {
                if (LegendPropForgeSave.instance.GetPropData(item._id) == null) {
                    bLock = false;
                }
            }
            bool bHasNewProp = false;
            bool bHasRefreshState = false;
            if (checkState) {
                bHasNewProp = LegendPropForgeSave.instance.HasNewPropState(item._id);
                if (!bHasNewProp) {
                    bHasRefreshState = LegendPropForgeSave.instance.HasRefreshPropNumState(item._id);
                }
            }
            if (bHasNewProp) {
                if (!newPropDict.ContainsKey(item._allowQuality)) {
                    newPropDict.Add(item._allowQuality, new List<legendProp>());
                }
                if (!newPropDict[item._allowQuality].Contains(item)) {
                    newPropDict[item._allowQuality].Add(item);
                }
            }
            else if (bHasRefreshState) {
                if (!refreshPropDict.ContainsKey(item._allowQuality)) {
                    refreshPropDict.Add(item._allowQuality, new List<legendProp>());
                }
                if (!refreshPropDict[item._allowQuality].Contains(item)) {
                    refreshPropDict[item._allowQuality].Add(item);
                }
            }
            else if (bLock) {
                if (!lockDict.ContainsKey(item._allowQuality)) {
                    lockDict.Add(item._allowQuality, new List<legendProp>());
                }
                if (!lockDict[item._allowQuality].Contains(item)) {
                    lockDict[item._allowQuality].Add(item);
                }
            }
            else {
                if (!unLockDict.ContainsKey(item._allowQuality)) {
                    unLockDict.Add(item._allowQuality, new List<legendProp>());
                }
                if (!unLockDict[item._allowQuality].Contains(item)) {
                    unLockDict[item._allowQuality].Add(item);
                }
            }
        }
        // Qualities are walked from the highest integer value down to 0, which relies on the enum
        // values being 0..count-1.
        var count = Enum.GetValues(typeof(eItemQuality)).Length;
        for (int i = count - 1; i >= 0; --i) {
            eItemQuality qua = (eItemQuality)i;
            if (newPropDict.ContainsKey(qua)) {
                foreach (var prop in newPropDict[qua]) {
                    list.Add(prop);
                }
            }
        }
        for (int i = count - 1; i >= 0; --i) {
            eItemQuality qua = (eItemQuality)i;
            if (refreshPropDict.ContainsKey(qua)) {
                foreach (var prop in refreshPropDict[qua]) {
                    list.Add(prop);
                }
            }
        }
        for (int i = count - 1; i >= 0; --i) {
            eItemQuality qua = (eItemQuality)i;
            if (lockDict.ContainsKey(qua)) {
                foreach (var prop in lockDict[qua]) {
                    list.Add(prop);
                }
            }
        }
        for (int i = count - 1; i >= 0; --i) {
            eItemQuality qua = (eItemQuality)i;
            if (unLockDict.ContainsKey(qua)) {
                foreach (var prop in unLockDict[qua]) {
                    list.Add(prop);
                }
            }
        }
        return list;

    }
}
