/*
 * Holds the inspector references for one task row filled by Ui_Task2Activity.InitTaskItem. On
 * enable it hides the two claim effects that BtnTaskComplete turns on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Task2Activity_TaskItem : MonoBehaviour {
        public Text _textName;
        public Text _textProgress;
        public Image _bar;
        public Text _textCoin;
        public Button _btnOk;
        public Transform _beginPos;

        public CustomUiState _uiState;

        public GameObject _effBtnOk;

        public GameObject _effRoot;

        /// <summary>
        /// Reused rows are hidden and shown again on refresh, so this keeps old claim effects from
        /// reappearing.
        /// </summary>
        private void OnEnable() {
            _effBtnOk.SetActive(false);
            _effRoot.SetActive(false);
        }
    }
}
