/*
 * Builds one row of the reward table for the entry at rewardIndex. The row is a floor range, a
 * colon, and then the reward description filled from that entry's quality, levels and count
 * ranges.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SCTrial
{
    public class SCTrialRewardViewFloorDetail : MonoBehaviour
    {
        public Text desTxt;

        public void Show(int rewardIndex)
        {
            gameObject.SetActive(true);
            var rewardDomain = SingletonConfig<SCTrialConfig>.instance.rewardSet.rewards[rewardIndex];
            var startFloor = rewardDomain.floor;
            //格式 层数1-层数2:品质 装备，等级  符文等级 符文  原矿
            //层数1-层数2
            var floorStr = "";
            // Each range ends one floor before the next entry starts, so entries at floors 1 and
            // 11 give "1-10"; this relies on entries being in ascending floor order. The last
            // entry has no successor and uses the end-floor text with its start floor alone.
            if (rewardIndex < SingletonConfig<SCTrialConfig>.instance.rewardSet.rewards.Count - 1)
            {
                var nextReward = SingletonConfig<SCTrialConfig>.instance.rewardSet.rewards[rewardIndex + 1];
                floorStr = startFloor.ToString() + "-" + (nextReward.floor-1).ToString();
                floorStr = string.Format(Ex.local("scTrial_rewardBox_floor"),floorStr);
            }
            else
            {
                //最后一层
                floorStr = string.Format(Ex.local("scTrial_rewardBox_endFloor"),startFloor);
            }
            
            // The format takes {0} as the quality name wrapped in a colour tag from
            // _itemQuaColorDark at the quality index, {1} as the equipment level and {2} as the
            // equipment count range. {3} is the rune level, {4} the rune count range and {5} the
            // ore count range; for example, eqCount (2, 3) gives "2-3".
            var desTxtStr = Ex.local("scTrial_reward_floorDes");
            //获取装备品质
            
            
            // | [层数1-层数2] | [ 将12-15替换为层数1-层数2 ] | [ 将白色替换为 [获取D _QualityColor 索引值对象的<Choose Color>的List<Rarity_Color>，里面去掉灰色 索引值为 SCTrialRewardDomain.eqQuality ] ] | [ 1 替换为 SCTrialRewardDomain.eqLv ]  | [ 1- 替换为 SCTrialRewardDomain.eqCount.x.ToString() +"-" ] | [ 1 替换为 SCTrialRewardDomain.eqCount.y ] | [1 替换为 SCTrialRewardDomain.runeLv] | [1 - 替换为 SCTrialRewardDomain.runeCount.x.ToString() + "-"] | [1 替换为 SCTrialRewardDomain.stoneCount.x.ToString() + "-" + SCTrialRewardDomain.stoneCount.y.ToString()]|

            desTxtStr = string.Format(desTxtStr,
                $"<color=#{Vals.Inst._itemQuaColorDark[(int) rewardDomain.eqQuality].colorToStr()}>" +
                $"{Ex.local(rewardDomain.eqQuality.ToString())}</color>", rewardDomain.eqLv, rewardDomain.eqCount.x.ToString()+"-"+ rewardDomain.eqCount.y.ToString()
            ,rewardDomain.runeLv,rewardDomain.runeCount.x.ToString()+"-"+ rewardDomain.runeCount.y.ToString()
            ,rewardDomain.stoneCount.x.ToString()+"-"+rewardDomain.stoneCount.y.ToString());
            desTxt.text = floorStr +":" +desTxtStr;
        }
    }
}
