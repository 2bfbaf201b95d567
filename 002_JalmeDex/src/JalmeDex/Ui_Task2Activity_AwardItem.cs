/*
 * Holds the inspector references for one reward row, which Ui_Task2Activity.InitTaskAwardItem
 * fills and sets to a state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Task2Activity_AwardItem : MonoBehaviour {
        public Text _textTaskCoin;
        public Text _textCount;
        public Image _icon;
        public CustomUiState _uiState;
        public Button _btnOk;
    }
}
