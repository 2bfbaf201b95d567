/*
 * Draws one bag card and reports clicks on it. Show stores the item index, tilts the card at a
 * random angle and calls Refresh. Refresh reads the shop entry and the bag count for the current
 * difficulty, writes the name into both name texts, and sets the icon and its shadow. Select
 * switches between the normal and selected looks, and a pointer click passes the card to
 * onClickEvent.
 */
using CommonCode;
using JalmeDex;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SCompet
{
    /// <summary>
    /// 词条道具UI
    /// </summary>
    public class UISCEBagItem : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>当前展示的道具序号</summary>
        public int itemIndex
        {
            get; private set;
        }
        /// <summary>点击事件</summary>
        public System.Action<UISCEBagItem> onClickEvent;
        /// <summary>
        /// Range of the random z tilt in degrees, with x as the lowest and y as the highest value.
        /// </summary>
        public Vector2 rotateRage= new Vector2(-3, 3);

        public Text normalItemNameTxt;
        public Text selectItemNameTxt;
        public RectTransform root;
        public Image iconImg;
        public Image shadowImg;
        /// <summary>
        /// Material put on the icon while the card is selected; deselecting sets the material back
        /// to null.
        /// </summary>
        public Material selMat;

        public void Show(int itemIndex)
        {
            this.itemIndex=itemIndex;
            // A new angle is drawn on every Show, so each rebuild of the bag tilts its cards
            // again.
            var rota = UnityEngine.Random.Range(rotateRage.x, rotateRage.y);
            root.localEulerAngles = new Vector3(0, 0, rota);
            Refresh();
        }

        public void Refresh()
        {
            var item = SingletonConfig<SCEndlessConfig>.instance.shopSet.GetItem(itemIndex);
            // Logs the index when the shop entry has no loaded prefab.
            if (item.item.loaded == null)
            {
                Debug.LogError("未找到商店物品：" + itemIndex);
            }
            var itemInfo = item.item.loaded.GetComponent<ASCShopItem>();
            var count =SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode).GetBagItemCount(itemIndex);
            string name;
            // The count is added only above one. Example: three copies give the localised name
            // followed by "x3".
            if (count > 1)
            {
                name = Ex.local(itemInfo.rGameName) + "x" + count;
            }
            else
            {
                name = Ex.local(itemInfo.rGameName);
            }
            normalItemNameTxt.text = name;
            selectItemNameTxt.text = name;
            iconImg.sprite = itemInfo.icon;
            iconImg.SetNativeSize();
            // The shadow uses the same sprite and native size as the icon.
            shadowImg.sprite = itemInfo.icon;
            shadowImg.SetNativeSize();
        }

        public void Select(bool value)
        {
            if (value)
            {
                // Only one of the two name texts is visible at a time; both hold the same string.
                iconImg.material = selMat;
                normalItemNameTxt.gameObject.SetActive(false);
                selectItemNameTxt.gameObject.SetActive(true);
            }
            else
            {
                iconImg.material = null;
                normalItemNameTxt.gameObject.SetActive(true);
                selectItemNameTxt.gameObject.SetActive(false);
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // Clicks do nothing when no handler is set.
            onClickEvent?.Invoke(this);
        }
    }
}
