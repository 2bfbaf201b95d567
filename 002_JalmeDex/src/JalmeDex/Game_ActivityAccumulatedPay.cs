/*
 * Cumulative-recharge reward for a festival. While the activity runs, each purchase cost is added
 * to a saved running total, and every reward stage whose threshold the total has reached is
 * granted once, in index order. The total and the index of the last granted stage are saved under
 * this class's key through Game_SaveLoad, so progress survives restarts, and the base class wipes
 * it when _code rises.
 */
using System;
using UnityEngine;
using CommonCode;
/*
 * 节日活动累冲奖励
 */
namespace JalmeDex
{
    [Serializable]
    public class Game_ActivityAccumulatedPay : Game_Activity
    {
        #region 外部变量
        public AccumulatedPayDataCfg[]  _data;

        #endregion


        #region 变量
        [UnityEngine.HideInInspector] public string _keyTaskProgress = "taskProgress";
        [UnityEngine.HideInInspector] public string _keyValue = "value";
        [UnityEngine.HideInInspector] public string _keyAwardProgress = "awardProgress";

        #endregion

        public Game_ActivityAccumulatedPay() {
            _saveKey = "_key_AccumulatedPay";
        }

        /*
        * 累充
        * cost  ：花费
        */
        public void AddAccumulateIap(float cost) {
            if (rIsStartingActivity == false) {
                return;
            }

            rwAccumulatedPayValue += cost;
            // Progress starts at -1, so a fresh save scans from stage 0. Example: thresholds 6, 30
            // and 68 with a total rising from 0 to 40 grant stages 0 and 1 and leave progress at
            // 1.
            int index = rwAccumulatedPayAwardProgress + 1;       //从下个阶段领取，检查是否符合领取
            bool isAward = false;
            for (int i = index; i < _data.Length; ++i) {
                if (_data[i]._cost <= rwAccumulatedPayValue) {
                    if (rwAccumulatedPayAwardProgress < i) {
                        Game_CompositeItem.AddItem(_data[i]._itemData);
                        isAward = true;
                        // Progress is written after each grant, so a later call resumes after the
                        // last stage given.
                        rwAccumulatedPayAwardProgress = i;
                        Game_ExFunc.sendGa("gameActivity", "accumulatedPay", i.ToString());
                    } 
                }
            }

            // Shows one tip per call, however many stages were granted.
            if (isAward) {
                Ex.showTip(CommonCode.Ex.local("hint_newYearIap_accumulateIap"), Color.green);
            }
        }

        public float rwAccumulatedPayValue {
            get => Game_SaveLoad.GetActivitiesData(_saveKey, _keyValue, 0f);
            set => Game_SaveLoad.SetActivitiesData(_saveKey, _keyValue, value);
        }

        public int rwAccumulatedPayAwardProgress {
            // A value of -1 means no stage has been granted yet.
            get => Game_SaveLoad.GetActivitiesData(_saveKey, _keyAwardProgress, -1);
            set => Game_SaveLoad.SetActivitiesData(_saveKey, _keyAwardProgress, value);
        }
    }

    [Serializable]
    public class AccumulatedPayDataCfg
    {
        public float _cost;
        public CompositeItemData _itemData;

    }
}
