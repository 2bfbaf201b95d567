/*
 * Renders one season reward entry. The count is formatted with toKMBStr. Exactly one of five root
 * objects is made visible, chosen by the reward type. For item rewards it also reads the Game_Item
 * component on the reward's loaded object and takes the icon and localized name from it. Every
 * root and icon reference must be assigned in the prefab.
 */
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season7
{
    public class S7ActivityRewardItem : MonoBehaviour
    {
        public GameObject goldRoot;
        public GameObject gemRoot;
        public GameObject coinRoot;
        public GameObject itemRoot;
        public GameObject scoreRoot;
        public Text countTxt;
        public Text itemNameTxt;
        public Image itemIconImg;
        /// <summary>
        /// Box passed to SetPerfectNativeSize to fit the item icon.
        /// </summary>
        public Vector2 itemIconSize = new Vector2(100, 120);
        public void Show(S7RewardDomain rewardDomain)
        {
            gameObject.SetActive(true);
            // The count is cast to int before it is formatted for display.
            var value = (int)rewardDomain.count;
            countTxt.text = value.toKMBStr();
            // A type outside these five cases leaves every root in the visibility it already had.
            switch (rewardDomain.type)
            {
                case S7RewardType.Gold:
                    goldRoot.SetActive(true);
                    gemRoot.SetActive(false);
                    coinRoot.SetActive(false);
                    itemRoot.SetActive(false);
                    scoreRoot.SetActive(false);
                    break;
                case S7RewardType.Gem:
                    goldRoot.SetActive(false);
                    gemRoot.SetActive(true);
                    coinRoot.SetActive(false);
                    itemRoot.SetActive(false);
                    scoreRoot.SetActive(false);
                    break;
                case S7RewardType.Coin:
                    goldRoot.SetActive(false);
                    gemRoot.SetActive(false);
                    coinRoot.SetActive(true);
                    itemRoot.SetActive(false);
                    scoreRoot.SetActive(false);
                    break;
                case S7RewardType.Score:
                    goldRoot.SetActive(false);
                    gemRoot.SetActive(false);
                    coinRoot.SetActive(false);
                    itemRoot.SetActive(false);
                    scoreRoot.SetActive(true);
                    break;
                case S7RewardType.Item:
                    goldRoot.SetActive(false);
                    gemRoot.SetActive(false);
                    coinRoot.SetActive(false);
                    itemRoot.SetActive(true);
                    scoreRoot.SetActive(false);
                    // Only this branch writes the icon and name, so other types keep whatever the
                    // item text and image held before.
                    var item = rewardDomain.item.loaded.GetComponent<Game_Item>();
                    itemIconImg.sprite = item.rIcon;
                    itemIconImg.SetPerfectNativeSize(itemIconSize);
                    itemNameTxt.text = item.rGameName.local();
                    break;
            }
        }
    }
}
