/*
 * Shows one stored warehouse item as a slot and reports pointer and drag input on it. Init stores
 * the save record and the slot's order among its siblings, then calls Refresh. Refresh parses the
 * item string, resets every indicator and branches on the item type to fill in the level, frame,
 * suit, rune, count and effect visuals, then switches _uiState. Legendary effects and enchant
 * overlays are pooled in static caches that every slot shares, and Recycle destroys whatever is
 * pooled. Input events are passed to the assignable callbacks together with the slot itself.
 */
namespace JalmeDex
{

using System;
using System.Collections.Generic;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using CommonCode;
using System.Collections;
using Spine;
using Spine.Unity;
using UnityEngine.Serialization;

/// <summary>
/// A MonoBehaviour for one warehouse grid cell. It draws the cell from a WarehouseSaveItemInfo and
/// passes click, drag and drop events to the onXxx delegates.
/// </summary>
public class Ui_WareHouse_Slot :
        MonoBehaviour, IPointerClickHandler, IDragHandler,
        IDropHandler, IBeginDragHandler, IEndDragHandler
{

            public CustomUiState                                    _uiState                                     = null;
    public Image                                                    _bgQua                                       = null;
    public Transform                                                _noneBg                                      = null;
    public Image                                                    _icon                                        = null;
    public Image                                                    _iconShadow                                  = null;
    public Image                                                    _iconCover                                   = null;
    public Text                                                     _textLv                                      = null;
    public Image                                                    _hintMax                                     = null;
    public Text                                                     _textNum                                     = null;
    public Image[]                                                  _runes                                       = null;
    public Image[]                                                  _spHint                                      = null;
    public GameObject                                               _rebuildHint                                 = null;
    public Text                                                     _addPower                                    = null;
    public GameObject                                               _bdRecommend                                 = null;
    public Text                                                     _seasonLimit                                 = null;
    public CanvasGroup                                              _iconCanvasGroup                             = null;
    public GameObject                                               _hintNew                                     = null;
    public Transform                                                _fxLegendSmeltParent                         = null;
    public Transform                                                _fxLegendExSmeltParent                       = null;
    /// <summary>
    /// A static pool of effect objects shared by every slot, keyed by GameObject name. AddCacheFx
    /// pushes under fx.name and lookups use the prefab or resource name, so every instantiated copy
    /// is renamed to the prefab name to keep the keys matching.
    /// </summary>
    protected static System.Collections.Generic.Dictionary<string, System.Collections.Generic.Stack<GameObject>> _cacheLegendFx =
       new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Stack<GameObject>>();
    /// <summary>
    /// A static pool of enchant overlay images shared by all slots. Entries are pushed by
    /// ShowEnchant(false) and popped by ShowEnchant(true), and only Recycle destroys them.
    /// </summary>
    protected  static Stack<Image>                                  _cacheEnchant                                = new Stack<Image>();
    /// <summary>
    /// The handlers below call these delegates without a null check, so they must be assigned
    /// before the slot receives any input.
    /// </summary>
    public System.Action<PointerEventData, Ui_WareHouse_Slot>       onPointerClick                               = null;
    public System.Action<PointerEventData, Ui_WareHouse_Slot>       onDrop                                       = null;
    public System.Action<PointerEventData, Ui_WareHouse_Slot>       onDrag                                       = null;
    public System.Action<PointerEventData, Ui_WareHouse_Slot>       onBeginDrag                                  = null;
    public System.Action<PointerEventData, Ui_WareHouse_Slot>       onEndDrag                                    = null;


    public RectTransform rRectTrans { get { return transform as RectTransform; } }
    public string rUserData { get { return _userData; } }
    public Color rQualityColor { get { return _qualityColor; } }
    public Game_Item rItem { get { return _item; } }

    /// <summary>
    /// A null record is allowed, and then _userData is set to an empty string instead of the
    /// record's item string.
    /// </summary>
    protected WarehouseSaveItemInfo _saveInfo = null;
    protected string                _userData = null;
    /// <summary>
    /// The parsed item string. Element 0 is the item id passed to Game_Item.getPfb, and element 1
    /// is the equipment save string passed to Game_ItemEquip_Save.loadStr.
    /// </summary>
    protected string[]              _itemData = null;
    protected int                   _qualityId = 0;
    protected Game_Item             _item = null;
    protected Image                 _iconEnchant         = null;
    protected GameObject _fxLegendQualiay = null;
    protected GameObject _fxLegendQualiayEx = null;
    protected GameObject _fxLegendSmelt = null;
    protected GameObject _fxLegendExSmelt = null;
    /// <summary>
    /// The dark color for the current quality. The level max hint, the rune outlines and the
    /// legendary level-text outline read it, so it must be set before those refresh steps run.
    /// </summary>
    protected Color _qualityColor = default;

    //--------------------------------------------------------------------------
    //  Functions
    //--------------------------------------------------------------------------
    private void Awake()
    {
        // Slots start in the empty state until Init or Refresh gives them data.
        _uiState.Change("noneState");
    }

    /// <summary>
    /// index sets the slot's sibling position, which sets its place among the other children of the
    /// same parent. The object is activated only after Refresh has filled it.
    /// </summary>
    public void Init(WarehouseSaveItemInfo userData ,int index )
    {
        _saveInfo = userData;
        _userData = _saveInfo != null ? _saveInfo._item : "";
        transform.SetSiblingIndex(index);
        Refresh();
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
    }

    public void Refresh()
    {
        // Any exception thrown while parsing or drawing is caught below. The item string is logged
        // and the slot is deactivated instead of letting the error propagate.
        try
        {
            // An empty slot returns here, before _item and _itemData are reassigned, so those
            // fields keep the values from the last item this slot showed.
            if (Ex.isNull(_userData))
            {
                _uiState.Change("noneState");
                return;
            }

            var itemStr = _userData;
            _itemData = Ex.toItemData(itemStr);
            _item = Game_Item.getPfb(_itemData[0]);
            _icon.sprite = _item.rIcon;
            _iconShadow.sprite = _item.rIcon;
            _icon.gameObject.SetActive(true);
            _iconShadow.gameObject.SetActive(true);
            _iconCanvasGroup.alpha = 1;
            // The new-item marker is shown when the item string is listed in
            // WarehouseSave._hintNewItems.
            _hintNew.SetActive(!Ex.isNull(_userData) && WarehouseSave.instance._hintNewItems.Contains(_userData));

            // Quality 0 is the default for item types that have no quality. The equipment branch
            // overwrites both the id and the color.
            _qualityId = 0;
            _qualityColor = Ex.getVal(Vals.Inst._itemQuaColorDark, _qualityId);

            RefreshBDRecommend(_userData, _itemData);
            RefreshSeasonLimit();

            // Slots are reused for different items, so every optional indicator is reset here and
            // each type branch turns on only what it needs.
            _bgQua.sprite = Vals.Inst._equipFrameSquare[ 0 ];
            _iconCover.gameObject.SetActive(false);
            _iconCover.sprite = null;
            _rebuildHint.SetActive(false);
            _textLv.gameObject.SetActive(false);
            _textLv.GetComponent<CustomOutline>().enabled = false;
             _textLv.GetComponent<Shadow>().enabled = false;
            _hintMax.gameObject.SetActive(false);
            _addPower.gameObject.SetActive(false);
            // Any effects left over from the previous item go back to the shared pool before the
            // type branch decides whether to take new ones.
            if (_fxLegendQualiay)
            {
                AddCacheFx(_fxLegendQualiay);
                _fxLegendQualiay = null;
            }

            if (_fxLegendQualiayEx)
            {
                AddCacheFx(_fxLegendQualiayEx);
                _fxLegendQualiayEx = null;
            }

            if (_fxLegendExSmelt)
            {
                AddCacheFx(_fxLegendExSmelt);
                _fxLegendExSmelt = null;
            }

            if (_fxLegendSmelt)
            {
                AddCacheFx(_fxLegendSmelt);
                _fxLegendSmelt = null;
            }

            // The overlay must be hidden here first, because ShowEnchant(false) only pushes it to
            // the pool and does not deactivate it.
            if (_iconEnchant)
            {
                _iconEnchant.gameObject.SetActive(false);
            }
            _textNum.gameObject.SetActive(false);
            ShowEnchant(false);
            
            foreach (var spHint in _spHint)
            {
                spHint.gameObject.SetActive(false);
            }

            foreach (var rune in _runes)
            {
                rune.gameObject.SetActive(false);
            }

            // Equipment, runes and books each have their own branch. Every other type, including
            // smelt, gets a stack count, and smelt items also get effects.
            if (_item.rType == eItemType.equip)
            {
                // The color must be computed before the Refresh calls below, because
                // RefreshEquipLv, RefreshEquipRunes and RefreshEquipLegendaryFx all read
                // _qualityColor.
                Game_ItemEquip_Save equipSave = Game_ItemEquip_Save.loadStr(_itemData[1]);
                _qualityColor = Ex.getVal(Vals.Inst._itemQuaColorDark, (int)equipSave._quality);

                bool isEnchant = Ex.isNotNull(equipSave._enchant);
                if (isEnchant)
                {
                    // ShowEnchant copies _icon.sprite, so it must run after the icon sprite has
                    // been set above.
                    ShowEnchant(isEnchant);
                }
                RefreshEquipLv(equipSave);
                RefreshEquipQua(equipSave);
                RefreshEquipSuit(equipSave);
                RefreshEquipAddPower(equipSave);
                if (!equipSave.rCanRebuild)
                {
                    _rebuildHint.SetActive(true);
                }
                RefreshEquipRunes(equipSave);
                RefreshEquipLegendaryFx(equipSave);

            }
            else if (_item.rType == eItemType.rune)
            {
                // The rune save is built from the whole item string, not from _itemData.
                Game_ItemRune_Save runeSave = new Game_ItemRune_Save(_userData);
                RefreshRuneLv(runeSave);
            }
            else if (_item.rType == eItemType.book)
            {
                Game_ItemBook pfb = _item as Game_ItemBook;
                // A book's cover and frame come from the item that the book generates, looked up
                // by that item's id.
                Game_Item genItem = Game_Item.getPfb(pfb.rGenItem._itemId);

                RefreshBookNum();
                RefreshBookIconCover(genItem, pfb);
            }
            else
            {
                if (_item.rType == eItemType.smelt)
                {
                    RefreshSmeltLegendaryFx(_item as Game_ItemSmelt);
                }
                // The count reads _saveInfo._num and is shown with a smaller rich-text "x" prefix.
                _textNum.textSet(Ex.rich("x", 25) + _saveInfo._num.ToString());
                _textNum.gameObject.SetActive(true);
            }

            _uiState.Change("existState");
        }
        catch
        {
            Debug.LogError("仓库刷新异常请检查：" + _userData);
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Switches the visible state only and does not rebuild any visuals. Enabling picks the empty
    /// or filled state from whether the slot has an item string, and disabling always picks
    /// hideState.
    /// </summary>
    public void showSlot(bool enable)
    {
        if (enable)
        {
            if (Ex.isNull(_userData))
            {
                _uiState.Change("noneState");
                return;
            }
       
            _uiState.Change("existState");
        }
        else
        {
            _uiState.Change("hideState");
        }
    }

    /// <summary>
    /// A lighter update for when outside conditions change. It recomputes the recommendation mark,
    /// the season limit and the count from the _item and _itemData that the last Refresh left
    /// behind.
    /// </summary>
    public void RefreshState()
    {
        RefreshBDRecommend(_userData, _itemData);
        RefreshSeasonLimit();
        RefreshItemNum();
    }

    public void RefreshItemNum()
    {
        // Equipment and runes never show a count. Books and all other types show _saveInfo._num.
        if (_item.rType == eItemType.equip || _item.rType == eItemType.rune)
        {
            _textNum.gameObject.SetActive(false);
            return;
        }
        _textNum.textSet(Ex.rich("x", 25) + _saveInfo._num.ToString());
        _textNum.gameObject.SetActive(true);
    }


    public void RefreshSeasonLimit()
    {
        _seasonLimit.gameObject.SetActive(_item.rSeasonLimit);
    }
    /// <summary>
    /// The mark comes from Vals_BDRecommendation. For runes, while the equipment description panel
    /// is active, the mark also requires isRecommendRune to accept this rune id for the equipment
    /// shown in that panel.
    /// </summary>
    public void RefreshBDRecommend(string itemStr, string[] itemData)
    {
        bool isRecommend = Vals_BDRecommendation.Inst.isRecommendEquip(itemStr);
        if (isRecommend && _item.rType == eItemType.rune && Glb<Ui_Desc_ItemEquip>.hasInst && Glb<Ui_Desc_ItemEquip>.Inst.gameObject.activeInHierarchy)
        {
            isRecommend &= Vals_BDRecommendation.Inst.isRecommendRune(Glb<Ui_Desc_ItemEquip>.Inst.rItemStr, itemData[0]);
        }
        _bdRecommend.gameObject.SetActive(isRecommend);
    }

    /// <summary>
    /// Below the level cap for its quality, the slot shows "Lv" and the level, with at least 1, so
    /// a stored level of 0 shows as Lv1. At or above the cap it shows the max hint tinted with the
    /// quality color.
    /// </summary>
    public void RefreshEquipLv(Game_ItemEquip_Save equipSave)
    {
        var itemLvMax = Vals.getItemLvMax(equipSave._quality);
        if (equipSave._lv < itemLvMax)
        {
            _textLv.gameObject.SetActive(true);
            _textLv.textSet(Ex.rich("Lv", 20) + Mathf.Max(1, equipSave._lv));
        }
        else
        {
            _hintMax.gameObject.SetActive(true);
            _hintMax.color = _qualityColor;
        }
    }

    public void RefreshEquipQua(Game_ItemEquip_Save equipSave)
    {
        // The quality enum value is used directly as an index into _equipFrameSquare, so that
        // array must have an entry for every quality value.
        _qualityId = (int)equipSave._quality;
        _bgQua.sprite = Vals.Inst._equipFrameSquare[ (int)equipSave._quality ];
    }

    /// <summary>
    /// The main suit maps to _spHint[0] and the extra suit to _spHint[1]. The loop stops early if
    /// there are fewer hint images than names. A suit whose icon lookup returns null stays hidden,
    /// as Refresh left it.
    /// </summary>
    public void RefreshEquipSuit(Game_ItemEquip_Save equipSave)
    {
        List<string> suits = new List<string>();
        suits.Add(equipSave._suitName);
        suits.Add(equipSave._exSuitName);
        for (var i = 0; i < suits.Count; i++)
        {
            if (i >= _spHint.Length)
                break;
            if (Ex.isNotNull(suits[i]))
            {
                Sprite suitIcon = Vals.Inst._suitCfgs.getSuitIcon(suits[i]);
                if (suitIcon != null)
                {
                    _spHint[i].sprite = suitIcon;
                    _spHint[i].gameObject.SetActive(true);
                }
            }
            else
            {
                _spHint[i].gameObject.SetActive(false);
            }
        }
    }

    public void RefreshEquipAddPower(Game_ItemEquip_Save equipSave)
    {
        var power = equipSave._rEquipPower;
        // Values of 0.005 or less stay hidden. The "0%" format multiplies by 100 and rounds, so a
        // power of 0.123 is shown as "+12%".
        if (power > 0.005f)
        {
            _addPower.textSet(string.Format("+{0:0%}", power));
            _addPower.gameObject.SetActive(true);
        }
    }

    public void RefreshEquipRunes(Game_ItemEquip_Save equipSave)
    {
        for (var i = 0; i < _runes.Length; i++)
        {
            // Each rune image is matched with the rune entry at the same position in
            // equipSave._rune, and an entry that is null hides its image.
            var val =  Ex.getVal(equipSave._rune, i);
            if (Ex.isNull(val))
            {
                _runes[i].gameObject.SetActive(false);
                continue;
            }
            // The rune id is the part of the entry before the first '+'. An entry with no '+'
            // makes Substring throw, and Refresh's catch handles that.
            var runeData = Game_Item.getPfb(val.Substring(0, val.IndexOf('+')));
            if (runeData == null)
            {
                _runes[i].gameObject.SetActive(false);
                continue;
            }

            Image iRune = _runes[i];
            iRune.gameObject.SetActive(true);
            iRune.sprite = runeData.rIconTiny;
            var rune = runeData as Game_ItemRune;
            // Runeforced runes get the second tiny-rune color and a fixed outline color. All other
            // runes get the first color and an outline in the equipment's quality color.
            if (rune && rune.rIsRuneforced)
            {
                iRune.color = Vals.Inst._runeTinyColor[1];
                iRune.GetComponent<Outline>().effectColor = Vals.Inst._runeTinyOutLineColor;
            }
            else
            {
                iRune.color = Vals.Inst._runeTinyColor[0];
                iRune.GetComponent<Outline>().effectColor = _qualityColor;
            }
        }
    }

    /// <summary>
    /// Pools an effect under its current name and deactivates it. Its parent is left as it is, and
    /// the code that pops it sets the new parent and position.
    /// </summary>
    private void AddCacheFx(GameObject fx)
    {
        if (!_cacheLegendFx.ContainsKey(fx.name))
        {
            _cacheLegendFx.Add(fx.name, new Stack<GameObject>());
        }

        _cacheLegendFx[fx.name].Push(fx);
        fx.SetActive(false);
    }

    /// <summary>
    /// Only smelt items with the legendProp extra type show effects. Any other type returns both
    /// effects to the pool. The main effect is reused when the slot already holds one, then taken
    /// from the pool, and only then instantiated.
    /// </summary>
    private void RefreshSmeltLegendaryFx(Game_ItemSmelt smelt)
    {
        // These prefab names are the pool keys, and they match the names given to instances below.
        var legendPropSmelt = Vals_LegendProp.Inst._legendPropSmelt.loaded.name;
        var legendPropExSmelt = Vals_LegendProp.Inst._legendPropExSmelt.loaded.name;

        if (smelt.rExType != eSmeltExType.legendProp)
        {
            if (_fxLegendSmelt)
            {
                AddCacheFx(_fxLegendSmelt);
                _fxLegendSmelt = null;
            }

            if (_fxLegendExSmelt)
            {
                AddCacheFx(_fxLegendExSmelt);
                _fxLegendExSmelt = null;
            }
            return;
        }

        if (_fxLegendSmelt == null)
        {
            if (_cacheLegendFx.ContainsKey(legendPropSmelt) && _cacheLegendFx[legendPropSmelt].Count > 0)
            {
                _fxLegendSmelt = _cacheLegendFx[legendPropSmelt].Pop();
                _fxLegendSmelt.transform.parent = _fxLegendSmeltParent;
                _fxLegendSmelt.transform.localPosition = Vector3.zero;
            }
            if (_fxLegendSmelt == null)
            {
                _fxLegendSmelt = Instantiate(Vals_LegendProp.Inst._legendPropSmelt.loaded, _fxLegendSmeltParent);
                _fxLegendSmelt.name = Vals_LegendProp.Inst._legendPropSmelt.loaded.name;
            }
        }
        _fxLegendSmelt.SetActive(true);
        // The extra effect is added only when rShowLegendExFx is set. Otherwise any extra effect
        // held from before goes back to the pool.
        if (smelt.rShowLegendExFx)
        {
          
            if (_fxLegendExSmelt == null)
            {
                if (_cacheLegendFx.ContainsKey(legendPropExSmelt) && _cacheLegendFx[legendPropExSmelt].Count > 0)
                {
                    _fxLegendExSmelt = _cacheLegendFx[legendPropExSmelt].Pop();
                    _fxLegendExSmelt.transform.parent = _fxLegendExSmeltParent;
                    _fxLegendExSmelt.transform.localPosition = Vector3.zero;
                }
                if (_fxLegendExSmelt == null)
                {
                    _fxLegendExSmelt = Instantiate(Vals_LegendProp.Inst._legendPropExSmelt.loaded, _fxLegendExSmeltParent);
                    _fxLegendExSmelt.name = Vals_LegendProp.Inst._legendPropExSmelt.loaded.name;
                }
            }
            _fxLegendExSmelt.gameObject.SetActive(true);
        }
        else
        {
            if (_fxLegendExSmelt)
            {
                AddCacheFx(_fxLegendExSmelt);
                _fxLegendExSmelt = null;
            }
        }
    }

    /// <summary>
    /// Equipment with a legendary random property gets a per-quality effect, plus an extra one when
    /// rIsPropMax holds. Both are placed under the icon's parent and rotated to match the quality
    /// frame. The level text's shadow and outline are turned on only when the main effect was
    /// placed.
    /// </summary>
    private void RefreshEquipLegendaryFx(Game_ItemEquip_Save equipSave)
    {
        bool isShadowShow = false;
        if (Ex.isNotNull(equipSave.rRandPropLegend))
        {
            // This local holds the per-quality effect entry and hides the component's gameObject
            // property within this method.
            var gameObject = Vals_LegendProp.Inst._fxWarehouseQualiay[(int)equipSave._quality];
            if (gameObject == null || Ex.isNull(gameObject.rwAssetPath))
            {
                Debug.LogError("未找到对应品质的精华属性特效");
            }
            else
            {
                
                // A held effect from a different resource, for example one left from another
                // quality, is returned to the pool so that the matching one can be taken.
                if (_fxLegendQualiay != null && gameObject.rResName != _fxLegendQualiay.name)
                {
                    AddCacheFx(_fxLegendQualiay);
                    _fxLegendQualiay = null;
                }

                if (_fxLegendQualiay == null && _cacheLegendFx.ContainsKey(gameObject.rResName) &&
                    _cacheLegendFx[gameObject.rResName].Count > 0)
                {
                    _fxLegendQualiay = _cacheLegendFx[gameObject.rResName].Pop();
                    _fxLegendQualiay.transform.parent = _icon.transform.parent;
                    _fxLegendQualiay.transform.localPosition = Vector3.zero;
                }
                if (_fxLegendQualiay == null)
                {
                    _fxLegendQualiay = Instantiate(gameObject.loaded, _icon.transform.parent);
                    _fxLegendQualiay.name = gameObject.loaded.name;
                }
                _fxLegendQualiay.SetActive(true);
                _fxLegendQualiay.transform.localEulerAngles = _bgQua.transform.localEulerAngles;
                // The level text's outline takes the quality color whenever the legendary effect
                // is shown.
                _textLv.GetComponent<CustomOutline>().effectColor = _qualityColor;
                isShadowShow = true;
            }

            if (Vals_LegendProp.Inst.rIsPropMax(equipSave))
            {
                gameObject = Vals_LegendProp.Inst._fxWarehouseQualiayEx[ (int) equipSave._quality ];
                if (gameObject == null || Ex.isNull(gameObject.rwAssetPath))
                {
                    Debug.LogError("未找到对应品质的精华属性特效");
                }
                else
                {
                    if (_fxLegendQualiayEx != null && gameObject.rResName != _fxLegendQualiayEx.name)
                    {
                        AddCacheFx(_fxLegendQualiayEx);
                        _fxLegendQualiayEx = null;
                    }

                    if (_fxLegendQualiayEx == null && _cacheLegendFx.ContainsKey(gameObject.rResName) &&
                        _cacheLegendFx[gameObject.rResName].Count > 0)
                    {
                        _fxLegendQualiayEx = _cacheLegendFx[gameObject.rResName].Pop();
                        _fxLegendQualiayEx.transform.parent = _icon.transform.parent;
                        _fxLegendQualiayEx.transform.localPosition = Vector3.zero;
                    }
                    if (_fxLegendQualiayEx == null)
                    {
                        _fxLegendQualiayEx = Instantiate(gameObject.loaded, _icon.transform.parent);
                        _fxLegendQualiayEx.name = gameObject.loaded.name;
                    }
                    _fxLegendQualiayEx.SetActive(true);
                    _fxLegendQualiayEx.transform.localEulerAngles = _bgQua.transform.localEulerAngles;
                }
            }
        }

        // Both components are switched off when no legendary effect was placed, which matches the
        // reset that Refresh does.
        Shadow shadow = _textLv.GetComponent<Shadow>();
        if (shadow != null)
        {
            shadow.enabled = isShadowShow;
        }

        CustomOutline outline = _textLv.GetComponent<CustomOutline>();
        if (outline != null)
        {
            outline.enabled = isShadowShow;
        }
    }
    
    /// <summary>
    /// The overlay is an Instantiate copy of _icon, or a copy taken from the pool, drawn with the
    /// enchant material and color from Game_ExEffect. Hiding only returns it to the pool, so
    /// callers must deactivate it themselves, as Refresh does.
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
                    _iconEnchant = Instantiate(_icon, _icon.transform.parent);
                }
                _iconEnchant.material = Game_ExEffect.Inst._rEnchantMaterial;
                _iconEnchant.color = Game_ExEffect.Inst._rEnchantColor;
            }
            // The sprite is copied again on every show, because a pooled overlay may still hold
            // another item's sprite.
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

    public void RefreshRuneLv(Game_ItemRune_Save runeSave)
    {
        var lv = runeSave._lv;
        // Rune levels below 5 show "Lv" and the level. Level 5 and above show the max hint in the
        // rune frame color, not in a quality color.
        if ((int)lv < 5)
        {
            _textLv.gameObject.SetActive(true);
            _textLv.textSet(Ex.rich("Lv", 20) + lv);
        }
        else
        {
            _hintMax.gameObject.SetActive(true);
            _hintMax.color = Vals.Inst._runeFrameColor;
        }
    }

    public void RefreshBookIconCover(Game_Item genItem, Game_ItemBook bookPfb)
    {
        _iconCover.sprite = genItem.rIcon;

        // 宝典边框切换
        {
            // The frame follows the quality of the generated item, not the book's own quality.
            _bgQua.sprite = Vals.Inst._equipFrameSquare[ (int)bookPfb.rGenItem._quality ];
        }
        _iconCover.gameObject.SetActive(true);

        // 宝典偏移
        if (Glb<Ui_Backpack>.hasInst)
        {
            var rt = _iconCover.transform as RectTransform;
            // The cover's offset is picked by the book icon's sprite name from positions kept on
            // the Ui_Backpack instance. This is skipped when no backpack instance exists, so the
            // cover keeps its current position.
            if (_icon.sprite.name == "ic_book_reform")
            {
                rt.anchoredPosition = Glb<Ui_Backpack>.Inst._posReform;
            }
            else if (_icon.sprite.name == "ic_book_upg")
            {
                rt.anchoredPosition = Glb<Ui_Backpack>.Inst._posUpg;
            }
            else
            {
                rt.anchoredPosition = Glb<Ui_Backpack>.Inst._posOther;
            }
        }
    }

    public void RefreshBookNum()
    {
        _textNum.textSet(Ex.rich("x", 25) + _saveInfo._num.ToString());
        _textNum.gameObject.SetActive(true);
    }

    /// <summary>
    /// A static method that destroys every pooled effect and enchant overlay. Objects still held by
    /// a slot are not in the pools and are not destroyed. Any slot that later pools its held
    /// objects starts filling the now-empty caches again.
    /// </summary>
    public static void Recycle()
    {
        foreach(var fx in _cacheLegendFx)
        {
            foreach (var fxGameObject in fx.Value)
            {
                CommonCode.Ex_GameObject.safeDestory(fxGameObject);
            }
        }

        _cacheLegendFx.Clear();

        while (_cacheEnchant.Count > 0)
        {
            var obj = _cacheEnchant.Pop();
            if (obj != null)
            {
                CommonCode.Ex_GameObject.safeDestory(obj.gameObject);
            }
        }
        _cacheEnchant.Clear();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks are ignored while the warehouse's slot manager reports a drag in progress.
        if (Glb<Ui_WareHouse>.Inst.rSlotMrg.rIsDrag)
            return;
        // OnDrag calls Ex.isLocked under the same "onSlotClick" key with the last argument true,
        // which ties drag events to this click check.
        if (Ex.isLocked("onSlotClick", 0.1f, false))
            return;
        onPointerClick(eventData, this);
    }
    public void OnDrag(PointerEventData eventData)
    {
        Ex.isLocked("onSlotClick", 0.1f, true);
        onDrag(eventData, this);
    }
    public void OnDrop(PointerEventData eventData)
    {
        onDrop(eventData, this);
    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        onBeginDrag(eventData, this);
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        onEndDrag(eventData, this);
    }

} // end
} // end namespace
