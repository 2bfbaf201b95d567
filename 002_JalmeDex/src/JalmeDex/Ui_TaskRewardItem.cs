/*
 * Shows one entry of the task reward exchange list, where rewards are bought with the task
 * currency in Game_SaveLoad.rwTaskReward. Init stores the config, and InitUi sets the description
 * and picks a state. The state is time while a same-kind timed effect is still running, lock below
 * the unlock level, and otherwise deficiency or exchange depending on the currency held. ui_btnGet
 * rechecks level and currency, adds the reward to the matching save field, logs it, re-renders,
 * deducts the cost, saves, and asks the open task panel to refresh.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_TaskRewardItem : MonoBehaviour
    {
        [SerializeField]
        private Text _textMsg;
        [SerializeField]
        private Text _textCost;
        [SerializeField]
        private Text _textTime;
        [SerializeField]
        private Text _textUnlockLevel;
        [SerializeField]
        private CustomUiState _uiState;
        /// <summary>
        /// Set by Init; SetDesc, InitUi and ui_btnGet all read it, so Init must run first.
        /// </summary>
        private Vals_Task.QuestRewardsCfg _data;

        public void SetDesc()
        {
            if (_data._rewardType == Vals_Task.eRewardType.highDropRate || _data._rewardType == Vals_Task.eRewardType.guideMan)
            {
                // Time-based amounts are shown as whole minutes, e.g. 600 becomes 10.
                _textMsg.textSet(string.Format(("ui_task_" + _data._rewardType).local(), (int)_data._rewardAmount / 60));
            }
            else if (_data._rewardType == Vals_Task.eRewardType.offline)
            {
                _textMsg.textSet(string.Format(("ui_task_" + _data._rewardType).local(), (int)_data._rewardAmount / 60));
            }
            else
            {
                _textMsg.textSet(string.Format(("ui_task_" + _data._rewardType).local(), _data._rewardAmount));
            }
            _textMsg.MyBestFit();
        }

        public void InitUi()
        {
            SetDesc();

            // b is true when the entry can be exchanged now, meaning no matching timed effect or
            // revive remains.
            var b = false;
            if (_data._rewardType == Vals_Task.eRewardType.highDropRate)
            {
                b = Game_SaveLoad.rwHighDropRate <= 0;
                if (!b)
                {
                    // rwHighDropRate goes straight to GetTimeStr, which reads its argument as
                    // seconds.
                    _textTime.textSet(GetTimeStr(Game_SaveLoad.rwHighDropRate));
                    _textTime.gameObject.SetActive(true);
                    _textTime.MyBestFit();
                }
            }
            else if (_data._rewardType == Vals_Task.eRewardType.offline)
            {
                b = Game_SaveLoad.rwDoubleOffline <= 0;
                if (!b)
                {
                    // rwDoubleOffline is scaled by 60 before formatting, matching the grant below,
                    // which adds rewardAmount / 60.
                    _textTime.textSet(GetTimeStr(Game_SaveLoad.rwDoubleOffline * 60));
                    _textTime.gameObject.SetActive(true);
                    _textTime.MyBestFit();
                }
            }
            else if (_data._rewardType == Vals_Task.eRewardType.guideMan)
            {
                b = Game_SaveLoad.rwGuideManTime <= 0;
                if (!b)
                {
                    _textTime.textSet(GetTimeStr(Game_SaveLoad.rwGuideManTime));
                    _textTime.gameObject.SetActive(true);
                    _textTime.MyBestFit();
                }
            }
            else if (_data._rewardType == Vals_Task.eRewardType.freeRevive)
            {
                // Free revives have no countdown; the entry stays in the time state while any
                // remain.
                _textTime.gameObject.SetActive(false);
                b = Game_SaveLoad.rwFreeRevive <= 0;
            }
            else
            {
                // Other reward types never enter the time state.
                b = true;
            }

            if (b)
            {
                // Same level rule as ui_btnGet: the entry is locked while rwReachLevel + 1 is
                // below the unlock level.
                if (Game_SaveLoad.rwReachLevel + 1 < (int)_data._unlockLevel)
                {
                    _uiState.Change("lock");
                    _textUnlockLevel.textSet(string.Format("ui_endless_floorStart".local(), _data._unlockLevel));
                }
                else
                {
                    if ((int)_data._amountNeeded > Game_SaveLoad.rwTaskReward)
                        _uiState.Change("deficiency");
                    else
                        _uiState.Change("exchange");

                    int amountNeeded = (int)_data._amountNeeded;
                    _textCost.textSet(amountNeeded.toKMBStr());
                }
            }
            else
            {
                _uiState.Change("time");
            }

        }

        public void Init(Vals_Task.QuestRewardsCfg cfg)
        {
            _data = cfg;
            InitUi();
        }


        /// <summary>
        /// Picks the largest whole unit and truncates: 59 gives 59 seconds, 3599 gives 59 minutes,
        /// 90000 gives 1 day.
        /// </summary>
        private string GetTimeStr(int time)
        {
            if (time < 60)
            {
                return time.ToString() + "ui_second".local();
            }
            else if (time >= 60 && time < 3600)
            {
                int t = time / 60;
                return t.ToString() + "ui_minute".local();
            }
            else if (time >= 3600 && time < 86400)
            {
                int t = time / 3600;
                return t.ToString() + "ui_hour".local();
            }
            else
            {
                int t = time / 86400;
                return t.ToString() + "ui_day".local();
            }
        }


        public void ui_btnGet()
        {
            // Shares the "ui_task" throttle with task claims in Ui_TaskItem.
            if ("ui_task".isLocked(0.3f))
                return;
            if (Game_SaveLoad.rwReachLevel + 1 >= (int)_data._unlockLevel)
            {
                if (Game_SaveLoad.rwTaskReward >= (int)_data._amountNeeded)
                {
                    if (_data._rewardType == Vals_Task.eRewardType.highDropRate)
                    {
                        // Amounts are added to the save fields, so they stack onto any remaining
                        // time.
                        Game_SaveLoad.rwHighDropRate += (int)_data._rewardAmount;
                        Game_ExFunc.sendGa("game", "TaskReward", _data._rewardType.ToString(),
                            $"{Game_SaveLoad.rwRoleId}_{_data._rewardAmount}_{Ex_DataNetOp.getServerName()}");
                        if (Ui_Battle.hasInst)
                        {
                            // Updates the battle screen's high drop display when a battle UI
                            // exists.
                            Ui_Battle.Inst.checkShowHighDropRate();
                        }
                    }
                    else if (_data._rewardType == Vals_Task.eRewardType.offline)
                    {
                        // Stored in minutes, so an amount of 600 adds 10.
                        Game_SaveLoad.rwDoubleOffline += (int)_data._rewardAmount / 60;
                        Game_ExFunc.sendGa("game", "TaskReward", _data._rewardType.ToString(),
                            $"{Game_SaveLoad.rwRoleId}_{_data._rewardAmount}_{Ex_DataNetOp.getServerName()}");
                    }
                    else if (_data._rewardType == Vals_Task.eRewardType.guideMan)
                    {
                        Game_SaveLoad.rwGuideManTime += (int)_data._rewardAmount;
                        Game_ExFunc.sendGa("game", "TaskReward", _data._rewardType.ToString(),
                            $"{Game_SaveLoad.rwRoleId}_{_data._rewardAmount}_{Ex_DataNetOp.getServerName()}");
                        if (Ui_Battle.hasInst && Game_Level.rwInst && !Game_SaveLoad.rwIsInArena)
                        {
                            // Spawns the guide only when a battle UI and a level exist and the
                            // player is not in the arena.
                            Vals_GuideMan.Inst.CreateGuideMan();
                        }

                    }
                    else if (_data._rewardType == Vals_Task.eRewardType.freeRevive)
                    {
                        Game_SaveLoad.rwFreeRevive += (int)_data._rewardAmount;
                        Game_ExFunc.sendGa("game", "TaskReward", _data._rewardType.ToString(),
                            $"{Game_SaveLoad.rwRoleId}_{_data._rewardAmount}_{Ex_DataNetOp.getServerName()}");
                    }
                    else if (_data._rewardType == Vals_Task.eRewardType.gold)
                    {
                        // The total before adding is kept so dropGoldGemCoin receives both the old
                        // and the new totals.
                        int origin = Game_SaveLoad.rwGold;
                        Game_SaveLoad.rwGold += (int)_data._rewardAmount;
                        Game_ExFunc.sendGa("game", "TaskReward", _data._rewardType.ToString(),
                            $"{Game_SaveLoad.rwRoleId}_{_data._rewardAmount}_{Ex_DataNetOp.getServerName()}");
                        if (Game_Level.rwInst != null && Game_Level.rwInst.rPlayer != null)
                        {
                            Game_Event.dropGoldGemCoin(Game_Level.rwInst.rPlayer, 0, origin, Game_SaveLoad.rwGold, 24);
                        }
                    }
                    else if (_data._rewardType == Vals_Task.eRewardType.coin)
                    {
                        int origin = Game_SaveLoad.rwCoin;
                        Game_SaveLoad.rwCoin += (int)_data._rewardAmount;
                        // Also passes the same amount to Ex_CheatCheck.legalAddCoin.
                        Ex_CheatCheck.Inst.legalAddCoin((int)_data._rewardAmount);
                        Game_ExFunc.sendGa("game", "TaskReward", _data._rewardType.ToString(),
                            $"{Game_SaveLoad.rwRoleId}_{_data._rewardAmount}_{Ex_DataNetOp.getServerName()}");
                        if (Game_Level.rwInst != null && Game_Level.rwInst.rPlayer != null)
                        {
                            Game_Event.dropGoldGemCoin(Game_Level.rwInst.rPlayer, 2, origin, Game_SaveLoad.rwCoin, 24);
                        }
                    }
                    else if (_data._rewardType == Vals_Task.eRewardType.dungeonShard)
                    {
                        // Refuses the whole grant if it would exceed the shard cap. Returning here
                        // skips the deduction, the save and the panel refresh.
                        if (Game_SaveLoad.getTotalShardNums() + (int)_data._rewardAmount > Game_SaveLoad._maxShardNum)
                        {
                            Ex.showTip("ui_tip_dungeonShardFull".local(), Color.yellow);
                            return;
                        }

                        for (int i = 0; i < (int)_data._rewardAmount; i++)
                        {
                            // Adds shards one call at a time, once per unit of the amount.
                            Game_ExFunc.addDungeonShard(1f);
                        }

                        Game_ExFunc.sendGa("game", "TaskReward", _data._rewardType.ToString(),
                            $"{Game_SaveLoad.rwRoleId}_{_data._rewardAmount}_{Ex_DataNetOp.getServerName()}");
                    }

                    // Re-renders the entry from the updated save fields.
                    Init(_data);

                    int amountNeeded = (int)_data._amountNeeded;
                    // Deducted after the grant; the earlier >= check keeps rwTaskReward from going
                    // below zero.
                    Game_SaveLoad.rwTaskReward -= amountNeeded;

                    Game_SaveLoad.save();

                    Ex.showTip("tip_task_forSuccessful".local(), Color.green);
                }
                else
                {
                    Ex.showTip("tip_task_lackTaskReward".local(), Color.red);
                }
            }
            else
            {
                Ex.showTip(string.Format("tip_areaTaskRewardLock".local(), _data._unlockLevel), Color.red);
            }

            // Runs after every outcome except the full-shard return, including after the failure
            // tips.
            if (Ui_Task.hasInst)
            {
                Ui_Task.Inst.RefreshItem(true);
                Ui_Task.Inst.RefreshTaskReward(-1);
            }
        }
    }
}
