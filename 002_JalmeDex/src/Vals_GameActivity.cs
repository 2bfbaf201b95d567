/*
 * Supplies the game-activity configuration as a lazily loaded singleton MonoBehaviour: Inst loads
 * the Vals_GameActivity resource once and runs HotUpCfg on it. HotUpCfg calls one method per
 * activity. Each of these reads its own text file through SG_HotFix.SynRead and parses it with
 * JsonRW.loadStr. It then replaces the inspector-set config, except for the new-year config, which
 * is handed to the parsed object's HotFix instead. Read-only properties expose these configs to
 * the rest of the game. The class also fans out refresh calls, decides the activity menu red dot,
 * records accumulated payments and grants items from "id,count" strings.
 */
using CommonCode;
using FENNERA;
using JalmeDex;
using System;
using UnityEngine;

public class Vals_GameActivity : MonoBehaviour
{
    private static Vals_GameActivity _buf = null;
    public static Vals_GameActivity Inst
    {
        get
        {
            // The resource is loaded and hot-fixed only once. Later changes to the hot-fix files
            // reach this object only if HotUpCfg or a single HotFix method is called again.
            // HotUpCfg runs on the loaded result without a null check, so the resource must exist.
            if (_buf == null)
            {
                _buf = ResLoader.Load<Vals_GameActivity>("Vals_GameActivity");
                _buf.HotUpCfg();
            }

            return _buf;
        }
    }

    [Header("伤害活动预设")]
    public RefGameObject _monPfb;

    public RefGameObject _damageActivitiesSettlement;

    public RefGameObject _fxChristmas_win;

    public RefGameObject _fxChristmas_S;

    public RefGameObject _uiChristmasBox;

    /// <summary>
    /// These getters read the field at call time. After a hot-fix method replaces a field, new
    /// calls see the new object, while references taken earlier still point to the old one.
    /// </summary>
    public RebelGiftCfg rRebelGiftCfg => _rebelGiftCfg;

    public Game_ActivityExchange rExchangeActivityCfg => _exchangeActivityCfg;

    public Game_ActivityNewYearCfg newYearCfg => _newYearCfg;

    public Game_ActivityTask rTaskActivitiesCfg => _taskActivitiesCfg;

    public Game_ActivityTask2 rTask2ActivitiesCfg => _task2ActivitiesCfg;

    public Game_ActivityAllServerRacing rAllServerRacing => _allServerRacing;

    public Game_ActivityWelfare rWelfareActivityCfg => _welfareActivityCfg;

    public Game_ActivityWeekGiftIap rWeekGiftIapCfg => _weekGiftIapCfg;

    public Game_ActivityLimitIap rLimitIapCfg => _limitIapCfg;

    public Game_ActivityAccumulatedPay rAccumulatedPayCfg => _accumulatedPayCfg;

    public Game_ActivityDamage rDamageActivitiesCfg => _damageActivitiesCfg;

    public Game_ActivityS6OreRate rS6OreRateCfg => _s6OreRateCfg;

    public Game_ActivitySignIn rSignInCfg => _signInCfg;

    /// <summary>
    /// Static, so it can be read without loading the singleton.
    /// </summary>
    public static string rActivityCfgDir
    {
        get
        {
            return Vals.rCfgRootDir + "/gameActivity";
        }
    }

    public bool rIsOpenRebelGift
    {
        get
        {
            return _isOpenRebel;
        }
    }

    public bool rIsOpenNewPower
    {
        get
        {
            return _isNewPower;
        }
    }

    /// <summary>
    /// 叛军宝箱开关
    /// </summary>
    [Header("叛军宝箱开关")]
    [SerializeField]
    private bool _isOpenRebel = false;
    /// <summary>
    /// 新手助力开关
    /// </summary>
    [Header("新手助力开关")]
    [SerializeField]
    private bool _isNewPower = false;
    /// <summary>
    /// 新年活动配置
    /// </summary>
    [Header("新年活动配置")]
    [SerializeField]
    private Game_ActivityNewYearCfg _newYearCfg;
    /// <summary>
    /// 叛军宝箱配置
    /// </summary>
    [Header("叛军宝箱配置")]
    [SerializeField]
    private RebelGiftCfg _rebelGiftCfg;
    /// <summary>
    /// 兑换活动配置
    /// </summary>
    [Header("兑换活动配置")]
    [SerializeField]
    private Game_ActivityExchange _exchangeActivityCfg;
    /// <summary>
    /// 福利活动配置
    /// </summary>
    [Header("福利活动配置")]
    [SerializeField]
    private Game_ActivityWelfare _welfareActivityCfg;
    /// <summary>
    /// 周礼包活动配置
    /// </summary>
    [Header("周礼包活动配置")]
    [SerializeField]
    private Game_ActivityWeekGiftIap _weekGiftIapCfg;
    /// <summary>
    /// 限时内购
    /// </summary>
    [Header("限时内购活动")]
    [SerializeField]
    private Game_ActivityLimitIap _limitIapCfg;

