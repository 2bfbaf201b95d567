/*
 * Shows and pays out one season-card reward level. Show registers ui_btn_Close with Game_SaveLoad,
 * picks a template by the kind of the first reward, clones it once per reward, spreads the clones
 * horizontally, and fills each clone through SetItem. The clones are kept in items, so ui_btn_get
 * can read back the generated ids and ui_btn_Close can destroy them. ui_btn_get credits the
 * rewards and appends the level to the saved claimed list for this season and tier. It then closes
 * the popup and refreshes the owning card view.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_CardAward : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _item;
        [SerializeField]
        Text _title;
        [SerializeField]
        private float _offPosX;
        [SerializeField]
        private Ui_ShopSeasonCard _ui_card;

        [SerializeField]
        private Color[] _color;

        [SerializeField]
        private Button[] _btn_get;


        /// <summary>
        /// Holds the clones made by the current Show, in reward order, so index i matches
        /// _cfg._awradData[i] and _cfg._num[i]. It is emptied only by ui_btn_Close.
        /// </summary>
        List<GameObject> items = new List<GameObject>();
        SeasonCardCfg _cfg;
        /// <summary>
        /// A value of 1 means the rewards are currency shown on the plain template. A value of 2
        /// means item rewards shown through Ui_ShopCardAwardItem. Show sets it, and ui_btn_get uses
        /// it to choose the payout path.
        /// </summary>
        int _type;

        bool _isHigh;

        public Action openViewOnClose;

        /// <summary>
        /// Stored before the null check on cfg, so both buttons report the locked state even when
        /// there is nothing to show.
        /// </summary>
        bool _canReceive;

        void Start()
        {

        }

        void Update()
        {

        }

        public void Show(SeasonCardCfg cfg, bool isHigh, bool canReceive)
        {
            _canReceive = canReceive;
            _btn_get[0].gameObject.to(_canReceive);
            Game_SaveLoad.addUIItem(this.gameObject, ui_btn_Close);

            // _cfg is cleared first, so a null cfg leaves ui_btn_get with nothing to pay out.
            _cfg = null;
            if (cfg == null)
                return;
            _isHigh = isHigh;
            gameObject.to(true);
            Ex.textSetLocal(_title, string.Format(Ex.local("ui_shop_card_awardTitle"), cfg._level));
            _cfg = cfg;
            _type = 1;
            GameObject targetGo = null;
            // Only the first entry decides the kind, and every reward of this level then uses the
            // same template and the same SetItem branch.
            if (cfg._awradData[0] == ShopCardItemType.gold.ToString() ||
                cfg._awradData[0] == ShopCardItemType.gem.ToString() ||
                cfg._awradData[0] == ShopCardItemType.coin.ToString())
            {
                targetGo = _item[0];
            }
            else
            {
                targetGo = _item[1];
                _type = 2;
            }
            targetGo.to(true);
            // Only lengths 1, 2 and 3 are laid out. Any other length creates no clones.
            if (cfg._awradData.Length == 1)
            {
                var targetGO1 = UnityEngine.Object.Instantiate(targetGo, targetGo.transform.parent);
                Vector3 pos = targetGO1.transform.localPosition;
                pos.x = 0;
                targetGO1.transform.localPosition = pos;
                SetItem(targetGO1, _type, cfg, 0, pos);
            }
            else if (cfg._awradData.Length == 2)
            {
                // The first clone goes right and the second left of centre. With sizeDelta.x 200
                // and _offPosX 20, the positions are +120 and -120.
                bool isLeft = false;
                for (int i = 0; i < cfg._awradData.Length; i++)
                {
                    var targetGO1 = UnityEngine.Object.Instantiate(targetGo, targetGo.transform.parent);
                    RectTransform rt = targetGO1.GetComponent<RectTransform>();
                    Vector2 pos = rt.anchoredPosition;
                    pos.x = (rt.sizeDelta.x / 2 + _offPosX) * (isLeft ? -1 : 1);
                    isLeft = !isLeft;
                    rt.anchoredPosition = pos;
                    SetItem(targetGO1, _type, cfg, i, pos);
                }
            }
            else if (cfg._awradData.Length == 3)
            {
                // The first clone is centred. Later clones start from the template's x: i=1 moves
                // right by width+offset, and i=2 moves left. With width 200 and offset 20, the
                // positions are 0, +220 and -220.
                bool left = true;
                for (int i = 0; i < cfg._awradData.Length; i++)
                {
                    var targetGO2 = UnityEngine.Object.Instantiate(targetGo, targetGo.transform.parent);
                    RectTransform rt = targetGO2.GetComponent<RectTransform>();
                    Vector2 pos = rt.anchoredPosition;
                    if (i > 0)
                    {
                        pos.x -= (rt.sizeDelta.x + _offPosX) * (left ? -1 : 1);
                        left = !left;
                    }
                    else
                    {
                        pos.x = 0;
                    }

                    rt.anchoredPosition = pos;
                    SetItem(targetGO2, _type, cfg, i, pos);
                }
            }
            // The template is hidden again, so only the positioned clones remain visible.
            targetGo.to(false);
        }

        /// <summary>
        /// Also runs as the close callback registered in Show. openViewOnClose is cleared after it
        /// is invoked, so it fires only once per assignment.
        /// </summary>
        public void ui_btn_Close()
        {
            Game_SaveLoad.removeUIItem(this.gameObject);
            foreach (var item in items)
            {
                item.safeDestory();
            }
            items.Clear();
            openViewOnClose?.Invoke();
            openViewOnClose = null;
            Game_ExFunc.closeAllDesc();
            gameObject.to(false);
        }

        /// <summary>
        /// Registers the clone in items before filling it, which keeps the list order equal to the
        /// reward index.
        /// </summary>
        void SetItem(GameObject go, int type, SeasonCardCfg cfg, int index, Vector3 pos)
        {
            items.Add(go);
            Image image = go.GetComponent<Image>();
            RectTransform rt = go.GetComponent<RectTransform>();
            // Currency path. Gold and gem must match exactly, while voucher and coin match when
            // the entry merely contains that name. The sprite and the text colour come from fixed
            // slots of the card's sprite table and _color.
            if (type == 1)
            {
                if (cfg._awradData[index] == ShopCardItemType.gold.ToString())
                {
                    image.sprite = _ui_card.shopCardSpType[6];
                    Ex.uiText(go, "num").color = _color[1];
                }
                else if (cfg._awradData[index] == ShopCardItemType.gem.ToString())
                {
                    image.sprite = _ui_card.shopCardSpType[7];
                    Ex.uiText(go, "num").color = _color[0];
                }
                else if (cfg._awradData[index].IndexOf(ShopCardItemType.voucher.ToString()) >= 0)
                {
                    image.sprite = _ui_card.shopCardSpType[5];
                    Ex.uiText(go, "num").color = _color[2];
                }
                else if (cfg._awradData[index].IndexOf(ShopCardItemType.coin.ToString()) >= 0)
                {
                    image.sprite = _ui_card.shopCardSpType[8];
                    Ex.uiText(go, "num").color = _color[0];
                }

                Ex.textSet(Ex.uiText(go, "num"), "+" + cfg._num[index]);
                image.SetNativeSize();
                return;
            }
            // Item path. nameId becomes the id stored on the clone: equipment and runes get a
            // newly generated instance id from their level, while other kinds keep the raw reward
            // id.
            string nameId = "";
            Ui_ShopCardAwardItem item = go.GetComponent<Ui_ShopCardAwardItem>();
            Game_Item pfb = Game_Item.getPfb(cfg._awradData[index]);
            item.quality.color = Vals.Inst._itemQuaColorDark.getVal((int)cfg._quality, default(Color));
            Ex.uiImage(item.icon, "icon").sprite = pfb.rIcon;
            Ex.uiImage(item.icon, "icon").SetNativeSize();
            item._bdRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendEquip(cfg._awradData[index]));
            Ex.uiImage(item.icon, "shadow").sprite = pfb.rIcon;
            Ex.uiImage(item.icon, "shadow").SetNativeSize();
            item.bookItem.enabled = false;
            item.stratPos = pos;
            // Equipment shows its quality frame instead of a count, and it also hides the child
            // image named Image.
            if (pfb.rType == eItemType.equip)
            {
                nameId = Game_ItemEquip.genNewEquip(cfg._awradData[index],
               (int)cfg._datalevel[index], cfg._quality);
                item.quality.gameObject.to(true);
                item.num.gameObject.to(false);
                Ex.uiImage(item.icon, "Image").gameObject.to(false);
            }
            else if (pfb.rType == eItemType.rune)
            {
                nameId = Game_ItemRune.genNewRune(cfg._awradData[index],
                (int)cfg._datalevel[index]);
                item.quality.gameObject.to(false);
                item.num.gameObject.to(true);
                Ex.textSet(item.num, "x" + cfg._num[index]);
                item.bookItem.gameObject.to(false);
            }
            else if (pfb.rType == eItemType.book)
            {
                // Books show the icon of the item they generate, and their frame colour follows
                // that item's quality instead of the card's quality.
                nameId = cfg._awradData[index];
                item.quality.gameObject.to(true);
                Game_ItemBook book = pfb as Game_ItemBook;
                item.bookItem.sprite = Game_Item.getPfb(book.rGenItem._itemId).rIcon;
                item.quality.color = Vals.Inst._itemQuaColorDark.getVal((int)book.rGenItem._quality, default(Color));
                item.bookItem.enabled = true;
                go.transform.GetChild(0).gameObject.to(true);
                item.num.gameObject.to(true);
                Ex.textSet(item.num, "x" + cfg._num[index]);
            }
            else
            {
                item.quality.gameObject.to(false);
                nameId = cfg._awradData[index];
                item.num.gameObject.to(true);
                Ex.textSet(item.num, "x" + cfg._num[index]);
                item.bookItem.gameObject.to(false);
            }
            item.nameId = nameId;
            item.type = pfb.rType;
        }

        /// <summary>
        /// When locked, it only shows the tip and changes no saved data.
        /// </summary>
        public void ui_btn_get()
        {
            if (!_canReceive)
            {
                Ex.showTip(Ex.local("ui_shop_seasonCard_OptionalLockGetBuy"),Color.red);
                return;
            }
            // A missing config or an empty reward list returns before anything is credited or
            // saved.
            if (_cfg == null || _cfg._awradData.Length == 0)
                return;
            // Currency goes straight into the save fields. Gems are also reported as a
            // resource-flow source, and coin is also passed to Ex_CheatCheck. Vouchers are added
            // as items.
            if (_type == 1)
            {
                for (int i = 0; i < _cfg._awradData.Length; i++)
                {
                    if (_cfg._awradData[i] == ShopCardItemType.gold.ToString())
                    {
                        Game_SaveLoad.rwGold += _cfg._num[i];
                    }
                    else if (_cfg._awradData[i] == ShopCardItemType.gem.ToString())
                    {
                        Game_SaveLoad.rwGem += _cfg._num[i];
                        Game_ExFunc.sendGaSourceEvt(GA_source.gems, FENNERA.GAResourceFlowType.Source, _cfg._num[i], GA_itemType.SeasonCard, "");
                    }
                    else if (_cfg._awradData[i] == ShopCardItemType.coin.ToString())
                    {
                        Game_SaveLoad.wNotEventCoin += _cfg._num[i];
                        Ex_CheatCheck.Inst.legalAddCoin(_cfg._num[i]);
                    }
                    else if (_cfg._awradData[i].IndexOf(ShopCardItemType.voucher.ToString()) >= 0)
                    {
                        Game_SaveLoad.addItem(_cfg._awradData[i], _cfg._num[i]);
                    }
                }
                Glb<Ui_Shop>.Inst.refresh();
            }
            else if (_type == 2)
            {
                // Item rewards are credited by the nameId that SetItem stored on each clone, so
                // equipment and runes are added as the instances generated at display time.
                for (int i = 0; i < items.Count; i++)
                {
                    Game_SaveLoad.addItem(items[i].GetComponent<Ui_ShopCardAwardItem>().nameId, _cfg._num[i]);
                }
            }
            // 领取赛季卡
            string val = Game_SaveLoad.getSeasonCardVal(_isHigh ? "high" : "comm",
                _ui_card.rSeasonId, string.Empty);
            // The claimed levels are kept as a comma-separated string under the "high" or "comm"
            // key for the current season. For example, "3" becomes "3,5" when level 5 is claimed.
            if (val.isNull())
            {
                val = _cfg._level.ToString();
            }
            else
            {
                val = string.Format("{0},{1}", val, _cfg._level);
            }
            Game_SaveLoad.SetSeasonCardVal(_isHigh ? "high" : "comm",
                _ui_card.rSeasonId, val);
            // Saves before closing, so the claim is written even if the refresh that follows
            // fails.
            Game_SaveLoad.save();

            ui_btn_Close();
            _ui_card.Refresh();
        }

        /// <summary>
        /// Only reacts when the reward is locked. Otherwise the click does nothing.
        /// </summary>
        public void ui_btn_LockGet()
        {
            if (!_canReceive)
            {
                Ex.showTip(Ex.local("ui_shop_seasonCard_OptionalLockGetBuy"), Color.red);
                return;
            }
        }
    }
}
