/*
 * Shows the rewards for a reached rank with play paused, then calls back when closed. Show
 * rebuilds copies of the hidden template under the same parent from the configured rank reward
 * set. Hide restores time scale and battle, destroys the canvas and then invokes the stored
 * callback.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using Season2;
using UnityEngine;
using UnityEngine.UI;
namespace SCompet
{
    /// <summary>
    /// 赛季无尽 - 获取排行奖励canvas
    /// </summary>
    [Path("Canvas_SCompet/SCEGetRankRewardCanvas", true, isGlb: true)]
    public class SCEGetRankRewardCanvas : AComCanvas<SCEGetRankRewardCanvas>
    {
        public Text desTxt;
        public SCEGetFloorRewardItem rewardItemPre;
        
        /// <summary>
        /// Copies made by the last Show. They are destroyed and cleared at the start of each Show,
        /// so repeat calls don't stack items.
        /// </summary>
        private List<SCEGetFloorRewardItem> _nowItems = new List<SCEGetFloorRewardItem>();
        private Action _onClose;
        private void Start()
        {
            // The template is only a source for copies and stays hidden.
            rewardItemPre.gameObject.SetActive(false);
        }

        public void Show(int rank, Action onClose)
        {
            gameObject.SetActive(true);
            Game_ExFunc.timeScaleSet(0.0001f);
            ComBattleUtil.EnableBattle(false);

            _onClose = onClose;
            
            foreach (var nowItem in _nowItems)
            {
                if (nowItem != null)
                {
                    Destroy(nowItem.gameObject);
                }
            }
            _nowItems.Clear();
            
            var rewardEntity = SingletonConfig<SCEndlessConfig>.instance.rankRewardSet.GetReward(rank);
            foreach (var rewardDomain in rewardEntity.rewards)
            {
                var instance = Instantiate(rewardItemPre, rewardItemPre.transform.parent);
                instance.Show(rewardDomain);
                _nowItems.Add(instance);
            }

            var des = "sc_getRankRewardDes".local();
            // The rank is passed as the first format argument of the localized text, so rank 3
            // fills its placeholder with 3.
            des = string.Format(des, rank);
            desTxt.text = (des);
        }

        public void Hide()
        {
            Game_ExFunc.timeScaleSet(1f);
            ComBattleUtil.EnableBattle(true);
            Destroy(gameObject);
            // The callback runs after Destroy is requested. Unity removes the object at the end of
            // the frame, so the object still exists while the callback runs.
            _onClose?.Invoke();
        }
    }
}
