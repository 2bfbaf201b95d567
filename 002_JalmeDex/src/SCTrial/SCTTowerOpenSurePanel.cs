/*
 * One confirmation panel per task type, filled from a tower and a floor. Show formats the tower's
 * task description with two colours and a parameter string and sets the tower's name. It then
 * looks up the affix prefab at the tower's affixIndex and takes its description from an ASCTAffix,
 * a Game_RoleBuff or a Game_RoleSkill, checked in that order. OK reports true and close reports
 * false to the callback the canvas supplied.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SCTrial
{
    public class SCTTowerOpenSurePanel : MonoBehaviour
    {
        public Text nameTxt;
        public Text buffTxt;
        public Text desTxt;

        public Color timeColor;
        public Color valueColor;
        
        public SCTrialTaskType taskType;

        private Action<bool> _onHide;

        public void Show(int floor,SCTrialTower tower,Action<bool> onHide)
        {
            _onHide = onHide;
            gameObject.SetActive(true);
            var desTxtStr = tower.GetTaskDes(floor, out var paramStr);
            var timeColorStr = "#" + ColorUtility.ToHtmlStringRGBA(timeColor);
            var valueColorStr = "#" + ColorUtility.ToHtmlStringRGBA(valueColor);
            // GetTaskDes returns a format string: {0} takes the time colour, {1} the value colour
            // and {2} the parameter text. For example, a pure red timeColor becomes "#FF0000FF" in
            // {0}.
            desTxtStr = string.Format(desTxtStr, timeColorStr,valueColorStr,paramStr);
            desTxt.text = desTxtStr;
            var nameStr = Ex.local(tower.rGameName);
            nameTxt.text = nameStr;
            var buffGo = SingletonConfig<SCTrialConfig>.instance.affixSet.towerAffixes[tower.affixIndex].loaded;
            string buffStr = null;
            var affix =buffGo.GetComponent<ASCTAffix>();
            if (affix != null)
            {
                buffStr = Ex.local(affix.rDesc);
            }
            else
            {
                var buff = buffGo.GetComponent<JalmeDex.Game_RoleBuff>();
                if (buff != null)
                {
                    buffStr = Ex.local(buff.rDesc);
                }
                else
                {
                    var skill = buffGo.GetComponent<JalmeDex.Game_RoleSkill>();
                    if (skill != null)
                    {
                        buffStr = Ex.local(skill.rDesc);
                    }
                }
            }

            // When none of the three components is found, buffStr stays null and the buff line is
            // hidden.
            if(buffStr!=null) 

            {
                buffTxt.gameObject.SetActive(true);
                buffTxt.text = buffStr;
            }
            else
            {
                buffTxt.gameObject.SetActive(false);
                buffTxt.text = buffStr;
            }
        }

        public void UI_OKBttClick()
        {
            _onHide?.Invoke(true);
            // After the callback runs, sendGa is called with "game", "SCTrial_Tower", the
            // displayed tower name, and the server name and role id joined by "_".
            JalmeDex.Game_ExFunc.sendGa("game","SCTrial_Tower", nameTxt.text,JalmeDex.Ex_DataNetOp.getServerName() + "_" + JalmeDex.Game_SaveLoad.rwRoleId);
        }
        
        public void UI_CloseBttClick()
        {
            _onHide?.Invoke(false);
        }
    }
}
