/*
 * Builds the season property home page by turning each equipped slot in the save data into a card
 * whose prefab is chosen by the property's tag. Init places one card per slot at the matching
 * _itemPos anchor and records its tag and instance in _itemList. Change uses that list to refresh
 * a slot in place or swap its prefab when the tag differs. A card's button calls ShowForge, which
 * hands the slot index to the forge view and hides this page. _itemPos needs at least as many
 * entries as _useProperty.
 */
using System.Collections.Generic;
using CommonCode;
using SeasonProperty;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_SeasonProperty_HomePage : MonoBehaviour
    {
        /// <summary>
        /// Template cards, one per tag; Init and Change clone the first entry whose tag matches.
        /// </summary>
        [SerializeField]
        private SeasonPropertyItem[] _item;
        /// <summary>
        /// Slot anchors indexed by slot number, parallel to _useProperty and _itemList.
        /// </summary>
        [SerializeField]
        private Transform[] _itemPos;
        [SerializeField]
        private Ui_SeasonProperty_Forge _forgeView;

        //--- lists ---
        private List<SeasonPropertyItem> _itemList = new List<SeasonPropertyItem>();


        private void Start()
        {
            Init();

            // Templates are hidden only after Init has cloned them, because clones copy the
            // template's active state and empty cards never reactivate themselves.
            foreach (var item in _item)
            {
                item._item.gameObject.SetActive(false);
            }
        }
        
        public void Init()
        {
            for (int i = 0; i < SeasonProperty.SPSave.Data._useProperty.Length; i++)
            {
                // Looks up the unlocked entry whose id matches the id equipped in slot i; null if
                // none matches.
                var saveData = SeasonProperty.SPSave.Data._unlockPropertyId.Find(val => val._id == SeasonProperty.SPSave.Data._useProperty[i]);
                // Empty or unknown slots fall back to the Attack template.
                var tag = eSpTag.Attack;
                if (saveData != null && saveData._id.isNotNull())
                {
                    var config = SingletonConfig<SeasonProperty.SPConfig>.instance.GetData(saveData._id);
                    if (config == null)
                    {
                        // An id missing from the config is treated as empty, so the card shows its
                        // empty state.
                        saveData = null;
                    }
                    else
                    {
                        tag =config._tag;
                    }
                }
                var go = Instantiate(_item.find(val => val.tag == tag)._item, _itemPos[i]);
                var rectT = go.transform.GetComponent<RectTransform>();
                // Zeroing the anchored position centres the clone on its slot anchor.
                rectT.anchoredPosition = Vector2.zero;
                go.Init(saveData, i);

                var value = new Ui_SeasonProperty_HomePage.SeasonPropertyItem();
                value.tag = tag;
                value._item = go;
                _itemList.Add(value);
            }
        }

        /// <summary>
        /// Handles three cases: an empty slot reinitialises the existing card with null, the same
        /// tag reinitialises it in place, and a new tag clones the matching template, tilts it by a
        /// random angle between -3 and 3 degrees, destroys the old card and updates the list entry.
        /// </summary>
        public void Change(int index)
        {
            var saveData = SeasonProperty.SPSave.Data._unlockPropertyId.Find(val => val._id == SeasonProperty.SPSave.Data._useProperty[index]);
            if (saveData == null || saveData._id.isNull())
            {
                _itemList[index]._item.Init(null, index);
                return;
            }
            var config = SingletonConfig<SeasonProperty.SPConfig>.instance.GetData(saveData._id);

            if (_itemList[index].tag == config._tag)
            {
                _itemList[index]._item.Init(saveData, index);
                return;
            }

            var go = Instantiate(_item.find(val => val.tag == config._tag)._item, _itemPos[index]);
            var rectT = go.transform.GetComponent<RectTransform>();
            rectT.anchoredPosition = Vector2.zero;
            go.Init(saveData, index);
            go.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-3f, 3f));
            Ex_GameObject.safeDestory(_itemList[index]._item.gameObject);

            _itemList[index]._item = go;
            _itemList[index].tag = config._tag;
        }

        /// <summary>
        /// The forge view receives the slot index; this page stays hidden until something
        /// reactivates it.
        /// </summary>
        public void ShowForge(int _index)
        {
            _forgeView.Show(_index);
            gameObject.SetActive(false);
        }

        public void ShowDesc()
        {
            Game_ExFunc.popMsgBox("ui_seasonPropertyView_title", "ui_seasonPropertyView_desc");
        }

        /// <summary>
        /// Pairs a tag with a card; it serves both as an inspector template entry and as a live
        /// slot record.
        /// </summary>
        [System.Serializable]
        public class SeasonPropertyItem
        {
            public eSpTag tag;
            public Ui_SeasonProperty_HomePage_Item _item;
        }
    }
}
