/*
 * Shows one active shop item as an icon and, when it has a time limit, a fill bar for its
 * remaining time. Pressing the tip asks its panel to show the item's description, and releasing it
 * asks the panel to hide it.
 */
using JalmeDex;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SCompet
{
    /// <summary>
    /// 词条提示条
    /// 用来显示持续时间和提示描述
    /// </summary>
    public class UISCEShopItemTip : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Not serialized, so it is empty until the panel sets it when it clones this tip.
        /// </summary>
        [NonSerialized]
        public UISCEShopItemTipPanel tipPanel;
        /// <summary>当前显示的物品</summary>
        public ASCShopItem item
        {
            get; private set;
        }
        public Image iconImg;
        public Image barImg;
        public GameObject barRoot;

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="item">当前展示的道具</param>
        /// <param name="leftTimeP">剩余持续时间的百分比，为0表示永久</param>
        public void Show(ASCShopItem item, float leftTimeP)
        {
            this.item=item;
            this.gameObject.SetActive(true);
            iconImg.sprite = item.icon;
            iconImg.SetNativeSize();
            // A value of zero or less means the item is permanent and gets no bar. Example: 0.25
            // shows a bar filled to one quarter.
            if (leftTimeP <= 0)
            {
                barRoot.SetActive(false);
            }
            else
            {
                barRoot.SetActive(true);
                barImg.fillAmount = leftTimeP;
            }
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            // The description stays visible only while the pointer is held down.
            tipPanel.ShowTipDesPanel(this);
        }
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            tipPanel.HideTipDesPanel();
        }
    }
}
