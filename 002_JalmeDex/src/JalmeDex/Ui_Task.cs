/*
 * Runs the task screen. It nearly freezes game time when opened and, if it is the last UI,
 * restores time and the battle UI when closed. Title tabs select either area tasks (type 0) or the
 * daily random list (type 1). Area buttons and tab clicks both lead into RefreshTaskList, which
 * sorts the tasks and fills a pool of list items cloned from hidden templates. Refresh rebuilds
 * the reward list and area buttons the same way and refreshes the coin total. A coroutine counts
 * down to the daily reset for the daily tab, and the rest of the class plays coin effects, a
 * counter animation and the exchange panel tweens.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
    public class Ui_Task : Ui_Generic_ex
    {
        /// <summary>
        /// onInit sets the Glb singleton and ui_destroy sets it back to null.
        /// </summary>
        public static Ui_Task Inst { get { return Glb<Ui_Task>.Inst; } }
        public static bool hasInst { get { return Glb<Ui_Task>.hasInst; } }
        [SerializeField]
        List<UI_TaskTitleItem> _titleBtnItemList = new List<UI_TaskTitleItem>();
        /// <summary>
        /// Clones of _btnAreaItem, reused across refreshes and only hidden, never destroyed.
        /// </summary>
        List<Ui_TaskAreaItem> _btnItemList = new List<Ui_TaskAreaItem>();

        [SerializeField]
        Ui_TaskAreaItem _btnAreaItem;
        [SerializeField]
        GameObject _levelBtn;
        [SerializeField]
        UnityEngine.UI.Text _refreshTime;
        [SerializeField]
        CustomUiState _titleUiState;

        [SerializeField]
        Ui_TaskTopItem _topTask;
        [SerializeField]
        Ui_GiftBox _topTaskAwardShow;
        [SerializeField]
        Ui_TaskItem _taskItem;
        List<Ui_TaskItem> _itemList = new List<Ui_TaskItem>();
        [SerializeField]
        UnityEngine.UI.Text _textCost;
        [SerializeField]
        Ui_TaskRewardItem _taskRewardItem;

        List<Ui_TaskRewardItem> _rewardList = new List<Ui_TaskRewardItem>();


        [SerializeField]
        GameObject _flyEndPos;
        [SerializeField]
        RefGameObject _fxToCoin;
        [SerializeField]
        RefGameObject _clickFxPfb;
        [SerializeField]
        RefGameObject _finishFxPfb;
        [SerializeField]
        GameObject _fxRoot;

        [SerializeField] CustomTween _taskTween;
        [SerializeField] CustomTween _exchangTween;
        [SerializeField] GameObject _btnShowExchange;
        [SerializeField] GameObject _btnCloseExchange;
        [SerializeField] GameObject _exmask;

        Ui_TaskAreaItem _curBtnItem;
        UI_TaskTitleItem _curTitleBtnItem;

        /// <summary>
        /// The area whose list was chosen last; RefreshCurAreaItem reads its task list when the
        /// title type is 0.
        /// </summary>
        public Vals_Task.AreaTaskCfg rwCurAreaTaskData { get; set; }
        /// <summary>
        /// The totalTask entry from the latest RefreshTaskList, shown in the top item and given the
        /// summary progress.
        /// </summary>
        Vals_Task.TaskCfg _curTopTaskCfg;

        public System.Collections.IEnumerator _coRefreshTime;

        /// <summary>
        /// Seconds left until the daily reset, counted down by coRefreshTime.
        /// </summary>
        long _nowTime;

        public override void ui_destroy()
        {
            base.ui_destroy();
            Vals_Task.Inst.RefreshFinishedWorkCount();
            Glb<Ui_Task>.Inst = null;
            Game_ExFunc.closeAllDesc();

            // The time scale and the battle UI are restored only when Game_SaveLoad.IsLastUI
            // reports this object; otherwise they are left as they are.
            if (Game_SaveLoad.IsLastUI(gameObject))
            {
                Game_ExFunc.timeScaleSet(1);
                CommonCode.Glb<Ui_Battle>.Inst?.gameObject?.SetActive(true);
            }
        }

        protected override void onInit()
        {
            base.onInit();
            // The templates stay hidden; all visible rows are clones placed under the same parent.
            _btnAreaItem.gameObject.SetActive(false);
            _taskItem.gameObject.SetActive(false);
            _taskRewardItem.gameObject.SetActive(false);
            Vals_Task.Inst.CheckEvent(true);
            // Game time is scaled to 0.0001 while DOTween's own scale is reset to 1. The tweens
            // here use SetUpdate(true) and the countdown uses unscaledDeltaTime, so they still
            // run.
            Game_ExFunc.timeScaleSet(0.0001f);
            DOTween.timeScale = 1f;

            Glb<Ui_Task>.Inst = this;
            Game_SaveLoad.checkTaskDailyReset();

            // RefreshCurAreaItem, reached through Refresh, reads _curTitleBtnItem, so a title tab
            // is clicked first.
            InitTitleItem();
            Refresh();

        }

        void InitTitleItem()
        {
            var areaTaskCfg = Vals_Task.cfg.rAreaTask;
            for (int i = 0; i < _titleBtnItemList.Count; i++)
            {
                _titleBtnItemList[i].Init(areaTaskCfg, i);
            }
            // The +1 matches the other unlock checks. For example, with rwReachLevel 4 and a daily
            // unlock level of 5, 5 >= 5 opens the daily tab (index 1).
            if (Game_SaveLoad.rwReachLevel + 1 >= areaTaskCfg._dayTask._unLockLevel)
            {
                _titleBtnItemList[1].ui_btnClick();
            }
            else
            {
                _titleBtnItemList[0].ui_btnClick();
            }
        }

        public void RefreshItem(bool isRefreshHint = true)
        {
            var areaTaskCfg = Vals_Task.cfg.rAreaTask;

            List<Vals_Task.QuestRewardsCfg> rewards = new List<Vals_Task.QuestRewardsCfg>();

            int idx1 = 0;
            int idx2 = 0;
            int idx3 = 0;

            // Rewards are sorted into reached, then short of points, then level-locked, each group
            // in config order. Example: A locked, B short, C reached gives [A], then [B, A], then
            // [C, B, A].
            for (int i = 0; i < areaTaskCfg._reward.Length; i++)
            {
                if (areaTaskCfg._reward[i]._unlockLevel > Game_SaveLoad.rwReachLevel + 1)
                {
                    rewards.Insert(idx1 + idx2 + idx3, areaTaskCfg._reward[i]);
                    idx2++;
                }
                else if (areaTaskCfg._reward[i]._amountNeeded > Game_SaveLoad.rwTaskReward)
                {
                    rewards.Insert(idx1 + idx3 , areaTaskCfg._reward[i]);
                    idx3++;
                }
                else
                {
                    rewards.Insert(idx1++, areaTaskCfg._reward[i]);
                }
            }

            for (int i = 0; i < rewards.Count; i++)
            {
                if (i >= _rewardList.Count)
                {
                    Ui_TaskRewardItem item = GameObject.Instantiate(_taskRewardItem, _taskRewardItem.transform.parent);
                    _rewardList.Add(item);
                }
                _rewardList[i].gameObject.SetActive(true);
                _rewardList[i].Init(rewards[i]);

            }
            // rewards.Count always equals _reward.Length, so only extra pooled items beyond that
            // are hidden.
            for (int i = areaTaskCfg._reward.Length; i < _rewardList.Count; i++)
            {
                _rewardList[i].gameObject.SetActive(false);
            }

            Ui_TaskAreaItem curBtn = null;
            // Area buttons are set up only when isRefreshHint is false. Each one gets the next
            // area's unlock level, or -1 for the last. curBtn ends as the last area that is
            // unlocked.
            for (int i = 0; i < areaTaskCfg._areaTask.Length; i++)
            {
                if (i >= _btnItemList.Count)
                {
                    Ui_TaskAreaItem item = GameObject.Instantiate(_btnAreaItem, _btnAreaItem.transform.parent);
                    _btnItemList.Add(item);
                }
                _btnItemList[i].gameObject.SetActive(true);
                if (!isRefreshHint)
                {
                    if (i + 1 < areaTaskCfg._areaTask.Length)
                    {
                        _btnItemList[i].Init(areaTaskCfg._areaTask[i],
                            areaTaskCfg._areaTask[i + 1]._unLockLevel);
                    }
                    else
                    {
                        _btnItemList[i].Init(areaTaskCfg._areaTask[i], -1);
                    }
                    if (Game_SaveLoad.rwReachLevel + 1 >= areaTaskCfg._areaTask[i]._unLockLevel)
                        curBtn = _btnItemList[i];

                }
            }

            // An area already chosen wins; curBtn is used only when no area has been picked yet.
            if (_curBtnItem)
            {
                _curBtnItem.ui_btnClick();
            }

            if (_curBtnItem == null && curBtn)
            {
                curBtn.ui_btnClick();
            }

            RefreshCurAreaItem();


        }

        void RefreshCurAreaItem()
        {
            // Only types 0 and 1 are handled. Type 0 hides the countdown and shows the level
            // button; type 1 does the opposite and checks the daily reset before reading the
            // random list.
            switch (_curTitleBtnItem.type)
            {
                case 0:
                    ShowRefreshTime(false);
                    _levelBtn.SetActive(true);
                    RefreshTaskList(rwCurAreaTaskData._taskList);
                    break;
                case 1:
                    ShowRefreshTime(true);
                    _levelBtn.SetActive(false);
                    Game_SaveLoad.checkTaskDailyReset();
                    RefreshTaskList(Vals_Task.Inst.rwDayTaskRandomList.ToArray());
                    break;
            }
        }

        public void Refresh()
        {
            RefreshItem(false);
            RefreshTaskReward();
        }

        public void ClickAreaBtn(Vals_Task.AreaTaskCfg data, Ui_TaskAreaItem btn)
        {
            // Clicking the current area does nothing. Otherwise the old button is deselected, and
            // the new list is built before rwCurAreaTaskData is updated.
            if (btn == _curBtnItem)
            {
                return;
            }
            if (_curBtnItem != null && btn != _curBtnItem)
            {
                _curBtnItem.Deselect();
            }
            _curBtnItem = btn;
            RefreshTaskList(data._taskList);

            rwCurAreaTaskData = data;

        }

        public void ClickTitleBtn(UI_TaskTitleItem btn)
        {
            if (btn == _curTitleBtnItem)
            {
                return;
            }
            if (_curTitleBtnItem != null && btn != _curTitleBtnItem)
            {
                _curTitleBtnItem.Deselect();
            }
            _curTitleBtnItem = btn;
            RefreshCurAreaItem();
        }

        void RefreshTaskList(Vals_Task.TaskCfg[] tasks)
        {
            Game_ExFunc.closeAllDesc();

            List<Vals_Task.TaskCfg> destTasks = new List<Vals_Task.TaskCfg>();
            int idx1 = 0;
            int idx2 = 0;
            int idx3 = 0;

            // The list is ordered claimable, then in progress, then completed, each in input
            // order. The totalTask entry is left out of the list and kept as the top task. If
            // tasks has no such entry, the one from an earlier call is used.
            foreach (var task in tasks)
            {
                if (task._taskType == Vals_Task.eTaskType.totalTask)
                {
                    _curTopTaskCfg = task;
                }
                else if (Game_SaveLoad.GetTaskCompleted(task._taskId))
                {
                    destTasks.Insert(idx1 + idx2 + idx3, task);
                    idx3++;
                }
                else//未完成
                {
                    var progress = Game_SaveLoad.GetAreaTaskProgress(task._taskId);
                    // A task with amount 1 and a positive require value measures progress against
                    // _taskRequire; any other task uses _taskAmount. Example: amount 1, require 3,
                    // progress 3 counts as claimable.
                    if (task._taskAmount == 1 && task._taskRequire > 0)
                    {
                        if (progress >= task._taskRequire)
                        {
                            destTasks.Insert(idx1, task);
                            idx1++;
                        }
                        else
                        {
                            destTasks.Insert(idx1 + idx2, task);
                            idx2++;
                        }
                    }
                    else
                    {
                        if (progress >= task._taskAmount)
                        {
                            destTasks.Insert(idx1, task);
                            idx1++;
                        }
                        else
                        {
                            destTasks.Insert(idx1 + idx2, task);
                            idx2++;
                        }
                    }
                }
            }

            for (int i = 0; i < destTasks.Count; i++)
            {
                if (i >= _itemList.Count)
                {
                    Ui_TaskItem item = GameObject.Instantiate(_taskItem, _taskItem.transform.parent);
                    _itemList.Add(item);
                }
                _itemList[i].gameObject.SetActive(true);
                _itemList[i].Init(destTasks[i]);
            }
            for (int i = destTasks.Count; i < _itemList.Count; i++)
            {
                _itemList[i].gameObject.SetActive(false);
            }

            // The top task's progress is the number of tasks whose goal is met, claimable plus
            // completed.
            Game_SaveLoad.SetAreaTaskProgress(_curTopTaskCfg._taskId, idx1 + idx3);
            _topTask.Init(_curTopTaskCfg);
            // The list content scrolls back to the top over 0.2 s on unscaled time.
            _taskItem.transform.parent.GetComponent<RectTransform>().DOAnchorPosY(0, 0.2f).SetUpdate(true);
        }

        public void ShowRefreshTime(bool isOpen)
        {
            _refreshTime.gameObject.SetActive(isOpen);
            // Any running countdown is stopped before a new one starts, so opening the daily tab
            // again never runs two at once.
            if (isOpen)
            {
                if (_coRefreshTime != null)
                {
                    StopCoroutine(_coRefreshTime);
                }
                _coRefreshTime = coRefreshTime();
                StartCoroutine(_coRefreshTime);
            }
            else
            {
                if (_coRefreshTime != null)
                {
                    StopCoroutine(_coRefreshTime);
                }
                _coRefreshTime = null;
            }
        }
        public System.Collections.IEnumerator coRefreshTime()
        {
            // Only the hour, minute and second parts of the server time are used. For 18:30:00
            // that is 66600 s, leaving 86400 - 66600 = 19800 s (5 h 30 min).
            TimeSpan now = TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer);
            _nowTime = now.Seconds + now.Minutes * 60 + now.Hours * 3600;
            _nowTime = 24 * 3600 - _nowTime;
            float timeStamp = 0;
            while (true)
            {
                // timeStamp gains one second each time it runs out, so the label changes and
                // _nowTime drops once per unscaled second.
                if (timeStamp > 0)
                {
                    timeStamp -= UnityEngine.Time.unscaledDeltaTime;
                }
                else
                {
                    timeStamp++;
                    _refreshTime.textSet(string.Format(Ex.local("ui_task_refreshTime"), Ex.getTimeStrFromSeconds(_nowTime)), LangPack.rFontL);
                    _nowTime--;
                    // Once the count passes zero, it waits one frame, runs the daily reset and
                    // calls Refresh. If the daily tab is still chosen, that path calls
                    // ShowRefreshTime(true) again and starts a fresh countdown.
                    if (_nowTime < 0)
                    {
                        yield return null;
                        Game_SaveLoad.checkTaskDailyReset();
                        Refresh();
                        yield break;
                    }
                }



                yield return null;

            }
        }

        public void FinishTaskFx(Vector3 clickPos, Vector3 finishPos)
        {

            // Both effects go under _fxRoot with their rotation reset, and are destroyed after 1 s
            // by a delay that runs on unscaled time.
            var newFx1 = Game_ExFunc.instFx(_clickFxPfb.loaded, clickPos, 1f, _fxRoot.transform);
            newFx1.transform.localRotation = Quaternion.identity;
            var newFx2 = Game_ExFunc.instFx(_finishFxPfb.loaded, finishPos, 1f, _fxRoot.transform);
            newFx2.transform.localRotation = Quaternion.identity;
            Ex.delayCall(1, () =>
            {
                newFx1.safeDestory();
                newFx2.safeDestory();
            }).SetUpdate(true);
        }


        public void FxFlyTween(Vector3 beginPos)
        {
            Transform rTran = GameObject.Instantiate(_fxToCoin.loaded, beginPos, Quaternion.identity).transform;
            rTran.SetParent(_fxRoot.transform);
            rTran.transform.localScale = Vector3.one * 2;


            // The middle control point sits between start and end, weighted toward the start by
            // rate (0.6 gives 0.6 * begin + 0.4 * end). It is lifted by 0.1 to 0.3 times either
            // -0.55 or 0.45, because the integer Random.Range(0, 2) returns only 0 or 1.
            Vector3[] path = new Vector3[3];
            path[0] = beginPos;
            path[2] = _flyEndPos.transform.position;
            float rate = UnityEngine.Random.Range(0.5f, 0.8f);
            path[1] = path[0] * rate + path[2] * (1 - rate) + Vector3.up * UnityEngine.Random.Range(0.1f, 0.3f) * (UnityEngine.Random.Range(0, 2) - 0.55f);

            float duration = Ex.rand(0.3f, 0.6f);

            rTran.DOPath(path, duration, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.InQuad).SetUpdate(true);
        }

        /// <summary>
        /// 飞金币数值跳动
        /// </summary>
        public System.Collections.IEnumerator doCoinAdd(int oldReward)
        {
            // Each frame adds the whole gain times fixedUnscaledDeltaTime, at least 1. A gain of
            // 500 with a 0.02 step adds 10 per frame, about 50 frames in all. The last call shows
            // the exact total even if the count goes past it.
            int step = Game_SaveLoad.rwTaskReward - oldReward;
            int curCoin = oldReward;
            while (curCoin < Game_SaveLoad.rwTaskReward)
            {
                yield return null;
                curCoin += (int)Ex.max(step * Time.fixedUnscaledDeltaTime, 1);
                RefreshTaskReward(curCoin);
            }
            curCoin = Game_SaveLoad.rwTaskReward;
            RefreshTaskReward();
        }

        /// <summary>
        /// -1 means show the saved total and show the exchange button only when it is above zero.
        /// Any other value only sets the text, which the counter animation relies on.
        /// </summary>
        public void RefreshTaskReward(int reward = -1)
        {

            if (reward == -1)
            {
                _textCost.textSet(Ex.toKMBStr(Game_SaveLoad.rwTaskReward));
                _btnShowExchange.SetActive(Game_SaveLoad.rwTaskReward > 0);
            }
            else
                _textCost.textSet(Ex.toKMBStr(reward));
        }

        public void BtnShowExchange()
        {
            _btnShowExchange.gameObject.SetActive(false);
            _exmask.SetActive(true);
            _btnCloseExchange.gameObject.SetActive(true);
            _taskTween.Play("left", null);
            _exchangTween.Play("show", null);
        }

        bool isPlayingCloseExchange = false;
        public void BtnCloseExchange()
        {
            // While the close tween runs, more clicks are ignored. The open button and the mask
            // come back only in its completion callback.
            if (isPlayingCloseExchange)
                return;
            _taskTween.Play("center", null);
            isPlayingCloseExchange = true;
            _exchangTween.Play("close", () =>
            {
                isPlayingCloseExchange = false;
                _btnShowExchange.gameObject.SetActive(true);
                _exmask.SetActive(false);
            });

        }
    }
}
