/*
 * Draws one floor cell of the endless reward track for a given difficulty mode and reacts to
 * clicks on it. ShowFloor compares the floor with the saved best floor and the claimed floor to
 * choose the label and background. It then shows the reward: the season cup on the Hard cup floor
 * when the competition has one, a box past the configured rewards, or otherwise the configured
 * reward's icon and count. A click repeats the cup-floor and box tests and opens SCRewardDesCanvas
 * for the cup, for no reward (null) or for the floor's reward, using the mode and floor kept by
 * ShowFloor.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Season2;
using CommonCode;

namespace SCompet
{
    public class UISCEFloorRewardItem : MonoBehaviour,IPointerClickHandler
    {
        public Vector2 itemIconSize = new Vector2(100, 100);

        public GameObject getBg;
        public GameObject noGetBg;

        public GameObject getFlag;

        public Text floorGetTxt;
        public Text floorNoGetTxt;

        public Text countTxt;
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
        public Text lvTxt;
        public Text itemNameTxt;

        public GameObject equipRoot;

        /// <summary>
        /// Set by ShowFloor and read again on click.
        /// </summary>
        public int floor { get; private set; }
        SCDifficultyMode _difMode;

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
            if (cupIcon != null)
            {
                cupIcon.gameObject.SetActive(false);
            }
        }

        public void ShowFloor(SCDifficultyMode difMode,int floor,bool isEnd)
        {
            _difMode = difMode;
            this.floor = floor;

            // Integer division: floor 10 gives 0, floor 25 gives 1 and floor 5 gives -1. With
            // three configured rewards, floor 30 gives 2 and shows a reward, while floor 40 gives
            // 3 and shows the box.
            int difIndex = floor / 10 - 1;


            var set = SingletonConfig<SCEndlessConfig>.instance.floorRewardSet.GetRewardSet(difMode);
            var difData = SCData.Data.endlessData.GetDifModeData(difMode);

            // Reached floors show floorGetTxt and others show floorNoGetTxt; both get the same
            // text below.
            if(difData.maxFloorRecord>=floor)
            {
                floorGetTxt.gameObject.SetActive(true);
                floorNoGetTxt.gameObject.SetActive(false);
            }else
            {
                floorGetTxt.gameObject.SetActive(false);
                floorNoGetTxt.gameObject.SetActive(true);
            }

            equipRoot.SetActive(false);
            HideAllIcons();

            //根据层数确定是否领取
            if (difData.rewardFloor>=floor)
            {
                // A rewardFloor at or above this floor counts it as claimed: claimed background
                // and flag on, count text off.
                getBg.SetActive(true);
                noGetBg.SetActive(false);
                getFlag.SetActive(true);
                countTxt.gameObject.SetActive(false);
            }
            else
            {
                noGetBg.SetActive(true);
                getBg.SetActive(false);
                getFlag.SetActive(false);
                countTxt.gameObject.SetActive(true);

            }

            var floorStr = floor.ToString() ?? "";
            // The last cell shows localized text in place of its number, with one key for Normal
            // mode and another for every other mode.
            if(isEnd)
            {
                if (difMode == SCDifficultyMode.Normal)
                {
                    floorStr = CommonCode.Ex.local("sc_end_floor");
                }
                else
                {
                    floorStr = CommonCode.Ex.local("sc_more_floor");
                }
            }

            floorGetTxt.text = floorStr;
            floorNoGetTxt.text = floorStr;

            //==================
            //根据总配置确定层数内容
            //==================
            Sprite cupIconSprite;
            if (difMode == SCDifficultyMode.Hard)
            {//挑战模式，仅显示对应赛季杯图标
                // The cup replaces the reward only on the configured cup floor, when the current
                // competition has a cup and a sprite is found; otherwise the floor falls through
                // to the normal reward.
                if (floor == SingletonConfig<SCEndlessConfig>.instance.floorRewardSet.cupFloor)
                {
                    if (SCEndlessDao.NowCompetHasCup())
                    {
                        var confg = SingletonConfig<SCConfig>.instance;
                        //照顾以前的存档，强行赋值为RogueLike
                        var gameMode = SCGameMode.RogueLike;
                        cupIconSprite = confg.GetCupIcon(gameMode.ToString(), JalmeDex.NetSeasonRace.rInst.rCurCompet.id);
                        if (cupIconSprite != null)
                        {
                            cupIcon.gameObject.SetActive(true);

                            if (cupIconSprite != null)
                            {
                                cupIcon.sprite = cupIconSprite;
                                cupIcon.SetNativeSize();
                            }

                            countTxt.gameObject.SetActive(false);
                            // Returning early skips the reward display.
                            return;
                        }
                    }
                }
            }
            // Past the configured rewards (see difIndex), only the box is shown, with no count.
            if (difIndex>= set.floorRewards.Count)
            {
                boxIcon.SetActive(true);
                countTxt.gameObject.SetActive(false);
                
            }
            else
            {
                // Looked up by floor, not by difIndex.
                var reward = set.GetFloorReward(floor);
                countTxt.gameObject.SetActive(true);
                countTxt.text = reward.count.ToString() ?? ""; 
                switch(reward.type)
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

                    // Unlisted types are item rewards: the icon comes from the loaded item prefab,
                    // and equipment adds its name, quality colour and level.
                    default:
                        itemIcon.gameObject.SetActive(true);
                        var item = reward.itemRef.loaded.GetComponent<JalmeDex.Game_Item>();
                        itemIcon.sprite = item.rIcon;
                        itemIcon.SetNativeSize(itemIconSize);
                        if (item is JalmeDex.Game_ItemEquip)
                        {
                            equipRoot.SetActive(true);

                            itemNameTxt.text = item.rGameName.local();
                            itemNameTxt.color = Vals.Inst._itemQuaColorBright.getVal((int)reward.quality, Color.white);

                            lvTxt.text = "LV:" + reward.lv.ToString();


                            countTxt.gameObject.SetActive(false);
                        }
                        break;
                }
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // Same cup-floor test as in ShowFloor, so the cup cell opens the cup description.
            if (_difMode == SCDifficultyMode.Hard)
            {
                if (floor == SingletonConfig<SCEndlessConfig>.instance.floorRewardSet.cupFloor)
                {
                    if (SCEndlessDao.NowCompetHasCup())
                    {
                        AComCanvas<SCRewardDesCanvas>.instance.ShowAsCup();
                        return;
                    }
                }
            }
            var set = SingletonConfig<SCEndlessConfig>.instance.floorRewardSet.GetRewardSet(_difMode);

            int difIndex = floor / 10 - 1;
            if (difIndex >= set.floorRewards.Count)
            {
                // Floors past the configured rewards open the description with null.
                AComCanvas<SCRewardDesCanvas>.instance.Show(null);
            }
            else
            {
                var reward = set.GetFloorReward(floor);
                AComCanvas<SCRewardDesCanvas>.instance.Show(reward);
            }
        }
    }
}
