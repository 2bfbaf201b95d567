/*
 * Renders one battle task row: a background tint, a localized description with a (progress/goal)
 * suffix, and a pooled list of reward icons. It also handles the row's pin, claim and
 * open-task-screen buttons. Init reads saved progress, picks the goal and formats the text, and
 * GetProgressString also sets the claimable state that ui_btnClickGet checks. Both the pin and
 * claim buttons save state and call Refresh on the owning Ui_Battle_Task, which rebuilds every
 * row.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Vals_Task;

namespace JalmeDex
{
    public class Ui_Battle_TaskItem : MonoBehaviour
    {
        [SerializeField] private Ui_Battle_Task _root;
        [SerializeField] private Text[] _desc;
        [SerializeField] private Image _bg;
        [SerializeField] private Ui_TaskAwardItem _taskAwardItem;
        [SerializeField] private CustomUiState _uiState;
        private List<Ui_TaskAwardItem> _awardList = new List<Ui_TaskAwardItem>();

        public TaskCfg _data { get; set; }
        /// <summary>
        /// Set only in GetProgressString, so it reflects the most recent Init.
        /// </summary>
        private bool _isFinish;
        public void Init(TaskCfg data, int index = 1)
        {
            if (_bg)
            {
                Color fadeColor = _bg.color;
                // Even indices are almost transparent and odd ones get 0.3 alpha, giving striped
                // rows; the default index 1 gives the top task the stronger tint.
                fadeColor.a = index % 2 == 0 ? 0.004f : 0.3f;
                _bg.color = fadeColor;
            }
            // Task events are rechecked only when the row is filled for the first time or now
            // shows a different task.
            if (_data == null || (int)_data._taskId != (int)data._taskId)
            {
                _data = data;
                Vals_Task.Inst.CheckEvent(false);
            }
            _data = data;
            int value = Game_SaveLoad.GetAreaTaskProgress((int)_data._taskId);
            // A task with amount 1 and a positive require counts toward require, so amount 1 and
            // require 50 shows (x/50); otherwise amount is the goal.
            if ((int)data._taskAmount == 1 && (int)data._taskRequire > 0)
            {
                string proStr = GetProgressString(value, (int)data._taskRequire);
                ShowDescText((int)data._taskRequire, proStr);
            }
            else
            {
                string proStr = GetProgressString(value, (int)data._taskAmount);
                ShowDescText((int)data._taskAmount, proStr);
            }
            // The template stays hidden; reward icons are cloned under its parent and kept for
            // reuse.
            _taskAwardItem.gameObject.SetActive(false);
            //奖励材料
            for (int i = 0; i < data._taskRewardList.Length; i++)
            {
                if (i >= _awardList.Count)
                {
                    var item = Instantiate(_taskAwardItem, _taskAwardItem.transform.parent);
                    _awardList.Add(item);
                }
                _awardList[i].gameObject.SetActive(true);
                _awardList[i].Init(data._taskRewardList[i]);
            }
            // Hides pooled icons beyond this task's reward count.
            for (int i = data._taskRewardList.Length; i < _awardList.Count; i++)
            {
                _awardList[i].gameObject.SetActive(false);
            }
        }
        private void ShowDescText(int value, string str)
        {
            // Every Text in _desc gets the same string: the template keyed ui_task_ plus the type
            // name, with the progress suffix appended, and placeholders that differ by type.
            foreach (var item in _desc)
            {
                switch (_data._taskType)
                {
                    case eTaskType.eqiupUpgradeQuality:
                        // _taskRequire serves both as an index into the dark quality colour table
                        // and as the eItemQuality value whose localized name is coloured.
                        string quaStr = $"<color=#{(Vals.Inst._itemQuaColorDark[(int)_data._taskRequire]).colorToStr()}>{((eItemQuality)(int)_data._taskRequire).ToString().local() + "</color>"}";
                        item.textSet(string.Format(("ui_task_" + _data._taskType.ToString()).local() + str, _data._taskAmount, quaStr), CommonCode.LangPack.rFontL);
                        break;
                    case eTaskType.upgradeRune:
                    case eTaskType.upgradeEquip:
                    case eTaskType.upgradeWeaponEquip:
                    case eTaskType.upgradeArmourEquip:
                        item.textSet(string.Format(("ui_task_" + _data._taskType.ToString()).local() + str, _data._taskAmount, _data._taskRequire), CommonCode.LangPack.rFontL);
                        break;
                    case eTaskType.arenaRank:
                        // value is the goal passed in from Init, so the rank key is built from the
                        // goal rather than from the progress.
                        string rankStr = "ui_arenaRank" + value.ToString();
                        item.textSet(string.Format(("ui_task_" + _data._taskType.ToString()).local() + str, rankStr.local()), CommonCode.LangPack.rFontL);
                        break;
                    case eTaskType.elementResistance:
                        item.textSet(string.Format(("ui_task_" + _data._taskType.ToString()).local() + str, _data._taskRequire), CommonCode.LangPack.rFontL);
                        break;
                    default:
                        item.textSet(string.Format(("ui_task_" + _data._taskType.ToString()).local() + str, value), CommonCode.LangPack.rFontL);
                        break;
                }
                item.MyBestFit();
            }
        }
        private string GetProgressString(int progress, int goal)
        {
            // min(goal) keeps the shown count at the goal, so progress 7 toward 5 shows (5/5).
            progress = progress.min(goal);
            string progressStr;
            string goalStr;
            if (_data._taskType == eTaskType.roleScoreHit)
            {
                progressStr = progress.ToString() + "%";
                goalStr = goal.ToString() + "%";
            }
            else
            {
                progressStr = progress.ToString();
                goalStr = goal.ToString();
            }
            // This decides whether the row can be claimed and switches its state, which
            // ui_btnClickGet then relies on.
            if (progress >= goal)
            {
                _isFinish = true;
                _uiState.Change("canAward");
            }
            else
            {
                _isFinish = false;
                _uiState.Change("nonAward");
            }
            return string.Format("({0}/{1})", progressStr, goalStr);
        }
        public void ui_btnTop()
        {
            Game_SaveLoad.rwCurBattleTopTask = (int)_data._taskId;
            _root.Refresh();
            Game_SaveLoad.save();
        }
        public void ui_btnClickGet()
        {
            // Debounces claims for 0.4 s under a shared key.
            if ("ui_task".isLocked(0.4f))
            {
                return;
            }
            if (_isFinish)
            {
                if (Game_SaveLoad.GetTaskCompleted((int)_data._taskId))
                {
                    return;
                }
                // A failed award bans the task id, adding it only once, and saves the whole list
                // so the ban survives until the unlock level rises. A successful award marks the
                // task completed. Either way, Refresh then drops this row.
                if (!Vals_Task.GetTaskAward(_data))
                {
                    if (!_root.rwItemBanList.Contains(_data._taskId.ToString()))
                    {
                        _root.rwItemBanList.Add(_data._taskId.ToString());
                    }
                    Game_SaveLoad.rwCurTaskBanList = _root.rwItemBanList.ToArray();
                }
                else
                {
                    Game_SaveLoad.SetTaskCompleted((int)_data._taskId, true);
                }
                _root.FxFlyTween(transform.position);
                Game_SaveLoad.save();
                _root.Refresh();
                Vals_Task.Inst.RefreshFinishedWorkCount();
            }
        }
        public void btnSkipTaskView()
        {
            Game_ExFunc.cancelTimeCtrl();
            // Before the task screen opens, game time drops to near zero, DOTween's time scale
            // goes to 0, bgm volume is set to half and the battle UI is hidden.
            Game_ExFunc.timeScaleSet(0.0001f);
            Ex.fmod_volume("bgm", 0.5f);
            DG.Tweening.DOTween.timeScale = 0;
            Game_GlbRtData._gStopLootTimeCost = true;
            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.SetActive(false);
            }
            CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiTask.loaded);
        }
    }
}
