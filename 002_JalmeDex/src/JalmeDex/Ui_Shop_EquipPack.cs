/*
 * Shows one equipment pack entry in the shop and keeps its price display current. When the player
 * owns the voucher named by _voucherId, the display shows the owned count and the voucher's icon;
 * otherwise it shows _cost and the _zuanshi sprite. checkAndShow shows or hides this entry and
 * _relativeGo by comparing the player's reached level with the unlock level configured for
 * _packId. The first time the pack is shown unlocked, it also clears the pack's hint and gift
 * entry. Update re-applies the price display every frame, and the click handlers pass the pack's
 * data to the shop.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_EquipPack : MonoBehaviour
    {
        [SerializeField]
        eItemQuality _maxItemQuality;
        [SerializeField]
        DInt _packId;
        [SerializeField]
        DInt _cost;
        [SerializeField]
        string _voucherId;
        RectTransform _rect;
        [SerializeField]
        Text _textCost;
        [SerializeField]
        GameObject _relativeGo;
        [SerializeField]
        Image _itemImage;
        [SerializeField]
        Sprite _zuanshi;

        void Awake()
        {
            _rect = transform.GetComponent<RectTransform>();
        }
        void Update()
        {
            // Update does nothing unless both display references are assigned, so an entry without
            // a price display is allowed.
            if (_textCost == null || _itemImage == null)
            {
                return;
            }
            int num = Game_SaveLoad.getItemNum(_voucherId);
            // A zero or negative voucher count means the pack is paid with _cost; for example 0
            // vouchers shows _cost, while 3 vouchers shows "3" with the voucher's icon.
            if (num <= 0)
            {
                Ex.textSet(_textCost, _cost.ToString());
                _itemImage.sprite = _zuanshi;
            }
            else
            {
                Ex.textSet(_textCost, num.ToString());
                var item = Game_Item.getPfb(_voucherId);
                if (item != null && _itemImage != null)
                {
                    _itemImage.sprite = item.rIcon;
                    _itemImage.GetComponent<Shadow>().enabled = true;
                }
            }
        }
        public void checkAndShow()
        {
            // _packId indexes the unlock-level config, so it must be a valid index into
            // _unlockPackLevel.
            if (Game_SaveLoad.rwReachLevel < Vals.Inst._IAPPackCfgs._unlockPackLevel[_packId])
            {
                Ex_GameObject.to(gameObject, false);
                if (_relativeGo != null)
                {
                    Ex_GameObject.to(_relativeGo, false);
                }
            }
            else
            {
                Ex_GameObject.to(gameObject, true);
                if (_relativeGo != null)
                {
                    Ex_GameObject.to(_relativeGo, true);
                }
                int num = Game_SaveLoad.getItemNum(_voucherId);
                if (num <= 0)
                {
                    Ex.textSet(_textCost, _cost.ToString());
                    _itemImage.sprite = _zuanshi;
                    _itemImage.GetComponent<Shadow>().enabled = false;
                }
                else
                {
                    Ex.textSet(_textCost, num.ToString());
                    var item = Game_Item.getPfb(_voucherId);
                    _itemImage.sprite = item.rIcon;
                    _itemImage.GetComponent<Shadow>().enabled = true;
                }
                // The hint is set only once, and the "shopEquipGiftUnlock{_packId}" gift is
                // removed at the same moment, so this key must match the one the gift was added
                // under.
                if (!Game_SaveLoad.getEquipPackHint(_packId))
                {
                    Game_SaveLoad.setEquipPackHint(_packId);
                    BattleUiEventManager.Inst.RemoveGift($"shopEquipGiftUnlock{_packId}");
                }
            }
        }

        public void onClick()
        {
            Game_ExFunc.closeAllDesc();
            Glb<Ui_Shop>.Inst.showPackDesc(_packId, _voucherId, _maxItemQuality, _cost);
        }
        public void onClickOutSide()
        {
            // This opens the shop with argument 1, then clears the hint and gift without checking
            // whether they were already cleared.
            Glb<Ui_Battle>.Inst.ui_btnShop(1);
            Game_SaveLoad.setEquipPackHint(_packId);
            BattleUiEventManager.Inst.RemoveGift($"shopEquipGiftUnlock{_packId}");
        }
    }
}
