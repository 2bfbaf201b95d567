/*
 * Dialog for choosing how many battles to run at once. _extraCount starts at 1, the total run is
 * _extraCount + 1, and the stamina cost is _costPer times that total. The add buttons check
 * stamina before raising the count. The battle button checks again, destroys the dialog and passes
 * the total to the callback.
 */
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    [Season2.Path("Canvas_S4/S4MulBattleCanvas", true, true)]
    public class S4MulBattleCanvas : Season2.AComCanvas<S4MulBattleCanvas>
    {
        public Text costTxt;
        public Text countTxt;
        public Text battleDesTxt;
        
        private System.Action<int> _onBattleEvent;
        private int _extraCount = 0;
        private int _costPer = 0;
        public void Show(int costPer, System.Action<int> onBattleEvent)
        {
            _onBattleEvent = onBattleEvent;
            gameObject.SetActive(true);
            // Starts at one extra battle, so the smallest selectable total is two.
            _extraCount = 1;
            _costPer = costPer;
            Refresh();
        }

        void Refresh()
        {
            countTxt.text = _extraCount.ToString();
            // For example, with _costPer 10 and _extraCount 3, four battles are run and the label
            // reads "-40".
            var cost = _costPer * (_extraCount + 1);
            costTxt.text = "-" + cost.ToString();
            //需要展示战斗次数
            string txt = CommonCode.Ex.local("s4_mulBattleCountDes");
            // The format placeholder receives _extraCount, not the total battle count.
            txt = string.Format(txt, _extraCount);
            battleDesTxt.text = txt;
        }

        public void UI_MinusCountClick()
        {
            // Keeps _extraCount at 1 or more, so the total never drops below two.
            if (_extraCount <= 1)
            {
                return;
            }
            _extraCount--;
            Refresh();
        }

        public void UI_AddCountClick()
        {
            // Tests the cost after the increment: new total = _extraCount + 2. With _costPer 10
            // and _extraCount 1, it needs physical of at least 30.
            if (_costPer * (_extraCount + 2) > Season4Data.Data.self.physical)
            {
                Ex.showTip(CommonCode.Ex.local("s4_phyNotEnough"));
                return;
            }
            _extraCount++;
            Refresh();
        }
        
        public void UI_Add5CountClick()
        {
            // Five more battles give a total of _extraCount + 6. If that is unaffordable, nothing
            // is added, not even part of the five.
            if (_costPer * (_extraCount + 6) > Season4Data.Data.self.physical)
            {
                Ex.showTip(CommonCode.Ex.local("s4_phyNotEnough"));
                return;
            }
            _extraCount += 5;
            Refresh();
        }

        public void UI_BattleClick()
        {
            // Checks the current total against current stamina one last time before committing.
            if (_costPer * (_extraCount + 1) > Season4Data.Data.self.physical)
            {
                Ex.showTip(CommonCode.Ex.local("s4_phyNotEnough"));
                return;
            }
            // The dialog is destroyed before the callback runs, so the callback cannot touch this
            // canvas's fields or texts.
            Hide();
            _onBattleEvent?.Invoke(_extraCount + 1);
        }

        public void Hide()
        {
            GameObject.Destroy(gameObject);
        }
    }
}
