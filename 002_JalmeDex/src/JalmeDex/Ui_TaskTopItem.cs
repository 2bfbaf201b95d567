/*
 * Draws one entry of the task list and handles claiming its reward. Init reads saved progress for
 * the task id, then draws the title and the progress. ShowProgressText picks one of three UI
 * states: "finished", "canAward" or "nonAward". It also sets _isFinish, which decides what a click
 * does. A claimable click grants the rewards, marks the task completed, saves, refreshes the
 * parent list and re-runs Init. Any other click opens the reward preview. GetAward turns each
 * reward config into CompositeItemData entries, grants them and lists them in the award panel.
 */
using System.Collections.Generic;
using CommonCode;
using Season;
using Season1;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using static CommonCode.Ex;
using static JalmeDex.Game_CompositeItem;

namespace JalmeDex
{
    /// <summary>
    /// 任务功能的Item(常用成就彡)
    /// </summary>
    public class Ui_TaskTopItem : MonoBehaviour
    {
        /// <summary>
        /// Owning task list, refreshed after a reward is claimed.
        /// </summary>
        [SerializeField] Ui_Task _root;
        /// <summary>
        /// Every Text in this array gets the same title.
        /// </summary>
        [SerializeField] Text[] _textDesc;
        [SerializeField] Text _textProgress;
        [SerializeField] Image _progress;
        [SerializeField] Transform _flyBeginPos;
        [SerializeField] CustomUiState _uiState;
        [SerializeField] UI_Task_PreviewTopAward _preview;
        [SerializeField] Ui_AwardListShow _show;
        [SerializeField] SkeletonGraphic _boxAnim;

        /// <summary>
        /// Set by Init and read by every other method, so Init must run before any button click.
        /// </summary>
        Vals_Task.TaskCfg _data;
        public void Init(Vals_Task.TaskCfg data)
        {
            _data = data;
            var progress = Game_SaveLoad.GetAreaTaskProgress((int)data._taskId);
            ShowTitleText((int)data._taskAmount);
            ShowProgressText(progress, (int)data._taskAmount); //显示进度文本
        }
        /// <summary>
        /// 显示标题
        /// </summary>
        /// <param name="value"></param>
        void ShowTitleText(int value)
        {
            foreach (var item in _textDesc)
            {
                // The localization key is built from the task type, for example
                // "ui_task_roleScoreHit". That text is then formatted with the target amount as
                // {0}.
                CommonCode.Ex.textSet(item, string.Format(CommonCode.Ex.local("ui_task_" + _data._taskType), value), LangPack.rFontL);
                item.MyBestFit();
            }
        }
        /// <summary>
        /// 显示进度文本
        /// </summary>
        /// <param name="value_progress"></param>
        /// <param name="value_needtrigger"></param>
        void ShowProgressText(int value_progress, int value_needtrigger)
        {
            // Clamps progress to the target, so 150 of 100 displays as 100/100 with a full bar.
            value_progress = CommonCode.Ex.min(value_progress, value_needtrigger);
            string str_progress;
            string str_needtrigger;

            // Score-hit tasks show both numbers as percentages, for example "40%/100%".
            if (_data._taskType == Vals_Task.eTaskType.roleScoreHit)
            {
                str_progress = value_progress + "%";
                str_needtrigger = value_needtrigger + "%";
            }
            else
            {
                str_progress = value_progress.ToString();
                str_needtrigger = value_needtrigger.ToString();
            }

            //这个成就是否完成
            if (Game_SaveLoad.GetTaskCompleted((int)_data._taskId))
            {
                // A completed task skips the text and bar update. Because _isFinish becomes false,
                // a later click opens the preview instead of claiming.
                _isFinish = false;
                _uiState.Change("finished");
                return;
            }

            //如果到达目标
            if (value_progress >= value_needtrigger)
            {
                _isFinish = true;
                CommonCode.Ex.textSet(_textProgress, $"{str_progress}/{str_needtrigger}", LangPack.rFontL);
                // The fill is the progress ratio; for example, 30 of 100 fills 0.3 of the bar.
                _progress.fillAmount = (float)value_progress / value_needtrigger;
                _uiState.Change("canAward");
            }
            else
            {
                _isFinish = false;
                CommonCode.Ex.textSet(_textProgress, $"{str_progress}/{str_needtrigger}", LangPack.rFontL);
                _progress.fillAmount = (float)value_progress / value_needtrigger;
                _uiState.Change("nonAward");
            }
        }

