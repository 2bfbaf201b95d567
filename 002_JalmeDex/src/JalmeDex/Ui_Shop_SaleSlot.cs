/*
 * Drives the weekly-pack shop screen. Ui_Shop_SaleSlot only holds UI references for a daily-deal
 * slot. Ui_Shop_weekPack registers itself as a global instance and re-initialises its pack groups
 * whenever it is enabled. It runs per-frame countdowns to the next weekly reset and to the end of
 * the event. Gold, coin and item packs are bought directly through Purchaser, while smelt packs
 * first open _uiPanel, which calls back into PurchaseItem. Each successful purchase grants
 * rewards, any event give-away items, a per-type purchase count, a save, an analytics event and a
 * fly-to-counter effect.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// 负责商店中Daily Deals商品的状态
    /// </summary>
    public class Ui_Shop_SaleSlot : MonoBehaviour
    {
        /// <summary>
        /// Holds inspector-assigned references only; no logic is shown for this slot.
        /// </summary>
        public GameObject _imgFrame;
        public Text _itemName;
        public Image _frame;
        public Image _frameFree;
        public Image _itemIcon;
        public Image _itemShadow;
        public Image _itemIconCover;
        public Text _cost;
        public Image _iconGold;
        public Image _iconGem;
        public Text _costFree;
        public GameObject _soldOut;
        public Text _count;
        public GameObject _bdRecommend;
    }

    /// <summary>
    /// 周礼包主界面
    /// </summary>
    public class Ui_Shop_weekPack : MonoBehaviour
    {
        /// <summary>
        /// Inst is assigned in Start and cleared in OnDestroy, so other code sees this screen only
        /// between those two calls.
        /// </summary>
        public static Ui_Shop_weekPack Inst { get { return Glb<Ui_Shop_weekPack>.Inst; } }
        public static bool hasInst { get { return Glb<Ui_Shop_weekPack>.hasInst; } }
        /// <summary>
        /// 周礼包类型
        /// </summary>
        public enum eWeekPackType
        {
            /// <summary>
            /// Enum names are used through ToString as the _type key for event config lookups and
            /// as the key for SetWeekPackCount, so renaming a member changes those keys.
            /// </summary>
            gold,
            coin,
            smelt,
            legendRefine,
            legendGrow,
            legendCast
        }

        /// <summary>
        /// While the weekly-gift event runs, _bgColor[1] and _titleColor[1] are used; otherwise
        /// index 0 is used, so both arrays need at least two entries.
        /// </summary>
        [Header("周礼包活动")]
        [SerializeField]
        private GameObject _newYearView;
        [SerializeField]
        private Text _newYearTime;
        [SerializeField]
        private Image _bg;
        [SerializeField]
        private Color[] _bgColor;
        [SerializeField]
        private Text _textTitle;
        [SerializeField]
        private Color[] _titleColor;

        [SerializeField]
        private Ui_Shop_weekPack_Gourp _uiGoldPack;
        [SerializeField]
        private Ui_Shop_weekPack_Gourp _uiCoinPack;
        [SerializeField]
        private Ui_Shop_weekPack_Gourp _uiSmeltPack;
        /// <summary>
        /// Groups for the remaining pack types; purchases match a group to its type through rType.
        /// </summary>
        [SerializeField]
        private Ui_Shop_weekPack_Gourp[] _uiItemPack;
        public Ui_Shop_PanelOtional2 _uiPanel;
        [SerializeField]
        private RefGameObject _fxFlyGold;
        [SerializeField]
        private RefGameObject _fxFlyBlue;
        [SerializeField]
        private RefGameObject _fxBommGold;
        [SerializeField]
        private RefGameObject _fxBommBlue;
        [SerializeField]
        private RectTransform _flyEndPos;

        /// <summary>
        /// Labels that show the time left until the weekly reset; coUpdateTime rewrites every entry
        /// each frame.
        /// </summary>
        [HideInInspector]
        public List<Text> _upTimeTexts = new List<Text>();

        /// <summary>
        /// Set when the smelt option panel opens and read later in PurchaseItem, because the panel
        /// callback does not carry the pack type.
        /// </summary>
        private eWeekPackType _curPanelType;
        private IEnumerator _coUpTime;
        /// <summary>
        /// 86400 seconds.
        /// </summary>
        private const double _secPerDay = 1d * 24 * 60 * 60;

        // Use this for initialization
        void Start()
        {
            Glb<Ui_Shop_weekPack>.Inst = this;
        }
        void OnDestroy()
        {
            Glb<Ui_Shop_weekPack>.Inst = null;
        }

        void OnEnable()
        {
            // Each enable re-runs the weekly reset check and rebuilds every group, so the screen
            // reflects resets that happened while it was hidden.
            refresh();
        }

        public void OnDisable()
        {
            _uiPanel.gameObject.SetActive(false);
            // Clearing the reference lets the next AddUpTimeText call start a fresh countdown.
            _coUpTime = null;//UI关闭 所有协程暴力停止
            _upTimeTexts.Clear();
        }

        public void refresh()
        {//刷新显示
            // Runs before the groups initialise so they read post-reset purchase counts.
            Game_SaveLoad.CheckWeekReset();
            _uiGoldPack.Init();
            _uiCoinPack.Init();
            _uiSmeltPack.Init();
            foreach (var item in _uiItemPack)
            {
                item.Init();
            }
            if (Vals_GameActivity.Inst.rWeekGiftIapCfg.rIsStartingActivity)
            {
                _newYearView.SetActive(true);
                _bg.color = _bgColor[1];
                _textTitle.color = _titleColor[1];
                // The coroutine keeps the event countdown live and restores the normal look once
                // the event is over.
                StartCoroutine(coUpdateNewYearTime());
            }
            else
            {
                _bg.color = _bgColor[0];
                _textTitle.color = _titleColor[0];
                _newYearView.SetActive(false);
            }
        }

        public IEnumerator coUpdateNewYearTime()
        {
            // Re-checked every frame, so the loop ends as soon as the event stops and control
            // falls through to the cleanup below.
            while (Vals_GameActivity.Inst.rWeekGiftIapCfg.rIsStartingActivity)
            {
                // Both values become TimeSpans of ticks since 0001-01-01, so their difference is
                // the real time remaining.
                var serverTime = new TimeSpan(Game_SaveLoad.rTimeOnServer);
                var endTime = new TimeSpan(DateTime.Parse(Vals_GameActivity.Inst.rWeekGiftIapCfg._endTime).Ticks);
                string s = "";
                // Shows the two largest units. For example, 1 day 5 h 30 m left shows days and
                // hours, 3 h 20 m shows hours and minutes, and 45 m shows minutes only.
                if ((endTime - serverTime).Days > 0)
                {
                    s += (endTime - serverTime).Days + CommonCode.Ex.local("ui_day");
                    s += (endTime - serverTime).Hours + CommonCode.Ex.local("ui_hour");
                }
                else if ((endTime - serverTime).Hours > 0)
                {
                    s += (endTime - serverTime).Hours + CommonCode.Ex.local("ui_hour");
                    s += (endTime - serverTime).Minutes + CommonCode.Ex.local("ui_minute");
                }
                else
                {
                    s += (endTime - serverTime).Minutes + CommonCode.Ex.local("ui_minute");
                }
                CommonCode.Ex.textSet(_newYearTime, s, CommonCode.LangPack.rFontL);
                _newYearTime.MyBestFit();
                yield return null;
            }
            // Reached once the event has ended. The screen switches to the normal colours and
            // every group re-initialises.
            _bg.color = _bgColor[0];
            _textTitle.color = _titleColor[0];
            _newYearView.SetActive(false);
            _uiGoldPack.Init();
            _uiCoinPack.Init();
            _uiSmeltPack.Init();
            foreach (var item in _uiItemPack)
            {
                item.Init();
            }
        }

        public void AddUpTimeText(Text text)
        {
            // Duplicates are ignored, so a label that registers repeatedly is updated once per
            // frame.
            if (_upTimeTexts.IndexOf(text) < 0)
            {
                _upTimeTexts.Add(text);
            }
            // The first registered label starts the single shared countdown; labels added later
            // are picked up by it on the next frame.
            if (_upTimeTexts.Count == 1 && _coUpTime == null)
            {
                _coUpTime = coUpdateTime();
                StartCoroutine(_coUpTime);
            }
        }

        IEnumerator coUpdateTime()
        {
            // Captured once, so the reset check below compares against the reset time recorded
            // when the countdown started.
            var lastRestoreDate = new TimeSpan(Game_SaveLoad.rwLastWeekReset);

            while (true)
            {
                var weekIAPRestoreTime = new DateTime(Game_SaveLoad.rTimeOnServer);

                // Counts days until the reset weekday, starting at -1 so the reset day itself is
                // excluded. For example, today Monday (1) and reset Wednesday (3): the loop steps
                // to 2 and 3, and dayCount ends at 1.
                int dayNumber = (int)weekIAPRestoreTime.DayOfWeek;
                int dayCount = -1;
                while (dayNumber != (int)Game_SaveLoad._weekResetType)
                {
                    if (dayNumber + 1 > 6)
                    {
                        dayNumber = 0;
                    }
                    else
                    {
                        dayNumber++;
                    }

                    dayCount++;
                }
                // Today is already the reset weekday, so the loop never ran and the target is the
                // same weekday next week, six full days after today.
                if (dayCount < 0)
                {
                    dayCount = 6;
                }

                var serverTime = new TimeSpan(Game_SaveLoad.rTimeOnServer);

                // Seconds elapsed today. The TimeSpan's hour, minute and second parts are the time
                // of day because the ticks count from a midnight.
                long seconds = serverTime.Seconds + serverTime.Minutes * (long)60 + serverTime.Hours * (long)3600;
                // Remaining time is the rest of today plus dayCount whole days. With dayCount 1 at
                // 18:00 Monday, that is 6 h + 24 h = 30 h, which ends at Wednesday 00:00.
                seconds = (long)_secPerDay - seconds + dayCount * (long)_secPerDay;

                for (int i = 0; i < _upTimeTexts.Count; i++)
                    Ex.textSet(_upTimeTexts[i], Ex.getTimeStrFromSeconds(seconds));

                // Calendar days elapsed since the last recorded weekly reset.
                int daysDifference = serverTime.Days - lastRestoreDate.Days;

                // A gap of a week or more always crosses a reset weekday, so the reset is applied
                // at once. Groups rebuild, the labels are dropped and the coroutine ends.
                if (daysDifference >= 7)
                {
                    yield return null;
                    Game_SaveLoad.CheckWeekReset();
                    _uiGoldPack.Init();
                    _uiCoinPack.Init();
                    _uiSmeltPack.Init();
                    foreach (var item in _uiItemPack)
                        item.Init();
                    _upTimeTexts.Clear();
                    yield break;
                }
                else if (daysDifference > 0)
                {
                    // Walks forward day by day from the last reset's weekday. If the reset weekday
                    // is reached within daysDifference days, a reset boundary has been crossed.
                    // For example, last reset on Wednesday with a Wednesday reset and a 3-day gap
                    // visits Thursday to Saturday, so there is no reset yet.
                    var prevRestoreTime = new DateTime(Game_SaveLoad.rwLastWeekReset);
                    DayOfWeek day = prevRestoreTime.DayOfWeek;
                    bool needCheck = false;
                    for (int i = 0; i < daysDifference; i++)
                    {
                        if ((int)day + 1 > 6)
                        {
                            day = 0;
                        }
                        else
                        {
                            day = day + 1;
                        }

                        if (day == Game_SaveLoad._weekResetType)
                        {
                            needCheck = true;
                            break;
                        }
                    }

                    if (needCheck)
                    {
                        yield return null;
                        Game_SaveLoad.CheckWeekReset();
                        _uiGoldPack.Init();
                        _uiCoinPack.Init();
                        _uiSmeltPack.Init();
                        foreach (var item in _uiItemPack)
                            item.Init();
                        _upTimeTexts.Clear();
                        yield break;
                    }
                }

                yield return null;
            }
        }

        /// <summary>
        /// Gold, coin and item packs go straight to the store purchase. Smelt packs first open the
        /// option panel, which calls PurchaseItem. The reset check runs first so counts are current
        /// when the purchase starts.
        /// </summary>
        public void PuyWeekPack(IAP_WeekPackData data, eWeekPackType type)
        {
            Game_SaveLoad.CheckWeekReset();

            _uiPanel.gameObject.SetActive(false);

            // This list is passed to BuyProduct alongside the product id and holds the pack's own
            // reward plus any event give-away entries.
            List<IapItemData> itemDatas = new List<IapItemData>();
            if (Vals_GameActivity.Inst.rWeekGiftIapCfg.rIsStartingActivity)
            {
                // Event give-away entries are "name,count" strings. Only gold, coin or items whose
                // prefab type is smelt are kept, with the count passed through max(1).
                var cfg = Vals_GameActivity.Inst.rWeekGiftIapCfg._data.find(val => val._type == type.ToString());
                if (cfg != null && cfg._isExGiveAway)
                {
                    for (int j = 0; j < cfg._item.Length; j++)
                    {
                        if (cfg._item[j].isNull())
                            continue;
                        string[] strs = cfg._item[j].Split(',');
                        int cnt = 1;
                        if (strs.Length < 2) return;
                        if (strs[0].isNull()) return;
                        if (!int.TryParse(strs[1], out cnt)) return;
                        if (strs[0] != "gold" && strs[0] != "coin")
                        {
                            Game_Item item = Game_Item.getPfb(strs[0]);
                            if (item == null || item.rType != eItemType.smelt) continue;
                        }
                        cnt = cnt.max(1);

                        var idata = new IapItemData();
                        idata._itemName = strs[0];
                        idata._lv = -1;
                        idata._num = cnt;
                        itemDatas.Add(idata);
                    }
                }
            }

            if (type == eWeekPackType.gold)
            {
                var idata = new IapItemData();
                idata._itemName = type.ToString();
                idata._lv = -1;
                idata._num = data._count;
                itemDatas.Add(idata);
                // The callback runs after the store reports success. Everything from the effect to
                // the save and refresh happens only there.
                Purchaser.Instance.BuyProduct(data._iapProps._id, () =>
                {
                    // The effect is spawned only while this screen still exists, because the
                    // callback can arrive after the UI is gone. Rewards below are granted either
                    // way.
                    if (this != null && _flyEndPos.transform.parent != null)
                    {
                        GameObject fly = Instantiate(_fxFlyGold.loaded, _flyEndPos.transform.parent);
                        fly.transform.position = _uiGoldPack.transform.position;
                        fly.transform.localEulerAngles = Vector3.zero;
                        PlayFlyTween(fly, _fxBommGold);
                    }
                    // The grant happens before SetWeekPackCount and save, so the persisted state
                    // includes both the currency and the purchase count.
                    Game_SaveLoad.rwGold += data._count;
                    if (Vals_GameActivity.Inst.rWeekGiftIapCfg.rIsStartingActivity)
                    {
                        var cfg = Vals_GameActivity.Inst.rWeekGiftIapCfg._data.find(val => val._type == type.ToString());
                        if (cfg != null && cfg._isExGiveAway)
                        {
                            for (int j = 0; j < cfg._item.Length; j++)
                            {
                                // Here the raw config strings go to AddItem unfiltered, unlike the
                                // filtered list built for BuyProduct above.
                                Vals_GameActivity.Inst.AddItem(cfg._item[j]);
                            }
                        }
                    }
                    Game_SaveLoad.SetWeekPackCount(type.ToString());
                    Game_SaveLoad.save();
                    Game_ExFunc.sendGa("IAP", new string[] { "WeekPacks", data._iapProps._id, "gold_" + data._count });
                    _uiGoldPack.Init();
                    if (Glb<Ui_Shop>.hasInst)
                        Glb<Ui_Shop>.Inst.refreshGoldAndGem();
                },
                itemDatas.ToArray());
            }
            else if (type == eWeekPackType.coin)
            {
                var idata = new IapItemData();
                idata._itemName = type.ToString();
                idata._lv = -1;
                idata._num = data._count;
                itemDatas.Add(idata);
                Purchaser.Instance.BuyProduct(data._iapProps._id, () =>
                {
                    if (this != null && _flyEndPos.transform.parent != null)
                    {
                        GameObject fly = Instantiate(_fxFlyBlue.loaded, _flyEndPos.transform.parent);
                        fly.transform.position = _uiCoinPack.transform.position;
                        fly.transform.localEulerAngles = Vector3.zero;
                        PlayFlyTween(fly, _fxBommBlue);
                    }
                    // Coin is added to wNotEventCoin and is also reported through legalAddCoin
                    // with the same amount.
                    Game_SaveLoad.wNotEventCoin += data._count;
                    if (Vals_GameActivity.Inst.rWeekGiftIapCfg.rIsStartingActivity)
                    {
                        var cfg = Vals_GameActivity.Inst.rWeekGiftIapCfg._data.find(val => val._type == type.ToString());
                        if (cfg != null && cfg._isExGiveAway)
                        {
                            for (int j = 0; j < cfg._item.Length; j++)
                            {
                                Vals_GameActivity.Inst.AddItem(cfg._item[j]);
                            }
                        }
                    }
                    Game_SaveLoad.SetWeekPackCount(type.ToString());
                    Ex_CheatCheck.Inst.legalAddCoin(data._count);
                    Game_SaveLoad.save();
                    Game_ExFunc.sendGa("IAP", new string[] { "WeekPacks", data._iapProps._id, "coin_" + data._count });
                    _uiCoinPack.Init();
                    if (Glb<Ui_Shop>.hasInst)
                        Glb<Ui_Shop>.Inst.refreshGoldAndGem();
                },
                itemDatas.ToArray());
            }
            else if (type == eWeekPackType.smelt)
            {
                // Stored so that PurchaseItem, invoked later by the panel, can record the purchase
                // count under this type.
                _curPanelType = type;
                var smeltData = data as IAP_WeekPackSmelt;
                // PurchaseItem is handed to the panel as its buy callback; the purchase itself
                // starts only when the player confirms there.
                _uiPanel.Show(smeltData._itemStr, smeltData._count, smeltData._itemStr2, smeltData._count2, ("ui_dailyPack_OptionalDesc_" + type.ToString()), smeltData._iapProps._id, ("ui_weekPack_OptionalTitle"), null, PurchaseItem, null);
            }
            else
            {
                var itemCfg = data as IAP_WeekPackDataItem;
                var idata = new IapItemData();
                idata._itemData = itemCfg._item;
                itemDatas.Add(idata);
                Purchaser.Instance.BuyProduct(data._iapProps._id, () =>
                {
                    // The group is looked up inside the callback. If no group has this rType, the
                    // effect block below still dereferences itemPack, while the final Init is
                    // guarded.
                    var itemPack = _uiItemPack.find(val => val.rType == type);
                    if (this != null && _flyEndPos.transform.parent != null)
                    {
                        GameObject fly = Instantiate(_fxFlyBlue.loaded, _flyEndPos.transform.parent);
                        fly.transform.position = itemPack.transform.position;
                        fly.transform.localEulerAngles = Vector3.zero;
                        PlayFlyTween(fly, _fxBommBlue);
                    }
                    Game_CompositeItem.AddItem(itemCfg._item);
                    if (Vals_GameActivity.Inst.rWeekGiftIapCfg.rIsStartingActivity)
                    {
                        var cfg = Vals_GameActivity.Inst.rWeekGiftIapCfg._data.find(val => val._type == type.ToString());
                        if (cfg != null && cfg._isExGiveAway)
                        {
                            for (int j = 0; j < cfg._item.Length; j++)
                            {
                                Vals_GameActivity.Inst.AddItem(cfg._item[j]);
                            }
                        }
                    }
                    Game_SaveLoad.SetWeekPackCount(type.ToString());
                    Game_SaveLoad.save();
                    // The analytics label is typeStr, then _itemID if present, then _num. For
                    // example, type "rune", id "a1" and num 3 give "rune_a1_3".
                    var itemStr = itemCfg._item.typeStr;
                    if (itemCfg._item.itemID.isNotNull())
                    {
                        itemStr += "_" + itemCfg._item.itemID;
                    }
                    itemStr += string.Format("_{0}", itemCfg._item.num);
                    Game_ExFunc.sendGa("IAP", new string[] { "WeekPacks", data._iapProps._id, itemStr });
                    if (itemPack != null)
                        itemPack.Init();
                    if (Glb<Ui_Shop>.hasInst)
                        Glb<Ui_Shop>.Inst.refreshGoldAndGem();
                },
                itemDatas.ToArray());
            }
        }

        public void PlayFlyTween(GameObject fx, RefGameObject bommFx)
        {
            // Resets DOTween's global time scale to 1, so the tween below plays at normal speed.
            DOTween.timeScale = 1;
            Vector3[] path = new Vector3[3];

            path[0] = fx.transform.position;
            path[2] = _flyEndPos.transform.position;

            // The control point sits between start and end, weighted toward the start because per
            // is between 0.5 and 0.8. From (0,0,0) to (10,0,0) with per 0.6, it lands at x = 4
            // before the vertical nudge.
            float per = UnityEngine.Random.Range(0.5f, 0.8f);

            // Random.Range(0, 2) on ints returns 0 or 1, so the factor is -0.55 or 0.45. This
            // bends the arc down or up by a random 0.1–0.3 scale.
            path[1] = path[0] * per + path[2] * (1 - per) + Vector3.up * UnityEngine.Random.Range(0.1f, 0.3f) * (UnityEngine.Random.Range(0, 2) - 0.55f);
            float time = Ex.rand(0.6f, 0.9f);

            // SetUpdate(true) runs the tween independently of Unity's time scale. The burst effect
            // is spawned at the end point only when the path finishes.
            fx.transform.DOPath(path, time, PathType.CatmullRom, PathMode.Full3D, 10).SetUpdate(true).SetEase(Ease.InQuad).OnComplete(() =>
            {
                GameObject bLight = Instantiate(bommFx.loaded, _flyEndPos.transform.parent);
                bLight.transform.position = _flyEndPos.transform.position;
                bLight.transform.localEulerAngles = Vector3.zero;
            });
        }

        /// <summary>
        /// This is the smelt panel's buy callback. itemStr holds the chosen items, and a null array
        /// simply adds no display entries. Event give-away entries are filtered the same way as in
        /// PuyWeekPack.
        /// </summary>
        public void PurchaseItem(string[] itemStr, string iapPropsID)
        {
            List<IapItemData> itemDatas = new List<IapItemData>();
            for (int i = 0; itemStr != null && i < itemStr.Length; i++)
            {
                var idata = new IapItemData();
                idata._itemName = itemStr[i];
                idata._lv = -1;
                itemDatas.Add(idata);
            }
            if (Vals_GameActivity.Inst.rWeekGiftIapCfg.rIsStartingActivity)
            {
                var cfg = Vals_GameActivity.Inst.rWeekGiftIapCfg._data.find(val => val._type == eWeekPackType.smelt.ToString());
                if (cfg != null && cfg._isExGiveAway)
                {
                    for (int j = 0; j < cfg._item.Length; j++)
                    {
                        if (cfg._item[j].isNull())
                            continue;
                        string[] strs = cfg._item[j].Split(',');
                        int cnt = 1;
                        if (strs.Length < 2) return;
                        if (strs[0].isNull()) return;
                        if (!int.TryParse(strs[1], out cnt)) return;
                        if (strs[0] != "gold" && strs[0] != "coin")
                        {
                            Game_Item item = Game_Item.getPfb(strs[0]);
                            if (item == null || item.rType != eItemType.smelt) continue;
                        }
                        cnt = cnt.max(1);

                        var idata = new IapItemData();
                        idata._itemName = strs[0];
                        idata._lv = -1;
                        idata._num = cnt;
                        itemDatas.Add(idata);
                    }
                }
            }
            Purchaser.Instance.BuyProduct(iapPropsID, () =>
            {
                // The panel closes first, then the effect is spawned and the rewards are granted.
                _uiPanel.ui_btnClose();
                if (this != null && _flyEndPos.transform.parent != null)
                {
                    GameObject fly = Instantiate(_fxFlyGold.loaded, _flyEndPos.transform.parent);
                    fly.transform.position = _uiSmeltPack.transform.position;
                    fly.transform.localEulerAngles = Vector3.zero;
                    PlayFlyTween(fly, _fxBommGold);
                }

                var itemID = itemStr.ToString().Replace("rune_", "");
                // Each chosen item is added once, with a count of 1.
                for (int i = 0; i < itemStr.Length; i++)
                    Game_SaveLoad.addItem(itemStr[i], 1, true, false, ItemGroup.None);

                if (Vals_GameActivity.Inst.rWeekGiftIapCfg.rIsStartingActivity)
                {
                    var cfg = Vals_GameActivity.Inst.rWeekGiftIapCfg._data.find(val => val._type == eWeekPackType.smelt.ToString());
                    if (cfg != null && cfg._isExGiveAway)
                    {
                        for (int j = 0; j < cfg._item.Length; j++)
                        {
                            Vals_GameActivity.Inst.AddItem(cfg._item[j]);
                        }
                    }
                }
                // Uses the type stored when the panel opened rather than a parameter.
                Game_SaveLoad.SetWeekPackCount(_curPanelType.ToString());
                // The analytics label is capped at 63 characters.
                Game_ExFunc.sendGa("IAP", new string[] { "WeekPacks", iapPropsID, itemID.Length > 63 ? itemID.Substring(0, 63) : itemID });
                Game_SaveLoad.save();
                // Only the smelt group re-initialises; the header currency display refreshes if
                // the shop is open.
                _uiSmeltPack.Init();

                if (Glb<Ui_Shop>.hasInst)
                    Glb<Ui_Shop>.Inst.refreshGoldAndGem();
            },
            itemDatas.ToArray());
        }
    }

}
