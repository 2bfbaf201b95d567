/*
 * Drives the equipment detail panel. init stores the item string, the equipment prefab and its
 * parsed save data, fills the header (name, icon, quality colors, level, legend effects) and calls
 * refresh. refresh shows either the property page (main, secondary, rebuild, legend, random and
 * suit properties, the bound skill and its rune slots) or the enchant page, depending on _page.
 * Rune, enchant and lock changes all work the same way: they edit a save object, serialize it into
 * a new "name+json" item string, write that string back into the equipped group or the pack, then
 * replace _itemStr and _saveData and refresh. From handbook states the panel also sells copies for
 * coins or season coins and previews other qualities by re-running init with a changed save
 * object. Pointer and drag handlers for rune slots pass drops on to UiEvt and show a floating rune
 * description.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using FMODUnity;
using Rewired;
using Shimmer;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// Implements IDropHandler so that an item dropped on the panel itself, not on a rune slot,
    /// reaches OnDrop(PointerEventData) and is forwarded from there.
    /// </summary>
    public class Ui_Desc_ItemEquip : Ui_Generic_ex, IDropHandler
    {
        /// <summary>
        /// Reads the shared Glb slot, which Start fills and OnDestroy or an independent init
        /// clears. When independent panels exist, it can point to a different panel than this one.
        /// </summary>
        public static Ui_Desc_ItemEquip Inst { get { return Glb<Ui_Desc_ItemEquip>.Inst; } }
        public static bool hasInst { get { return Glb<Ui_Desc_ItemEquip>.hasInst; } }
        /// <summary>
        /// Indexed by (int)_saveData._quality, so it needs one entry for every quality value a save
        /// can hold. It colors the item name, the main-property title and the equip-power text.
        /// </summary>
        [SerializeField]
        private Color[] _colorItemName;
        /// <summary>
        /// Indexed by quality like _colorItemName. It tints the quality frame, and init copies that
        /// color to the icon background.
        /// </summary>
        [SerializeField]
        private Color[] _colorItemFrame;

        /// <summary>
        /// Floating drag visual. OnBeginDrag shows it with the slot's sprite, OnDrag moves it under
        /// the pointer and OnEndDrag hides it.
        /// </summary>
        [SerializeField]
        private RectTransform _dragTrans;
        [SerializeField]
        private Image _dragImg;
        [SerializeField]
        private Image _dragImgShadow;
		[SerializeField]
		private RectTransform _bg;


        [Header("--------")]

		// top
		[SerializeField]
		private Text _itemName;
        /// <summary>
        /// Holds the save's suit name and extra suit name, set in init. showPanelMainProp feeds
        /// both to showSuit, which skips entries that Ex.isNull accepts.
        /// </summary>
        private string[] _spNames;
		[SerializeField]
		private Image _itemIcon;
		[SerializeField]
		private Image _itemShadow;
		[SerializeField]
		private GameObject _bdRecommend;
		[SerializeField]
		private Image _itemQuality;
		[SerializeField]
		private Image _itemIconBg;

		[SerializeField]
		private Text _lv;
		/// <summary>
		/// Counter text for the level-up animation in uiLevelUp. When it is null, init shows the
		/// final level at once.
		/// </summary>
		[SerializeField]
		private Text _lvShake;
		[SerializeField]
		private GameObject _lvMax;
		/// <summary>
		/// Fill is 1 at the item's level cap. Otherwise it takes the value at index 2 of the
		/// upgrade info, and uiLevelUp/expLevelUp animate it.
		/// </summary>
		[SerializeField]
		private Image _expBar;


		// props
        [Header("----prop----")]

        [SerializeField]
        private RectTransform _nullPropDesc;
        /// <summary>
        /// Scrollable page for properties and skill. Update compares its content with the parent
        /// viewport to show the scroll hints.
        /// </summary>
        [SerializeField]
        private RectTransform _panelMainProp;
        [SerializeField]
        private RectTransform _panelMainPropContent;
        [SerializeField]
        private RectTransform _mainProp;
        /// <summary>
        /// Secondary property rows. Row i shows descArr[i + 1], because entry 0 is the main
        /// property. After filling, the first inactive row may be reused for the item-type line.
        /// </summary>
        [SerializeField]
        private GameObject[] _otherProps;
        /// <summary>
        /// Rows for rebuild records, filled in order from rRebuildProps. There must be at least as
        /// many rows as records.
        /// </summary>
        [SerializeField]
        private RectTransform[] _rebuildProps;
        /// <summary>
        /// Random-property rows, filled in order. Entry 0 also supplies the x position for stacked
        /// rows, and its parent is the container resized at the end of showPanelMainProp.
        /// </summary>
        [SerializeField]
        private RectTransform[] _randProps;
        /// <summary>
        /// Suit-bonus rows shared by both suit names. Rows left after showSuit are hidden.
        /// </summary>
        [SerializeField]
        private RectTransform[] _propSuits;

        /// <summary>
        /// Indexed by the random property's level value lv, read from the save's property array;
        /// _randPropIcColor uses the same index.
        /// </summary>
        [SerializeField]
        private Color[] _randPropMsgColor;
        [SerializeField]
        private Color[] _randPropIcColor;
        /// <summary>
        /// Entry 0 colors suit bonuses whose piece count is reached, entry 1 those not yet reached.
        /// </summary>
        [SerializeField]
        private Color[] _suitMsgColor;

        [SerializeField]
        private GameObject _randPropLegend;
        [SerializeField]
        private Text _randPropLegendMsg;
        [SerializeField]
        private Image _randPropLegendBg;

        /// <summary>
        /// Scroll hints that Update turns on and off. BtnTopBtn and BtnBottomBtn jump to either
        /// end.
        /// </summary>
        [SerializeField]
        private GameObject _topBtn;
        [SerializeField]
        private GameObject _bottomBtn;


        // skill
        [Header("---skill----")]


        [SerializeField]
        private GameObject[] _skillProps;
        [SerializeField]
        private RectTransform _runeFrame;
        [SerializeField]
        private HyperlinkText _skillDesc;
        /// <summary>
        /// Tags for the rune types the skill allows. They are indexed in parallel with
        /// _runeTagTypes, and each has a "tagHint" child that showRuneTagHint toggles.
        /// </summary>
        [SerializeField]
        private Text[] _runeTags;
        /// <summary>
        /// One slot per entry of the save's rune array. Start writes each slot's position into
        /// _index, and the add, remove and place methods index this array with slotIndex.
        /// </summary>
        [SerializeField]
        private Ui_Desc_ItemEquip_RuneSlot[] _runeSlots;



        // enchant
        [Header("---enchant---")]



        [SerializeField]
        private RectTransform _panelEnchant;
        /// <summary>
        /// Material slots for enchanting, filled in order from the equipment's rEnchantCost pairs.
        /// </summary>
        [SerializeField]
        private Ui_Desc_ItemEquip_EnchantSlot[] _matSlot;
        [SerializeField]
        private Image _encantLabelFrame;
        [SerializeField]
        private Text _enchantLabel;
        [SerializeField]
        private HyperlinkText _enchantDesc;
        [SerializeField]
        private GameObject _btnEnchant;
        [SerializeField]
        private GameObject _btnEnchantDisable;
        [SerializeField]
        private GameObject _tabEnchantLocked;

        [SerializeField]
        private GameObject _hintEnchant;
        [SerializeField]
        private GameObject _notEnchantText;
        [SerializeField]
        private GameObject _hintEnchanted;

        /// <summary>
        /// One button per enchant option. Child 0 is the unselected look and child 1 the selected
        /// look; showPanelEnchant and ui_btnChangEnchant swap them.
        /// </summary>
        [SerializeField]
        private Transform[] _enchantTypeBtns;

		/// <summary>
		/// Tab buttons and their selected look, indexed in parallel by page number. Page 0 is
		/// properties and page 1 is enchanting.
		/// </summary>
		[SerializeField]
        private GameObject[] _btnTabs;
        [SerializeField]
        private GameObject[] _btnTabsSel;

		[SerializeField]
		private GameObject _btnBdRecommend;
		[SerializeField]
		private CustomUiState _bdRecommendState;

		/// <summary>
		/// When false, Start does not register this panel as the shared Glb instance.
		/// </summary>
		[SerializeField]
		private bool _isCommonRef = true;

		#region Dynamic Describe Rune
		/// <summary>
		/// Floating rune description shown while a rune slot is pressed, filled by OnPointerDown
		/// and hidden by OnPointerUp.
		/// </summary>
		[Header("--------")]

		[SerializeField]
		private RectTransform _runeDescRoot;
		[SerializeField]
		private Image _runeIcon;
		[SerializeField]
		private Text _runeName;
		[SerializeField]
		private Text _runeLv;
		[SerializeField]
		private Image _runeExp;
		[SerializeField]
		private Text _runeTypes;
		[SerializeField]
		private Text _runeDesc;
        #endregion

		/// <summary>
		/// init calls SetPair(posId) to pick a layout position. CloseSelectQualityView re-runs init
		/// with posId 1.
		/// </summary>
		[SerializeField]
		private ui_popPosStatePairs _pairs;

        private int _origOrder = 200;

        private string _itemStr;
        /// <summary>
        /// -1 before the first init, which turns -1 into 0. refresh treats 1 as the enchant page
        /// and any other value as the property page. autoPlaceRune and the rune position getters
        /// require 0.
        /// </summary>
        private int _page = -1;
        private Vector3[] _tabOriPos;
        private Vector3[] _tabOriAngles;
        /// <summary>
        /// Rune types allowed by the shown skill, split on spaces in showPanelSkillRune. Index i
        /// matches _runeTags[i].
        /// </summary>
        private string[] _runeTagTypes;
        private Game_ItemEquip _equip;
        private Game_ItemEquip_Save _saveData;
        /// <summary>
        /// Caller context string. The code compares it with "equip", "forge", "handbook" and
        /// "handbook_seasonCoin" to choose texts, backpack filtering and the buy section.
        /// </summary>
        private string _fromState;
        private bool _isIndependence;
        /// <summary>
        /// When set, suit piece counts come from this role. Otherwise they come from the level's
        /// player.
        /// </summary>
        private Game_Role _fromRole;
        /// <summary>
        /// Total time spread over the level steps in uiLevelUp, before the per-step cap of 0.6
        /// seconds.
        /// </summary>
        private float _lvUpDuration = 2.2f;

        /// <summary>
        /// Current item string. Each rune, enchant or lock edit replaces it with a new one, so a
        /// caller holding an older copy no longer matches the saved item.
        /// </summary>
        public string rItemStr
        {
            get { return _itemStr; }
        }

        /// <summary>
        /// Returns the same string as rItemStr.
        /// </summary>
        public string rForgeItem
        {
            get { return _itemStr; }
        }

        /// <summary>
        /// Sizes the tab position arrays to the tab count and hides the rune description. If this
        /// object has a Canvas, _origOrder takes its sorting order.
        /// </summary>
        protected override void onInit()
        {
            _tabOriPos = new Vector3[_btnTabs.Length];
            _tabOriAngles = new Vector3[_btnTabs.Length];

			_runeDescRoot.gameObject.SetActive(false);

            if (this.GetComponent<Canvas>() != null)
            {
                _origOrder = this.GetComponent<Canvas>().sortingOrder;
            }
        }

        /// <summary>
        /// Any panel already registered in Glb is destroyed first, even when this panel will not
        /// register itself. A new shared panel therefore replaces the old one.
        /// </summary>
        private void Start()
        {
            if (Glb<Ui_Desc_ItemEquip>.hasInst)
            {
                Ex_GameObject.safeDestory((Glb<Ui_Desc_ItemEquip>.Inst).gameObject);
            }
            if (!this._isIndependence && _isCommonRef)
            {
                Glb<Ui_Desc_ItemEquip>.Inst = this;
            }
            // Gives every slot its array position and hides both place hints until a drag calls
            // showPlaceHint.
            for (int i = 0; i < _runeSlots.Length; ++i)
            {
                _runeSlots[i]._index = i;
                _runeSlots[i]._placeHint.gameObject.SetActive(false);
                _runeSlots[i]._placeHintNone.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            // The global reference is cleared on destroy when it points to this panel.
            if (Glb<Ui_Desc_ItemEquip>.hasInst && Glb<Ui_Desc_ItemEquip>.Inst == this)
            {
                Glb<Ui_Desc_ItemEquip>.Inst = null;
            }
        }
        /// <summary>
        /// When the backpack shows the rune group, clears the four filter delegates that
        /// setPackFilter installed and refreshes it. Then it hides the panel without destroying the
        /// GameObject.
        /// </summary>
        public override void ui_destroy()
        {
            if (Glb<Ui_Backpack>.hasInst && Glb<Ui_Backpack>.Inst.rCurGroup == ItemGroup.Rune)
            {
                Glb<Ui_Backpack>.Inst._filterFunc = null;
                Glb<Ui_Backpack>.Inst._isInSmeltFunc = null;
                Glb<Ui_Backpack>.Inst._listFilterFunc = null;
                Glb<Ui_Backpack>.Inst._sortFilterFunc = null;
                Glb<Ui_Backpack>.Inst.refresh();
            }
            this.ui_hide();
        }

        /// <summary>
        /// Closes an open goods description, runs the close callback and deactivates the panel.
        /// Outside lock mode it then asks setPackFilter to restore the backpack's normal page.
        /// </summary>
        public void ui_hide()
        {
            if (Glb<Ui_Desc_ItemGood>.hasInst)
            {
                Glb<Ui_Desc_ItemGood>.Inst.ui_destroy();
            }
            _onClose?.Invoke();
            this.gameObject.SetActive(false);
            if (!_isLockMode)
                this.setPackFilter(false, "");
        }

        /// <summary>
        /// Rebuilds the visible page, then the tab and lock visuals. It also closes the rune item
        /// description, which may show data from before an edit.
        /// </summary>
        public void refresh()
        {
            if (_page != 1)
            {
                this.showPanelMainProp();
            }
            else
            {
                this.showPanelEnchant();
            }
            this.refreshTabs();
            this.refreshLock();

            if(Glb<Ui_Desc_ItemRune>.hasInst)
            {
                Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();
            }
        }

        /// <summary>
        /// Sets the backpack filter on (b true) or restores the normal page (b false). It does
        /// nothing without a backpack, or while the forge or legend-property forge panel is
        /// visible.
        /// </summary>
        private void setPackFilter(bool b, string filterType)
        {
            if (!Glb<Ui_Backpack>.hasInst)
            {
                return;
            }
            if (Glb<Ui_Forge>.hasInst && Glb<Ui_Forge>.Inst.gameObject.activeSelf)
            {
                return;
            }
            if (Glb<Ui_LegendPropForge>.hasInst && Glb<Ui_LegendPropForge>.Inst.gameObject.activeSelf)
            {
                return;
            }
            // 如果是仓库不进入过滤
            Ui_Backpack ub = Glb<Ui_Backpack>.Inst;
            // An open warehouse forces the restore branch, so rune filtering is not applied there.
            b = b & !Glb<Ui_WareHouse>.hasInst;
            if (b)
            {
                // Only the "rune" filter type is handled. Any other string with b true leaves the
                // backpack unchanged.
                if (filterType == "rune")
                {
                    // Shows every item type (int.MaxValue as the type mask) in the rune group,
                    // marks applicable runes with CheckApplicableRune and moves them to the front
                    // with SortRuneBackpack.
                    ub.showPage(int.MaxValue, false, false, CheckApplicableRune, null, null, SortRuneBackpack, true, ItemGroup.Rune);
                }
            }
            else
            {
                // When the forge screen is the stay UI, the type mask follows rwForgeStatue: the
                // equip bit for "equip", the rune bit for "rune", otherwise both bits ORed. The
                // forge's smelt callbacks are reattached.
                if (Game_ExFunc.rwStayUi == "forge")
                {
                    int bit; 
                    if (Game_ExFunc.rwForgeStatue == "equip"){ 
                        bit = Ex.toBit(eItemType.equip); 
                    }
                    else if (Game_ExFunc.rwForgeStatue == "rune"){ 
                        bit = Ex.toBit(eItemType.rune);
                    }
                    else{
                        bit = Ex.toBit(eItemType.equip) | Ex.toBit(eItemType.rune);
                    }
                    Ui_Forge uf = Glb<Ui_Forge>.Inst;
                    ub.showPage(bit, true, false, uf.canBeSmeltMat, uf.isInSmelt, uf.SeasonRaceCheckBack, null);
                }
                else
                {
                    // Outside the forge, the backpack goes back to an unfiltered page.
                    ub.showPage(int.MaxValue, false, true, null, null, null, null);
                }
            }
        }

        /// <summary>
        /// Asks Game_ItemRune whether the candidate rune fits the equipment in _itemStr. It is used
        /// both as the backpack filter and as the sort test.
        /// </summary>
        public bool CheckApplicableRune(string itemStr)
        {
            return Game_ItemRune.CheckApplicableRune(_itemStr, itemStr, true);
        }

        /// <summary>
        /// Stable partition: applicable runes go in front, in their original order, and the rest
        /// follow in theirs. Example: a(no) b(yes) c(no) d(yes) gives [a], [b,a], [b,a,c], then d
        /// is inserted at index 1: [b,d,a,c].
        /// </summary>
        public string[] SortRuneBackpack(string[] items)
        {
            List<string> pack = new List<string>();
            int index = 0;
            foreach (string itemStr in items)
            {
                if (this.CheckApplicableRune(itemStr))
                {
                    pack.Insert(index, itemStr);
                    index++;
                }
                else
                {
                    pack.Add(itemStr);
                }
            }

            return pack.ToArray();
        }

        // 判断这件道具是不是"符文"
        private bool isItemRune(string itemStr)
        {
            Game_Item gi = Game_Item.getPfb(Ex.toItemData(itemStr)[0]);
            if (gi.rType != eItemType.rune)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the property page from top to bottom, then calls showPanelSkillRune. Rows are
        /// placed by hand with a running y position (placeCellPos) and a running height
        /// (totalContentHeight), so the order of the blocks decides the layout.
        /// </summary>
        private void showPanelMainProp()
        {
            _panelMainProp.gameObject.SetActive(true);
            _panelEnchant.gameObject.SetActive(false);
            // Scrolls back to the top on every rebuild.
            _panelMainPropContent.anchoredPosition = Vector2.zero;

            // 第一个永远是主属性
            eRolePropType[] descArr = _saveData.getPropDesc(_equip);
            eRolePropType type = descArr[0];
            // Finds the modifier of the first (main) property type among the role modifiers that
            // the save produces for this equipment.
            Game_Role_PropMod mod = Ex.findPropMod(_saveData.getRoleDataMod(_equip), type);

            Text titleText = Ex.uiText(_mainProp, "name");
            // The value text is the "val" child of the title text, and the optional equip-power
            // text is the "power" child of the value text.
            Text valueText = Ex.uiText(Ex.uiText(_mainProp, "name"), "val");
            Text ep = Ex.uiText(valueText, "power");
            titleText.color = _colorItemName[(int)_saveData._quality];
            if (ep != null)
                ep.color = _colorItemName[(int)_saveData._quality];

            // The property name entry is split on '$'. Part 0 is the label and part 1 is a format
            // string for the value. Any split other than two parts puts "error" in both texts.
            string[] nameSplit = Ex.local(Vals_PropDesc.Inst.getPropTypeName(type.ToString())).Split('$');
            if (nameSplit.Length != 2)
            {
                Ex.textSetLocal(titleText, "error", LangPack.rFontS);
                Ex.textSetLocal(valueText, "error", LangPack.rFontS);
                nameSplit = new string[] { "error", "error" };
            }
            Ex.textSetLocal(titleText, nameSplit[0], LangPack.rFontS);
            float epVal = 0;
            if (ep != null)
            {
                epVal = _saveData._rEquipPower;
                // Equip power below 0.005 hides the power text, and epVal then keeps that small
                // value.
                if (epVal < 0.005f)
                {
                    ep.gameObject.SetActive(false);
                }
                else
                {
                    ep.gameObject.SetActive(true);
                    epVal = Math.Max(epVal, 0);

					var stringBuilder = new StringBuilder();
					stringBuilder.Append("(");
                    // A power within 0.005 of the maximum is wrapped in a color tag and followed
                    // by the text for "ui_desc_max". {0:P0} prints a whole percent, for example
                    // 0.347 becomes "(+35%)".
                    if (epVal >= _saveData.rMaxEquipPower - 0.005f)
                    {
                        stringBuilder.Append("<color=#F62201ff>").Append("+{0:P0}").Append("</color>").Append(Ex.local("ui_desc_max"));
                    }
                    else
                    {
                        stringBuilder.Append("+{0:P0}");
                    }

                    stringBuilder.Append(")");
                    Ex.textSetLocal(ep, string.Format(stringBuilder.ToString(), epVal), LangPack.rFontS);
                }
            }

            // The shown value is the modifier value times Vals.funcFactor of level, quality and
            // epVal. epVal stays 0 when the layout has no power text.
            float propValTemp = mod._prop._val * Vals.funcFactor(_saveData._lv, (int)_saveData._quality, epVal);
            string msg = string.Format(nameSplit[1], propValTemp);
            Ex.textSetLocal(valueText, msg, LangPack.rFontL);

            // Secondary rows take descArr entries 1 onward. Rows beyond the array are hidden and
            // skipped.
            for (int i = 0; i < _otherProps.Length; ++i)
            {
                GameObject prop = _otherProps[i];
                int index = i + 1;
                if (index >= descArr.Length)
                {
                    prop.SetActive(false);
                    continue;
                }
                prop.SetActive(true);

                type = descArr[index];
                mod = Ex.findPropMod(_saveData.getRoleDataMod(_equip), type);
                nameSplit = Ex.local(Vals_PropDesc.Inst.getPropTypeName(type.ToString())).Split('$');
                // Only hp, shield and the four attack/defense types are scaled, and they use the
                // raw _rEquipPower rather than epVal. Other types show the modifier value as
                // stored.
                switch (mod._prop._type)
                {
                    case eRolePropType.hp:
                    case eRolePropType.shield:
                    case eRolePropType.atkP:
                    case eRolePropType.defP:
                    case eRolePropType.atkM:
                    case eRolePropType.defM:
                        propValTemp = mod._prop._val * Vals.funcFactor(_saveData._lv, (int)_saveData._quality, _saveData._rEquipPower);
                        break;
                    default:
                        propValTemp = mod._prop._val;
                        break;
                }
                msg = string.Format(nameSplit[1], propValTemp);
                Ex.textSetLocal(Ex.uiText(prop, "name"), nameSplit[0], LangPack.rFontS);
                Ex.textSetLocal(Ex.uiText(prop, "val"), msg, LangPack.rFontS);
            }

            {
                // Sizes the two-column grid to ceil(entries / 2) rows. For 5 entries that is 5/2 +
                // 5%2 = 3 rows times the cell height. The main property counts as an entry here.
                RectTransform propRect = _otherProps[0].transform.parent as RectTransform;
                GridLayoutGroup gridLayoutGroup = propRect.GetComponent<GridLayoutGroup>();
                Vector2 size = propRect.sizeDelta;
                size.y = (descArr.Length / 2 + descArr.Length % 2) * gridLayoutGroup.cellSize.y;
                propRect.sizeDelta = size;
            }
            {
                // If a secondary row is still inactive and the save has a sub type, that row shows
                // the item-type label for the sub type's first space-separated word.
                GameObject go = Ex.find<GameObject>(_otherProps, (GameObject val) => { return !val.activeSelf; });
                string subType = _saveData.getSubType(_equip);
                if (Ex.isNotNull(subType) && go != null)
                {
                    go.SetActive(true);
                    string label = Vals.Inst.getItemLabel(subType.Split(' ')[0]);
                    Ex.textSetLocal(Ex.uiText(go, "name"), "ui_desc_itemType", LangPack.rFontS);
                    Ex.textSetLocal(Ex.uiText(go, "val"), label, LangPack.rFontS);
                }
            }

            // 属性改造
            float space = 3;
            // Layout start for the stacked rows: the content begins 50 high, the first row sits at
            // y -30 with the x of _randProps[0], and rows are 3 apart until showSuit changes the
            // gap.
            float totalContentHeight = 50;
            Vector3 placeCellPos = _randProps[0].anchoredPosition3D;
            placeCellPos.y = -30;
            foreach (var cfg in _rebuildProps)
            {
                cfg.gameObject.SetActive(false);
            }
            // Rebuild rows appear only when rCanRebuild is false. In the same case init appends
            // the "ui_hasRebuilt" text to the item name.
            if (!_saveData.rCanRebuild)
            {
                for (int i = 0; i < _saveData.rRebuildProps.Length; ++i)
                {
                    RectTransform rt = _rebuildProps[i];
                    rt.gameObject.SetActive(true);
                    rt.anchoredPosition3D = placeCellPos;

                    string rebuildPropStr = _saveData.rRebuildProps[i];
                    rebuildId rId = Vals_Rebuild.Inst.GetRebuidId(rebuildPropStr);
                    // The template's braces are wrapped in a color tag so the inserted value is
                    // highlighted, for example "+{0}%" becomes "+<color=…>{0}</color>%".
                    msg = Ex.local("rb_desc_" + rebuildPropStr);

                    string tip = "";
					// Three rebuild kinds insert a name instead of a number: the extra suit name,
					// the label of the changed main type, and the extra random-property pool.
					if (rebuildPropStr == rebuildId.ex_suit.ToString())
					{
                        tip = string.Format(msg.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), Ex.local(_saveData._exSuitName));
					}
					else if (rebuildPropStr == rebuildId.dataMainChange_wp.ToString())
					{
                        tip = string.Format(msg.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), Ex.local(Vals_PropDesc.Inst.getPropTypeName(_saveData._changeMainType)).Split('$')[0]);
					}
					else if (rebuildPropStr == rebuildId.ex_randPropPool.ToString())
					{
						tip = string.Format(msg.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), Ex.local(_saveData._exRandPropPool));
					}
					else
                    {
                        // Other kinds format the saved roll and the roll at ratio 1. If the two
                        // texts match at display precision, "(max)" is added inside the color tag.
                        float propVal = Vals_Rebuild.Inst.GetPropValForDesc(rebuildPropStr, _saveData.rRebuildVals[i]);
                        tip = string.Format(msg.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), propVal);
                        float maxPropVale = Vals_Rebuild.Inst.GetPropValForDesc(rebuildPropStr, 1);
                        string tipMax = string.Format(msg.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), maxPropVale);
                        if(tipMax == tip)
                        {
                            tip = string.Format(msg.Replace("{", "<color=#ee4604>{").Replace("}", "}(max)</color>"), propVal);
						}
					}
                    Ex.textSet(Ex.uiText(rt, "msg"), Ex.local("ui_rebuild_title") + ":" + tip, LangPack.rFontS);
                    // Row height is the text's preferred height plus 10. The next row moves down
                    // by that height plus the gap, and the row's "bg" image is stretched to the
                    // same height.
                    float nowHeight = Ex.uiText(_rebuildProps[i], "msg").preferredHeight + 10;
                    placeCellPos.y -= nowHeight + space;
                    totalContentHeight += nowHeight + space;

                    RectTransform propRt = Ex.uiImage(rt, "bg").rectTransform;
                    Ex.uiImage(rt, "bg").rectTransform.sizeDelta = new Vector2(propRt.sizeDelta.x, nowHeight);
                }
            }
            

            // The legend property block is shown only when the save names a legend property. Its
            // text depends on whether the config's mod type names a skill prefab.
            if (Ex.isNotNull(_saveData.rRandPropLegend))
            {
                _randPropLegend.SetActive(true);
                var propCfg = Vals_LegendProp.Inst.GetLegendPropCfg(_saveData.rRandPropLegend);
                float byMin/*最小值*/, byMax/*最大值*/;
                bool byIsEx;
                // GetPropInfo fills the lowest and highest roll and whether the property is the
                // extra kind.
                Vals_LegendProp.Inst.GetPropInfo(_saveData, out byMin, out byMax, out byIsEx);

                if (Game_RoleSkill.getPfb(propCfg._modType))
                {
                    // Skill-type descriptions have the form "template(base bunch)(base bunch)…".
                    // Closing brackets are removed and the text is split on '(', so text[0] is the
                    // template and each later piece gives one value.
                    var text = Ex.local(propCfg._desc).Replace(")", "").Split('(');
                    string descMin = text[0];
                    float[] propOrig = new float[text.Length - 1];
                    float[] propMax = new float[text.Length - 1];
                    for (int j = 1; j < text.Length; ++j)
                    {
                        string[] split = text[j].Split(' ');
                        float baseVal = Ex.getVal(split, 0, 0f);
                        float bunch = Ex.getVal(split, 1, 0f);
                        // Each value is base + bunch × roll. With pieces "10 2" and byMin 3, the
                        // shown value is 10 + 2 × 3 = 16.
                        propOrig[j - 1] = baseVal + bunch * byMin;
                        propMax[j - 1] = baseVal + bunch * byMax;
                    }

                    string min = CommonCode.Ex.formatWithArray(Ex.local(descMin).Replace("{", "<color=#ffea03ff>{").Replace("}", "}</color>"), propOrig);
                    string max = CommonCode.Ex.formatWithArray(Ex.local(descMin).Replace("{", "<color=#ffea03ff>{").Replace("}", "}</color>"), propMax);

                    // If the lowest and highest texts match, the roll is at its top and "(max)" is
                    // added inside the color tag.
                    if (min == max)
                    {
                        min = CommonCode.Ex.formatWithArray(Ex.local(descMin).Replace("{", "<color=#ffea03ff>{").Replace("}", "}(max)</color>"), propOrig);
                    }
                    descMin = min;

                    // Chooses one of four title keys: extra or normal, each with an optional
                    // "_intensify" suffix when the legend property is intensified.
                    string titleKey = (byIsEx ? "ui_randPropLegendEx_title" : "ui_randPropLegend_title");
                    if (_saveData.rRandPropLegendIsIntensify)
                    {
                        titleKey += "_intensify";
                    }
                    descMin = Ex.local(titleKey) + ":" + descMin;

                    Ex.textSet(_randPropLegendMsg, descMin, LangPack.rFontS);
                    _randPropLegendMsg.MyBestFit();
                }
                else
                {
                    // Non-skill descriptions format the lowest and highest roll directly, with the
                    // same "(max)" check.
                    string tip = string.Format(Ex.local(propCfg._desc).Replace("{", "<color=#ffea03ff>{").Replace("}", "}</color>"), byMin);
                    string maxTip = string.Format(Ex.local(propCfg._desc).Replace("{", "<color=#ffea03ff>{").Replace("}", "}</color>"), byMax);
                    if (tip == maxTip)
                    {
                        tip = string.Format(Ex.local(propCfg._desc).Replace("{", "<color=#ffea03ff>{").Replace("}", "}(max)</color>"), byMin);
                    }
                    string titleKey = (byIsEx ? "ui_randPropLegendEx_title" : "ui_randPropLegend_title");
                    if (_saveData.rRandPropLegendIsIntensify)
                    {
                        titleKey += "_intensify";
                    }
                    tip = Ex.local(titleKey) + ":" + tip;
                    Ex.textSet(_randPropLegendMsg, tip, LangPack.rFontS);
                    _randPropLegendMsg.MyBestFit();
                }
				// Background color is indexed by the config's allowed quality.
				_randPropLegendBg.color = Vals_LegendProp.Inst._descBgColor[(int)propCfg._allowQuality];
			}
            else
            {
                _randPropLegend.SetActive(false);
            }

            foreach (var randProp in _randProps)
            {
                randProp.gameObject.SetActive(false);
            }
            // Rows are filled from the copied list. A property whose config is missing is removed
            // from the save, and its row is reused by the next property because propCount does not
            // advance.
            if (_saveData.hasRandProps())
            {
                // A copy, since a property missing from the config is removed from the save below.
                var props = new List<object[]>(_saveData.getRandProps());

                int propCount = 0;
                foreach (var prop in props)
                {
                    RectTransform rt = _randProps[propCount];
                    rt.gameObject.SetActive(true);
                    rt.anchoredPosition3D = placeCellPos;
                    // Array layout as read here: index 0 is the config key, index 1 is checked as
                    // a skill prefab name, and the level used for colors is second to last.
                    string propStr = Ex.getVal<string>(prop, 1, "");

                    int lv = Ex.getVal(prop, prop.Length - 2, 0);
                    if (Game_RoleSkill.getPfb(propStr) == null)
                    {
                        string propKey = Ex.getVal<string>(prop, 0, "");
                        Data_ItemRandProp data = Vals.Inst.getItemRandProp(propKey);
                        // For plain properties the roll ratio is at index 5 and the value argument
                        // at index 4. A ratio above 1 is reported through sendGaCheat with the
                        // role id.
                        float ratio = Ex.getVal(prop, 5, 0f);
                        if (ratio > 1)
                        {
                            Game_ExFunc.sendGaCheat(Game_SaveLoad.rwRoleId + "_" + ratio, "randProps");
                        }
                        if (data == null)
                        {
                            _saveData.removeRandProp(propKey, false);
                            rt.gameObject.SetActive(false);
                            continue;
                        }
                        // Formats the rolled value and the value at ratio 1. Equal texts get
                        // "(max)", as in the other blocks.
                        propValTemp = data.getRateVal(ratio, Ex.getVal(prop, 4, 0));
                        float propValMax = data.getRateVal(1, Ex.getVal(prop, 4, 0));
                        Data_ItemRandProp itemRand = Vals.Inst.getItemRandProp(propKey);
                        float maxPropVale = itemRand._valRange[lv]._max;
                        string tip = string.Format(Ex.local(itemRand._desc).Replace("{", "<color=#b64610ff>{").Replace("}", "}</color>"), propValTemp);
                        string tipMax = string.Format(Ex.local(itemRand._desc).Replace("{", "<color=#b64610ff>{").Replace("}", "}</color>"), propValMax);
                        if (tipMax == tip)
                        {
                            tip = string.Format(Ex.local(itemRand._desc).Replace("{", "<color=#b64610ff>{").Replace("}", "}(max)</color>"), propValTemp);
                        }
                        msg = tip;
                        Ex.textSet(Ex.uiText(rt, "msg"), msg, LangPack.rFontS);
                        Ex.uiText(rt, "msg").color = _randPropMsgColor[lv];
                        Ex.uiImage(rt, "ic").color = _randPropIcColor[lv];
                        // Level 2 swaps the normal icon for the golden one. Other levels show the
                        // normal icon tinted by level.
                        if (lv == 2)
                        {
                            Ex.uiImage(rt, "ic").gameObject.SetActive(false);
                            Ex.uiImage(rt, "icGolden").gameObject.SetActive(true);
                        }
                        else
                        {
                            Ex.uiImage(rt, "ic").gameObject.SetActive(true);
                            Ex.uiImage(rt, "icGolden").gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        // Skill-linked properties read the ratio from index 4 and turn it into
                        // integer rolls with getRateValI. They then apply the base + bunch pieces
                        // of the description, as the legend block does.
                        string key = Ex.getVal<string>(prop, 0, "");
                        float ratio = Ex.getVal<float>(prop, 4, 0f);
                        Data_ItemRandProp data = Vals.Inst.getItemRandProp(key);
                        int min = data.getRateValI(ratio, lv);
                        int max = data.getRateValI(1, lv);
                        float maxPropVale = data._valRange[lv]._max;
                        string[] text = Ex.local(data._desc).Replace(")", "").Split('(');
                        string descMin = text[0];
                        float[] propOrig = new float[text.Length - 1];
                        float[] propMax = new float[text.Length - 1];
                        for (int j = 1; j < text.Length; ++j)
                        {
                            string[] split = text[j].Split(' ');
                            float baseVal = Ex.getVal(split, 0, 0f);
                            float bunch = Ex.getVal(split, 1, 0f);
                            propOrig[j - 1] = baseVal + bunch * min;
                            propMax[j - 1] = baseVal + bunch * max;
                        }

                        string minText = CommonCode.Ex.formatWithArray(Ex.local(descMin).Replace("{", "<color=#b64610ff>{").Replace("}", "}</color>"), propOrig);
                        string maxText = CommonCode.Ex.formatWithArray(Ex.local(descMin).Replace("{", "<color=#b64610ff>{").Replace("}", "}</color>"), propMax);

                        if (minText == maxText)
                        {
                            minText = CommonCode.Ex.formatWithArray(Ex.local(descMin).Replace("{", "<color=#b64610ff>{").Replace("}", "}(max)</color>"), propOrig);
                        }
                        descMin = minText;
                        Ex.textSet(Ex.uiText(rt, "msg"), descMin, LangPack.rFontS);
                        Ex.uiText(rt, "msg").color = _randPropMsgColor[lv];
                        Ex.uiImage(rt, "ic").color = _randPropIcColor[lv];
                        if (lv == 2)
                        {
                            Ex.uiImage(rt, "ic").gameObject.SetActive(false);
                            Ex.uiImage(rt, "icGolden").gameObject.SetActive(true);
                        }
                        else
                        {
                            Ex.uiImage(rt, "ic").gameObject.SetActive(true);
                            Ex.uiImage(rt, "icGolden").gameObject.SetActive(false);
                        }
                    }
                    // Random rows add their preferred height and the gap, without the 10 padding
                    // that rebuild rows get.
                    float nowHeight = Ex.uiText(_randProps[propCount], "msg").preferredHeight;
                    placeCellPos.y -= nowHeight + space;
                    totalContentHeight += nowHeight + space;
                    propCount++;
                }
            }
            // When nothing is rolled yet and the item can still be rebuilt, a hint is placed
            // below. Its text depends on whether the panel came from the equip or forge state.
            if (!_saveData.hasRandProps() && _saveData.rCanRebuild)
            {
                if (_nullPropDesc != null)
                {
                    _nullPropDesc.gameObject.SetActive(true);
                    Text text = _nullPropDesc.GetChild(0).GetComponent<Text>();
                    if ("equip" == _fromState || "forge" == _fromState)
                    {
                        Ex.textSetLocal(text, "ui_desc_itemEquip_nullPropDesc1", null);
                    }
                    else
                    {
                        Ex.textSetLocal(text, "ui_desc_itemEquip_nullPropDesc2", null);
                    }
                    text.MyBestFit();

                    _nullPropDesc.anchoredPosition3D = placeCellPos;
                    totalContentHeight += text.preferredHeight;
                }
            }
            else
            {
                if (_nullPropDesc != null)
                {
                    _nullPropDesc.gameObject.SetActive(false);
                }
            }

            // suitPropId is shared by both suit names, so their bonuses fill _propSuits one after
            // another. Bonuses beyond the row count are counted but not shown.
            int suitPropId = 0;
            Action<string> showSuit = (string suitName) =>
            {
                if (Ex.isNull(suitName))
                {
                    return;
                }
                int cnt = 0;
                if (_fromRole != null)
                {
                    cnt = _fromRole.getSuitCount(suitName);
                }
                else
                {
                    cnt = Game_Level.rwInst.rPlayer.getSuitCount(suitName);
                }
                // Reassigns the captured space to 20. Every later gap and the final height
                // subtraction then use 20 once a suit has been shown.
                space = 20;
                placeCellPos.y -= space;
                totalContentHeight += space;
                Data_SpSuitProp[] props = Vals.Inst._suitCfgs.getSuitProps(suitName);
                for (int i = 0; i < props.Length; ++i)
                {
                    if (suitPropId < _propSuits.Length)
                    {
                        RectTransform rt = _propSuits[suitPropId];
                        rt.gameObject.SetActive(true);
                        rt.anchoredPosition3D = placeCellPos;
                        Text msgText = Ex.uiText(rt, "msg");
                        Ex.textSet(msgText, Vals.Inst._suitCfgs.getSuitDesc(props[i], cnt), LangPack.rFontL);
                        Sprite icon = Vals.Inst._suitCfgs.getSuitIcon(suitName);
                        OutlineWx ouline = msgText.GetComponent<OutlineWx>();
                        // Bonuses whose piece count is reached get color 0, an outline and the
                        // icSp_0 icon. Others get color 1, no outline and icSp_1. The suit icon
                        // replaces the sprite when the config has one.
                        if (cnt >= props[i]._needs)
                        {
                            msgText.color = _suitMsgColor[0];
                            ouline.enabled = true;
                            Ex.uiImage(rt, "icSp_0").gameObject.SetActive(true);
                            Ex.uiImage(rt, "icSp_1").gameObject.SetActive(false);
                            if (icon != null)
                            {
                                Ex.uiImage(rt, "icSp_0").sprite = icon;
                                Ex.uiImage(rt, "icSp_0").SetNativeSize();
                            }
                        }
                        else
                        {
                            msgText.color = _suitMsgColor[1];
                            ouline.enabled = false;
                            Ex.uiImage(rt, "icSp_0").gameObject.SetActive(false);
                            Ex.uiImage(rt, "icSp_1").gameObject.SetActive(true);
                            if (icon != null)
                            {
                                Ex.uiImage(rt, "icSp_1").sprite = icon;
                                Ex.uiImage(rt, "icSp_1").SetNativeSize();
                            }
                        }

                        // The text is fitted before its preferred height is read, so the measured
                        // height matches what is displayed.
                        msgText.GetComponent<Text_Fitter>().fitText();
                        float nowHeight = msgText.preferredHeight;
                        placeCellPos.y -= nowHeight + space;
                        totalContentHeight += nowHeight + space;
                    }
                    suitPropId++;
                }
            };
            foreach (string spName in _spNames)
            {
                showSuit(spName);
            }
            for (; suitPropId < _propSuits.Length; ++suitPropId)
            {
                _propSuits[suitPropId].gameObject.SetActive(false);
            }

            // Container height is the running total minus the last gap, which no row follows.
            RectTransform rtMainPropContent = _randProps[0].transform.parent as RectTransform;
            Vector2 mcVect = rtMainPropContent.sizeDelta;
            mcVect.y = totalContentHeight - space;
            rtMainPropContent.sizeDelta = mcVect;
            this.showPanelSkillRune();
        }

        // 符文
        private void showPanelSkillRune()
        {
            // The shown skill starts as the bound skill. An enchant value of "true" or non-numeric
            // text means option 0, and a loaded enchant skill at that index replaces the bound
            // one.
            GameObject defaultSkillIcon = _equip.rBindSkill.loaded;
            if (_saveData._enchant.isNotNull())
            {
                int enchantIndex;
                if (_saveData._enchant == "true" || !int.TryParse(_saveData._enchant, out enchantIndex))
                {
                    enchantIndex = 0;
                }

                if (_equip.rEnchantSkill[enchantIndex].loaded != null)
                    defaultSkillIcon = _equip.rEnchantSkill[enchantIndex].loaded;
            }

            Game_RoleSkill rs = null;
            // If the player already has a skill with that name, the live instance is used, so
            // values include the player's current state.
            if (GameRolesManager.rwPlayer != null && defaultSkillIcon != null)
            {
                rs = GameRolesManager.rwPlayer.hasSkill(defaultSkillIcon.name);

                if (rs != null)
                    defaultSkillIcon = rs.gameObject;
            }

            if(defaultSkillIcon != null)
            {
                float totalHeight = 0;
                string itemName = defaultSkillIcon.name;

				if (rs == null)
					rs = defaultSkillIcon.GetComponent<Game_RoleSkill>();

				Ex.textSetLocal(_skillDesc, rs.rDesc, LangPack.rFontS);
                // Hyperlinks in the description open Ui_ExDescView with the link's title and
                // message.
                _skillDesc.onHyperlinkClick = (msg, title) =>
                {
                    UIManager.I.Open<Ui_ExDescView>(title, msg);
                };
                RectTransform rtDesc = _skillDesc.transform as RectTransform;
                Vector2 sizeDesc = rtDesc.sizeDelta;
                sizeDesc.y = _skillDesc.preferredHeight;
                rtDesc.sizeDelta = sizeDesc;
                // Height used so far: the description's preferred height plus its vertical offset.
                totalHeight += _skillDesc.preferredHeight + Ex.abs(rtDesc.anchoredPosition.y);
                eRoleSkillPropType[] props = rs.rPropDesc;
                // Values are computed for the current rune list and item string.
                Game_RoleSkill_Property[] data = rs.getEquipShowData(_saveData._rune, _itemStr);
                for (int i = 0; i < _skillProps.Length; ++i)
                {
                    GameObject item = _skillProps[i];
                    if (props == null || i >= props.Length)
                    {
                        item.SetActive(false);
                        continue;
                    }
                    string[] type = Vals_PropDesc.Inst.getSkillPropTypeNames(props[i].ToString());
                    item.SetActive(true);

                    Ex.textSetLocal(Ex.uiText(item, "name"), type[0], LangPack.rFontS);
					// Cooldown floor = starting cooldown × cdMin. With 10 and 0.4 the floor is 4;
					// a current 3.5 then shows 4 with "(Min)", while 6 shows the found value.
					if (props[i] == eRoleSkillPropType.cd)
                    {
                        float valNum = Ex.getProp(data, eRoleSkillPropType.cd);
                        float minNum = Ex.getProp(rs.rStartData, eRoleSkillPropType.cd) * Ex.getProp(data, eRoleSkillPropType.cdMin);
                        float sdsd = Ex.find(data, (Game_RoleSkill_Property val) => { return val._type == props[i]; })._val;
						Ex.textSet(Ex.uiText(item, "val"), valNum > minNum ? string.Format(type[1], Ex.max(sdsd, 0f)) : string.Format(type[1] + "(Min)", Ex.max(minNum, 0f)), LangPack.rFontS);
					}
                    else if (props[i] == eRoleSkillPropType.pressTime)
                    {
                        // Press time is divided by 1 + chargeUpRate + substitute. The substitute
                        // applies only when Glb.SubstituteShowPress is nonzero and the skill is a
                        // press-base skill. Example: 2 with rate 0.25 shows 1.6.
                        float value = Ex.find(data, (Game_RoleSkill_Property val) => { return val._type == props[i]; })._val;
                        float cognate = Ex.getProp(data, eRoleSkillPropType.chargeUpRate);
                        float substitu = 0f;
                        if (Glb.SubstituteShowPress != 0f && rs as Game_RoleSkill_PressBase != null)
                        {
                            substitu = Glb.SubstituteShowPress;
                        }
                        value = value / (1f + cognate + substitu);
                        Ex.textSet(Ex.uiText(item, "val"), string.Format(type[1], value), LangPack.rFontS);
					}
                    else
                    {
                        // Other properties are checked against the skill limit table. At or above
                        // the limit's maximum they show "(Max)", at or below its minimum "(Min)".
                        // Values between the limits, or with no limit entry, show as they are.
                        float valNum = Ex.find(data, (Game_RoleSkill_Property val) => { return val._type == props[i]; })._val;
                        int index = Ex.findIndex(Vals.Inst.rSkillProp_limits, (Game_RoleSkill_Property_Limit val) => { return val._type == props[i]; });
                        if (index >= 0)
                        {
                            var limit = Vals.Inst.rSkillProp_limits[index];
                            if (limit._maxVal <= valNum)
                            {
                                Ex.textSet(Ex.uiText(item, "val"), string.Format(type[1] + "(Max)", Ex.min(valNum, limit._maxVal)), LangPack.rFontS);
                            }
                            else if (limit._minVal >= valNum)
                            {
                                Ex.textSet(Ex.uiText(item, "val"), string.Format(type[1] + "(Min)", Ex.max(valNum, limit._minVal)), LangPack.rFontS);
                            }
                            else
                            {
                                Ex.textSet(Ex.uiText(item, "val"), string.Format(type[1], valNum), LangPack.rFontS);
                            }
                        }
                        else
                        {
                            Ex.textSet(Ex.uiText(item, "val"), string.Format(type[1], valNum), LangPack.rFontS);
                        }
                    }
                }

                {
                    RectTransform propRect = _skillProps[0].transform.parent.transform as RectTransform;
                    GridLayoutGroup gridLayoutGroup = propRect.GetComponent<GridLayoutGroup>();
                    propRect.anchoredPosition = new Vector2(propRect.anchoredPosition.x, -totalHeight);
                    // The grid gets one extra entry for the control-type row and is rounded up to
                    // whole rows of two. Four properties give 5 entries, so 3 rows.
                    float height = ((props.Length + 1) / 2 + (props.Length + 1) % 2) * gridLayoutGroup.cellSize.y;
                    propRect.sizeDelta = new Vector2(propRect.sizeDelta.x, height);
                    totalHeight += height;

                    RectTransform skillRect = _skillDesc.transform.parent.transform as RectTransform;
                    Vector2 size = skillRect.sizeDelta;
                    size.y = totalHeight + 20f;
                    skillRect.sizeDelta = size;
                }
                {
                    // The first hidden property row shows how the skill is triggered: cast skills
                    // by icon type, others with the passive label.
                    GameObject item = Ex.find(_skillProps, (GameObject val) => { return !val.activeSelf; });
                    if (item != null)
                    {
                        item.SetActive(true);
                        if (rs.rSkillType == eRoleSkillType.cast)
                        {
                            switch (rs.rSkillIconType)
                            {
                                case eSkillIconType.normal:
                                    Ex.textSetLocal(Ex.uiText(item, "name"), "ui_desc_cell_ctrlType", LangPack.rFontS);
                                    Ex.textSetLocal(Ex.uiText(item, "val"), "ui_desc_cell_ctrlHintClick", LangPack.rFontS);
                                    break;
                                case eSkillIconType.active:
                                    Ex.textSetLocal(Ex.uiText(item, "name"), "ui_desc_cell_ctrlType", LangPack.rFontS);
                                    Ex.textSetLocal(Ex.uiText(item, "val"), "ui_desc_cell_ctrlHintActive", LangPack.rFontS);
                                    break;
                                case eSkillIconType.press:
                                case eSkillIconType.hold:
                                    Ex.textSetLocal(Ex.uiText(item, "name"), "ui_desc_cell_ctrlType", LangPack.rFontS);
                                    Ex.textSetLocal(Ex.uiText(item, "val"), "ui_desc_cell_ctrlHintPress", LangPack.rFontS);
                                    break;
                            }
                        }
                        else
                        {
                            Ex.textSetLocal(Ex.uiText(item, "name"), "ui_desc_cell_ctrlHintPass", LangPack.rFontS);
                            Ex.textSet(Ex.uiText(item, "val"), "", LangPack.rFontS);
                        }
                    }
                }
                //符文
                {
                    foreach (var tag in _runeTags)
                    {
                        tag.gameObject.SetActive(false);
                    }
                    // The tag bar width starts at 0 and grows with each shown tag.
                    Vector2 size = (_runeTags[0].rectTransform.parent as RectTransform).sizeDelta;
                    size.x = 0;
                    string[] types = rs.rRuneTypeAllowed.Split(' ');
                    _runeTagTypes = types;
                    // 空着代表万能石
                    if (types.Length < 1 || types[0].isNull())
                    {
                        string tempStr = string.Format("{0}", Vals.Inst.getRuneTagName("all"));
                        // A tag is shown only when Ex.local returns something other than the key
                        // string itself.
                        if (Ex.local(tempStr) != tempStr)
                        {
                            _runeTags[0].gameObject.SetActive(true);
                            Ex.textSetLocal(_runeTags[0], tempStr, LangPack.rFontS);
                            Ex.textSetLocal(Ex.uiText(_runeTags[0], "tagHint"), tempStr, LangPack.rFontS);
                            _runeTags[0].GetComponent<Ex_RectFitTarget>().enabled = true;
                            size.x += _runeTags[0].preferredWidth;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < types.Length; ++i)
                        {
                            string type = types[i];
                            string str = string.Format("{0}", Vals.Inst.getRuneTagName(type));
                            if (Ex.local(str) == str)
                            {
                                continue;
                            }
                            _runeTags[i].gameObject.SetActive(true);
                            Ex.textSetLocal(_runeTags[i], str, LangPack.rFontS);
                            Ex.textSetLocal(Ex.uiText(_runeTags[i], "tagHint"), str, LangPack.rFontS);
                            _runeTags[i].GetComponent<Ex_RectFitTarget>().enabled = true;
                            // Each tag adds its width plus a 16 gap. Afterwards the last gap is
                            // removed and 64 padding added. Tags of 100 and 80 give 212 - 16 + 64
                            // = 260.
                            size.x += _runeTags[i].preferredWidth + 16;
                        }
                        size.x = size.x - 16 + 64;
                    }



                    // Bars wider than 750 are squeezed. Each tag gets preferred width × (2 −
                    // width/750) with auto-fit off, and the bar is set to 750. At 900 the scale is
                    // 1.2, so tags keep 80%.
                    var max = 750;
                    if(size.x > max)
                    {
                        var scale = size.x /max;
                        if(scale > 1 && types != null && types.Length != 0)
                        {
							for (int i = 0; i < types.Length; ++i)
							{
								var tag = _runeTags[i];
								var width = tag.preferredWidth * (2 - scale);
								tag.GetComponent<Ex_RectFitTarget>().enabled = false;
								tag.rectTransform.sizeDelta = new Vector3(width, tag.rectTransform.sizeDelta.y);
							}

							size.x = max;
						}
					}

					(_runeTags[0].rectTransform.parent as RectTransform).sizeDelta = size;
                }
            }
            else
            {
                // Without a skill the description is cleared and no tags are shown. The rune slots
                // below are still rebuilt.
                Ex.textSet(_skillDesc, "", LangPack.rFontS);
                _skillDesc.onHyperlinkClick = (msg, title) =>
                {
                    UIManager.I.Open<Ui_ExDescView>(title, msg);
                };
                foreach (var tag in _runeTags)
                {
                    tag.gameObject.SetActive(false);
                }
			}

            // Unlocked slots = min(quality index + initial slots, max slots). Quality 2, initial 1
            // and max 4 give 3 unlocked slots: slot 3 shows a lock and slots from 4 are hidden.
            int slotNum = Check.getSlotInitNum(_equip, _saveData);
			int slotMaxNum = Check.getSlotMaxNum(_equip, _saveData);
			int unlockNum = Mathf.Min((int)_saveData._quality + slotNum, slotMaxNum);
			foreach (var slot in _runeSlots)
            {
                // Slot data is cleared before the rebuild, so slots that are skipped keep no stale
                // rune string.
                slot._userData = null;
                slot._recommendUserData = null;
            }

            List<string> recommendRuneList = GetRecommendRuneList();
            bool isRecommend = false;
            // Walks the save's rune array, so _runeSlots must be at least that long.
            for (int i = 0; i < _saveData._rune.Length; ++i)
            {
                Ui_Desc_ItemEquip_RuneSlot slot = _runeSlots[i];
                string rune = _saveData._rune[i];
                if (i >= slotMaxNum)
                {
                    slot.gameObject.SetActive(false);
                    continue;
                }

                slot.gameObject.SetActive(true);

                if (i >= unlockNum)
                {
                    slot._lock.gameObject.SetActive(true);
                    slot._add.SetActive(false);
                }
                else
                {
                    slot._lock.gameObject.SetActive(false);
                }

                // Puts the slot in the empty state: no icon, level or max mark, no rune data, and
                // the add mark only when the slot is not locked.
                Action setNullState = () =>
                {
                    slot._icon.sprite = null;
                    slot._icon.gameObject.SetActive(false);
                    if (!slot._lock.gameObject.activeSelf)
                    {
                        slot._add.SetActive(true);
                    }
                    slot._userData = null;
                    slot._textRecommend.SetActive(false);

                    slot._icMax.gameObject.SetActive(false);
                    slot._lv.gameObject.SetActive(false);

					if (!isRecommend || recommendRuneList == null || recommendRuneList.Count <= 0)
                    {
                        return;
                    }
					string recommendRune = recommendRuneList[0];
                    recommendRuneList.RemoveAt(0);
                    Game_Item recommendItem = Game_Item.getPfb(recommendRune);
                    if (recommendItem == null || recommendItem.rType != eItemType.rune)
                    {
                        return;
                    }
                    slot._icon.sprite = recommendItem.rIcon;
                    slot._icon.gameObject.SetActive(true);

					slot._textRecommend.SetActive(true);
                    slot.SetRecommendState(RecommendState.lucency.ToString());
					slot.SetIconTween(true);
					slot._recommendUserData = recommendRune;
					slot._add.SetActive(false);

				};
				if (Ex.isNull(rune))
                {
                    setNullState();
                    continue;
                }
                // A placed rune string is split on '+'. Part 0 is the prefab name and part 2 the
                // level, defaulting to 1. Names without a rune prefab are shown as empty.
                string[] data = rune.Split('+');
                string runeName = data[0];
                Game_ItemRune gi = Game_Item.getPfb(runeName) as Game_ItemRune;
                if(gi == null)
                {
                    setNullState();
                    continue;
				}
                int runeLv = Ex.getVal(data, 2, 1);

                slot._icon.gameObject.SetActive(true);
				slot.SetIconTween(false);
				// Levels below 5 show the number. Level 5 and above show the max mark instead.
				if (runeLv < 5)
                {
                    slot._icMax.gameObject.SetActive(false);
                    slot._lv.gameObject.SetActive(true);
					Ex.textSet(slot._lv, runeLv.ToString(), LangPack.rFontL);
                }
                else
                {
					slot._icMax.gameObject.SetActive(true);
					slot._lv.gameObject.SetActive(false);
				}
                slot._icon.sprite = gi.rIcon;
				// The recommendation mark appears when the build recommendation lists this rune
				// for the item. The rune string itself goes into _userData for dragging and the
				// description.
				slot._textRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendRune(_itemStr, runeName));
				slot.SetRecommendState(RecommendState.opaque.ToString());
				slot._userData = _saveData._rune[i];
                slot._add.SetActive(false);
            }
			#region Simplify Content Size Fitter
			// Stacks the active children of the content: the first child stays where it is and
			// each later one sits 20 below the bottom of the previous active one. A previous child
			// at y -100 and 200 high puts the next at y -320.
			RectTransform prevItem = null;
			float contentHeight = 0;
			foreach (RectTransform item in _panelMainPropContent)
			{
				if (prevItem == null)
				{
					prevItem = item;
					continue;
				}
				if (!item.gameObject.activeSelf)
				{
					continue;
				}
				RectTransform recTrans = item.transform as RectTransform;
				recTrans.anchoredPosition = new Vector2(recTrans.anchoredPosition.x, prevItem.anchoredPosition.y - prevItem.sizeDelta.y - 20f);
				prevItem = item;
				// Content height ends as the bottom edge of the last active child.
				contentHeight = Ex.abs(prevItem.anchoredPosition.y) + prevItem.sizeDelta.y;
			}
			Vector2 contentSize = _panelMainPropContent.sizeDelta;
			contentSize.y = contentHeight;
			_panelMainPropContent.sizeDelta = contentSize;
			#endregion
		}

        /// <summary>
        /// Runs per frame only while the property page is visible, keeping the scroll hints in step
        /// with the content.
        /// </summary>
        private void Update()
        {
            if (!_panelMainProp.gameObject.activeSelf)
                return;
			RectTransform rt = _panelMainPropContent.parent.transform as RectTransform;
			// Content that fits the viewport needs no hints.
			if (rt.sizeDelta.y > _panelMainPropContent.sizeDelta.y)
			{
				_topBtn.gameObject.SetActive(false);
				_bottomBtn.gameObject.SetActive(false);
				return;
			}
			// maxY is how far the content can scroll. With 900 content and a 600 viewport it is
			// 300, and at y 150 both hints show. The 1 margin hides a hint right at either end.
			float maxY = _panelMainPropContent.sizeDelta.y - rt.sizeDelta.y;
			_topBtn.gameObject.SetActive(_panelMainPropContent.anchoredPosition.y > 1);
			_bottomBtn.gameObject.SetActive(_panelMainPropContent.anchoredPosition.y < maxY - 1);
		}

        public void BtnTopBtn()
        {
            _panelMainPropContent.anchoredPosition = Vector2.zero;
        }

        public void BtnBottomBtn()
        {
            // Jumps to the bottom by moving the content up by its overflow height.
            RectTransform rt = _panelMainPropContent.parent.transform as RectTransform;
            float maxY = _panelMainPropContent.sizeDelta.y - rt.sizeDelta.y;
            _panelMainPropContent.anchoredPosition = new Vector2(0, maxY);
        }

        /// <summary>
        /// Switches the backpack to the rune group with applicable runes listed first.
        /// </summary>
        public void BtnRuneAdd()
        {
            this.setPackFilter(true, "rune");
        }

        /// <summary>
        /// Returns the recommended runes for this item that are not yet placed. One placed rune
        /// blanks one matching entry, so a recommendation [A, B, A] with A placed leaves [B, A].
        /// The list is empty when the item has no recommendation data.
        /// </summary>
        private List<string> GetRecommendRuneList()
        {
            List<string> runeList = new List<string>();
            if (Vals_BDRecommendation.Inst.isRecommendEquip(_itemStr))
            {
                Vals_BDRecommendation.BDRecommendationEquipData data = Vals_BDRecommendation.Inst.FindRecommendData(_itemStr);
                if (data == null)
                {
                    return runeList;
                }
                // Works on a copy so that blanking entries leaves the recommendation data
                // unchanged.
                string[] runes = Game_ExFunc.copyArray(data._runeId);
                foreach (string rune in _saveData._rune)
                {
                    if (Ex.isNull(rune))
                    {
                        continue;
                    }
                    string[] runeSave = rune.Split('+');
                    Game_Item gi = Game_Item.getPfb(runeSave[0]);
                    if (gi == null || gi.rType != eItemType.rune)
                    {
                        continue;
                    }

                    int index = Ex.findIndex(runes, (string val) => { return val == runeSave[0]; });
                    if (index != -1)
                    {
                        runes[index] = "";
					}
                }
                foreach (string item in runes)
                {
                    if (item.isNotNull())
                    {
                        runeList.Add(item);
                    }
                }
            }
			return runeList;
		}

        /// <summary>
        /// With true, shows the hint under the first tag whose type matches each dragged rune type,
        /// and needs both type lists to be non-empty. With false, hides every tag hint.
        /// </summary>
        private void showRuneTagHint(bool bActive, string[] runeTypes = null)
        {
            if (bActive)
            {
                if (runeTypes == null || runeTypes.Length < 1)
                {
                    return;
                }
                if(_runeTagTypes == null || _runeTagTypes.Length < 1)
                {
                    return;
                }
                foreach (string type in runeTypes)
                {
                    for(int i = 0; i < _runeTagTypes.Length; i++)
                    {
                        if(type == _runeTagTypes[i])
                        {
                            Ex.uiText(_runeTags[i], "tagHint").gameObject.SetActive(true);
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (Text t in _runeTags)
                {
                    Ex.uiText(t, "tagHint").gameObject.SetActive(false);
                }
            }
        }

        private void CheckSummonSkill(Game_RoleSkill skill)
        {
            if(skill.rwSummonPfb != null)
            {
                if(skill.rwSummonPfb._refList != null)
                {
                    bool isSummon = skill.rwSummonPfb._refList.Length > 0;
                }
            }
        }

		private GameObject _fxLegendQualiay;
		private GameObject _fxLegendQualiayEx;
		private GameObject _fxLegendMsgQualiayEx;

		/// <summary>
		/// Enchant option currently displayed. init resets it to null and 0, so the first
		/// showPanelEnchant picks the option from the save.
		/// </summary>
		private Transform _curEnchantTypeBtn;
        private int _curEnchantTypeIndex;
        private void showPanelEnchant()
        {
            _panelMainProp.gameObject.SetActive(false);
            _panelEnchant.gameObject.SetActive(true);

            // Parses the save again from the current item string rather than reading _saveData.
            Game_ItemEquip_Save saveData = Game_ItemEquip_Save.loadStr(Ex.toItemData(_itemStr)[1]);
            if (_curEnchantTypeBtn == null)
            {
                // On first display the enchanted option is selected ("true" or non-numeric text
                // means 0). An unenchanted item starts on option 0 with its selected look.
                if(saveData._enchant.isNotNull())
                {
                    int enchantIndex;
                    if (saveData._enchant == "true" || !int.TryParse(saveData._enchant, out enchantIndex))
                    {
                        enchantIndex = 0;
                    }
                    _curEnchantTypeIndex = enchantIndex;

                    if (_enchantTypeBtns[_curEnchantTypeIndex] != null)
                        _curEnchantTypeBtn = _enchantTypeBtns[_curEnchantTypeIndex];
                }
                else
                {
					_curEnchantTypeIndex = 0;
					_curEnchantTypeBtn = _enchantTypeBtns[0];
					_curEnchantTypeBtn.GetChild(1).gameObject.SetActive(true);
					_curEnchantTypeBtn.GetChild(0).gameObject.SetActive(false);
				}

            }
            else
            {
                // Later displays keep the index chosen by ui_btnChangEnchant.
                _curEnchantTypeBtn = _enchantTypeBtns[_curEnchantTypeIndex];
            }
			// Buttons are shown up to the number of enchant skills the equipment defines, with the
			// selected look on the current index.
			for (int i = 0; i < _enchantTypeBtns.Length; ++i)
			{
				Transform btn = _enchantTypeBtns[i];
				if (_equip.rEnchantSkill.Length > i)
				{
					btn.gameObject.SetActive(true);
					if (_curEnchantTypeIndex != i)
					{
						btn.GetChild(0).gameObject.SetActive(true);
						btn.GetChild(1).gameObject.SetActive(false);
					}
					else
					{
						btn.GetChild(1).gameObject.SetActive(true);
						btn.GetChild(0).gameObject.SetActive(false);
					}
				}
				else
				{
					btn.gameObject.SetActive(false);
				}
			}
			// The option's skill is loaded by resource name, falling back to the loaded prefab's
			// name when rResName is empty.
			string skillPath = Ex.isNull(_equip.rEnchantSkill[_curEnchantTypeIndex].rResName) ? _equip.rEnchantSkill[_curEnchantTypeIndex].loaded.name : _equip.rEnchantSkill[_curEnchantTypeIndex].rResName;
			Game_RoleSkill skill = Game_RoleSkill.getPfb(skillPath).GetComponent<Game_RoleSkill>();
			Ex.textSetLocal(_enchantDesc, skill.rDesc, LangPack.rFontS);
            _enchantDesc.MyBestFit();
            _enchantDesc.onHyperlinkClick = (msg, title) =>
            {
                UIManager.I.Open<Ui_ExDescView>(title, msg);
            };

            // Shows the option as available: cost slots are filled from rEnchantCost in order, and
            // slots without a cost entry or item prefab are hidden.
            Action canEnchant = () =>
            {
                _enchantDesc.color = Ex.strColor("#514F49FF");
                _encantLabelFrame.color = Ex.strColor("#BAB7A6FF");
                _enchantLabel.color = Ex.strColor("#EAE9D9FF");

                bool enchantEnable = true;
                KeyValI[] kvs = _equip.rEnchantCost;
                for (int i = 0; i < _matSlot.Length; ++i)
                {
                    Ui_Desc_ItemEquip_EnchantSlot slot = _matSlot[i];
                    if (kvs == null || i >= kvs.Length)
                    {
                        slot.gameObject.SetActive(false);
                        continue;
                    }
                    slot.gameObject.SetActive(true);

                    string itemStr = kvs[i]._key;
                    int cost = kvs[i]._val;
                    Game_Item gi = Game_Item.getPfb(itemStr);
                    if (gi == null)
                    {
                        slot.gameObject.SetActive(false);
                        continue;
                    }
                    slot._icon.sprite = gi.rIcon;
                    // Owned count comes from getHideItemNum. The icon turns black at zero owned,
                    // and a count below the cost marks the slot unmet and disables enchanting.
                    int ownedNum = Game_SaveLoad.getHideItemNum(itemStr);
                    slot._icon.color = ownedNum > 0 ? Color.white : Color.black;
                    if (ownedNum < cost)
                    {
                        enchantEnable = false;
                        slot._icOk.gameObject.SetActive(false);
                        slot._num.color = Ex.strColor("#080f1eff");
                        slot._num.rectTransform.parent.GetComponent<Graphic>().color = Ex.strColor("#b3b0a1ff");
                    }
                    else
                    {
                        slot._icOk.gameObject.SetActive(true);
                        slot._num.color = Ex.strColor("#f5b306ff");
                        slot._num.rectTransform.parent.GetComponent<Graphic>().color = Ex.strColor("#081020ff");
                    }
                    // Shown as owned/cost, for example "3/5".
                    Ex.textSet(slot._num, string.Format("{0}/{1}", ownedNum, cost), LangPack.rFontS);
                    slot._userData = itemStr;
                }

                // Neither button is shown while Check.isLockEquip is true. Otherwise the active
                // button or its disabled twin appears, depending on whether every cost is met.
                _btnEnchant.SetActive(enchantEnable && !Check.isLockEquip());
                Ex_GameObject.to(_btnEnchantDisable, !enchantEnable && !Check.isLockEquip());

                _hintEnchant.SetActive(true);
                _hintEnchanted.SetActive(false);
                _notEnchantText.SetActive(false);

            };
            // Shows the option as already enchanted: enchanted colors, no buttons or cost slots.
            Action hadEnchant = () =>
            {
                _enchantDesc.color = Ex.strColor("#081020FF");
                _encantLabelFrame.color = Ex.strColor("#0A1122FF");
                _enchantLabel.color = Ex.strColor("#C7C6ADFF");

                _btnEnchant.SetActive(false);
                _btnEnchantDisable.SetActive(false);
                foreach (Ui_Desc_ItemEquip_EnchantSlot slot in _matSlot)
                {
                    slot.gameObject.SetActive(false);
                }

                _hintEnchant.SetActive(false);
                _hintEnchanted.SetActive(true);
                _notEnchantText.SetActive(false);
            };

            // An unenchanted item offers the current option. An enchanted item shows the enchanted
            // state only on its own option, so other options stay offered and enchanting again
            // replaces the enchant.
            if (Ex.isNull(_saveData._enchant))
            {
                canEnchant();
            }
            else
            {
                int n;
                if (saveData._enchant == "true" || !int.TryParse(saveData._enchant, out n))
                {
                    n = 0;
                }
                if (_curEnchantTypeIndex == n)
                {
                    hadEnchant();
                }
                else
                {
                    canEnchant();
                }
            }
            
        }

        /// <summary>
        /// Restores the unselected look on the old button before the rebuild marks the new one.
        /// showPanelEnchant must have run first so that _curEnchantTypeBtn is set.
        /// </summary>
        public void ui_btnChangEnchant(int index)
        {
            _curEnchantTypeIndex = index;
            _curEnchantTypeBtn.GetChild(0).gameObject.SetActive(true);
            _curEnchantTypeBtn.GetChild(1).gameObject.SetActive(false);
            showPanelEnchant();
        }

        public void ui_btnEnchant()
        {
            // Enchanting is refused while the warehouse is open, and when the item is neither
            // equipped nor in a pack.
            if (Glb<Ui_WareHouse>.hasInst)
            {
                Ex.showTip(Ex.local("tip_warehouse_notAvailable"), Color.red);
                return;
            }
            bool isEquiped = Game_SaveLoad.isGroupEquiped(_itemStr) >= 0;
            bool isInPack = Game_SaveLoad.getItemNumInAnyGroup(_itemStr) > 0;
            if (!isEquiped && !isInPack)
            {
                return;
            }
            KeyValI[] costs = _equip.rEnchantCost;
            if (costs == null)
            {
                return;
            }
            // Subtracts each material cost. Owned counts are checked in canEnchant, which
            // activates _btnEnchant only when every cost is met.
            foreach (KeyValI kv in costs)
            {
                Game_SaveLoad.addItem(kv._key, -kv._val, true);
            }
            // Stores the chosen option index as the enchant value. The old JSON's cache entry is
            // dropped before the new item string is built, then listeners are told about the
            // old-to-new swap before the group or pack is rewritten.
            _saveData._enchant = _curEnchantTypeIndex.ToString();
            string[] itemData = Ex.toItemData(_itemStr);
            Game_ItemEquip_Save.removeCache(itemData[1]);
            string newItemStr = string.Format("{0}+{1}", itemData[0], JsonRW.saveStr(_saveData));
            UiEvt.glb_updateItem(_itemStr, newItemStr);
            updateEquipAndPack(newItemStr, true);
            refresh();
            // After the refresh, plays the enchant effect on the icon, counts progress for the
            // season achievement and task, and refreshes other open panels that show this item.
            Game_ExEffect.Inst.SetEnchant(_itemIcon, true, false);
            Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.EnchantEquipCnt, 1);
            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.enchantEquip, 0, -1, 1);

            if (Glb<Ui_EquipChange>.hasInst)
            {
                Glb<Ui_EquipChange>.Inst.refresh();
            }
            if (Glb<Ui_Backpack>.hasInst)
            {
                Glb<Ui_Backpack>.Inst.refresh();
            }
            if (Glb<Ui_Desc_ItemBook>.hasInst)
            {
                Glb<Ui_Desc_ItemBook>.Inst.refresh();
            }
        }

        /// <summary>
        /// Closes the goods description, then sets which tab buttons show and which one looks
        /// selected for _page.
        /// </summary>
        private void refreshTabs()
        {
            if (Glb<Ui_Desc_ItemGood>.hasInst)
            {
                Glb<Ui_Desc_ItemGood>.Inst.ui_destroy();
            }
            // Lock mode shows only the property tab and hides the enchant lock mark.
            if (_isLockMode)
            {
                _tabEnchantLocked.SetActive(false);
                for (int i = 0; i < _btnTabs.Length; ++i)
                {
                    GameObject tab = _btnTabs[i];
                    GameObject tabSel = _btnTabsSel[i];
                    if (i >= 1)
                    {
                        tab.SetActive(false);
                        tabSel.SetActive(false);
                    }
                    else
                    {
                        tab.SetActive(i != _page);
                        tabSel.SetActive(i == _page);
                    }
                }
                return;
            }
            for (int i = 0; i < _btnTabs.Length; ++i)
            {
                GameObject tab = _btnTabs[i];
                GameObject tabSel = _btnTabsSel[i];
                // The enchant tab appears only once Check.isEquipEnchantUnlocked accepts the save.
                // Until then it is replaced by the lock mark.
                if (i == 1)
                {
                    if (Check.isEquipEnchantUnlocked(_saveData))
                    {
                        _tabEnchantLocked.SetActive(false);
                        tab.SetActive(i != _page);
                        tabSel.SetActive(i == _page);
                    }
                    else
                    {
                        _tabEnchantLocked.SetActive(true);
                        tab.SetActive(false);
                        tabSel.SetActive(false);
                    }
                }
                else
                {
                    tab.SetActive(i != _page);
                    tabSel.SetActive(i == _page);
                }
            }
        }

        private Vector3 GetContentPos()
        {
            if (Glb<Ui_Backpack>.hasInst)
            {
                return Glb<Ui_Backpack>.Inst.rwContentPos;
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Tab buttons pass their page index. refresh then rebuilds that page.
        /// </summary>
        public void ui_btnTab(int i)
        {
            this._page = i;
            refresh();
        }

        // 锁定模式，不允许拖动等操作，只查看
        private bool _isLockMode;
		public bool rIsLockMode
		{
			get { return _isLockMode; }
		}

        [Header("——通币兑换——")]
        [SerializeField]
        private GameObject _btnBuy;
        [SerializeField]
        private GameObject _btnBuy_lock;
        [SerializeField]
        private GameObject _btnBuyTen;
        [SerializeField]
        private GameObject _btnBuyTen_lock;
        [SerializeField]
        private GameObject _btnBg;
        [SerializeField]
        private Text _coinCost;
        [SerializeField]
        private Text _coinCost_lock;
        [SerializeField]
        private Text _coinCostTen;
        [SerializeField]
        private Text _coinCostTen_lock;
        [SerializeField]
        private Image _coinIcon;
        [SerializeField]
        private Image _lockCoinIcon;
        [SerializeField]
        private Image _coinTenIcon;
        [SerializeField]
        private Image _lockCoinTenIcon;
        [SerializeField]
        private Sprite[] _coinSp;
        [SerializeField]
        private Color _coinColor;

		[SerializeField]
        private GameObject _selectQuality;
        [SerializeField]
        private RectTransform _selectQualityMask;
        [SerializeField]
        private RectTransform _selectQualityItemRoot;
        [SerializeField]
        private RectTransform _selectQualityBtn;
        [SerializeField]
        private CustomUiState _selectQualityBg;
        [SerializeField]
        private Vector3 _selectQualityBtnPos;
        [SerializeField]
        private Ui_Desc_ItemEquip_Smelt_SelectQualityItem _selectQualityItem;
        /// <summary>
        /// Pool of quality choices. refreshSelectQuality reuses them and instantiates more when
        /// needed.
        /// </summary>
        private List<Ui_Desc_ItemEquip_Smelt_SelectQualityItem> _selectQualityItemList = new List<Ui_Desc_ItemEquip_Smelt_SelectQualityItem>();
        /// <summary>
        /// Quality and level before the first preview. -1 means no preview yet, and
        /// CloseSelectQualityView carries both values across its init call.
        /// </summary>
        private int _oldSaveQuality = -1;
        private int _oldSaveLv = 1;
        private Ui_Desc_ItemEquip_Smelt_SelectQualityItem _curSelectQualityItem;
		/// <summary>
		/// Entry point for showing an item. It stores the context, fills the header and calls
		/// refresh. Callers pass the parsed save object, which later edits replace; posId picks the
		/// layout position and fromState the buy section.
		/// </summary>
		public Ui_Desc_ItemEquip init(string itemStr, string fromState, Game_ItemEquip equip, Game_ItemEquip_Save saveData, int page = -1, Action onClose = null, bool isLockMode = false, int posId = 0, bool isIndependence = false, bool isLevelUp = false, Game_Role fromRole = null)
        {
            _fromRole = fromRole;

            this.gameObject.SetActive(true);
            if (Glb<Ui_Desc_ItemRune>.hasInst)
            {
                Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();
            }
            _itemStr = itemStr;
            _fromState = fromState;
            _equip = equip;
            _saveData = saveData;
            // A previous close callback is run before it is replaced, so the earlier opener is
            // told its panel was taken over.
            if (_onClose != null)
            {
                _onClose?.Invoke();
            }
            _onClose = onClose;
            _isLockMode = isLockMode;
            _isIndependence = isIndependence;
            // Clears the enchant selection and preview state of the previous item.
            _curEnchantTypeBtn = null;
            _curEnchantTypeIndex = 0;
            _oldSaveQuality = -1;
            _oldSaveLv = 1;
            _isShowSelectQualityView = false;
            // An independent panel clears the shared reference so Inst stops pointing at a panel
            // it may have replaced.
            if (_isIndependence && Glb<Ui_Desc_ItemEquip>.hasInst)
            {
                Glb<Ui_Desc_ItemEquip>.Inst = null;
            }
			
			if (_btnBdRecommend)
			{
				// The recommendation button needs recommendation data for the item, no lock mode
				// and no open forge, warehouse or legend forge. Its state shows whether the
				// feature is unlocked.
				_btnBdRecommend.SetActive(Vals_BDRecommendation.Inst.hasRecommendEquip(itemStr) && !isLockMode && !Glb<Ui_Forge>.hasInst && !Glb<Ui_WareHouse>.hasInst && !Glb<Ui_LegendPropForge>.hasInst);
				if (_bdRecommendState && _btnBdRecommend.activeSelf)
				{
					_bdRecommendState.Change(Check.isBDRecommendationUnlocked() ? "unlock" : "lock");
				}
			}
			_spNames = new string[] { saveData._suitName, saveData._exSuitName };
            // The name gets the text for "ui_hasRebuilt" appended when the item can no longer be
            // rebuilt.
            if (_saveData.rCanRebuild)
            {
                Ex.textSetLocal(_itemName, equip.rGameName, LangPack.rFontL);
            }
            else
            {
                Ex.textSet(_itemName, Ex.local(equip.rGameName) + (_saveData.rCanRebuild ? "" : Ex.local("ui_hasRebuilt")), LangPack.rFontL);
            }
            _itemIcon.sprite = equip.rIcon;
            _itemIcon.SetNativeSize();
            _itemIcon.color = Color.white;
            Game_ExEffect.Inst.SetEnchant(_itemIcon, saveData._enchant.isNotNull(), false);

			if (_bdRecommend)
			{
				_bdRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendEquip(itemStr));
			}
			_itemShadow.sprite = equip.rIcon;
            _itemShadow.SetNativeSize();
            _itemName.color = _colorItemName[(int)saveData._quality];
            _itemQuality.color = _colorItemFrame[(int)saveData._quality];
			_itemIconBg.color = _itemQuality.color;
			_itemIconBg.gameObject.SetActive(true);




			// lvMax is the cap for the quality. The upgrade info array gives the bar fill at index
			// 2.
			int lvMax = Vals.getItemLvMax(saveData._quality);
            object[] maxInfo = Vals.Inst.getItemUpgradeInfo(saveData, 0);
            int maxLv = Ex.getVal(maxInfo, 1, -1);
            float curOrigExp = Ex.getVal(maxInfo, 2, 0f);

            // exp
            _expBar.fillAmount = lvMax == saveData._lv ? 1 : Ex.getVal(maxInfo, 2, 0f);
            int lv = Mathf.Max(1, saveData._lv);
            // The level-up count needs isLevelUp, a level above 1 and the shake text. _lv then
            // shows only "Lv" while uiLevelUp counts on _lvShake.
            if (isLevelUp && lv > 1 && _lvShake != null)
            {
                
                Ex.textSet(_lv, "Lv", LangPack.rFontL);
                _lv.gameObject.SetActive(true);
                _lvMax.SetActive(false);
                StartCoroutine(uiLevelUp(lv, lvMax));
            }
            else
            {
                Ex.textSet(_lv, string.Format("Lv{0}", lv), LangPack.rFontL);
                if (lv < lvMax)
                {
                    _lv.gameObject.SetActive(true);
                    _lvMax.SetActive(false);
                }
                else
                {
                    _lv.gameObject.SetActive(false);
                    _lvMax.SetActive(true);
                }
            }

            // -1 opens the property page. Other values are used as given.
            if (page == -1)
                this._page = 0;
            else if (page != -1)
                this._page = page;
            
            // Legend effects: an existing instance is kept when its name equals the configured
            // resource name, otherwise destroyed and replaced. A missing configuration is logged
            // as an error and skipped.
            if (Ex.isNotNull(saveData.rRandPropLegend))
            {
                var fxLegendQualiay = Vals_LegendProp.Inst._fxDescIconQualiay[(int)saveData._quality];
                if(fxLegendQualiay == null || Ex.isNull(fxLegendQualiay.rwAssetPath))
                {
                    Debug.LogError("未找到对应品质的精华属性特效");
                }
                else
                {
                    if (this._fxLegendQualiay != null && fxLegendQualiay.rResName != this._fxLegendQualiay.name)
                    {
                        Ex_GameObject.safeDestory(this._fxLegendQualiay);
                        this._fxLegendQualiay = null;
                    }

                    if (this._fxLegendQualiay == null)
                    {
                        this._fxLegendQualiay = Instantiate(fxLegendQualiay.loaded, _itemIconBg.transform.parent);
                    }
                    this._fxLegendQualiay.SetActive(true);
                    _itemIconBg.gameObject.SetActive(false);
                }

                // At the highest roll, an extra icon effect and a message effect under the legend
                // block are added. Below it, both are hidden.
                if (Vals_LegendProp.Inst.rIsPropMax(saveData))
                {
                    fxLegendQualiay = Vals_LegendProp.Inst._fxDescIconQualiayEx[(int)saveData._quality];
                    if (fxLegendQualiay == null || Ex.isNull(fxLegendQualiay.rwAssetPath))
                    {
                        Debug.LogError("未找到对应品质的精华属性特效");
                    }
                    else
                    {
                        if (this._fxLegendQualiayEx != null && fxLegendQualiay.rResName != this._fxLegendQualiayEx.name)
                        {
                            Ex_GameObject.safeDestory(this._fxLegendQualiayEx);
                            this._fxLegendQualiayEx = null;
                        }

                        if (this._fxLegendQualiayEx == null)
                        {
                            this._fxLegendQualiayEx = Instantiate(fxLegendQualiay.loaded, _itemIconBg.transform.parent);
                        }
                        this._fxLegendQualiayEx.SetActive(true);
                    }

                    var propCfg = Vals_LegendProp.Inst.GetLegendPropCfg(saveData.rRandPropLegend);
                    fxLegendQualiay = Vals_LegendProp.Inst._fxDescMsgExQualiay[(int)propCfg._allowQuality];
                    if (fxLegendQualiay == null || Ex.isNull(fxLegendQualiay.rwAssetPath))
                    {
                        Debug.LogError("未找到对应品质的精华属性特效");
                    }
                    else
                    {
                        if (this._fxLegendMsgQualiayEx != null && fxLegendQualiay.rResName != this._fxLegendMsgQualiayEx.name)
                        {
                            Ex_GameObject.safeDestory(this._fxLegendMsgQualiayEx);
                            this._fxLegendMsgQualiayEx = null;
                        }

                        if (this._fxLegendMsgQualiayEx == null)
                        {
                            this._fxLegendMsgQualiayEx = Instantiate(fxLegendQualiay.loaded, _randPropLegend.transform);
                        }
                        this._fxLegendMsgQualiayEx.SetActive(true);
                    }
                }
                else
                {
                    if (this._fxLegendQualiayEx != null)
                    {
                        this._fxLegendQualiayEx.SetActive(false);
                    }
                    if (this._fxLegendMsgQualiayEx != null)
                    {
                        this._fxLegendMsgQualiayEx.SetActive(false);
                    }
                }
            }
            else
            {
                if (this._fxLegendQualiay != null)
                {
                    this._fxLegendQualiay.SetActive(false);
                }
                if (this._fxLegendQualiayEx != null)
                {
                    this._fxLegendQualiayEx.SetActive(false);
                }
                if (this._fxLegendMsgQualiayEx != null)
                {
                    this._fxLegendMsgQualiayEx.SetActive(false);
                }
            }

            // refresh runs after the header, so the pages see the new _saveData and _page.
            this.refresh();

            _pairs.SetPair(posId);

            // Handbook states show the buy buttons. The season-coin state uses season prices with
            // no quality picker, the plain handbook state uses coin prices with the picker, and
            // other states hide the buy section.
            if (_btnBuy != null)
            {
                if (_fromState == "handbook_seasonCoin")
                {
                    Ex.delayCallAbs(0.01f, () => {
                        // The delayed call checks whether the panel was destroyed in the meantime
                        // before using it.
                        if (this == null)
                            return;

                        RefreshBtnBuyPos();
                    });

                    refreshSeasonCoin();

                    _selectQuality.gameObject.SetActive(false);
                }
                else if (_fromState == "handbook")
                {
                    Ex.delayCallAbs(0.01f, () => {
                        if (this == null)
                            return;

                        RefreshBtnBuyPos();
                    });

                    refreshCoins();

                    refreshSelectQuality();
                }
                else
                {
                    _btnBuy.SetActive(false);
                    _btnBuy_lock.SetActive(false);
                    _btnBuyTen.SetActive(false);
                    _btnBuyTen_lock.SetActive(false);
                    _selectQuality.gameObject.SetActive(false);
                    _btnBg.gameObject.SetActive(false);
                }
            }

            // Opening from the equip state lists applicable runes first in the backpack.
            if ("equip" == _fromState && Glb<Ui_Backpack>.hasInst)
            {
                Glb<Ui_Backpack>.Inst.showPage(int.MaxValue, false, false, CheckApplicableRune, null, null, SortRuneBackpack, true);
            }
            this.gameObject.SetActive(true);
            return this;
        }

        public void RefreshBtnBuyPos()
        {
        }

        /// <summary>
        /// Counts the level up in steps. Delay = min(2.2 / lv, 0.6) and step = 1 + lv / 10. For lv
        /// 25 the counter shows 1, 4, …, 22, about 0.09 seconds apart, then jumps to 25.
        /// </summary>
        private IEnumerator uiLevelUp(int lv, int maxLv)
        {
            float delay = _lvUpDuration / lv;
            delay = Ex.min(delay, 0.6f);
            int level = 1;
            int power = 1 + lv / 10;
            _lvShake.gameObject.SetActive(true);
            while (lv > level)
            {
                Ex.textSet(_lvShake, level.ToString(), LangPack.rFontL);
                _lvShake.transform.DOKill();
                _lvShake.transform.localScale = Vector2.one;
                // The punch tween runs on unscaled time, and DOTween's time scale is set to 1 so
                // the tween plays at normal speed.
                _lvShake.transform.DOPunchScale(Vector3.one * 0.3f, 0.4f, 6, 1f).SetUpdate(true);
                DOTween.timeScale = 1f;
                // Started by name so that the StopCoroutine("expLevelUp") after the loop can stop
                // the running bar fill.
                StartCoroutine("expLevelUp", delay);
                if (level > 1)
                {
                    _expBar.fillAmount = 1f;
                }
                yield return new WaitForSecondsRealtime(delay);
                level += power;
            }
            // Ends at the real level. Below the cap the bar empties, at the cap the max mark and a
            // full bar replace the level text.
            level = lv;
            StopCoroutine("expLevelUp");
            _lvShake.gameObject.SetActive(false);

            Ex.textSet(_lv, string.Format("Lv{0}", level), LangPack.rFontL);
            if (level < maxLv)
            {
                _expBar.fillAmount = 0f;
            }
            else
            {
                _lv.gameObject.SetActive(false);
                _lvMax.SetActive(true);
                _expBar.fillAmount = 1f;
            }
        }

        /// <summary>
        /// Fills the bar from about 0 to 1 over delay seconds using unscaled time, so it also runs
        /// while Time.timeScale is 0.
        /// </summary>
        private IEnumerator expLevelUp(float delay)
        {
            float timer = 0f;
            timer += Time.unscaledDeltaTime;
            while (timer < delay)
            {
                timer += Time.unscaledDeltaTime;
                yield return new WaitForSecondsRealtime(Time.unscaledDeltaTime);
                _expBar.fillAmount = timer / delay;
            }
        }

        /// <summary>
        /// First slot that is shown, not locked and holds no rune, or null. Slots that only display
        /// a recommendation count as empty because their _userData is null.
        /// </summary>
        public Ui_Desc_ItemEquip_RuneSlot getEmptyRuneSlot()
        {
            foreach (Ui_Desc_ItemEquip_RuneSlot slot in _runeSlots)
            {
                if (slot.gameObject.activeInHierarchy && !slot._lock.gameObject.activeInHierarchy && slot._userData == null)
                {
                    return slot;
                }
            }
            return null;
        }

        /// <summary>
        /// Places a rune without checking ownership, returning the displaced rune or spending the
        /// new one. It writes only to the equipped group. It returns null without an item or bound
        /// skill, "not_match", "singleton_rune", "rune mutex slot : N" or "ok".
        /// </summary>
        public string addRuneForRace(string runeStr, int slotIndex, bool _isPreventCost = false)
        {
            if (Ex.isNull(_itemStr))
            {
                return null;
            }
            Game_ItemRune rune = Game_Item.getPfb(Ex.toItemData(runeStr)[0]) as Game_ItemRune;
            string[] itemData = Ex.toItemData(_itemStr);
            Game_ItemEquip equip = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
            if (equip.rBindSkill.loaded == null)
            {
                return null;
            }
            Game_ItemEquip_Save save = Game_ItemEquip_Save.loadStr(itemData[1]);
            Game_RoleSkill skill = equip.rBindSkill.loaded.GetComponent<Game_RoleSkill>();
            // The skill used for the checks follows the same enchant rule as the display: option
            // index from the save, falling back to the bound skill when that enchant skill is not
            // loaded.
            if (Ex.isNotNull(save._enchant))
            {
                int enchantIndex;
                if (save._enchant == "true" || !int.TryParse(save._enchant, out enchantIndex))
                {
                    enchantIndex = 0;
                }
                if (equip.rEnchantSkill[enchantIndex].loaded != null)
                {
                    skill = equip.rEnchantSkill[enchantIndex].loaded.GetComponent<Game_RoleSkill>();
                }
            }
            // Type checks run only for runes with a type. The rune's types must appear in the
            // skill's allowed list and must not start with a forbidden prefix.
            if (Ex.isNotNull(rune.rRuneType))
            {
                if (!Ex.containWords(skill.rRuneTypeAllowed, rune.rRuneType, ' '))
                {
                    return "not_match";
                }
                if (Ex.isNotNull(skill.rRuneDontAllowed) && checkRuneDontAllowed(skill.rRuneDontAllowed.Split(' '), rune.name))
                {
                    return "not_match";
                }
            }
            // A singleton rune is refused if a rune of the same name is already placed, even in
            // the target slot.
            if (rune.rSingleton && checkRuneName(save._rune, rune.name))
            {
                return "singleton_rune";
            }
            // Collects slots whose rune shares a mutex word with the new rune, skipping same-name
            // runes. Two or more blocks placement. One blocks it unless it is the target, so with
            // a clash in slot 2, placing into slot 2 replaces that rune and placing into slot 0
            // returns "rune mutex slot : 2".
            List<int> mutexSlots = new List<int>(6);
            if (Ex.isNotNull(rune.rMutex))
            {
                for (int i = 0; i < save._rune.Length; ++i)
                {
                    string slotRune = save._rune[i];
                    if (slotRune == null || slotRune.Split('+')[0].Equals(rune.name))
                    {
                        continue;
                    }
                    Game_ItemRune other = Game_Item.getPfb(slotRune.Split('+')[0]) as Game_ItemRune;
                    if (other != null && Ex.hasMatchWords(other.rMutex, rune.rMutex, ' '))
                    {
                        mutexSlots.Add(i);
                    }
                }
            }
            if (mutexSlots.Count > 1)
            {
                return "rune mutex slot : " + mutexSlots[0].ToString();
            }
            if (mutexSlots.Count == 1 && slotIndex != mutexSlots[0])
            {
                return "rune mutex slot : " + mutexSlots[0].ToString();
            }
            // The old JSON's cache entry is dropped before the save is edited and serialized into
            // the new item string.
            Game_ItemEquip_Save.removeCache(itemData[1]);
            save._rune[slotIndex] = runeStr;
            string newItemStr = string.Format("{0}+{1}", itemData[0], JsonRW.saveStr(save));
            updateEquipAndPackForRace(newItemStr, false);

            // The slot is updated directly instead of through a full refresh: the rune icon shows,
            // the add mark hides and the recommendation is cleared.
            Ui_Desc_ItemEquip_RuneSlot slot = _runeSlots[slotIndex];
            slot._userData = runeStr;
            slot._recommendUserData = "";
            slot._icon.sprite = rune.rIcon;
            slot._icon.gameObject.SetActive(true);
            slot._add.SetActive(false);
            slot._textRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendRune(_itemStr, rune.name));
            slot.SetRecommendState("opaque");
            slot.SetIconTween(false);
            _saveData = save;
            return "ok";
        }

        /// <summary>
        /// Replaces the item string in its equipped group. If the item is in no group, only
        /// _itemStr changes.
        /// </summary>
        private void updateEquipAndPackForRace(string newItemStr, bool isNew = true)
        {
            int groupId = Game_SaveLoad.FindGroupEquipID(_itemStr);
            object[] equips = Game_SaveLoad.rwEquipsGroup(groupId);
            int equipIndex = Game_SaveLoad.isGroupEquiped(equips, _itemStr);
            if (groupId != -1)
            {
                // When the item is at index 0 and index 1 holds the same string, both entries are
                // replaced so they stay equal.
                if (equipIndex == 0)
                {
                    string first = equips[0] as string;
                    string second = equips[1] as string;
                    if (first == second)
                    {
                        equips[0] = newItemStr;
                        equips[1] = newItemStr;
                    }
                    else
                    {
                        equips[equipIndex] = newItemStr;
                    }
                }
                else
                {
                    equips[equipIndex] = newItemStr;
                }
                Game_SaveLoad.SetEquips(equips, groupId);
            }
            _itemStr = newItemStr;
        }

        /// <summary>
        /// Like addRuneForRace, but the item must be equipped or in a pack. A displaced rune goes
        /// back to the inventory, and the new rune is spent unless _isPreventCost is set.
        /// </summary>
        public string addRune(string runeStr, int slotIndex, bool _isPreventCost = false)
        {
            if (Ex.isNull(_itemStr))
            {
                return null;
            }
            bool isEquiped = Game_SaveLoad.isGroupEquiped(_itemStr) >= 0;
            bool isInPack = Game_SaveLoad.getItemNumInAnyGroup(_itemStr) > 0;
            if (!isEquiped && !isInPack)
            {
                return null;
            }
            Game_ItemRune rune = Game_Item.getPfb(Ex.toItemData(runeStr)[0]) as Game_ItemRune;
            string[] itemData = Ex.toItemData(_itemStr);
            Game_ItemEquip equip = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
            if (equip.rBindSkill.loaded == null)
            {
                return null;
            }
            Game_ItemEquip_Save save = Game_ItemEquip_Save.loadStr(itemData[1]);
            Game_RoleSkill skill = equip.rBindSkill.loaded.GetComponent<Game_RoleSkill>();
            if (Ex.isNotNull(save._enchant))
            {
                int enchantIndex;
                if (save._enchant == "true" || !int.TryParse(save._enchant, out enchantIndex))
                {
                    enchantIndex = 0;
                }
                if (equip.rEnchantSkill[enchantIndex].loaded != null)
                {
                    skill = equip.rEnchantSkill[enchantIndex].loaded.GetComponent<Game_RoleSkill>();
                }
            }
            if (Ex.isNotNull(rune.rRuneType))
            {
                if (!Ex.containWords(skill.rRuneTypeAllowed, rune.rRuneType, ' '))
                {
                    return "not_match";
                }
                if (Ex.isNotNull(skill.rRuneDontAllowed) && checkRuneDontAllowed(skill.rRuneDontAllowed.Split(' '), rune.name))
                {
                    return "not_match";
                }
            }
            if (rune.rSingleton && checkRuneName(save._rune, rune.name))
            {
                return "singleton_rune";
            }
            List<int> mutexSlots = new List<int>(6);
            if (Ex.isNotNull(rune.rMutex))
            {
                for (int i = 0; i < save._rune.Length; ++i)
                {
                    string slotRune = save._rune[i];
                    if (slotRune == null || slotRune.Split('+')[0].Equals(rune.name))
                    {
                        continue;
                    }
                    Game_ItemRune other = Game_Item.getPfb(slotRune.Split('+')[0]) as Game_ItemRune;
                    if (other != null && Ex.hasMatchWords(other.rMutex, rune.rMutex, ' '))
                    {
                        mutexSlots.Add(i);
                    }
                }
            }
            if (mutexSlots.Count > 1)
            {
                return "rune mutex slot : " + mutexSlots[0].ToString();
            }
            if (mutexSlots.Count == 1 && slotIndex != mutexSlots[0])
            {
                return "rune mutex slot : " + mutexSlots[0].ToString();
            }
            Game_ItemEquip_Save.removeCache(itemData[1]);
            // The rune already in the slot is returned before being overwritten, so replacing does
            // not lose it.
            if (Ex.isNotNull(save._rune[slotIndex]))
            {
                Game_SaveLoad.addItem(save._rune[slotIndex], 1, false);
            }
            save._rune[slotIndex] = runeStr;
            string newItemStr = string.Format("{0}+{1}", itemData[0], JsonRW.saveStr(save));
            updateEquipAndPack(newItemStr, false);
            // Spends the placed rune after the equipment is rewritten. _isPreventCost lets callers
            // that already took the rune skip this.
            if (!_isPreventCost)
            {
                Game_SaveLoad.addItem(runeStr, -1, true);
            }

            Ui_Desc_ItemEquip_RuneSlot slot = _runeSlots[slotIndex];
            slot._recommendUserData = null;
            slot._userData = runeStr;
            slot._icon.sprite = rune.rIcon;
            slot._add.SetActive(false);
            slot._icon.gameObject.SetActive(true);
            slot._textRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendRune(_itemStr, rune.name));
            slot.SetRecommendState("opaque");
            slot.SetIconTween(false);
            _saveData = save;
            return "ok";
        }

        /// <summary>
        /// Empties a slot in the equipped group's copy without returning the rune, then offers the
        /// next recommendation in that slot.
        /// </summary>
        public void removeRuneForRace(int slotIndex)
        {
            if (Ex.isNull(_itemStr))
            {
                return;
            }
            string[] itemData = Ex.toItemData(_itemStr);
            Game_ItemEquip_Save save = Game_ItemEquip_Save.loadStr(itemData[1]);
            Game_ItemEquip_Save.removeCache(itemData[1]);
            save._rune[slotIndex] = null;
            string newItemStr = string.Format("{0}+{1}", itemData[0], JsonRW.saveStr(save));
            updateEquipAndPackForRace(newItemStr, false);

            Ui_Desc_ItemEquip_RuneSlot slot = _runeSlots[slotIndex];
            slot._userData = null;
            slot._icon.sprite = null;
            slot._add.SetActive(true);
            slot._icon.gameObject.SetActive(false);
            _saveData = save;
            showRecommendInSlot(slotIndex);
        }

        /// <summary>
        /// Empties a slot and returns its rune to the inventory. If the item is no longer owned,
        /// the panel closes instead.
        /// </summary>
        public void removeRune(int slotIndex)
        {
            if (Ex.isNull(_itemStr))
            {
                return;
            }
            bool isEquiped = Game_SaveLoad.isGroupEquiped(_itemStr) >= 0;
            bool isInPack = Game_SaveLoad.getItemNumInAnyGroup(_itemStr) > 0;
            if (!isEquiped && !isInPack)
            {
                ui_destroy();
                return;
            }
            string[] itemData = Ex.toItemData(_itemStr);
            Game_ItemEquip_Save save = Game_ItemEquip_Save.loadStr(itemData[1]);
            Game_ItemEquip_Save.removeCache(itemData[1]);
            if (Ex.isNotNull(save._rune[slotIndex]))
            {
                Game_SaveLoad.addItem(save._rune[slotIndex], 1, false);
            }
            save._rune[slotIndex] = null;
            string newItemStr = string.Format("{0}+{1}", itemData[0], JsonRW.saveStr(save));
            updateEquipAndPack(newItemStr, false);

            Ui_Desc_ItemEquip_RuneSlot slot = _runeSlots[slotIndex];
            slot._userData = null;
            slot._icon.sprite = null;
            slot._icon.gameObject.SetActive(false);
            slot._add.SetActive(true);
            _saveData = save;
            showRecommendInSlot(slotIndex);
        }

        // 空出的符文槽显示下一个推荐符文
        private void showRecommendInSlot(int slotIndex)
        {
            if (!Vals_BDRecommendation.Inst.isRecommendEquip(_itemStr))
            {
                return;
            }
            List<string> recommendList = GetRecommendRuneList();
            foreach (Ui_Desc_ItemEquip_RuneSlot runeSlot in _runeSlots)
            {
                string data = runeSlot._recommendUserData as string;
                if (Ex.isNull(data))
                {
                    continue;
                }
                int index = recommendList.FindIndex((string val) => { return val == data; });
                if (index != -1)
                {
                    recommendList.RemoveAt(index);
                }
            }
            if (recommendList.Count <= 0)
            {
                return;
            }
            string recommendRune = recommendList[0];
            recommendList.RemoveAt(0);
            Game_Item gi = Game_Item.getPfb(recommendRune);
            if (gi == null || gi.rType != eItemType.rune)
            {
                return;
            }
            Ui_Desc_ItemEquip_RuneSlot slot = _runeSlots[slotIndex];
            slot._icon.sprite = gi.rIcon;
            slot._icon.gameObject.SetActive(true);
            slot._add.SetActive(false);
            slot._textRecommend.SetActive(true);
            // Recommendations are drawn translucent with an icon tween and kept in
            // _recommendUserData, which marks them as suggestions rather than placed runes.
            slot.SetRecommendState("lucency");
            slot.SetIconTween(true);
            slot._recommendUserData = recommendRune;
        }

        /// <summary>
        /// Places a rune in the first unlocked empty slot through addRune. It works only on the
        /// property page and returns "full" when no slot is free.
        /// </summary>
        public string autoPlaceRune(string runeStr)
        {
            if (Ex.isNull(_itemStr))
            {
                return null;
            }
            if (_page != 0)
            {
                return null;
            }
            string[] itemData = Ex.toItemData(_itemStr);
            if ((Game_Item.getPfb(itemData[0]) as Game_ItemEquip).rBindSkill.loaded == null)
            {
                return null;
            }
            Game_ItemEquip_Save save = Game_ItemEquip_Save.loadStr(itemData[1]);
            // Scans up to Check.getUnlockSlotNum slots and skips any slot whose lock mark is
            // active.
            int unlockNum = Check.getUnlockSlotNum(_equip, _saveData);
            for (int i = 0; i < unlockNum; ++i)
            {
                if (!_runeSlots[i]._lock.gameObject.activeSelf && Ex.isNull(save._rune[i]))
                {
                    return addRune(runeStr, i, false);
                }
            }
            return "full";
        }

        /// <summary>
        /// Writes a rewritten item back to where it lives. If it is neither equipped nor in a pack,
        /// the panel closes and _itemStr stays unchanged.
        /// </summary>
        private void updateEquipAndPack(string newItemStr, bool isNew = true)
        {
            int groupId = Game_SaveLoad.FindGroupEquipID(_itemStr);
            object[] equips = Game_SaveLoad.rwEquipsGroup(groupId);
            int equipIndex = Game_SaveLoad.isGroupEquiped(equips, _itemStr);
            bool isInPack = Game_SaveLoad.getItemNumInAnyGroup(_itemStr) > 0;
            if (groupId == -1 && !isInPack)
            {
                ui_destroy();
                return;
            }
            // Unequipped items are swapped in the pack: one copy of the old string is removed and
            // one of the new string added, with isNew passed as the add flag.
            if (groupId == -1)
            {
                Game_SaveLoad.addItem(_itemStr, -1, true);
                Game_SaveLoad.addItem(newItemStr, 1, isNew);
            }
            else
            {
                // When the item is at index 0 and index 1 holds the same string, both entries are
                // replaced so they stay equal.
                if (equipIndex == 0)
                {
                    string first = equips[0] as string;
                    string second = equips[1] as string;
                    if (first == second)
                    {
                        equips[0] = newItemStr;
                        equips[1] = newItemStr;
                    }
                    else
                    {
                        equips[equipIndex] = newItemStr;
                    }
                }
                else
                {
                    equips[equipIndex] = newItemStr;
                }
                Game_SaveLoad.SetEquips(equips, groupId);
            }
            _itemStr = newItemStr;
        }

		/// <summary>
		/// Frame of the last accepted buy click.
		/// </summary>
		private int frameCount;
        // 通币
        public void ui_btnBuyItem(int count)
        {
            if (frameCount + 3 > Time.frameCount)
            {

            }
            else
            {
                if (Game_SaveLoad.GetHandBookBuyEqNum() + count > Vals.Inst._exVals._handBookBuyEqNumMax)
                {
                    Ex.showTip(Ex.local("hint_handBookBuyEqMax"), Color.red);
                    return;
                }
                frameCount = Time.frameCount;
                if (_fromState == "handbook_seasonCoin")
                {
                    // Season price comes from the first season loot whose equipment list contains
                    // this equipment, and stays 0 when none does.
                    ObscuredInt cost = 0;
                    bool spBreak = false;
                    Data_SeasonLoot[] loots = Vals.Inst.rSeasonLoot;
                    for (int i = 0; i < Vals.Inst.rSeasonLoot.Length; ++i)
                    {
                        var eqs = Vals.Inst.getEquipLoots(loots[i]._loot, true);
                        foreach (var eq in eqs)
                        {
                            if (eq.loaded.name == _equip.name)
                            {
                                spBreak = true;
                                cost = (ObscuredInt)loots[i]._cost;
                                break;
                            }
                        }
                        if (spBreak)
                        {
                            break;
                        }
                    }
                    cost *= count;
                    if (cost > Game_SaveLoad.rwSeasonCoin)
                    {
                        Ex.showTip(Ex.local("hint_leakOfSeasonCoins"), Color.yellow, true);
                        return;
                    }
                    // Balance is checked again when the purchase runs, because it runs inside the
                    // login check callback. Copies are made at the level and quality of _saveData.
                    Action doBuy = () =>
                    {
                        if (Game_SaveLoad.rwSeasonCoin < (int)cost)
                            return;
                        Game_SaveLoad.rwSeasonCoin -= (int)cost;
                        Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.ExpendSeasonCoin, 1);
                        string[] sp = Ex.toItemData(_itemStr);
                        for (int i = 0; i < count; i++)
                        {
                            // Each copy is a freshly generated equipment of the handbook kind. The
                            // game is saved once after the loop.
                            Game_SaveLoad.addItem(Game_ItemEquip.genNewEquip(sp[0], _saveData._lv, _saveData._quality, "", null, null, false, 0, false,true, GenEquipType.HandBook), 1, true);
                        }

                        Game_SaveLoad.AddHandBookBuyEqNum(count);
                        Game_SaveLoad.save();
                        Game_ExFunc.sendGa("ExResource", new string[] { "seasonCoinBuy", sp[0], string.Format("{0}_lv{1}_{2}", Game_SaveLoad.rwRoleId, Game_SaveLoad.rwRoleLv, Ex_DataNetOp.getServerName()), count.ToString() });
                        Ex.showTip(Ex.local("hint_coinBuySuccess"), Color.green);
                        if (Glb<Ui_Backpack>.hasInst)
                        {
                            Glb<Ui_Backpack>.Inst.refresh();
                        }
                        if (Glb<Ui_HandBook>.hasInst)
                        {
                            Glb<Ui_HandBook>.Inst.refreshCostColor();
                        }

                        if (Glb<Ui_HandBook>.hasInst)
                        {
                            Glb<Ui_HandBook>.Inst.RefreshBuyEqNum();
                        }

                        if (Game_SaveLoad.rwOnActiveSeasonAchv != null)
                        {
                            Game_SaveLoad.rwOnActiveSeasonAchv();
                        }

                        refreshSeasonCoin();
                    };
                    Ex_DataNetOp.checkIsLogin(() =>
                    {
                        doBuy();
                    });
                }
                else
                {
                    // Coin price depends on the handbook's break type and on the quality and level
                    // in _saveData, which may be a previewed quality at level 1.
                    breakItemType breakType = breakItemType.none;
                    if (Glb<Ui_HandBook>.hasInst)
                    {
                        breakType = Glb<Ui_HandBook>.Inst.getBreakType();
                    }
                    ObscuredInt cost = Vals_Breakup.Inst.getEquipBuyCoin(breakType, _saveData._quality, _saveData._lv);
                    cost *= count;
                    if (Game_SaveLoad.rwCoin < (int)cost)
                    {
                        Ex.showTip(Ex.local("hint_leakOfCoins"), Color.yellow, true);
                        return;
                    }
                    Action doBuy = () =>
                    {
                       // Skips the purchase if the panel has been hidden or disabled before the
                       // login check calls back.
                       if (!this.isActiveAndEnabled)
                            return;
                        
                        if (Game_SaveLoad.rwCoin < (int)cost)
                            return;
                        Game_SaveLoad.rwCoin -= (int)cost;
                        string[] sp = Ex.toItemData(_itemStr);
                        for (int i = 0; i < count; i++)
                        {
                            Game_SaveLoad.addItem(Game_ItemEquip.genNewEquip(sp[0], _saveData._lv, _saveData._quality, "", null, null, false, 0, false, true, GenEquipType.HandBook), 1, true);
                        }

                        Game_SaveLoad.AddHandBookBuyEqNum(count);
                        Game_SaveLoad.save();
                        Game_ExFunc.sendGa("ExResource", new string[] { "coinBuy", sp[0], string.Format("{0}_lv{1}_{2}", Game_SaveLoad.rwRoleId, Game_SaveLoad.rwRoleLv, Ex_DataNetOp.getServerName()), count.ToString() });
                        Ex.showTip(Ex.local("hint_coinBuySuccess"), Color.green);
                        if (Glb<Ui_Backpack>.hasInst)
                        {
                            Glb<Ui_Backpack>.Inst.refresh();
                        }
                        if (Glb<Ui_HandBook>.hasInst)
                        {
                            Glb<Ui_HandBook>.Inst.refreshCostColor();
                        }

                        if (Glb<Ui_HandBook>.hasInst)
                        {
                            Glb<Ui_HandBook>.Inst.RefreshBuyEqNum();
                        }

                        refreshCoins();
                        Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.handbookExchange, 0, -1, 1);
                    };
                    Ex_DataNetOp.checkIsLogin(() =>
                    {
                        doBuy();
                    });
                }
            }
        }

        public void ui_btnSelected()
        {
            // Runs the selection callback, then hides the panel through ui_destroy.
            _onSelected?.Invoke();
            ui_destroy();
        }
		#region Lock Logic

		[Header("——装备锁——")]
		[SerializeField]
		private Image _ImgLock;

		[SerializeField]
		private Sprite[] _lockIcons;

		/// <summary>
		/// Toggles the lock flag of an equipment in the Equip group. The Ex.findIndex lookup must
		/// find _itemStr, and the Ex.isLocked("lockitem", 0.2f) check can stop the toggle.
		/// </summary>
		public void ui_btnLockItem()
        {
			if (rIsLockMode)
				return;

			if (Ex.findIndex<string>(Game_SaveLoad.getGroupItems(ItemGroup.Equip, null), (string val) => { return val == _itemStr; }) < 0)
			{
				return;
			}

			if (Ex.isLocked("lockitem", 0.2f))
			{
                return;
			}

            string oldItemStr = _itemStr;
			var itemData = Ex.toItemData(_itemStr);
			var save = Game_ItemEquip_Save.loadStr(itemData[1]);
            // The flag is flipped from _saveData's value and written into a fresh parse of the
            // item string. The panel then rewrites the item, saves the game and refreshes the
            // other item panels.
            save._isLocked = !_saveData._isLocked;
            Game_ItemEquip_Save.removeCache(itemData[1]);
			string newItemStr = string.Format("{0}+{1}", itemData[0], JsonRW.saveStr(save));
			UiEvt.glb_updateItem(oldItemStr, newItemStr);

			updateEquipAndPack(newItemStr, false);
			_saveData = save;
			refresh();
			Game_SaveLoad.save();

			if (Glb<Ui_EquipChange>.hasInst)
			{
				Glb<Ui_EquipChange>.Inst.refresh();
			}
			if (Glb<Ui_Backpack>.hasInst)
			{
				Glb<Ui_Backpack>.Inst.refresh();
			}
			if (Glb<Ui_Desc_ItemBook>.hasInst)
			{
				Glb<Ui_Desc_ItemBook>.Inst.refresh();
			}
		}
		#endregion
		/// <summary>
		/// Shows the lock icon outside lock mode: sprite 1 when the item is locked, sprite 0 when
		/// it is not.
		/// </summary>
		private void refreshLock()
        {
            if (_ImgLock != null)
            {
                if (rIsLockMode)
                {
					Ex_GameObject.to(_ImgLock.gameObject, false);
					return;
                }

				Ex_GameObject.to(_ImgLock.gameObject, true);
				_ImgLock.sprite = _lockIcons[_saveData._isLocked ? 1 : 0];
				_ImgLock.SetNativeSize();
			}
		}

		/// <summary>
		/// Handles "showPlaceHint" messages, whose second element is the dragged item string. It
		/// returns null for every message.
		/// </summary>
		public override object onMsg(params object[] rawData)
		{
			switch (Ex.getVal<string>(rawData, 0, ""))
			{
				case "showPlaceHint":
					{
						string newItemStr = Ex.getVal<string>(rawData, 1, "");
						this.showPlaceHint(newItemStr);
					}
					break;
				default:
					break;
			}
			return null;
		}

        private Action _onClose;
        private Action _onSelected;

        /// <summary>
        /// Shows the floating description for a placed rune, or for the recommended rune generated
        /// at level 1. It does nothing for empty slots or while Check.isLockEquip is true.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData, Ui_Desc_ItemEquip_RuneSlot runeSlot)
        {
            if (Check.isLockEquip())
                return;
            if (runeSlot._userData == null && runeSlot._recommendUserData == null)
            {
                return;
            }
            string runeStr = runeSlot._userData as string;
            if (Ex.isNull(runeStr))
            {
                runeStr = Game_ItemRune.genNewRune(runeSlot._recommendUserData as string, 1);
            }
            if (Ex.isNull(runeStr))
            {
                return;
            }
            _runeDescRoot.gameObject.SetActive(true);
            _runeDescRoot.position = runeSlot.transform.position;

            string[] runeData = runeStr.Split('+');
            Game_ItemRune rune = Game_Item.getPfb(runeData[0]) as Game_ItemRune;
            // Part 2 of the rune string is the level (default 1) and part 3 the experience
            // (default 0). Both feed the rune upgrade info whose index 2 fills the bar.
            int runeLevel = Ex.getVal<int>(runeData, 2, 1);
            int runeExpVal = Ex.getVal<int>(runeData, 3, 0);
            _runeIcon.sprite = rune.rIcon;
            Ex.textSetLocal(_runeName, rune.rGameName, LangPack.rFontL);
            Ex.textSet(_runeLv, string.Format("Lv{0}", runeLevel), LangPack.rFontL);
            object[] upgradeInfo = Vals.Inst.getRuneUpgradeInfo(runeLevel, runeExpVal, 0, rune.rIsRuneforced);
            _runeExp.fillAmount = Ex.getVal<float>(upgradeInfo, 2, 0f);

            StringBuilder typeNames = new StringBuilder();
            // Rune types are listed by their tag names. An empty type list shows the "all" tag
            // name.
            string[] types = rune.rRuneType.Split(' ');
            if (types.Length < 1 || Ex.isNull(types[0]))
            {
                string tagName = string.Format("{0}", Vals.Inst.getRuneTagName("all"));
                typeNames.Append(Ex.local(tagName));
            }
            else
            {
                for (int i = 0; i < types.Length; ++i)
                {
                    if (typeNames.Length > 0)
                    {
                        typeNames.Append(' ');
                    }
                    string tagName = string.Format("{0}", Vals.Inst.getRuneTagName(types[i]));
                    typeNames.Append(Ex.local(tagName));
                }
            }
            Ex.textSet(_runeTypes, typeNames.ToString(), LangPack.rFontS);
            // Uses the description for the rune's level, rLvDesc[level - 1], falling back to rDesc
            // when that entry is missing.
            string desc = Ex.getVal<string>(rune.rLvDesc, Ex.max(runeLevel, 1) - 1, rune.rDesc);
            Ex.textSetLocal(_runeDesc, desc, LangPack.rFontS);
        }

        public void OnPointerUp(PointerEventData eventData, Ui_Desc_ItemEquip_RuneSlot runeSlot)
        {
            if (Check.isLockEquip())
                return;
            _runeDescRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Drops on a slot are ignored while the warehouse is open. While equipment is locked, a
        /// tip is shown instead of passing the drop to UiEvt.
        /// </summary>
        public void OnDrop(PointerEventData eventData, Ui_Desc_ItemEquip_RuneSlot runeSlot)
        {
            if (Glb<Ui_WareHouse>.hasInst)
            {
                return;
            }
            if (Check.isLockEquip())
            {
                Ex.showTip(Ex.local("tip_breakup_lockItem"), Color.yellow);
                return;
            }
            UiEvt.onDrop(eventData.pointerDrag, runeSlot.gameObject);
        }

        /// <summary>
        /// The drag visual follows the pointer, converted into this panel's rect with the game
        /// camera. Panels opened with a close callback do not allow dragging.
        /// </summary>
        public void OnDrag(PointerEventData eventData, Ui_Desc_ItemEquip_RuneSlot runeSlot)
        {
            if (Check.isLockEquip())
                return;
            if (_onClose != null)
                return;
            if (runeSlot._icon.sprite == null)
                return;
            if (Glb<Ui_WareHouse>.hasInst)
                return;
            Camera cam = Glb<Game_CamMgr>.Inst.rCam;
            _dragTrans.anchoredPosition = Ex.screenToUi(eventData.position, cam, rRectTrans);
        }

        /// <summary>
        /// Only placed runes can be dragged, not recommendations. The slot icon is dimmed to 30%
        /// alpha until OnEndDrag restores it.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData, Ui_Desc_ItemEquip_RuneSlot runeSlot)
        {
            if (runeSlot._userData == null)
                return;
            if (Check.isLockEquip())
                return;
            if (_onClose != null)
                return;
            if (runeSlot._icon.sprite == null)
                return;
            if (Glb<Ui_WareHouse>.hasInst)
                return;
            _dragTrans.gameObject.SetActive(true);
            _dragImg.sprite = runeSlot._icon.sprite;
            _dragImg.SetNativeSize();
            _dragImgShadow.sprite = runeSlot._icon.sprite;
            _dragImgShadow.SetNativeSize();
            runeSlot._icon.color = new Color(1f, 1f, 1f, 0.3f);
        }

        public void OnEndDrag(PointerEventData eventData, Ui_Desc_ItemEquip_RuneSlot runeSlot)
        {
            if (Check.isLockEquip())
                return;
            if (_onClose != null)
                return;
            _dragTrans.gameObject.SetActive(false);
            runeSlot._icon.color = Color.white;
        }

		/// <summary>
		/// An item dropped on the panel itself is passed to UiEvt with the panel as target, except
		/// in lock mode or while equipment is locked.
		/// </summary>
		public void OnDrop(PointerEventData eventData)
        {
            if (Check.isLockEquip())
                return;
            if (_isLockMode)
            {
                return;
            }

            UiEvt.onDrop(eventData.pointerDrag, this.gameObject);
        }

        public void OnPointerDown(PointerEventData eventData, Ui_Desc_ItemEquip_EnchantSlot enchantSlot)
        {
            string runeItem = enchantSlot._userData as string;
            if (string.IsNullOrEmpty(runeItem))
            {
                return;
            }
        }

        /// <summary>
        /// Clears previous hints, then, if the dragged item is a rune that fits the shown skill,
        /// highlights its type tags. Unlocked occupied slots get _placeHint and unlocked empty
        /// slots _placeHintNone.
        /// </summary>
        private void showPlaceHint(string dragItemStr)
        {
            foreach (Ui_Desc_ItemEquip_RuneSlot slot in _runeSlots)
            {
                slot._placeHint.gameObject.SetActive(false);
                slot._placeHintNone.gameObject.SetActive(false);
            }
            showRuneTagHint(false);
            if (Ex.isNull(dragItemStr) || _isLockMode)
            {
                return;
            }
            Game_Item gi = Game_Item.getPfb(Ex.toItemData(dragItemStr)[0]);
            if (gi.rType != eItemType.rune)
            {
                return;
            }
            Game_ItemRune rune = gi as Game_ItemRune;
            Game_ItemEquip ge = Game_Item.getPfb(Ex.toItemData(_itemStr)[0]) as Game_ItemEquip;
            if (ge == null)
            {
                return;
            }

			GameObject go = ge.rBindSkill.loaded;
			Game_ItemEquip_Save saveData = Game_ItemEquip_Save.loadStr(Ex.toItemData(_itemStr)[1]);
			if (saveData._enchant.isNotNull())
			{
				int enchantIndex;
				if (saveData._enchant == "true" || !int.TryParse(saveData._enchant, out enchantIndex))
				{
					enchantIndex = 0;
				}

				if (ge.rEnchantSkill[enchantIndex].loaded != null)
					go = ge.rEnchantSkill[enchantIndex].loaded;
			}
			
            if (go == null)
            {
                return;
            }
            Game_RoleSkill rs = go.GetComponent<Game_RoleSkill>();
            if (!Ex.containWords(rs.rRuneTypeAllowed, rune.rRuneType, ' '))
            {
                return;
            }
            if ( rs.rRuneDontAllowed.isNotNull() && checkRuneDontAllowed(rs.rRuneDontAllowed.Split(' '), rune.name))
            {
                return;
            }
            showRuneTagHint(true, rune.rRuneType.Split(' '));
            foreach (Ui_Desc_ItemEquip_RuneSlot slot in _runeSlots)
            {
                slot._placeHint.gameObject.SetActive(!slot._lock.gameObject.activeSelf && slot._userData != null);
                slot._placeHintNone.gameObject.SetActive(!slot._lock.gameObject.activeSelf && slot._userData == null);
            }
        }

        /// <summary>
        /// True when a placed rune's name, the part before the first '+', equals checkRune. Empty
        /// entries are skipped.
        /// </summary>
        private bool checkRuneName(string[] runes, string checkRune)
        {
            foreach (string rune in runes)
            {
                if (Ex.isNull(rune))
                {
                    continue;
                }
                if (rune.Split('+')[0].Equals(checkRune))
                {
                    return true;
                }
            }
            return false;
        }

        private bool checkRuneDontAllowed(string[] runes, string checkRune)
        {
            // Matching is by prefix: a forbidden entry "fire" blocks a rune named "fire_big".
            foreach (string rune in runes)
            {
                // 不可镶嵌符文前缀
                if (Ex.isNull(rune))
                {
                    continue;
                }
                string runePrefix = rune.Split('+')[0];
                if (checkRune.StartsWith(runePrefix))
                {
                    return true;
                }
            }
            return false;
        }

		public void ui_tabEnchantLocked()
		{
		}
		// 当为「符文」界面时，返回游戏词条按钮对应坐标系下的点
		public Vector3 getRuneTagPos()
        {
            if (_page != 0)
            {
                return Vector3.zero;
            }
            return _runeTags[0].transform.parent.position;
        }

        /// <summary>
        /// Position of the rune frame on the property page, or Vector3.zero on other pages.
        /// </summary>
        public Vector3 getRuneRectPos()
        {
            if (_page != 0)
            {
                return Vector3.zero;
            }
            return _runeFrame.transform.position;
        }

		/// <summary>
		/// Fills the buy section with season-coin prices, using the same loot lookup as
		/// ui_btnBuyItem. The ten-copy price is price × 10.
		/// </summary>
		private void refreshSeasonCoin()
		{
			ObscuredInt cost = 0;
			bool spBreak = false;
			Data_SeasonLoot[] loots = Vals.Inst.rSeasonLoot;
			for (int i = 0; i < Vals.Inst.rSeasonLoot.Length; ++i)
			{
				var eqs = Vals.Inst.getEquipLoots(loots[i]._loot, true);
				foreach (var eq in eqs)
				{
					if (eq.loaded.name == _equip.name)
					{
						spBreak = true;
						cost = (ObscuredInt)loots[i]._cost;
						break;
					}
				}
				if (spBreak)
				{
					break;
				}
			}

			_coinIcon.sprite = _coinSp[1];
			_lockCoinIcon.sprite = _coinSp[1];
			_coinIcon.SetNativeSize();
			_lockCoinIcon.SetNativeSize();
			_coinIcon.color = Color.white;

			_coinTenIcon.sprite = _coinSp[1];
			_lockCoinTenIcon.sprite = _coinSp[1];
			_coinTenIcon.SetNativeSize();
			_lockCoinTenIcon.SetNativeSize();
			_coinTenIcon.color = Color.white;


			Ex.textSet(_coinCost, string.Format("{0}", cost));
			Ex.textSet(_coinCost_lock, string.Format("{0}", cost));

			Ex.textSet(_coinCostTen, string.Format("{0}", (int)cost * 10));
			Ex.textSet(_coinCostTen_lock, string.Format("{0}", (int)cost * 10));

			// Each button and its locked twin use opposite conditions. With price 50, 400 coins
			// and 95 of 100 purchases used, the single buy is active (400 ≥ 50, 96 ≤ 100) and the
			// ten buy is locked (400 < 500).
			Ex_GameObject.to(_btnBuy, Game_SaveLoad.rwSeasonCoin >= (int)cost && Game_SaveLoad.GetHandBookBuyEqNum()+1 <= Vals.Inst._exVals._handBookBuyEqNumMax);
			Ex_GameObject.to(_btnBuy_lock, Game_SaveLoad.rwSeasonCoin < (int)cost || Game_SaveLoad.GetHandBookBuyEqNum() + 1 > Vals.Inst._exVals._handBookBuyEqNumMax);

			Ex_GameObject.to(_btnBuyTen, Game_SaveLoad.rwSeasonCoin >= (int)cost*10 && Game_SaveLoad.GetHandBookBuyEqNum() + 10 <= Vals.Inst._exVals._handBookBuyEqNumMax);
			Ex_GameObject.to(_btnBuyTen_lock, Game_SaveLoad.rwSeasonCoin < (int)cost*10 || Game_SaveLoad.GetHandBookBuyEqNum() + 10 > Vals.Inst._exVals._handBookBuyEqNumMax);

			_btnBg.gameObject.SetActive(false);
		}
		/// <summary>
		/// Fills the buy section with coin prices from the breakup config for the handbook's break
		/// type and the current quality and level.
		/// </summary>
		private void refreshCoins()
        {
			_coinIcon.sprite = _coinSp[0];
            _coinIcon.color = _coinColor;
            _coinIcon.SetNativeSize();
            _lockCoinIcon.sprite = _coinSp[0];
            _lockCoinIcon.SetNativeSize();

            breakItemType breakType = breakItemType.none;
            if (Glb<Ui_HandBook>.hasInst)
            {
                breakType = Glb<Ui_HandBook>.Inst.getBreakType();
            }
            ObscuredInt cost = Vals_Breakup.Inst.getEquipBuyCoin(breakType, _saveData._quality, _saveData._lv);

            Ex.textSet(_coinCost, string.Format("{0}", cost));
            Ex.textSet(_coinCost_lock, string.Format("{0}", cost));

            Ex.textSet(_coinCostTen, string.Format("{0}", (int)cost * 10));
            Ex.textSet(_coinCostTen_lock, string.Format("{0}", (int)cost * 10));

            Ex_GameObject.to(_btnBuy, Game_SaveLoad.rwCoin >= (int)cost && Game_SaveLoad.GetHandBookBuyEqNum() + 1 <= Vals.Inst._exVals._handBookBuyEqNumMax);
            Ex_GameObject.to(_btnBuy_lock, Game_SaveLoad.rwCoin < (int)cost || Game_SaveLoad.GetHandBookBuyEqNum() + 1 > Vals.Inst._exVals._handBookBuyEqNumMax);

            Ex_GameObject.to(_btnBuyTen, Game_SaveLoad.rwCoin >= (int)cost*10 && Game_SaveLoad.GetHandBookBuyEqNum() + 10 <= Vals.Inst._exVals._handBookBuyEqNumMax);
            Ex_GameObject.to(_btnBuyTen_lock, Game_SaveLoad.rwCoin < (int)cost*10 || Game_SaveLoad.GetHandBookBuyEqNum() + 10 > Vals.Inst._exVals._handBookBuyEqNumMax);

            _btnBg.gameObject.SetActive(true);
        }

        /// <summary>
        /// Whether the quality list is expanded. ClickSelectQualityBtn uses it to toggle.
        /// </summary>
        private bool _isShowSelectQualityView;//是否展示选择品质
        //刷新选择品质显示
        private void refreshSelectQuality()
        {
            if (_selectQuality == null)
            {
                return;
            }

            if(Glb<Ui_HandBook>.hasInst)
            {
                if (Glb<Ui_HandBook>.Inst.getBreakType() != breakItemType.normal)
                {
                    _selectQuality.gameObject.SetActive(false);
                    return;
                }

                DOTween.timeScale = 1f;

                _selectQualityMask.gameObject.SetActive(false);
                _selectQualityBg.gameObject.SetActive(true);
                _selectQualityBg.Change(_saveData._quality.ToString());
                _selectQualityItemRoot.anchoredPosition = new Vector2(_selectQualityItemRoot.anchoredPosition.x, 0f);
                _selectQualityBtn.GetChild(0).transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                _selectQualityBtn.anchoredPosition = _selectQualityBtnPos;
                List<eItemQuality> getQualityList = new List<eItemQuality>();               //已获得的品质
                List<eItemQuality> notGetQualityList = new List<eItemQuality>();            //未获得的品质
                CfgHandbook cfgHandbook = Vals.Inst.getHandbookCfg(HandbookType.Main);      //获取图鉴编辑器的数据
                int handbookProgress = Game_SaveLoad.rwEndlessRecordLevel;                  //图鉴进度
                for (int i = 0; i < cfgHandbook._handbookGroups.Length; i++)
                {
                    for (int j = 0; j < cfgHandbook._handbookGroups[i]._handbookCfgs.Length; j++)
                    {
                        // A handbook entry's drop quality counts as obtained when the recorded
                        // progress + 1 reaches its key level id.
                        if (handbookProgress + 1 < cfgHandbook._handbookGroups[i]._handbookCfgs[j]._keyLevelId)//未解锁
                        {
                            if (!notGetQualityList.Contains(cfgHandbook._handbookGroups[i]._handbookCfgs[j]._itemCfg._dropItemQuality) && !getQualityList.Contains(cfgHandbook._handbookGroups[i]._handbookCfgs[j]._itemCfg._dropItemQuality))
                            {
                                notGetQualityList.Add(cfgHandbook._handbookGroups[i]._handbookCfgs[j]._itemCfg._dropItemQuality);
                            }
                        }
                        else
                        {
                            if (!getQualityList.Contains(cfgHandbook._handbookGroups[i]._handbookCfgs[j]._itemCfg._dropItemQuality))
                            {
                                getQualityList.Add(cfgHandbook._handbookGroups[i]._handbookCfgs[j]._itemCfg._dropItemQuality);
                            }
                        }
                    }
                }

                getQualityList.Sort();
                notGetQualityList.Sort();
                foreach (var v in _selectQualityItemList)
                {
                    v.gameObject.SetActive(false);
                }
                int idx = 0;
                _selectQualityItem.gameObject.SetActive(false);
                // Items are taken from the pool or instantiated, and each is moved to sibling
                // index 1, so the last one placed comes first: obtained qualities end up above
                // locked ones, each in ascending order.
                for (int i = notGetQualityList.Count - 1; i >= 0; i--)
                {
                    if (idx >= _selectQualityItemList.Count)
                    {
                        Ui_Desc_ItemEquip_Smelt_SelectQualityItem item = Instantiate<Ui_Desc_ItemEquip_Smelt_SelectQualityItem>(_selectQualityItem, _selectQualityItemRoot);
                        _selectQualityItemList.Add(item);
                    }
                    var selectitem = _selectQualityItemList[idx];
                    selectitem._uiState.Change(notGetQualityList[i].ToString());
                    selectitem._uiState.Change("lock");
                    selectitem._quality = notGetQualityList[i];
                    selectitem._isLock = true;
                    selectitem.transform.SetSiblingIndex(1);
                    Button btn = selectitem.uiButton("bg");
                    // Listeners are replaced because pooled items are reused across refreshes.
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(() =>
                    {
                        ClickSelectQualityItem(selectitem);
                    });
                    selectitem.gameObject.SetActive(true);
                    idx++;
                }
                for (int i = getQualityList.Count - 1; i >= 0; i--)
                {
                    if (idx >= _selectQualityItemList.Count)
                    {
                        Ui_Desc_ItemEquip_Smelt_SelectQualityItem item = Instantiate<Ui_Desc_ItemEquip_Smelt_SelectQualityItem>(_selectQualityItem, _selectQualityItemRoot);
                        _selectQualityItemList.Add(item);
                    }
                    var selectitem = _selectQualityItemList[idx];
                    selectitem._uiState.Change(getQualityList[i].ToString());
                    // The current quality is marked selected and remembered, so a later click can
                    // reset its look.
                    if (getQualityList[i] == _saveData._quality)
                    {
                        selectitem._uiState.Change("select");
                        _curSelectQualityItem = selectitem;
                    }
                    selectitem._quality = getQualityList[i];
                    selectitem._isLock = false;
                    selectitem.transform.SetSiblingIndex(1);
                    Button btn = selectitem.uiButton("bg");
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(() =>
                    {
                        ClickSelectQualityItem(selectitem);
                    });
                    selectitem.gameObject.SetActive(true);
                    idx++;
                }
                _selectQuality.gameObject.SetActive(true);
            }
            else
            {
                _selectQuality.gameObject.SetActive(false);
            }
            
        }

        /// <summary>
        /// Previews another quality by changing _saveData in place. The first preview records the
        /// original quality and level and drops the cache entry. Choosing the original again
        /// restores both, and any other quality sets level 1.
        /// </summary>
        public void ClickSelectQualityItem(Ui_Desc_ItemEquip_Smelt_SelectQualityItem selectitem)
        {
            if (selectitem._isLock)
            {
                Ex.showTip(Ex.local("hint_selectQualityItem_lock"), Color.red);
                return;
            }
            //记录预览之前的数据，若选择的品质相同会恢复之前的预览数据
            if (_oldSaveQuality == -1)
            {
                _oldSaveQuality = (int)_saveData._quality;
                _oldSaveLv = _saveData._lv;
                Game_ItemEquip_Save.removeCache(Ex.toItemData(_itemStr)[1]);
            }
            if (_oldSaveQuality == (int)selectitem._quality)
            {
                //恢复数据
                _saveData._quality = (eItemQuality)_oldSaveQuality;
                _saveData._lv = _oldSaveLv;
            }
            else
            {
                _saveData._quality = selectitem._quality;
                _saveData._lv = 1;
            }
            if (_curSelectQualityItem != null)
            {
                _curSelectQualityItem._uiState.Change(_curSelectQualityItem._quality.ToString());
            }
            selectitem._uiState.Change("select");
            _selectQualityBg.Change(_saveData._quality.ToString());
            _curSelectQualityItem = selectitem;
            CloseSelectQualityView();
        }

        public void ClickSelectQualityBtn()
        {
            if (_isShowSelectQualityView)
            {
                CloseSelectQualityView();
            }
            else
            {
                ShowSelectQualityView();
            }
        }

        /// <summary>
        /// Expands the picker: the mask height becomes the sum of the active item heights, the list
        /// slides up to that height minus 20 and the button follows, over 0.2 seconds of unscaled
        /// time.
        /// </summary>
        public void ShowSelectQualityView()
        {
            refreshSelectQuality();

            _selectQualityBg.gameObject.SetActive(false);
            _selectQualityMask.gameObject.SetActive(true);

            _isShowSelectQualityView = true;
            float height = 0;
            for (int i = 0; i < _selectQualityItemRoot.childCount; i++)
            {
                RectTransform rt = _selectQualityItemRoot.GetChild(i) as RectTransform;
                if (rt.gameObject.activeSelf)
                {
                    height += rt.sizeDelta.y;
                }
            }
            _selectQualityMask.sizeDelta = new Vector2(_selectQualityMask.sizeDelta.x, height);
            Vector2 pos = new Vector2(_selectQualityItemRoot.anchoredPosition.x, height - 20f);
            Vector2 btnPos = new Vector2(_selectQualityBtnPos.x, _selectQualityBtnPos.y + pos.y - 10);
            _selectQualityItemRoot.DOKill(true);
            _selectQualityItemRoot.DOAnchorPos(pos, 0.2f).SetUpdate(true).SetEase(Ease.Linear);
            _selectQualityBtn.DOKill(true);
            _selectQualityBtn.GetChild(0).transform.localEulerAngles =Vector3.zero;
            _selectQualityBtn.DOAnchorPos(btnPos, 0.2f).SetUpdate(true).SetEase(Ease.Linear);
        }

        /// <summary>
        /// Collapses the picker. When the slide ends, init re-runs with the previewed save at
        /// layout position 1.
        /// </summary>
        public void CloseSelectQualityView()
        {
            _isShowSelectQualityView = false;
            _selectQualityItemRoot.DOKill(true);
            _selectQualityItemRoot.DOAnchorPos(new Vector2(_selectQualityItemRoot.anchoredPosition.x, 0f), 0.1f).SetUpdate(true).SetEase(Ease.Linear).OnComplete(() =>
            {
                _selectQualityMask.gameObject.SetActive(false);
                _selectQualityBg.gameObject.SetActive(true);
                //显示预览数据
                Action cb = _onClose;
                _onClose = null;
                int oldQuality = _oldSaveQuality;
                int oldLv = _oldSaveLv;
                init(_itemStr, _fromState, _equip, _saveData, _page, cb, _isLockMode, 1, _isIndependence,false, _fromRole);
                _oldSaveQuality = oldQuality;
                _oldSaveLv = oldLv;
                refreshCoins();
            });

            _selectQualityBtn.DOKill(true);
            _selectQualityBtn.GetChild(0).transform.localEulerAngles =new Vector3(0f, 0f, 180f);
            _selectQualityBtn.DOAnchorPos(_selectQualityBtnPos, 0.1f).SetUpdate(true).SetEase(Ease.Linear);
        }

        // 展示技巧推荐
        public void showBdRecommend()
        {
			// Shows a tip naming the unlock requirement while the recommendation feature is
			// locked. The item must be an equipment.
			if (!Check.isBDRecommendationUnlocked())
			{
				Ex.showTip(string.Format(Ex.local("hint_menu_functionLock"), Ex.local("ui_functionName_bdRecommendation"), Vals.Inst._exVals._unlockBDRecommendationOnClear), Color.red);
				return;
			}

			if (Ex.isNull(_itemStr))
            {
                return;
            }

            // 打开bd推荐界面
            string[] itemData = Ex.toItemData(_itemStr);
            Game_Item gi = Game_Item.getPfb(itemData[0]);
            if (gi == null)
            {
                return;
            }
            if (gi.rType != eItemType.equip)
            {
                return;
            }

            // Opens the recommendation list for this equipment through the global UI reference,
            // then hides this panel and closes the other descriptions and, when the backpack is
            // open, the breakup panel.
            Vals.Inst._ui_refs._uiBDRecommendation.loaded.glbInst().GetComponent<Ui_BDRecommendation>().ShowList(itemData[0]);
            _panelMainProp.gameObject.SetActive(false);
            _panelEnchant.gameObject.SetActive(false);
            ui_destroy();

            Game_ExFunc.closeAllDesc();
			if (Glb<Ui_Backpack>.hasInst)
			{
				if (Glb<Ui_ItemBreakup>.hasInst)
				{
					Glb<Ui_ItemBreakup>.Inst.ui_destroy();
				}
			}
		}


	}


}
