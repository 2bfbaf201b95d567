/*
 * Shows one reward as a count and an icon. Show first hides every icon, then switches on the
 * single icon that matches the reward type. The fixed types Gold, Gem, Coin and Ore1 to Ore4 each
 * have a prepared object. Any other type is treated as an item reward, and its sprite comes from
 * the Game_Item on the loaded itemRef.
 */
using CommonCode;
using FMOD;
using SCompet;
using Season2;
using Season6;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SCompet
{
    public class SCEUIRankRewardItem : MonoBehaviour
    {
        public GameObject goldIcon;
        public GameObject gemIcon;
        public GameObject coinIcon;
        public GameObject ore1Icon;
        public GameObject ore2Icon;
        public GameObject ore3Icon;
        public GameObject ore4Icon;
        public GameObject boxIcon;
        public Image itemIcon;
        public Text countTxt;
        public Image itemIconImg;
        /// <summary>图标尺寸</summary>
        public Vector2 itemIconSize = new Vector2(100, 100);

        void HideAllIcons()
        {
            goldIcon.SetActive(false);
            gemIcon.SetActive(false);
            coinIcon.SetActive(false);
            ore1Icon.SetActive(false);
            ore2Icon.SetActive(false);
            ore3Icon.SetActive(false);
            ore4Icon.SetActive(false);
            boxIcon.SetActive(false);
            itemIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// 显示
        /// </summary>
        public void Show(SCERewardDomain rewardDomain)
        {
            // A reused row may still show the previous reward's icon, so every icon is hidden
            // before the new one is enabled.
            HideAllIcons();
            this.gameObject.SetActive(true);

            // The cast drops any fraction before formatting, so a count of 12.7 is shown as 12.
            var count = (int)rewardDomain.count;
            countTxt.text = Ex.toKMBStr(count);
            var type=rewardDomain.type;
            switch (type)
            {
                case SCEFloorRewardType.Gold:
                    goldIcon.SetActive(true);
                    break;
                case SCEFloorRewardType.Gem:
                    gemIcon.SetActive(true);
                    break;
                case SCEFloorRewardType.Coin:
                    coinIcon.SetActive(true);
                    break;
                case SCEFloorRewardType.Ore1:
                    ore1Icon.SetActive(true);
                    break;
                case SCEFloorRewardType.Ore2:
                    ore2Icon.SetActive(true);
                    break;
                case SCEFloorRewardType.Ore3:
                    ore3Icon.SetActive(true);
                    break;
                case SCEFloorRewardType.Ore4:
                    ore4Icon.SetActive(true);
                    break;
                // Every type not listed above lands here, including any box-like type, so itemRef
                // must be loaded for those rewards.
                default:
                    itemIcon.gameObject.SetActive(true);
                    var item = rewardDomain.itemRef.loaded.GetComponent<Game_Item>();
                    itemIcon.sprite = item.rIcon;
                    itemIcon.SetNativeSize(itemIconSize);
                    break;
            }
        }
    }
}
