/*
 * Drives a task tab header. Init binds it to the current area task list (index 0) or the daily
 * list (index 1), and the tab shows lock, hint or unLock depending on level and on claimable
 * tasks. Clicking an unlocked tab selects it and tells the parent panel, and Deselect recomputes
 * the hint state.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_TaskTitleItem : MonoBehaviour
    {
        [SerializeField]
        private Ui_Task _root;
        [SerializeField]
        private CustomUiState _uiState;
        private Vals_Task.AreaTaskCfg areaData;
        /// <summary>
        /// Tab index passed to Init: 0 for area tasks, 1 for daily tasks.
        /// </summary>
        public int type;
        public void Init(Vals_Task.AreaTask data, int index)
        {
            type = index;
            switch (index)
            {
                case 0:
                    // Walks areas in order; the last unlocked one wins and also becomes the
                    // panel's current area data.
                    foreach (var item in data._areaTask)
                    {
                        if (Game_SaveLoad.rwReachLevel + 1 >= (int)item._unLockLevel)
                        {
                            areaData = item;
                            _root.rwCurAreaTaskData = item;
                        }
                        else if (areaData == null)
                        {
                            areaData = item;
                        }
                    }
                    break;
                case 1:
                    areaData = data._dayTask;
                    break;
            }
            // If no area is unlocked, areaData holds the first area and the tab shows as locked.
            if (Game_SaveLoad.rwReachLevel + 1 >= (int)areaData._unLockLevel)
            {
                RefreshHint();
            }
            else
            {
                _uiState.Change("lock");
            }
        }

        public void RefreshHint()
        {
            // Counts tasks whose goal is met but which are not yet claimed; one is enough to show
            // the hint state.
            int num = 0;
            foreach (var item in areaData._taskList)
            {
                if (!Game_SaveLoad.GetTaskCompleted((int)item._taskId))
                {
                    if (Vals_Task.cfg.IsTaskFinished(item))
                        num++;
                }
            }
            if (num > 0)
            {
                _uiState.Change("hint");
            }
            else
            {
                _uiState.Change("unLock");
            }
        }

        public void ui_btnClick()
        {
            // Locked tabs show a tip with the unlock level instead of being selected.
            if (Game_SaveLoad.rwReachLevel + 1 >= (int)areaData._unLockLevel)
            {
                _uiState.Change("select");
                _root.ClickTitleBtn(this);
            }
            else
            {
                Ex.showTip(string.Format("tip_areaTaskLock".local(), areaData._unLockLevel), Color.red);
            }
        }

        public void Deselect()
        {
            RefreshHint();
        }
    }
}