    [Header("累充活动")]
    [SerializeField]
    private Game_ActivityAccumulatedPay _accumulatedPayCfg;
    /// <summary>
    /// 伤害活动
    /// </summary>
    [Header("伤害活动")]
    [SerializeField]
    private Game_ActivityDamage _damageActivitiesCfg;

    /// <summary>
    /// S6矿石产生倍数活动 临时 
    /// </summary>
    [Header("S6矿石产生倍数活动 临时")]
    [SerializeField]
    private Game_ActivityS6OreRate _s6OreRateCfg;

    /// <summary>
    /// 任务活动
    /// </summary>
    [Header("任务活动")]
    [SerializeField]
    private Game_ActivityTask _taskActivitiesCfg;
    /// <summary>
    /// 任务活动 2
    /// </summary>
    [Header("任务活动2")]
    [SerializeField]
    private Game_ActivityTask2 _task2ActivitiesCfg;

    /// <summary>
    /// 全服竞速活动 
    /// </summary>
    [Header("全服竞速")]
    [SerializeField]
    private Game_ActivityAllServerRacing _allServerRacing;

    /// <summary>
    /// Unlike the other configs, this one is a public field, so it can be written directly as well
    /// as read through rSignInCfg.
    /// </summary>
    [Header("签到活动")]
    public Game_ActivitySignIn _signInCfg;


    /// <summary>
    /// Forwards the refresh, in a fixed order, to four inspector configs (exchange, welfare,
    /// damage, task 2) and to four GActivity singletons. The other configs held by this class are
    /// not refreshed here.
    /// </summary>
    public void CheckRefreshData()
    {
        rExchangeActivityCfg.CheckRefreshData();
        rWelfareActivityCfg.CheckRefreshData();
        rDamageActivitiesCfg.CheckRefreshData();
        rTask2ActivitiesCfg.CheckRefreshData();
        GActivity_CapsuleToysConfig.rInfo.CheckRefreshData();
        GActivity_CookingWorkshop.rInfo.CheckRefreshData();
        GActivity_SeasonActivity.rInfo.CheckRefreshData();
        GActivity_WheelDiscContest.rInfo.CheckRefreshData();
    }
    /// <summary>
    /// Below 1000 the value is printed with two decimals, so 999 gives "999.00", and negative
    /// scores also take this branch. From 1000 up it is shown in thousands with two truncated, not
    /// rounded, decimals: 12345 splits into 12 and 345, and the digits 3 and 4 give "12.34K".
    /// Likewise 1999 gives "1.99K". There is no larger unit, so 5000000 gives "5000.00K".
    /// </summary>
    public static string GetScoreStr(long score)
    {
        if (score < 1000)
        {
            return score.ToString("f2");
        }
        else
        {
            long first = score / 1000;
            long last = score % 1000;
            string lastNum = (last / 100).ToString() + (last % 100 / 10).ToString();
            return string.Format("{0}.{1}K", first, lastNum);
        }
    }

    /// <summary>
    /// Parses "id,count" and ignores any fields after the second. It returns without effect when
    /// there are fewer than two fields, when isNull rejects the id, or when the count is not an
    /// integer; for example, "gold,abc" grants nothing. The parsed count then passes through
    /// CommonCode.Ex.max with 1 before use.
    /// </summary>
    public void AddItem(string itemStr)
    {
        string[] itemStr1 = itemStr.Split(',');

        int itemCount = 1;
        if (itemStr1.Length < 2)
        {
            return;
        }
        if (itemStr1[0].isNull())
        {
            return;
        }
        if (!int.TryParse(itemStr1[1], out itemCount))
        {
            return;
        }
        itemCount = CommonCode.Ex.max(itemCount, 1);

        // gold and coin are matched before the item lookup, so they never reach Game_Item.getPfb.
        if (itemStr1[0] == "gold")
        {
            Game_SaveLoad.rwGold += itemCount;
            return;
        }

        if (itemStr1[0] == "coin")
        {
            // Keep these two calls together with the same count, so the coin total and the amount
            // passed to legalAddCoin stay equal.
            Game_SaveLoad.wNotEventCoin += itemCount;
            Ex_CheatCheck.Inst.legalAddCoin(itemCount);
            return;
        }

        // When getPfb gives null, the string is dropped. A known item is stored only when its type
        // is smelt or other; any other type falls through without being added.
        Game_Item itemPfb = Game_Item.getPfb(itemStr1[0]);
        if (itemPfb == null)
        {
            return;
        }

        if (itemPfb.rType == eItemType.smelt || itemPfb.rType == eItemType.other)
        {
            Game_SaveLoad.addItem(itemStr1[0], itemCount, true, false, ItemGroup.None);
            return;
        }
    }

