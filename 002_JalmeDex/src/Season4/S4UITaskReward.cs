/*
 * Shows one task reward: either a gold icon or the rewarded item's icon, with the reward amount
 * written beside it.
 */
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class S4UITaskReward : MonoBehaviour
    {
        public GameObject goldIcon;
        public Image itemIcon;
        public Text countTxt;


        public void Show(S4TaskRewardDomain reward)
        {
            if (reward.type == S4TaskRewardType.Gold)
            {
                goldIcon.SetActive(true);
                itemIcon.gameObject.SetActive(false);
            }
            else
            {
                goldIcon.SetActive(false);
                itemIcon.gameObject.SetActive(true);
                // The sprite comes from the Game_Item component on the loaded prefab.
                // SetNativeSize then resizes the Image to the sprite's own pixel size.
                Game_Item itemObj = reward.item.loaded.GetComponent<Game_Item>();
                itemIcon.sprite = itemObj.rIcon;
                itemIcon.SetNativeSize();
            }

            // The amount is shown for both gold and item rewards.
            countTxt.text = $"{reward.amount}";

        }

    }
}
