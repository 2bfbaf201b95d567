/*
 * Shows the rewards granted for floors as a list of cells, with a cup cell first when hasCup is
 * true. Show rebuilds the cells from a hidden template on every call. Hide destroys the canvas and
 * then calls the close action given to Show.
 */
using System.Collections.Generic;
using UnityEngine;
using Season2;
using System;
using UnityEngine.UI;

namespace SCompet
{
    [Path("Canvas_SCompet/SCEGetFloorRewardCanvas", true, true)]
    public class SCEGetFloorRewardCanvas : AComCanvas<SCEGetFloorRewardCanvas>
    {
        public Text desTxt;

        public SCEGetFloorRewardItem rewardItemPre;

        /// <summary>
        /// Cells from the last Show, destroyed at the start of the next one.
        /// </summary>
        List<SCEGetFloorRewardItem> _nowRewardItems = new List<SCEGetFloorRewardItem>();

        private System.Action _onClose;

        void Start()
        {
            rewardItemPre.gameObject.SetActive(false);
        }

        /// <summary>
        /// hasCup：该奖励是否附带至上赛季的奖杯
        /// </summary>
        public void Show(List<SCERewardDomain> rewards,bool hasCup,System.Action onClose=null)
        {
            gameObject.SetActive(true);

            this._onClose = onClose;


            var desStr = CommonCode.Ex.local("sc_getFloorRewardDes");
            desStr = string.Format(desStr);
            desTxt.text = desStr;

            foreach (var a in _nowRewardItems)
            {
                GameObject.Destroy(a.gameObject);
            }
            _nowRewardItems.Clear();

            //杯
            if (hasCup)
            {
                var item = GameObject.Instantiate<SCEGetFloorRewardItem>(rewardItemPre, rewardItemPre.transform.parent);

                item.ShowAsCup();

                item.gameObject.SetActive(true);

                _nowRewardItems.Add(item);
            }

            // rewards must not be null; an empty list leaves only the cup cell, if there is one.
            for (int i=0;i<rewards.Count;i++)
            {
                var rDomain = rewards[i];
                var item = GameObject.Instantiate<SCEGetFloorRewardItem>(rewardItemPre, rewardItemPre.transform.parent);

                item.Show(rDomain);

                // Start hides the template, so each clone is turned on here.
                item.gameObject.SetActive(true);

                _nowRewardItems.Add(item);
            }
        }

        public void Hide()
        {
            GameObject.Destroy(this.gameObject);
            _onClose?.Invoke();
        }

        
    }
}
