/*
 * A UI slot that shows one item from a serialized item string and forwards pointer and drag events
 * to callbacks set by its owner. Refresh parses the string and resets every visual to a neutral
 * state. For equipment it then applies the enchant overlay, the level text or max hint, the
 * quality frame, the rune icons and the legendary effects, in that order. The enchant overlay
 * image and the legendary effect objects are never destroyed here; they are parked in per-instance
 * stacks and reused on later refreshes. Dragging refreshes the shared "onSlotClick" input lock,
 * and OnPointerClick returns early while that lock reports locked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CommonCode;

namespace JalmeDex
{
    public class Ui_LegendProp_EquipSlot : MonoBehaviour,
        IPointerClickHandler,
        IDropHandler,
        IBeginDragHandler,
        IEndDragHandler,
        IDragHandler
    {
        public Image _bgQua;
        public Image _icon;
        public Image _iconShadow;
        public Text _textLv;
        public Image _hintMax;
        public Image[] _runes;
        public Button _btnPropList;

        /// <summary>
        /// Parsed from _userData by Refresh: index 0 is the item id looked up with
        /// Game_Item.getPfb, and index 1 is the equip save string read for equipment.
        /// </summary>
        protected string[] _itemData;
        /// <summary>
        /// Reset to 0 by Refresh, then set to the equipment's quality value by RefreshEquipQua.
        /// </summary>
        protected int _qualityId;
        protected Game_Item _item;
        protected Game_ItemEquip_Save _equipSave;
        /// <summary>
        /// Overlay image cloned from _icon; it is null while no enchant is shown, and when hidden
        /// it waits in _cacheEnchant.
        /// </summary>
        protected Image _iconEnchant;
        /// <summary>
        /// Each legendary effect instance is named after its resource name, and that name is its
        /// key in _cacheLegendFx when it is parked.
        /// </summary>
        protected GameObject _fxLegendQualiay;
        protected GameObject _fxLegendExQualiay;
        /// <summary>
        /// Dark quality colour used by the max-level hint, the normal rune outlines and the level
        /// text outline, so it must be set before those refresh steps run.
        /// </summary>
        protected Color _qualityColor;

        /// <summary>
        /// Every handler except onShowPropList is invoked without a null check, so these must be
        /// assigned before the slot receives pointer events.
        /// </summary>
        public Action<PointerEventData> onPointerClick;
        public Action<PointerEventData> onDrop;
        public Action<PointerEventData, Ui_LegendProp_EquipSlot> onDrag;
        public Action<PointerEventData, Ui_LegendProp_EquipSlot> onBeginDrag;
        public Action<PointerEventData, Ui_LegendProp_EquipSlot> onEndDrag;
        public Action onShowPropList;

        protected string _userData;

        public RectTransform rRectTrans
        {
            get { return transform as RectTransform; }
        }

        public string rUserData
        {
            get { return _userData; }
        }

        public Game_Item rItem
        {
            get { return _item; }
        }

        public Game_ItemEquip_Save rEquipSave
        {
            get { return _equipSave; }
        }

        public string[] rItemData
        {
            get { return _itemData; }
        }

        /// <summary>
        /// Write-only setter that changes the stored string without reparsing _itemData or updating
        /// any visual; only Refresh does both.
        /// </summary>
        public string wUserData
        {
            set { _userData = value; }
        }

        public Color rQualityColor
        {
            get { return _qualityColor; }
        }

        //刷新ui内容
        public void Refresh(string userData, bool showPropListBtn = true)
        {
            // The slot can be refreshed again with a new item, so every visual below is first
            // reset to a neutral state; otherwise state from the previous item would remain.
            _userData = userData;
            _itemData = _userData.toItemData();

            _item = Game_Item.getPfb(_itemData[0]);
            _icon.sprite = _item.rIcon;
            _iconShadow.sprite = _item.rIcon;
            _icon.gameObject.SetActive(true);
            _iconShadow.gameObject.SetActive(true);
            _qualityId = 0;
            // Non-equipment items keep the quality-0 colour and frame, because only the equipment
            // branch overrides them.
            _qualityColor = Vals.Inst._itemQuaColorDark.getVal(_qualityId);
            _bgQua.sprite = Vals.Inst._equipFrameSquare[0];
            _textLv.gameObject.SetActive(false);
            // Level text outline and shadow start off; RefreshEquipLegendaryFx turns them back on
            // only when a legendary effect is placed.
            _textLv.GetComponent<CustomOutline>().enabled = false;
            _textLv.GetComponent<Shadow>().enabled = false;
            _hintMax.gameObject.SetActive(false);
            if (_fxLegendQualiay)
            {
                _fxLegendQualiay.gameObject.SetActive(false);
            }

            if (_fxLegendExQualiay)
            {
                _fxLegendExQualiay.gameObject.SetActive(false);
            }

            if (_iconEnchant)
            {
                _iconEnchant.gameObject.SetActive(false);
            }

            // Hands any existing enchant overlay back to _cacheEnchant; the equipment branch shows
            // it again if the item is enchanted.
            ShowEnchant(false);
            foreach (var image in _runes)
            {
                image.gameObject.SetActive(false);
            }

            if (_item.rType == eItemType.equip)
            {
                _equipSave = Game_ItemEquip_Save.loadStr(_itemData[1]);
                // Computed before the level and rune steps because RefreshEquipLv and
                // RefreshEquipRunes read _qualityColor.
                _qualityColor = Vals.Inst._itemQuaColorDark.getVal((int)_equipSave._quality);

                //附魔
                var isEnchant = _equipSave._enchant.isNotNull();
                if (isEnchant)
                {
                    // This runs after _icon.sprite is set because ShowEnchant copies the current
                    // icon sprite into the overlay.
                    ShowEnchant(isEnchant);
                }

                //装备等级
                RefreshEquipLv(_equipSave);
                //装备品质
                RefreshEquipQua(_equipSave);
                //装备技能槽
                RefreshEquipRunes(_equipSave);
                //精华属性（传奇属性）
                RefreshEquipLegendaryFx(_equipSave);
            }

            _btnPropList.gameObject.SetActive(showPropListBtn);
            if (showPropListBtn == true)
            {
                // Clearing first keeps repeated refreshes from stacking listeners, and the lambda
                // reads onShowPropList at click time, so a later reassignment still takes effect.
                _btnPropList.onClick.RemoveAllListeners();
                _btnPropList.onClick.AddListener(() => { 
                    onShowPropList?.Invoke(); 
                });
            }
        }

        public void RefreshEquipLv(Game_ItemEquip_Save equipSave)
        {
            // Below the quality's level cap the text shows "Lv" and the level clamped to at least
            // 1, so a stored level of 0 displays as Lv1; at or above the cap, the max hint tinted
            // with the quality colour is shown instead.
            var lvMax = Vals.getItemLvMax(equipSave._quality);
            if (equipSave._lv < lvMax)
            {
                _textLv.gameObject.SetActive(true);
                _textLv.textSet($"{"Lv".rich(20)}{Mathf.Max(1, equipSave._lv).ToString()}");
            }
            else
            {
                _hintMax.gameObject.SetActive(true);
                _hintMax.color = _qualityColor;
            }
        }

        public void RefreshEquipQua(Game_ItemEquip_Save equipSave)
        {
            _qualityId = (int)equipSave._quality;
            // The frame sprite array is indexed directly by the quality enum value, so it needs an
            // entry for every quality.
            _bgQua.sprite = Vals.Inst._equipFrameSquare[(int)equipSave._quality];
        }

        public void RefreshEquipRunes(Game_ItemEquip_Save equipSave)
        {
            // One pass per rune image; slot r reads entry r of the save's rune list, and an empty
            // or unknown rune hides that image.
            for (int r = 0; r < _runes.Length; r++)
            {
                var userData = equipSave._rune.getVal(r);

                //如果槽位上没有技能
                if (userData.isNull())
                {
                    _runes[r].gameObject.SetActive(false);
                    continue;
                }

                //查看槽位上技能数据
                var runeId = userData.Substring(0, userData.IndexOf('+'));
                var pfb = Game_Item.getPfb(runeId);

                //如果没查到技能
                if (pfb == null)
                {
                    _runes[r].gameObject.SetActive(false);
                    continue;
                }

                var image = _runes[r];
                image.gameObject.SetActive(true);
                image.sprite = pfb.rIconTiny;

                // Runeforced runes use the second tint and a fixed outline colour, and continue
                // skips the default styling below.
                var runeImage = (pfb as Game_ItemRune);
                if (runeImage != null && runeImage.rIsRuneforced)
                {
                    image.color = Vals.Inst._runeTinyColor[1];
                    image.GetComponent<Outline>().effectColor = Vals.Inst._runeTinyOutLineColor;
                    continue;
                }

                image.color = Vals.Inst._runeTinyColor[0];
                // Normal runes use the first tint and an outline matching the equipment's quality
                // colour.
                image.GetComponent<Outline>().effectColor = _qualityColor;
            }
        }

        //精华属性（传奇属性）特效
        private void RefreshEquipLegendaryFx(Game_ItemEquip_Save equipSave)
        {
            // Set only when the base legendary effect is placed; it decides at the end whether the
            // level text gets its shadow and outline.
            bool isLegendary = false;

            if (equipSave.rRandPropLegend.isNotNull())
            {
                //精华属性条目
                RefGameObject pfb = Vals_LegendProp.Inst._legendPropForgeQualiay[(int)equipSave._quality];
                if (pfb == null || pfb.rwAssetPath.isNull())
                {
                    Debug.LogError("未找到对应品质的精华属性特效");
                }
                else
                {
                    //重新显示时，如果已经显示的名字与资源不同
                    if (_fxLegendQualiay != null && pfb.rResName != _fxLegendQualiay.name)
                    {
                        if (!_cacheLegendFx.ContainsKey(_fxLegendQualiay.name))
                        {
                            _cacheLegendFx.Add(_fxLegendQualiay.name, new Stack<GameObject>());
                        }
                        _cacheLegendFx[_fxLegendQualiay.name].Push(_fxLegendQualiay);
                        _fxLegendQualiay = null;
                    }

                    // An effect from the same resource is reused when pooled; it is reparented
                    // next to the icon and its position is zeroed.
                    if (_fxLegendQualiay == null && _cacheLegendFx.ContainsKey(pfb.rResName) && _cacheLegendFx[pfb.rResName].Count > 0)
                    {
                        _fxLegendQualiay = _cacheLegendFx[pfb.rResName].Pop();
                        _fxLegendQualiay.transform.parent = _icon.transform.parent;
                        _fxLegendQualiay.transform.localPosition = Vector3.zero;
                    }
                    if (_fxLegendQualiay == null)
                    {
                        // With nothing to reuse, a new instance is created and named after the
                        // resource, because that name is the pool key.
                        _fxLegendQualiay = Instantiate(pfb.loaded, _icon.transform.parent);
                        _fxLegendQualiay.name = pfb.rResName;
                    }
                    _fxLegendQualiay.SetActive(true);
                    // Copies the frame's rotation, and SetAsFirstSibling draws the effect behind
                    // the frame and icon.
                    _fxLegendQualiay.transform.localEulerAngles = _bgQua.transform.localEulerAngles;
                    _fxLegendQualiay.transform.SetAsFirstSibling();
                    _textLv.GetComponent<CustomOutline>().effectColor = _qualityColor;
                    isLegendary = true;

                }

                //精华属性满条目
                if (Vals_LegendProp.Inst.rIsPropMax(equipSave))
                {
                    //精华属性条目
                    pfb = Vals_LegendProp.Inst._legendPropForgeQualiayEx[(int)equipSave._quality];
                    if (pfb == null || pfb.rwAssetPath.isNull())
                    {
                        Debug.LogError("未找到对应品质的精华属性特效");
                    }
                    else
                    {
                        //重新显示时，如果已经显示的名字与资源不同
                        if (_fxLegendExQualiay != null && pfb.rResName != _fxLegendExQualiay.name)
                        {
                            if (!_cacheLegendFx.ContainsKey(_fxLegendExQualiay.name))
                            {
                                _cacheLegendFx.Add(_fxLegendExQualiay.name, new Stack<GameObject>());
                            }
                            _cacheLegendFx[_fxLegendExQualiay.name].Push(_fxLegendExQualiay);
                            _fxLegendExQualiay = null;
                        }
                        if (_fxLegendExQualiay == null && _cacheLegendFx.ContainsKey(pfb.rResName) && _cacheLegendFx[pfb.rResName].Count > 0)
                        {
                            _fxLegendExQualiay = _cacheLegendFx[pfb.rResName].Pop();
                            _fxLegendExQualiay.transform.parent = _icon.transform.parent;
                            _fxLegendExQualiay.transform.localPosition = Vector3.zero;
                        }

                        if (_fxLegendExQualiay == null)
                        {
                            _fxLegendExQualiay = Instantiate(pfb.loaded, _icon.transform.parent);
                            _fxLegendExQualiay.name = pfb.rResName;
                        }
                        _fxLegendExQualiay.SetActive(true);
                        _fxLegendExQualiay.transform.localEulerAngles = _bgQua.transform.localEulerAngles;
                        _fxLegendExQualiay.transform.SetAsFirstSibling();
                    }
                }
            }

            // Shadow and outline are enabled only when the base legendary effect was placed; the
            // error path and items without a legendary property leave both off.
            var tmp = _textLv.GetComponent<Shadow>();
            if (tmp != null)
            {
                tmp.enabled = isLegendary;
            }

            var outLine = _textLv.GetComponent<CustomOutline>();
            if (outLine != null)
            {
                outLine.enabled = isLegendary;
            }
        }

        /// <summary>
        /// When showing, the field is filled once from the pool or by cloning _icon, and the
        /// enchant material and colour are applied only then; the sprite is recopied on each call.
        /// When hiding, the image goes back to the pool, and Refresh deactivates it before calling
        /// this.
        /// </summary>
        public void ShowEnchant(bool isShow)
        {
            if (isShow)
            {
                if (_iconEnchant == null)
                {
                    if (_cacheEnchant.Count > 0)
                    {
                        _iconEnchant = _cacheEnchant.Pop();
                        _iconEnchant.transform.parent = _icon.transform.parent;
                        _iconEnchant.transform.localPosition = _icon.transform.localPosition;
                    }
                    else
                    {
                        // Cloning _icon gives the overlay the same size, position and parent as
                        // the icon it covers.
                        _iconEnchant = Instantiate(_icon, _icon.transform.parent);
                    }
                    _iconEnchant.material = Game_ExEffect.Inst._rEnchantMaterial;
                    _iconEnchant.color = Game_ExEffect.Inst._rEnchantColor;
                }
                _iconEnchant.sprite = _icon.sprite;
                _iconEnchant.gameObject.SetActive(true);
            }
            else
            {
                if (_iconEnchant != null)
                {
                    _cacheEnchant.Push(_iconEnchant);
                    _iconEnchant = null;
                }
            }
        }

        //点击ui
        public void OnPointerClick(PointerEventData eventData)
        {
            //自定义ui输入冷却
            if ("onSlotClick".isLocked(0.1f, false))
            {
                return;
            }
            onPointerClick(eventData);
        }

        public void OnDrop(PointerEventData eventData)
        {
            onDrop(eventData);
        }

        //拖拽逻辑开始
        public void OnBeginDrag(PointerEventData eventData)
        {
            onBeginDrag(eventData, this);
        }

        //拖拽逻辑结束
        public void OnEndDrag(PointerEventData eventData)
        {
            onEndDrag(eventData, this);
        }

        //拖拽逻辑更新
        public void OnDrag(PointerEventData eventData)
        {
            "onSlotClick".isLocked(0.1f, true);
            onDrag(eventData, this);
        }

        /// <summary>
        /// Per-slot pools; objects parked here stay children of the slot and are not destroyed by
        /// this class.
        /// </summary>
        protected Stack<Image> _cacheEnchant = new Stack<Image>();
        /// <summary>
        /// Legendary effect pools keyed by effect resource name, with one stack per resource.
        /// </summary>
        protected Dictionary<string, Stack<GameObject>> _cacheLegendFx = new Dictionary<string, Stack<GameObject>>();
    }
}
