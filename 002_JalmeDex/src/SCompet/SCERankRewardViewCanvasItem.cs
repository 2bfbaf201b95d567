/*
 * Fills one rank-reward row: a localized title with the rank range, plus one icon per reward.
 * Icons from a previous Show are destroyed first, so one row can be refilled safely.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SCompet
{
    public class SCERankRewardViewCanvasItem : MonoBehaviour
    {
        public Text rankTitleTxt;

        public SCEGetFloorRewardItem itemPre;

        private List<SCEGetFloorRewardItem> _nowList = new List<SCEGetFloorRewardItem>();

        private void Start()
        {
            itemPre.gameObject.SetActive(false);
        }

        public void Show(int fromRank, int toRank, SCERankRewardDomain reward)
        {
            gameObject.SetActive(true);

            var title = Ex.local("sc_label_rewardRank");
            // A one-rank range shows a single number; otherwise the title gets "from~to", e.g. 4
            // and 10 give "4~10".
            if (fromRank == toRank)
            {
                title = string.Format(title, fromRank);
            }
            else
            {
                title = string.Format(title, fromRank + "~" + toRank);
            }

            rankTitleTxt.text = title;
            
            //销毁之前
            foreach (var item in _nowList)
            {
                GameObject.Destroy(item.gameObject);
            }
            _nowList.Clear();

            // Each reward is cloned from the hidden template beside it, and the clone's Show fills
            // it in.
            foreach (var r in reward.rewards)
            {
                var item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                item.Show(r);
                _nowList.Add(item);
            }
        }
    }
}
