/*
 * Fixed-content pack of currencies and items. show parses each "name-count" entry into the
 * parallel arrays itemStr and itemNum, then fills one icon row per entry from a template. Rows are
 * cloned only when needed and reused, and close destroys them and empties the list. On a
 * successful purchase, the pack is marked bought and gold, gem and metal amounts go into the
 * matching currencies. Other items are added by id and count, then the open shop is refreshed and
 * the game saved.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_Shop_Packdesc_Key : UI_Shop_Packdesc
    {
        IAP_KeyPack data;
        [SerializeField] Sprite[] itemImage;
        List<RectTransform> _listItem = new List<RectTransform>();
        [SerializeField] RectTransform item;

        string[] itemStr;
        int[] itemNum;
        public void show(IAP_KeyPack packData)
        {
            data = packData;
            itemStr = new string[data._itemStr.Length];
            itemNum = new int[data._itemStr.Length];

            for (int i = 0; i < data._itemStr.Length; i++)
            {
                // Each entry must be name-count with an integer count; for example, "gold-500"
                // gives name gold and count 500.
                string[] _name_num = data._itemStr[i].Split('-');
                itemStr[i] = _name_num[0];
                itemNum[i] = int.Parse(_name_num[1]);
            }

            gameObject.to(true);
            setIapProps(packData._iapProps);

            _mark = packData._mark;

            slowUpdate();
            StartCoroutine(coTimeUpdate());

            InitItem();
            _descText.textSetLocal(data._desc, LangPack.rFontS);
            _descText.MyBestFit();
        }

        private void InitItem()
        {
            // Only the shortfall is cloned: with 2 rows kept and 5 entries, 3 are added, all under
            // the template's parent.
            if (_listItem.Count < data._itemStr.Length)
            {
                var count = data._itemStr.Length - _listItem.Count;

                for (int i = 0; i < count; i++)
                {
                    var _item = Instantiate(item, this.item.parent);
                    _listItem.Add(_item);
                }
            }

            for (int i = 0; i < data._itemStr.Length; i++)
            {
                var _item = _listItem[i];
                var icon = _item.uiImage("Image");
                var num = _item.uiText("num");

                // gold, gem and metal use the serialized sprites at index 0, 1 and 2. Other names
                // are looked up as items. An unknown id leaves that row's icon, count and
                // visibility unchanged.
                if (itemStr[i] == "gold")
                {
                    icon.sprite = itemImage[0];
                }
                else if (itemStr[i] == "gem")
                {
                    icon.sprite = itemImage[1];
                }
                else if (itemStr[i] == "metal")
                {
                    icon.sprite = itemImage[2];
                }
                else
                {
                    var itemData = Game_Item.getPfb(itemStr[i]);
                    if (itemData == null) continue;
                    icon.sprite = itemData.rIcon;
                }

                num.textSet(itemNum[i].ToString());
                _item.gameObject.SetActive(true);
            }
        }

        public override void purchaseItem()
        {

            // The mark is read from the shown pack data and captured for the callback.
            var mark = data._mark;
            IapItemData[] items = new IapItemData[data._itemStr.Length];

            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new IapItemData();
                items[i]._itemName = itemStr[i];
                items[i]._num = itemNum[i];
            }

            Purchaser.Instance.BuyProduct(_iapProps._id, () =>
            {
                Game_SaveLoad.setPackPurchased(mark);
                for (int i = 0; i < data._itemStr.Length; i++)
                {
                    if (itemStr[i] == "gold")
                    {
                        Game_SaveLoad.rwGold += itemNum[i];
                    }
                    else if (itemStr[i] == "gem")
                    {
                        Game_SaveLoad.rwGem += itemNum[i];
                        // Exceptions from the analytics call are swallowed, so they cannot stop
                        // the rest of the grants.
                        try
                        {
                            Game_ExFunc.sendGaSourceEvt(GA_source.gems, FENNERA.GAResourceFlowType.Source, itemNum[i], GA_itemType.IAP, itemStr[i]);
                        }
                        catch
                        {
                        }
                    }
                    else if (itemStr[i] == "metal")
                    {
                        Game_SaveLoad.rwCoin += itemNum[i];
                    }
                    else
                    {
                        var item = Game_Item.getPfb(itemStr[i]);
                        // Unknown ids, equipment and runes are skipped, because this path only
                        // adds items by id and count.
                        if (item == null || item.rType == eItemType.equip || item.rType == eItemType.rune)
                            continue;
                        else
                            Game_SaveLoad.addItem(itemStr[i], itemNum[i]);
                    }
                }

                // The shop is refreshed only when an instance exists.
                if (Glb<Ui_Shop>.hasInst)
                    Glb<Ui_Shop>.Inst.refresh();
                Game_SaveLoad.save();
            }, items);
        }

        public override void close()
        {
            base.close();

            for (int i = 0; i < _listItem.Count; i++)
            {
                var item = _listItem[i];
                item.gameObject.safeDestory();
            }

            _listItem.Clear();
        }
    }
}
