/*
 * Drives the in-battle task panel. It picks the task set that fits the player's progress and shows
 * it as one top task plus a pooled list of Ui_Battle_TaskItem rows. UnlockLevelCheck chooses the
 * daily list once its unlock level is reached, and an area list before that. It then merges the
 * saved ban list and calls Refresh, which is the one place that rebuilds the display. Refresh runs
 * on enable, on a new level, on a task event for a shown task, and from the item buttons.
 * ShowTaskTop must run before ShowTaskList or HideTaskList, because it caches the layout group
 * that they toggle.
 */
using CommonCode;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Vals_Task;

namespace JalmeDex
{
    public class Ui_Battle_Task : MonoBehaviour
    {
        [SerializeField] private GameObject _taskView;
        [SerializeField] private Ui_Battle_TaskItem _topTask;
        [SerializeField] private Text _topTaskTitle;
        [SerializeField] private Ui_Battle_TaskItem _taskItem;
        [SerializeField] private CommonCode.RefGameObject _fxToCoin;
        [SerializeField] private Text _textTaskNum;
        [SerializeField] private CustomUiState _uiState;
        [SerializeField] private CustomTween _uiTween;
        /// <summary>
        /// Pooled rows reused across refreshes; pool slot i shows ordered entry i+1, since entry 0
        /// goes to _topTask.
        /// </summary>
        private List<Ui_Battle_TaskItem> _itemList = new List<Ui_Battle_TaskItem>();
        /// <summary>
        /// Tasks currently on screen, top task included; OnTaskEvent matches incoming ids against
        /// this list.
        /// </summary>
        private List<TaskCfg> _curTaskList = new List<TaskCfg>();
        /// <summary>
        /// Task ids, as strings, whose award could not be claimed; Refresh hides them until the
        /// unlock level advances.
        /// </summary>
        public List<string> rwItemBanList { get; set; } = new List<string>();
        private TaskCfg[] _curTaskCfgList;
        private bool _isShowView;
        private VerticalLayoutGroup _msgLayout;
        public bool rIsShowView { get { return _isShowView; } }
        /// <summary>
        /// Unlock level of the task set chosen last; it stays 0 until UnlockLevelCheck first runs,
        /// so that first run keeps the saved ban list.
        /// </summary>
        private int _curUnLockLevel;
        private bool _isListExpanded;
        private void Awake()
        {
            // The template row stays hidden; Refresh clones it for the visible rows.
            _taskItem.gameObject.SetActive(false);
            Game_Level.onNewLevelEvent += UnlockLevelCheck;
            CommonCode.Glb<Ui_Battle_Task>.Inst = this;
        }

