/*
 * Shows the offline-earnings panel. It freezes game time, scatters gold, experience and item icons
 * over the panel, and when the player collects, flies each icon to its counter while easing the
 * shown gold and role experience up through save-data offsets. onInit caches the bag templates and
 * pauses time. init sets the bonus-time label and starts coShow, which writes the offsets, fills
 * the reward rows, waits one frame for layout and spawns the icons into _awardList. ui_btnGet or a
 * finished rewarded ad calls OnGet, which drains _awardList into flyToPos tweens; the last icon
 * queued calls ui_out, which fades the panel, runs a chain of notice boxes, then destroys the
 * panel and invokes _onClose. isClose stops a second collection and _isOut stops a second fade;
 * OnDestroy restores time and the battle top frame.
 */
namespace JalmeDex
{
    using CommonCode;
    using DG.Tweening;
    using JalmeDex.Ads;
    using Shimmer;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class Ui_OfflineRes : Ui_Generic
    {
        /// <summary>
        /// True while a panel is registered in the global slot; init sets the slot and OnDestroy
        /// clears it.
        /// </summary>
        public static bool hasInst { get { return Glb<Ui_OfflineRes>.hasInst; } }
        [SerializeField]
        private Text _btRec;

        [SerializeField]
        private Text _resItem;
        [SerializeField]
    private Text _resShard;
    
        [SerializeField]
    private Text _resGold;
        [SerializeField]
    private Text _resExp;

        [SerializeField]
        private Sprite[] _goldImg;
        [SerializeField]
        private RectTransform _goldProto;
        /// <summary>
        /// Threshold table: genGold uses the first entry whose _goldRange is above the reward, or
        /// the last entry when none is, to pick how many bags to spawn.
        /// </summary>
        [SerializeField]
        private Ui_OfflineRes_GoldCfg[] _goldBagCfg;
        
        [SerializeField]
        private RectTransform _expProto;
        [SerializeField]
        private Ui_OfflineRes_GoldCfg[] _expBagCfg;
        
        [SerializeField]
        private RectTransform _posGoldStart;
        [SerializeField]
        private RectTransform _posGoldEnd;
        /// <summary>
        /// Random vertical jitter added to every gold and exp bag position along the start–end
        /// line.
        /// </summary>
        [SerializeField]
        private ValMinMax _goldBagYOffset;

        [SerializeField]
        private Image _itemProto;
        /// <summary>
        /// Indexed by the equip type cast to int; runes always use the last entry.
        /// </summary>
        [SerializeField]
        private RectTransform[] _posItem;
        /// <summary>
        /// x is the half-width of the random horizontal scatter; equips scatter vertically in
        /// [y-60, y] and runes in [0, y].
        /// </summary>
        [SerializeField]
        private Vector2 _posItemOffset;

        [SerializeField]
        private RectTransform _bl;
        [SerializeField]
        private RectTransform _blFront;
        [SerializeField]
        private RectTransform _goldFlyPos;
    
        [SerializeField]
        private RectTransform _expFlyPos;
        [SerializeField]
        private RectTransform _itemFlyPos;
        [SerializeField]
        private AnimationCurve _flyPosCurve;
        /// <summary>
        /// One curve is picked per flying icon and shapes its sideways bend over the flight.
        /// </summary>
        [SerializeField]
        private AnimationCurve[] _flyOffCurve;

        [SerializeField]
        private Ui_RewardedAdHandle _adsHandle;
        [SerializeField]
        private Text _textAdsValue;

        [Header("---audio---")]
        [SerializeField, FMODUnity.EventRef]
        private string _sndCollectOnlyGold;
        [SerializeField, FMODUnity.EventRef]
        private string _sndCollectWithItem;
  
        [SerializeField] private GameObject _titleDoubleMsg;
        [SerializeField] private Text _doubleTimeMsg;

        [SerializeField]
        private CommonCode.RefGameObject _fxExpBoom;
        [SerializeField]
        private CommonCode.RefGameObject _goldBoom;
        /// <summary>
        /// Templates taken from the prototypes' direct children; only clones of them are ever
        /// shown.
        /// </summary>
        private RectTransform[] _goldBags;
        private RectTransform[] _expBags;
        /// <summary>
        /// Gold before and after the reward; flyToPos interpolates between them as coins arrive.
        /// </summary>
        private int _oldGold;
        private int _finalGold;
        private int _resGoldNum;
        private int _resShardNum;
        private int _resItemNum;
        private int _resRoleExp;
        private int _roleOldExp;
        private int _itemExp;
        private Data_Level _levelData;
        /// <summary>
        /// Counts individual gold images, not bags, because one bag clone can hold several Image
        /// children; flyToPos divides arrivals by this count.
        /// </summary>
        private int _genGoldCount;
        private int _gotGoldCount;
        /// <summary>
        /// Same counting for exp images; it stays 0 when genExp returns early, and then no exp icon
        /// ever arrives.
        /// </summary>
        private int _genExpCount;
        private int _gotExpCount;
        /// <summary>
        /// Sets time scale to 0 and stops loot-time consumption for as long as the panel lives;
        /// OnDestroy undoes both. The child templates are then cached and hidden so that only
        /// clones appear.
        /// </summary>
        protected override void onInit()
        {
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0);
            Game_GlbRtData._gStopLootTimeCost = true;

            int goldBgsTotal = _goldProto.childCount;
            _goldBags = new RectTransform[goldBgsTotal];
            for (int _i = 0; _i < goldBgsTotal; _i++)
            {
                _goldBags[_i] = _goldProto.GetChild(_i) as RectTransform;
            }

            foreach (RectTransform _rt in _goldBags)
            {
                Ex_GameObject.to(_rt.gameObject, false);
            }

            _expBags = new RectTransform[goldBgsTotal];
            for (int _i = 0; _i < goldBgsTotal; _i++)
            {
                _expBags[_i] = _expProto.GetChild(_i) as RectTransform;
            }

            foreach (RectTransform _rt in _expBags)
            {
                Ex_GameObject.to(_rt.gameObject, false);
            }

            // Hidden template; genItem clones it and activates each clone.
            Ex_GameObject.to(_itemProto.gameObject, false);
        }
        /// <summary>
        /// Hides the battle screen's top frame while the panel is open.
        /// </summary>
        private void Start()
        {
            Ex_GameObject.to(Glb<Ui_Battle>.Inst.rTopFrame, false);
            if (Vals_Version.Inst._versionType._curVersion == versionType.None)
            {
                //如果是V11，不能使用广告
                Helper.SetActive(_adsHandle, false);
            }
        }

