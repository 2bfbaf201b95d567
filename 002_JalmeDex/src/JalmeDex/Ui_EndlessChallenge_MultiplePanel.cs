/*
 * Lets the player choose how many extra endless-challenge runs to buy at once, prices them, and
 * starts them. Show resets the count and sets up the rewarded-ad top-up. BtnAddNum clamps the
 * count. Both call RefreshBtnCost, which draws the gold and gem prices from GetChallengeCost.
 * BtnGo asks the parent panel to charge that cost. Its callback stores the count, deducts the
 * owned runs and hooks OnLevelOver, which opens the multiple-reward screen at the end of an
 * endless level when rewards are pending.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using CodeStage.AntiCheat.ObscuredTypes;
using JalmeDex.Ads;
using Shimmer;
namespace JalmeDex
{

    /// <summary>
    ///  多重挑战 面板
    /// </summary>
    public class Ui_EndlessChallenge_MultiplePanel : MonoBehaviour
    {
        [SerializeField] private Ui_EndlessChallenge _root;
        [SerializeField] private Text _textCount;
        [SerializeField] private GameObject _btnGo;

        [SerializeField] private Text _textChallengeCount;
        [SerializeField] private GameObject _cost;
        [SerializeField] private GameObject _costBg;
        /// <summary>
        /// Background widths for the cost strip: entry 0 is used when only one currency is shown
        /// and entry 1 when gold and gem both are, so the array needs at least two entries.
        /// </summary>
        [SerializeField] private float[] _costBgWidth;
        [SerializeField] private Text _textChallengeGold;
        [SerializeField] private Text _textChallengeGem;
        [SerializeField] private Text _textDiscount;
        [SerializeField] Ui_RewardedAdHandle _btnAddAdsHandle;
        [SerializeField] Text _textAdsAddMsg;

        /// <summary>
        /// Bounds for the chosen count, which BtnAddNum clamps to; the number of owned runs can
        /// lower the top further.
        /// </summary>
        const int _minNum = 1;
        const int _maxNum = 10;
        /// <summary>
        /// Chosen number of extra runs, held as an ObscuredInt so the anti-cheat library keeps it
        /// encoded in memory.
        /// </summary>
        private ObscuredInt _curNum;
      


        /// <summary>
        /// 初始化
        /// </summary>
        public void Show()
        {

            // The rewarded-ad top-up button is hidden when the version type is None.
            if(Vals_Version.Inst._versionType._curVersion == versionType.None)
            {
                Helper.SetActive(_btnAddAdsHandle, false);
            }

            // Every opening starts again at the minimum count of one, or at the runs owned if fewer.
            _curNum = Game_SaveLoad.rwEndlessMultipCount.min(_minNum);
            gameObject.SetActive(true);
            _btnGo.gameObject.SetActive(true);

            Ex.textSet(_textCount, _curNum.ToString());
            Ex.textSet(_textChallengeCount, string.Format(Ex.local("ui_endlessChallenge_multipleChallengeCount"),Game_SaveLoad.rwEndlessMultipCount));
            _textChallengeCount.MyBestFit();

            SG_RewardedAdInfo cfg = SingletonConfig<SG_AdsConfig>.instance.GetRewardedAdConfig(eAdsRewardedIdType.endlessMultiple);
            // Assigned with = rather than +=, so reopening the panel replaces the handler instead
            // of stacking it. Each finished ad adds the configured amount to the owned runs,
            // saves, and refreshes the label.
            _btnAddAdsHandle._onFinish = delegate
            {
                Game_SaveLoad.rwEndlessMultipCount += (int)cfg._value;
                Game_SaveLoad.save(false);
                Ex.textSet(_textChallengeCount, string.Format(Ex.local("ui_endlessChallenge_multipleChallengeCount"), Game_SaveLoad.rwEndlessMultipCount));
                _textChallengeCount.MyBestFit();
            };
            if (cfg != null )
            {
                Ex.textSet(_textAdsAddMsg, string.Format(Ex.local("ui_ads_multiplePanel_addMsg"), (int)cfg._value));
            }

            RefreshBtnCost();
        }

        public void RefreshBtnCost()
        {
            ObscuredInt gold;
            int gem;
            GetChallengeCost(out gold, out gem);
            // With nothing to pay, the whole cost strip is hidden.
            if (gold == 0 && gem == 0)
            {
                _cost.gameObject.SetActive(false);
            }
            else
            {
                _textChallengeGold.gameObject.SetActive(gold > 0);
                _textChallengeGem.gameObject.SetActive(gem > 0);
                Ex.textSet(_textChallengeGold, Ex.toKMBStr(gold));
                Ex.textSet(_textChallengeGem, gem.toKMBStr());
                // When exactly one currency is due, the narrow background is used; when both are
                // due, the wide one is.
                if(gold == 0 || gem == 0)
                {
                    RectTransform rt = _costBg.transform as RectTransform;
                    rt.sizeDelta = new Vector2(_costBgWidth[0], rt.sizeDelta.y);
                }
                else
                {
                    RectTransform rt = _costBg.transform as RectTransform;
                    rt.sizeDelta = new Vector2(_costBgWidth[1], rt.sizeDelta.y);
                }

                // The discount label shows only while the welfare activity is running and has a
                // gold-reduction entry, which is the same test GetChallengeCost uses to apply the
                // discount.
                WelfareActivity_Data data = Ex.find(Vals_GameActivity.Inst.rWelfareActivityCfg._data, val => (val.rType == eWelfareActivityType.endlessLevelEventGoldDerate));
                if (Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity && data != null)
                {
                    Ex.textSet(_textDiscount, $"-{data._count}%");
                }
                else
                {
                    Ex.textSet(_textDiscount, "");
                }

                _cost.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// 获取挑战需要消耗
        /// </summary>
        public void GetChallengeCost(out ObscuredInt gold, out int gem)
        {
            // Prices every run the chosen count implies in two passes: first the per-mode costs,
            // then a tiered gold fee for each run that is not free.
            gold = 0;
            gem = 0;

            List < EndlessEventMod > modes = Game_SaveLoad.rwEndlessEventModes;
            int rewardCount = Game_SaveLoad.rwDayEndlessCount;//每日奖励次数
            int fireRewardCount = Game_SaveLoad.rwFireDayEndlessCount;//每日火焰奖励次数
            WelfareActivity_Data data = Ex.find(Vals_GameActivity.Inst.rWelfareActivityCfg._data, val=> ( val.rType == eWelfareActivityType.endlessLevelEventGoldDerate ) );
            bool isDiscount = Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity && data != null;
            // Each active mode is charged for _curNum + 1 runs, the base run plus the extras; for
            // example, _curNum 2 with two modes gives six charges. Daily fire counts are spent
            // first at no cost. Daily reward counts then cost the mode's gold, and once both run
            // out each run costs the mode's gem. The counters are local copies, so the saved
            // counts stay unchanged.
            foreach (EndlessEventMod item in modes)
            {
                Vals_EndlessEventMode mode = Vals_Season.Inst.endlessModSet.GetMode(item);
                for (int i = 0; i < _curNum + 1; i++)
                {
                    if (fireRewardCount > 0)
                    {
                        fireRewardCount--;//减少每日火焰奖励次数
                    }
                    else
                    {
                        if (rewardCount <= 0)
                        {
                            gem += mode.gem;//无钻石奖励 消耗钻石
                        }
                        else
                        {
                            rewardCount--;

                            ObscuredInt temp_gold = mode.gold;
                            if(isDiscount)
                            {
                                // The discount truncates toward zero: 1000 gold with _count 20
                                // becomes (int)(1000 * 80 / 100) = 800.
                                temp_gold = (int)(temp_gold * (100f - data._count) / 100.0f);
                            }
                            gold += temp_gold;//消耗 对应难度的金币
                        }
                    }
                }
            }


            // Covers the same _curNum + 1 runs, checking each against the free endless-times rule
            // by its offset i.
            for (int i = 0; i < _curNum + 1; i++)
            {
                if (!Game_SaveLoad.rIsFreeEndlessTimes(i))
                {
                    int index = Game_SaveLoad.rwEndlessTimes;
                    // Owning the season-level privilege package at level 1 or higher lowers the
                    // index by the package value, so paid runs fall into cheaper tiers.
                    if(Game_SaveLoad.rwPrivilegePackageSeasonLevelLv >= 1)
					{
                        int n = (int)PrivilegePackageIapConfig.instance.GetSeasonLevelPackageData(1)._value;
                        index -= n;
					}
                    // Takes the first tier whose _count exceeds index + i, falling back to the
                    // last tier. For example, tier counts 5 and 10 with index 3 give tier 0 for i
                    // 0 and 1, and tier 1 for i 2.
                    for (int j = 0; j < Vals.Inst._exVals._endlessCost.Length; j++)
                    {
                        if (Vals.Inst._exVals._endlessCost[j]._count > index + i || j == Vals.Inst._exVals._endlessCost.Length - 1)
                        {
                            ObscuredInt temp_gold = Vals.Inst._exVals._endlessCost[j]._goldCost;
                            if (isDiscount)
                            {
                                temp_gold = (int)(temp_gold * (100f - data._count) / 100.0f);
                            }
                            gold += temp_gold;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 按下 go 按钮
        /// </summary>
        public void BtnGo()
        {
            ObscuredInt gold;
            int gem;
            // The cost is recomputed at press time rather than reusing the displayed value.
            GetChallengeCost(out gold, out gem);
            _root.PurchaseGo(gold, gem, delegate
            {
                // The work below runs in the callback passed to PurchaseGo; the stored count is
                // never below zero.
                Game_SaveLoad.rwEndlessMultipleNum = Ex.max(_curNum, 0);
                if (Game_SaveLoad.rwEndlessMultipleNum > 0)
                {
                    // Task progress is reported only when at least one extra run was bought.
                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.seasonChallenges, 0, -1, Game_SaveLoad.rwEndlessMultipleNum);
                }
                Game_SaveLoad.ClearEndlessMultipleAward();
                // Removing the handler before adding it keeps OnLevelOver registered once, however
                // many times a challenge is started.
                Game_Level.onLevelOverEvent -= OnLevelOver;
                Game_Level.onLevelOverEvent += OnLevelOver;

                int oldCount = Game_SaveLoad.rwEndlessMultipCount;


                // The chosen extras are deducted from the owned runs, and the old, change and new
                // counts are logged.
                Game_SaveLoad.rwEndlessMultipCount -= _curNum;

                Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "多重挑战", string.Format("多重次数：老:{0};变量:{1}; 新:{2}", oldCount, _curNum, Game_SaveLoad.rwEndlessMultipCount));
            });
        }

        /// <summary>
        /// Decides what happens when a level ends. If the level id is numeric, this is an endless
        /// level and multiple awards are pending, it shows the reward canvas when the level check
        /// passes or this is the last level, hands onClose to that canvas and unsubscribes itself.
        /// In every other case it calls onClose at once.
        /// </summary>
        void OnLevelOver(Action onClose)
        {
            int totalLevelCount = Vals.Inst.getTotalLevelCount();
            int curLevelId = 0;
            if (int.TryParse(Game_Level.rwInst.rData._id, out curLevelId))
            {
                if (Check.isInEndlessLevel && Game_SaveLoad.GetEndlessMultipleAward().Count > 0)
                {
                    if (Game_Level.rwInst.checkLevelBlock() || totalLevelCount == curLevelId)
                    {
                        Glb.glbInst(Vals.Inst._ui_refs._uiMultipleRewardCanvas.loaded).GetComponent<Ui_MultipleRewardCanvas>()._onClose = onClose;
                        Game_Level.onLevelOverEvent -= OnLevelOver;
                        return;
                    }
                }
                if (onClose != null)
                    onClose.Invoke();
            }
            else
            {
                if (onClose != null)
                    onClose.Invoke();
            }
        }


        /// <summary>
        /// 按下BtnCount按钮
        /// </summary>
        public void BtnAddNum(int count)
        {

            // Bounds are tested in order: minimum, maximum, then owned runs. Each failing test
            // clamps the count, refreshes cost and text, shows a tip and stops. For example,
            // _curNum 3, count 5 and owned 6: 8 is under the cap of 10 but above 6, so _curNum
            // becomes 6.
            if (_curNum + count < _minNum)
            {
                _curNum = _minNum;
                RefreshBtnCost();
                Ex.textSet(_textCount, _curNum.ToString());
                Ex.showTip(string.Format(Ex.local("tip_endlessChallenge_multiplePanel_minNum"),_minNum), Color.yellow);
                return;
            }

            if( _curNum + count > _maxNum)
            {
                _curNum = _maxNum;
                RefreshBtnCost();
                Ex.textSet(_textCount, _curNum.ToString());
                Ex.showTip(string.Format(Ex.local("tip_endlessChallenge_multiplePanel_maxNum"),_maxNum), Color.yellow);
                return;
            }
            if (_curNum + count > Game_SaveLoad.rwEndlessMultipCount)
            {
                _curNum = Game_SaveLoad.rwEndlessMultipCount.min(_maxNum);
                RefreshBtnCost();
                Ex.textSet(_textCount, _curNum.ToString());
                Ex.showTip(string.Format(Ex.local("tip_endlessChallenge_multiplePanel_maxNum2"), _maxNum), Color.yellow);
                return;
            }

            _curNum += count;
            RefreshBtnCost();
            Ex.textSet(_textCount, _curNum.ToString());
        }


        /// <summary>
        /// 按下关闭按钮
        /// </summary>
        public void BtnClose()
        {
            // Only hides the panel; _curNum is reset on the next Show.
            gameObject.SetActive(false);
        }
    }
}
