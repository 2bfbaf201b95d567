/*
 * Lists every floor reward range from the trial config. Show destroys the earlier detail rows and
 * creates one copy of the detail template per entry in rewardSet.rewards, passing that entry's
 * index. It then fills the three boxes from the first three entries of rewardSet.boxs. Hide
 * destroys the whole canvas.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SCTrial
{
    [Season2.Path("Canvas_SCTrial/SCTrialRewardViewCanvas",true)]
    public class SCTrialRewardViewCanvas : Season2.AComCanvas<SCTrialRewardViewCanvas>
    {
        public SCTrialRewardViewFloorDetail detailPre;
        public SCTrialRewardViewFloorBox blueBox;
        public SCTrialRewardViewFloorBox purpleBox;
        public SCTrialRewardViewFloorBox orangeBox;

        private void Start()
        {
            detailPre.gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            //删除旧的
            foreach (var item in _details)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
            _details.Clear();
            //遍历奖励设置生成详情
            for (int i=0;i< SingletonConfig<SCTrialConfig>.instance.rewardSet.rewards.Count;i++)
            {
                var detail = Instantiate(detailPre, detailPre.transform.parent);
                detail.Show(i);
                _details.Add(detail);
            }
            //三个箱子显示
            var boxs = SingletonConfig<SCTrialConfig>.instance.rewardSet.boxs;
            // Each box takes x as its starting floor and y as its ending floor, and a negative y
            // marks the open-ended last range. boxs must have at least three entries.
            blueBox.Show(boxs[0].x,boxs[0].y);
            purpleBox.Show(boxs[1].x,boxs[1].y); 
            orangeBox.Show(boxs[2].x,boxs[2].y);
        }

        public void Hide()
        {
            Destroy(gameObject);
        }

        private List<SCTrialRewardViewFloorDetail> _details = new List<SCTrialRewardViewFloorDetail>();
    }
}