    /// <summary>
    /// 热更活动配置
    /// </summary>
    public void HotUpCfg()
    {

        // Each call touches only its own field and file, so the order of these calls does not
        // change the result. When isNotNull rejects a file's text, that config keeps its inspector
        // value.
        HotFixS6OreRateUpCfg();
        HotFixDamageActivitiesUpCfg();
        HotFixAccumulatedPayUpCfg();
        HotFixExchangeActivityUpCfg();
        HotFixWelfareActivityUpCfg();
        HotFixWeekGiftIapUpCfg();
        HotFixLimitIapUpCfg();
        HotFixNewYearCfg();
        HotFixTaskActivityUpCfg();
        HotFixTask2ActivityUpCfg();
        HotFixAllServerRacingActivityUpCfg();


        HotFixSignInCfg();
    }

    /// <summary>
    /// 道具掉落倍率配置
    /// </summary>
    public void HotFixS6OreRateUpCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("s6OreRate.txt");
        if (jsonText.isNotNull())
        {
            // Whatever loadStr returns is stored here, null included. The accumulated-pay,
            // exchange, task, racing, welfare, week-gift and limit-IAP loaders do the same. The
            // damage, task 2 and sign-in loaders instead keep the old config when parsing yields
            // null.
            var cfgRes = JsonRW.loadStr<Game_ActivityS6OreRate>(jsonText, false);
            _s6OreRateCfg = cfgRes;
        }
    }

    /// <summary>
    /// 伤害活动配置
    /// </summary>
    public void HotFixDamageActivitiesUpCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("damageActivities.txt");
        if (jsonText.isNotNull())
        {
            var cfgRes = JsonRW.loadStr<Game_ActivityDamage>(jsonText, false);
            if (cfgRes != null)
            {
                _damageActivitiesCfg = cfgRes;
            }
        }
    }

    /// <summary>
    /// 累充活动配置
    /// </summary>
    public void HotFixAccumulatedPayUpCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("accumulatedPay.txt");
        if (jsonText.isNotNull())
        {
            var cfgRes = JsonRW.loadStr<Game_ActivityAccumulatedPay>(jsonText, false);
            _accumulatedPayCfg = cfgRes;
        }
    }

    /// <summary>
    /// 兑换活动配置
    /// </summary>
    public void HotFixExchangeActivityUpCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("exchangeActivity.txt");
        if (jsonText.isNotNull())
        {
            var cfgRes = JsonRW.loadStr<Game_ActivityExchange>(jsonText, false);
            _exchangeActivityCfg = cfgRes;
        }
    }

    /// <summary>
    /// 任务活动配置
    /// </summary>
    public void HotFixTaskActivityUpCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("taskActivity.txt");
        if (jsonText.isNotNull())
        {
            var cfgRes = JsonRW.loadStr<Game_ActivityTask>(jsonText, false);
            _taskActivitiesCfg = cfgRes;
        }
    }

    /// <summary>
    /// 任务活动配置 2
    /// </summary>
    public void HotFixTask2ActivityUpCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("task2Activity.txt");
        if (jsonText.isNotNull())
        {
            var cfgRes = JsonRW.loadStr<Game_ActivityTask2>(jsonText, false);
            if (cfgRes != null)
            {
                _task2ActivitiesCfg = cfgRes;
            }
        }
    }

    /// <summary>
    /// 活动配置
    /// </summary>
    public void HotFixAllServerRacingActivityUpCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("allServerRacing.txt");
        if (jsonText.isNotNull())
        {
            var cfgRes = JsonRW.loadStr<Game_ActivityAllServerRacing>(jsonText, false);
            _allServerRacing = cfgRes;
        }
    }

    /// <summary>
    /// 福利活动配置
    /// </summary>
    public void HotFixWelfareActivityUpCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("welfareActivity.txt");
        if (jsonText.isNotNull())
        {
            var cfgRes = JsonRW.loadStr<Game_ActivityWelfare>(jsonText, false);
            _welfareActivityCfg = cfgRes;
        }
    }

    /// <summary>
    /// 周礼包活动配置
    /// </summary>
    public void HotFixWeekGiftIapUpCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("weekGiftIap.txt");
        if (jsonText.isNotNull())
        {
            var cfgRes = JsonRW.loadStr<Game_ActivityWeekGiftIap>(jsonText, false);
            _weekGiftIapCfg = cfgRes;
        }
    }

    /// <summary>
    /// 限时内购
    /// </summary>
    public void HotFixLimitIapUpCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("limitIapCfg.txt");
        if (jsonText.isNotNull())
        {
            var cfgRes = JsonRW.loadStr<Game_ActivityLimitIap>(jsonText, false);
            _limitIapCfg = cfgRes;
        }
    }

    /// <summary>
    /// 新年活动
    /// </summary>
    public void HotFixNewYearCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("newYearCfg.txt");
        if (jsonText.isNotNull())
        {
            // The field is never reassigned here. The parsed Json_Game_ActivityNewYearCfg is given
            // the existing _newYearCfg through HotFix, so newYearCfg keeps returning the same
            // instance.
            var cfgRes = JsonRW.loadStr<Json_Game_ActivityNewYearCfg>(jsonText, false);
            if (cfgRes != null)
            {
                cfgRes.HotFix(_newYearCfg);
            }
        }
    }

    public void HotFixSignInCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("signIn.txt");
        if (jsonText.isNotNull())
        {
            var cfgRes = JsonRW.loadStr<Game_ActivitySignIn>(jsonText, false);
            if (cfgRes != null)
            {
                _signInCfg = cfgRes;
            }
        }
    }

    /// <summary>
    /// The checks run as an else-if chain and stop at the first match. Later conditions, including
    /// the CheckRedDot calls, are evaluated only while every earlier one is false. A positive rebel
    /// gift count on its own is enough to show the dot.
    /// </summary>
    public bool CheckGameAcitivtyEventeState()
    {
        bool showRedDot = false;
        if (Game_SaveLoad.rRebelGiftCount > 0)
        {
            showRedDot = true;
        }
        else if (!showRedDot && GActivity_RechargeDrawConfig.rInfo.rIsStartingActivity && GActivity_RechargeDrawConfig.rInfo.rIsCanLottery)
        {
            showRedDot = true;
        }
        else if (!showRedDot && GActivity_WheelDiscContest.rInfo.rIsStartingActivity && GActivity_WheelDiscContest.rInfo.CheckRedDot())
        {
            showRedDot = true;
        }
        else if (_task2ActivitiesCfg.rIsStartingActivity && _task2ActivitiesCfg.CheckRedDot())
        {
            showRedDot = true;
        }
        return showRedDot;
    }
    public void RefreshGameAcitivtyEventState()
    {
        // Goes through Inst, then adds or removes the red-dot state on the gameActivity menu so
        // that the menu matches the current check result.
        if (Inst.CheckGameAcitivtyEventeState())
        {
            BattleUiEventManager.Inst.AddMenuState(BattleUiEventManager.eMenuEventState.redDot, eMenuFunctionType.gameActivity);
        }
        else
        {
            BattleUiEventManager.Inst.RemoveMenuState(BattleUiEventManager.eMenuEventState.redDot, eMenuFunctionType.gameActivity);
        }
    }

    /// <summary>
    /// 累充通用统计
    /// </summary>
    /// <param name="cost"></param>
    public void AddAccumulateIap(float cost)
    {
        // The cost goes to both accumulated-pay trackers, and the save is written right after, so
        // a payment counted here is persisted at once.
        rAccumulatedPayCfg.AddAccumulateIap(cost);
        GActivity_RechargeDrawConfig.rInfo.AddAccumulateIap(cost);
        Game_SaveLoad.save(true, null, null);
    }

    /// <summary>
    /// 当前是否存在累充活动
    /// </summary>
    /// <returns></returns>
    public bool isAccumulateIapStarting()
    {
        // True while either the accumulated-pay activity or the recharge draw activity is running.
        return rAccumulatedPayCfg.rIsStartingActivity || GActivity_RechargeDrawConfig.rInfo.rIsStartingActivity;
    }

    /// <summary>
    /// Same field names as RebelGiftCfg, but with plain ints for the gold and gem bounds and no box
    /// icon.
    /// </summary>
    [Serializable]
    public class RebelGiftCfg_Json
    {
        public float _infiniteRate;
        public float _normalMonRate;
        public float _strengthenMonRate;
        public float _eliteMonRate;
        public int _minGoldCount;
        public int _maxGoldCount;
        public int _minGemCount;
        public int _maxGemCount;
        public RebelGiftItemCfg[] _itemCfg;
    }

    [Serializable]
    public class RebelGiftCfg
    {
        public float _infiniteRate;
        public float _normalMonRate;
        public float _strengthenMonRate;
        public float _eliteMonRate;
        public DInt _minGoldCount;
        public DInt _maxGoldCount;
        public DInt _minGemCount;
        public DInt _maxGemCount;
        public RebelGiftItemCfg[] _itemCfg;
        public Sprite _boxIcon;
    }

    /// <summary>
    /// Item entry used by both rebel gift classes.
    /// </summary>
    [Serializable]
    public class RebelGiftItemCfg
    {
        public int _rate;
        public string _itemID;
        public bool _isRare;
        public int _unlockLevel;
    }
}
