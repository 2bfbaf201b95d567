/*
 * Fills one reward row of the multiple-reward list from an award type, a key string, a count and
 * an optional extra object. Init first resets the title colours, the legendary-quality effect and
 * every icon under the icon holder. It then turns on only the icon and text for the type and hides
 * the row's root until Show plays its scale tween. Equipment rows may create and keep
 * legendary-quality effect objects, and these are reused across Init calls when the effect
 * resource name still matches. showDesc opens a ghost detail view for ghost rows and an item
 * description for everything else.
 */
using System;
using DG.Tweening;
using Season2;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using Season1;
using Season3;
using Season6;

namespace JalmeDex
{
    public class Ui_MultipleRewardCanvas_item : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _root;

        [SerializeField]
        private Image _title;
        [SerializeField]
        private Text _textTitle;
        [SerializeField]
        private Text _textCount;

        [SerializeField]
        private Transform _iconItem;
        [SerializeField]
        private Image _itemIcon;
        [SerializeField]
        private Image _goldIcon;
        [SerializeField]
        private Image _gemIcon;
        [SerializeField]
        private Image _coinIcon;

        [SerializeField]
        private Image _ore1Icon;
        [SerializeField]
        private Image _ore2Icon;
        [SerializeField]
        private Image _ore3Icon;
        [SerializeField]
        private Image _ore4Icon;
    
        [SerializeField]
        private Image _s1MatIcon;

        [SerializeField]
        private Image _dungeonShardIcon;

        [SerializeField]
        private Image _ghostIcon;
        /// <summary>
        /// The two-colour arrays below are indexed 0 for common ghosts and 1 for special ghosts, so
        /// each needs at least two entries.
        /// </summary>
        [Header("——幽灵配置——")]
        [SerializeField]
        private Material _ghostMat;
        [SerializeField]
        private Material _specialGhostMat;
        [SerializeField]
        private GameObject _fxGhost;
        [SerializeField]
        private GameObject _fxSpecialGhost;
        [SerializeField]
        private Color[] _ghostBgColor;
        [SerializeField]
        private Color[] _titleTextGhostColor;

        [SerializeField]
        private Ui_Desc_Ghost _descGhost;

        [SerializeField]
        private Image _s3Ticket;

        [SerializeField]
        private AnimationCurve _ScaleCurve;

        #region 臻品特效
        /// <summary>
        /// Effect instances created on demand for legendary equipment and kept for reuse while the
        /// effect resource name stays the same.
        /// </summary>
        private GameObject _fxLegendQualiay;
        private GameObject _fxLegendQualiayEx;
        #endregion

