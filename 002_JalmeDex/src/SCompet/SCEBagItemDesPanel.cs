/*
 * Describes one bag item next to its card and reports how it closed. Show stores the callback,
 * moves the panel onto the card, and shows the left-hand layout when the card is on the left half
 * of the screen, otherwise the right-hand one. It then writes the localised rDesc into every
 * description text. UI_UseBttClick closes with true and Hide closes with false.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SCompet
{
    public class SCEBagItemDesPanel : MonoBehaviour
    {
        /// <summary>
        /// All of these receive the same description, whichever side layout is visible.
        /// </summary>
        public Text[] desTxts;
        public int itemIndex
        {
            get; private set;
        }
        public GameObject panelLeft;
        public GameObject panelRight;

        System.Action<bool> _onClose;

        public void Show(UISCEBagItem uiItem, System.Action<bool> onClose)
        {
            this.gameObject.SetActive(true);
            _onClose = onClose;
            itemIndex = uiItem.itemIndex;
            transform.position = uiItem.transform.position;
            var screenpos = RectTransformUtility.WorldToScreenPoint(Camera.main, uiItem.transform.position);
            // Example: on a 1920-pixel-wide screen, a card at x=800 uses panelLeft and a card at
            // x=1200 uses panelRight.
            if (screenpos.x < Screen.width*0.5f)
            {
                panelLeft.SetActive(true);
                panelRight.SetActive(false);
            }
            else
            {
                panelLeft.SetActive(false);
                panelRight.SetActive(true);
            }
            var item = SingletonConfig<SCEndlessConfig>.instance.shopSet.GetItem(uiItem.itemIndex);
            var itemInfo = item.item.loaded.GetComponent<ASCShopItem>();
            var des = CommonCode.Ex.local(itemInfo.rDesc);
            foreach(var txt in desTxts)
            {
                txt.text = des;
            }
        }

        public void UI_UseBttClick()
        {
            this.gameObject.SetActive(false);
            // The stored callback is never cleared, so each later Hide also reports false to the
            // same caller.
            _onClose?.Invoke(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);

            _onClose?.Invoke(false);
        }
    }
}
