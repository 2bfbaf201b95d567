/*
 * Lobby panel for one season-activity game mode. Show stores the mode and calls Refresh, which
 * redraws the time, title, remaining daily challenges, difficulty selector, best score and reward
 * preview. RefreshDifficulty must run before the score and reward steps because they read the
 * selected difficulty index. Only Marksman has a difficulty list; the other modes use Common.
 * BtnGo checks the difficulty lock, gameplay restrictions and a short keyed isLocked check before
 * opening role selection, or entering the mode directly when its config has no loot id.
 */
using System.Collections.Generic;
using CommonCode;
using Season2;
using SeasonActivity;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex {
    public class Ui_SeasonActivity : MonoBehaviour {
        [SerializeField]
        Text _textTitle;
        [SerializeField]
        Text _textTime;
        [SerializeField]
        Text _textCount;

        [SerializeField]
        Text _historyScore;
        [SerializeField]
        int _historyScoreTextSize;
        [SerializeField]
        CustomUiState _uiState;
        [SerializeField]
        private CustomUiState _difficultyState;
        [SerializeField]
        CustomUiState _btnState;
        
        public Ui_SAAwardView _awardView;
        
        [SerializeField]
        GameObject _ruleView;
        [SerializeField]
        Text _ruleDesc;

        /// <summary>
        /// Null for modes without difficulty choices; when set, _curDifficultyModeIndex indexes
        /// into it.
        /// </summary>
        SeasonActivity.eSADifficultyMode[] _difficultyMode;
        int _curDifficultyModeIndex;
        bool _difficultyLock;

        eSAGameMode _mode;
        
        private void OnEnable()
        {
            _ruleView.gameObject.SetActive(false);
            Game_SaveLoad.checkDailyReset();
        }

        public void Show(eSAGameMode mode)
        {
            _btnState.Change("unlock");
            _mode = mode;
            // The mode's name is used directly as the UI state key.
            _uiState.Change(mode.ToString());
            Refresh();
            gameObject.SetActive(true);
        }
        
        public void Refresh()
        {
            RefreshTime();
            RefreshTitle();
            RefreshChallengeCount();
            RefreshDifficulty();
            RefreshHistoryScore();
            RefreshAwardView();
        }

        private void RefreshTime()
        {
            _textTime.textSet(GActivity_SeasonActivity.rInfo.GetStrActivityTime());
            _textTime.MyBestFit();
        }
        
        private void RefreshTitle()
        {
            _textTitle.textSetLocal("ui_SeasonActivity_title_" + _mode);
            _textTitle.MyBestFit();
        }
        
        public void RefreshChallengeCount()
        {
            int count = GActivity_SeasonActivity.rInfo.GetAwardNum(_mode);
            // A count of 0 is drawn in red rich text, e.g. "0/3" when three daily challenges are
            // allowed.
            var countStr = count > 0 ? count.ToString() : count.ToString().rich("E25B50");
            string tempCount = string.Format("{0}/{1}", countStr, GActivity_SeasonActivity.rInfo._dailyChallengeCount);
            _textCount.textSet(string.Format("saUi_ResidueChallengeCount".local(), tempCount));
            _textCount.MyBestFit();
        }
        
        private void RefreshHistoryScore()
        {
            // Without a difficulty list the score lookup uses Common.
            eSADifficultyMode curMode = eSADifficultyMode.Common;
            if (_difficultyMode != null)
            {
                curMode = _difficultyMode[_curDifficultyModeIndex];
            }
            string historyScore = GActivity_SeasonActivity.rInfo.GetHistoryScore(_mode,curMode);
            if (historyScore.isNull())
            {
                _uiState.Change("notRecord");
                return;
            }

            if (_mode == eSAGameMode.Marksman)
            {
                // Marksman stores its best result as a localisation key, so it is translated here;
                // the ?? keeps a null result from reaching the format.
                historyScore = historyScore.local();
                historyScore = historyScore??"";
            }
            _uiState.Change("hasRecord");
            
            
            // The score is wrapped in a size tag so it can be drawn at _historyScoreTextSize
            // inside the localised sentence.
            historyScore = string.Format(("ui_SeasonActivity_historyScore_" + _mode).local(), $"<size={_historyScoreTextSize}>{historyScore}</size>");
            _historyScore.textSet(historyScore);
            _historyScore.MyBestFit();
        }

        public void RefreshDifficulty()
        {
            if (_mode == eSAGameMode.Marksman)
            {
                _difficultyMode = SingletonConfig<SABattleConfig_Marksman>.instance._data._curHasDifficultyMode;
            }
            else
            {
                _difficultyMode = null;            
            }
            
            // With no difficulties the selector is hidden, the lock is cleared and the index reset
            // to 0, so later reads of index 0 are never made against a null array.
            if (_difficultyMode == null || _difficultyMode.Length == 0)
            {
                _difficultyState.gameObject.SetActive(false);
                 _difficultyLock = false;
                _curDifficultyModeIndex = 0;
                return;
            }
            
            _difficultyState.gameObject.SetActive(true);
            
            // Restores the last chosen difficulty; the max(0) turns a not-found result (below 0)
            // into the first entry.
            _curDifficultyModeIndex = _difficultyMode.findIndex(val => val == GActivity_SeasonActivity.rInfo.lastSelectDifficultyMode).max(0);
            _difficultyState.Change(_difficultyMode[_curDifficultyModeIndex].ToString());
            // Difficulties compare by enum order: a choice above the highest unlocked one shows
            // the lock state on both the selector and the start button.
            if (GActivity_SeasonActivity.rInfo.GetUnlockDifficultyMode(_mode) < _difficultyMode[_curDifficultyModeIndex])
            {
                _difficultyState.Change("lock");
                _btnState.Change("lock");
                _difficultyLock = true;
                return;
            }
            _difficultyLock = false;
            _btnState.Change("unlock");
        }

        public void RefreshAwardView()
        {
            List<SAAwardViewInfo> awardViewInfo;
            switch (_mode)
            {
                case eSAGameMode.Sumo:
                    awardViewInfo = SingletonConfig<SAAwardConfig_Sumo>.instance.GetAwardViewInfo();
                    break;
                case eSAGameMode.Marksman:
                    awardViewInfo = SingletonConfig<SAAwardConfig_Marksman>.instance.GetAwardViewInfo();
                    break;
                case eSAGameMode.ElemCharges:
                    awardViewInfo = SingletonConfig<SAAwardConfig_ElemCharges>.instance.GetAwardViewInfo();
                    break;
                // Modes without an award config leave the award view as it was.
                default:
                    return;
            }
            _awardView.Show(awardViewInfo, _difficultyMode == null ? eSADifficultyMode.Common : _difficultyMode[_curDifficultyModeIndex]);
        }

        
        public void BtnGo()
        {
            // Checks run in order: the difficulty lock, then the gameplay restriction, then the
            // keyed isLocked check with 0.5, so a locked difficulty shows its tip first.
            if (_difficultyMode != null && GActivity_SeasonActivity.rInfo.GetUnlockDifficultyMode(_mode) < _difficultyMode[_curDifficultyModeIndex])
            {
                "hint_SeasonActivity_lockDiffculty".local().showTip(Color.red, true);
                return;
            }

            if (!Check.isCanEnterOtherGameplay())
            {
                "hint_InSpecialNotEnter".local().showTip(Color.red, false);
                return;
            }

            if ("seasonActivity_enter".isLocked(0.5f, false))
            {
                return;
            }
            
            SARolePrefabMode mode = SingletonConfig<SARolePrefabInfo>.instance._modeData.find(val => val.rModeType == _mode);
            // A missing mode entry or empty loot id is logged and the mode is entered directly
            // with null, skipping the role selection canvas.
            if (mode == null || mode._lootId.isNull())
            {
                Debug.LogError($"[{_mode.ToString()}]配置的LootId异常！请检查配置！");
                SingletonUnity<SeasonActivity.SABattleManager>.Instance.EnterMode(_mode,_difficultyMode == null ? eSADifficultyMode.Common : _difficultyMode[_curDifficultyModeIndex], null);
                return;
            }
            eSADifficultyMode diffculty = eSADifficultyMode.Common;
            if (_difficultyMode != null)
            {
                diffculty = _difficultyMode[_curDifficultyModeIndex];
            }
            AComCanvas<SARolePrefabCanvas>.instance.Show(mode._lootId,_mode,diffculty);
        }

        /// <summary>
        /// Precondition: _difficultyMode is non-null and non-empty, which RefreshDifficulty
        /// guarantees only while the selector is shown. The step is clamped to 0..Length-1. For
        /// example, index 0 with num -1 stays 0 and skips the state change, but score and rewards
        /// are still redrawn. The choice is not written back here, so a later RefreshDifficulty
        /// reselects lastSelectDifficultyMode.
        /// </summary>
        public void BtnDifficulty(int num)
        {
            int oldIndex = _curDifficultyModeIndex;
            
            _curDifficultyModeIndex += num;
            _curDifficultyModeIndex = Mathf.Min((Mathf.Max(_curDifficultyModeIndex, 0)),_difficultyMode.Length-1);
            if (_curDifficultyModeIndex != oldIndex)
            {
                _difficultyState.Change(_difficultyMode[_curDifficultyModeIndex].ToString());
                if (GActivity_SeasonActivity.rInfo.GetUnlockDifficultyMode(_mode) < _difficultyMode[_curDifficultyModeIndex])
                {
                    _difficultyState.Change("lock");
                    _btnState.Change("lock");
                    _difficultyLock = true;
                }
                else
                {
                    _difficultyLock = false;
                    _btnState.Change("unlock");
                }
            }
            
            RefreshHistoryScore();
            RefreshAwardView();
        }

        public void BtnShowRule()
        {
            _ruleDesc.textSetLocal("ui_saRuleDesc_" + _mode);
            _ruleView.gameObject.SetActive(true);
            // The layout is rebuilt at once so the rule text's container is sized to the new text
            // in the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_ruleDesc.transform.parent.GetComponent<RectTransform>());
        }

        public void BtnHideRule()
        {
            _ruleView.gameObject.SetActive(false);
        }
    }
}