        /// <summary>
        /// Type, key and extra object from the last Init, used by showDesc.
        /// </summary>
        private Game_SaveLoad.eEndlessMultipleAwardType _type;
        private string _data;
        private object _exData;
        /// <summary>
        /// data is the reward key, such as a currency name, an item string, a shard key, a ticket
        /// key or an ore name. exData must be a CavalierEntity for ghost rows. If that is missing,
        /// or an item key has no prefab, the row hides itself and returns early.
        /// </summary>
        public void Init(Game_SaveLoad.eEndlessMultipleAwardType type, string data, int count, object exData = null) {
            _type = type;
            _data = data;
            _exData = exData;
            // A count of 1 or less shows no count text, and 3 shows "X3".
            _textCount.textSet(count > 1 ? string.Format("X{0}", count) : "");
            
            // The title colours start at quality index 0; only equipment and ghost rows change
            // them below.
            _title.color = Vals.Inst._itemQuaColorDark[0];
            _textTitle.color = Vals.Inst._itemQuaColorBright[0];
            if (_fxLegendQualiay)
                _fxLegendQualiay.gameObject.SetActive(false);

            // Every icon under the holder is switched off, so a reused row shows only the icon
            // chosen for its current type.
            for (int i = 0; i < _iconItem.childCount; i++) {
                _iconItem.GetChild(i).gameObject.SetActive(false);
            }
            switch (type) {
                case Game_SaveLoad.eEndlessMultipleAwardType.currency: {
                    if (data == Game_SaveLoad.eEndlessMultipleCurrencyType.gold.ToString()) {
                        _goldIcon.gameObject.SetActive(true);
                        _textTitle.textSetLocal("gold");
                    }
                    else if (data == Game_SaveLoad.eEndlessMultipleCurrencyType.gem.ToString()) {
                        _gemIcon.gameObject.SetActive(true);
                        _textTitle.textSetLocal("gem");
                    }
                    else if (data == Game_SaveLoad.eEndlessMultipleCurrencyType.coin.ToString()) {
                        _coinIcon.gameObject.SetActive(true);
                        _textTitle.textSetLocal("coin");
                    }
                    break;
                }
                case Game_SaveLoad.eEndlessMultipleAwardType.item: {
                    // The item key splits into parts; part 0 is the prefab key and, for equipment,
                    // part 1 is the saved equipment data.
                    var arr = data.toItemData();
                    var itemPfb = Game_Item.getPfb(arr[0]);
                    if (itemPfb == null) {
                        gameObject.SetActive(false);
                        return;
                    }
                    _itemIcon.gameObject.SetActive(true);
                    _itemIcon.sprite = itemPfb.rIcon;
                    _textTitle.textSetLocal(itemPfb.rGameName);
                    if (itemPfb.rType == eItemType.equip)
                    {
                        var saveData = Game_ItemEquip_Save.loadStr(arr[1]);
                        // The equipment quality value indexes the dark and bright quality colour
                        // tables and the effect tables below.
                        _title.color = Vals.Inst._itemQuaColorDark[(int)saveData._quality];
                        _textTitle.color = Vals.Inst._itemQuaColorBright[(int)saveData._quality];
                        
                        if (saveData.rRandPropLegend.isNotNull())
                        {
                            
                            var fx = Vals_LegendProp.Inst._fxEquipPackIconQualiay[(int)saveData._quality];
                            if (fx == null || fx.rwAssetPath.isNull())
                            {
                                Debug.LogError("未找到对应品质的精华属性特效");
                            }
                            else
                            {
                                // An existing effect object is kept when its name equals the
                                // resource name. Otherwise it is destroyed and a new copy is
                                // placed at the icon's position.
                                if (_fxLegendQualiay != null && fx.rResName != _fxLegendQualiay.name)
                                {
                                    _fxLegendQualiay.safeDestory();
                                    _fxLegendQualiay = null;
                                }
                                if (_fxLegendQualiay == null)
                                {
                                    _fxLegendQualiay = GameObject.Instantiate(fx.loaded, _itemIcon.transform.parent);
                                    _fxLegendQualiay.transform.localPosition = _itemIcon.transform.localPosition;
                                }
                                _fxLegendQualiay.SetActive(true);
                            }
                            // The extra effect is shown only when the legendary property is at its
                            // maximum, and is hidden otherwise.
                            if (Vals_LegendProp.Inst.rIsPropMax(saveData))
                            {
                                fx = Vals_LegendProp.Inst._fxEquipPackIconQualiayEx[(int)saveData._quality];
                                if (fx == null || fx.rwAssetPath.isNull())
                                {
                                    Debug.LogError("未找到对应品质的精华属性特效");
                                }
                                else
                                {
                                    if (_fxLegendQualiayEx != null && fx.rResName != _fxLegendQualiayEx.name)
                                    {
                                        _fxLegendQualiayEx.safeDestory();
                                        _fxLegendQualiayEx = null;
                                    }
                                    if (_fxLegendQualiayEx == null)
                                    {
                                        _fxLegendQualiayEx = GameObject.Instantiate(fx.loaded, _itemIcon.transform.parent);
                                        _fxLegendQualiayEx.transform.localPosition = _itemIcon.transform.localPosition;
                                    }
                                    _fxLegendQualiayEx.SetActive(true);
                                }
                            }
                            else
                            {
                                if (_fxLegendQualiayEx != null)
                                {
                                    _fxLegendQualiayEx.SetActive(false);
                                }
                            }
                        }
                        else
                        {
                            // Equipment without a legendary property hides any effect left from an
                            // earlier use of this row.
                            if (_fxLegendQualiay != null)
                            {
                                _fxLegendQualiay.SetActive(false);
                            }
                            if (_fxLegendQualiayEx != null)
                            {
                                _fxLegendQualiayEx.SetActive(false);
                            }
                        }
                    }
                    break;
                }

                case Game_SaveLoad.eEndlessMultipleAwardType.dungeonShard: {
                    var cfg = Vals.Inst.getDungeonShard(data);
                    _dungeonShardIcon.gameObject.SetActive(true);
                    // The shard icon is found by matching the config's icon frame key in the shard
                    // icon list. The shard name is written to the "name" text under the icon.
                    _dungeonShardIcon.sprite = Vals.Inst._shardIcon.find(Val => Val._key == cfg._iconFrame)._val;
                    _dungeonShardIcon.uiText("name").textSetLocal(cfg._gameName);
                    break;
                }

                case Game_SaveLoad.eEndlessMultipleAwardType.s2Ghost: {
                    var hero = (exData as CavalierEntity);
                    if (hero == null) {
                        gameObject.SetActive(false);
                        return;
                    }

                    // Special ghosts take their icon from the design with the same name; common
                    // ghosts build it from an icon index and a name part.
                    if (hero.special) {
                        var design = SingletonConfig<Season2Config>.instance.GetSpecialDesignByName(hero.name);
                        _ghostIcon.sprite = design.icon;
                    }
                    else
                    {
                        _ghostIcon.sprite = SingletonConfig<Season2Config>.instance.GetGhostIcon(hero.iconIndex, hero.nameSet.mainP);
                    }
                    _title.color = hero.special ? _ghostBgColor[1] : _ghostBgColor[0];
                    _textTitle.color = hero.special ? _titleTextGhostColor[1] : _titleTextGhostColor[0];
                    _ghostIcon.material = hero.special ? _specialGhostMat : _ghostMat;
                    _fxSpecialGhost.gameObject.SetActive(hero.special);
                    _fxGhost.gameObject.SetActive(!hero.special);
                    // The ghost row's title is its level, such as "Lv:5", not a localised name.
                    _textTitle.textSet($"Lv:{hero.lv}");
                    _ghostIcon.transform.parent.gameObject.SetActive(true);
                    break;
                }

                case Game_SaveLoad.eEndlessMultipleAwardType.s3Ticket: {
                    // Plain tickets use the normal ticket icon. Other keys are boss levels, where
                    // a hidden boss below layer 3 uses the hidden-boss ticket and any other boss
                    // uses its own ticket icon and name.
                    if (data == "s3_ticket") {
                        _s3Ticket.gameObject.SetActive(true);
                        _s3Ticket.sprite = SingletonConfig<Season3Config>.instance.ticketSet.normal;
                        _textTitle.textSetLocal("ticket_s3_normal");
                    }
                    else {
                        var cfg = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(data);
                        _s3Ticket.gameObject.SetActive(true);
                        if (cfg._isHideBoss && cfg._layer < 3) {
                            _s3Ticket.sprite = SingletonConfig<Season3Config>.instance.ticketSet.hideBossNeed;
                            _textTitle.textSetLocal("ticket_s3_hide");
                        }
                        else {
                            _textTitle.textSetLocal(cfg._ticketItem);
                            _s3Ticket.sprite = cfg.GetIcon();
                        }
                    }
                    
                    break;
                }

                case Game_SaveLoad.eEndlessMultipleAwardType.s1Mat: {
                    var cfg = Vals_Season.Inst.getS1ItemData(data);
                    _s1MatIcon.gameObject.SetActive(true);
                    _s1MatIcon.sprite = cfg.Icon;
                    // SetNativeSize makes the material icon use the sprite's own pixel size.
                    _s1MatIcon.SetNativeSize();
                    break;
                }

                case Game_SaveLoad.eEndlessMultipleAwardType.s6Ore: {
                    // Ore keys are compared with the ore type names. A key that matches none
                    // leaves every icon off.
                    if (data == S6OreType.Ore1.ToString()) {
                        _ore1Icon.gameObject.SetActive(true);
                    }
                    else if (data == S6OreType.Ore2.ToString()) {
                        _ore2Icon.gameObject.SetActive(true);
                    }
                    else if (data == S6OreType.Ore3.ToString()) {
                        _ore3Icon.gameObject.SetActive(true);
                    }
                    else if (data == S6OreType.Ore4.ToString()) {
                        _ore4Icon.gameObject.SetActive(true);
                    }
                    break;
                }
            }
            // The root is hidden so the row stays invisible until Show is called.
            _textTitle.MyBestFit();
            _root.gameObject.SetActive(false);
        }

        public void Show() {
            _root.gameObject.SetActive(true);
            // Tweens the scale to 0 over half a second, shaped by the serialized curve.
            // SetUpdate(true) makes the tween ignore time scale.
            _root.DOScale(0, 0.5f).SetUpdate(true).SetEase(_ScaleCurve);
        }

        public void showDesc() {
            // Ghost rows open the ghost view for the stored hero; any other row closes open
            // descriptions and pops the description for its key.
            if (_type == Game_SaveLoad.eEndlessMultipleAwardType.s2Ghost && _exData !=null && _exData is CavalierEntity)
            {
                _descGhost.ShowOneView(_exData as CavalierEntity);
                return;
            }
            Game_ExFunc.closeAllDesc();
            Game_ExFunc.popItemDesc(_data, "shop", null);
        }
    }

    /// <summary>
    /// Serializable pair of a name and a video clip, so it can be edited as one entry in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class VideoPack
    {
        public string name;
        public UnityEngine.Video.VideoClip video;
    }
}
