/*
 * Shows an energy amount as text, as a fill ratio and as a UI state named by the number. It spawns
 * an effect when the amount rises.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Skill_ExEnergy : Ui_Generic
    {
        public Text _textNum;
        public Image _filled;
        public RefGameObject _fxAdd;
        public CustomUiState _uiState;
        public string _textNumStr = "{0}";
        [HideInInspector] public int rwCurNum;

        public void SetNum(int curNum, int maxNum)
        {
            if (_textNum)
            {
                Ex.textSet(_textNum,
                    string.Format(_textNumStr, curNum), null
                );
            }

            if (_filled)
            {
                // Float division, so 3 of 5 gives a fill of 0.6.
                _filled.fillAmount = (float)curNum / maxNum;
            }

            if (_uiState)
            {
                _uiState.Change($"{curNum}");
            }
            
            // The effect spawns only on an increase. It goes under the child named by the new
            // amount, so going from 2 to 3 uses child "3", and nothing spawns if that child is
            // missing.
            if (_fxAdd.loaded != null && curNum > rwCurNum)
            {
                Transform t = transform.Find(curNum.ToString());
                if (t != null)
                {
                    Instantiate(_fxAdd.loaded, t);
                }
            }

            // Stores the amount for the next comparison. It starts at 0.
            rwCurNum = curNum;
        }
    }
}