        void OnEnable()
        {
            Game_SaveLoad.checkTaskDailyReset();
            UnlockLevelCheck();
            // A configured reset code higher than the saved one wipes all area task progress once,
            // then the saved code is raised so the wipe doesn't repeat.
            if ((int)Vals.Inst._exVals._resetAreaTaskCode > Game_SaveLoad.rwAreaTaskResetCode)
            {
                Game_SaveLoad.DelAllAreaTaskProgress();
                Game_SaveLoad.rwAreaTaskResetCode = (int)Vals.Inst._exVals._resetAreaTaskCode;
            }
            // Subscribed after the initial refresh and removed in OnDisable, so events while
            // disabled don't rebuild the list.
            Vals_Task.Inst.onTaskEvent += OnTaskEvent;
        }
        private void OnDisable()
        {
            Vals_Task.Inst.onTaskEvent -= OnTaskEvent;
        }
        private void OnDestroy()
        {
            Game_Level.onNewLevelEvent -= UnlockLevelCheck;
            CommonCode.Glb<Ui_Battle_Task>.Inst = null;
        }
        private void UnlockLevelCheck()
        {
            rwItemBanList.Clear();
            AreaTask areaTask = Vals_Task.cfg.rAreaTask;
            int unLockLevel = 0;
            // Compares against reached level + 1, the next level to play; once daily tasks unlock
            // they replace every area list.
            if (Game_SaveLoad.rwReachLevel + 1 >= areaTask._dayTask._unLockLevel)
            {
                _curTaskCfgList = Vals_Task.Inst.rwDayTaskRandomList.ToArray();
                _topTaskTitle.textSet("ui_task_dailyTask".local());
                unLockLevel = (int)areaTask._dayTask._unLockLevel;
            }
            else
            {
                // There is no break, so every area whose unlock level is reached overwrites the
                // choice, and the last one in array order wins. Example: unlock levels 1, 11, 21
                // and next level 15 pick the second area, titled 11-20.
                for (int i = 0; i < areaTask._areaTask.Length; i++)
                {
                    if (Game_SaveLoad.rwReachLevel + 1 >= areaTask._areaTask[i]._unLockLevel)
                    {
                        _curTaskCfgList = areaTask._areaTask[i]._taskList;
                        if (i + 1 < areaTask._areaTask.Length)
                        {
                            _topTaskTitle.textSet(string.Format("ui_endless_floorStart".local(), areaTask._areaTask[i]._unLockLevel + "-" + (areaTask._areaTask[i + 1]._unLockLevel - 1)));

                        }
                        else
                        {
                            // The last area has no next entry to bound it, so only its start level
                            // is shown.
                            _topTaskTitle.textSet(string.Format("ui_endless_floorStart".local(), areaTask._areaTask[i]._unLockLevel));
                        }
                        unLockLevel = (int)areaTask._areaTask[i]._unLockLevel;
                    }
                }
            }


            // Moving from a set level to a higher one drops the saved bans, and the in-memory list
            // was already cleared above, so it stays empty. On the first run or at the same level,
            // the saved bans are restored instead.
            if (_curUnLockLevel > 0 && _curUnLockLevel < unLockLevel)
            {
                Game_SaveLoad.rwCurTaskBanList = null;
            }
            else if (Game_SaveLoad.rwCurTaskBanList != null)
            {
                rwItemBanList.AddRange(Game_SaveLoad.rwCurTaskBanList);
            }
            _curUnLockLevel = unLockLevel;
            Refresh();
        }
        public void ShowTaskTop(Ui_Battle_MsgRect msgRect)
        {
            // Each call flips the top task's visibility; hiding returns early without touching the
            // cached layout.
            _topTask.gameObject.SetActive(!_topTask.gameObject.activeSelf);
            if (!_topTask.gameObject.activeSelf)
            {
                _uiState.Change("hide");
                return;
            }

            _msgLayout = msgRect.GetComponent<VerticalLayoutGroup>();
            _uiState.Change("showTop");
            if (Vals.Inst._versionType._curVersion == versionType.Steam)
            {
                _uiState.Change("SteamPos");
            }
        }

