/*
 * Lists the Season 7 rank reward tiers from config, one row per tier, and rebuilds the list each
 * time the canvas is shown.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season7 {
    [Season2.Path("Canvas_S7/S7RankRewardViewCanvas", true, true)]
    public class S7RankRewardViewCanvas : AS7ComCanvas<S7RankRewardViewCanvas>
    {
        /// <summary>
        /// Holds the rows created by the last Refresh. They are destroyed before new ones are
        /// built, so rows never pile up across shows.
        /// </summary>
        private List<S7RankRewardViewCanvasItem> _nowList=new List<S7RankRewardViewCanvasItem>();
        
        public S7RankRewardViewCanvasItem itemPre;
        

        protected override void Start()
        {
            base.Start();
            // The template row stays hidden, and every row is a clone placed under the same
            // parent.
            itemPre.gameObject.SetActive(false);
        }

        public override void Show()
        {
            base.Show();
            Refresh();
        }

        /// <summary>
        /// Tiers are read as consecutive rank thresholds in ascending order. Each tier runs from
        /// its own rank to one less than the next tier's rank, and the last tier is open-ended,
        /// passed as -1. For ranks 1, 4 and 11, the rows are 1~3, 4~10 and 11 onward. The list
        /// needs at least one entry, because the last entry is indexed directly.
        /// </summary>
        private void Refresh()
        {
            foreach (var item in _nowList)
            {
                Destroy(item.gameObject);
            }
            _nowList.Clear();
            for (int i = 0; i < SingletonConfig<S7Config>.instance.data.rankRewards.Count-1; i++)
            {
                S7RankReward reward = SingletonConfig<S7Config>.instance.data.rankRewards[i];
                S7RankReward nextReward = SingletonConfig<S7Config>.instance.data.rankRewards[i+1];
                int beginRank = reward.rank;
                int endRank = nextReward.rank - 1;
                S7RankRewardViewCanvasItem item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                item.Show(beginRank,endRank,reward);
                _nowList.Add(item);
            }

            S7RankReward finalReward = SingletonConfig<S7Config>.instance.data.rankRewards[SingletonConfig<S7Config>.instance.data.rankRewards.Count-1];
            {
                S7RankRewardViewCanvasItem item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                item.Show(finalReward.rank,-1,finalReward);
                _nowList.Add(item);
            }
        }

    }
}
