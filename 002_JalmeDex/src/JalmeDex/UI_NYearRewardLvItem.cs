/*
 * Shows one damage tier of the new-year reward table: Show clears earlier reward clones, adds one
 * reward item per award in the tier's config, and sets the tier name and damage threshold text.
 */
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_NYearRewardLvItem : MonoBehaviour
    {
        public Text lvTxt;
        public Text damageTxt;
        public UI_NYearRewardItem itemPre;
        /// <summary>
        /// Clones from the previous Show, destroyed when the next one starts so tiers don't pile
        /// up.
        /// </summary>
        private List<UI_NYearRewardItem> _nowItems = new List<UI_NYearRewardItem>();

        private void Start()
        {
            itemPre.gameObject.SetActive(false);
        }

        public void Show(int damageLvIndex)
        {
            gameObject.SetActive(true);
            foreach (var nowItem in _nowItems)
            {
                if (nowItem != null)
                {
                    Object.Destroy(nowItem.gameObject);
                }
            }

            _nowItems.Clear();
            var damageCfg = Vals_GameActivity.Inst.newYearCfg._damageCfg[damageLvIndex];
            foreach (var rewardItem in damageCfg._awardCfg)
            {
                var item = Instantiate(itemPre, itemPre.transform.parent);
                item.Show(rewardItem._item, rewardItem._count);
                _nowItems.Add(item);
            }
            // The localized title is a format string whose {0} receives the threshold text from
            // GetScoreStr.
            string str = "ui_newYear_rewardLv_title".local();
            string damageStr = Vals_GameActivity.Inst.rDamageActivitiesCfg.GetScoreStr(damageCfg._damageCondition);
            str = string.Format(str, damageStr);
            damageTxt.text = str;
            lvTxt.text = damageCfg._languageID.local();
        }
    }
}
