/*
 * Shows the player's rank and score with the rewards configured for that rank. The list is rebuilt
 * on every Show: clones made earlier are destroyed, then one clone of the hidden template item is
 * made per configured reward, placed under the template's parent.
 */
using System.Collections.Generic;
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season7
{
    [Season2.Path("Canvas_S7/S7ActivityRewardCanvas", true, true)]
    public class S7ActivityRewardCanvas : AComCanvas<S7ActivityRewardCanvas>
    {
        public S7ActivityRewardItem rewardItemPre;
        public Text scoreTxt;
        public Text rankTxt;

        private void Start()
        {
            // The template stays hidden so that only clones appear in the list.
            rewardItemPre.gameObject.SetActive(false);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show(int rank, int score)
        {
            gameObject.SetActive(true);
            var rankReward = S7Config.instance.data.GetRankReward(rank);
            scoreTxt.text = score.ToString();
            rankTxt.text = rank.ToString();
            // Clearing the previous clones keeps repeated Show calls from stacking rewards.
            foreach (var item in _nowRewards)
            {
                Destroy(item.gameObject);
            }
            _nowRewards.Clear();
            foreach (var rewardDomain in rankReward.rewards)
            {
                var item = Instantiate(rewardItemPre, rewardItemPre.transform.parent);
                item.gameObject.SetActive(true);
                item.Show(rewardDomain);
                _nowRewards.Add(item);
            }
        }

        /// <summary>
        /// Clones created by Show and owned by this canvas until the next Show destroys them.
        /// </summary>
        private List<S7ActivityRewardItem> _nowRewards = new List<S7ActivityRewardItem>();

    }
}
