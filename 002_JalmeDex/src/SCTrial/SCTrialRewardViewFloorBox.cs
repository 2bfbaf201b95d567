/*
 * Writes the floor label for one reward box. A negative toFloor selects the end-floor text with
 * the starting floor alone; otherwise the range text gets "from-to". For example, (10, 19) fills
 * {0} with "10-19", and (20, -1) fills it with 20.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SCTrial
{
    public class SCTrialRewardViewFloorBox : MonoBehaviour
    {
        public Text floorTxt;

        public void Show(int froomFloor,int toFloor)
        {
            if (toFloor < 0)
            {
                //最后一个箱子
                var endTxt = Ex.local("scTrial_rewardBox_endFloor");
                endTxt = string.Format(endTxt, froomFloor);
                floorTxt.text = endTxt;
            }
            else
            {
                //非最后一个箱子

                var floorTxts = Ex.local("scTrial_rewardBox_floor");
                floorTxts = string.Format(floorTxts, froomFloor.ToString()+"-"+toFloor.ToString());
                floorTxt.text = floorTxts;
            }
        }
    }
}
