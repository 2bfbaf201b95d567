/*
 * Lists the season card's daily or weekly tasks and lets the player claim task experience one task
 * at a time or all at once. It keeps the experience bar, the red dot and the parent's claim-all
 * button in step with the claims. Each refresh first re-evaluates task progress through Vals_Task,
 * then fills a reused pool of rows from config and orders them claimable first, then unfinished,
 * then already rewarded. Claims go through SeasonCardSave, followed by a save and an experience
 * bar redraw. While running it watches server time and runs the daily reset and a redraw once the
 * server day passes the last reset.
 */
namespace JalmeDex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using CommonCode;
    using DataNet;
    using UnityEngine;

    public class Ui_SeasonCard_MainView_Task:Ui_SeasonCard_MainView_Child
    {
        [SerializeField] Ui_SeasonCard_MainView_Exp _uiExp;
        [SerializeField] Ui_SeasonCard_MainView_Task_Item _item;
        [SerializeField] CustomUiState _leftBtnState;
        [SerializeField] RectTransform _content;
        [SerializeField] GameObject _redState;
        /// <summary>
        /// Which tab is shown; BtnGetAll and the daily-reset refresh use it to pick the config
        /// list.
        /// </summary>
        bool _isDayTask;
        /// <summary>
        /// Pool of rows cloned from the _item template and reused across tabs; rows beyond the
        /// current config count stay hidden.
        /// </summary>
        List<Ui_SeasonCard_MainView_Task_Item> _items=new List<Ui_SeasonCard_MainView_Task_Item>();

        void Start()
        {
            _item.gameObject.SetActive(false);
        }
        /// <summary>
        /// Each enable starts on the daily tab and starts the daily reset watcher.
        /// </summary>
        void OnEnable()
        {
            _uiExp.Init();
            _leftBtnState.Change("dayTask");
            RefreshItem();
            StartCoroutine(coCheckResetD());
        }
        void OnDisable()
        {
            // The claim-all button belongs to the parent view, so it is hidden when this tab is
            // disabled.
            onShowGetAllBtn?.Invoke(false);
        }
        public void RefreshItem(bool isDayTask=true){
            Vals_Task.Inst.CheckEvent(true);
            _isDayTask=isDayTask;
            foreach(Ui_SeasonCard_MainView_Task_Item item in _items){
                item.gameObject.SetActive(false);
            }
            SeasonCardTaskGroup[] cfgs= isDayTask?SingletonConfig<SeasonCardConfig>.instance.rData._taskData._dayTask:SingletonConfig<SeasonCardConfig>.instance.rData._taskData._weekTask;
            int canAwardAmount=0;
            int NoFinishAmount=0;
            int finishedAmount=0;
            // Rows are inserted so the list holds finished (claimable) rows, then unfinished, then
            // award. Example: states award, finished, unfinished, finished give A, then F1 A, then
            // F1 U A, then F1 F2 U A. Rows in any other state are left out and keep their place.
            List<Ui_SeasonCard_MainView_Task_Item> scortItems=new List<Ui_SeasonCard_MainView_Task_Item>();
            for (int i = 0; i < cfgs.Length; i++)
            {
                if(_items.Count<=i){
                    var item=Instantiate(_item,_item.transform.parent);
                    _items.Add(item);
                }
                _items[i].Init(cfgs[i],TaskAward);
                _items[i].gameObject.SetActive(true);
                if(_items[i].rCurState=="award"){
                    scortItems.Insert(canAwardAmount+NoFinishAmount+finishedAmount,_items[i]);
                        finishedAmount++;
                }
                else if(_items[i].rCurState=="finished"){
                    scortItems.Insert(canAwardAmount,_items[i]);
                    canAwardAmount++;
                }
                else if(_items[i].rCurState=="unfinished"){
                    scortItems.Insert(canAwardAmount+NoFinishAmount,_items[i]);
                    NoFinishAmount++;
                }
            }
            // Claim-all is offered only when the level is below max, weekly exp is below the cap
            // and at least one row is claimable.
            bool isShowGetAll=SeasonCardSave.Data._awardData._lv<SingletonConfig<SeasonCardConfig>.instance.rData._awardData._maxLv &&SeasonCardSave.Data._awardData._weekGetExp<SingletonConfig<SeasonCardConfig>.instance.rData._awardData._weekGetExpMax;
            onShowGetAllBtn?.Invoke(isShowGetAll&&canAwardAmount>0);
            // Sibling order of the transforms decides display order in the layout.
            for (int i = 0; i < scortItems.Count; i++)
            {
                scortItems[i].transform.SetSiblingIndex(i);
            }
            // Scroll content is moved back to the top after each refresh.
            var pos= _content.anchoredPosition;
            pos.y=0;
            _content.anchoredPosition=pos;
        }
        /// <summary>
        /// FulfilTask must succeed first; the tier index read after it is the one just claimed, and
        /// that tier's exp is logged, added and saved.
        /// </summary>
        protected void TaskAward(SeasonCardTaskGroup taskCfg){
            if(SeasonCardSave.instance.FulfilTask(taskCfg._taskId)){
                var taskSave=SeasonCardSave.instance.GetTaskSave(taskCfg._taskId);
                Ex_DataNetOp.SendGameLog(LogTag.Resource,"领取通行证任务积分",$"{taskCfg._taskId};{taskCfg._taskInfo[taskSave._awardIndex]._taskExp}");
				SeasonCardSave.instance.AddExp(taskCfg._taskInfo[taskSave._awardIndex]._taskExp);
				Game_SaveLoad.save();
                _uiExp.AddExpTween();
                // Once the level or weekly cap is reached every row is refreshed, which hides
                // their claim buttons, and claim-all is hidden.
                if(SeasonCardSave.Data._awardData._lv>=SingletonConfig<SeasonCardConfig>.instance.rData._awardData._maxLv
                ||SeasonCardSave.Data._awardData._weekGetExp>=SingletonConfig<SeasonCardConfig>.instance.rData._awardData._weekGetExpMax){
                    foreach(Ui_SeasonCard_MainView_Task_Item item in _items){
                        item.Refresh();
                    }
                    onShowGetAllBtn?.Invoke(false);
                }
                CheckRedState();
            }
        }
        public void BtnDayTask(){
            _leftBtnState.Change("dayTask");
            RefreshItem();
        }
        public void BtnWeekTask(){
            _leftBtnState.Change("weekTask");
            RefreshItem(false);
        }
        /// <summary>
        /// For each group on the current tab, it calls FulfilTask once per remaining tier until one
        /// fails, adding that tier's exp. The total then goes into one AddExp and one save.
        /// Example: tiers worth 10, 20 and 30 exp with tier 0 claimed and progress enough only for
        /// tier 1 give 20.
        /// </summary>
        public override void BtnGetAll(){
            int totalExp=0;
            SeasonCardTaskGroup[] taskCfgs=_isDayTask?SingletonConfig<SeasonCardConfig>.instance.rData._taskData._dayTask:SingletonConfig<SeasonCardConfig>.instance.rData._taskData._weekTask;
            List<Ui_SeasonCard_MainView_Task_Item> items=new List<Ui_SeasonCard_MainView_Task_Item>();
            foreach (SeasonCardTaskGroup cfg in taskCfgs)
            {
                var saveData=SeasonCardSave.instance.GetTaskSave(cfg._taskId);
                if(saveData._awardIndex+1<cfg._taskInfo.Length){
                    for (int i = saveData._awardIndex+1; i < cfg._taskInfo.Length; i++)
                    {
                        if(SeasonCardSave.instance.FulfilTask(saveData._taskId)){
                            // Each row is collected once however many tiers it claimed, so it
                            // refreshes a single time.
                            var item=_items.Find(val=>val._taskGroupInfo._taskId==cfg._taskId);
                            totalExp+=cfg._taskInfo[i]._taskExp;
                            if(items.Contains(item)==false)
                                items.Add(item);
                        }
                        else{
                            break;
                        }
                    }
                }
            }
            foreach (Ui_SeasonCard_MainView_Task_Item item in items)
            {
                item.Finish();
            }
            SeasonCardSave.instance.AddExp(totalExp);
            Game_SaveLoad.save();
            _uiExp.AddExpTween();
            _redState.SetActive(false);
            onShowGetAllBtn?.Invoke(false);
        }
        public override void Refresh()
        {
            
        }
        /// <summary>
        /// Polls every frame. TimeSpan.Days on the tick counts gives whole days, so a reset runs
        /// when the server day number exceeds that of the last reset. Afterwards the new last-reset
        /// value is read, so the reset does not repeat that day.
        /// </summary>
        IEnumerator coCheckResetD()
        {
            TimeSpan lastRestoreDate = TimeSpan.FromTicks(Game_SaveLoad.rwLastDailyReset);
            long sec=0;
            while (true)
            {
                TimeSpan nowTime=TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer);
                sec=nowTime.Seconds+nowTime.Minutes*60+nowTime.Hours*3600;
                sec=86400-sec;
                if (lastRestoreDate.Days < nowTime.Days)
                {
                    yield return null;
                    Game_SaveLoad.checkDailyReset();
                    Vals_Task.Inst.CheckEvent(true);
                    RefreshItem(_isDayTask);
                    _uiExp.Init();
                    lastRestoreDate = TimeSpan.FromTicks(Game_SaveLoad.rwLastDailyReset);
                }
                yield return null;
            }
        }
        /// <summary>
        /// The red dot follows SeasonCardSave; the claim-all button is told only when this object
        /// is active.
        /// </summary>
        public override bool CheckRedState()
        {
            var b =SeasonCardSave.instance.CheckTaskRedDotState();
            _redState.SetActive(b);
            if(gameObject.activeSelf){
                onShowGetAllBtn?.Invoke(b);
            }
            return b;
        }
    }
}
