/*
 * Shows the rewards after a successful suit-skin purchase, cloning rows from one template item.
 * The chosen tier's extra items come first, and then each of the offer's skins, wrapped as an
 * item-type CompositeItemData so that the same row display can render it. A shared index places
 * both groups in consecutive slots of one pool, which is reset on each Show.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;


namespace JalmeDex
{
    public class Ui_Shop_SuitSkinIapPanel_AwardView : MonoBehaviour
    {
        [SerializeField] Text _textTitle = default;
        [SerializeField] Ui_Shop_SuitSkinIapPanel_Item _item = default;
        private List<Ui_Shop_SuitSkinIapPanel_Item> _itemList = new List<Ui_Shop_SuitSkinIapPanel_Item>();
        [SerializeField] CommonCode.RefGameObject _effOpen = default;
        public void Show(bool isHighGift, Data_Shop_SuitSkin.Data_Shop_SuitSkinIap data)
        {
            _item.gameObject.SetActive(false);

            // The title uses the same localisation keys as the panel's buy-button label.
            _textTitle.textSetLocal(isHighGift ? "ui_shop_suitSkinIapPanel_highGift" : "ui_shop_suitSkinIapPanel_normalGift");
            
            var giftsData = isHighGift ? data._highGift : data._normalGift;
            for (int i = 0; i < _itemList.Count; i++)
            {
                _itemList[i].gameObject.SetActive(false);
            }

            int nVaildIndex = 0;
            // Unlike the panel's extra-item row, gold and gem entries are listed here too.
            for (int i = 0; i < giftsData._exItem.Length; i++)
            {
                if (nVaildIndex >= _itemList.Count)
                {
                    var item = Instantiate(_item, _item.transform.parent);
                    _itemList.Add(item);
                }

                _itemList[nVaildIndex].ShowExItem(giftsData._exItem[i]);
                _itemList[nVaildIndex].gameObject.SetActive(true);
                nVaildIndex++;
            }
            
            for (int i = 0; i < data._refSkins.Length; i++)
            {
                // The pool grows before the load check, so a skin that fails to load can leave one
                // extra hidden row, which a later call reuses.
                if (nVaildIndex >= _itemList.Count)
                {
                    var item = Instantiate(_item, _item.transform.parent);
                    _itemList.Add(item);
                }

                var cfg = data._refSkins[i].loaded;
                if (cfg == null)
                    continue;
                if (cfg.GetComponent<Game_Item>() == null)
                    continue;
                var it = cfg.GetComponent<Game_Item>();

                // The skin is described as a plain item identified by its prefab's GameObject
                // name, matching how BtnBuy grants it.
                CompositeItemData itemData = new CompositeItemData
                {
                    typeStr = Game_CompositeItem.eCompositeItem.item.ToString(), itemID = it.gameObject.name
                };
                _itemList[nVaildIndex].ShowExItem(itemData);
                _itemList[nVaildIndex].gameObject.SetActive(true);
                nVaildIndex++;
            }

            gameObject.SetActive(true);
            // A new copy of the opening effect is spawned under this view on every Show.
            Instantiate(_effOpen.loaded, this.transform);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
