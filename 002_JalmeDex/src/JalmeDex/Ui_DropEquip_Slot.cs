/*
 * Draws one item tile for drop and handbook grids and opens the item's description popup when
 * tapped. InitSlot must run first. It settles display quality and level (book items take those of
 * the item they generate), flags the item as season exclusive when a season loot table holds it,
 * builds _itemStr, stores the click and close callbacks, and prices the coin exchange. OnClick
 * reads that state to choose the popup type, then lifts and enlarges the icon with a glow
 * material. onClosePos, chained onto the popup's close callback, puts the icon back.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using CommonCode;
using CodeStage.AntiCheat.ObscuredTypes;

namespace JalmeDex {
    public class Ui_DropEquip_Slot : MonoBehaviour
    {
        [SerializeField] Button _button;
        [SerializeField] Image _icon;
        [SerializeField] Image _iconCover;
        [SerializeField] Image _iconShadow;
        [SerializeField] Image _bg;
        [SerializeField] Text _name;
        /// <summary>
        /// For equipment this is the string built by Game_ItemEquip.genNewEquip with the slot's
        /// level and quality; for every other type it is the prefab name. OnClick passes it to
        /// popItemDesc and looks up its prefab through toItemData()[0].
        /// </summary>
        string _itemStr = string.Empty;
        Action _onClick;
        Action _onClickPopClose;
        /// <summary>
        /// Range for the random z tilt of _bg in InitSlot, in degrees as Quaternion.Euler takes
        /// them: x is the lower bound and y the upper.
        /// </summary>
        [SerializeField] Vector2 _rotateRage;
        /// <summary>
        /// Rest position and scale of the icon. OnClick offsets from these values and onClosePos
        /// restores exactly these values.
        /// </summary>
        [SerializeField] Vector3 _oriIconPos;
        [SerializeField] Vector3 _oriIconScale;
        [SerializeField] Text _seasonExclusive;
        [SerializeField] GameObject _bdRecommend;

        [Header("——通币兑换——")]
        [SerializeField]Image _buyCoins;//通币兑换背景
        [SerializeField] Text _coinCost;
        /// <summary>
        /// Index 0 is used when _isLock is false and index 1 when it is true, for both _colorCost
        /// and _colorBg (see refreshCostColor).
        /// </summary>
        [SerializeField] Color[] _colorCost;//两个颜色，可兑换、无法兑换
        [SerializeField] Color[] _colorBg;//背景颜色
        [SerializeField] Color _coinColor;//通币icon字体色
        [SerializeField] Image _coinIcon;
        /// <summary>
        /// Index 1 is used for season-exclusive items, index 0 otherwise.
        /// </summary>
        [SerializeField] Sprite[] _coinSp;
        /// <summary>
        /// Holds either the season table's _cost or the breakup buy price computed in InitSlot. It
        /// is stored as an ObscuredInt rather than a plain int.
        /// </summary>
        ObscuredInt _cost = 0;
        bool _isLock = false;
        bool _isSeasonExclusive = false;
        /// <summary>
        /// The listener is added once per slot here. InitSlot only swaps the stored callbacks, so a
        /// reused slot never stacks listeners.
        /// </summary>
        private void Start() {
            _button.onClick.AddListener(()=> {
                OnClick();
            });
        }

        /// <summary>
        /// Popup opened by the last OnClick; it is destroyed together with the slot if it still
        /// exists.
        /// </summary>
        GameObject _descView;
        private void OnDestroy() {
            if (_descView) _descView.safeDestory();
        }

        public void OnClick()
        {
            // Before a new popup opens, the description window of the other kind is closed. For an
            // equip prefab an open Ui_Desc_ItemRune is destroyed; for anything else an open
            // Ui_Desc_ItemEquip is destroyed.
            if (Game_Item.getPfb(_itemStr.toItemData()[0]).rType == eItemType.equip)
            { if (Glb<Ui_Desc_ItemRune>.hasInst) { Glb<Ui_Desc_ItemRune>.Inst.ui_destroy(); } }
            else { if (Glb<Ui_Desc_ItemEquip>.hasInst) { Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy(); } }
            _onClick?.Invoke();
            // The popup type is chosen by priority: season exclusive first, then the coin lock,
            // else plain. A season item that is also locked still gets handbook_seasonCoin.
            var itemdescType = _isSeasonExclusive ? "handbook_seasonCoin" : _isLock ? "handbook_lock" : "handbook";
            _descView = Game_ExFunc.popItemDesc(_itemStr
                , itemdescType
                , _onClickPopClose
                , true ).gameObject;
            var mat = ResLoader.Load<Material>("uiItemGlow");
            // The glow is applied only while the icon has its default material, so repeated taps
            // do not stack the 24-unit lift or the 1.15 scale. onClosePos sets material to null,
            // and a Unity Graphic with no material assigned reports defaultMaterial, which re-arms
            // this check.
            if (_icon.material == _icon.defaultMaterial)
            {
                _icon.material = mat;
                // The glow tint follows the quality color that InitSlot already put on _bg.
                _icon.material.SetColor("_TintColor", _bg.color);
                _icon.rectTransform.anchoredPosition3D = _oriIconPos + new Vector3(0, 24);
                _icon.rectTransform.localScale = _oriIconScale * 1.15f;
                _iconShadow.rectTransform.localScale = _oriIconScale * 1.15f;
            }
        }

        /// <summary>
        /// Order matters here. Quality and level are settled first because the colors, the equip
        /// string and the exchange price all use them. isCoinLock defaults to true, which selects
        /// the locked cost colors and the handbook_lock popup.
        /// </summary>
        public void InitSlot(Game_Item equip, eItemQuality itemQuality, int level, HandbookType type, Action onClick = null , Action onClickPopClose = null, bool isCoinLock = true)
        {
            if (_iconCover != null)
                _iconCover.gameObject.to(false);

            // Equipment keeps the quality and level passed in. Books take quality and level from
            // the item they generate and show that item's icon over their own. A book whose prefab
            // is not a Game_ItemBook, and any other type, falls back to normal quality.
            if (equip.rType == eItemType.equip)
            { }
            else if (equip.rType == eItemType.book)
            {
                var item = Game_Item.getPfb(equip.name) as Game_ItemBook;
                if (item == null)
                {
                    itemQuality = eItemQuality.normal;
                }
                else
                {
                    itemQuality = item.rGenItem._quality;
                    level = item.rGenItem._itemLv;
                    if (_iconCover != null)
                    {
                        var iconPfb = Game_Item.getPfb(item.rGenItem._itemId);
                        if (iconPfb != null)
                        {
                            _iconCover.gameObject.to(true);
                            _iconCover.sprite = iconPfb.rIcon;
                        }
                    }
                }
            }
            else
                itemQuality = eItemQuality.normal;

            //季节赛专属掉落
            _isSeasonExclusive = false;
             // The recommend badge depends only on the item name.
             _bdRecommend.SetActive( Vals_BDRecommendation.Inst.isRecommendEquip(equip.name));

            // The season label is reset on every call, because a pooled slot may have shown one
            // for a previous item.
            _seasonExclusive.transform.parent.gameObject.SetActive(false);
            _seasonExclusive.text = "";

            // Searches the season loot tables in order. The first table holding an item with this
            // name sets the cost and the label ("S" followed by the season number at size 40), and
            // both loops stop.
            if (type == HandbookType.Season || type == HandbookType.RandShop)//命运刻纹图鉴 物品随机到了S1货币，需要特殊显示呢为 S1 + 100通币
            {
                Data_SeasonLoot[] seasons = Vals.Inst.rSeasonLoot;
                for (int i = 0; i < Vals.Inst.rSeasonLoot.Length; i++)
                {
                    var loot = Vals.Inst.getEquipLoots(seasons[i]._loot);
                    if (loot != null)
                    {
                        foreach (var item in loot)
                        {
                            if (item.loaded.name == equip.name)
                            {
                                _isSeasonExclusive = true;
                                _cost = (ObscuredInt)seasons[i]._cost;
                                _seasonExclusive.textSet("S" + string.Format("<size=40>{0}</size>", seasons[i]._seasonNum));
                                _seasonExclusive.transform.parent.gameObject.SetActive(true);
                                break;
                            }
                        }
                    }
                    if (_isSeasonExclusive == true)
                    {
                        break;
                    }
                }
            }
            // RandShop keeps the season label but clears the flag, so the popup type, coin icon
            // and price below follow the non-season path.
            if (type == HandbookType.RandShop)
                _isSeasonExclusive = false;

            _icon.sprite = equip.rIcon;
            _iconShadow.sprite = equip.rIcon;
            _icon.SetNativeSize();
            _bg.color = Vals.Inst._itemQuaColorDark.getVal(((int)itemQuality));
            _name.textSetLocal(equip.rGameName, LangPack.rFontS);
            _name.color = Vals.Inst._itemQuaColorBright.getVal(((int)itemQuality));

            if(equip.rType == eItemType.equip)
                _itemStr = Game_ItemEquip.genNewEquip(equip.name, level, itemQuality, "none", null, null, false, 0, false);
            else
                _itemStr = equip.name;
            _onClick = onClick;
            _onClickPopClose = onClickPopClose;
            // onClosePos is appended after the caller's callback. Combined delegates run in the
            // order they were added, and when the caller passed null, onClosePos is the only
            // target.
            _onClickPopClose += onClosePos;
            // The tilt is rolled again on every InitSlot.
            _bg.transform.localRotation = Quaternion.Euler(0,0, UnityEngine.Random.Range(_rotateRage.x, _rotateRage.y));

            _isLock = isCoinLock;
            _coinIcon.sprite = _isSeasonExclusive ? _coinSp[1] : _coinSp[0];
            _coinIcon.color = _isSeasonExclusive ? Color.white : _coinColor;
            _coinIcon.SetNativeSize();

            //命运刻纹兑换机制添加
            if (_buyCoins != null)
            {
                // This price block runs only on slots whose prefab has _buyCoins. Books hide it
                // and stop here, season items show the season cost, and everything else is priced
                // from the breakup tables.
                if (equip.rType == eItemType.book)
                {
                    _buyCoins.gameObject.to(false);
                    return;
                }

                if(_isSeasonExclusive)//季节通币道具
                {
                    _buyCoins.gameObject.to(true);
                    _coinCost.textSet(string.Format("{0}", _cost));
                }
                else
                {
                    _buyCoins.gameObject.to(true);
                    //拆解相关系数
                    breakItemType breakType = breakItemType.none;
                    // Without an open Ui_HandBook the break type stays none.
                    if (Glb<Ui_HandBook>.hasInst)
                    {
                        breakType = Glb<Ui_HandBook>.Inst.getBreakType();
                    }
                    //装备拆解有等级信息，宝物拆解不用
                    if (equip.rType == eItemType.equip)
                    {
                        // The equipment price depends on break type, quality and level; the price
                        // for other types depends only on type and name.
                        _cost = Vals_Breakup.Inst.getEquipBuyCoin(breakType, itemQuality, level);
                    }
                    else
                    {
                        _cost = Vals_Breakup.Inst.getItemBuyCoin(equip.rType, equip.name);
                    }
                    _coinCost.textSet(string.Format("{0}", _cost));
                    refreshCostColor();
                }

            }
        }

        public void onClosePos()
        {
            // The popup may close after this slot was destroyed. A destroyed Unity object compares
            // equal to null, so the reset is skipped in that case.
            if (this == null) return;
            _icon.material = null;
            _icon.rectTransform.anchoredPosition3D = _oriIconPos;
            _icon.rectTransform.localScale = _oriIconScale;
            _iconShadow.rectTransform.localScale = _oriIconScale;
        }


        public void refreshCostColor()
        {
            if (_buyCoins == null) return;

            if (_isLock)
            {
                _coinCost.color = _colorCost[1];
                _buyCoins.color = _colorBg[1];
            }
            else
            {
                _coinCost.color = _colorCost[0];
                _buyCoins.color = _colorBg[0];
            }
        }

        /// <summary>
        /// Only _bg's object is toggled; every other element keeps its state.
        /// </summary>
        public void Show(bool isShow)
        {
            _bg.gameObject.SetActive(isShow);
        }
    }
}
