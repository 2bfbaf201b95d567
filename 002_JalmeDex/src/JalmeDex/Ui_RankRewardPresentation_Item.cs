/*
 * One rank-band row shows its label, a style state and a grid of reward cells, and it resizes its
 * own height to fit that grid. Init with null data hides the row. RefreshItem reuses pooled cells
 * cloned from the template, and BtnShowDesc maps a clicked cell back to its reward by pool index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using Season2;

namespace JalmeDex {
    public class Ui_RankRewardPresentation_Item : MonoBehaviour {
        [SerializeField]
        private Text _textRank;
        [SerializeField]
        private CustomUiState _uiStatel;
        [SerializeField]
        private GameObject _item;
        [SerializeField]
        private RectTransform _itemRoot;
        [SerializeField]
        private GridLayoutGroup _itemRootGrid;
        [SerializeField]
        private float _offTransHeight;
        [SerializeField]
        private float _iconSize = 90;


        private CompositeItemData[] _itemData;
        private List<GameObject> _itemList = new List<GameObject>();
        public void Init(string rankStr, CompositeItemData[] data, bool isTop3) {
            if (data == null) {
                gameObject.SetActive(false);
                return;
            }
            // The template cell is kept hidden; only its clones are shown.
            _item.SetActive(false);
            _itemData = data;
            _uiStatel.Change(isTop3 ? "top3" : "other");
            Ex.textSet(_textRank, rankStr);
            _textRank.MyBestFit();
            RefreshItem();
            gameObject.SetActive(true);
        }
        public void RefreshItem() {
            foreach (var item in _itemList) {
                item.SetActive(false);
            }
            for (int i = 0; i < _itemData.Length; i++) {
                if (_itemList.Count <= i)
                {
                    GameObject item = Instantiate(_item, _item.transform.parent);
                    _itemList.Add(item);
                }
                Text text = _itemList[i].uiText("textName");
                Text cout = _itemList[i].uiText("textCount");
                Image image = _itemList[i].uiImage("icon");
                ItemInfo info = _itemData[i].GetItemInfo();
                Ex.textSetLocal(text, info._name);
                Ex.textSet(cout, string.Format("X{0}", _itemData[i].num));
                text.MyBestFit();
                cout.MyBestFit();
                image.sprite = info._icon;
                image.SetNativeSize();
                Vector2 tSize = image.GetComponent<RectTransform>().GetComponent<RectTransform>().sizeDelta;
                // Each icon is scaled so its longer side equals _iconSize. A native size of 180x90
                // with _iconSize 90 gives a scale of 0.5.
                var iconScale = _iconSize / Ex.max(tSize.x, tSize.y);
                image.transform.localScale = new Vector3(iconScale, iconScale, iconScale);
                _itemList[i].SetActive(true);
            }
            // This rounds the row count up: 7 rewards with constraintCount 3 give 2 full rows plus
            // 1 partial row, so 3.
            int line = _itemData.Length / _itemRootGrid.constraintCount;
            if (_itemData.Length % _itemRootGrid.constraintCount > 0)
            {
                line++;
            }
            float itemHeight = _itemRootGrid.cellSize.y;
            // The height adds up the rows, the grid's top and bottom padding, and the fixed
            // offset. For example, 3 rows of 100 with padding 10 and 10 and an offset of 50 give
            // 370.
            float sumHeight = line * itemHeight + _itemRootGrid.padding.top + _itemRootGrid.padding.bottom + _offTransHeight;
            RectTransform r = transform as RectTransform;
            Vector2 size = r.sizeDelta;
            size.y = sumHeight;
            r.sizeDelta = size;
        }
        public void BtnShowDesc(GameObject item) {
            int index = _itemList.IndexOf(item);
            // Pooled cells can outnumber the current rewards, so clicks on indexes past the data
            // are ignored.
            if (index < 0 || index >= _itemData.Length)
                return;
            // Rewards of type item open the shop-style description; all other reward types use
            // ShowNotItemDesc.
            if (Game_CompositeItem.eCompositeItem.item == _itemData[index].rwType)
            {
                _itemData[index].ShowItemDesc("shop", null,true);
            }
            else
            {
                _itemData[index].ShowNotItemDesc();
            }
        }
    }
}
