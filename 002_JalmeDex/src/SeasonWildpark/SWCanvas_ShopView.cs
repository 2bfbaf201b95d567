/*
 * Shows the season shop item list and the player's season coin balance. Items are pooled copies of
 * a template and are re-initialised from the shop config for the current season type. Items
 * announce coin changes through the static onRefreshCoin event, which this view subscribes to in
 * Start and unsubscribes from in OnDestroy. On each enable, a queued first-time guide runs after a
 * short delay.
 */
using System;
using CommonCode;
using DataNet;
using JalmeDex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static JalmeDex.Ex;
using static JalmeDex.Game_ExFunc;
using Ex = CommonCode.Ex;

namespace SeasonWildpark
{
    public class SWCanvas_ShopView : MonoBehaviour
    {
        [SerializeField] private SWCanvas_ShopView_Item _item;
        [SerializeField] private GameObject _coin;
        [SerializeField] private Text _textCoin;

        private List<SWCanvas_ShopView_Item> _items = new List<SWCanvas_ShopView_Item>();

        /// <summary>
        /// Static, so any shop item can trigger a coin refresh without a reference to this view.
        /// </summary>
        public static Action onRefreshCoin;

        private void Start()
        {
            _item.gameObject.SetActive(false);
            onRefreshCoin += RefreshCoin;
            Refresh();
            AddCheckGuide();
        }

        private void OnDestroy()
        {
            onRefreshCoin -= RefreshCoin;
        }

        private void OnEnable()
        {
            _coin.gameObject.SetActive(true);
            // Waits 0.2 s, then plays the queued guides one after another.
            CommonCode.Ex.delayCallAbs(0.2f, () => StartCoroutine(coCheckGuide()));
        }

        private void OnDisable()
        {
            _coin.gameObject.SetActive(false);
            closeAllDesc();
        }

        public void Refresh()
        {
            RefreshItem();
            RefreshCoin();
        }

        public void RefreshItem()
        {
            // All pooled items are hidden first, so pool entries beyond the current shop length
            // stay hidden. Init also hides any item whose info is null.
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }
            var shopInfo = SWConfig.instance.GetShopInfo(SeasonWildparkCanvas._info.rType);
            for (int i = 0; i < shopInfo._itemInfo.Length; i++)
            {
                if (_items.Count <= i)
                {
                    SWCanvas_ShopView_Item item = Instantiate(_item, _item.transform.parent);
                    _items.Add(item);
                }

                _items[i].Init(shopInfo._itemInfo[i]);
            }
        }

        public void RefreshCoin()
        {
            textSet(_textCoin, Ex.toKMBStr(Game_SaveLoad.rwSWCoin));
            TextBestFitExtention.MyBestFit(_textCoin);
        }

        /// <summary>
        /// Filled once in Start. Each entry is a single enumerator, so a guide that has finished
        /// yields nothing on later enables.
        /// </summary>
        private List<IEnumerator> _guideList = new List<IEnumerator>();
        private IEnumerator coCheckGuide()
        {
            foreach (var guide in _guideList)
            {
                yield return guide;
            }
        }

        private void AddCheckGuide()
        {
            _guideList.Add(coGuideFirst());
        }

        private IEnumerator coGuideFirst()
        {
            // Skipped when the player has no coin or has already completed this guide.
            if (Game_SaveLoad.rwSWCoin <= 0 || Game_SaveLoad.isGuideComplete("_guide_sw_shop"))
            {
                yield break;
            }

            bool isOk = false;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_sw_shop2")
            {
                opType = GuideOpType.NoOp,
                posType = GuidePos.RightCenter_Down,
                onOpSucc = (eventData) =>
                {
                    isOk = true;
                }
            });

            while (!isOk)
            {
                yield return null;
            }

            // Marked complete only after the guide reports success, so a guide interrupted before
            // that is shown again on a later enable.
            Game_SaveLoad.setGuideComplete("_guide_sw_shop");
        }
    }
}
