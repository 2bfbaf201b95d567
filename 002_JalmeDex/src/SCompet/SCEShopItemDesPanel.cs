/*
 * A popup showing a shop item's name, description and price. It stores the close and buy callbacks
 * given by the shop and runs them from its own Hide and buy button. The buy button and price
 * appear only while stock remains for the current difficulty.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SCompet
{
    public class SCEShopItemDesPanel : MonoBehaviour
    {
        public UnityEngine.UI.Text desTxt;
        public UnityEngine.UI.Text nameTxt;
        public Vector2 iconSize = new Vector2(80, 80);
        public Text costTxt;
        public GameObject buyBtt;
        
        private Action _onBuyBttClick;
        private Action _onClose;
        private int _itemIndex;
        
        private void Start()
        {
            // If this object has a Canvas, it is bound to the main camera.
            var canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.worldCamera = Camera.main;
            }
        }

        public void Show(int itemIndex, Action onClose, Action onBuyBttClick)
        {
            _onClose = onClose;
            // Each Show replaces both callbacks, so only the last caller is notified.
            _onBuyBttClick = onBuyBttClick;
            gameObject.SetActive(true);
            var item = SingletonConfig<SCEndlessConfig>.instance.shopSet.GetItem(itemIndex);
            var shopItemIns = item.item.loaded.GetComponent<ASCShopItem>();
            var name = shopItemIns.rGameName.local();
            nameTxt.text = (name);
            var des = shopItemIns.rDesc.local();
            desTxt.text = (des);

            var difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            var leftCount = difData.GetShopLeftCount(itemIndex);
            
            if (leftCount > 0)
            {
                var costNum = (int)item.rCurrentCost;
                costTxt.text = (costNum.toKMBStr());
                buyBtt.SetActive(true);
            }
            else
            {
                // When sold out, the buy button is hidden and costTxt keeps its previous text.
                buyBtt.SetActive(false);
            }
        }

        public void Hide()
        {
            // The close callback is cleared after it runs, so a second Hide does not call it
            // again.
            _onClose?.Invoke();
            _onClose = null;
            gameObject.SetActive(false);
        }

        public void UI_BuyBttClick()
        {
            // Buying does not close the panel here. The shop's purchase step hides it.
            _onBuyBttClick?.Invoke();
        }
    }
}