        /// <summary>
        /// Reverses the onInit pause: clears the global slot, shows the top frame again only if the
        /// battle UI still exists, resets time scale through the no-argument overload and resumes
        /// loot-time cost.
        /// </summary>
        private void OnDestroy()
        {
            Glb<Ui_OfflineRes>.Inst = null;
            if (Glb<Ui_Battle>.hasInst)
            {
                Ex_GameObject.to(Glb<Ui_Battle>.Inst.rTopFrame, true);
            }
            Game_ExFunc.timeScaleSet();
            Game_GlbRtData._gStopLootTimeCost = false;

            Game_SaveLoad.DataConversionBreakReward();
            Game_SaveLoad.rwIsFirstPlayEnd = true;
        }
        /// <summary>
        /// After the base teardown, switches music back to the "bgm_normal" track and notifies
        /// ExVersionFunManager.
        /// </summary>
        public override void ui_destroy()
        {
            base.ui_destroy();
            
            Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_normal"]);

            ExVersionFunManager.Instance.OfflineResSystemNot();
        }

        /// <summary>
        /// Multicast: coShow adds each callback it receives, so every callback passed to init runs
        /// on close, whether through ui_btnOk or at the end of the ui_out chain.
        /// </summary>
        private event Action _onClose;
        /// <summary>
        /// Every spawned gold, exp and item icon in spawn order. The GameObject name set at spawn
        /// ("gold", "exp", "equip", "rune") is what OnGet and flyToPos branch on.
        /// </summary>
        LinkedList<RectTransform> _awardList = new LinkedList<RectTransform>();
        /// <summary>
        /// Registers this panel globally and resets both guards so that collection and the fade can
        /// run. doubleOff counts minutes: 90 or more shows hours and minutes, e.g. 135 gives 2 and
        /// 15, and below that only the minute figure is shown, e.g. 45. The panel then hands over
        /// to coShow.
        /// </summary>
        public void init(Data_Level levelData, double offlineMin, List<Game_Item> resItemList, int oldGold, int resGoldNum, int resShardNum, int roleExp, int roleOldExp, int itemExp, Action onClose, int killPerMin, int doubleOff = 0) 
        {
            Glb<Ui_OfflineRes>.Inst = this;
            _isOut = false;
            isClose = false;

            if (doubleOff > 0)
            {
                _titleDoubleMsg.gameObject.SetActive(true);
                if (doubleOff >= 90)
                {
                    Ex.textSet(_doubleTimeMsg, $"{doubleOff / 60}{Ex.local("ui_hour")}{doubleOff % 60}{Ex.local("ui_minute")}");
                }
                else
                {
                    Ex.textSet(_doubleTimeMsg, $"{doubleOff % 60}{Ex.local("ui_minute")}");
                }
            }
            else
            {
                _titleDoubleMsg.gameObject.SetActive(false);
            }
            StartCoroutine(coShow(levelData, offlineMin, resItemList, oldGold, resGoldNum, resShardNum, roleExp, roleOldExp, itemExp, onClose));
        }
        /// <summary>
        /// Runs as a coroutine so it can wait one frame for layout before spawning icons.
        /// </summary>
        IEnumerator coShow(Data_Level levelData, double offlineMin, List<Game_Item> resItemList, int oldGold, int resGoldNum, int resShardNum, int resRoleExp,int roleOldExp, int itemExp, Action onClose)
        {
            _onClose = _onClose + onClose;

            _oldGold = oldGold;
            // _finalGold is the gold total once the whole reward has been counted in, e.g. 1000 +
            // 500 = 1500.
            _finalGold = oldGold + resGoldNum;

            Debug.Log("金币数：" + oldGold + "+" + resGoldNum + "=" + _finalGold + "/" + Game_SaveLoad.rwGold);

            // The gold offset starts at the full reward; flyToPos lowers it to _finalGold minus
            // the current interpolated gold, reaching 0 when the last coin lands.
            Game_SaveLoad.rwGoldOffset = resGoldNum;
            Game_SaveLoad.rwRoleExpOffset = roleOldExp;
            // Redraws the role level now that the exp offset has changed.
            Glb<Ui_Battle>.Inst.refreshRoleLv();

            _resGoldNum = resGoldNum;
            _resShardNum = resShardNum;
            _resItemNum = resItemList.Count;
            _resRoleExp = resRoleExp;
            _roleOldExp = roleOldExp;
            _itemExp = itemExp;

            _levelData = levelData;
            // Chooses the label by size: 1530 minutes is at least one day and gives 1, 1, 30
            // (days, hours, minutes); 95 minutes gives 1 hour 35; 30 gives 30 minutes; zero or
            // less uses the "less" text. The level id is always the first format argument.
            TimeSpan offlineTime = TimeSpan.FromMinutes(offlineMin);
            if ((int)offlineTime.TotalDays > 0)
            {
                Ex.textSet(_btRec, $"{string.Format(Ex.local("ui_offlineRes_timeDHM"), levelData._id, (int)offlineTime.TotalDays, offlineTime.Hours, offlineTime.Minutes)}", LangPack.rFontS);
            }
            else if ((int)offlineTime.TotalHours > 0)
            {
                Ex.textSet(_btRec, $"{string.Format(Ex.local("ui_offlineRes_timeHM"), levelData._id, (int)offlineTime.TotalHours, offlineTime.Minutes)}", LangPack.rFontS);
            }
            else if (offlineTime.TotalMinutes > 0)
            {
                Ex.textSet(_btRec, $"{string.Format(Ex.local("ui_offlineRes_timeM"), levelData._id, offlineTime.Minutes)}", LangPack.rFontS);
            }
            else
            {
                Ex.textSet(_btRec, $"{string.Format(Ex.local("ui_offlineRes_timeLess"), levelData._id)}", LangPack.rFontS);
            }

            refreshUI();

            // The ad is offered only for at least 10 offline minutes. Its label shows the total
            // multiplier as a percent, e.g. a config value of 1 gives "200%".
            bool _showAds = offlineMin >= 10;
            _adsHandle.wIsShow = _showAds;
            if (_showAds)
            {
                SG_RewardedAdInfo _rewardedAdInfo = SingletonConfig<SG_AdsConfig>.instance.GetRewardedAdConfig(eAdsRewardedIdType.offline);
                Ex.textSet(_textAdsValue, $"{(1 + _rewardedAdInfo._value) * 100f}%");
                _adsHandle._onBtnCanShow = AdsBtnCanShow;
                _adsHandle._onFinish = AdsAward;
            }

            //strong update layout, make exp icon position correct
            Ex_GameObject.to(_resItem.transform.parent.parent.GetComponent<LayoutGroup>(), false);
            yield return null;
            Ex_GameObject.to(_resItem.transform.parent.parent.GetComponent<LayoutGroup>(), true);

            // Spawn order fixes the order of _awardList (exp, then gold, then items); OnGet
            // launches them in that order.
            genExp(resRoleExp);
            genGold(resGoldNum);
            genItem(resItemList);

            // The flag is cleared before the box opens, so the new-season notice appears only
            // once.
            if (Game_SaveLoad.rwNeedPushNewSeason)
            {
                Game_SaveLoad.rwNeedPushNewSeason = false;
                Game_ExFunc.popMsgBox("ui_pushNewSeason", $"ui_msg_newSeasonResetDesc");
            }

            Vals_GameActivity.Inst.rSignInCfg.SignIn();
        }
        /// <summary>
        /// Fills each reward row and hides the rows whose amount is zero.
        /// </summary>
        void refreshUI()
        {
            if (_resShardNum > 0)
            {
                // Checks the stored shards plus the new ones against the cap: above it, the row
                // turns red with a "full" note; equal to it, "full" is shown in parentheses. For
                // example, with a cap of 100, holding 95 and gaining 5 gives 100, the parentheses
                // case.
                int totalShardNums = Game_SaveLoad.getTotalShardNums() + _resShardNum;
                string showVal = "        " + Ex.toKMBStr(_resShardNum);
                if (totalShardNums > Game_SaveLoad._maxShardNum)
                {
                    showVal = $"<color=#C6203F>        {Ex.toKMBStr(_resShardNum)}<size=40>{Ex.local("ui_shardFull")}</size></color>";
                }
                else if (totalShardNums == Game_SaveLoad._maxShardNum)
                {
                    showVal = $"        {Ex.toKMBStr(_resShardNum)}<size=40>({Ex.local("ui_shardFull")})</size>";
                }

                Ex.textSet(_resShard, showVal);
                Ex_GameObject.to(_resShard.transform.parent.gameObject, true);
            }
            else
            {
                Ex_GameObject.to(_resShard.transform.parent.gameObject, false);
            }

            if (_resGoldNum > 0)
            {
                Ex.textSet(_resGold, $"       {Ex.toKMBStr(_resGoldNum)}");
                Ex_GameObject.to(_resGold.transform.parent.gameObject, true);
            }
            else
            {
                Ex_GameObject.to(_resGold.transform.parent.gameObject, false);
            }

            if (_resRoleExp > 0)
            {
                // An old exp of 0 shows the red "full" note; genExp also spawns no exp icons in
                // that case.
                if (_roleOldExp != 0)
                {
                    Ex.textSet(_resExp, $"       {Ex.toKMBStr(_resRoleExp)}");
                }
                else
                {
                    Ex.textSet(_resExp, $"<color=#C6203F>        {Ex.toKMBStr(_resRoleExp)}<size=40>{Ex.local("ui_expFull")}</size></color>");
                }
                Ex_GameObject.to(_resExp.transform.parent.gameObject, true);
            }
            else
            {
                Ex_GameObject.to(_resExp.transform.parent.gameObject, false);
            }

            // When the equip backpack is full, the row gets red "pack full" text whatever the
            // count, and the tip appears only if items were actually earned. This branch leaves
            // the row's active state unchanged.
            if (Bp_dataHelper.IsBackPackFull(ItemGroup.Equip))
            {
                Ex.textSet(_resItem, $"      <size=70><color=#c8253cff>{Ex.toKMBStr(_resItemNum)}</color></size><size=40><color=#c8253cff>{Ex.local("packFull")}</color></size>", LangPack.rFontL);
                if (_resItemNum > 0)
                {
                    Ex.showTip(Ex.local("tip_packIsFull"), Color.yellow);
                }
            }
            else
            {
                if (_resItemNum > 0)
                {
                    Ex.textSet(_resItem, $"      {Ex.toKMBStr(_resItemNum)}");
                    Ex_GameObject.to(_resItem.transform.parent.gameObject, true);
                }
                else
                {
                    Ex_GameObject.to(_resItem.transform.parent.gameObject, false);
                }
            }
        }
        /// <summary>
        /// bagCount above 0 forces the number of bags. Otherwise it comes from _goldBagCfg; because
        /// Random.Range on ints excludes its maximum, the +1 makes _bagMax reachable.
        /// </summary>
        void genGold(int resGoldNum, int bagCount = 0)
        {
            if (resGoldNum < 1)
            {
                return;
            }

            int goldBgTotal = bagCount;
            if (bagCount <= 0)
            {
                var _cfgGoldBag = _goldBagCfg.find(val => resGoldNum < val._goldRange);
                if (_cfgGoldBag == null)
                {
                    _cfgGoldBag = _goldBagCfg[_goldBagCfg.Length - 1];
                }
                goldBgTotal = UnityEngine.Random.Range(_cfgGoldBag._bagMin, _cfgGoldBag._bagMax + 1);
            }

            Vector3 _dis = _posGoldEnd.position - _posGoldStart.position;
            // Bags are spread over the start–end line in equal slots. With 4 bags the slot is
            // 0.25: bag 0 lands in [0, 0.25], middle bag i in [0.25(i-1), 0.25(i+1)], and the last
            // bag in [0.5, 0.75], so no bag goes past either end. A single bag takes the first
            // branch and lands in [0, 1).
            float splitVal = 1f / goldBgTotal;
            for (int i = 0; i < goldBgTotal; i++)
            {
                float dotVal = splitVal * i;

                if (i == 0)
                {
                    dotVal = dotVal + UnityEngine.Random.Range(0, splitVal);//don't wanna first gold flicker
                }
                else if (i == goldBgTotal - 1)
                {
                    dotVal = dotVal + UnityEngine.Random.Range(-splitVal, 0);
                }
                else
                {
                    dotVal = dotVal + UnityEngine.Random.Range(-splitVal, splitVal);
                }

                Vector3 _pos = Vector3.LerpUnclamped(_posGoldStart.position, _posGoldEnd.position, dotVal);
                _pos.y += _goldBagYOffset.RandVal;
                // Each Image inside the random bag clone is moved directly under _bl, named
                // "gold", flattened to z 0, given a random coin sprite at native size and queued
                // for collection. The now-empty bag clone is then destroyed.
                RectTransform goldGet = Instantiate(_goldBags.randGet(), _bl);
                Ex_GameObject.to(goldGet.gameObject, true);

                goldGet.position = _pos;
                foreach (Image _img in goldGet.GetComponentsInChildren<Image>())
                {
                    _img.name = "gold";
                    _img.transform.SetParent(_bl);
                    Vector3 _localPos = _img.transform.localPosition;
                    _localPos.z = 0;
                    _img.transform.localPosition = _localPos;
                    _img.sprite = _goldImg.randGet();
                    _img.SetNativeSize();

                    _awardList.AddLast(_img.transform as RectTransform);

                    _genGoldCount++;
                }
                Ex_GameObject.safeDestory(goldGet.gameObject);
            }
        }
        /// <summary>
        /// Mirrors genGold using the exp templates and thresholds. It shares the gold start–end
        /// line and jitter, keeps the template sprites and names icons "exp". It spawns nothing
        /// when the old exp is 0, matching the "full" label.
        /// </summary>
        void genExp(int resExpNum, int bagCount = 0)
        {
            if (resExpNum < 1)
            {
                return;
            }
            if (_roleOldExp == 0)
            {
                return;
            }
            int goldBgTotal = bagCount;
            if (bagCount <= 0)
            {
                var _cfgGoldBag = _expBagCfg.find(val => resExpNum < val._goldRange);
                if (_cfgGoldBag == null)
                {
                    _cfgGoldBag = _expBagCfg[_expBagCfg.Length - 1];
                }
                goldBgTotal = UnityEngine.Random.Range(_cfgGoldBag._bagMin, _cfgGoldBag._bagMax + 1);
            }

            Vector3 _dis = _posGoldEnd.position - _posGoldStart.position;
            float splitVal = 1f / goldBgTotal;
            for (int i = 0; i < goldBgTotal; i++)
            {
                float dotVal = splitVal * i;

                if (i == 0)
                {
                    dotVal = dotVal + UnityEngine.Random.Range(0, splitVal);//don't wanna first gold flicker
                }
                else if (i == goldBgTotal - 1)
                {
                    dotVal = dotVal + UnityEngine.Random.Range(-splitVal, 0);
                }
                else
                {
                    dotVal = dotVal + UnityEngine.Random.Range(-splitVal, splitVal);
                }

                Vector3 _pos = Vector3.LerpUnclamped(_posGoldStart.position, _posGoldEnd.position, dotVal);
                _pos.y += _goldBagYOffset.RandVal;
                RectTransform goldGet = Instantiate(_expBags.randGet(), _bl);
                Ex_GameObject.to(goldGet.gameObject, true);

                goldGet.position = _pos;
                foreach (Image _img in goldGet.GetComponentsInChildren<Image>())
                {
                    _img.name = "exp";
                    _img.transform.SetParent(_bl);
                    Vector3 _localPos = _img.transform.localPosition;
                    _localPos.z = 0;
                    _img.transform.localPosition = _localPos;

                    _awardList.AddLast(_img.transform as RectTransform);

                    _genExpCount++;
                }
                Ex_GameObject.safeDestory(goldGet.gameObject);
            }
        }
        /// <summary>
        /// A field, not a local, so the cap of 8 shown items counts across every genItem call on
        /// this panel; later items are not drawn but still count in the item row's number.
        /// </summary>
        int itemCount = 0;
        void genItem(List<Game_Item> resItemList)
        {
            if (resItemList.Count < 1)
            {
                return;
            }

            foreach (Game_Item _item in resItemList)
            {
                itemCount++;
                if (itemCount > 8)
                {
                    return;
                }
                if(_item.rType == eItemType.equip)
                {
                    Game_ItemEquip _equip = _item as Game_ItemEquip;

                    // The equip slot marker is chosen by equip type. The clone is created at the
                    // marker's world position, reparented under _blFront keeping that position,
                    // then given a z of 0, a random offset, unit scale and the marker's rotation
                    // plus a random tilt.
                    Transform _posBar = _posItem[(int)_equip.rEquipType];
                    Vector3 _position = _posBar.position;
                    Image _newImage = Instantiate(_itemProto, _position, Quaternion.identity);
                    RectTransform _rect = _newImage.transform as RectTransform;
                    Ex_GameObject.to(_newImage.gameObject, true);
                    _newImage.name = "equip";
                    _rect.SetParent(_blFront);
                    Vector3 _localPos = _rect.localPosition;
                    _localPos.z = 0;
                    _rect.localPosition = _localPos + new Vector3(Ex.rand(-_posItemOffset.x, _posItemOffset.x), Ex.rand(_posItemOffset.y - 60, _posItemOffset.y));
                    _rect.localScale = Vector3.one;
                    var _localEuler = _posBar.localEulerAngles;
                    _localEuler.z = _localEuler.z + Ex.rand(15f);
                    _rect.localEulerAngles = _localEuler;
                    
                    // A hand equip with exactly one skill-slot sprite shows that sprite; every
                    // other equip shows its item icon. Each case applies its own size multiplier
                    // after SetNativeSize.
                    if ((_equip.rEquipType == eItemEquipType.hand_one
                        || _equip.rEquipType == eItemEquipType.hand_other
                        || _equip.rEquipType == eItemEquipType.hand_two) && _equip.rSkSlotSpr.Length == 1)
                    {
                        _newImage.sprite = _equip.rSkSlotSpr[0]._val;
                        _newImage.SetNativeSize();
                        _rect.sizeDelta *= 125;
                    }
                    else
                    {
                        _newImage.sprite = _item.rIcon;
                        _newImage.SetNativeSize();
                        _rect.sizeDelta *= 2;
                    }
                    _awardList.AddLast(_rect);
                }
                else if (_item.rType == eItemType.rune)
                {
                    // Runes always start from the last marker, scatter only upward from it and can
                    // tilt more than equips.
                    RectTransform _posBar = _posItem[_posItem.Length - 1];
                    Vector3 _position = _posBar.position;
                    Image _newImage = Instantiate(_itemProto, _position, Quaternion.identity);
                    RectTransform _rect = _newImage.transform as RectTransform;
                    Ex_GameObject.to(_newImage.gameObject, true);

                    _newImage.name = "rune";
                    _rect.SetParent(_blFront);
                    Vector3 _localPos = _rect.localPosition;
                    _localPos.z = 0;
                    _rect.localPosition = _localPos + new Vector3(Ex.rand(-_posItemOffset.x, _posItemOffset.x), Ex.rand(0, _posItemOffset.y));
                    _rect.localScale = Vector3.one;
                    var _localEuler = _posBar.localEulerAngles;
                    _localEuler.z = _localEuler.z + Ex.rand(30f);
                    _rect.localEulerAngles = _localEuler;

                    _newImage.sprite = _item.rIcon;
                    _newImage.SetNativeSize();
                    _awardList.AddLast(_rect);
                }
                else
                {
                    // Drops of other types are only logged and get no icon.
                    Ex.log("有未展示的掉落物：" + _item.rType, Color.yellow);
                }
            }
        }
        /// <summary>
        /// isClose is set first so that the Get button and the ad reward do nothing from here on.
        /// The list is drained front to back, and each icon flies to the gold, exp or item target
        /// chosen by its name. Only the icon dequeued last carries ui_out, and an empty list calls
        /// ui_out directly.
        /// </summary>
        public void OnGet()
        {
            isClose = true;
            Vector3 _goldFlyPos = this._goldFlyPos.localPosition;
            Vector3 _itemFlyPos = this._itemFlyPos.localPosition;
            Vector3 _expFlyPos = this._expFlyPos.localPosition;

            int _awardsTotal = _awardList.Count;
            bool equipGet = false;
            while (_awardList.First != null)
            {
                LinkedListNode<RectTransform> imgRect = _awardList.First;
                _awardList.RemoveFirst();
                
                Vector3 targetPos = imgRect.Value.anchoredPosition;
                RectTransform _rT = imgRect.Value;
                if (_rT.name != "gold")
                {
                    equipGet = true;
                }
                Vector3 flyPos = _rT.name == "gold" ? _goldFlyPos : _rT.name == "exp" ? _expFlyPos : _itemFlyPos;
                // Only items count as isItem, which makes them bend to one side only, while gold
                // and exp can bend either way.
                flyToPos(_rT.transform as RectTransform, flyPos, !(_rT.name == "gold" || _rT.name == "exp"), _awardList.Count < 1 ? (Action)ui_out : null);
            }
            if (_awardsTotal < 1)
            {
                ui_out();
            }
            // Any icon not named "gold", exp included, selects the item collect sound.
            if (equipGet)
            {
                Ex.fmod_play("", _sndCollectWithItem);
            }
            else
            {
                Ex.fmod_play("", _sndCollectOnlyGold);
            }
        }
        bool _isOut = false;
        /// <summary>
        /// _isOut ensures only one fade and one notice chain run even if ui_out is reached twice.
        /// </summary>
        void ui_out()
        {
            if (_isOut)
            {
                return;
            }
            _isOut = true;

            var grp = GetComponent<CanvasGroup>();
            // Fades the CanvasGroup alpha from 1 to 0 over 0.6 s. When the fade ends, a chain of
            // notices runs: random-prop clear, legend-prop removal, rune put-back, old smelt
            // reset, bless-time change, dungeon shard reset, rebuild reset, then onEnd. Each step
            // continues on either OK or cancel, and skips straight to the next step when it has
            // nothing to show. The lambdas are declared back to front because each one captures
            // the step that follows it.
            CommonCode.Ex.fromTo(1, 0, val => {
                if (gameObject == null) { return; }
                grp.alpha = val;
            }, 0.6f, null, () => {
                // The last step: destroys the panel and then runs the close callbacks.
                Action onEnd = () => {
                    if (gameObject == null) { return; }
                    ui_destroy();
                    _onClose?.Invoke();
                };
                // Grants the rebuild-stone compensation, zeroes the counters and saves right away;
                // the counts are read into the message before they are cleared.
                Action checkRebuild = () => {
                    if (Game_SaveLoad._addreBuildCount > 0)
                    {
                        Action _onEnd = () => { 
                            onEnd?.Invoke(); 
                        };
                        Ex.log($"重铸属性调整，重置了{Game_SaveLoad._reBuildEquipCount}个武器的{Game_SaveLoad._reBuildCount}条重铸属性，补偿了总共{Game_SaveLoad._addreBuildCount}个重铸石", Color.yellow);
                        Game_ExFunc.popMsgBox("ui_msgBox_notice", string.Format(Ex.local("ui_msgBox_notice_rebuildReset"), Game_SaveLoad._reBuildEquipCount, Game_SaveLoad._reBuildCount, Game_SaveLoad._addreBuildCount), onCancel: _onEnd, onOk: _onEnd);

                        Game_SaveLoad.addItem("equip_smelt_rebuild_new", Game_SaveLoad._addreBuildCount, true, false, ItemGroup.None);
                        Game_SaveLoad._reBuildEquipCount = 0;
                        Game_SaveLoad._reBuildCount = 0;
                        Game_SaveLoad._addreBuildCount = 0;
                        Game_SaveLoad.save();
                    }
                    else
                    {
                        onEnd?.Invoke();
                    }
                };
                Action onDungeonShardReset = () => {
                    bool isReset = false;
                    // For an unlocked dungeon id it looks up shards by the attribute key "T" + (id
                    // + 1), so id 10 gives "T11", and otherwise rolls from the drop table for the
                    // current clear count. Each shard found is added once and marks isReset.
                    Action<int> _checkReset = (id) => {
                        if (Vals.Inst.isDungeonUnlocked(id))
                        {
                            string _attType = $"T{id + 1}";
                            Data_DungeonShard[] _shard = Vals.Inst.getDungeonShards(_attType, 30);
                            if (_shard == null)
                            {
                                Ex.log($"没有找到对应词缀 @ id={id} => {_attType}={30},随机投放", Color.yellow);
                                int _curDungeonLv = Vals.Inst.getDungeonClearCount();
                                KeyValI[] _dungeonDrop = Vals.Inst._cfgShardDrops[_curDungeonLv]._shardDrop;
                                _shard = Vals.Inst.randDungeonShards(_dungeonDrop, 30);
                            }
                            if (_shard != null)
                            {
                                for (int i = 0, len = _shard.Length; i < len; i++)
                                {
                                    Game_SaveLoad.addDungeonShard(_shard[i]._id, 1);
                                }
                                isReset = true;
                            }
                            else
                            {
                                Ex.log($"随机投放也没有找到对应词缀 @ id={id} => {_attType}={30}", Color.yellow);
                            }
                        }
                    };
                    // Runs once per save: the flag is set and saved along with any shards granted.
                    if (!Game_SaveLoad.rwHasDungeonResetS5)
                    {
                        Game_SaveLoad.rwHasDungeonResetS5 = true;
                        _checkReset(10);
                        _checkReset(11);

                        Game_SaveLoad.save();
                    }
                    // A box appears if shards were granted now or a reset count is pending;
                    // isReset picks the message, and the pending count is cleared after the box
                    // opens.
                    if (isReset || Game_SaveLoad.rwDungeonShardResetCount > 0)
                    {
                        Action _onEnd = () => {
                            checkRebuild?.Invoke();
                        };
                        if (isReset)
                        {
                            Game_ExFunc.popMsgBox("ui_msgBox_notice", string.Format(Ex.local("ui_msgBox_notice_dungeonShardReset"), Game_SaveLoad.rwDungeonShardResetCount), onCancel: _onEnd, onOk: _onEnd);
                        }
                        else
                        {
                            Game_ExFunc.popMsgBox("ui_msgBox_notice", string.Format(Ex.local("ui_msgBox_notice_dungeonShardCompensate"), Game_SaveLoad.rwDungeonShardResetCount), onCancel: _onEnd, onOk: _onEnd);
                        }
                        Game_SaveLoad.rwDungeonShardResetCount = 0;
                    }
                    else
                    {
                        checkRebuild?.Invoke();
                    }
                };
                // Gated by a one-time guide flag. When rwLootTimeLeft is above 120, the time left
                // is zeroed and its quotient by 120 is truncated into free uses, e.g. 500 gives 4.
                // The uses are added and the notice shown only when that quotient is under 250.
                Action onBlessTimeChange = () => {
                    int _15min = 120;
                    if (Game_SaveLoad.rwLootTimeLeft > _15min)
                    {
                        if (Game_SaveLoad.isGuideComplete("blessTimeChange"))
                        {
                            onEnd?.Invoke();
                            return;
                        }
                        Game_SaveLoad.setGuideComplete("blessTimeChange");
                        double _times = Game_SaveLoad.rwLootTimeLeft / _15min;
                        Game_SaveLoad.rwLootTimeLeft = 0;
                        if (_times < 250)
                        {
                            Game_SaveLoad.rwLootTimeFreeTimes += (int)_times;
                            Action _onEnd = () => { 
                                onDungeonShardReset?.Invoke();
                            };
                            Game_ExFunc.popMsgBox("ui_msgBox_blessTimeChange", string.Format(Ex.local("ui_msgBox_blessTimeChange_desc")), onCancel: _onEnd, onOk: _onEnd);
                        }
                        else
                        {
                            onDungeonShardReset?.Invoke();
                        }
                    }
                    else
                    {
                        onDungeonShardReset?.Invoke();
                    }
                };
                // Each saved equip string that parses and has a defined quality grants one copy of
                // the configured reset item; equips are regenerated at the saved level and
                // quality. The list is cleared whether or not any entry qualified.
                Action onPutRuneFinish = () => {
                    if(Game_SaveLoad.rwOldSmeltReset.Count > 0)
                    {
                        int _resetCount = 0;
                        RefGameObject _itemRef = Vals.Inst._oldSmeltItemReset;
                        foreach (string _itemEquipSave in Game_SaveLoad.rwOldSmeltReset)
                        {
                            Game_ItemEquip_Save _equip = Game_ItemEquip_Save.loadStr(_itemEquipSave);
                            if (_equip != null && System.Enum.IsDefined(typeof(eItemQuality), _equip._quality))
                            {
                                Game_Item _item = _itemRef.loaded.GetComponent<Game_Item>();
                                string _itemKey = _item.name;
                                if(_item.rType == eItemType.equip)
                                {
                                    _itemKey = Game_ItemEquip.genNewEquip(_item.name, _equip._lv, _equip._quality);
                                }
                                Game_SaveLoad.addItem(_itemKey, 1, true);
                                _resetCount++;
                            }
                        }
                        Game_SaveLoad.rwOldSmeltReset.Clear();
                        if (_resetCount > 0)
                        {
                            Action _onEnd = () => {
                                onBlessTimeChange?.Invoke();
                            };
                            Game_ExFunc.popMsgBox("ui_msgBox_smeltReset", string.Format(Ex.local("ui_msgBox_smeltReset_addItems"), _resetCount), onCancel: _onEnd, onOk: _onEnd);
                        }
                        else
                        {
                            onBlessTimeChange?.Invoke();
                        }
                    }
                    else
                    {
                        onBlessTimeChange?.Invoke();
                    }
                };
                // Shows the rune put-back notice once; the flag is cleared right after the box
                // opens.
                Action onAddItemFinish = () => {
                    Action _onEnd = () => {
                        onPutRuneFinish?.Invoke(); 
                    };
                    if (Game_SaveLoad.rwIsRunePutBack)
                    {
                        Game_ExFunc.popMsgBox("ui_msgBox_notice", "ui_msgBox_notice_runePutBack", onCancel: _onEnd, onOk: _onEnd);
                        Game_SaveLoad.rwIsRunePutBack = false;
                    }
                    else
                    {
                        onPutRuneFinish?.Invoke();
                    }
                };
                // The message derives three figures from the pending count n: n, 2n and 500n, e.g.
                // 3 gives 3, 6 and 1500. The count is cleared only when the box is closed.
                Action onAddRevemoLegendpropItemFinish = () => {
                    if(Game_SaveLoad._removeLegendProp > 0)
                    {
                        int _randPropLegendCount = Game_SaveLoad._removeLegendProp;
                        int _randPropCount = Game_SaveLoad._removeLegendProp * 2;
                        int _randPropGold = Game_SaveLoad._removeLegendProp * 500;
                        Action _onEnd = () => {
                            Game_SaveLoad._removeLegendProp = 0;
                            onAddItemFinish?.Invoke(); 
                        };
                        Game_ExFunc.popMsgBox("ui_msgBox_subside", string.Format(Ex.local("ui_msgBox_subside_clearRandLegendProps"), _randPropLegendCount, _randPropCount, _randPropGold), onCancel: _onEnd, onOk: _onEnd);
                    }
                    else
                    {
                        onAddItemFinish?.Invoke();
                    }
                };

                // Pairs each count with its configured item up to the shorter array, and equips
                // are generated at level 1, normal quality. The message reads counts 0 to 3, so
                // the saved array needs at least four entries; the counts are then replaced with
                // four zeros.
                if (Game_SaveLoad.rIsRandPropClear)
                {
                    int[] _addItemCounts = Game_SaveLoad.rwRandPropClearAddItems;
                    RefGameObject[] _addItems = Vals.Inst._randPropClearAddItems;
                    for (int i = 0; i < _addItemCounts.Length && i < _addItems.Length; i++)
                    {
                        for (int j = _addItemCounts[i]; j > 0; j--)
                        {
                            Game_Item _item = _addItems[i].loaded.GetComponent<Game_Item>();
                            string _itemKey = _item.name;
                            if (_item.rType == eItemType.equip)
                            {
                                _itemKey = Game_ItemEquip.genNewEquip(_item.name, 1, eItemQuality.normal);
                            }
                            Game_SaveLoad.addItem(_itemKey, 1, true);
                        }
                    }
                    Action _onEnd = () => { 
                        onAddRevemoLegendpropItemFinish?.Invoke(); 
                    };
                    Game_ExFunc.popMsgBox("ui_msgBox_subside", string.Format(Ex.local("ui_msgBox_subside_clearRandProps"), _addItemCounts[0], _addItemCounts[1], _addItemCounts[2], _addItemCounts[3]), onCancel: _onEnd, onOk: _onEnd);

                    Game_SaveLoad.rwRandPropClearAddItems = new int[4];
                }
                else
                {
                    onAddRevemoLegendpropItemFinish?.Invoke();
                }
            });
        }
        /// <summary>
        /// Moves the icon in local space along the straight line to the target, bent sideways along
        /// the perpendicular in the UI plane. The bend is offVal scaled by the chosen curve at each
        /// point: 0 to 256 on one side for items, -256 to 256 for gold and exp. Each flight lasts a
        /// random 0.3 to 0.6 s eased by _flyPosCurve, and the icon's name decides what happens when
        /// it lands.
        /// </summary>
        void flyToPos(RectTransform imgRect, Vector3 targetPos, bool isItem, Action onEnd = null)
    {
            Vector3 startPos = imgRect.localPosition;
            Vector3 disVec = targetPos - startPos;
            Vector3 rightDir = Vector3.Cross(Vector3.back, disVec.normalized);
        AnimationCurve offCurve = _flyOffCurve.randGet();
        float offVal = (isItem ? UnityEngine.Random.Range(0f, 256f) : UnityEngine.Random.Range(-256f, 256f));

        CommonCode.Ex.fromTo(0, 1, val => {
            if (gameObject == null || imgRect == null)
            {
                return;
            }
            Vector3 _pos = startPos + disVec * val;
            _pos += rightDir * (offVal * offCurve.Evaluate(val));
            imgRect.localPosition = _pos;
        }, Ex.rand( 0.3f, 0.6f), _flyPosCurve, () => {
            if (gameObject == null) { return; }
                // Counts the reward in by coins landed: with old gold 1000, final 1500 and 10
                // coins, after 4 landings the share is 0.4, the current gold is 1200 and the
                // offset left is 300.
                if (imgRect.name == "gold") {
                _gotGoldCount++;
                float _percent = _gotGoldCount / (float)_genGoldCount;
                int _curGold = (int)Mathf.Lerp(_oldGold, _finalGold, _percent);
                Game_SaveLoad.rwGoldOffset = _finalGold - _curGold;
                Instantiate(_goldBoom.loaded, _goldFlyPos.transform);
            }
            // Icons named "chest" are hidden instead of destroyed.
            if (imgRect.name == "chest")
            {
                Ex_GameObject.to(imgRect.gameObject, false);
            }
            else
            {
                Ex_GameObject.safeDestory(imgRect.gameObject);
            }
            // Lowers the exp offset in step with exp icons landed, from the full reward toward 0,
            // and redraws the role level; the burst effect plays for every exp icon.
            if (imgRect.name == "exp") {
                if (_roleOldExp != 0)
                {
                    _gotExpCount++;
                    float _rolePercent = _gotExpCount / (float)_genExpCount;
                    int _curExp = (int)Mathf.Lerp(0, _resRoleExp, _rolePercent);
                    Game_SaveLoad.rwRoleExpOffset = _resRoleExp - _curExp;
                    Glb<Ui_Battle>.Inst.refreshRoleLv();
                }
                Instantiate(_fxExpBoom.loaded, _expFlyPos.transform);
            }
                onEnd?.Invoke();
            });
        }
        /// <summary>
        /// Closes right away: runs the callbacks and destroys the panel with no fly animation, no
        /// notice chain and no isClose check.
        /// </summary>
        public void ui_btnOk()
        {
            _onClose?.Invoke();
            ui_destroy();
        }
        bool isClose;
        public void ui_btnGet()
        {
            if (isClose) { return; }
            OnGet();
        }
        /// <summary>
        /// The ad button stays available until collection starts.
        /// </summary>
        public bool AdsBtnCanShow()
        {
            return !isClose;
        }
        /// <summary>
        /// Grants the ad bonus as each base amount times the config value, truncated: 1234 gold
        /// with 0.5 gives 617. Gold, exp and equip exp go straight to the save and not through the
        /// fly animation. Shards are added one at a time until the store is full. Items are rolled
        /// fresh from the level's loot, and failed rolls are skipped, so fewer may be added. The
        /// method then saves and starts collection.
        /// </summary>
        public void AdsAward()
        {
            if (isClose) { return; }
            SG_RewardedAdInfo _rewardedAdInfo = SingletonConfig<SG_AdsConfig>.instance.GetRewardedAdConfig(eAdsRewardedIdType.offline);
            int _goldNotGet = (int)(_resGoldNum * _rewardedAdInfo._value);
            int _expNotGet = (int)(_resRoleExp * _rewardedAdInfo._value);
            int _shardNotGet = (int)(_resShardNum * _rewardedAdInfo._value);
            int _itemNotGet = (int)(_resItemNum * _rewardedAdInfo._value);
            int _equipExp = (int)(_itemExp * _rewardedAdInfo._value);

            if (_goldNotGet > 0)
                Game_SaveLoad.rwGold += _goldNotGet;
            if (_expNotGet > 0)
                Game_SaveLoad.rwExp += _expNotGet;
            if (_equipExp > 0)
                Game_SaveLoad.rwEquipExp += _equipExp;

            // Stops early as soon as the shard store is full, so fewer than _shardNotGet shards
            // may be added.
            for (int i = 0; i < _shardNotGet && !Game_SaveLoad.isShardFull(); i++)
            {
                //不需要增加次数，直接新掉落
                Game_ExFunc.addDungeonShard(1f);
            }
            for (int i = 0; i < _itemNotGet; i++)
            {
                Data_Level_DropItemCfg _dropItemCfg = _levelData._rDropItemCfg;
                RefGameObject _item = Vals.Inst.randLoot(_levelData._dropLoot);
                if (_item == null || _item.loaded == null)
                {
                    continue;
                }
                GameObject _itemObj = _item.loaded;
                Game_Item _itemScript = _itemObj.GetComponent<Game_Item>();
                // Equip level is the level's drop level plus the global "addDropLv" bonus; runes
                // are generated at 1, and other items are added by name.
                if (_itemScript.rType == eItemType.equip)
                {
                    Game_SaveLoad.addItem(
                            Game_ItemEquip.genNewEquip(
                                    _itemObj.name,
                                    _dropItemCfg._dropItemLv + (int)Game_GlbRtData.rGlbRtData("addDropLv"),
                                    _dropItemCfg._dropItemQuality,
                                    (_itemScript as Game_ItemEquip).rSubType,
                                    _dropItemCfg._dropItemPowerCfg
                                )
                            );
                }
                else if (_itemScript.rType == eItemType.rune)
                {
                    Game_SaveLoad.addItem(
                            Game_ItemRune.genNewRune(
                                    _itemObj.name, 1
                                )
                            );
                }
                else
                {
                    Game_SaveLoad.addItem(_itemObj.name);
                }
            }
            Game_SaveLoad.save();

            OnGet();
        }
    }
}
