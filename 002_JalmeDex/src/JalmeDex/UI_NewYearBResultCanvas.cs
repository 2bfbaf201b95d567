/*
 * Shows the end-of-battle result for a boss and grants its rewards. Show rebuilds the reward list
 * from every damage tier the score reached and sets the tier labels, the score and the progress
 * toward the next tier. It also saves a new best score at once. The OK button then records one
 * reward claim, adds the items to the save and destroys the canvas, running the onHide callback
 * last.
 */
using Season2;
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace JalmeDex
{
    [Path("ui/UI_NewYearBResultCanvas")]
    public class UI_NewYearBResultCanvas : AComCanvas<UI_NewYearBResultCanvas>
    {
        public GameObject hasRewardRoot;
        public GameObject noRewardRoot;

        public UI_NYearRewardItem itemPre;

        public Text[] damageLvTxts;
        public Text[] damageValueTxts;
        public Text[] nextDisTxts;

        public Image[] bars;

        /// <summary>
        /// Callback supplied by Show's caller, run after Destroy is requested.
        /// </summary>
        System.Action _onHide;

        List<UI_NYearRewardItem> _nowItems = new List<UI_NYearRewardItem>();
        /// <summary>
        /// Awards collected from all reached tiers; emptied once they are granted.
        /// </summary>
        List<DamageActivitiesAwardCfg> _rewards = new List<DamageActivitiesAwardCfg>();

        long _damageValue;
        int _bossIndex;
        private void Start()
        {
            itemPre.gameObject.SetActive(false);
        }
        public void Show(int bossIndex, long damageValue, System.Action onHide)
        {
            gameObject.SetActive(true);
            _bossIndex = bossIndex;
            _damageValue = damageValue;
            _onHide = onHide;
            foreach (var item in _nowItems)
            {
                if (item != null)
                {
                    GameObject.Destroy(item.gameObject);
                }
            }
            _nowItems.Clear();
            _rewards.Clear();
            int lvIndex = -1;
            // Awards accumulate over every tier met, not only the highest. With tiers at 1000 and
            // 5000, a score of 6000 collects both tiers' awards.
            for (int i = 0; i < Vals_GameActivity.Inst.newYearCfg._damageCfg.Length; i++)
            {
                var cfg = Vals_GameActivity.Inst.newYearCfg._damageCfg[i];
                if (damageValue >= cfg._damageCondition)
                {
                    lvIndex = i;
                    _rewards.AddRange(cfg._awardCfg);
                }
            }
            foreach (var item in _rewards)
            {
                var itemObj = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                itemObj.gameObject.SetActive(true);
                itemObj.Show(item._item, item._count);
                _nowItems.Add(itemObj);
            }

            // A score below the first tier shows the no-reward root and blank tier labels.
            if (lvIndex < 0)
            {
                hasRewardRoot.SetActive(false);
                noRewardRoot.SetActive(true);
                foreach (var item in damageLvTxts)
                {
                    item.textSet("");
                }
            }
            else
            {
                hasRewardRoot.SetActive(true);
                noRewardRoot.SetActive(false);
                var lvCfg = Vals_GameActivity.Inst.newYearCfg._damageCfg[lvIndex];
                foreach (var item in damageLvTxts)
                {
                    item.textSetLocal(lvCfg._languageID);
                }
            }
            Ex.fmod_eventPlay("", "UI/event_snowman_end");
            foreach (var item in damageValueTxts)
            {
                item.textSet(Vals_GameActivity.Inst.rDamageActivitiesCfg.GetScoreStr(damageValue));
            }

            // Progress is measured against the next tier's full threshold: a score of 2000 with
            // the next tier at 5000 fills 0.4 and shows 3000 remaining. Past the last tier the
            // texts are cleared and the bars keep their previous fill.
            var nextLv = lvIndex + 1;
            if (nextLv < Vals_GameActivity.Inst.newYearCfg._damageCfg.Length)
            {
                var nextCfg = Vals_GameActivity.Inst.newYearCfg._damageCfg[nextLv];
                var dis = nextCfg._damageCondition - _damageValue;
                foreach (var item in bars)
                {
                    item.fillAmount = (float)_damageValue / nextCfg._damageCondition;
                }
                foreach (var item in nextDisTxts)
                {
                    item.textSet(string.Format(CommonCode.Ex.local("ui_christmasSettlement_nextDamage"), CommonCode.Ex.local(nextCfg._languageID), Vals_GameActivity.Inst.rDamageActivitiesCfg.GetScoreStr(dis)), LangPack.rFontS);
                }
            }
            else
            {
                foreach (var item in nextDisTxts)
                {
                    item.textSet("", LangPack.rFontS);
                }
            }

            // The best score is written and saved here, so it is kept even if the OK button is
            // never pressed.
            var data = Vals_GameActivity.Inst.newYearCfg.GetData();
            if (data.GetBossBestScore(_bossIndex) < _damageValue)
            {
                data.SetBossBestScore(_bossIndex, _damageValue);
                Vals_GameActivity.Inst.newYearCfg.SetData(data);
                Game_SaveLoad.save();
            }
        }
        public void UI_OnOkBttClick()
        {
            // A claim is counted only when there are awards. A run below every tier therefore does
            // not use up one of the boss's limited battles, which the boss panel counts from
            // claims.
            if (_rewards.Count > 0)
            {
                var data = Vals_GameActivity.Inst.newYearCfg.GetData();
                var count = data.GetBossRewardCount(_bossIndex);
                data.SetBossRewardCount(_bossIndex, count + 1);
                Vals_GameActivity.Inst.newYearCfg.SetData(data);

                foreach (var item in _rewards)
                {
                    Game_SaveLoad.addItem(item._item, item._count);
                }
                // Clearing the list means a second click before destruction grants nothing more.
                _rewards.Clear();
                Game_ExFunc.sendGa("gameActivity", "NewYearActivities", "award");
                Game_SaveLoad.save();
            }
            Hide();
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, so the callback still runs after
        /// it.
        /// </summary>
        public void Hide()
        {
            GameObject.Destroy(this.gameObject);
            _onHide?.Invoke();
        }
    }
}
