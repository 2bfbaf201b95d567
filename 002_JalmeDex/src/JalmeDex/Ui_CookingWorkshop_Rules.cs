/*
 * Lists the activity's prize pool as one row per distinct item. Rows are copies of a template and
 * are pooled between refreshes. While the panel is enabled it is registered with Game_SaveLoad
 * together with a callback that hides it, and it is unregistered when disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Ui_CookingWorkshop_Rules : MonoBehaviour
    {
        [SerializeField]
        private Ui_CookingWorkshop_RulesItem _item;

        private List<Ui_CookingWorkshop_RulesItem> _itemList = new List<Ui_CookingWorkshop_RulesItem>();

        public void OnEnable()
        {
            Game_SaveLoad.addUIItem(gameObject, () => gameObject.SetActive(false));
            RefreshItems();
            // The template itself is hidden after the refresh; only its copies show rows.
            _item.gameObject.SetActive(false);
        }

        public void OnDisable()
        {
            Game_SaveLoad.removeUIItem(gameObject);
        }

        public void RefreshItems()
        {
            // Hides every pooled row first, so rows left over from a longer earlier list do not
            // stay visible.
            foreach (var item in _itemList)
            {
                item.gameObject.SetActive(false);
            }

            var prizePool = GActivity_CookingWorkshop.rInfo._prizePool;
            int index = 0;
            var list = new List<CompositeItemData>();
            for (int i = 0; i < prizePool.Length; i++)
            {
                if (_itemList.Count <= index)
                {
                    var item = GameObject.Instantiate(_item, _item.transform.parent);
                    _itemList.Add(item);
                }

                // An entry counts as a duplicate when both typeStr and itemID match, so repeated
                // pool entries appear once.
                if (list.Find(val => val.typeStr == prizePool[i]._item.typeStr && val.itemID == prizePool[i]._item.itemID) == null)
                {
                    _itemList[index++].Init(prizePool[i]._item);
                    list.Add(prizePool[i]._item);
                }
            }
        }
    }
}
