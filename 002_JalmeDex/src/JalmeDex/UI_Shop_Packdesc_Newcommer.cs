/*
 * Newcomer pack panel: show lists the pack's composite rewards as icon rows and joins one
 * description line per reward into a single text. Reward rows are cloned from the hidden _item
 * template when needed and kept in _itemList between showings. Each showing hides all rows first,
 * then enables only as many as the pack has. After a successful purchase, each reward is granted
 * through Game_CompositeItem.AddItem, the game is saved and an analytics event is sent.
 */
using CommonCode;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_Shop_Packdesc_Newcommer : UI_Shop_Packdesc
    {
        [SerializeField]
        private Button _purchaseBtn;

        [SerializeField]
        private GameObject _item;

        IAP_NewCommerPack _packData;
        public void show(IAP_NewCommerPack packData)
        {
            _packData = packData;
            gameObject.to(true);
            setIapProps(packData._iapProps);

            _mark = packData._mark;

            slowUpdate();
            StartCoroutine(coTimeUpdate());

            // Hiding every kept row first means a pack with fewer rewards than the last one leaves
            // no old rows visible.
            foreach (var item in _itemList)
            {
                item.gameObject.SetActive(false);
            }

            _item.gameObject.SetActive(false);
            var strItem = "";

            for (int i = 0; i < packData._items.Length; i++)
            {
                // A row is cloned only when index i has none yet; for example, 2 kept rows and 4
                // rewards clone rows for i = 2 and 3.
                if (_itemList.Count <= i)
                {
                    var item = Instantiate(_item, _item.transform.parent);
                    _itemList.Add(item);
                }

                // coin rewards use the composite coin icon. item rewards use the item's icon, name
                // and description. roleLv rewards set only the count text, so the row keeps
                // whatever icon it already has.
                if (packData._items[i].rwType == Game_CompositeItem.eCompositeItem.coin)
                {
                    _itemList[i].uiImage("icon").sprite = Game_CompositeItem.Inst.rCoinIcon;
                    _itemList[i].uiImage("icon").SetNativeSize();
                    _itemList[i].uiText("num").textSet(packData._items[i].num.ToString());
                    strItem += CommonCode.Ex.local("coin")  + ":" + CommonCode.Ex.local("ui_coinDesc");
                }
                else if (packData._items[i].rwType == Game_CompositeItem.eCompositeItem.item)
                {
                    var item = Game_Item.getPfb(packData._items[i].itemID);
                    _itemList[i].uiImage("icon").sprite = item.rIcon;
                    _itemList[i].uiImage("icon").SetNativeSize();
                    _itemList[i].uiText("num").textSet(packData._items[i].num.ToString());
                    strItem += CommonCode.Ex.local(item.rGameName) + ":" + CommonCode.Ex.local(item.rDesc);
                }
                else if (packData._items[i].rwType == Game_CompositeItem.eCompositeItem.roleLv)
                {
                    _itemList[i].uiText("num").textSet(string.Format(CommonCode.Ex.local("ui_roleLv_awardTitle"), packData._items[i].num));
                    strItem += string.Format(CommonCode.Ex.local("ui_roleLv_awardTitle"), packData._items[i].num);
                }

                // The newline goes only between entries, so the text has no trailing line break.
                if (i + 1 < packData._items.Length)
                {
                    strItem += "\n";
                }

                _itemList[i].gameObject.SetActive(true);
            }

            _descText.textSet(strItem, LangPack.rFontS);
            _descText.MyBestFit();
        }

        public override void purchaseItem()
        {
            // Nothing happens until show has supplied pack data.
            if (_packData == null)
            {
                return;
            }

            // _mark is copied at buy time, so the callback records the pack shown when buy was
            // pressed.
            var mark = _mark;
            Purchaser.Instance.BuyProduct(_iapProps._id, () =>
            {
                Game_SaveLoad.setPackPurchased(mark);
                for (int i = 0; i < _packData._items.Length; i++)
                {
                    Game_CompositeItem.AddItem(_packData._items[i]);
                }

                Game_SaveLoad.save(true);
                // The analytics event carries the endless record level and a label joining server
                // name, role id and role level.
                Game_ExFunc.sendGa("IAP", "BuyNewbiePack", _iapProps._id, Game_SaveLoad.rwEndlessRecordLevel.ToString(), Ex_DataNetOp.getServerName() + "_" + Game_SaveLoad.rwRoleId + "_" + Game_SaveLoad.rwRoleLv);
            });
        }

        List<GameObject> _itemList = new List<GameObject>();
    }
}
