/*
 * Shows one reward slot of a season pass level. Init picks the icon, size, count label and lock
 * state from the slot's config and the save. A click either shows the reward's description or
 * hands the claim back to the owning row through the stored callback. A slot holding several items
 * shows a gift icon, while a slot holding one item shows that item's own icon.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
    public class Ui_SeasonCard_MainView_Award_Item : MonoBehaviour
    {
        [SerializeField]
        private CustomUiState _uiState;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private Image _bookItemIcon;

        [SerializeField]
        private Text _textNum;

        [SerializeField]
        private Sprite _giftIcon;

        [SerializeField]
        private Sprite _optionalGiftIcon;

        [SerializeField]
        private Button _btnIcon;

        /// <summary>
        /// When set, clicks only show the description and never claim.
        /// </summary>
        [SerializeField]
        private bool _isOnlyShowDesc = false;

        [SerializeField]
        private GameObject _lockHigh;

        protected System.Action<bool> _onReceive;

        protected SeasonCardAwardItem _itemCfg;

        protected int _lv;

        protected bool _isHigh;
        private void Start()
        {
            _btnIcon.onClick.AddListener(BtnClick);
        }

        public void Init(SeasonCardAwardItem itemCfg, int lv, bool isHigh, Action<bool> onReceive)
        {
            _itemCfg = itemCfg;
            _lv = lv;
            _isHigh = isHigh;
            _onReceive = onReceive;
            _bookItemIcon.gameObject.SetActive(false);
            // Several items in one entry are shown as a single gift. The icon is left as it was
            // when the type is neither Select nor Gift.
            if (_itemCfg._itemData.Length > 1)
            {
                if (_itemCfg._itemType == (int)SeasonCardAwardItem.ItemType.Select)
                    _icon.sprite = _optionalGiftIcon;
                else if (_itemCfg._itemType == (int)SeasonCardAwardItem.ItemType.Gift)
                    _icon.sprite = _giftIcon;
                _textNum.textSet("");
            }
            else
            {
                var itemInfo = itemCfg._itemData[0].GetItemInfo();
                _icon.sprite = itemInfo._icon;
                _icon.SetNativeSize();
                if (itemInfo._isItemBook)
                {
                    _bookItemIcon.sprite = itemInfo._bookItemIcon;
                    _bookItemIcon.SetNativeSize();
                    _bookItemIcon.gameObject.SetActive(true);
                }
                var rt = _icon.transform as RectTransform;
                // Scales the native-size icon so its longer side is 128. A 256 by 128 icon gets
                // 0.5 and becomes 128 by 64, or 89.6 by 44.8 for gold, gem or coin after the extra
                // 0.7.
                float fitScale = 128 / rt.sizeDelta.x.max(rt.sizeDelta.y);
                if (itemCfg._itemData[0].rwType == Game_CompositeItem.eCompositeItem.gold || itemCfg._itemData[0].rwType == Game_CompositeItem.eCompositeItem.gem || itemCfg._itemData[0].rwType == Game_CompositeItem.eCompositeItem.coin)
                    fitScale *= 0.7f;
                rt.sizeDelta *= fitScale;
                var num = itemCfg._itemData[0].num;
                if (num > 1)
                    _textNum.textSet($"{num}");
                else
                    _textNum.textSet("");
            }

            // High-track slots show a lock while the high track is not unlocked.
            var isLockHigh = isHigh && !SeasonCardSave.Data._awardData._isUnlockHigh;
            _lockHigh.SetActive(isLockHigh);
            // A reached level shows got or unlock, depending on that track's received list; an
            // unreached level shows lock.
            if (SeasonCardSave.Data._awardData._lv >= lv)
            {
                var isGot = (isHigh ? SeasonCardSave.Data._awardData._highReceiveList : SeasonCardSave.Data._awardData._normalReceiveList).Contains(lv);
                _uiState.Change(isGot ? "got" : "unlock");
            }
            else
            {
                _uiState.Change("lock");
            }
            // This separate state picks the background from the config's own _isHigh flag, not
            // from the isHigh argument.
            _uiState.Change(itemCfg._isHigh ? "highBg" : "bg");
        }

        public void BtnClick()
        {
            // State is read again from the save on each click, so a slot claimed elsewhere shows
            // got without a new Init.
            var isUnlock = SeasonCardSave.Data._awardData._lv >= _lv;
            var isGot = false;
            if (isUnlock)
            {
                isGot = (_isHigh ? SeasonCardSave.Data._awardData._highReceiveList : SeasonCardSave.Data._awardData._normalReceiveList).Contains(_lv);
                _uiState.Change(isGot ? "got" : "unlock");
            }
            // If there is any reason the slot cannot be claimed now, the description popup is
            // shown instead. Only a reached, unclaimed, unlocked slot asks the row to claim.
            if (!isUnlock || isGot || _isOnlyShowDesc || (_isHigh && !SeasonCardSave.Data._awardData._isUnlockHigh))
            {
                if (_itemCfg._itemData.Length > 1)
                {
                    var icon = _giftIcon;
                    if (_itemCfg._itemType == (int)SeasonCardAwardItem.ItemType.Select)
                        icon = _optionalGiftIcon;
                    else if (_itemCfg._itemType == (int)SeasonCardAwardItem.ItemType.Gift)
                        icon = _giftIcon;
                    Ui_Desc_ItemRune.ShowDesc(icon, _itemCfg._itemDataNameLang, _itemCfg._itemDataLang);
                }
                else
                {
                    _itemCfg._itemData[0].ShowItemDesc("shop");
                }
            }
            else
            {
                _onReceive?.Invoke(_isHigh);
            }
        }
    }
}
