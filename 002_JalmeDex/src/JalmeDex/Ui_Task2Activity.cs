/*
 * Drives the second task activity panel, which has a list of tasks that pay activity coins and a
 * row of rewards unlocked by the total coins. Refresh rebuilds everything from
 * Vals_GameActivity.Inst.rTask2ActivitiesCfg: the title count, the coin total, the task rows and
 * the reward rows. A coroutine updates the countdown each frame and runs a full Refresh once the
 * server day passes the last daily reset. Claiming a task marks it complete, adds its coins and
 * plays flying-coin effects. The coin, reward and title views refresh after a short delay, and the
 * claim is saved at that point. Claiming a reward marks it claimed, adds the item and saves at
 * once. Rows are clones of two hidden templates, pooled in two lists and reused on each refresh.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using DataNet;

namespace JalmeDex
{
    /// <summary>
    /// Configured in the inspector, the two item fields are templates: Start hides them, and every
    /// row is an Instantiate copy placed under the same parent.
    /// </summary>
    public class Ui_Task2Activity : MonoBehaviour {
        [SerializeField]
        private Text _textTitle;
        [SerializeField]
        private Text _textTime;
        [SerializeField]
        private Text _textTaskCoin;
        [SerializeField]
        private Text _textGATime;
        [SerializeField]
        private Ui_Task2Activity_TaskItem _taskItem;
        [SerializeField]
        private Ui_Task2Activity_AwardItem _awardItem;

        /// <summary>
        /// Effect prefab that is cloned once per coin flying from a task row to _flyEndPos.
        /// </summary>
        [SerializeField]
        private CommonCode.RefGameObject _fxToCoin;
        /// <summary>
        /// Effect spawned at _flyEndPos when each flying coin lands, destroyed one second later.
        /// </summary>
        [SerializeField]
        private CommonCode.RefGameObject _fxEndBomb;
        [SerializeField]
        private Transform _flyEndPos;

        //自定义皮肤
        [SerializeField]
        private CustomUiState _uiSkin;

        /// <summary>
        /// Pools of cloned rows that grow to the largest config length seen and are never shrunk;
        /// extra rows stay hidden.
        /// </summary>
        private List<Ui_Task2Activity_TaskItem> _taskItemList = new List<Ui_Task2Activity_TaskItem>();
        private List<Ui_Task2Activity_AwardItem> _taskAwardItemList = new List<Ui_Task2Activity_AwardItem>();

        /// <summary>
        /// Hides the templates so that only their clones show; the templates stay in the hierarchy
        /// as the source for Instantiate.
        /// </summary>
        private void Start() {
            _taskItem.gameObject.SetActive(false);
            _awardItem.gameObject.SetActive(false);
        }

        private void OnEnable() {
            Refresh();
        }

        /// <summary>
        /// Task progress is checked first so that every view built after it reads current
        /// completion and progress values.
        /// </summary>
        public void Refresh() {
            //检测任务进度
            Vals_Task.Inst.CheckEvent(true);

            CommonCode.Ex.textSet(_textGATime, Vals_GameActivity.Inst.rTask2ActivitiesCfg.GetStrActivityTime());
            // Also selects the skin state named after the configured _uiSkin enum value before any
            // row is drawn.
            _textGATime.MyBestFit();
            _uiSkin.Change(Vals_GameActivity.Inst.rTask2ActivitiesCfg._uiSkin.ToString());
            RefreshTitle();
            RefreshTime();
            RefreshTaskCoin();
            RefreshTaskView();
            RefreshAwardView();
        }

        /// <summary>
        /// Counts completed tasks across the whole task config and fills the localized title with
        /// (done, total), for example 3 of 8 gives args 3 and 8.
        /// </summary>
        public void RefreshTitle() {
            var alldatas = Vals_GameActivity.Inst.rTask2ActivitiesCfg._taskCfg;
            int finishNum = 0;
            foreach (var data in alldatas) {
                if (Vals_GameActivity.Inst.rTask2ActivitiesCfg.GetTaskComplete(data._taskID))
                    finishNum++;
            }
            CommonCode.Ex.textSet(_textTitle, string.Format(CommonCode.Ex.local("ui_task2Activity_title"), finishNum, alldatas.Length));
            _textTitle.MyBestFit();
        }

        /// <summary>
        /// Stopping by name before starting keeps only one countdown coroutine running, however
        /// often Refresh is called.
        /// </summary>
        public void RefreshTime() {
            StopCoroutine("coRefreshTime");
            StartCoroutine("coRefreshTime");
        }

        public void RefreshTaskCoin() {
            if (null == this || null == _textTaskCoin)
                return;

            CommonCode.Ex.textSet(_textTaskCoin, CommonCode.Ex.toKMBStr(Vals_GameActivity.Inst.rTask2ActivitiesCfg.rwTaskCoin));
            _textTaskCoin.MyBestFit();
        }

        /// <summary>
        /// The last reset is read once per coroutine run; after a day change Refresh restarts this
        /// coroutine, and the new run reads rwLastDailyReset again.
        /// </summary>
        private IEnumerator coRefreshTime() {
            var lastRestoreDate = new TimeSpan(Game_SaveLoad.rwLastDailyReset);
            while (true) {

                //时间文本
                TimeSpan localNow = new TimeSpan(Game_SaveLoad.rTimeOnServer);
                // Seconds already elapsed in the current server day, from the TimeSpan built from
                // the server time in ticks.
                int more = localNow.Seconds + localNow.Minutes * 60 + localNow.Hours * 3600;
                // Seconds left until midnight, so timeDur equals this value; for example 23:00:00
                // gives 82800 elapsed and 3600 left, shown as 1 hour 0 minutes.
                more = 3600 * 24 - more;
                TimeSpan localNextDay = TimeSpan.FromSeconds(localNow.TotalSeconds + more);
                var timeDur = localNextDay - localNow;

                var str = GetTimeStr(timeDur);
                CommonCode.Ex.textSet(_textTime, string.Format(CommonCode.Ex.local("ui_remainingRefreshTime"), str));
                _textTime.MyBestFit();

                // Days counts whole days in the tick value, so this fires once the server time
                // reaches a later day than the stored last reset.
                if (lastRestoreDate.Days < localNow.Days) {
                    Game_SaveLoad.checkDailyReset();
                    Refresh();
                }

                // Yielding null updates the text every frame, not once a second.
                yield return null;
            }
        }

        /// <summary>
        /// Pooled rows are hidden first, so rows beyond the current config length stay off while
        /// the rest are reused or cloned in order.
        /// </summary>
        public void RefreshTaskView() {
            //状态初始化
            foreach (var item in _taskItemList) {
                item.gameObject.SetActive(false);
            }

            var alldatas = Vals_GameActivity.Inst.rTask2ActivitiesCfg._taskCfg;
            for (int i = 0; i < alldatas.Length; i++) {
                if (i >= _taskItemList.Count) {
                    var tempItem = GameObject.Instantiate(_taskItem, _taskItem.transform.parent);
                    _taskItemList.Add(tempItem);
                } 

                InitTaskItem(_taskItemList[i], alldatas[i]);
            }

            //已完成排序
            int noneActive = 0, active = 0, over = 0;
            for (int i = 0; i < alldatas.Length; i++) {
                if (_taskItemList[i]._uiState.rCurId == "complete") {
                    _taskItemList[i].transform.SetSiblingIndex(noneActive + active + over);
                    over++;
                } else if (_taskItemList[i]._uiState.rCurId == "award") {
                    _taskItemList[i].transform.SetSiblingIndex(noneActive++);
                } else {
                    _taskItemList[i].transform.SetSiblingIndex(noneActive + active);
                    active++;
                }
            }
        }

        /// <summary>
        /// Listeners are removed first because rows are reused, so clicks don't pile up handlers
        /// from earlier refreshes. A completed task only gets its name and the "complete" state.
        /// Its progress text, bar and coin text are not rewritten.
        /// </summary>
        public void InitTaskItem(Ui_Task2Activity_TaskItem item, Game_ActivityTask2.TaskDataCfg cfg) {
            item._btnOk.onClick.RemoveAllListeners();
            var local = CommonCode.Ex.local("ui_task_" + cfg._taskType.ToString());
            CommonCode.Ex.textSet(item._textName, string.Format(local, cfg._taskTarget), CommonCode.LangPack.rFontS);
            item._textName.MyBestFit();

            if (Vals_GameActivity.Inst.rTask2ActivitiesCfg.GetTaskComplete(cfg._taskID)) {
                item._uiState.Change("complete");
            } else {
                int activityTaskProgress = Vals_GameActivity.Inst.rTask2ActivitiesCfg.GetActivityTaskProgress(cfg._taskID);
                // Progress is clamped to the target, so 12 of 10 shows "10/10" with a full bar.
                activityTaskProgress = CommonCode.Ex.min(activityTaskProgress, cfg._taskTarget);

                // Set to "unfinished" first and then switched to "award" when the target is
                // reached. Only the claimable state gets a click handler.
                item._uiState.Change("unfinished");

                //完成
                if (cfg._taskTarget <= activityTaskProgress) {
                    item._uiState.Change("award");
                    item._btnOk.onClick.AddListener(() => {
                        BtnTaskComplete(item, cfg);
                    });
                }
                CommonCode.Ex.textSet(item._textProgress, string.Format("{0}/{1}", activityTaskProgress, cfg._taskTarget));
                item._textProgress.MyBestFit();
                item._bar.fillAmount = activityTaskProgress / (float)cfg._taskTarget;
                CommonCode.Ex.textSet(item._textCoin, "X" + cfg._taskCoin);
                item._textCoin.MyBestFit();
            }
            item.gameObject.SetActive(true);
        }

        /// <summary>
        /// The completed check returns early, so a second click or a stale handler cannot add the
        /// coins twice. The task is marked complete and the coins are added right away. The row is
        /// redrawn as complete, and the other views wait 0.9 seconds so that the flying coins
        /// arrive first.
        /// </summary>
        private void BtnTaskComplete(Ui_Task2Activity_TaskItem item, Game_ActivityTask2.TaskDataCfg taskCfg) {
            if (Vals_GameActivity.Inst.rTask2ActivitiesCfg.GetTaskComplete(taskCfg._taskID)) {
                return;
            }

            Vals_GameActivity.Inst.rTask2ActivitiesCfg.SetTaskComplete(taskCfg._taskID);
            //同步完成信息
            Vals_GameActivity.Inst.rTask2ActivitiesCfg.rwTaskCoin += taskCfg._taskCoin;

            item._effBtnOk.gameObject.SetActive(true);
            item._effRoot.gameObject.SetActive(true);

            #region bp事件
            List<FireBaseEventData> tempEventDataPrigs = new List<FireBaseEventData>();
            tempEventDataPrigs.Add(new FireBaseEventData() { name = "TaskID", value = taskCfg._taskID });
            ExVersionFunManager.Instance.SendFireBaseEvent(FireBaseKey.ActivityTask2, tempEventDataPrigs.ToArray());
            #endregion
            // The VIP level is sent in groups of ten, for example level 25 sends "2", and any
            // level of 0 or below sends "-1".
            Game_ExFunc.sendGa("game", "ActivityTask2_" + Vals_GameActivity.Inst.rTask2ActivitiesCfg._uiSkin.ToString(), taskCfg._taskID.ToString(),
                                                            (Game_SaveLoad.rwVipLv > 0 ? ((int)(Game_SaveLoad.rwVipLv / 10f)).ToString() : "-1"),
                    string.Format("{0}_{1}_{2}", Ex_DataNetOp.getServerName(), Game_SaveLoad.rwRoleId, Game_SaveLoad.rwRoleLv));
            Ex_DataNetOp.SendGameLog(LogTag.Resource, "任务活动2完成",
                     taskCfg._taskID.ToString(), LogScene.None, LogSourceType.None);
            Ex_DataNetOp.SendGameLog(LogTag.Action, "领取活动积分",
                $"{Vals_GameActivity.Inst.rTask2ActivitiesCfg._uiSkin.ToString()}:{taskCfg._taskID}");

            CommonCode.Glb<Ui_GameActivity>.Inst.CheckBtnTask2EventState();

            // Spawns eight coin effects from the row's _beginPos, each with its own random path
            // and duration.
            for (int i = 0; i < 8; i++) {
                FxFlyTween(item._beginPos.position);
            }

            // Redrawing now shows the row as complete and removes its click handler straight away,
            // while the coin total and reward rows wait for the delayed block.
            InitTaskItem(item, taskCfg);

            CommonCode.Ex.delayCallAbs(0.9F, () => {
                if (null == this.gameObject)
                    return;

                RefreshTaskCoin();
                RefreshAwardView();
                RefreshTitle();
                // The task completion and the added coins are saved only here, after the delay.
                Game_SaveLoad.save();
                item._effBtnOk.gameObject.SetActive(false);
                item._effRoot.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Sends one coin effect along a three-point Catmull-Rom path from beginPos to _flyEndPos.
        /// </summary>
        public void FxFlyTween(Vector3 beginPos) {
            //位置轨迹设置
            var fxTrans = GameObject.Instantiate(_fxToCoin.loaded, this.transform).transform;
            fxTrans.transform.position = beginPos;
            Vector3[] _path = new Vector3[3];
            _path[0] = beginPos;
            _path[2] = _flyEndPos.transform.position;
            // The middle point is a weighted mix that leans toward the start, with 0.5 to 0.8
            // weight on beginPos. For example, ran 0.6 gives 0.6·begin + 0.4·end. It is then moved
            // along up by 0.1 to 0.3 times either -0.55 or 0.45, so the arc bends down or up at
            // random.
            float ran = UnityEngine.Random.Range(0.5f, 0.8f);
            _path[1] = _path[0] * ran + _path[2] * (1f - ran) + Vector3.up * UnityEngine.Random.Range(0.1f, 0.3f) * (UnityEngine.Random.Range(0, 2) - 0.55f);

            float time = CommonCode.Ex.rand(.6f, .9f);
            // SetUpdate(true) makes DOTween run this tween on unscaled time, so it still plays
            // while Time.timeScale is 0. The easing is InQuad over 0.6 to 0.9 seconds.
            fxTrans.DOPath(_path, time, PathType.CatmullRom, PathMode.Full3D).SetUpdate(true).SetEase(Ease.InQuad)
            .OnComplete(() => {
                CommonCode.Ex_GameObject.safeDestory(fxTrans.gameObject);
                var fxBomb = GameObject.Instantiate(_fxEndBomb.loaded, this.transform);
                fxBomb.transform.position = _flyEndPos.transform.position;
                //播放货币增加音效
                Ex.fmod_eventPlay("", "UI/ui_alchemy_claim");
                CommonCode.Ex.delayCallAbs(1.0F, () => {
                    CommonCode.Ex_GameObject.safeDestory(fxBomb.gameObject);
                });
            });
        }

        /// <summary>
        /// Uses the same pool-and-hide pattern as the task rows, in config order with no resorting,
        /// and tells the last row to use the "_last" state variants.
        /// </summary>
        public void RefreshAwardView() {
            //状态初始化
            foreach (var item in _taskAwardItemList) {
                item.gameObject.SetActive(false);
            }

            var alldatas = Vals_GameActivity.Inst.rTask2ActivitiesCfg._taskAwardCfg;
            for (int i = 0; i < alldatas.Length; i++) {
                if (i >= _taskAwardItemList.Count) {
                    var tempItem = GameObject.Instantiate(_awardItem, _awardItem.transform.parent);
                    _taskAwardItemList.Add(tempItem);
                }

                InitTaskAwardItem(_taskAwardItemList[i], alldatas[i], i == alldatas.Length - 1);
            }
        }

        /// <summary>
        /// Row state comes from the coin total and the claim flag: coins below the threshold give
        /// lock; coins reached but unclaimed give unlock with a click handler; coins reached and
        /// claimed give complete. The last row uses the "_last" variant of each.
        /// </summary>
        public void InitTaskAwardItem(Ui_Task2Activity_AwardItem item, Game_ActivityTask2.TaskAwardDataCfg cfg, bool isLast) {
            ItemInfo curRelateInfo = cfg._item.GetItemInfo();
            item._btnOk.onClick.RemoveAllListeners();
            item._icon.sprite = curRelateInfo._icon;
            item._icon.SetNativeSize();

            // Entries of item type are drawn at native size, and all other composite types at 70%.
            if (cfg._item.rwType == Game_CompositeItem.eCompositeItem.item)
                item._icon.transform.localScale = Vector3.one;
            else
                item._icon.transform.localScale = Vector3.one * 0.7F;

            CommonCode.Ex.textSet(item._textCount, cfg._item.num.ToString());
            item._textCount.MyBestFit();
            CommonCode.Ex.textSet(item._textTaskCoin, cfg._taskCoin.ToString());
            item._textTaskCoin.MyBestFit();

            if (Vals_GameActivity.Inst.rTask2ActivitiesCfg.rwTaskCoin >= cfg._taskCoin) {
                if (Vals_GameActivity.Inst.rTask2ActivitiesCfg.GetTaskAward(cfg._taskAwardId)) {
                    item._uiState.Change(isLast ? "complete_last" : "complete");
                } else {
                    item._uiState.Change(isLast ? "unlock_last" : "unlock");
                    item._btnOk.onClick.AddListener(() => {
                        BtnTaskAward(item, cfg);
                    });
                }
            } else {
                item._uiState.Change(isLast ? "lock_last" : "lock");
            }
            item.gameObject.SetActive(true);
        }

        /// <summary>
        /// The claimed check stops a repeated grant. The claim flag, the item grant and the save
        /// happen before the row view is rebuilt.
        /// </summary>
        private void BtnTaskAward(Ui_Task2Activity_AwardItem item, Game_ActivityTask2.TaskAwardDataCfg taskCfg) {
            if (Vals_GameActivity.Inst.rTask2ActivitiesCfg.GetTaskAward(taskCfg._taskAwardId))
                return;

            Vals_GameActivity.Inst.rTask2ActivitiesCfg.SetTaskAward(taskCfg._taskAwardId);
            Game_CompositeItem.AddItem(taskCfg._item);
            Game_SaveLoad.save();

            RefreshAwardView();
            Ex.showTip(CommonCode.Ex.local("ui_IssueToBackpack"), Color.green);
            Ex.fmod_eventPlay("", "UI/ui_alchemy_reward");

            #region bp事件
            List<FireBaseEventData> tempEventDataPrigs = new List<FireBaseEventData>();
            tempEventDataPrigs.Add(new FireBaseEventData() { name = "TaskAccID", value = taskCfg._taskAwardId });
            ExVersionFunManager.Instance.SendFireBaseEvent(FireBaseKey.ActivityTask2Acc, tempEventDataPrigs.ToArray());
            #endregion
            Game_ExFunc.sendGa("game", "ActivityGachaACHV", taskCfg._taskAwardId.ToString(),
                                                            (Game_SaveLoad.rwVipLv > 0 ? ((int)(Game_SaveLoad.rwVipLv / 10f)).ToString() : "-1"),
                    string.Format("{0}_{1}_{2}", Ex_DataNetOp.getServerName(), Game_SaveLoad.rwRoleId, Game_SaveLoad.rwRoleLv));
            // The log text is typeStr, then "+itemID" when an item id is present, then "+num".
            var itemTypeStr = taskCfg._item.typeStr;
            if (CommonCode.Ex.isNotNull(taskCfg._item.itemID))
                itemTypeStr += $"+{taskCfg._item.itemID}";
            itemTypeStr += $"+{taskCfg._item.num}";
            Ex_DataNetOp.SendGameLog(LogTag.Resource, "任务活动2领奖",
        itemTypeStr);
            Ex_DataNetOp.SendGameLog(LogTag.Action, "领取积分奖励",
   $"{taskCfg._taskAwardId}:{itemTypeStr}");

            // Asks the activity panel to refresh its button state after a reward claim, just as
            // task claims call CheckBtnTask2EventState.
            CommonCode.Glb<Ui_GameActivity>.Inst.CheckBtnEventState();
        }

        /// <summary>
        /// Shows the two largest nonzero units with localized unit names: 1 day 3 hours shows days
        /// and hours, 0 days 0 hours 5 minutes 7 seconds shows minutes and seconds, and under a
        /// minute shows seconds only.
        /// </summary>
        public string GetTimeStr(TimeSpan time) {
            var day = time.Days;
            var H = time.Hours;
            var s = time.Seconds;
            var mi = time.Minutes;
            string str = "";
            if (day > 0)
                str = $"{day}{CommonCode.Ex.local("ui_day")}{H}{CommonCode.Ex.local("ui_hour")}";
            else if (H > 0)
                str = $"{H}{CommonCode.Ex.local("ui_hour")}{mi}{CommonCode.Ex.local("ui_minute")}";
            else if (mi > 0)
                str = $"{mi}{CommonCode.Ex.local("ui_minute")}{s}{CommonCode.Ex.local("ui_second") }";
            else
                str = $"{s}{CommonCode.Ex.local("ui_second")}";
            return str;
        }
    }
}
