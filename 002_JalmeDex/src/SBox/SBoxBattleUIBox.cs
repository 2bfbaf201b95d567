/*
 * A single box slot on the battle panel. It stores its box index and draws the icon for the
 * current floor and that index. It shows the held count and forwards pointer clicks to the owner's
 * onClickEvent.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SBox
{
    public class SBoxBattleUIBox : MonoBehaviour, IPointerClickHandler
    {
        public Action<SBoxBattleUIBox> onClickEvent;
        public int index {
            get;
            private set;
        }

        public Text countTxt;
        public Image iconImg;

        #region 公共方法
        public void Init(int boxIndex)
        {
            index = boxIndex;
            RefreshIcon();
        }

        private void RefreshIcon()
        {
            iconImg.sprite = SBoxResConfig.instance.GetIcon(
                SBoxMapGenLisenter.instance.floor, 
                index);
            iconImg.SetNativeSize();
        }

        public void ShowCount(int count)
        {
            countTxt.text = count + "";
            // The icon is reloaded on every count update, so it follows the current floor while
            // the slot stays alive.
            RefreshIcon();
        }
        #endregion
        
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
        }
    }
}
