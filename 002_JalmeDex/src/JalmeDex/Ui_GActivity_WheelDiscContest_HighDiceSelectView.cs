/*
 * Asks the player to choose a face value for each high die, one die at a time, and passes all
 * choices to the owner at the end. Show sets how many dice need a choice and the multiplier to
 * display. Refresh resets the point buttons for the current die. BtnSelectPoint keeps a single
 * highlighted choice, and BtnOk stores that choice and either moves on to the next die or
 * finishes.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_GActivity_WheelDiscContest_HighDiceSelectView : MonoBehaviour
    {
        [SerializeField]
        private Text _msgText;
        [SerializeField]
        private CustomUiState _btnState;
        [SerializeField]
        private Ui_GActivity_WheelDiscContest_HighDiceSelectView_Point[] _pointItems;

        /// <summary>
        /// One chosen face value per die, filled in order by BtnOk.
        /// </summary>
        private int[] _selectIndex;
        /// <summary>
        /// Zero-based index of the die currently being chosen.
        /// </summary>
        private int _curCount;
        private int _allCount;
        private int _power;
        private Action<int[]> _onOk;
        private Action _onHide;

        private Ui_GActivity_WheelDiscContest_HighDiceSelectView_Point _curPointItem;

        public void Show(int count, int power, Action<int[]> onOk, Action onHide)
        {
            _selectIndex = new int[count];
            _curCount = 0;
            _allCount = count;
            _onOk = onOk;
            _onHide = onHide;
            _power = power;
            Refresh();
            gameObject.SetActive(true);
        }

        private void Refresh()
        {
            if (_allCount <= 1)
            {
                // With one die, a plain prompt is used; with more, the numbered prompt is filled
                // with a 1-based die number, for example "2" while choosing the second of two.
                _msgText.textSetLocal("ui_wheelDiscContest_highDiceSelectView_msg", LangPack.rFontS);
            }
            else
            {
                _msgText.textSet(string.Format("ui_wheelDiscContest_highDiceSelectView_msg2".local(), _curCount + 1), LangPack.rFontS);
            }
            _msgText.MyBestFit();
            _curPointItem = null;
            // The confirm button starts as "cant" for each die, since Refresh has just cleared the
            // selection.
            _btnState.Change("cant");
            foreach (Ui_GActivity_WheelDiscContest_HighDiceSelectView_Point item in _pointItems)
            {
                item.Show(_power, BtnSelectPoint);
                item.SetSelectState(false);
            }
        }

        public void BtnSelectPoint(Ui_GActivity_WheelDiscContest_HighDiceSelectView_Point pointItem)
        {
            // Tapping the selected point again does nothing, which keeps it selected.
            if (_curPointItem == pointItem)
            {
                return;
            }
            if (_curPointItem != null)
            {
                _curPointItem.SetSelectState(false);
            }
            _curPointItem = pointItem;
            _curPointItem.SetSelectState(true);
            _btnState.Change("can");
        }

        public void BtnOk()
        {
            if (_curPointItem == null)
            {
                "ui_wheelDiscContest_highDiceSelectView_noSelectIndex".local().showTip(Color.red);
                return;
            }
            // The value stored is the point's configured face value, not its index among the
            // buttons, and the same value may be chosen for several dice.
            _selectIndex[_curCount] = _curPointItem.rPoint;

            // With count 2, the first confirm fills slot 0 and refreshes for die 2, and the second
            // fills slot 1 and sends the whole array.
            if (_curCount + 1 >= _allCount)
            {
                _onOk?.Invoke(_selectIndex);
                gameObject.SetActive(false);
            }
            else
            {
                ++_curCount;
                Refresh();
            }
        }

        /// <summary>
        /// Closing here discards any choices made so far; only onHide is called, and onOk is not.
        /// </summary>
        public void BtnHide()
        {
            gameObject.SetActive(false);
            _onHide?.Invoke();
        }
    }
}
