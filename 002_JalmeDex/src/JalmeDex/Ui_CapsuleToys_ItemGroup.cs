/*
 * Shows one prize pool, picked by the serialized _type, as a grid of cells. Refresh looks up the
 * jackpot config with the matching type and hides the whole group when there is none or it has no
 * entries. Otherwise it fills the cells and resizes its own height to fit the rows. Cells are
 * cloned from a hidden prototype and reused between refreshes. Remaining stock is the configured
 * stock minus the consumption that the activity panel records per lucky draw id.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
using static JalmeDex.Game_ActivityCapsuleToys;

namespace JalmeDex
{
    public class Ui_CapsuleToys_ItemGroup : MonoBehaviour
    {
        [SerializeField]
        LuckyDrawType _type;
        [SerializeField]
        Ui_CapsuleToys_Item _item;
        [SerializeField]
        GridLayoutGroup _itemRootGrid;

        private List<Ui_CapsuleToys_Item> _itemList = new List<Ui_CapsuleToys_Item>();
        /// <summary>
        /// Set by Refresh. RefreshItems and RefreshTrans read it, so Refresh must run before them.
        /// </summary>
        JackpotDataCfg _cfg = null;

        private void Start()
        {
            // The prototype is hidden in Start, and SetItem activates each clone.
            _item.gameObject.SetActive(false);
        }

        public void Refresh()
        {
            _cfg = CommonCode.Ex.find(GActivity_CapsuleToysConfig.rInfo._jackpotDataCfgs, (JackpotDataCfg val) => { return val.rType == _type; });

            // A missing config or an empty entry list hides this group, and the other groups are
            // unaffected.
            if(_cfg == null || _cfg._data.Length == 0)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            RefreshItems();
            RefreshTrans();
        }

        public void RefreshItems()
        {
            foreach (var item in _itemList)
            {
                item.gameObject.SetActive(false);
            }

            for (int i = 0; i < _cfg._data.Length; i++)
            {
                // New cells are cloned only past the current pool size, and leftover cells stay
                // hidden.
                if (i >= _itemList.Count)
                {
                    var itemAdd = Instantiate(_item, _item.transform.parent);
                    _itemList.Add(itemAdd);
                }

                SetItem(_itemList[i], _cfg._data[i]);
            }
        }

        public void SetItem(Ui_CapsuleToys_Item item, LuckyDrawDataCfg cfg)
        {
            ItemInfo itemInfo = cfg._item.GetItemInfo();
            item._icon.sprite = itemInfo._icon;
            item._icon.SetNativeSize();

            RectTransform rt = item._icon.transform as RectTransform;
            // Scales the longer side of the native-size icon to 128 units, with gold, gem and coin
            // shrunk further to 70%.
            float iconSize = 128f / CommonCode.Ex.max(rt.sizeDelta.x, rt.sizeDelta.y);
            if(cfg._item.rwType == Game_CompositeItem.eCompositeItem.gold ||
                cfg._item.rwType == Game_CompositeItem.eCompositeItem.gem ||
                cfg._item.rwType == Game_CompositeItem.eCompositeItem.coin)
            {
                iconSize *= 0.7f;
            }
            rt.localScale = new Vector3(iconSize, iconSize, iconSize);
            int stock = cfg._stockCount;
            // A stock of -1 or below means unlimited: the text shows ∞ and the have/none state is
            // left unchanged.
            if (stock <= -1)
            {
                item._textStock.textSet("∞");
            }
            else
            {
                // For example, stock 5 with 2 consumed shows "have" and 3. With 5 or more consumed
                // the cell switches to "none", and the stock text is not rewritten.
                stock -= GActivity_CapsuleToysConfig.rInfo.GetConsumptionStock(cfg._luckyDrawId);
                if(stock <= 0)
                {
                    item._uiState.Change("none");
                }
                else
                {
                    item._uiState.Change("have");
                    item._textStock.textSet(stock.ToString());
                }
            }
            item._textStock.MyBestFit();
            item._textNum.textSet("x" + cfg._item.num.ToString());
            item.gameObject.SetActive(true);
            // Reused cells would otherwise pile up handlers from earlier refreshes, and one click
            // would open several descriptions.
            item._onBtn.onClick.RemoveAllListeners();
            item._onBtn.onClick.AddListener(() => { cfg._item.ShowItemDesc("shop"); });
        }

        public void RefreshTrans()
        {
            RectTransform rt = GetComponent<RectTransform>();
            // Treats constraintCount as items per row and rounds the row count up. For example, 7
            // items in rows of 3 gives 2 rows with remainder 1, so 3 rows.
            int lineNum = _cfg._data.Length / _itemRootGrid.constraintCount;
            if (_cfg._data.Length % _itemRootGrid.constraintCount > 0)
            {
                lineNum++;
            }
            float cellSizeY = _itemRootGrid.cellSize.y;
            // Height is rows times cell height, plus top and bottom padding, plus one spacing gap
            // between each pair of rows. For 3 rows that is 3 cells and 2 gaps.
            float sizey = lineNum * cellSizeY + _itemRootGrid.padding.top + _itemRootGrid.padding.bottom + _itemRootGrid.spacing.y * (lineNum - 1);
            var delta = rt.sizeDelta;
            delta.y = sizey;
            rt.sizeDelta = delta;
        }
    }
}
