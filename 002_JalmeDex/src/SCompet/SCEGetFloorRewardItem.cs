/*
 * Draws one reward cell; every Show variant first hides all icons, then turns on the one matching
 * the reward. Currency and ore rewards show a fixed icon with a count formatted by toKMBStr. Any
 * other type loads the item prefab for its icon, and equipment also shows its name in a quality
 * colour and its level instead of a count. ShowAsCup shows the cup sprite of the current
 * competition instead.
 */
using UnityEngine;
using UnityEngine.UI;
using Season2;
using CommonCode;

namespace SCompet
{
    public class SCEGetFloorRewardItem : MonoBehaviour
    {
        /// <summary>
        /// Size passed to SetNativeSize for the item and cup icons.
        /// </summary>
        public Vector2 itemIconSize = new Vector2(100, 100);

        public GameObject goldIcon;
        public GameObject gemIcon;
        public GameObject coinIcon;

        public GameObject ore1Icon;
        public GameObject ore2Icon;
        public GameObject ore3Icon;
        public GameObject ore4Icon;

        public GameObject boxIcon;

        //装备信息
        public Image itemIcon;
        public Image cupIcon;
        public Text countTxt;
        public Text lvTxt;
        public Text itemNameTxt;

        public GameObject equipRoot;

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

            // A null cupIcon is tolerated here, but ShowAsCup uses it without a check.
            if(cupIcon!=null)
            {
                cupIcon.gameObject.SetActive(false);
            }

            itemIcon.gameObject.SetActive(false);
        }


        public void ShowAsCup()
        {
            HideAllIcons();

            //照顾以前存档，强行设定为RogueLike
            var gameMode = SCGameMode.RogueLike;

            gameObject.SetActive(true);
            countTxt.gameObject.SetActive(false);

            cupIcon.gameObject.SetActive(true);

            var confg = SingletonConfig<SCConfig>.instance;
            // The cup sprite is looked up by the fixed RogueLike mode name and the current
            // competition id.
            cupIcon.sprite = confg.GetCupIcon(gameMode.ToString(), JalmeDex.NetSeasonRace.rInst.rCurCompet.id);
            cupIcon.SetNativeSize(itemIconSize);
        }

        public void Show(SCERewardDomain rewardDomain)
        {
            HideAllIcons();

            gameObject.SetActive(true);

            // count is cast to int before formatting.
            int count = (int)rewardDomain.count;
            countTxt.text = count.toKMBStr();
            countTxt.gameObject.SetActive(true);

            equipRoot.SetActive(false);

            switch (rewardDomain.type)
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

                // Any type not listed above is treated as an item reward and needs a loaded
                // itemRef carrying a Game_Item.
                default:
                    itemIcon.gameObject.SetActive(true);
                    var item = rewardDomain.itemRef.loaded.GetComponent<JalmeDex.Game_Item>();
                    itemIcon.sprite = item.rIcon;
                    itemIcon.SetNativeSize(itemIconSize);
                    if (item is JalmeDex.Game_ItemEquip)
                    {
                        equipRoot.SetActive(true);

                        itemNameTxt.text = item.rGameName.local();
                        // Quality, cast to int, picks the name colour, with Color.white passed as
                        // the fallback.
                        itemNameTxt.color = Vals.Inst._itemQuaColorBright.getVal((int)rewardDomain.quality, Color.white);

                        lvTxt.text = "LV:" + rewardDomain.lv.ToString();


                        // Equipment shows its level and name in place of a count.
                        countTxt.gameObject.SetActive(false);
                    }
                    break;
            }
        }
    }
}
