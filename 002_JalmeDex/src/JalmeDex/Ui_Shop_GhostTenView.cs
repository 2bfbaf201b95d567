/*
 * Reveals a batch of drawn CavalierEntity results one card at a time, then waits for the OK
 * button. Show sizes a reusable pool of cards cloned from the hidden template and starts coShow.
 * coShow hands each card its entity and waits until that card's tween reports completion before it
 * starts the next card. The callback passed to Show runs only once, from ui_btnOk.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Season2;
using DG.Tweening;
using UnityEngine.UI;
using FMODUnity;
using CommonCode;
using Object = UnityEngine.Object;

namespace JalmeDex
{
    public class Ui_Shop_GhostTenView : MonoBehaviour
    {
        [SerializeField] Ui_Shop_GhostTenView_Item _item;
        [SerializeField] GameObject _btnOk;
        System.Action _onEnd = null;

        /// <summary>
        /// Clones of _item are kept between calls and the pool only grows, so index i always reuses
        /// the same card.
        /// </summary>
        private List<Ui_Shop_GhostTenView_Item> _itemList = new List<Ui_Shop_GhostTenView_Item>();

        public void Show(List<CavalierEntity> list, Action onEnd)
        {
            gameObject.SetActive (true);
            _onEnd = onEnd;

            _item.gameObject.SetActive(false);
            for (int i = 0; i < list.Count; i ++)
            {
                if (_itemList.Count <= i)
                {
                    var _item_new = Object.Instantiate(_item, _item.transform.parent);
                    _itemList.Add(_item_new);
                }
                _itemList[i].gameObject.SetActive(false);
            }
           
            StartCoroutine(coShow(list));
        }

        IEnumerator coShow(List<CavalierEntity> list)
        {
            DOTween.timeScale = 1;
            
            for (int i = 0; i < list.Count; i ++)
            {
                var wait = true;
                _itemList[i].Show(list[i],i, () =>
                {
                    wait = false;
                });
                // Level 6 results also shake the whole panel for one second, and the tween ignores
                // Time.timeScale.
                if (list[i].lv == 6)
                {
                    GetComponent<RectTransform>().DOShakeAnchorPos(1,10,10).SetUpdate(true);
                }
                while (wait)
                {
                    yield return null;
                }
            }
        }

        void OnDisable()
        {
            this.transform.DOKill();
        }

        public void ui_btnOk()
        {
            _onEnd?.Invoke();
            _onEnd = null;
            gameObject.SetActive(false);
        }
    }
}
