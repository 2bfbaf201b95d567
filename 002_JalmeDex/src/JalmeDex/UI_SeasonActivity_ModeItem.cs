/*
 * Drives one season-activity mode entry on the menu. Init hides the entry unless its mode is in
 * the activity config's mode list, and CheckIsOpen does the same. If the mode is listed, Init runs
 * the daily reset check and then redraws the name, the remaining challenge count and the
 * difficulty selector. RefreshDifficulty loads the mode's difficulty list and selects the
 * difficulty last chosen. BtnDifficulty steps through that list. Both set the lock or unlock
 * states by comparing the selection with the mode's unlocked difficulty. BtnGo, BtnShowRule and
 * BtnShowAwardView open further views with the current mode and the selected difficulty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_SeasonActivity_ModeItem : MonoBehaviour
    {
        [SerializeField]
        private SeasonActivity.eSAGameMode _mode;
        [SerializeField]
        private Text _textName = null;
        [SerializeField]
        private Text _textCount = null;
        [SerializeField]
        private CustomUiState _difficultyState = null;
        [SerializeField]
        private GameObject _textLock = null;
        [SerializeField]
        private CustomUiState _btnState = null;
        [SerializeField]
        private GameObject _ruleView = null;
        [SerializeField]
        private Text _ruleDesc = null;
        [SerializeField]
        private Ui_SAAwardView _awardView = null;

        // 当前模式支持的难度
        private SeasonActivity.eSADifficultyMode[] _difficultyMode = null;
        // 当前难度索引
        private int _curDifficultyModeIndex = 0;

        public void Init()
        {
            // findIndex returns -1 when _mode is not in the configured list. In that case the
            // entry is hidden and none of its texts are refreshed.
            var configMode = CommonCode.Ex.findIndex(GActivity_SeasonActivity.rInfo._gameMode, val => val == _mode);
            if (configMode == -1)
            {
                gameObject.SetActive(false);
                return;
            }
            // Runs before the counts are read so the remaining challenge count reflects the
            // current day.
            Game_SaveLoad.checkDailyReset();

            RefreshName();
            RefreshChallengeCount();
            RefreshDifficulty();

            StopAllCoroutines();
            gameObject.SetActive(true);

        }

        /// <summary>
        /// Only toggles visibility with the same config test as Init, without the daily reset or
        /// any redraw.
        /// </summary>
        public void CheckIsOpen()
        {
            var configMode = CommonCode.Ex.findIndex(GActivity_SeasonActivity.rInfo._gameMode, val => val == _mode);
            if (configMode == -1)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
        }


        /// <summary>
        /// 刷新玩法名
        /// </summary>
        public void RefreshName()
        {
            // The localization key comes from the enum name, so Marksman reads
            // "saModeName_Marksman".
            CommonCode.Ex.textSetLocal(_textName, $"saModeName_" + _mode.ToString());
            _textName.MyBestFit();
        }

        /// <summary>
        /// 刷新剩余挑战次数
        /// </summary>
        public void RefreshChallengeCount()
        {
            var count = GActivity_SeasonActivity.rInfo.GetAwardNum(_mode);
            // A count of zero or less is wrapped in a rich-text color. With 0 left and a daily
            // limit of 3, the text shows "0/3" with the 0 colored.
            var countStr = count > 0 ? count.ToString() : CommonCode.Ex.rich(count.ToString(), "E25B50");
            var s2 = string.Format("{0}/{1}", countStr, GActivity_SeasonActivity.rInfo._dailyChallengeCount);
            CommonCode.Ex.textSet(_textCount, string.Format(CommonCode.Ex.local("saUi_ResidueChallengeCount"), s2));
            _textCount.MyBestFit();
        }

        /// <summary>
        /// 刷新难度数据
        /// </summary>
        public void RefreshDifficulty()
        {
            // 目前只有神射手想要可以选择难度 这里 只做了示范
            switch (_mode)
            {
                case SeasonActivity.eSAGameMode.Marksman:
                    _difficultyMode = SeasonActivity.SABattleConfig_Marksman.instance._data._curHasDifficultyMode;
                    break;
                default:
                    _difficultyMode = null;
                    break;
            }

            // Modes without a list hide the selector and lock text and reset the index to 0.
            if (_difficultyMode == null || _difficultyMode.Length == 0)
            {
                _difficultyState.gameObject.SetActive(false);
                _textLock.SetActive(false);
                _curDifficultyModeIndex = 0;
                return;
            }
            _difficultyState.gameObject.SetActive(true);

            // If the last selected difficulty is not in this mode's list, findIndex gives -1 and
            // max(0) falls back to the first entry.
            _curDifficultyModeIndex = CommonCode.Ex.findIndex(_difficultyMode, val => val == GActivity_SeasonActivity.rInfo.lastSelectDifficultyMode).max(0);

            // The state is first set to the difficulty's name so the selector shows it. It is
            // overridden with "lock" below if that difficulty is not unlocked.
            _difficultyState.Change(_difficultyMode[_curDifficultyModeIndex].ToString());
            // Difficulties are compared by their int values: the selection is locked when its
            // value is above the mode's highest unlocked difficulty. The go button's "lock" state
            // mirrors this, and BtnGo repeats the check.
            if ((int)GActivity_SeasonActivity.rInfo.GetUnlockDifficultyMode(_mode) < (int)_difficultyMode[_curDifficultyModeIndex])
            {
                _difficultyState.Change("lock");
                _btnState.Change("lock");
                _textLock.SetActive(true);
                return;
            }
            _textLock.SetActive(false);
            _btnState.Change("unlock");
        }

        /// <summary>
        /// num is a step through the difficulty list and expects the list to be loaded. The index
        /// is clamped to the list. With 3 entries at index 2, a step of +1 gives 3, which is
        /// clamped back to 2, so nothing is redrawn.
        /// </summary>
        public void BtnDifficulty(int num)
        {
            var t = _curDifficultyModeIndex;
            _curDifficultyModeIndex += num;
            _curDifficultyModeIndex = CommonCode.Ex.max(_curDifficultyModeIndex, 0).min(_difficultyMode.Length - 1);
            if (_curDifficultyModeIndex != t)
            {
                _difficultyState.Change(_difficultyMode[_curDifficultyModeIndex].ToString());
                if ((int)GActivity_SeasonActivity.rInfo.GetUnlockDifficultyMode(_mode) < (int)_difficultyMode[_curDifficultyModeIndex])
                {
                    _difficultyState.Change("lock");
                    _btnState.Change("lock");
                    _textLock.SetActive(true);
                    return;
                }
                _textLock.SetActive(false);
                _btnState.Change("unlock");
            }
        }

        /// <summary>
        /// 将TimeSpan转换成对应的时分秒
        /// </summary>
        public string GetTimeStr(TimeSpan time)
        {
            // Only the two largest units are shown, starting from the first nonzero one. 1 day 3 h
            // 20 min gives day 1 and hour 3, with minutes dropped. 45 s gives only seconds, and a
            // zero span shows 0 seconds.
            long day = time.Days;
            long hour = time.Hours;
            long second = time.Seconds;
            long minute = time.Minutes;

            string _result = "";

            if (day > 0)
            {
                _result = $"{day}{CommonCode.Ex.local("ui_day")}{hour}{CommonCode.Ex.local("ui_hour")}";
            }
            else if (hour > 0)
            {
                _result = $"{hour}{CommonCode.Ex.local("ui_hour")}{minute}{CommonCode.Ex.local("ui_minute")}";
            }
            else if (minute > 0)
            {
                _result = $"{minute}{CommonCode.Ex.local("ui_minute")}{second}{CommonCode.Ex.local("ui_second")}";
            }
            else
            {
                _result = $"{second}{CommonCode.Ex.local("ui_second")}";
            }
            return _result;
        }

        public void BtnShowRule()
        {
            // The rule text key is built from the mode name. The layout of the text's parent is
            // rebuilt right after activation so the panel fits the new text in the same frame.
            CommonCode.Ex.textSetLocal(_ruleDesc, $"ui_saRuleDesc_" + _mode.ToString());
            _ruleView.gameObject.SetActive(true);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_ruleDesc.transform.parent.GetComponent<RectTransform>());
        }

        public void BtnShowAwardView()
        {
            List<SAAwardViewInfo> list;
            // Only Sumo and Marksman have award tables. Other modes return without opening the
            // view.
            switch (_mode)
            {
                case SeasonActivity.eSAGameMode.Sumo:
                    list = SeasonActivity.SAAwardConfig_Sumo.instance.GetAwardViewInfo();
                    break;
                case SeasonActivity.eSAGameMode.Marksman:
                    list = SeasonActivity.SAAwardConfig_Marksman.instance.GetAwardViewInfo();
                    break;
                default:
                    return;
            }
            _awardView.Show(list, _difficultyMode == null ? SeasonActivity.eSADifficultyMode.Common : _difficultyMode[_curDifficultyModeIndex]);
        }

        public void BtnGo()
        {
            // Entry is refused in order: silently when the selected difficulty is locked, with a
            // red tip when another gameplay blocks entry, and silently while the
            // "seasonActivity_enter" lock is active.
            if (_difficultyMode != null && (int)GActivity_SeasonActivity.rInfo.GetUnlockDifficultyMode(_mode) < (int)_difficultyMode[_curDifficultyModeIndex])
            {
                return;
            }
            if (!Check.isCanEnterOtherGameplay())
            {
                Ex.showTip(CommonCode.Ex.local("hint_InSpecialNotEnter"), Color.red);
                return;
            }
            if (CommonCode.Ex.isLocked("seasonActivity_enter")) { return; }

            // Looks up this mode's role-prefab config. If it or its lootId is missing, an error is
            // logged and the battle is entered directly. Otherwise the role prefab canvas opens
            // with the lootId, mode and difficulty.
            var lootId = CommonCode.Ex.find(SeasonActivity.SARolePrefabInfo.instance._modeData, val => val.rModeType == _mode);
            if (lootId == null || CommonCode.Ex.isNull(lootId._lootId))
            {
                Debug.LogError("[" + _mode.ToString() + "]" + "配置的LootId异常！请检查配置！");
                SeasonActivity.SABattleManager.Instance.EnterMode(_mode, _difficultyMode[_curDifficultyModeIndex]);
            }
            else
            {
                // Common is used when the mode has no difficulty list.
                var difficultyMode = SeasonActivity.eSADifficultyMode.Common;
                if (_difficultyMode != null)
                {
                    difficultyMode = _difficultyMode[_curDifficultyModeIndex];
                }
                Season2.AComCanvas<SeasonActivity.SARolePrefabCanvas>.instance.Show(lootId._lootId, _mode, difficultyMode);
            }

        }
    }
}