        public void Refresh()
        {
            List<TaskCfg> taskShowList = new List<TaskCfg>();
            _curTaskList.Clear();
            int finishCont = 0;
            int normalCount = 0;
            int index;
            // Ordering pass. Tasks of totalTask type and completed or banned tasks are skipped.
            // Claimable tasks go in at the front, so they come first in reverse config order. The
            // pinned task goes to the front only if no claimable task was seen before it. Any
            // other task is inserted at finishCont + normalCount, which equals the list size, so
            // it appends. Example: A normal, B claimable, C pinned, D claimable gives D, B, A, C.
            for (int i = 0; i < _curTaskCfgList.Length; i++)
            {
                if (_curTaskCfgList[i]._taskType == eTaskType.totalTask || Game_SaveLoad.GetTaskCompleted((int)_curTaskCfgList[i]._taskId) || rwItemBanList.Contains(_curTaskCfgList[i]._taskId.ToString()))
                {
                    continue;
                }
                if (Vals_Task.Inst.IsTaskFinished(_curTaskCfgList[i]))
                {
                    taskShowList.Insert(0, _curTaskCfgList[i]);
                    finishCont++;
                    continue;
                }
                if (finishCont == 0 && Game_SaveLoad.rwCurBattleTopTask > -1 && (int)_curTaskCfgList[i]._taskId == Game_SaveLoad.rwCurBattleTopTask)
                {
                    taskShowList.Insert(0, _curTaskCfgList[i]);
                    normalCount++;
                    continue;
                }
                index = finishCont + normalCount;
                taskShowList.Insert(index, _curTaskCfgList[i]);
                normalCount++;
            }
            int totalCount = normalCount + finishCont;
            // The badge counts every shown task, the top one included.
            _textTaskNum.textSet(totalCount.ToString());
            _textTaskNum.MyBestFit();
            BattleUiEventManager.Inst.SetTaskList(taskShowList);
            _curTaskList.AddRange(taskShowList);
            // With nothing to show, the panel hides and the message rect takes over; _isShowView
            // is cleared in its callback.
            if (taskShowList.Count == 0)
            {
                _uiState.Change("hide");
                Glb<Ui_Battle_MsgRect>.Inst.ShowMsgRect(() =>
                {
                    _isShowView = false;
                });
                return;
            }
            // A claimable task is always first and so becomes the top task; collapsing an expanded
            // list keeps it in view.
            if (finishCont > 0 && _isListExpanded)
            {
                HideTaskList();
            }
            TaskCfg topTaskData = taskShowList[0];
            taskShowList.RemoveAt(0);
            _topTask.Init(topTaskData);
            for (int i = 0; i < taskShowList.Count; i++)
            {
                // Rows are created only when the pool is short and are never destroyed; any
                // surplus is hidden below.
                if (i >= _itemList.Count)
                {
                    var item = Instantiate(_taskItem, _taskItem.transform.parent);
                    _itemList.Add(item);
                }
                _itemList[i].gameObject.SetActive(true);
                // Passing i lets Init alternate the row background alpha.
                _itemList[i].Init(taskShowList[i], i);
            }
            for (int i = taskShowList.Count; i < _itemList.Count; i++)
            {
                _itemList[i].gameObject.SetActive(false);
            }
            // Scrolls the row container back to the top over 0.2 s; SetUpdate(true) makes the
            // tween ignore Time.timeScale, which other code sets near zero.
            _taskItem.transform.parent.GetComponent<RectTransform>().DOAnchorPosY(0, 0.2f).SetUpdate(true);
        }
        public void ShowTaskList()
        {
            _uiState.Change("showItem");
            _isListExpanded = true;
            // Flips the flag rather than setting it, so ShowTaskList and HideTaskList must
            // alternate to keep the layout consistent.
            _msgLayout.childForceExpandHeight = !_msgLayout.childForceExpandHeight;
        }
        public void HideTaskList()
        {
            _isListExpanded = false;
            _uiState.Change("showTop");
            if (Vals.Inst._versionType._curVersion == versionType.Steam)
            {
                _uiState.Change("SteamPos");
            }
            _msgLayout.childForceExpandHeight = !_msgLayout.childForceExpandHeight;
        }
        public void OnTaskEvent(int taskId)
        {
            // Only events for a task on screen trigger a rebuild.
            if (_curTaskList.Find(item => (int)item._taskId == taskId) != null)
            {
                Refresh();
            }
        }
        public void FxFlyTween(Vector3 beginPos)
        {
            // Spawns the reward effect under this panel's parent, doubles its scale, then detaches
            // it so it moves in world space.
            var effect = Game_ExFunc.instFx(_fxToCoin.loaded, beginPos, 1, transform.parent);
            Transform effectTrans = effect.transform;
            effectTrans.transform.localScale = Vector3.one * 2;
            effectTrans.SetParent(null);
            // Tweens a value from 0 to 1 over 0.3 s and lerps from the start to the player's hit
            // position at every step, so the effect follows the player if they move.
            DOTween.To(() => 0, (val) =>
            {
                Vector3 pos = Vector3.Lerp(beginPos, GameRolesManager.rwPlayer.rHitPos, val);
                effectTrans.position = pos;
            }, 1, 0.3f);
        }
    }
}
