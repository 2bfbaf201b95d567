/*
 * Makes one selectable face-value button for the high-dice picker. The face value is set in the
 * inspector. Show sets the multiplier label and the click handler, SetSelectState switches the
 * highlighted look, and a click forwards this button to the picker.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_GActivity_WheelDiscContest_HighDiceSelectView_Point : MonoBehaviour
    {
        [SerializeField]
        private int _point;
        [SerializeField]
        private Text _powerText;
        [SerializeField]
        private CustomUiState _uiState;

        public int rPoint { get { return _point; } }

        private Action<Ui_GActivity_WheelDiscContest_HighDiceSelectView_Point> _onClick;

        public void Show(int power, Action<Ui_GActivity_WheelDiscContest_HighDiceSelectView_Point> onClick)
        {
            // The multiplier label appears only for a power above 1, for example "x3" when power
            // is 3.
            if (power <= 1)
            {
                _powerText.gameObject.SetActive(false);
            }
            else
            {
                _powerText.textSet("x" + power.ToString());
                _powerText.gameObject.SetActive(true);
            }
            _onClick = onClick;
        }

        public void SetSelectState(bool isSelect)
        {
            _uiState.Change(isSelect ? "selected" : "unselected");
        }

        public void BtnClick()
        {
            // Passes itself so that the picker can highlight it and read its face value.
            _onClick?.Invoke(this);
        }
    }
}