        #region 点击按钮
        /// <summary>
        /// Defaults to true until ShowProgressText runs. ui_btnClickGet reads it to choose between
        /// claiming and previewing.
        /// </summary>
        bool _isFinish = true;
        public void ui_btnClickGet()
        {
            // Clicks are ignored while the "ui_task" lock is held.
            if (CommonCode.Ex.isLocked("ui_task"))
                return;

            if (_isFinish)
            {
                // Prevents a second claim of an already completed task.
                if (Game_SaveLoad.GetTaskCompleted((int)_data._taskId))
                    return;
                if (!GetAward())
                    return;
                // Marking completed and saving before the refresh and Init means the re-init sees
                // the task as completed and switches to "finished".
                Game_SaveLoad.SetTaskCompleted((int)_data._taskId,true);
                Game_SaveLoad.save();
                _root.RefreshItem(true);
                Init(_data);
            }
            else
            {
                previewAward();
            }
        }

        void previewAward()
        {
            // The close callback only hides the preview, which the preview also does itself after
            // calling it.
            _preview.show(_data._taskRewardList, () => _preview.gameObject.SetActive(false));
        }

        /// <summary>
        /// 领取奖励
        /// </summary>
        bool GetAward()
        {
            _boxAnim?.PlayAnimation("dianji");
            // Collects every granted entry so the award panel can show them together.
            var compositeList = new List<CompositeItemData>();
            foreach (var awardCfg in _data._taskRewardList)
            {
                switch (awardCfg._rewardType)
                {
                    case Vals_Task.eRewardType.gold:
                        // Gold, coin and gem are each granted as one entry whose num is the reward
                        // amount. AddItem comes from the statically imported Game_CompositeItem.
                        var itemData1 = new CompositeItemData() { rwType = eCompositeItem.gold, itemID = Inst.rGoldInfo._name, num = (int)awardCfg._rewardAmount };
                        AddItem(itemData1);
                        compositeList.Add(itemData1);
                        break;
                    case Vals_Task.eRewardType.coin:
                        var itemData2 = new CompositeItemData() { rwType = eCompositeItem.coin, itemID = Inst.rGoldInfo._name, num = (int)awardCfg._rewardAmount };
                        AddItem(itemData2);
                        compositeList.Add(itemData2);
                        break;
                    case Vals_Task.eRewardType.gem:
                        var itemData3 = new CompositeItemData() { rwType = eCompositeItem.gem, itemID = Inst.rGemInfo._name, num = (int)awardCfg._rewardAmount };
                        AddItem(itemData3);
                        compositeList.Add(itemData3);
                        break;
                    case Vals_Task.eRewardType.item:
                        // Items are granted one entry per unit, so an amount of 3 adds three
                        // entries, each at the configured level.
                        for (int i = 0; i < (int)awardCfg._rewardAmount; i++)
                        {
                            var itemData4 = new CompositeItemData() { rwType = eCompositeItem.item, itemID = awardCfg._item, lv = (int)awardCfg._itemLv };
                            AddItem(itemData4);
                            compositeList.Add(itemData4);
                        }
                        break;
                    case Vals_Task.eRewardType.equip:
                        for (int i = 0; i < (int)awardCfg._rewardAmount; i++)
                        {
                            // Each unit rolls a random loot item using the configured item key. A
                            // roll that yields null or has no loaded object is skipped, so fewer
                            // entries than the amount can result.
                            var lootItem = Vals.Inst.RandLootItem(awardCfg._item);
                            if (lootItem != null && lootItem.loaded != null)
                            {
                                var itemData5 = new CompositeItemData() { rwType = eCompositeItem.item, itemID = lootItem.loaded.name, lv = (int)awardCfg._itemLv, quality = (int)awardCfg._eqQuality };
                                AddItem(itemData5);
                                compositeList.Add(itemData5);
                            }
                        }
                        break;
                    case Vals_Task.eRewardType.potion:
                        //给药水奖励
                        Season.SeasonDataOp.addItem(awardCfg._item, (int)awardCfg._rewardAmount, true, false, true);
                        compositeList.Add(new CompositeItemData()
                        {
                            rwType = eCompositeItem.potion,
                            itemID = awardCfg._item,
                            num = (int)awardCfg._rewardAmount,
                        });
                        break;
                    case Vals_Task.eRewardType.offline:
                        // Offline rewards only raise a saved counter; the entry is added just so
                        // the panel can show it.
                        Game_SaveLoad.rwDoubleOffline += (int)awardCfg._rewardAmount;
                        compositeList.Add(new CompositeItemData()
                        {
                            rwType = eCompositeItem.offline,
                            itemID = awardCfg._item,
                            num = (int)awardCfg._rewardAmount,
                        });
                        break;
                    // Reward types not handled above are neither granted nor listed in the award
                    // panel.
                    default:
                        break;
                }
            }
            _show.Show(compositeList, () => { });
            // Returns true on every path.
            return true;
        }
        #endregion
    }
}
