/*
 * Shows the name, description and icon of one reward, or of the competition cup. HideAllIcons
 * resets the icons each time and switches the description text back on. Show tints the backgrounds
 * and name with colours for the reward's quality, and treats a null reward as a random chest.
 * Fixed currencies and ores take localised keys, and any other type is read as an item, with
 * equipment, runes and other items described differently. ShowAsCup chooses the cup sprite from
 * the current competition or from the save.
 */
using CommonCode;
using Season2;
using Season6;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SCompet
{
    /// <summary>
    /// 奖励描述 
    /// </summary>
    [Path("Canvas_SCompet/SCRewardDesCanvas", true, true)]
    public class SCRewardDesCanvas : AEscComCanvas<SCRewardDesCanvas>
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
        public Image cupIcon;
        /// <summary>图标尺寸</summary>
        public Vector2 itemSize = new Vector2(80, 80);
        /// <summary>
        /// Every background gets the same dark quality colour.
        /// </summary>
        public Image[] bgs;
        public Text desTxt;
        public Text nameTxt;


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
            cupIcon.gameObject.SetActive(false);
            itemIcon.gameObject.SetActive(false);
            // The description text is switched back on here because the equipment branch turns it
            // off.
            desTxt.gameObject.SetActive(true);
        }


        /// <summary>
        /// Only the icon and the texts are set here; the background and name colours stay as an
        /// earlier Show left them.
        /// </summary>
        public void ShowAsCup()
        {
            HideAllIcons();
            this.gameObject.SetActive(true);
            cupIcon.gameObject.SetActive(true);

            Sprite icon=null;
            // Uses the current competition's mode when one exists. The else branch falls back to
            // the RogueLike mode name and the competition id kept in the save.
            if (NetSeasonRace.rInst.rCurCompet != null)
            {
                icon = SingletonConfig<SCConfig>.instance.GetCupIcon(NetSeasonRace.rInst.rCurCompet.mode, NetSeasonRace.rInst.rCurCompet.id);
            }
            else
            {
                icon = SingletonConfig<SCConfig>.instance.GetCupIcon(SCGameMode.RogueLike.ToString(), SCData.Data.competId);
            }
            cupIcon.sprite = icon;
            cupIcon.SetNativeSize();
            nameTxt.text = Ex.local("sc_cup_name");
            desTxt.text = Ex.local("sc_cup_des");
        }

        /// <summary>
        /// 显示
        /// </summary>
        public void Show(SCERewardDomain rewardDomain)
        {
            HideAllIcons();
            this.gameObject.SetActive(true);
            // Without a reward the quality stays normal, so a random chest uses the normal-quality
            // colours.
            var quality = eItemQuality.normal;
            if (rewardDomain != null)
            {
                quality = rewardDomain.quality;
            }
            // The quality's integer value indexes the colour table, with Color.white given as the
            // default.
            var color = Ex.getVal(Vals.Inst._itemQuaColorDark, (int)quality, Color.white);
            foreach (var bg in bgs)
            {
                bg.color = color;
            }
            nameTxt.color= Ex.getVal(Vals.Inst._itemQuaColorBright, (int)quality, Color.white);
            // A null reward stands for a random chest, which needs no type, so the method returns
            // before the switch.
            if (rewardDomain == null)
            {
                nameTxt.text = Ex.local("sc_randChest_name");
                desTxt.text = Ex.local("sc_randChest_des");
                boxIcon.SetActive(true);
                return;
            }

            var type = rewardDomain.type;
            switch (type)
            {
                case SCEFloorRewardType.Gold:
                    nameTxt.text = Ex.local("sc_gold_name");
                    desTxt.text = Ex.local("sc_gold_des");
                    goldIcon.SetActive(true);
                    break;
                case SCEFloorRewardType.Gem:
                    nameTxt.text = Ex.local("sc_gem_name");
                    desTxt.text = Ex.local("sc_gem_des");
                    gemIcon.SetActive(true);
                    break;
                case SCEFloorRewardType.Coin:
                    nameTxt.text = Ex.local("sc_coin_name");
                    desTxt.text = Ex.local("sc_coin_des");
                    coinIcon.SetActive(true);
                    break;
                // The ore lookups take indices 0 to 3 for Ore1 to Ore4.
                case SCEFloorRewardType.Ore1:
                    nameTxt.text = Ex.local(S6LanguageUtil.GetOreNameKey(0));
                    desTxt.text = Ex.local(S6LanguageUtil.GetOreDesKey(0));
                    ore1Icon.SetActive(true);
                    break;
                case SCEFloorRewardType.Ore2:
                    nameTxt.text = Ex.local(S6LanguageUtil.GetOreNameKey(1));
                    desTxt.text = Ex.local(S6LanguageUtil.GetOreDesKey(1));
                    ore2Icon.SetActive(true);
                    break;
                case SCEFloorRewardType.Ore3:
                    nameTxt.text = Ex.local(S6LanguageUtil.GetOreNameKey(2));
                    desTxt.text = Ex.local(S6LanguageUtil.GetOreDesKey(2));
                    ore3Icon.SetActive(true);
                    break;
                case SCEFloorRewardType.Ore4:
                    nameTxt.text = Ex.local(S6LanguageUtil.GetOreNameKey(3));
                    desTxt.text = Ex.local(S6LanguageUtil.GetOreDesKey(3));
                    ore4Icon.SetActive(true);
                    break;
                // Any other type is an item whose loaded prefab carries a Game_Item. Equipment
                // shows only a name, a rune shows a level description, and any other item shows
                // its own description.
                default:
                    itemIcon.gameObject.SetActive(true);
                    var item = rewardDomain.itemRef.loaded.GetComponent<Game_Item>();
                    itemIcon.sprite = item.rIcon;
                    itemIcon.SetNativeSize(itemSize);
                    {
                        if (item is Game_ItemEquip)
                        {
                            nameTxt.text = Ex.local(item.rGameName);
                            // The description text is hidden here, and HideAllIcons switches it
                            // back on for later rewards.
                            desTxt.gameObject.SetActive(false);
                        }
                        else
                        {
                            if (item.rType == eItemType.rune)
                            {
                                var ritem = item as Game_ItemRune;
                                nameTxt.text = Ex.local(item.rGameName);
                                // Uses the rune's first level description, or its plain rDesc when
                                // getVal returns its default.
                                desTxt.text = Ex.local(Ex.getVal(ritem.rLvDesc, 0, ritem.rDesc));
                            }
                            else
                            {
                                string gameName = Ex.local(item.rGameName);
                                string des = Ex.local(item.rDesc);
                                nameTxt.text = gameName;
                                desTxt.text = des;
                            }
                        }
                    }
                    break;
            }
        }
    }
}
