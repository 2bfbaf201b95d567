/*
 * Fills and shows reward rows for occupied territory. One row is for a single area and takes its
 * title from a localized template; the other is for the whole map. Each Show call also activates
 * its own GameObject.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    /// <summary>
    /// 区域占领产出晶石
    /// </summary>
    public class AreaOcqRewardItem : MonoBehaviour
    {
        public Text nameTxt;
        public Text rewardTxt;
        public void Show(int areaIndex, int reward)
        {
            gameObject.SetActive(true);
            string name = Ex.local("s4_areaOcqReward");
            // The template's ${value} placeholder gets a one-based number, so areaIndex 0 reads as
            // 1.
            name = name.Replace("${value}", (areaIndex + 1).ToString());
            nameTxt.text = name;
            rewardTxt.text = reward.ToString();
        }
    }


    /// <summary>
    /// 地图占领产出晶石
    /// </summary>
    public class MapOcqRewardItem : MonoBehaviour
    {
        public Text rewardTxt;
        public void Show(int reward)
        {
            gameObject.SetActive(true);
            rewardTxt.text = reward.ToString();
        }
    }
}
