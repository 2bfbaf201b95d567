/*
 * Shows the S6 ore-rate activity each time it is enabled: the bonus multiplier as a whole
 * percentage, and the activity's month.day span, formatted into a localized template and fitted to
 * the text box.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

public class Ui_S6OreRateActivity : MonoBehaviour
{
    [SerializeField] private Text _rate;
    [SerializeField] private Text _textTime;

    
    public void OnEnable()
    {
        // The cast truncates, so an _addMul of 0.255 shows +25%.
        _rate.textSet(string.Format("+{0}%", (int)(Vals_GameActivity.Inst.rS6OreRateCfg._addMul*100)));
        
        JalmeDex.Game_ActivityS6OreRate activityData = Vals_GameActivity.Inst.rS6OreRateCfg;
        var start = DateTime.Parse(activityData._startTime );
        var startStr = start.Month +"."+ start.Day;
        // Shows the day before _endTime, so an end on month 3 day 10 displays as 3.9.
        var endTime = DateTime.Parse(activityData._endTime).AddDays(-1);
        var endStr = endTime.Month + "." + endTime.Day;
        _textTime.textSet(String.Format(Ex.local("ui_newYearTime"), startStr, endStr), LangPack.rFontS);
        TextBestFitExtention.MyBestFit(_textTime);
    }
}
