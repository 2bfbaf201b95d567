/*
 * Shows one reward entry as a card in the preview strip and bends it by its distance from the
 * strip position. Init fills the icon and title, and either a rare tag or the drop chance.
 * Ui_RebelGift calls Init once per config entry and refresh every frame. A click opens an item
 * description built from the string prepared in Init; gold and gem cards never prepare one.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using texts = CommonCode.Ex;

namespace JalmeDex
{
    public class Ui_RebelGift_PondItem : MonoBehaviour
    {
        [SerializeField] private Text _textTitle;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _itemImage;
        [SerializeField] private Vector3 _scale;
        [SerializeField] private Vector3 _itemScale;
        [SerializeField] private Vector3 _bookScale;
        [SerializeField] private GameObject _textRare;
        [SerializeField] private Sprite _spGold, _spGem;

        /// <summary>
        /// The card's slot in the strip; it sets both its x position and its offset from the strip
        /// position.
        /// </summary>
        private int _index;
        /// <summary>
        /// Description popup opened by a click; destroyed when the card is disabled.
        /// </summary>
        GameObject _uiDesc;

        Vals_GameActivity.RebelGiftItemCfg _data;
        string _itemStr;
        [SerializeField] Vector3 _initRot;

        /// <summary>
        /// X position of card 0; each later card sits one card width further right.
        /// </summary>
        [SerializeField] int _startPosX = 120;
        [SerializeField] int _maxPosX = 100;
        [SerializeField] float _maxRotY = 90;
        [Header("效果配置")]
        [SerializeField] private RectTransform _rect, _rectBg;

        [SerializeField] private AnimationCurve _curve_posx;
        [SerializeField] private AnimationCurve _curve_roty;
        /// <summary>
        /// Visible window: a card stays active while its offset lies between -1 and 7, and is
        /// hidden outside it.
        /// </summary>
        float _maxOffset = 7;
        float _minOffset = -1;

        private void OnDisable()
        {
            if (_uiDesc)
            {
                _uiDesc.safeDestory();
            }
        }

        public void Init(Vals_GameActivity.RebelGiftItemCfg data, int index, int allRate)
        {
            // Positions and names the card first, so this is done even when the card destroys
            // itself below.
            refreshItemData(index);

            _data = data;
            if (data._itemID == "gold")
            {
                _icon.sprite = _spGold;
                _icon.transform.localScale = _scale;
                _itemImage.gameObject.SetActive(false);
                texts.textSetLocal(_textTitle, "gold", LangPack.rFontL);
            }
            else if (data._itemID == "gem")
            {
                _icon.sprite = _spGem;
                _icon.transform.localScale = _scale;
                _itemImage.gameObject.SetActive(false);
                texts.textSetLocal(_textTitle, "gem", LangPack.rFontL);
            }
            else
            {
                var itemPfb = Game_Item.getPfb(data._itemID);
                // An unknown item id logs an error, destroys this card and stops Init.
                if (itemPfb == null)
                {
                    Debug.LogError(data._itemID + "异常");
                    this.gameObject.safeDestory();
                    return;
                }

                if (itemPfb.rType == eItemType.equip)
                {
                    // Builds a preview equip: generates one, then clears its random properties and
                    // serializes it again, so the description shows the item without rolled
                    // properties.
                    _itemStr = Game_ItemEquip.genNewEquip(itemPfb.name, 1);
                    var itemStrs = Ex.toItemData(_itemStr);
                    Game_ItemEquip_Save _equSave = Game_ItemEquip_Save.loadStr(itemStrs[1]);
                    _equSave._randProps = new System.Collections.Generic.Dictionary<string, object[]>();
                    _itemStr = Game_ItemEquip.updateSaveData(itemStrs[0], _equSave);
                    _itemImage.gameObject.SetActive(false);
                    _icon.transform.localScale = _itemScale;
                }
                else if (itemPfb.rType == eItemType.book)
                {
                    var itemBookPfb = itemPfb as Game_ItemBook;
                    if (itemBookPfb == null)
                    {
                        Debug.LogError(data._itemID + "异常");
                        this.gameObject.safeDestory();
                        return;
                    }

                    // A book also shows the icon of the item it generates; if that item cannot be
                    // found, the card is destroyed instead.
                    var _gen = Game_Item.getPfb(itemBookPfb.rGenItem._itemId);
                    if (_gen == null)
                    {
                        Debug.LogError(itemBookPfb.rGenItem._itemId + "异常");
                        this.gameObject.safeDestory();
                        return;
                    }

                    _itemImage.gameObject.SetActive(true);
                    _itemImage.sprite = _gen.rIcon;
                    _icon.transform.localScale = _bookScale;
                    _itemStr = data._itemID;
                }
                else
                {
                    _itemStr = data._itemID;
                    _itemImage.gameObject.SetActive(false);
                    _icon.transform.localScale = _itemScale;
                }

                _icon.sprite = itemPfb.rIcon;
                texts.textSetLocal(_textTitle, itemPfb.rGameName, LangPack.rFontL);
            }

            _icon.SetNativeSize();

            // When _curVersion is None, the card shows the drop chance instead of the rare tag.
            // For example, rate 25 of a total of 200 shows 12.5%, formatted with one decimal.
            if (Vals.Inst._versionType._curVersion != versionType.None)
            {
                _textRare.gameObject.SetActive(data._isRare);
                _textRare.GetComponent<Text>().textSet(texts.local("ui_rare"));
            }
            else
            {
                _textRare.gameObject.SetActive(true);
                float rate = data._rate / (float)allRate * 100;
                string rateStr = texts.local("ui_skinshop_desc_Getprobability") + ":" + rate.ToString("f1") + "%";
                _textRare.GetComponent<Text>().textSet(rateStr);
            }
        }

        public void refresh(float standId)
        {
            // Distance of this card from the strip position; for example, index 5 at position 3.4
            // gives 1.6.
            float offset = _index - standId;

            if (offset > _maxOffset || offset < _minOffset)
            {
                gameObject.to(false);
                return;
            }
            else
            {
                gameObject.to(true);
            }

            float posX = 0;
            float rotY = _initRot.y;
            if (offset > 0)
            {
                if (_maxOffset < 1)
                {
                    posX = _curve_posx.Evaluate(offset / _maxOffset) * _maxPosX;
                    rotY = _curve_roty.Evaluate(offset / _maxOffset) * _maxRotY;
                }
                else if (_maxOffset - offset < 1)
                {
                    posX = _curve_posx.Evaluate(1 - _maxOffset + offset) * _maxPosX;
                    rotY = _curve_roty.Evaluate(1 - _maxOffset + offset) * _maxRotY;
                }
            }
            else if (offset < 0)
            {
                // A card sliding off the left reads the curves at -offset, from 0 to 1 across the
                // window's lower bound of -1.
                posX = _curve_posx.Evaluate(-offset) * _maxPosX;
                rotY = _curve_roty.Evaluate(-offset) * _maxRotY;
            }

            // The sign flips by side, so cards left of the position shift and turn one way and
            // cards to the right the other way.
            _rectBg.anchoredPosition = Vector2.right * posX * (offset < 0 ? 1 : -1);
            _rect.localRotation = Quaternion.Euler(0, rotY * (offset < 0 ? 1 : -1), 0);
        }

        public void refreshItemData(int index)
        {
            _index = index;
            gameObject.name = _index.ToString();
            // With _startPosX 120 and a card width of 200, index 3 sits at x = 720.
            _rect.anchoredPosition = new Vector2(_startPosX + index * _rect.sizeDelta.x, _rect.anchoredPosition.y);
        }

        public void ui_btnClick()
        {
            // Gold and gem cards never set _itemStr; this check covers them.
            if (_itemStr.isNull())
                return;
            _uiDesc = Game_ExFunc.popItemDesc(_itemStr, "shop", null, true, 0).gameObject;
        }
    }
}
