/*
 * Drives the activity's main screen. Each time it is enabled it hides the rule and boss panels,
 * runs the config's activity-code check, and refreshes the activity time text and every boss item.
 * Each item gets its list position as its boss index and routes clicks back here. An unlocked boss
 * opens the boss panel; any other status shows a tip.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_GameActivityNewYear : MonoBehaviour
    {
        public UI_NYearRulePanel rulePanel;
        public UI_NYearBossPanel bossPanel;

        public Text timeTxt;

        public List<UI_NYearBossItem> bossItems = new List<UI_NYearBossItem>();
        void Start()
        {
        }
        private void OnEnable()
        {
            rulePanel.Hide();
            bossPanel.Hide();
            Vals_GameActivity.Inst.newYearCfg.CheckActivityCode();
            Refresh();
        }
        void Refresh()
        {
            timeTxt.textSet(Vals_GameActivity.Inst.newYearCfg.GetStrActivityTime());
            for (int i = 0; i < bossItems.Count; i++)
            {
                var bossItem = bossItems[i];
                bossItem.Show(i);
                // The handler is assigned rather than added, so repeated refreshes leave a single
                // subscriber.
                bossItem.onClickEvent = OnBossItemClick;
            }
        }
        void OnBossItemClick(UI_NYearBossItem bossItem)
        {
            if (bossItem.status == UI_NYearBossItemStatus.UnLock)
            {
                bossPanel.Show(bossItem.bossIndex);
                return;
            }
            if(bossItem.status == UI_NYearBossItemStatus.Locked)
            {
                Ex.showTip(CommonCode.Ex.local("ui_newYear_tip_bossLocked"));
            }
            else
            {
                Ex.showTip(CommonCode.Ex.local("ui_newYear_tip_bossFinished"));
            }
        }
        public void UI_RuleBttClick()
        {
            rulePanel.Show();
        }
    }
}
