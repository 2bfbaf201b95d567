/*
 * Runs the equipment treasure-box shop panel. For one pack it sets up the box animation, the
 * description, the price buttons and the list of possible drops, then opens one or ten boxes paid
 * with vouchers or gems. InitPackEquips must run first, because it sets the pack index, voucher
 * id, quality and price that every later step reads, and it ends by calling refreshPack. A
 * purchase goes from onBtnBuy to doBuyEquips to openPacks, which rolls items, charges, saves the
 * generated equipment and plays the opening animation. A per-pack counter kept in Game_SaveLoad
 * guarantees a top-quality drop once it reaches the configured count, and the level bar shows that
 * counter.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using Spine.Unity;
using DataNet;
using Spine;
using CodeStage.AntiCheat.ObscuredTypes;
using Random = UnityEngine.Random;
using JalmeDex.Ads;
using FENNERA;

namespace JalmeDex {
    public class Ui_Shop_EquipPackDesc : Ui_Generic_ex {
        [SerializeField]
        Ui_Desc_ItemEquip _equipObtain;
        [SerializeField]
        Ui_Shop_PackObtainIcon _iconObtain;
        [SerializeField]
        Ui_Shop_EquipPackOpen10 _packOpen10;
        [SerializeField]
        SkeletonAnimation _boxAim;
        [SerializeField]
        Text _textDesc;
        [SerializeField]
        Text _textCountDown;
        [SerializeField]
        Button[] _btnBuys;
        [SerializeField]
        SkeletonDataAsset[] _boxDatas;
        [SerializeField]
        RefGameObject[] _boxEffects;
        [SerializeField]
        RefGameObject _boxOpenEffect;
        [SerializeField]
        Game_Item[] _packItems;
        [SerializeField]
        Ui_RewardedAdHandle _adsHandle;
        [SerializeField]
        Ui_RewardedAdHandle[] _shopBtnAdsHandle;
        /// <summary>
        /// Quality of the guaranteed drop. The quality one below it sets the level cap and the
        /// colour of the level text.
        /// </summary>
        eItemQuality _itemQuality;
        int _packId;
        string _voucherId;
        /// <summary>
        /// Gem price of a single box; ten boxes are charged 8.5 times this value.
        /// </summary>
        DInt _cost;
        Action _onClose;

        protected override void onInit() {
            base.onInit();
            if (Vals_Version.Inst._versionType._curVersion == versionType.None) { //纯商店包 关闭广告按钮
                Shimmer.Helper.SetActive(_adsHandle, false);
            }
            // The template row stays hidden; RefreshRandomPool clones it once for each possible
            // drop.
            _randomPoolItem.gameObject.SetActive(false);
        }

        /// <summary>
        /// _packId indexes _boxDatas, _boxEffects, _voucherSprs and every per-pack config array, so
        /// it must be in range for all of them.
        /// </summary>
        public void InitPackEquips(int id, string voucherId, eItemQuality itemQuality, int cost, Action onClose = null) {
            Game_ExFunc.sendGa("game", new string[2] { "EquipPack", id + "_Show" });
            _packId = id;
            _voucherId = voucherId;
            _itemQuality = itemQuality;
            _cost = cost;
            _onClose = onClose;
            _boxAim.skeletonDataAsset = _boxDatas[_packId];
            _boxAim.Initialize(true);
            // Only ids 0 to 2 set a description and ad type; any other id keeps the previous ones.
            // rateCfg[1] fills the first placeholder and rateCfg[0] the second, each times 100
            // with "%", so 0.05 becomes "5%".
            switch (_packId) {
                case 0: 
                    Ex.textSet(_textDesc, string.Format(Ex.local("ui_shop_equipPack_desc1"), 
                        Ex.rich(((Vals.Inst._IAPPackCfgs._equipQuality_cfgs[id]._rateCfg[1] * 100f).ToString() + "%"), "e4c326"), 
                        Ex.rich(((Vals.Inst._IAPPackCfgs._equipQuality_cfgs[id]._rateCfg[0] * 100f).ToString() + "%"), "e4c326")), LangPack.rFontS);
                    _adsHandle.rwType = eAdsRewardedIdType.equipTreasureBox1;
                    break;
                case 1: 
                    Ex.textSet(_textDesc, string.Format(Ex.local("ui_shop_equipPack_desc2"), 
                        Ex.rich(((Vals.Inst._IAPPackCfgs._equipQuality_cfgs[id]._rateCfg[1] * 100f).ToString() + "%"), "e4c326"), 
                        Ex.rich(((Vals.Inst._IAPPackCfgs._equipQuality_cfgs[id]._rateCfg[0] * 100f).ToString() + "%"), "e4c326")), LangPack.rFontS);
                    _adsHandle.rwType = eAdsRewardedIdType.equipTreasureBox2;
                    break;
                case 2: 
                    Ex.textSet(_textDesc, string.Format(Ex.local("ui_shop_equipPack_desc3"), 
                        Ex.rich(((Vals.Inst._IAPPackCfgs._equipQuality_cfgs[id]._rateCfg[1] * 100f).ToString() + "%"), "e4c326"), 
                        Ex.rich(((Vals.Inst._IAPPackCfgs._equipQuality_cfgs[id]._rateCfg[0] * 100f).ToString() + "%"), "e4c326")), LangPack.rFontS);
                    _adsHandle.rwType = eAdsRewardedIdType.equipTreasureBox3;
                    break;
            }
            _textDesc.MyBestFit();

            // 进度条颜色、装备显示信息
            var barColor = _colorItemFrame[(int)_itemQuality];
            _levelBar.color = barColor;

            // 默认显示部位和武器
            Ex.textSetLocal(_textItemType, _eqTypeNmae[(int)_curEqType], LangPack.rFontS);

            // Offered level: (record level − unlock level) divided by the coefficient and
            // truncated, times the increment, plus one. For example, record 45, unlock 20,
            // coefficient 10 and increment 5 give 25/10 → 2, then 2×5+1 = 11.
            _currentLevel = Game_SaveLoad.rwEndlessRecordLevel - Vals.Inst._IAPPackCfgs._unlockPackLevel[_packId];
            _currentLevel = (int)((int)_currentLevel / Vals.Inst._IAPPackCfgs._eqlevelCoefficient[_packId]) * Vals.Inst._IAPPackCfgs._addEqlevel[_packId] + 1;
            var maxLv = Vals.getItemLvMax(_itemQuality - 1);
            // The level is capped at the maximum for the quality one below the guaranteed one; at
            // the cap the label reads "Max".
            if (_currentLevel > maxLv) _currentLevel = maxLv;
            Ex.textSet(_textLevel, levelDesc.Replace("&", _currentLevel >= maxLv ? "Max" : _currentLevel.ToString()));
            _textLevel.color = _colorItemName[(int)_itemQuality - 1];

            SetLevelBar(Game_SaveLoad.getEquipPackLevel(_packId));

            // A watched rewarded ad opens one box with no onCost, so nothing is charged. Half a
            // second later the shop buttons' ad handles recheck their state.
            _adsHandle._onFinish = () => {
                openPacks(1);

                Ex.delayCallAbs(0.5f, () => {
                    foreach (var item in _shopBtnAdsHandle) {
                        item.RefreshState();
                    }
                }); 
            };
            _adsHandle._onBtnCanShow = onAdsBtnCanShow;
            refreshPack();
        }

        public void onBtnBuy(int count) {
            // The purchase is ignored while the "btn" lock is held, and it only proceeds inside
            // the login-check callback.
            if (Ex.isLocked("btn")) return;
            Ex_DataNetOp.checkIsLogin(() => {
                doBuyEquips(count);
            });
        }

        /// <summary>等级和权重概率显示</summary>
        public void ui_btn_LevelDescStart(GameObject obj) {
            obj.gameObject.to(true);
        }
        public void ui_btn_LevelDescEnd(GameObject obj) {
            obj.gameObject.to(false);
        }

        // 左右按键点击切换大类型
        public void ui_btn_EqTypeLeft() {
            // Steps back through the slot types, wrapping from the first to the last. The
            // _eqTypeNmae index moves in step with _curEqType, so the enum order must match that
            // array. Exclusive items and the drop list are then rebuilt for the new slot.
            int eqType = (int)_curEqType;
            if (eqType - 1 < 0) {
                _curEqType = (eItemEquipType)_eqTypeNmae.Length - 1;
                eqType = _eqTypeNmae.Length - 1;
            }
            else {
                _curEqType--;
                eqType--;
            }
            Ex.textSetLocal(_textItemType, _eqTypeNmae[eqType], LangPack.rFontS);
            _packItems = GetPackItems();
            RefreshRandomPool();
        }
        public void ui_btn_EqTypeRight() {
            int eqType = (int)_curEqType;
            // Moves forward and wraps back to the first slot type after the last.
            if (eqType + 1 >= _eqTypeNmae.Length) {
                _curEqType = 0;
                eqType = 0;
            }
            else {
                _curEqType++;
                eqType++;
            }
            Ex.textSetLocal(_textItemType, _eqTypeNmae[eqType], LangPack.rFontS);
            _packItems = GetPackItems();
            RefreshRandomPool();
        }

        /// <summary>
        /// Cloned drop-list rows are reused across refreshes; rows beyond the current drop count
        /// are only hidden.
        /// </summary>
        List<Ui_Shop_EquipPackDesc_randomPoolItem> _randomPoolItemList = new List<Ui_Shop_EquipPackDesc_randomPoolItem>();

        GameObject _boxEffect;
        /// <summary>
        /// The item detail popup last opened from a drop-list row; it is closed before each
        /// purchase.
        /// </summary>
        Game_Cell _descView;
        void doBuyEquips(int count) {
            // Vouchers are used first, at one per box. Otherwise gems: one box costs _cost, and
            // ten boxes cost _cost×10×0.85 truncated, so a cost of 100 gives 850. Any count other
            // than 10 is charged a single _cost.
            var voucherNeed = count;
            var gemNeed = (int)(count == 10 ? _cost * count * 0.85f : _cost);
            if (_descView) _descView.gameObject.safeDestory();
            if (Game_SaveLoad.getItemNum(_voucherId, ItemGroup.Other) >= voucherNeed) {
                // Payment is passed to openPacks as onCost, so nothing is deducted if the rolls
                // fail.
                openPacks(count, () => {
                    Game_SaveLoad.addItem(_voucherId, -voucherNeed, true);
                    Ex_CheatCheck.Inst.addItemUse(_voucherId, voucherNeed);
                });
            }
            else if (Game_SaveLoad.rwGem >= gemNeed) {
                openPacks(count, () => {
                    // A gem price below 51 per box (under 510 for ten) is reported through
                    // banAccount before the gems are deducted.
                    if (gemNeed < 51 * count) // 判断条件：小于建议价格
                        Ex_DataNetOp.banAccount(string.Format("开宝箱:{0}/{1}",gemNeed, count));
                    Game_SaveLoad.rwGem -= gemNeed;
                    Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Sink, gemNeed, GA_itemType.equipPack, _voucherId); // 神秘商店-装备包-钻石消耗
                });
            }
            else {
                Ex.showTip(Ex.local("ui_shop_equipPack_gemLack"));
            }
        }

        void openPacks(int count, Action onCost = null) {
            // All items are rolled first. If any roll is null, a failure tip is shown and the
            // method returns before onCost, so nothing is charged and no save data changes.
            var items = getItems(count);
            foreach (var item in items) {
                if (item == null || item == null) {
                    Ex.showTip(Ex.local("ui_shop_equipPack_fail"));
                    return;
                }
            }
            if (onCost != null) onCost();

            // The buy buttons are made non-interactive during the opening; uiMoveOut then hides
            // them and refreshPack restores them.
            foreach (var btn in _btnBuys)
                btn.to(false);

            bool showSuperEq = false;
            // The array is sized for ten whatever the count; only the first count entries are
            // filled.
            string[] itemStrs = new string[10];

            // Keeps the counter from before the opening, so the ten-box view can advance the bar
            // one step per reveal.
            int stratLevelPackLevel = Game_SaveLoad.getEquipPackLevel(_packId);
            int curpackLevel = stratLevelPackLevel;
            for (int i = 0; i < items.Length; i++) {
                Game_Item item = items[i];
                var eqItem = item as Game_ItemEquip;
                eItemQuality quality = Vals.Inst.getPackEquipQuality(_packId, _itemQuality);
                // Once the saved counter reaches the guarantee count, the rolled quality is
                // replaced by _itemQuality and the counter restarts at 0. Example with a max of 10
                // and the counter at 8 when opening ten: boxes 1 and 2 raise it to 10, box 3 is
                // guaranteed and resets it, and it ends at 8.
                if (curpackLevel >= Vals.Inst._IAPPackCfgs._equipQualityCount_pack[_packId]) {
                    quality = _itemQuality;
                    Game_SaveLoad.setEquipPackLevel(_packId, 0);
                    curpackLevel = 0;
                }
                // A naturally rolled _itemQuality also counts as super. showSuperEq keeps only the
                // last box's result, which picks the single-open sound.
                var isSuperEq = quality == _itemQuality;
                showSuperEq = isSuperEq;
                // Top-quality drops are generated at level 1; all others use the panel's offered
                // level.
                var level = isSuperEq ? (ObscuredInt)1 : _currentLevel;
                var cfg = Vals.Inst._IAPPackCfgs._equipQuality_cfgs[_packId];
                string itemStr = Game_ItemEquip.genNewEquip(item.name, level, quality, eqItem.rSubType, cfg._powerCfg, null, true, -1f, false, true, GenEquipType.EquipPack);
                itemStrs[i] = itemStr;
                // Each item goes into the inventory and the counter is written back for every box;
                // the single save(true) after the loop stores them.
                Game_SaveLoad.addItem(itemStr, 1, true);
                curpackLevel++;
                Game_SaveLoad.setEquipPackLevel(_packId, curpackLevel);
                Game_ExFunc.sendGa("game", new string[3] { "EquipPack", _packId + "_Open", isSuperEq ? "spuer" : level.ToString() });
            }
            Game_SaveLoad.save(true);
            Ex_DataNetOp.SendGameLog(LogTag.Action,"装备宝箱",string.Format("开{0}次",count),LogScene.Shop);
            if (count > 1) Ex.fmod_play("", Vals_Audio.Inst["onShopChestOpenTen"]);
            else if (showSuperEq) Ex.fmod_play("", Vals_Audio.Inst["onShopChestOpenSuper"]);
            else Ex.fmod_play("", Vals_Audio.Inst["onShopChestOpen"]);
            // The "TC" animation's event shows the results, and its completion disables the
            // skeleton until refreshPack enables it again.
            TrackEntry te = _boxAim.AnimationState.SetAnimation(0, "TC", false);
            te.Event += (TrackEntry t, Spine.Event e) => {
                // Results appear 0.15 s after the event, and this == null checks skip the work if
                // the panel is gone. One box shows the obtain popup and refreshes when it closes.
                // Ten boxes go to _packOpen10 with callbacks for closing, for viewing one item
                // without the level-up flag, and for each reveal.
                Ex.delayCallAbsLite(0.15f, () => {
                    if (this == null) return;
                    if (count == 1) {
                        showObtainEquip(itemStrs[0], () => {
                            refreshPack();
                        });
                    }
                    else if (count == 10) {
                        _packOpen10.gameObject.to(true);
                        _packOpen10.InitPackOpen10(itemStrs, _itemQuality, () => {
                            if (this == null) return;
                            refreshPack();
                        }, (itemstr) => {
                            if (this == null) return;
                            showObtainEquip(itemstr, null, false);
                        },
                        () =>
                        {
                            if (this == null) return;
                            // Advances the bar one step per revealed item; SetLevelBar wraps
                            // values above the max.
                            ++stratLevelPackLevel ;
                            SetLevelBar(stratLevelPackLevel);
                        }
                        );
                    }
                });
                // The buy buttons and idle box effect are removed while the opening effect is
                // spawned under this panel.
                uiMoveOut();
                Instantiate(_boxOpenEffect.loaded, transform);
            };
            te.Complete += (TrackEntry t) => {
                _boxAim.enabled = false;
            };
        }

        /// <summary>
        /// The ad button is offered only while the "btn" lock is free.
        /// </summary>
        bool onAdsBtnCanShow() {
            if (Ex.isLocked("btn")) return false;
            return true;
        }

        [SerializeField]
        Image _levelBar;

        [SerializeField]
        GameObject _btnLevelDesc;
        [SerializeField]
        Color _lockColor;

        [SerializeField]
        Color[] _colorItemName;
        [SerializeField]
        Color[] _colorItemFrame;

        [SerializeField]
        Text _textItemType;
        [SerializeField]
        Text _textLevel;

        [SerializeField]
        Ui_Shop_EquipPackDesc_randomPoolItem _randomPoolItem;

        eItemEquipType _curEqType;
        [SerializeField]
        ObscuredInt _currentLevel = 0;

        /// <summary>
        /// Values above the max wrap by modulo, so max 10 and 13 show 3/10. A value exactly equal
        /// to the max shows a full 10/10 bar.
        /// </summary>
        void SetLevelBar(int stratLevelPackLevel) {
            var max = Vals.Inst._IAPPackCfgs._equipQualityCount_pack[_packId];
            if (stratLevelPackLevel > max) {
                stratLevelPackLevel = stratLevelPackLevel % max;
            }
            _levelBar.fillAmount = 1f * stratLevelPackLevel / max;
            string counttext = stratLevelPackLevel.ToString() + "/" + max.ToString();
            Ex.textSet(_textCountDown, counttext);
        }

        void showObtainEquip(string itemStr, Action onClose = null, bool isLevelUp = true) {
            // Ex.toItemData splits the item string: element 0 names the prefab and element 1 holds
            // the saved equipment data that the obtain view displays.
            var itemData = Ex.toItemData(itemStr);
            Game_ItemEquip_Save equipData = Game_ItemEquip_Save.loadStr(itemData[1]);
            var item = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
            var ui = _equipObtain;
            ui.gameObject.to(true);
            ui.init(itemStr, "shop", item, equipData, -1, () => {
                if (this == null) return;
                if (onClose != null) onClose();
            }, true, 0, isLevelUp, false);
            _iconObtain.refreshIcon();

        }

        /// <summary>
        /// For each box a uniform roll below the pack's exclusive rate picks uniformly from
        /// _packItems (the current slot's exclusive items), when there are any. Otherwise it picks
        /// uniformly from the loot list.
        /// </summary>
        Game_Item[] getItems(int count) {
            Game_Item[] result = new Game_Item[count];
            for (int i = 0; i < count; ++i) {
                float random = Ex.rand(0f, 1f);
                Game_Item item = null;
                int randomIndex = -1;
                if (_packItems.Length > 0 && random < Vals.Inst._IAPPackCfgs._exclusiveEqRate[_packId]) {
                    randomIndex = Ex.rand(0, _packItems.Length);
                    item = _packItems[randomIndex];
                }
                else {
                    var packItems = GetTodayPackItems();
                    randomIndex = Ex.rand(0, packItems.Length);
                    item = packItems[randomIndex];
                }
                result[i] = item;
            }
            return result;
        }

        void uiMoveOut() {
            foreach (var btn in _btnBuys)
                btn.gameObject.to(false);
            if (_boxEffect != null)
                _boxEffect.safeDestory();
        }

        /// <summary>
        /// Runs the close callback and hides the panel instead of destroying it.
        /// </summary>
        public override void ui_destroy() {
            if (_onClose != null) _onClose();
            gameObject.to(false);
        }

        /// <summary>
        /// Every real-time second (unaffected by timeScale) it writes the remaining time into the
        /// same text that SetLevelBar uses. Once the time is negative it calls refreshPack on every
        /// tick.
        /// </summary>
        IEnumerator countDown() {
            while (true) {
                yield return new WaitForSecondsRealtime(1f);
                float time = Game_SaveLoad.getEquipPackTimeLeft();
                Ex.textSet(_textCountDown, Ex.getCountDownTimeFromDays(time));
                // 倒计时结束刷新面板
                if (time < 0) {
                    if (this != null) {
                        refreshPack();
                    }
                }
            }
        }

        Game_Item[] GetPackItems() { // 只显示当前部位类型的装备,剑类型特殊
            // The pack config lists ids separated by '|'. Unknown ids and non-equipment are
            // skipped, and two-handed items are compared as one-handed, so they appear under the
            // one-hand slot.
            var eqipids = Vals.Inst._IAPPackCfgs._equipItemIDs[_packId].Split('|');
            List<Game_Item> temp = new List<Game_Item>();
            for (int i = 0; i < eqipids.Length; i++) {
                var item = Game_Item.getPfb(eqipids[i]);
                if (item == null) continue;

                var eqItem = item as Game_ItemEquip;
                if (eqItem == null) continue;

                if ((eqItem.rEquipType == eItemEquipType.hand_two ? eItemEquipType.hand_one : eqItem.rEquipType) == _curEqType)
                    temp.Add(item);
            }
            return temp.ToArray();
        }

        Game_Item[] GetTodayPackItems() {
            // Passes the exclusive list and the current slot to Vals.GetLootItems with
            // LootType.Main.
            return Vals.Inst.GetLootItems(_packItems, LootType.Main, _curEqType, true);
        }
        /// <summary>
        /// Returns the panel to idle. It rebuilds exclusive items, closes both result views,
        /// re-enables the buttons, refreshes prices and the bar, plays the intro "RC" (hit sound on
        /// its event) followed by the looping "XH", and replaces the idle effect.
        /// </summary>
        void refreshPack() {
            _packItems = GetPackItems();
            _equipObtain.gameObject.to(false);
            _packOpen10.gameObject.to(false);
            foreach (var btn in _btnBuys) {
                btn.to(true);
                btn.gameObject.to(true);
            }
            refreshCosts();
            SetLevelBar(Game_SaveLoad.getEquipPackLevel(_packId));

            _boxAim.enabled = true;
            Ex.fmod_play("", Vals_Audio.Inst["onShopChestShow"]);
            _boxAim.AnimationState.SetAnimation(0, "RC", false).Event += (TrackEntry t, Spine.Event e) => {
                Ex.fmod_play("", Vals_Audio.Inst["onShopChestShowHit"]);
            };
            _boxAim.AnimationState.AddAnimation(0, "XH", true, 0f);
            if (_boxEffect != null)
                _boxEffect.safeDestory();
            _boxEffect = Instantiate(_boxEffects[_packId].loaded, transform);
            RefreshRandomPool();
        }

        /// <summary>
        /// Stored so doBuyEquips can close the popup before buying.
        /// </summary>
        public void SetDescView(Game_Cell view) {
            if (view != _descView) {
                _descView = view;
            }
        }

        #region 特别的消耗品代替物展示
        /// <summary>
        /// Indexed by (int)_curEqType, so the order must follow eItemEquipType.
        /// </summary>
        string[] _eqTypeNmae = {
            "ui_equip_slotHandOne" /* 手部一 */,                "ui_equip_slotHandOther"/* 手部二 */,
            "ui_equip_slotBody" /* 身体 */,                    "ui_equip_slotHead" /* 头部 */,
            "ui_equip_slotFeet" /* 脚部 */,                    "ui_equip_slotMisc" /* 萌物 */
        };

        /// <summary>
        /// "&amp;" is replaced by the offered level, or by "Max" at the cap.
        /// </summary>
        string levelDesc = "LV:  <size=50>&</size>";

        [Header("———voucher———")]
        [SerializeField]
        GameObject _discount; // 钻石打折
        [SerializeField]
        GameObject _gemImgOnce; // 钻石_Once
        [SerializeField]
        GameObject _gemImgTen; //钻石_Ten
        [SerializeField]
        GameObject _voucherImgOnce; // 代币_Once
        [SerializeField]
        GameObject _voucherImgTen; // 代币_Ten
        [SerializeField]
        Text _textCost; // 价值_保存
        [SerializeField]
        Text _textCostTen;
        [SerializeField]
        Sprite[] _voucherSprs;
        [SerializeField]
        Image[] _voucherImgs;

        /// <summary>
        /// Each exclusive item gets an equal share of the exclusive rate, and each loot item an
        /// equal share of what remains. For example, a rate of 0.3 with 3 exclusive and 7 loot
        /// items gives 0.1 for each exclusive item and 0.7/7 = 0.1 for each loot item. Exclusive
        /// rows are filled first, and loot rows start after them.
        /// </summary>
        void RefreshRandomPool() {
            foreach (var item in _randomPoolItemList) {
                item.gameObject.SetActive(false);
            }

            int index = 0;
            var pack1Eq = GetPackItems();
            var todayEq = GetTodayPackItems();
            var exlusiveWeight = 0f;
            if (pack1Eq != null && pack1Eq.Length > 0)
                exlusiveWeight = 1f / pack1Eq.Length * Vals.Inst._IAPPackCfgs._exclusiveEqRate[_packId];
            var weight = 1f / todayEq.Length * (1 - exlusiveWeight * pack1Eq.Length);
            Action<Game_Item[], float, bool, int> AddView = (items, _weight, isExclusive, index) => {
                for (int i = 0; i < items.Length; i++) {
                    if (index >= _randomPoolItemList.Count) {
                        var newView = Instantiate(_randomPoolItem, _randomPoolItem.transform.parent);
                        _randomPoolItemList.Add(newView);
                    }
                    // Every row is shown at quality _packId + 2 and level 1.
                    _randomPoolItemList[index].Show(items[i], _packId + 2, 1, _weight, isExclusive);
                    _randomPoolItemList[index].gameObject.SetActive(true);
                    index++;
                }
            };

            AddView(pack1Eq, exlusiveWeight, true, index);
            index += pack1Eq.Length;
            AddView(todayEq, weight, false, index);
        }

        /// <summary>
        /// There are three states. With ten or more vouchers, both buttons show voucher counts.
        /// With 1 to 9, the single button uses a voucher and the ten button shows the discounted
        /// gem price. With none, both show gems. A gem price above the current gems is shown in
        /// red.
        /// </summary>
        void refreshCosts() {
            // 设置符石代币图片
            foreach (var img in _voucherImgs) img.sprite = _voucherSprs[_packId];

            int haveNum = Game_SaveLoad.getItemNum(_voucherId, ItemGroup.Other);
            // _cost×8.5 truncated, the same amount doBuyEquips charges for ten; a cost of 100
            // gives 850.
            int gemCostTen = (int)(_cost * 8.5f), gemCostOne = (int)_cost;
            if (haveNum >= 10) {
                _gemImgTen.to(false);
                _voucherImgTen.to(true);
                _discount.to(false);

                Ex.textSet(_textCostTen, string.Format("{0}/10", haveNum));
                _textCostTen.color = Ex.strColor("#081020ff");

                _gemImgOnce.to(false);
                _voucherImgOnce.to(true);

                Ex.textSet(_textCost, string.Format("{0}/1", haveNum));
                _textCost.color = Ex.strColor("#081020ff");
            }
            else if (haveNum > 0) {
                _gemImgTen.to(true);
                _voucherImgTen.to(false);
                _discount.to(true);

                Ex.textSet(_textCostTen, gemCostTen.ToString());
                _textCostTen.color = gemCostTen > Game_SaveLoad.rwGem ? Ex.strColor("#c8253cff") : Ex.strColor("#081020ff");

                _gemImgOnce.to(false);
                _voucherImgOnce.to(true);

                Ex.textSet(_textCost, string.Format("{0}/1", haveNum));
                _textCost.color = Ex.strColor("#081020ff");
            }
            else {
                _gemImgTen.to(true);
                _voucherImgTen.to(false);
                _discount.to(true);

                Ex.textSet(_textCostTen, gemCostTen.ToString());
                _textCostTen.color = gemCostTen > Game_SaveLoad.rwGem ? Ex.strColor("#c8253cff") : Ex.strColor("#081020ff");

                _gemImgOnce.to(true);
                _voucherImgOnce.to(false);

                Ex.textSet(_textCost, gemCostOne.ToString());
                _textCost.color = gemCostOne > Game_SaveLoad.rwGem ? Ex.strColor("#c8253cff") : Ex.strColor("#081020ff");
            }
        }
        #endregion
    }
}
