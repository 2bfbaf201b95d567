/*
 * Lists every special cavalier design from the season config as an exchange entry, cloned from a
 * template item and pooled across shows. After an exchange, entries call back to refresh every
 * visible button and the pack panel's cost, and to play a fly effect that ends at _endPos.
 */
using DG.Tweening;
using Season2;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_Shop_GhostExchangeView : MonoBehaviour
    {
        [SerializeField]
        private Ui_Shop_GhostPackDesc _ghostPackDesc;

        [SerializeField]
        private Ui_Shop_GhostDataDesc _descView;

        [SerializeField] private Ui_Shop_GhostExchangeItem _item;

        [SerializeField]
        private Text _ghostCost;

        private List<Ui_Shop_GhostExchangeItem> _itemList = new List<Ui_Shop_GhostExchangeItem>();

        [SerializeField]
        private RefGameObject _effFly;

        [SerializeField]
        private RefGameObject _effEnd;

        [SerializeField]
        private RectTransform _endPos;

        /// <summary>
        /// Hides the template and all pooled entries, then activates and initializes one entry per
        /// design. Extra pooled entries stay hidden.
        /// </summary>
        public void Show()
        {
            refreshCost();
            gameObject.SetActive(true);
            _item.gameObject.SetActive(false);
            foreach (var i in _itemList) i.gameObject.SetActive(false);
            var designs = SingletonConfig<Season2.Season2Config>.instance.specialCavaliers;
            for (var i = 0; i < designs.Count; i++)
            {
                if (_itemList.Count <= i)
                {
                    // The clone is placed under the template's parent, so it joins the same
                    // layout.
                    var go = Instantiate(_item, _item.transform.parent);
                    _itemList.Add(go);
                }
                _itemList[i].gameObject.SetActive(true);
                _itemList[i].Init(designs[i]);
            }
        }

        public void refreshCost()
        {
            _ghostCost.textSet(Game_SaveLoad.rwGhostCost.ToString());
        }

        public void ui_btnClose()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Hidden pool entries are skipped. The pack description's costs are refreshed afterwards.
        /// </summary>
        public void RefreshBtn()
        {
            for (var i = 0; i < _itemList.Count; i++)
            {
                if (_itemList[i].gameObject.activeInHierarchy)
                    _itemList[i].RefreshBtn();
            }

            _ghostPackDesc.RefreshCost();
        }

        public void CloseDesc()
        {
            _descView.ui_btnClose();
        }

        /// <summary>
        /// The fly effect starts at the item's world position. The end effect is scheduled through
        /// delayCallAbsLite with 0.5.
        /// </summary>
        public void PlayEffFly(Vector3 beginPos)
        {
            var fly = Instantiate(_effFly.loaded, transform);
            fly.transform.position = beginPos;
            Ex.delayCallAbsLite(0.5f, () =>
            {
                var end = Instantiate(_effEnd.loaded, _endPos.position, Quaternion.identity);
                // SetParent keeps the world position by default, so the effect stays at _endPos.
                end.transform.SetParent(transform);
            });
        }
    }
}
