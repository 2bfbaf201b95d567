/*
 * Lists one reward row per damage tier for a boss. The template row is hidden at start and cloned
 * under its own parent. Every Show destroys the previous clones before building fresh ones, so
 * reopening the panel never stacks rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_NYearBossRewardPanel : MonoBehaviour
    {
        public UI_NYearRewardLvItem rewardLvPre;

        List<UI_NYearRewardLvItem> _rewardLvs = new List<UI_NYearRewardLvItem>();
        private void Start()
        {
            rewardLvPre.gameObject.SetActive(false);
        }
        public void Show(int bossIndex)
        {
            gameObject.SetActive(true);
            foreach (var item in _rewardLvs)
            {
                if (item != null)
                {
                    GameObject.Destroy(item.gameObject);
                }
            }
            _rewardLvs.Clear();
            for (int i = 0; i < Vals_GameActivity.Inst.newYearCfg._damageCfg.Length; i++)
            {
                var item = GameObject.Instantiate(rewardLvPre, rewardLvPre.transform.parent);
                // Each clone receives its tier index, so rows appear in config order.
                item.Show(i);
                _rewardLvs.Add(item);
            }
        }
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
