/*
 * Shows a popup describing one rune or other item and, when opened from the handbook, lets the
 * player exchange coins for it. init splits the '+'-separated item string into fields (ID first),
 * fills the header from the item config, and then takes one of two paths. Runes get level,
 * experience, type tags, current and next-level text and a row of equip slots. Other items get
 * only their description, plus a tag for smelt items. The string, ID, type, source state and close
 * callback that init stores are read later by the buy and lock handlers, so init must run before
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using CodeStage.AntiCheat.ObscuredTypes;

namespace JalmeDex
{
    /// <summary>
    /// Either registers itself as the global instance or, when flagged as an inner UI, lives inside
    /// another window and closes rather than being destroyed.
    /// </summary>
    public class Ui_Desc_ItemRune : Ui_Generic_ex
    {
        public static Ui_Desc_ItemRune Inst { get { return Glb<Ui_Desc_ItemRune>.Inst; } }
        public static bool hasInst { get { return Glb<Ui_Desc_ItemRune>.hasInst; } }
        //符石、道具图标
        [SerializeField] Image _runeIcon;
        //符石、道具名字
        [SerializeField] Text _runeName;
        //符石等级（仅符石有）
        [SerializeField] Text _runeLv;
        //符石升级进度条（仅符石有）
        [SerializeField] Image _runeExp;
        //符石类型（仅符石有）
        [SerializeField] Text _runeTypes;
        //符石描述
        [SerializeField] Text _runeDesc;
        //符石的shadow（仅符石有）
        [SerializeField] GameObject _shadowNormal;
        //符石的shadow（仅符石有）
        [SerializeField] GameObject _shadowUpg;
        //符石的frame（仅符石有）
        [SerializeField] GameObject _frameNormal;
        //符石的frame（仅符石有）
        [SerializeField] GameObject _frameUpg;
        //符石升级描述（仅符石有）
        [SerializeField] Text _runeDescUpg;
        //熔解物品的附加属性标签（仅熔解有）
        [SerializeField] GameObject _smeltTag;
        //熔解物品的附加属性标签内容（仅熔解有）
        [SerializeField] Text _smeltTagName;
        //描述窗口的出现位置
        [SerializeField] ui_popPosStatePairs _pairs;
        //面板
        [SerializeField] RectTransform _bgNormal, _bgUpg;
        /// <summary>
        /// Two panel heights picked by index: for a rune with a next-level preview, _bgNormal uses
        /// index 1; for a rune at or past the last described level it uses index 0; for non-rune
        /// items it uses index 1.
        /// </summary>
        [SerializeField] float[] _bgHeight;
        /// <summary>
        /// Heights for _bgUpg: index 0 when the next-level preview is shown, index 1 when it is
        /// hidden.
        /// </summary>
        [SerializeField] float[] _bgUpgHeight;

        //适用装备
        [SerializeField] RectTransform _applicableEquips;
        /// <summary>
        /// Template for one equip slot; it is kept hidden and cloned under the same parent as more
        /// slots are needed.
        /// </summary>
        [SerializeField] GameObject _applicableEquipItem;
        /// <summary>
        /// Anchored positions for the equip row, chosen by whether the next-level preview panel is
        /// shown.
        /// </summary>
        [SerializeField] Vector3 _applicableEquipBgPos, _applicableEquipBgUpgPos;

        //荐版象水印（仅符石有）
        [SerializeField] GameObject _bdRecommend;

        //窗口关闭时的回调函数
        System.Action _onClose = null;

        /// <summary>
        /// Inspector header only; the buy buttons below come in pairs, with the _lock variant shown
        /// instead when the player cannot afford that amount.
        /// </summary>
        [Header("——通币兑换——")]
        //通币兑换
        [SerializeField] GameObject _btnBuy;
        [SerializeField] GameObject _btnBuyTen;
        [SerializeField] GameObject _btnBuy_lock;
        [SerializeField] GameObject _btnBuyTen_lock;
        //通币兑换花费
        [SerializeField] Text _coinCost;
        [SerializeField] Text _coinCostTen;
        [SerializeField] Text _coinCost_lock;
        [SerializeField] Text _coinCostTen_lock;
        /// <summary>
        /// Type of the item last passed to init; it decides the rune or item branch in init, the
        /// buy handlers and the lock handlers.
        /// </summary>
        eItemType _runeType = eItemType.rune;
        /// <summary>
        /// First '+' field of the item string, used as the config key and as the purchase and lock
        /// ID.
        /// </summary>
        string _runeID;
        /// <summary>
        /// Parsed form of a rune string; it is only set for runes and is read by the lock toggle
        /// and refreshLock.
        /// </summary>
        Game_ItemRune_Save _runeSave;
        /// <summary>
        /// Full item string as last passed to init; the rune lock toggle replaces it with the
        /// rewritten string so later toggles find the current item.
        /// </summary>
        string _runeStr;
        [SerializeField] Image _coinIcon, _lockCoinIcon, _tenCoinIcon, _lockTenCoinIcon;
        /// <summary>
        /// Coin sprites: refreshCoins uses index 0 and refreshSeasonCoin uses index 1.
        /// </summary>
        [SerializeField] Sprite[] _coinSp;
        [SerializeField] Color _coinColor;
        [Header("内置UI")]
        [SerializeField] bool _isInnerUI;
        /// <summary>
        /// Compared against "handbook_seasonCoin", "handbook" and "book" to choose the buy mode and
        /// whether the lock is available.
        /// </summary>
        string _fromState = ""; //记录一个描述UI的来源UI状态

        //适用装备栏位列表
        List<GameObject> _applicableEquipItemList = new List<GameObject>();

        //——装备锁——
        [Header("——装备锁——")]
        [SerializeField] Image _ImgLock;
        /// <summary>
        /// Lock icon pair: index 1 when the item is locked, index 0 when it is not.
        /// </summary>
        [SerializeField] Sprite[] _lockIcons;

        /// <summary>
        /// 傳入捏他，顯示符石和道具用。
        /// </summary>
        public void init(string runeStr, System.Action onClose = null, int posId = 0, string fromState = "defalut")
        {
            // A null or empty string leaves the window as it was, including its previous close
            // callback.
            if (Ex.isNull(runeStr))
            {
                return;
            }

            // Stored before anything else because the buy and lock handlers branch on it after
            // init returns.
            _fromState = fromState;

            // Any callback from an earlier showing is fired before being replaced, so each caller
            // hears about its popup closing even when the window is reused for another item.
            if (_onClose != null)
                _onClose?.Invoke();
            _onClose = onClose;

            _runeStr = runeStr;
            // Example: "abc+x+3+40" gives rData {"abc","x","3","40"}, so the ID is "abc"; the rune
            // branch reads the level from index 2 and the count from index 3.
            var rData = _runeStr.Split('+');
            _runeID = rData[0];
            //获取符石配置模块
            var rRune = Game_Item.getPfb(_runeID);
            _runeIcon.sprite = rRune.rIcon;

            Ex.textSetLocal(_runeName, rRune.rGameName, LangPack.rFontL);
            _runeType = rRune.rType;

            // Slots and the smelt tag are hidden first so that nothing from a previously shown
            // item stays visible; each branch below turns on only what it needs.
            _smeltTag.SetActive(false);
            _applicableEquipItem.gameObject.SetActive(false);
            foreach (var item in _applicableEquipItemList)
                item.gameObject.SetActive(false);

            //符石
            if (_runeType == eItemType.rune)
            {
                // The parsed save keeps the lock flag that refreshLock and ui_btnLockItem read.
                _runeSave = new Game_ItemRune_Save(runeStr);

                _runeLv.gameObject.to(true);
                _runeExp.transform.parent.gameObject.to(true);
                _runeTypes.transform.parent.gameObject.to(true);
                // A rune-type config entry is treated as Game_ItemRune for the rune-only fields.
                var rItem = rRune as Game_ItemRune;

                // getVal is called with the index and a fallback value: level from field 2 with 1
                // as fallback, count from field 3 with 0 as fallback.
                var lv = rData.getVal(2, 1);
                var cnt = rData.getVal(3, 0);
                Ex.textSet(_runeLv, $"Lv{lv}", LangPack.rFontL);

                //计算符石经验
                var lvAll = Vals.Inst.getRuneUpgradeInfo(lv, cnt, 0, rItem.rIsRuneforced);
                // The fill amount is element 2 of the upgrade info, with 0 as fallback, computed
                // from level, count and the runeforced flag.
                _runeExp.fillAmount = lvAll.getVal(2, 0.0f);

                //效果类型切割开，如果未定义符石类型就定义为通用符石
                var sb = new System.Text.StringBuilder();
                // Tags are space-separated; an empty tag string splits into one empty element,
                // which the check below turns into the "all" tag name.
                string[] runeTypes = rItem.rRuneType.Split(' ');
                if (runeTypes.Length < 1 || runeTypes[0].isNull())
                {
                    var rTypeName = $"{Vals.Inst.getRuneTagName("all")}";
                    sb.Append(Ex.local(rTypeName));
                }
                else
                {
                    for (int i = 0; i < runeTypes.Length; i++)
                    {
                        // Puts a single space between localized tag names, and none before the
                        // first.
                        if (sb.Length > 0)
                            sb.Append(' ');

                        var runeType = runeTypes[i];
                        var rTypeName = $"{Vals.Inst.getRuneTagName(runeType)}";
                        sb.Append(Ex.local(rTypeName));
                    }
                }
                Ex.textSet(_runeTypes, sb.ToString(), LangPack.rFontS);

                //计算符石描述
                var rDesc = rItem.rLvDesc.getVal(Ex.max(lv, 1) - 1, rItem.rDesc);
                // The description index is level minus one, clamped so levels 0 and 1 both use
                // entry 0; when getVal is called on a missing index it gets rDesc as fallback.
                // Example: lv 3 reads rLvDesc[2].
                Ex.textSetLocal(_runeDesc, rDesc, LangPack.rFontS);
                _runeDesc.MyBestFit();

                //符石描述UI设置
                if (lv < rItem.rLvDesc.Length)
                {
                    // A next-level preview exists while lv is below the number of level texts.
                    // Example: with 5 texts, lv 3 previews rLvDesc[3], while lv 5 takes the else
                    // branch.
                    _frameNormal.to(true);
                    _shadowNormal.to(true);
                    _frameUpg.to(true);
                    _shadowUpg.to(true);
                    _runeDescUpg.gameObject.to(true);
                    rDesc = rItem.rLvDesc.getVal(lv, rItem.rDesc);
                    Ex.textSetLocal(_runeDescUpg, rDesc, LangPack.rFontS);
                    _runeDescUpg.MyBestFit();
                    _bgUpg.sizeDelta = new Vector2(_bgUpg.sizeDelta.x, _bgUpgHeight[0]);
                    _bgNormal.sizeDelta = new Vector2(_bgUpg.sizeDelta.x, _bgHeight[1]);
                    _applicableEquips.anchoredPosition = _applicableEquipBgUpgPos;
                }
                else
                {
                    _frameNormal.to(true);
                    _shadowNormal.to(true);
                    _frameUpg.to(false);
                    _shadowUpg.to(false);
                    _runeDescUpg.gameObject.to(false);
                    _bgUpg.sizeDelta = new Vector2(_bgUpg.sizeDelta.x, _bgUpgHeight[1]);
                    _bgNormal.sizeDelta = new Vector2(_bgUpg.sizeDelta.x, _bgHeight[0]);
                    _applicableEquips.anchoredPosition = _applicableEquipBgPos;
                }

                //列出可装备物品
                for (int i = 0; i < Game_SaveLoad.rEquips.Length; i++)
                {
                    //装备数据
                    var equipStr = Game_SaveLoad.rEquips[i] as string;

                    //不够格就补充
                    if (_applicableEquipItemList.Count <= i)
                    {
                        // Slot objects are cloned only when the list is shorter than the equip
                        // array, so each popup reuses earlier clones.
                        var go = Instantiate(_applicableEquipItem, _applicableEquipItem.transform.parent);
                        _applicableEquipItemList.Add(go);
                    }
                    // Each slot clone holds child images named "icon" and "bg", which are looked
                    // up by name.
                    var rEquipIcon = _applicableEquipItemList[i].uiImage("icon");
                    var rEquipBg = _applicableEquipItemList[i].uiImage("bg");

                    //没有装备就空着
                    if (equipStr.isNull())
                    {
                        // An empty slot shows the frame at index 0 with no icon.
                        rEquipIcon.gameObject.SetActive(false);
                        rEquipBg.sprite = Vals.Inst._equipFrameSquare[0];
                    }
                    else
                    {
                        //空栏位只显示一个
                        if (i == 1 && equipStr == (string)Game_SaveLoad.rEquips[0])
                        {
                            // When slot 1 holds the same string as slot 0, the equip row is hidden
                            // and this slot is skipped, so its clone stays inactive.
                            _applicableEquips.gameObject.SetActive(false);
                            continue;
                        }

                        //装备信息
                        var edata = equipStr.toItemData();
                        // The equip string is split into item data: index 0 is the config ID and
                        // index 1 is the saved equip data.
                        var rEquip = Game_Item.getPfb(edata[0]);
                        //配表中不存在该物品
                        if (rEquip == null)
                        {
                            // An equip whose ID has no config entry, or whose saved data does not
                            // load, is shown like an empty slot and left inactive.
                            rEquipIcon.gameObject.SetActive(false);
                            rEquipBg.sprite = Vals.Inst._equipFrameSquare[0];
                            continue;
                        }
                        //附加信息
                        var ebag = Game_ItemEquip_Save.loadStr(edata[1]);
                        if (ebag == null)
                        {
                            rEquipIcon.gameObject.SetActive(false);
                            rEquipBg.sprite = Vals.Inst._equipFrameSquare[0];
                            continue;
                        }

                        rEquipIcon.sprite = rEquip.rIcon;
                        // The frame sprite index is the equip's quality enum cast to int.
                        rEquipBg.sprite = Vals.Inst._equipFrameSquare[(int)ebag._quality];

                        // Equips the rune cannot go into are dimmed to 20% brightness; the colour
                        // is reset to white otherwise, because slots are reused.
                        if (Game_ItemRune.CheckApplicableRune(equipStr, runeStr) == false)
                        {
                            rEquipIcon.color = new Color(0.2f, 0.2f, 0.2f);
                            rEquipBg.color = new Color(0.2f, 0.2f, 0.2f);
                        }
                        else
                        {
                            rEquipIcon.color = Color.white;
                            rEquipBg.color = Color.white;
                        }
                    }

                    // Only slots that reach this line are activated; the continue paths leave them
                    // hidden.
                    _applicableEquipItemList[i].gameObject.SetActive(true);
                }
                _applicableEquips.gameObject.SetActive(true);
            }
            //道具
            else
            {
                // Non-rune items use the single panel without the upgrade preview and without the
                // rune rows.
                _frameNormal.to(true);
                _shadowNormal.to(true);
                _frameUpg.to(false);
                _shadowUpg.to(false);
                _runeDescUpg.gameObject.to(false);

                _runeLv.gameObject.to(false);
                _runeExp.transform.parent.gameObject.to(false);
                _runeTypes.transform.parent.gameObject.to(false);
                _bgNormal.sizeDelta = new Vector2(_bgUpg.sizeDelta.x, _bgHeight[1]);

                //熔解物品有附加属性标签
                if (_runeType == eItemType.smelt)
                {
                    // Smelt config entries carry a random-property tag; every tag except "all"
                    // gets a localized label built from "smeltTagDesc_" plus the enum name.
                    var rSmPfb = rRune as Game_ItemSmelt;
                    var rSmTag = rSmPfb.rRandPropTag;
                    if (rSmTag != eSmeltRandPropTag.all)
                    {
                        Ex.textSetLocal(_smeltTagName, "smeltTagDesc_" + rSmTag.ToString(), LangPack.rFontL);
                        _smeltTag.SetActive(true);
                    }
                }

                Ex.textSetLocal(_runeDesc, rRune.rDesc, LangPack.rFontS);
                _runeDesc.MyBestFit();

                _applicableEquips.gameObject.SetActive(false);
            }

            // Moves the popup to the position set stored under posId.
            _pairs.SetPair(posId);

            // Buy buttons exist only in some prefabs; without them the coin logic is skipped
            // entirely.
            if (_btnBuy != null)
            {
                if (_fromState == "handbook_seasonCoin")
                {
                    // The position refresh runs after a 0.01 s delay, and Unity's overloaded ==
                    // makes this == null true once the window is destroyed, so the callback does
                    // nothing in that case.
                    Ex.delayCallAbs(0.01f, () =>
                    {
                        if (this == null)
                            return;
                        RefreshBtnBuyPos();
                    });
                    // Season-coin mode prices the item from the season loot packs, while
                    // "handbook" mode prices it through Vals_Breakup.
                    refreshSeasonCoin();
                }
                else if (fromState == "handbook")
                {
                    Ex.delayCallAbs(0.01f, () =>
                    {
                        if (this == null)
                            return;
                        RefreshBtnBuyPos();
                        RefreshBtnBuyTenPos();
                    });
                    refreshCoins();
                }
                else
                {
                    // Outside the handbook states all four buy buttons are hidden.
                    _btnBuy.to(false);
                    _btnBuyTen.to(false);
                    _btnBuy_lock.to(false);
                    _btnBuyTen_lock.to(false);
                }
            }
            // Unity's bool conversion of an object skips this when the watermark is missing or
            // destroyed.
            if (_bdRecommend)
            {
                // 检查是否图鉴推荐
                _bdRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendEquip(runeStr));
            }

            // Called last, after _runeType, _runeSave and _fromState are set, because it reads all
            // three.
            refreshLock();
        }

        public void RefreshBtnBuyPos()
        {
        }

        public void RefreshBtnBuyTenPos()
        {
        }

        /// <summary>
        /// （通用样式）符石或道具描述
        /// </summary>
        public static void ShowDesc(Sprite icon, string strName, string strDesc, System.Action onClose = null, int posId = 0)
        {
            // Closes every open description first, then shows the text through the global instance
            // of the loaded shop-style prefab.
            Game_ExFunc.closeAllDesc();
            var go = Vals.Inst._ui_refs._uiDesc_ItemRune_Shop.loaded;
            // glbInst is called on the loaded prefab and the Ui_Desc_ItemRune on its result is
            // used for the popup.
            go.glbInst().GetComponent<Ui_Desc_ItemRune>().Show(icon, strName, strDesc, onClose, posId);
        }

        /// <summary>
        /// （通用样式）符石或道具描述
        /// </summary>
        public void Show(Sprite icon, string strName, string strDesc, System.Action onClose = null, int posId = 0)
        {
            // As in init, a callback still pending from the previous showing is fired before the
            // new one is stored.
            if (_onClose != null)
                _onClose?.Invoke();
            _onClose = onClose;

            _frameNormal.to(true);
            _shadowNormal.to(true);
            _frameUpg.to(false);
            _shadowUpg.to(false);
            _runeDescUpg.gameObject.to(false);
            // Shows a free-form icon, name and text with all rune rows hidden; unlike init it does
            // not touch the buy buttons, the lock icon or the stored item fields.
            _pairs.SetPair(posId);
            _runeLv.gameObject.to(false);
            _runeExp.transform.parent.gameObject.to(false);
            _runeTypes.transform.parent.gameObject.to(false);
            _runeIcon.sprite = icon;
            _runeIcon.SetNativeSize();
            // The icon is sized to its sprite and then scaled so its larger side is 128 units.
            // Example: a 256x64 sprite gives scale 0.5.
            float scale = 128.0f / Ex.max(_runeIcon.rectTransform.sizeDelta.y, _runeIcon.rectTransform.sizeDelta.x);
            _runeIcon.transform.localScale = new Vector3(scale, scale, scale);
            Ex.textSetLocal(_runeName, strName, LangPack.rFontL);
            Ex.textSetLocal(_runeDesc, strDesc, LangPack.rFontS);
            _runeDesc.MyBestFit();

            // Equip slots are hidden because a free-form description has no rune to check against.
            _applicableEquipItem.gameObject.SetActive(false);
            foreach (var item in _applicableEquipItemList)
                item.gameObject.SetActive(false);

            if (_bdRecommend)
            {
                _bdRecommend.SetActive(false);
            }
        }

        void Start()
        {
            // Inner instances stay out of the global slot so they cannot replace the standalone
            // popup.
            if (_isInnerUI == false)
            {
                Glb<Ui_Desc_ItemRune>.Inst = this;
            }
        }

        void OnEnable()
        {
            if (_isInnerUI)
            {
                // Each time an inner instance is enabled it is passed to addUIItem together with
                // ui_close.
                Game_SaveLoad.addUIItem(this.gameObject,ui_close);
            }
        }

        void OnDestroy()
        {
            // Clears the global only when it points at this object, so destroying an inner copy or
            // a replaced instance leaves the current popup registered.
            if (Glb<Ui_Desc_ItemRune>.hasInst && Glb<Ui_Desc_ItemRune>.Inst == this)
                Glb<Ui_Desc_ItemRune>.Inst = null;
        }

        public override void ui_destroy()
        {
            // Inner instances close instead of being destroyed, because they belong to their host
            // window.
            if (_isInnerUI)
            {
                ui_close();
                return;
            }

            base.ui_destroy();
            _onClose?.Invoke();
        }
        
        /// <summary>
        /// After the base close the callback runs once and is then cleared, so a later close or
        /// reuse does not fire it again.
        /// </summary>
        public override void ui_close()
        {
            base.ui_close();
            _onClose?.Invoke();
            _onClose = null;
        }
      
        /// <summary>
        /// Scans season loot entries in order and takes the cost of the first pack whose drop list
        /// contains an item named _runeID; if none matches, cost stays 0.
        /// </summary>
        void refreshSeasonCoin()
        {
            ObscuredInt cost=0;
            bool isFind = false;
            var tmp = Vals.Inst.rSeasonLoot;
            for (int i = 0; i < Vals.Inst.rSeasonLoot.Length; i++)
            {
                var packDropList = Vals.Inst.getEquipLoots(tmp[i]._loot, true);
                foreach (var item in packDropList)
                {
                    if (item.loaded.name == _runeID)
                    {
                        isFind = true;
                        cost = tmp[i]._cost;
                        break;
                    }
                }
                if (isFind==true)
                {
                    break;
                }
            }

            // Season-coin mode uses coin sprite index 1 and plain white icons.
            _coinIcon.sprite = _coinSp[1];
            _lockCoinIcon.sprite = _coinSp[1];
            _tenCoinIcon.sprite = _coinSp[1];
            _lockTenCoinIcon.sprite = _coinSp[1];
            _coinIcon.SetNativeSize();
            _lockCoinIcon.SetNativeSize();
            _lockTenCoinIcon.SetNativeSize();
            _tenCoinIcon.SetNativeSize();
            _coinIcon.color = Color.white;
            _tenCoinIcon.color = Color.white;

            Ex.textSet(_coinCost, $"{cost}");
            // Prices for ten are ten times the single price. Example: cost 15 shows 150.
            Ex.textSet(_coinCostTen, $"{cost * 10}");
            Ex.textSet(_coinCost_lock, $"{cost}");
            Ex.textSet(_coinCostTen_lock, $"{cost * 10}");
            // Each amount shows either the active button or its _lock twin, so exactly one of each
            // pair is visible.
            _btnBuy.to((Game_SaveLoad.rwSeasonCoin >= cost));
            _btnBuy_lock.to((Game_SaveLoad.rwSeasonCoin < cost));
            _btnBuyTen.to((Game_SaveLoad.rwSeasonCoin >= cost * 10));
            _btnBuyTen_lock.to((Game_SaveLoad.rwSeasonCoin < cost * 10));
        }

        void refreshCoins()
        {
            // Normal coin mode uses sprite index 0 and tints the coin icons with _coinColor.
            _coinIcon.sprite = _coinSp[0];
            _lockCoinIcon.sprite = _coinSp[0];
            _tenCoinIcon.sprite = _coinSp[0];
            _lockTenCoinIcon.sprite = _coinSp[0];
            _coinIcon.SetNativeSize();
            _lockCoinIcon.SetNativeSize();
            _lockTenCoinIcon.SetNativeSize();
            _tenCoinIcon.SetNativeSize();
            _coinIcon.color = _coinColor;
            _tenCoinIcon.color = _coinColor;

            //先刷新降价的金额
            if (Glb<Ui_HandBook>.hasInst)
                Glb<Ui_HandBook>.Inst.getBreakType();

            // The price is read only after the handbook has been asked to refresh its break type,
            // which the original comment ties to updating the discounted amount.
            ObscuredInt cost = Vals_Breakup.Inst.getItemBuyCoin(_runeType, _runeID);
            Ex.textSet(_coinCost, $"{cost}");
            Ex.textSet(_coinCostTen, $"{cost * 10}");
            Ex.textSet(_coinCost_lock, $"{cost}");
            Ex.textSet(_coinCostTen_lock, $"{cost * 10}");
            _btnBuy.to((Game_SaveLoad.rwCoin >= cost));
            _btnBuy_lock.to((Game_SaveLoad.rwCoin < cost));
            _btnBuyTen.to((Game_SaveLoad.rwCoin >= cost * 10));
            _btnBuyTen_lock.to((Game_SaveLoad.rwCoin < cost * 10));
        }

        /// <summary>
        /// 通币兑换
        /// </summary>
        public void ui_btnBuyItem()
        {
            // In season-coin mode the price is found by the same first-match scan as
            // refreshSeasonCoin; if no pack lists the item, cost stays 0.
            if (_fromState == "handbook_seasonCoin")
            {
                ObscuredInt cost = 0;
                bool isFind = false;
                var tmp = Vals.Inst.rSeasonLoot;
                for (int q = 0; q < Vals.Inst.rSeasonLoot.Length; q++)
                {
                    var packDropList = Vals.Inst.getEquipLoots(tmp[q]._loot, true);
                    foreach (var item in packDropList)
                    {
                        if (item.loaded.name == _runeID)
                        {
                            isFind = true;
                            cost = tmp[q]._cost;
                            break;
                        }
                    }
                    if (isFind == true)
                    {
                        break;
                    }
                }
                // If the player lacks the coins, a yellow tip is shown and nothing is spent or
                // granted.
                if (cost > Game_SaveLoad.rwSeasonCoin)
                {
                    Ex.showTip(Ex.local("hint_leakOfSeasonCoins"), Color.yellow);
                    return;
                }
                // Coins are deducted before the item is added, and the save below stores both
                // changes together.
                Game_SaveLoad.rwSeasonCoin -= cost;
                // Season-coin purchases also count toward the coin-spending season achievement, by
                // 1 here and by 10 in the ten-purchase path.
                Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.ExpendSeasonCoin, 1);
                if (_runeType == eItemType.rune)
                {
                    // A rune is granted as a freshly generated rune string from genNewRune, while
                    // other items are added by ID.
                    var runeGen = Game_ItemRune.genNewRune(_runeID, 1);
                    Game_SaveLoad.addItem(runeGen, 1);
                }
                else
                    Game_SaveLoad.addItem(_runeID, 1);

                Game_SaveLoad.save();
                // The purchase event is reported with the mode, item ID and a role, level and
                // server label.
                Game_ExFunc.sendGa("ExResource", new string[] { "seasonCoinBuy", _runeID, $"{Game_SaveLoad.rwRoleId}_lv{Game_SaveLoad.rwRoleLv}_{Ex_DataNetOp.getServerName()}" });
                Ex.showTip(Ex.local("hint_coinBuySuccess"), Color.green);

                if (Glb<Ui_HandBook>.hasInst)
                    Glb<Ui_HandBook>.Inst.refreshCostColor();
                // Achievement listeners and the season-coin prices are refreshed last, so the
                // buttons reflect the reduced balance.
                Game_SaveLoad.rwOnActiveSeasonAchv?.Invoke();
                refreshSeasonCoin();
            }
            else
            {
                //先刷新降价的金额
                if (Glb<Ui_HandBook>.hasInst)
                    Glb<Ui_HandBook>.Inst.getBreakType();

                // Uses the same break-type refresh and price lookup as refreshCoins, so the
                // charged price matches the one displayed.
                ObscuredInt cost = Vals_Breakup.Inst.getItemBuyCoin(_runeType, _runeID);
                if (Game_SaveLoad.rwCoin < cost)
                {
                    Ex.showTip(Ex.local("hint_leakOfCoins"), Color.yellow);
                    return;
                }
                // Deducted only after the balance check passes; the backpack and handbook are
                // refreshed afterwards to show the new item and costs.
                Game_SaveLoad.rwCoin -= cost;
                if (_runeType == eItemType.rune)
                {
                    var runeGen = Game_ItemRune.genNewRune(_runeID, 1);
                    Game_SaveLoad.addItem(runeGen, 1);
                }
                else
                    Game_SaveLoad.addItem(_runeID, 1);

                // Normal coin exchanges advance the handbook-exchange task by the number of items
                // bought.
                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.handbookExchange, 0, -1, 1);
                Game_SaveLoad.save();
                Game_ExFunc.sendGa("ExResource", new string[] { "coinBuy", _runeID, $"{Game_SaveLoad.rwRoleId}_lv{Game_SaveLoad.rwRoleLv}_{Ex_DataNetOp.getServerName()}" });
                Ex.showTip(Ex.local("hint_coinBuySuccess"), Color.green);

                if (Glb<Ui_Backpack>.hasInst)
                    Glb<Ui_Backpack>.Inst.refresh(true);
                if (Glb<Ui_HandBook>.hasInst)
                    Glb<Ui_HandBook>.Inst.refreshCostColor();
                refreshCoins();
            }
        }

        /// <summary>
        /// 通币兑换x10
        /// </summary>
        public void ui_btnBuyItemTen()
        {
            // The ten-purchase handler follows the same steps as the single purchase, with the
            // cost multiplied by ten when it is looked up.
            if (_fromState == "handbook_seasonCoin")
            {
                ObscuredInt cost = 0;
                bool isFind = false;
                var tmp = Vals.Inst.rSeasonLoot;
                for (int q = 0; q < Vals.Inst.rSeasonLoot.Length; q++)
                {
                    var packDropList = Vals.Inst.getEquipLoots(tmp[q]._loot, true);
                    foreach (var item in packDropList)
                    {
                        if (item.loaded.name == _runeID)
                        {
                            isFind = true;
                            // Example: a pack cost of 15 charges 150 for ten.
                            cost = tmp[q]._cost * 10;
                            break;
                        }
                    }
                    if (isFind == true)
                    {
                        break;
                    }
                }
                if (cost > Game_SaveLoad.rwSeasonCoin)
                {
                    Ex.showTip(Ex.local("hint_leakOfSeasonCoins"), Color.yellow);
                    return;
                }
                Game_SaveLoad.rwSeasonCoin -= cost;
                Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.ExpendSeasonCoin, 10);
                if (_runeType == eItemType.rune)
                {
                    // Runes are generated one at a time, each through its own genNewRune call,
                    // while stackable items are added as one count of 10.
                    for (int i = 0; i < 10; i++)
                    {
                        var runeGen = Game_ItemRune.genNewRune(_runeID, 1);
                        Game_SaveLoad.addItem(runeGen, 1);
                    }
                }
                else
                    Game_SaveLoad.addItem(_runeID, 10);

                Game_SaveLoad.save();
                Game_ExFunc.sendGa("ExResource", new string[] { "seasonCoinBuy", _runeID + "_10", $"{Game_SaveLoad.rwRoleId}_lv{Game_SaveLoad.rwRoleLv}_{Ex_DataNetOp.getServerName()}" });
                Ex.showTip(Ex.local("hint_coinBuySuccess"), Color.green);

                if (Glb<Ui_HandBook>.hasInst)
                    Glb<Ui_HandBook>.Inst.refreshCostColor();
                Game_SaveLoad.rwOnActiveSeasonAchv?.Invoke();
                refreshSeasonCoin();
            }
            else
            {
                //先刷新降价的金额
                if (Glb<Ui_HandBook>.hasInst)
                    Glb<Ui_HandBook>.Inst.getBreakType();

                // Example: a single price of 20 gives a charge of 200.
                int cost = (int)Vals_Breakup.Inst.getItemBuyCoin(_runeType, _runeID) * 10;
                if (Game_SaveLoad.rwCoin < cost)
                {
                    Ex.showTip(Ex.local("hint_leakOfCoins"), Color.yellow);
                    return;
                }
                Game_SaveLoad.rwCoin -= cost;
                if (_runeType == eItemType.rune)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        var runeGen = Game_ItemRune.genNewRune(_runeID, 1);
                        Game_SaveLoad.addItem(runeGen, 1);
                    }
                }
                else
                    Game_SaveLoad.addItem(_runeID, 10);

                // The task counter is advanced by 10 to match the ten purchased items.
                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.handbookExchange, 0, -1, 10);
                Game_SaveLoad.save();
                Game_ExFunc.sendGa("ExResource", new string[] { "coinBuy", _runeID + "_10", $"{Game_SaveLoad.rwRoleId}_lv{Game_SaveLoad.rwRoleLv}_{Ex_DataNetOp.getServerName()}" });
                Ex.showTip(Ex.local("hint_coinBuySuccess"), Color.cyan);

                if (Glb<Ui_Backpack>.hasInst)
                    Glb<Ui_Backpack>.Inst.refresh(true);
                if (Glb<Ui_HandBook>.hasInst)
                    Glb<Ui_HandBook>.Inst.refreshCostColor();
                refreshCoins();
            }
        }

        /// <summary>
        /// 锁定物品
        /// </summary>
        public void ui_btnLockItem()
        {
            //仅背包中的物品可以被锁定
            if (Ex.findIndex(Game_SaveLoad.getAllGroupItems(), val => val == _runeStr) < 0)
                return;
            // Also refused while the "lockitem" lock is active, when the prefab has no lock icon,
            // or when the popup came from "book".
            if (Ex.isLocked("lockitem")) return;

            if (_ImgLock == null)
                return;
            if (_fromState == "book")
                return;

            if (_runeType == eItemType.rune)
            {
                // A rune's lock flag is part of its save string, so toggling it produces a new
                // string that must replace the old one everywhere.
                _runeSave._isLocked = !_runeSave._isLocked;
                var runeGen = _runeSave.toRuneString();
                Ex.log($"{_runeStr} => {runeGen}", Color.red);
                // The UI is updated from the old string to the new one; if no equipped rune was
                // replaced, the backpack swaps one copy of the old string for the new one.
                UiEvt.glb_updateItem(_runeStr, runeGen);
                //替换已装备符石
                if ( !UiEvt.updateRuneOnEquip(_runeStr, runeGen) )
                {
                    Game_SaveLoad.addItem(_runeStr, -1);
                    Game_SaveLoad.addItem(runeGen, 1, false);
                }

                // Stores the new string so that a second toggle and the bag check above match the
                // rune as it now exists.
                _runeStr = runeGen;
            }
            else
            {
                // Non-rune items are locked by ID in a save-level list, so the lock applies to the
                // whole stack.
                if (Game_SaveLoad.IsItemLocked(_runeID))
                    Game_SaveLoad.unlockItem(_runeID);
                else
                    Game_SaveLoad.addLockItem(_runeID);
            }
            // The icon is refreshed and the game saved, then any open equip-change, backpack and
            // item-book windows are redrawn.
            refreshLock();
            Game_SaveLoad.save();

            if (Glb<Ui_EquipChange>.hasInst)
                Glb<Ui_EquipChange>.Inst.refresh();
            if (Glb<Ui_Backpack>.hasInst)
                Glb<Ui_Backpack>.Inst.refresh(true);
            if (Glb<Ui_Desc_ItemBook>.hasInst)
                Glb<Ui_Desc_ItemBook>.Inst.refresh();
        }

        /// <summary>
        /// When the prefab has a lock icon, it is hidden for "book" popups and otherwise shows the
        /// lock state, read from the rune string's flag for runes and from the save's lock list for
        /// other items.
        /// </summary>
        void refreshLock()
        {
            if (_ImgLock != null)
            {
                if (_fromState == "book")
                {
                    _ImgLock.gameObject.to(false);
                    return;
                }

                _ImgLock.gameObject.to(true);

                var rLocked = false;
                if (_runeType == eItemType.rune)
                {
                    rLocked = _runeSave._isLocked;
                }
                else
                {
                    rLocked = Game_SaveLoad.IsItemLocked(_runeID);
                }

                _ImgLock.sprite = _lockIcons[rLocked ? 1 : 0];
                _ImgLock.SetNativeSize();
            }
        }
    }
}
