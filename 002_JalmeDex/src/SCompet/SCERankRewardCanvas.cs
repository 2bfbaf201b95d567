/*
 * Builds the rank-reward table from the endless config's rankRewardSet. Each entry's range runs
 * from its own rank up to one below the next entry's rank, and the last entry runs up to maxRank.
 * Show rebuilds the rows every time, and Hide destroys the canvas rather than just hiding it.
 */
using System.Collections.Generic;
using Season2;
using SCompet;
using JalmeDex;
using UnityEngine;

namespace SCompet
{
    [Path("Canvas_SCompet/SCERankRewardCanvas", true, true)]
    public class SCERankRewardCanvas: AComCanvas<SCERankRewardCanvas>
    {
        private List<SCERankRewardViewCanvasItem> _nowList = new List<SCERankRewardViewCanvasItem>();

        public SCERankRewardViewCanvasItem itemPre;

        /// <summary>
        /// The template row stays hidden. Each clone is activated by its own Show call.
        /// </summary>
        private void Start()
        {
            itemPre.gameObject.SetActive(false);
        }

        public void Hide()
        {
            GameObject.Destroy(gameObject);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            Refresh();
        }

        void Refresh()
        {
            // Rows from an earlier Show are destroyed first, so repeated calls never stack
            // duplicates.
            foreach (var item in _nowList)
            {
                GameObject.Destroy(item.gameObject);
            }

            _nowList.Clear();

            // 生成排名信息
            for (var i = 0; i < SingletonConfig<SCEndlessConfig>.instance.rankRewardSet.list.Count - 1; i++)
            {
                var reward = SingletonConfig<SCEndlessConfig>.instance.rankRewardSet.list[i];
                var nextReward = SingletonConfig<SCEndlessConfig>.instance.rankRewardSet.list[i + 1];

                var fromRank = reward.rank;
                var toRank = nextReward.rank - 1;
                
                var item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                item.Show(fromRank, toRank, reward);
                
                _nowList.Add(item);
            }

            {
                var lastReward = SingletonConfig<SCEndlessConfig>.instance.rankRewardSet.list[
                    SingletonConfig<SCEndlessConfig>.instance.rankRewardSet.list.Count - 1
                ];
            
                var item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                item.Show(lastReward.rank, SingletonConfig<SCEndlessConfig>.instance.rankRewardSet.maxRank, lastReward);
                _nowList.Add(item);
            }
        }
    }
}
