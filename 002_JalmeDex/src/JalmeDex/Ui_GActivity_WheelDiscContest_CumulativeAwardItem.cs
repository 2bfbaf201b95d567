/*
 * Shows one milestone reward on the cumulative dice-use track. It draws a progress bar and a
 * locked, claimable or claimed state from the saved count of dice used. Init stores the milestone
 * config, its index and the dice count of the previous milestone, then calls Refresh. The owner
 * can call Refresh again whenever the saved data changes. A tap reports the config and index to
 * the owner.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_GActivity_WheelDiscContest_CumulativeAwardItem : MonoBehaviour
    {
        [SerializeField]
        private Image _progressBar;
        [SerializeField]
        private Text _diceNum;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Text _textNum;
        [SerializeField]
        private CustomUiState _uiState;
        [SerializeField]
        private Button _btn;
        [SerializeField]
        private Animator _ani;

        private WheelDiscContestUseDiceAwardConfig _cfg;
        private int _index;
        /// <summary>
        /// Dice count where this item's progress segment starts; Refresh measures progress from
        /// this value up to _cfg._num.
        /// </summary>
        private int _nextDiceNum;
        private Action<WheelDiscContestUseDiceAwardConfig, int> _onClick;
        
        private void Start()
        {
            _btn.onClick.AddListener(BtnClick);
        }

        public void Init(WheelDiscContestUseDiceAwardConfig cfg, int index, int nextDiceNum, Action<WheelDiscContestUseDiceAwardConfig, int> onClick)
        {
            _cfg = cfg;
            _index = index;
            _nextDiceNum = nextDiceNum;
            _onClick = onClick;
            Refresh();
        }

        public void Refresh()
        {
            _diceNum.textSet(_cfg._num.ToString());
            _diceNum.MyBestFit();
            // Reads the shared saved state of the contest singleton, so this item always reflects
            // the global cumulative count.
            int curNum = GActivity_WheelDiscContest.instance.GetSaveData(true)._cumulativeUseDiceNum;
            int targetNum = _cfg._num - _nextDiceNum;
            int curNum2 = curNum - _nextDiceNum;
            float rate = 0f;
            if (curNum2 > 0)
            {
                // Progress covers only this item's segment. For example, with _cfg._num 50,
                // _nextDiceNum 30 and 40 dice used, the segment is 20 long, progress is 10 and
                // rate is 0.5. At or below 30 used, rate stays 0.
                rate = curNum2 / (float)targetNum;
            }
            _progressBar.fillAmount = rate;
            _cfg._item.SetIcon(_icon, 128);
            _textNum.textSet("x" + _cfg._item.num.max(1).ToString());
            _textNum.MyBestFit();
            // The milestone counts as reached once the used count meets _cfg._num; the
            // claimed-index list then decides between "haveGot" and the animated "unlock".
            if (curNum2 >= targetNum)
            {
                if (GActivity_WheelDiscContest.instance.GetSaveData(true)._useDiceAwardIndex.Contains(_index))
                {
                    _uiState.Change("haveGot");
                    _ani.enabled = false;
                }
                else
                {
                    _uiState.Change("unlock");
                    _ani.enabled = true;
                    _ani.Play("run");
                }
            }
            else
            {
                _uiState.Change("lock");
                _ani.enabled = false;
            }
        }

        private void BtnClick()
        {
            _onClick?.Invoke(_cfg, _index);
        }
    }
}
