/*
 * Asks the player to confirm looking at a map point. Show marks that node and displays the cost,
 * and Hide removes the mark from the same node. Ok passes the stored index to the callback, then
 * hides.
 */
using UnityEngine;
using UnityEngine.UI;
using Season2;
using System;

namespace Season4
{
    [Path("Canvas_S4/SureLookPointCanvas", true, true)]
    public class SureLookPointCanvas : AComCanvas<SureLookPointCanvas>
    {
        public Text costTxt;

        Action<int> _onOkCB;
        int _gpIndex;

        public void Show(int gpIndex, Action<int> onOkCB)
        {
            _gpIndex = gpIndex;
            MapRenderer.instance.GetNode(gpIndex).ShowWillLookTip();

            _onOkCB = onOkCB;
            gameObject.SetActive(true);

            // The cost is shown negated, so a lookCost of 30 reads "-30".
            costTxt.text = "-" + SingletonConfig<Season4Config>.instance.data.lookCost;
        }

        public void Hide()
        {
            MapRenderer.instance.GetNode(_gpIndex).HideWillLookTip();
            gameObject.SetActive(false);
        }

        public void Ok()
        {
            _onOkCB?.Invoke(_gpIndex);
            Hide();
        }
    }
}
