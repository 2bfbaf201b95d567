/*
 * Shows one area card on the Ui_Task panel. The card is open once the reached level plus one is at
 * least the area's unlock level. An open card shows a red-dot count of finished but unclaimed
 * tasks, and clicking it selects the area on the root panel. Selection raises the card's canvas
 * order, and Deselect lowers it and recomputes the hint.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_TaskAreaItem : MonoBehaviour {
        [SerializeField]
        private Ui_Task _root;
        [SerializeField]
        private RectTransform _view;

        [SerializeField]
        private Text _msg;
        [SerializeField]
        private Text _textHint;
        [SerializeField]
        private CustomUiState _uiState;
        [SerializeField]
        private CustomCanvas _uiCanvas;

        private Vals_Task.AreaTaskCfg _data;

        /// <summary>
        /// Gives each card a small random tilt of ±1.5 degrees and a horizontal offset of -25 to
        /// -10, so the cards don't line up exactly.
        /// </summary>
        private void Awake() {
            transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-1.5F, 1.5F));
            _view.anchoredPosition = new Vector3(UnityEngine.Random.Range(-25F, -10F), 0, 0);
        }

        public void Init(Vals_Task.AreaTaskCfg data, int nextLevel) {
            _data = data;

            // With a positive nextLevel the label shows a range ending before it, for example
            // unlock 10 and nextLevel 20 show "10-19". Otherwise it shows only the unlock level.
            if (nextLevel > 0)
                CommonCode.Ex.textSet(
                   _msg,
                   string.Format(CommonCode.Ex.local("ui_endless_floorStart"), data._unLockLevel + "-" + (nextLevel - 1)),
                    CommonCode.LangPack.rFontL);
            else
                CommonCode.Ex.textSet(
                   _msg,
                   string.Format(CommonCode.Ex.local("ui_endless_floorStart"), data._unLockLevel),
                    CommonCode.LangPack.rFontL);
            _msg.MyBestFit();

            // Unlock test: reached level 9 opens an area whose unlock level is 10. Both branches
            // use canvas order -1, the unselected order.
            if (Game_SaveLoad.rwReachLevel + 1 >= data._unLockLevel) {
                RefreshHint();
                _uiCanvas.SetCustomOrder(-1);
            } else {
                _uiState.Change("lock");
                _uiCanvas.SetCustomOrder(-1);
            }
        }

        /// <summary>每次打开UI时调用，计算红点是否显示</summary>
        public void RefreshHint() {
            int rewardNum = 0;
            // A task counts when the save has no completed flag for it but the task config reports
            // it finished, which means it is waiting to be claimed.
            foreach (var taskCfg in _data._taskList) {
                if (Game_SaveLoad.GetTaskCompleted((int)taskCfg._taskId) == false
                    && Vals_Task.cfg.IsTaskFinished(taskCfg)) {
                    rewardNum++;
                } 
            }

            if (rewardNum > 0) {
                CommonCode.Ex.textSet(_textHint, rewardNum.ToString());
                _textHint.MyBestFit();
                _uiState.Change("hint");
            } else {
                //没有可领取任务 普通状态
                _uiState.Change("unLock");
            }
        }

        /// <summary>
        /// Selecting raises this card to canvas order 1 before telling the root panel. A locked
        /// card shows a red tip with its unlock level instead.
        /// </summary>
        public void ui_btnClick() {
            //当玩家达到解锁关卡时，才会开始任务
            if (Game_SaveLoad.rwReachLevel + 1 >= _data._unLockLevel) {
                _uiState.Change("select");
                _uiCanvas.SetCustomOrder(1);
                _root.ClickAreaBtn(_data, this);
            } else {
                Ex.showTip(string.Format(CommonCode.Ex.local("tip_areaTaskLock"), _data._unLockLevel), Color.red, false);
            }
        }

        /// <summary>设置为未选中时调用</summary>
        public void Deselect() {
            RefreshHint();
            _uiCanvas.SetCustomOrder(-1);
        }
    }
}
