using System.Collections.Generic;
using CommonCode;
using SeasonProperty;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Picks the season property of one home-page slot: every configured property is listed, and
    /// an unlocked one can be put into the slot (leaving any other slot that held it). Closing goes
    /// back to the home page with its slots refreshed.
    /// </summary>
    public class Ui_SeasonProperty_Forge : MonoBehaviour
    {
        [SerializeField]
        private Ui_SeasonProperty_Forge_Item _item;
        [SerializeField]
        private Ui_SeasonProperty_HomePage _homePage;
        [SerializeField]
        private GameObject _btnUse;

        private readonly List<Ui_SeasonProperty_Forge_Item> _items = new List<Ui_SeasonProperty_Forge_Item>();
        private int _index;
        private string _selectId;

        public void Show(int index)
        {
            _index = index;
            _selectId = SPSave.Data._useProperty[index];
            _item.gameObject.SetActive(false);
            RefreshItems();
            gameObject.SetActive(true);
        }

        private void RefreshItems()
        {
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }
            SPData[] datas = SingletonConfig<SPConfig>.instance.rData;
            for (int i = 0; i < datas.Length; i++)
            {
                if (_items.Count <= i)
                {
                    _items.Add(Instantiate(_item, _item.transform.parent));
                }
                _items[i].Init(datas[i]._id, _index, datas[i]._id == _selectId, OnSelect);
            }
            RefreshBtnUse();
        }

        private void OnSelect(string spId, Ui_SeasonProperty_Forge_Item selectItem)
        {
            _selectId = spId;
            foreach (var item in _items)
            {
                if (item != selectItem && item.gameObject.activeSelf)
                {
                    item.ChangeSelectState(false);
                }
            }
            RefreshBtnUse();
        }

        private void RefreshBtnUse()
        {
            var item = _items.Find(val => val.gameObject.activeSelf && val._spId == _selectId);
            _btnUse.SetActive(item != null && item._isUnlock && !item._isCurUseSP);
        }

        public void BtnUse()
        {
            if (_selectId.isNull() || SPSave.Data._unlockPropertyId.Find(val => val._id == _selectId) == null)
            {
                return;
            }
            string[] useProperty = SPSave.Data._useProperty;
            for (int i = 0; i < useProperty.Length; i++)
            {
                if (useProperty[i] == _selectId)
                {
                    useProperty[i] = "";
                }
            }
            useProperty[_index] = _selectId;
            SPSave.instance.Save();
            RefreshItems();
        }

        /// <summary>
        /// Forges the selected property for the gold of its unlock data (a locked one, which is then
        /// unlocked with a rolled value) or of its enhanced data (an unlocked one not at max, whose
        /// value is rolled again, never below the current one); short of gold the game's gold
        /// purchase offers gems.
        /// </summary>
        public void BtnForge()
        {
            SPData data = SPConfig.instance.GetData(_selectId);
            SPSaveData save = SPSave.Data._unlockPropertyId.Find(val => val._id == _selectId);
            if (data == null || (save != null && data.isMax(save._val)))
            {
                return;
            }
            var cost = (save == null ? data._unlockData : data._enhancedData).find(val => val.rwType == Game_CompositeItem.eCompositeItem.gold);
            Game_ExFunc.goldPurchase(cost == null ? 0 : cost.num, () =>
            {
                if (save == null)
                {
                    save = new SPSaveData() { _id = _selectId };
                    SPSave.Data._unlockPropertyId.Add(save);
                }
                save._val = data.genRateVal(save._val);
                SPSave.instance.Save();
                RefreshItems();
            }, GA_itemType.upgrade, _selectId);
        }

        public void BtnClose()
        {
            gameObject.SetActive(false);
            _homePage.gameObject.SetActive(true);
            for (int i = 0; i < SPSave.Data._useProperty.Length; i++)
            {
                _homePage.Change(i);
            }
        }
    }
}
