/*
 * Fills the welfare activity panel from the activity config: a numbered list of reward lines, the
 * activity time, then text fitting on all three labels.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Ui_WelfareActivity : MonoBehaviour
{
    [SerializeField] Text _textMsg;
    [SerializeField] Text _textTime;
    [SerializeField] Text _textDesc;

    public void Start()
    {
        var cfg =
 Vals_GameActivity.Inst.rWelfareActivityCfg;
        var c = "";
        var onlyLangIds = new List<string>();
        for (var i = 0; i < Vals_GameActivity.Inst.rWelfareActivityCfg._data.Length; i++)
        {
            // Entries without _onlyLangID use the localized template for their type, formatted
            // with their count.
            if (Ex.isNull(Vals_GameActivity.Inst.rWelfareActivityCfg._data[i]._onlyLangID))
            {
                c += string.Format("{0}、{1}\n", i + 1,
                    string.Format(Ex.local("ui_welfareActivity_" + Vals_GameActivity.Inst.rWelfareActivityCfg._data[i]._type),
                        Vals_GameActivity.Inst.rWelfareActivityCfg._data[i]._count));
            }
            else if (!onlyLangIds.Contains(Vals_GameActivity.Inst.rWelfareActivityCfg._data[i]._onlyLangID))
            {
                // Entries sharing an _onlyLangID show once; numbers follow the array index, so
                // entries 1 and 2 sharing an id plus a plain entry 3 print as 1 and 3.
                c = c + string.Format("{0}、", i + 1) + Ex.local(Vals_GameActivity.Inst.rWelfareActivityCfg._data[i]._onlyLangID) + "\n";
                onlyLangIds.Add(Vals_GameActivity.Inst.rWelfareActivityCfg._data[i]._onlyLangID);
            }

            
        }

        Ex.textSet(_textMsg, c);
        _textMsg.MyBestFit();

        Ex.textSet(_textTime, Vals_GameActivity.Inst.rWelfareActivityCfg.GetStrActivityTime());  
       
        _textTime.MyBestFit();
        _textDesc.MyBestFit();

    }

}
