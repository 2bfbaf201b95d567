/*
 * Shows one achievement task row: its description, a progress bar and text, the score reward, and
 * one of three UI states. Init, and every re-enable, re-read progress and completion from the
 * save. Whether the group is unlocked, as passed in by the parent panel, gates the complete and
 * claimable states. BtnAward claims the score through Vals_SeasonAchv. On success it asks the
 * parent to redraw the group and coin total, saves, and starts the coin-flight effect.
 */
using Season;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex {
    public class Ui_SeasonAchv_Item : MonoBehaviour {
        [SerializeField]
        private Ui_SeasonAchv _root;
        [SerializeField]
        private Text _textTitle;
        [SerializeField]
        private Image _bar;
        [SerializeField]
        private Text _textProgress;
        [SerializeField]
        private Text[] _textCoin;
        [SerializeField]
        private CustomUiState _uiState;
        [SerializeField]
        private Transform _fxRoot;
        [SerializeField]
        private RefGameObject _fxClick;

        private SeasonAchvData _data;
        /// <summary>
        /// 0 = unfinished, 1 = claimed, 2 = claimable.
        /// </summary>
        private int _state = -1; //0,未达成，1已完成,2.可领取
        private bool _isUnlock;

        /// <summary>
        /// The parent hides and reshows pooled rows on each group change, so this re-reads saved
        /// progress every time the row reappears.
        /// </summary>
        private void OnEnable() {
            RefreshState();
            RefreshBar();
            RefreshTitle();
            RefreshCoin();
        }

        public void Init(SeasonAchvData data, bool isUnlock) {
            _data = data;
            _isUnlock = isUnlock;
            RefreshState();
            RefreshBar();
            RefreshTitle();
            RefreshCoin();
        }

        public void RefreshState() {
            //已完成状态
            if (Game_SaveLoad.GetAchvCompletion(_data._id) && _isUnlock) {
                _state = 1;
                _uiState.Change("complete");
                return;
            }

            var value = Game_SaveLoad.GetAchvProgress(_data._id, _data._eActiveType);
            if (_data.rActiveValue <= value && _isUnlock) {
                _state = 2;
                _uiState.Change("award");
            }
            else {
                _state = 0;
                _uiState.Change("unfinished");
            }
        }

        public void RefreshTitle() {
            _textTitle.textSetLocal(_data._desc,LangPack.rFontS);
            

            _textTitle.MyBestFit();
        }

        public void RefreshBar() {
            // A claimed task always shows a full bar. Otherwise progress is clamped to the target.
            // For example, 7 of 5 gives fillAmount 1 and the text "(5/5)".
            int value = Game_SaveLoad.GetAchvProgress(_data._id, _data._eActiveType);
            if (Game_SaveLoad.GetAchvCompletion(_data._id)) {
                value = _data.rActiveValue;
            }

            _bar.fillAmount = value.min(_data.rActiveValue) / (float) _data.rActiveValue;
            _textProgress.textSet(string.Format("({0}/{1})", value.min(_data.rActiveValue), _data.rActiveValue));
            _textProgress.MyBestFit();
        }

        public void RefreshCoin() {
            // Every text in the array gets the same "X{score}" value.
            foreach (var textCoin in _textCoin) {
                textCoin.textSet(string.Format("X{0}", _data._rewardScore));
                textCoin.MyBestFit();
            }
        }

        //领取成就积分
        public void BtnAward() {

            // Effects run only when the claim call returns true. The parent's RefreshAchvTask
            // re-inits this row too, so its state changes to complete.
            if (Vals_SeasonAchv.Inst.SetAchvCompletion(_data._id)) {
                _root.RefreshAchvTask();
                _root.RefreshCoin();
                "hint_seasonAchv_successReward".local().showTip(Color.green, true);
                Game_SaveLoad.save();
                Instantiate(_fxClick.loaded, _fxRoot);
                _root.FlySeasonCoin(_fxRoot.transform.position);
            }
        }
    }
}
