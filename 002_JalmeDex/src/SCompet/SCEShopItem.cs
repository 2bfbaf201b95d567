/*
 * One shop slot showing an item's icon, name, price, remaining stock and owned count for the
 * current difficulty. It forwards clicks to onClickEvent with a flag that separates a price press
 * from an icon press. Refresh rereads save data and config on every call, so the shop calls it
 * after a purchase to update the stock shown.
 */
using System;
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;
namespace SCompet
{
    public class SCEShopItem : MonoBehaviour
    {
        /// <summary>
        /// Assigned by the shop. The flag is true for a price press, which buys at once, and false
        /// for an icon press, which opens the description panel.
        /// </summary>
        public Action<SCEShopItem, bool> onClickEvent;
        public RectTransform root;
        public Image bg;
        public Transform iconRoot;
        public Image iconImg;
        public Vector2 iconSize = new Vector2(100,100);
        public Image iconShadow;
        public Text nameTxt;
        public Text[] costTxts;
        public GameObject hasCostRoot;
        public GameObject noLeftCostRoot;
        public Text leftCountTxt;
        public Text hasCountTxt;
        /// <summary>
        /// Minimum and maximum Z tilt in degrees. Show picks one random value per slot.
        /// </summary>
        [SerializeField] private Vector2 _rotateRage;
        public int itemIndex { get ; private set; }
        public int leftCount { get; private set; }
        
        public void Show(int itemIndex)
        {
            this.itemIndex = itemIndex;

            // Random.Range with floats can return either end of the range.
            var rot = Quaternion.Euler(0, 0, UnityEngine.Random.Range(_rotateRage.x, _rotateRage.y));
            root.transform.localRotation = rot;
            
            Refresh();
        }

        public void Refresh()
        {
            itemIndex = itemIndex;
            // Stock and owned count come from the current difficulty's save data. The config
            // supplies the icon, name and price.
            var difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            leftCount = difData.GetShopLeftCount(itemIndex);
            var item = SingletonConfig<SCEndlessConfig>.instance.shopSet.GetItem(itemIndex);
            var shopItemIns = item.item.loaded.GetComponent<ASCShopItem>();
            iconImg.sprite = (shopItemIns.icon);
            iconImg.SetNativeSize(iconSize);
            iconShadow.sprite = (shopItemIns.icon);
            iconShadow.SetNativeSize(iconSize);
            var nameDes = shopItemIns.rGameName.local();
            nameTxt.text = (nameDes);
            
            // Every cost label gets the same price, whichever root is visible.
            foreach (var costTxt in costTxts)
            {
                costTxt.text = item.rCurrentCost.ToString();
            }
            
            // The background always uses entry 0 of the dark quality colors, with default Color as
            // the fallback, whatever the item.
            var bgColor = Vals.Inst._itemQuaColorDark.getVal(0, default(Color));
            bg.color = (bgColor);

            var leftDes = "sc_shop_leftCount".local();
            leftDes = string.Format(leftDes, leftCount);
            leftCountTxt.text = (leftDes);
            
            // With stock left, the price root and stock text are shown. Sold out swaps in
            // noLeftCostRoot and hides the stock count.
            if (leftCount > 0)
            {
                noLeftCostRoot.SetActive(false);
                hasCostRoot.SetActive(true);
                leftCountTxt.gameObject.SetActive(true);
            }
            else
            {
                hasCostRoot.SetActive(false);
                noLeftCostRoot.SetActive(true);
                leftCountTxt.gameObject.SetActive(false);
            }
            
            var hasCount = difData.GetBagItemCount(itemIndex);
            var hasDes = "sc_shop_hasDes".local();
            hasDes = string.Format(hasDes, hasCount);
            hasCountTxt.text = hasDes;
        }

        public void Select(bool value)
        {
            // Selecting tints the glow material with the background color and scales the icon to
            // 1.15 times. Deselecting clears the material and resets the scale.
            if (value)
            {
                var mat = ResLoader.Load<Material>("uiItemGlow");
                iconImg.material = mat;
                iconImg.material.SetColor("_TintColor", bg.color);
                iconRoot.localScale = Vector3.one * 1.15f;
            }
            else
            {
                iconImg.material = null;
                iconRoot.localScale =Vector3.one;
            }
        }

        public void UI_CostBttClick()
        {
            onClickEvent?.Invoke(this, true);
        }

        public void UI_IconBttClick()
        {
            onClickEvent?.Invoke(this, false);
        }
    }
}
