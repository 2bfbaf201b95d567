/*
 * Drives one task row in the task panel. Init stores the task config and lets CheckTask raise
 * completion events for two task types whose progress comes from other save data. It then renders
 * the title, progress text and bar, and the reward slots. The row's state comes from saved
 * progress and the completed flag: finished (already claimed), canAward (target reached) or
 * nonAward, with _isFinish recording whether a claim is allowed. ui_btnClickGet grants the reward,
 * marks the task completed, saves, asks the parent panel to play the fly effect and refresh, then
 * re-runs Init so the row shows as finished.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_TaskItem : MonoBehaviour
    {
        [SerializeField]
        private Ui_Task _root;
        [SerializeField]
        private Text[] _textDesc;
        [SerializeField]
        private Text[] _textAward;
        [SerializeField]
        private Text[] _textProgress;
        [SerializeField]
        private Image _progress;
        [SerializeField]
        private Transform _flyBeginPos;
        /// <summary>
        /// Switched between the named states finished, canAward and nonAward.
        /// </summary>
        [SerializeField]
        private CustomUiState _uiState;
        /// <summary>
        /// Template slot kept inactive; clones are made from it under the same parent and pooled in
        /// _awardList.
        /// </summary>
        [SerializeField]
        private Ui_TaskAwardItem _taskAwardItem;

        /// <summary>
        /// True only while the target is reached and the reward is not yet claimed;
        /// ShowProgressText sets it on every render.
        /// </summary>
        private bool _isFinish = true;
        private List<Ui_TaskAwardItem> _awardList = new List<Ui_TaskAwardItem>();
        private Vals_Task.TaskCfg _data;

        public void Init(Vals_Task.TaskCfg data)
        {
            _data = data;
            // Needs _data set first, and runs before the saved progress is read below.
            CheckTask();

            int areaTaskProgress = Game_SaveLoad.GetAreaTaskProgress((int)data._taskId);
            // Target choice: a task with amount 1 and a positive requirement is measured against
            // the requirement, e.g. amount 1 and require 30 shows x/30. Otherwise it is measured
            // against the amount.
            if ((int)data._taskAmount == 1 && (int)data._taskRequire > 0)
            {
                ShowTitleText((int)data._taskRequire);
                ShowProgressText(areaTaskProgress, (int)data._taskRequire);
            }
            else
            {
                ShowTitleText((int)data._taskAmount);
                ShowProgressText(areaTaskProgress, (int)data._taskAmount);
            }

            _taskAwardItem.gameObject.SetActive(false);
            for (int i = 0; i < data._taskRewardList.Length; i++)
            {
                // Grows the pool only when this task has more rewards than earlier calls created.
                if (i >= _awardList.Count)
                {
                    var item = Instantiate(_taskAwardItem, _taskAwardItem.transform.parent);
                    _awardList.Add(item);
                }
                _awardList[i].gameObject.SetActive(true);
                _awardList[i].Init(data._taskRewardList[i]);
            }

            // Hides pooled slots left over from a task that had more rewards.
            for (int i = data._taskRewardList.Length; i < _awardList.Count; i++)
            {
                _awardList[i].gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// value is the target chosen in Init. Most types format it into the localized "ui_task_" +
        /// type string, while the cases below use other fields.
        /// </summary>
        private void ShowTitleText(int value)
        {
            foreach (var t in _textDesc)
            {
                switch (_data._taskType)
                {
                    case Vals_Task.eTaskType.eqiupUpgradeQuality:
                        // _taskRequire doubles as a quality index here: it picks the dark quality
                        // colour and the localized quality name, and the colour tag is closed
                        // inside the second argument.
                        var str = string.Format("<color=#{0}>{1}",
                                        CommonCode.Ex.colorToStr(Vals.Inst._itemQuaColorDark[(int)_data._taskRequire]),
                                        $"{((eItemQuality)(int)_data._taskRequire).ToString().local()}</color>");
                        t.textSet(string.Format(("ui_task_" + _data._taskType).local(), _data._taskAmount, str));
                        break;
                    case Vals_Task.eTaskType.upgradeRune:
                    case Vals_Task.eTaskType.upgradeEquip:
                    case Vals_Task.eTaskType.upgradeWeaponEquip:
                    case Vals_Task.eTaskType.upgradeArmourEquip:
                        t.textSet(string.Format(("ui_task_" + _data._taskType).local(), _data._taskAmount, _data._taskRequire));
                        break;
                    case Vals_Task.eTaskType.arenaRank:
                        // value picks a localized rank name key instead of being shown as a
                        // number.
                        t.textSet(string.Format(("ui_task_" + _data._taskType).local(), ("ui_arenaRank" + value).local()));
                        break;
                    case Vals_Task.eTaskType.elementResistance:
                        t.textSet(string.Format(("ui_task_" + _data._taskType).local(), _data._taskRequire));
                        break;
                    default:
                        t.textSet(string.Format(("ui_task_" + _data._taskType).local(), value));
                        break;
                }
                t.MyBestFit();
            }
        }

        private void ShowProgressText(int value1, int value2)
        {
            // Clamps shown progress to the target, so progress 45 against a target of 30 shows
            // 30/30.
            value1 = value1.min(value2);
            string pro1;
            string pro2;
            // roleScoreHit values are shown as percentages.
            if (_data._taskType == Vals_Task.eTaskType.roleScoreHit)
            {
                pro1 = value1 + "%";
                pro2 = value2 + "%";
            }
            else
            {
                pro1 = value1.ToString();
                pro2 = value2.ToString();
            }

            // Claimed tasks show target/target whatever the saved progress is, and cannot be
            // claimed again.
            if (Game_SaveLoad.GetTaskCompleted((int)_data._taskId))
            {
                _isFinish = false;
                foreach (var t in _textProgress)
                {
                    t.textSet(string.Format("{0}/{1}", pro2, pro2));
                }
                _progress.fillAmount = 1f;
                _uiState.Change("finished");
            }
            else if (value1 >= value2)
            {
                _isFinish = true;
                foreach (var t in _textProgress)
                {
                    t.textSet(string.Format("{0}/{1}", pro1, pro2));
                }
                // After the clamp, value1 equals value2 here, so the bar is full.
                _progress.fillAmount = value1 / (float)value2;
                _uiState.Change("canAward");
            }
            else
            {
                _isFinish = false;
                foreach (var t in _textProgress)
                {
                    t.textSet(string.Format("{0}/{1}", pro1, pro2));
                }
                // Float division gives the fill fraction, e.g. 12 of 30 fills 0.4.
                _progress.fillAmount = value1 / (float)value2;
                _uiState.Change("nonAward");
            }
        }

        public void ui_btnClickGet()
        {
            // Returns early while the shared "ui_task" lock is active; ui_btnGet in
            // Ui_TaskRewardItem uses the same key.
            if ("ui_task".isLocked(0.4f))
                return;

            if (_isFinish)
            {
                // Guards against a second claim if the row has not been refreshed yet.
                if (Game_SaveLoad.GetTaskCompleted((int)_data._taskId))
                    return;

                // Nothing is marked or saved when granting the award fails.
                if (!Vals_Task.GetTaskAward(_data))
                    return;

                // Completion is set before saving, so the save includes it.
                Game_SaveLoad.SetTaskCompleted((int)_data._taskId, true);

                _root.FinishTaskFx(_flyBeginPos.position, transform.position);
                Game_SaveLoad.save();
                _root.RefreshItem(true);
                // Re-renders this row, which now takes the finished branch.
                Init(_data);
            }
            else
            {
                Ex.showTip("tip_taskUnFinish".local(), Color.red);
            }
        }

        /// <summary>
        /// Only receiveGuideMan and arenaFinalAward are checked, and only while unclaimed and below
        /// target. Each raises a TaskEvent once its condition is met in other save data.
        /// </summary>
        public void CheckTask()
        {
            if (Game_SaveLoad.GetTaskCompleted((int)_data._taskId))
                return;
            var taskAmount = Game_SaveLoad.GetAreaTaskProgress((int)_data._taskId);
            if (_data._taskType != Vals_Task.eTaskType.receiveGuideMan && _data._taskType != Vals_Task.eTaskType.arenaFinalAward)
                return;
            // Same target choice as Init; a task already at its target needs no event.
            if ((int)_data._taskAmount == 1 && (int)_data._taskRequire > 0)
            {
                if (taskAmount >= (int)_data._taskRequire)
                    return;
            }
            else
            {
                if (taskAmount >= (int)_data._taskAmount)
                    return;
            }
            //检查是否领取了所有新手礼包
            if (_data._taskType == Vals_Task.eTaskType.receiveGuideMan)
            {
                // Checked only outside season competition and once rwReachLevel + 1 reaches the
                // guide's leave level.
                if (!Game_SaveLoad.inSeasonCompet &&
                    Game_SaveLoad.rwReachLevel + 1 >= Vals_GuideTalk.Inst.GuideManData.LeaveLevel)
                {
                    var cfg = Vals_NovicesReward.Inst.Cfg._freeData[Game_SaveLoad.rwNovicesRewardSelect];
                    var receives = Game_SaveLoad.GetNovicesReceivedID();
                    // num counts unlocked packs not yet received, and flag turns false if any pack
                    // is still locked. Completion needs num at 0 and flag still true.
                    int num = 0;
                    bool flag = true;
                    for (int index = 0; index < cfg._items.Length; index++)
                    {
                        // A pack counts as unlocked when rwReachLevel >= _unlockLevel - 1, e.g.
                        // unlock level 5 from reach level 4.
                        if (Game_SaveLoad.rwReachLevel >= cfg._items[index]._unlockLevel - 1)
                        {
                            if (receives.findIndex(val => val == cfg._items[index]._id) < 0)
                                num++;
                        }
                        else
                            flag = false;
                    }
                    // Paid packs join the same count only when the paid tier was bought.
                    if (Game_SaveLoad.rwIsPayNovicesReward)
                    {
                        cfg = Vals_NovicesReward.Inst.Cfg._payData[Game_SaveLoad.rwNovicesRewardPaySelect];
                        receives = Game_SaveLoad.GetPayNovicesReceivedID();
                        for (int index = 0; index < cfg._items.Length; index++)
                        {
                            if (Game_SaveLoad.rwReachLevel >= cfg._items[index]._unlockLevel - 1)
                            {
                                if (receives.findIndex(val => val == cfg._items[index]._id) < 0)
                                    num++;
                            }
                            else
                                flag = false;
                        }
                    }
                    if (num <= 0 && flag)
                    {
                        // Reports completion with the task's full amount.
                        Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.receiveGuideMan, 0, -1, (int)_data._taskAmount);
                    }
                }
            }
            if (_data._taskType == Vals_Task.eTaskType.arenaFinalAward)
            {
                var saveStr = Game_SaveLoad.rwArenaMapData;
                // Needs both a saved arena map and a current node.
                if (saveStr.isNotNull() && Game_SaveLoad.rwArenaMapStay.isNotNull())
                {
                    var mapSave = JsonRW.loadStr<ArenaMapSave>(saveStr, false);
                    for (int i = 0; i < mapSave._saveNodesStr.Length; i++)
                    {
                        var nodeSave = JsonRW.loadStr<Ui_Arena_MapNodeSave>(mapSave._saveNodesStr[i], false);
                        // The player stands on a node with no next nodes; one event is raised and
                        // the scan stops.
                        if (nodeSave._id == Game_SaveLoad.rwArenaMapStay && nodeSave._nextNodeList.Length == 0)
                        {
                            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.arenaFinalAward, 0, -1, 1);
                            return;
                        }
                    }
                }
            }
        }
    }
}
