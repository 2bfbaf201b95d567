/*
 * Renders one reward button on the boss reward track and reports its index to the owner when it is
 * tapped. The owner creates it with Init, optionally placing it horizontally along the track, and
 * later updates its look with ChangeState. The state id picks the visual state, and the "unlock"
 * state also starts a looping animation.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_GActivity_WheelDiscContest_BossAwardItem : MonoBehaviour
    {
        [SerializeField]
        private Button _btn;
        [SerializeField]
        private CustomUiState _uiState;
        [SerializeField]
        private Animator _ani;

        private int _index;
        private Action<int> _onClick;

        public int rIndex { get { return _index; } }

        private void Start()
        {
            // The listener is added once in Start, while the callback it forwards to can be
            // replaced by each Init call.
            _btn.onClick.AddListener(BtnClick);
        }

        public void Init(int index, float posRate, float posX, string stateId, Action<int> onClick)
        {
            Init(index, stateId, onClick);
            RectTransform rt = this.transform as RectTransform;
            Vector2 anchoredPosition = rt.anchoredPosition;
            // Only x changes and y is kept; for example, posX 600 with posRate 0.5 places the item
            // at x = 300.
            anchoredPosition.x = posX * posRate;
            rt.anchoredPosition = anchoredPosition;
        }

        public void Init(int index, string stateId, Action<int> onClick)
        {
            _index = index;
            _uiState.Change(stateId);
            // Only "unlock" runs the animator; any other state disables it, which freezes the item
            // on its current animated pose.
            if (stateId == "unlock")
            {
                _ani.enabled = true;
                _ani.Play("run");
            }
            else
            {
                _ani.enabled = false;
            }
            _onClick = onClick;
        }

        public void ChangeState(string stateId)
        {
            _uiState.Change(stateId);
            if (stateId == "unlock")
            {
                _ani.enabled = true;
                _ani.Play("run");
            }
            else
            {
                _ani.enabled = false;
            }
        }

        public void BtnClick()
        {
            // Passes the stored index so that one handler can serve every item; nothing happens
            // before Init has set a callback.
            _onClick?.Invoke(_index);
        }
    }
}
