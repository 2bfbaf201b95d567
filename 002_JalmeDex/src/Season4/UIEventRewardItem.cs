/*
 * Fills one reward tile. ShowNoPotion tilts it at random, shows the amount, turns on only the icon
 * matching the reward type and takes the name from localization or the item's prefab. ShowPotion
 * shows a count of 1 and the potion icon from Season 1 item data.
 */
using UnityEngine;
using UnityEngine.UI;
using Season1;

namespace Season4
{

    public class UIEventRewardItem : MonoBehaviour
    {
        public Text nameTxt;
        public Image itemIcon;
        public Image potionIcon;
        public GameObject goldIcon;
        public GameObject phyIcon;
        public Text countTxt;
        /// <summary>
        /// Bounds of the random z tilt in degrees, with x as the minimum and y as the maximum.
        /// </summary>
        public Vector2 rRange = new Vector2(-5f, 5f);

        public void ShowNoPotion(S4EventRewardDomain domain, int eventIndex)
        {
            // The float overload of Random.Range includes both ends, so with the default bounds
            // the tile turns by some angle between -5 and 5 degrees, for example 3.2.
            float num = UnityEngine.Random.Range(rRange.x, rRange.y);
            base.transform.localEulerAngles = new Vector3(0f, 0f, num);
            potionIcon.gameObject.SetActive(value: false);
            countTxt.text = domain.amount.ToString();
            switch (domain.type)
            {
                // The season money shows the gold icon and the money name. Every type without its
                // own case (an item) falls to default and reads an item prefab.
                case S4EventRewardType.Point:
                    {
                        itemIcon.gameObject.SetActive(value: false);
                        goldIcon.SetActive(value: true);
                        phyIcon.SetActive(value: false);
                        nameTxt.text = CommonCode.Ex.local("s4_money");
                        break;
                    }
                // default sits among the cases but still runs only when no case matches, so Phy
                // still reaches its own branch below.
                default:
                    {
                        itemIcon.gameObject.SetActive(value: true);
                        goldIcon.SetActive(value: false);
                        phyIcon.SetActive(value: false);
                        // Needs domain.item.loaded to be a loaded object carrying Game_Item,
                        // because both the icon and the localized name come from that component.
                        JalmeDex.Game_Item component = domain.item.loaded.GetComponent<JalmeDex.Game_Item>();
                        itemIcon.sprite = component.rIcon;
                        // Resizes the image to the sprite's own pixel size, so icons of different
                        // sizes are not stretched to one box.
                        itemIcon.SetNativeSize();
                        nameTxt.text = CommonCode.Ex.local(component.rGameName);
                        break;
                    }
                case S4EventRewardType.Phy:
                    {
                        itemIcon.gameObject.SetActive(value: false);
                        goldIcon.SetActive(value: false);
                        phyIcon.SetActive(value: true);
                        nameTxt.text = CommonCode.Ex.local("s4_phy");
                        break;
                    }
            }
        }

        /// <summary>
        /// Sets neither the tilt nor nameTxt, so both keep whatever an earlier call left on this
        /// object.
        /// </summary>
        public void ShowPotion(string potinId, int eventIndex)
        {
            countTxt.text = "1";
            potionIcon.gameObject.SetActive(value: true);
            itemIcon.gameObject.SetActive(value: false);
            goldIcon.SetActive(value: false);
            phyIcon.SetActive(value: false);
            // The potion id is looked up in Season 1 item data, and its Icon replaces the potion
            // image sprite.
            ItemData s1ItemData = Vals_Season.Inst.getS1ItemData(potinId);
            potionIcon.sprite = s1ItemData.Icon;
            potionIcon.SetNativeSize();
        }
    }
}
