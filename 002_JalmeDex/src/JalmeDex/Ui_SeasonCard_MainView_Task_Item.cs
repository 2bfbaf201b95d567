/*
 * Draws one task row: it reads the task's save entry, writes the title, progress bar, progress
 * text and experience reward, and sets the row's UI state to finished, unfinished or award. A
 * group holds its tiers in _taskInfo and the saved _awardIndex is the last claimed tier, so the
 * row shows the next tier, held at the last one once every tier is claimed. Pressing the claim
 * button passes the group to the callback given in Init and then redraws the row from the updated
 * save.
 */
namespace JalmeDex
{
    using System;
    using CommonCode;
    using DataNet;
    using UnityEngine;
    using UnityEngine.UI;
    public class Ui_SeasonCard_MainView_Task_Item:MonoBehaviour
    {
        [SerializeField] CustomUiState _uiState;
        [SerializeField] Text _textName;
        [SerializeField] Image _progress;
        [SerializeField] Text _textProgress;
        [SerializeField] Text _textExp;
        [SerializeField] GameObject _btnAward;

        protected System.Action<SeasonCardTaskGroup> _onBtnAward;
        protected int _taskIndex;
        [HideInInspector]
        public SeasonCardTaskGroup _taskGroupInfo;
        protected SeasonCardTaskInfoEntity _taskSave;
        public string rCurState{get{return _uiState.rCurId;}}
        /// <summary>
        /// Next tier to claim; e.g. _awardIndex 0 means tier 1 is next.
        /// </summary>
        protected int TaskAwardIndex{get{return _taskSave._awardIndex+1;}}
        protected int CurTaskAmount{
            get{
                // Clamped to the last tier; e.g. with 3 tiers and _awardIndex 2 the index is
                // min(3,2)=2, so the row keeps the final target.
                int index=Ex.min(TaskAwardIndex,_taskGroupInfo._taskInfo.Length-1);
                return _taskGroupInfo._taskInfo[index]._taskAmount;
            }
        }
        public void Init(SeasonCardTaskGroup taskGroupInfo,Action<SeasonCardTaskGroup> onBtnAward){
            _taskGroupInfo=taskGroupInfo;
            _onBtnAward=onBtnAward;
            Refresh();
        }
        public void Refresh(){
            RefreshTaskSave();
            RefreshText();
            RefreshExpText();
        }
        protected void RefreshTaskSave(){
            _taskSave=SeasonCardSave.instance.GetTaskSave(_taskGroupInfo._taskId);
        }
        protected void RefreshText(){
            // With a target amount of 1 and a positive _taskRequire, the requirement itself
            // becomes the shown and measured target.
            if(CurTaskAmount==1 && _taskGroupInfo._taskRequire>0)
            {
                SetTitleText(_taskGroupInfo._taskRequire);
                SetProgressText(_taskSave._taskProgress,_taskGroupInfo._taskRequire);
            }
            else{
                SetTitleText(CurTaskAmount);
                SetProgressText(_taskSave._taskProgress,CurTaskAmount);
            }
        }
        protected void SetTitleText(int value){
            switch (_taskGroupInfo._taskType)
            {
                case Vals_Task.eTaskType.eqiupUpgradeQuality:{
                    // Quality tasks color the quality name, using _taskRequire as an index into
                    // the dark quality colors.
                    string reachQuality=$"<color=#{Ex.colorToStr(Vals.Inst._itemQuaColorDark[_taskGroupInfo._taskRequire])}>";
                    reachQuality+=Ex.local(((eItemQuality)_taskGroupInfo._taskRequire).ToString())+"</color>";       
                    Ex.textSet(_textName,string.Format(Ex.local("ui_task_"+_taskGroupInfo._taskType),CurTaskAmount,reachQuality),LangPack.rFontL);
                }break;
                case Vals_Task.eTaskType.upgradeRune:
                case Vals_Task.eTaskType.upgradeEquip:
                case Vals_Task.eTaskType.upgradeWeaponEquip:
                case Vals_Task.eTaskType.upgradeArmourEquip:{
                    Ex.textSet(_textName,string.Format(Ex.local("ui_task_"+_taskGroupInfo._taskType),CurTaskAmount,_taskGroupInfo._taskRequire),LangPack.rFontL);
                }break;
                case Vals_Task.eTaskType.arenaRank:{
                    // Arena rank tasks build the localization key from the passed value, not from
                    // CurTaskAmount.
                    Ex.textSet(_textName,string.Format(Ex.local("ui_task_"+_taskGroupInfo._taskType),Ex.local("ui_arenaRank"+value)),LangPack.rFontL);
                }break;
                case Vals_Task.eTaskType.elementResistance:{
                    Ex.textSet(_textName,string.Format(Ex.local("ui_task_"+_taskGroupInfo._taskType),_taskGroupInfo._taskRequire),LangPack.rFontL);
                }break;
                default:
                    Ex.textSet(_textName,string.Format(Ex.local("ui_task_"+_taskGroupInfo._taskType),value),LangPack.rFontL);
                    break;
            }
             _textName.MyBestFit();
        }

        protected void SetProgressText(int curValue,int maxValue){
            // Progress is capped at the target, so the bar never passes full and the text never
            // shows more than the target.
            curValue=Ex.min(curValue,maxValue);
            float value=(float)curValue/maxValue;
            _progress.fillAmount=value;
            string curValueStr,MaxValueStr;
            if(_taskGroupInfo._taskType==Vals_Task.eTaskType.roleScoreHit){
                // roleScoreHit values are shown as percentages.
                curValueStr=curValue+"%";
                MaxValueStr=maxValue+"%";
            }
            else{
                curValueStr=curValue.ToString();
                MaxValueStr=maxValue.ToString();
            }
            Ex.textSet(_textProgress,curValueStr+"/"+MaxValueStr);
             _textProgress.MyBestFit();
            // Rows with tiers left and the weekly cap not reached are finished when progress meets
            // the target, otherwise unfinished; rows with every tier claimed or the weekly cap
            // reached show award.
            if(TaskAwardIndex<_taskGroupInfo._taskInfo.Length&&SeasonCardSave.Data._awardData._weekGetExp<SingletonConfig<SeasonCardConfig>.instance.rData._awardData._weekGetExpMax){
                bool finished= curValue>=maxValue;
                _uiState.Change(finished?"finished":"unfinished");
            }
            else{
                _uiState.Change("award");
            }
            // At max level or the weekly cap the claim button is hidden.
            if(SeasonCardSave.Data._awardData._lv>=SingletonConfig<SeasonCardConfig>.instance.rData._awardData._maxLv ||SeasonCardSave.Data._awardData._weekGetExp>=SingletonConfig<SeasonCardConfig>.instance.rData._awardData._weekGetExpMax){
                _btnAward.SetActive(false);
            }
        }
        public void RefreshExpText(){
            int index=Ex.min(TaskAwardIndex,_taskGroupInfo._taskInfo.Length-1);
            Ex.textSet(_textExp,$"X{_taskGroupInfo._taskInfo[index]._taskExp}");
        }
        /// <summary>
        /// The callback runs first so the redraw reads the save after the claim.
        /// </summary>
        public void BtnAward(){
            _onBtnAward?.Invoke(_taskGroupInfo);
            Finish();
        }
        public void Finish(){
            Refresh();
        }
    }
}
