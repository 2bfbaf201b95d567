/*
 * Shows the exchange activity's tasks as rows cloned from a hidden template row. Awake hides the
 * template and writes the activity time once. Each enable runs the daily reset check first, then
 * calls Refresh. Refresh hides every pooled row and adds clones until there is one row per task
 * config. It then fills each row with the task's message and progress, shown as a bar and text
 * capped at the target, and applies the complete or not-complete colors.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_ExchangeActivity_Task : MonoBehaviour
    {
        [SerializeField]
        private Ui_ExchangeActivity _root;
        [SerializeField]
        private Text _timeText;
        [SerializeField]
        private GameObject _item;
        [SerializeField]
        private Color _itemBgComplete, _itemBgNotComplete;
        [SerializeField]
        private Color _itemMsgComplete, _itemMsgNotComplete;
        [SerializeField]
        private Color _barNotComplete, _barComplete;
        [SerializeField]
        private Color _progressTextComplete, _progressTextNotComplete;

        /// <summary>
        /// Cloned rows are kept across refreshes, and row i shows task config i; rows past the
        /// current task count stay hidden.
        /// </summary>
        private List<GameObject> _items = new List<GameObject>();

        void Awake()
        {
            _item.gameObject.SetActive(false);
            _timeText.textSet(Vals_GameActivity.Inst.rExchangeActivityCfg.GetStrActivityTime());
            _timeText.MyBestFit();
        }

        void OnEnable()
        {
            // Runs before Refresh so the rows are drawn after any daily reset check.
            Game_SaveLoad.checkDailyReset();
            Refresh();
        }

        public void Refresh()
        {
            ExchangeActivity_TaskCfg[] _cfg = Vals_GameActivity.Inst.rExchangeActivityCfg._taskCfg._data;
            _item.gameObject.SetActive(false);
            foreach (var item in _items)
                item.SetActive(false);
            for (int i = 0; i < _cfg.Length; i++)
            {
                if (i >= _items.Count)
                {
                    // Clones go under the template's parent, so they sit beside it in the same
                    // layout.
                    GameObject item = GameObject.Instantiate(_item, _item.transform.parent);
                    _items.Add(item);
                }
                Text msgText = _items[i].uiText("msgText");
                Text progressText = _items[i].uiText("progressText");
                Text completedProgressText = _items[i].uiText("completedProgressText");
                GameObject completedText = _items[i].transform.Find("completedText").gameObject;
                Image bar = _items[i].uiImage("bar");
                Image bg = _items[i].uiImage("bg");

                _items[i].SetActive(true);
                // The text key is "ui_task_" plus the task type, and the task target fills the {0}
                // slot.
                msgText.textSet(string.Format(CommonCode.Ex.local("ui_task_" + _cfg[i]._taskType), _cfg[i]._taskTarget), LangPack.rFontL);
                msgText.MyBestFit();
                // A task counts as complete once its completion count reaches _completeCount; it
                // then shows the full target instead of the tracked progress.
                bool isComplete = Vals_GameActivity.Inst.rExchangeActivityCfg.GetExchangeActivityTaskCompleteCount(_cfg[i]._taskID) >= _cfg[i]._completeCount;
                int progress = isComplete ? _cfg[i]._taskTarget : Vals_GameActivity.Inst.rExchangeActivityCfg.GetExchangeActivityTaskProgress(_cfg[i]);
                // Progress is capped at the target, so progress 7 with target 5 shows "5/5" and a
                // full bar.
                progressText.textSet(string.Format("{0}/{1}", CommonCode.Ex.min(progress, _cfg[i]._taskTarget), _cfg[i]._taskTarget));
                progressText.MyBestFit();
                bar.fillAmount = (float)CommonCode.Ex.min(progress, _cfg[i]._taskTarget) / (float)_cfg[i]._taskTarget;
                completedProgressText.textSet(string.Format("{0}/{1}", CommonCode.Ex.min(progress, _cfg[i]._taskTarget), _cfg[i]._taskTarget));
                completedProgressText.MyBestFit();
                completedText.SetActive(isComplete);
                msgText.color = isComplete ? _itemMsgComplete : _itemMsgNotComplete;
                bg.color = isComplete ? _itemBgComplete : _itemBgNotComplete;
                bar.color = isComplete ? _barComplete : _barNotComplete;
                // Only one of the two progress texts is visible, depending on whether the task is
                // complete.
                completedProgressText.gameObject.SetActive(isComplete);
                progressText.gameObject.SetActive(!isComplete);
                progressText.color = isComplete ? _progressTextComplete : _progressTextNotComplete;
                completedProgressText.color = isComplete ? _progressTextComplete : _progressTextNotComplete;
                _items[i].SetActive(true);
            }
        }
    }
}
