/*
 * One rank tier row. It builds a localized title for the rank range and clones one reward icon per
 * reward in the tier.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season7 {
    public class S7RankRewardViewCanvasItem : MonoBehaviour
    {
        public Text rankTitleTxt;
        public S7UIRankRewardItem itemPre;

        private List<S7UIRankRewardItem> _nowList=new List<S7UIRankRewardItem>();
        
        private void Start()
        {
            itemPre.gameObject.SetActive(false);
        }

        /// <summary>
        /// A toRank below zero marks the open-ended last tier. Otherwise a single rank is formatted
        /// as that number and a range as "from~to" (e.g. 4 and 10 give "4~10"), both through the
        /// same localized text.
        /// </summary>
        public void Show(int fromRank,int toRank, S7RankReward reward)
        {
            this.gameObject.SetActive(true);
            string rankTitle;
            if (toRank < 0)
            {
                rankTitle = CommonCode.Ex.local("s7_label_rewardRankEnd");
                rankTitle = string.Format(rankTitle, fromRank);
            }
            else
            {
                rankTitle =  CommonCode.Ex.local("s7_label_rewardRank");
                if (fromRank == toRank)
                {
                    rankTitle = string.Format(rankTitle, fromRank);
                }
                else
                {
                    
                    rankTitle = string.Format(rankTitle, fromRank+"~"+toRank);
                }
            }
            rankTitleTxt.text = rankTitle;
            
            // Icons from a previous Show are destroyed first, so reusing the row does not
            // duplicate rewards. New icons are cloned from the hidden template under its parent.
            foreach (var item in _nowList)
            {
                Destroy(item.gameObject);
            }
            _nowList.Clear();
            foreach (var rewardDomain in reward.rewards)
            {
                S7UIRankRewardItem item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                item.Show(rewardDomain);
                _nowList.Add(item);
            }
        }
        
    }
}
