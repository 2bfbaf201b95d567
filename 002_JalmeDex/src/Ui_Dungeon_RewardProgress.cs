/*
 * Fills trophy progress slots from award thresholds. For each threshold i, slot i's bar shows how
 * far value has moved from the previous threshold, or from zero for the first, toward this one.
 * Its number shows the drop count, and its open and close children show whether the threshold is
 * reached. Slots beyond the data are hidden.
 */
using JalmeDex;
using System;
using UnityEngine;
using UnityEngine.UI;
using CSText = System.Text;
using UnityAnimator = UnityEngine.Animator;

using UnityObject = UnityEngine.Object;
using UILayer = UnityEngine.LayerMask;
using CommonCode;

/// @ 用于挂件上 用以显示奖杯进度
public class Ui_Dungeon_RewardProgress : MonoBehaviour
{
    ///所有Progress的根目录
    [SerializeField]
    GameObject[] _progressItems;

    public void refresh(Vals_Dungeon.AdvDungeonAwardDataCfg[] data,int value)
    {
        // Carries whether the previous slot was reached. Once a slot falls short, later slots
        // below their thresholds get empty bars.
        bool checkDown = false; //是否完成
        for (int i = 0; i < data.Length; ++i)
        {
            var progressImg = _progressItems[i].uiImage("bar");
            var progressText = _progressItems[i].uiText("num");
            int leftVal = value - data[i]._unlockConditions;  
            // Strictly above the threshold: full bar, reached.
            if (leftVal > 0)
            {
                progressImg.fillAmount = 1;
                checkDown = true;
            }
            else if (leftVal < 0 && !checkDown && i != 0)
            {
                // Below the threshold, after an unreached slot, and not the first slot: empty bar.
                progressImg.fillAmount = 0;
                checkDown = false;
            }
            else
            {
                float per = 0;
                if (i > 0)
                {
                    // For example, thresholds 10 and 30 with value 20 give (20-10)/(30-10) = 0.5.
                    // A value exactly at the threshold gives 1, which counts as reached.
                    per = (value - (float)data[i - 1]._unlockConditions) / ((float)data[i]._unlockConditions - data[i - 1]._unlockConditions);
                    progressImg.fillAmount = per;

                    int curVal = data[i - 1]._dropNum;
                }
                else
                {
                    // The first slot measures from zero: value 5 of 10 gives 0.5.
                    per = value / (float)data[i]._unlockConditions;
                    progressImg.fillAmount = per;
                }
                checkDown = per >= 1;
            }
            progressText.textSet(data[i]._dropNum.ToString());
            _progressItems[i].SetActive(true);
            GameObject openGo = _progressItems[i].transform.Find("open").gameObject;
            GameObject closeGo = _progressItems[i].transform.Find("close").gameObject;
            if(openGo)
                openGo.SetActive(checkDown);
            if(closeGo)
                closeGo.SetActive(!checkDown);
        }

        // Hides slots that have no threshold.
        for (int i = data.Length; i < _progressItems.Length; ++i)
        {
            _progressItems[i].SetActive(false);
        }
    }
}
