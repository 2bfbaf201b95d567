/*
 * Drives the endless challenge screen: the player picks a floor group and a floor, picks event
 * modes, sees the entry cost and pays it, and the run starts. onInit must call RefreshData first,
 * because the card, group and level code all read _levelGroups. _curGroupIndex and _curNode are
 * set by RefreshGroup, BtnGroup, RefreshLevel and BtnNode, and PurchaseGo and ChallengeLevel then
 * read them. A normal start goes ui_btnGo → GetChallengeCost → PurchaseGo → confirmation box →
 * gold/gem purchase callbacks → ChallengeLevel → doChallengeByBlessRate, which calls _onOk and
 * destroys the screen. ChallengeBoss is a separate path that spends boss cards instead of
 * currency.
 */
using CommonCode;
using DataNet;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using Rewired;
using Season;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	/// <summary>
	/// The screen registers itself as Glb&lt;Ui_EndlessChallenge&gt;.Inst in onInit and clears that
	/// in ui_destroy, so at most one live instance is reachable through the global at a time.
	/// </summary>
	public class Ui_EndlessChallenge : Ui_Generic_ex
    {
        [SerializeField] private Text _textGold;
        [SerializeField] private Text _textGem;
        [SerializeField] private Image _cardItem;
        [SerializeField] private GameObject _freeBtnGo;
        [SerializeField] private GameObject _btnGo;
        [SerializeField] private Text _textFreeCount;
        [SerializeField] private GameObject _cost;
        [SerializeField] private GameObject _costBg;
        /// <summary>
        /// Index 0 is the background width when only one currency is shown and index 1 is the width
        /// when gold and gem are both shown, so at least two entries are needed.
        /// </summary>
        [SerializeField] private float[] _costBgWidth;
        [SerializeField] private Text _textChallengeGold;
        [SerializeField] private Text _textChallengeGem;
        [SerializeField] private Text _textDiscount;
        [SerializeField] private Text _textSelectEvent;
        [SerializeField] private SkeletonAnimation _eventAni;
        [SerializeField] private Ui_EndlessChallenge_EventItem _eventItem;
        [SerializeField] private Ui_EndlessChallenge_groupBtn _groupBtnItem;
        [SerializeField] private Ui_EndlessChallenge_Node[] _nodeBtns;
        [SerializeField] private Ui_EndlessChallenge_BossNode _nodeBoss;
        [SerializeField] private Ui_EndlessChallenge_BossPanel _bossPanel;
        [SerializeField] private Ui_EndlessChallenge_EventPanel _eventPanel;
        [SerializeField] private GameObject _msgBoxPanel;
        [SerializeField] private Text _msgBoxTextTitle;
        [SerializeField] private Text _msgBoxTextMsg;
        /// <summary>
        /// Index 0 colours the description text and index 1 colours the challenge confirmation
        /// text, so at least two entries are needed.
        /// </summary>
        [SerializeField] private Color[] _msgBoxTextMsgColor;
        [SerializeField] private GameObject _btnMultiple;
        [SerializeField] private GameObject _btnLockMultiple;
        [SerializeField] private Ui_EndlessChallenge_MultiplePanel _multiplePanel;
        [SerializeField] private Toggle _toggleIsAutoEnterSpaceRoom;
        /// <summary>
        /// Receives the chosen level and a boss flag: ChallengeBoss passes (level - 1, true), and
        /// doChallengeByBlessRate passes (level, false).
        /// </summary>
        private Action<int, bool> _onOk;
        private List<int[]> _levelData = new List<int[]>();
        /// <summary>
        /// Pool of cloned card images that are reused across refreshes; the pool grows only and is
        /// never shrunk.
        /// </summary>
        private List<Image> _cardList = new List<Image>();
        /// <summary>
        /// Each entry's x is the first floor and y is the boss floor of a group, as 1-based floor
        /// numbers; RefreshLevel subtracts 1 from both to get level indices.
        /// </summary>
        private Vector2Int[] _levelGroups;
        private List<Ui_EndlessChallenge_groupBtn> _groupBtns = new List<Ui_EndlessChallenge_groupBtn>();
        private Ui_EndlessChallenge_groupBtn _curGroupBtn;
        /// <summary>
        /// Index into both _levelGroups and _groupBtns, because the buttons are created in the same
        /// order as the groups.
        /// </summary>
        private int _curGroupIndex;
        /// <summary>
        /// Selected floor node; its _level drives the multiple-button gate and is the level passed
        /// to ChallengeLevel from every purchase path.
        /// </summary>
        private Ui_EndlessChallenge_Node _curNode;
        /// <summary>
        /// Action for the shared message box's OK button: it closes the box when the description is
        /// shown, and runs the purchase callback when a challenge is being confirmed.
        /// </summary>
        private Action _onMsgBoxOk;
        private List<Ui_EndlessChallenge_EventItem> _eventItemList = new List<Ui_EndlessChallenge_EventItem>();

        protected override void onInit()
        {
            base.onInit();

            //每天刷新赛季挑战次数
            Game_SaveLoad.checkDailyReset();
            RefreshCost();
            // RefreshData must run before RefreshCardCount and RefreshGroup, since both iterate
            // _levelGroups, which is null until then.
            RefreshData();
            RefreshCardCount();
            // RefreshGroup selects a group button through BtnSelect(true) and does not call
            // RefreshLevel itself.
            RefreshGroup();
            RefreshEvent();
            RefreshBtnCost();

            // All sub-panels start hidden and are opened only by their own button handlers.
            _bossPanel.gameObject.SetActive(false);
            _eventPanel.gameObject.SetActive(false);
            _msgBoxPanel.gameObject.SetActive(false);
            _multiplePanel.gameObject.SetActive(false);

            bool isFreeTimes = Game_SaveLoad.rIsFreeEndlessTimes();
            _freeBtnGo.gameObject.SetActive(isFreeTimes);
            if (isFreeTimes)
            {
                // The cost tier with zero gold is taken as the free tier, and its _count is the
                // base free limit; e.g. _count 5 with rwEndlessTimes 2 gives leftTimes 3.
                EndlessChallengeConsumeCfg_Sct sct = Vals.Inst._exVals._endlessCost.find(val => val._goldCost == 0);
                ObscuredInt count = sct._count;
                int leftTimes = sct._count - Game_SaveLoad.rwEndlessTimes;
                //增加海神祭相关        
                if (Game_SaveLoad.rwPrivilegePackageSeasonLevelLv >= 1)
                {
                    // The privilege bonus raises both the limit and the remaining count; e.g.
                    // "(3/5)" with a bonus of 2 becomes "(5/7)".
                    int addCount = (int)PrivilegePackageIapConfig.instance.GetSeasonLevelPackageData(1)._value;
                    count += addCount;
                    leftTimes += addCount; 
                }
                //增加活动相关        
                WelfareActivity_Data freeData = Vals_GameActivity.Inst.rWelfareActivityCfg._data.find(val => val.rType == eWelfareActivityType.endlessLevelFreeCount);
                if (Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity && freeData != null)
                {
                    // The activity bonus is added to the shown total only; leftTimes keeps the
                    // value computed above.
                    count += freeData._count;
                }
                Ex.textSet(_textFreeCount, string.Format("({0}/{1})", leftTimes, count));
                _textFreeCount.MyBestFit();
            }
            // Exactly one of the free button and the paid button is visible, chosen by the same
            // isFreeTimes flag.
            _btnGo.gameObject.SetActive(!isFreeTimes);

            Glb<Ui_EndlessChallenge>.Inst = this;
            Game_ExFunc.cancelTimeCtrl(false);
            // A time scale of 0.0001 slows gameplay almost to a stop while the screen is open;
            // ui_destroy, ChallengeBoss and doChallengeByBlessRate set it back to 1.
            UnityEngine.Time.timeScale = 0.0001f;

            _toggleIsAutoEnterSpaceRoom.isOn = Game_SaveLoad.isAutoEnterSpaceRoom;
        }

        private void OnEnable()
        {
            // Each time the object is enabled, the multiple count is reset to 0 and the multiple
            // award is cleared, so ChallengeLevel counts a single run unless the count is set
            // again afterwards.
            Game_SaveLoad.rwEndlessMultipleNum = 0;
            Game_SaveLoad.ClearEndlessMultipleAward();
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
            // The global is cleared and the time scale is restored, so closing the screen without
            // starting a run still unpauses the game.
            Glb<Ui_EndlessChallenge>.Inst = null;
            Game_ExFunc.timeScaleSet(1);
        }

        public void setCallBack(Action<int, bool> onOk)
        {
            _onOk = onOk;
        }

        //刷新消耗
        public void RefreshCost()
        {
            //刷新拥有的货币数
            Ex.textSet(_textGold, Game_SaveLoad.rwGold.toKMBStr());
            // Both balances are shown in abbreviated K/M/B form.
            Ex.textSet(_textGem, Game_SaveLoad.rwGem.toKMBStr());
        }

        public void RefreshData()
        {
            _levelGroups = Vals.Inst._levels_endLessBoss._levelGroups;
        }

        public void RefreshCardCount()
        {
            // The template card stays hidden and only clones are shown; all pooled clones are
            // hidden first so that stale cards from a previous refresh disappear.
            _cardItem.gameObject.SetActive(false);
            int cardCount = 0;
            foreach (var card in _cardList)
            {
                card.gameObject.SetActive(false);
            }
            // One card is shown per group, keyed by the group's boss floor (y); a group whose boss
            // has no icon is skipped without using a pool slot, so the shown cards stay packed.
            foreach (var item in _levelGroups)
            {
                int bossLevel = item.y;
                int cardConut = Game_SaveLoad.getEndlessBossCardNum(bossLevel);

                Sprite icon = Vals.Inst._levels_endLessBoss.getIcon(bossLevel);
                if (icon == null) continue;

                // A new clone is made only when every pooled card is already in use.
                if (cardCount >= _cardList.Count)
                {
                    Image img = GameObject.Instantiate(_cardItem, _cardItem.transform.parent);
                    _cardList.Add(img);
                }
                _cardList[cardCount].gameObject.SetActive(true);
                _cardList[cardCount].sprite = icon;
                var uiText = _cardList[cardCount].uiText("textNum");
                Ex.textSet(uiText, string.Format("X{0}", cardConut));
                uiText.MyBestFit();
                cardCount++;
            }
        }

        public void RefreshGroup()
        {
            _groupBtnItem.gameObject.SetActive(false);
            // latestLevel is the highest floor reached; curLevel is the floor stored in runtime
            // data under "endlessLevel", or -1 when none is stored.
            int latestLevel = Game_SaveLoad.rwEndlessRecordLevel;
            int curLevel = (int)Game_GlbRtData.rGlbRtData("endlessLevel", -1);
            foreach (var item in _groupBtns)
            {
                item.gameObject.SetActive(false);
            }
            // Unlock rules: group 0 is always open; group i opens when latestLevel reaches its
            // first floor, or when latestLevel equals the previous group's boss floor and that
            // boss has been beaten at least once. Later iterations overwrite _curGroupIndex. E.g.
            // groups (1,10),(11,20),(21,30) with latest 15 and curLevel -1 select index 1; with
            // curLevel 5 they select index 0.
            for (int i = 0; i < _levelGroups.Length; i++)
            {
                bool isLock = true;
                if (i == 0)
                {//第一个组默认到达 可选中
                    // _curGroupIndex is reset to 0 on every call, so a stale selection never
                    // survives a refresh.
                    _curGroupIndex = 0;
                    isLock = false;
                }
                else if (latestLevel >= _levelGroups[i].x)
                {//当前层数大于等于组起始层 可选中
                    if (curLevel == -1)
                    {//默认选中当前组
                        _curGroupIndex = i;
                    }
                    else if (curLevel >= _levelGroups[i].x && curLevel <= _levelGroups[i].y)
                    {
                        _curGroupIndex = i;
                    }
                    isLock = false; ;
                }
                else if (latestLevel == _levelGroups[i - 1].y && Game_SaveLoad.getEndlessBossCompleteTimes(latestLevel) > 0)
                {//布带boss层数已挑战,也选中当前组
                    if (curLevel == -1)
                    {
                        _curGroupIndex = i;
                    }
                    isLock = false;
                }
                if (i >= _groupBtns.Count)
                {
                    Ui_EndlessChallenge_groupBtn curBtn = GameObject.Instantiate(_groupBtnItem, _groupBtnItem.transform.parent);
                    _groupBtns.Add(curBtn);
                }
                _groupBtns[i].Init(string.Format("{0}-{1}", _levelGroups[i].x, _levelGroups[i].y), i, false, isLock);
                _groupBtns[i].gameObject.SetActive(true);
            }
            // Assumes _levelGroups is non-empty; otherwise _groupBtns has no entry at
            // _curGroupIndex.
            _groupBtns[_curGroupIndex].BtnSelect(true);
        }

        public void RefreshLevel()
        {
            //当前层数
            int curLevel = (int)Game_GlbRtData.rGlbRtData("endlessLevel", -1);
            //最近挑战上的层数
            int newestLevel = Game_SaveLoad.rwEndlessRecordLevel;

            // Group bounds are turned into 0-based indices. E.g. group (11,20) gives begLevel 10
            // and bossLevel 19; the loop checks indices 11..18 and adds floors 12..19 unless the
            // index is a flow level, and 10 is added first.
            int bossLevel = _levelGroups[_curGroupIndex].y - 1;
            int begLevel = _levelGroups[_curGroupIndex].x - 1;

            //Boss层和之前的层
            List<int> _sortedLevels = new List<int>();
            _sortedLevels.Add(begLevel);
            // recentLevel falls back to begLevel. A node that equals curLevel is picked; otherwise
            // reached nodes (i < newestLevel) are picked when curLevel is -1 or equals bossLevel.
            // Because the loop runs upward, the highest qualifying node wins.
            int recentLevel = begLevel;
            for (int i = begLevel + 1; i < bossLevel; i++)
            {
                Data_Level levelData = Vals.Inst.getLevelByIndex(i);
                if (levelData._isFlowLevel) 
                    continue;
                _sortedLevels.Add(i + 1);
                if (curLevel == i + 1)
                {
                    recentLevel = i + 1;
                    continue;
                }
                if (i < newestLevel)
                {
                    if (curLevel == -1 || bossLevel == curLevel)
                    {//默认选中
                        recentLevel = i + 1;
                        continue;
                    }
                }
            }

            _sortedLevels.Sort();
            int count = _sortedLevels.Count;

            for (int i = 0; i < count; i++)
            {
                // Floors beyond the number of node buttons are dropped, and node buttons beyond
                // the floor count are not reinitialised here.
                if (_nodeBtns.Length > i)
                {
                    // A node is unlocked when its floor is at or below the record, and selected
                    // when it equals recentLevel.
                    _nodeBtns[i].Init(_sortedLevels[i], _sortedLevels[i] <= newestLevel, recentLevel == _sortedLevels[i]);
                    if (recentLevel == _sortedLevels[i])
                    {
                        _curNode = _nodeBtns[i];
                    }
                }
            }

            // The boss node gets the 1-based boss floor y, not the index used above.
            _nodeBoss.Init(_levelGroups[_curGroupIndex].y);

            int totalLevel = Vals.Inst.getTotalLevelCount();
            // The multiple button is locked when the selected floor plus 10 exceeds the record
            // (unless the record equals the total level count), or when no multiple uses remain.
            // E.g. with record 50, floor 41 gives 51 > 50 and stays locked, while floor 40 gives
            // 50 and unlocks if uses remain. BtnNode repeats this check.
            if ((_curNode._level + 10 > Game_SaveLoad.rwEndlessRecordLevel && totalLevel != Game_SaveLoad.rwEndlessRecordLevel)
                || Game_SaveLoad.rwEndlessMultipCount <= 0)
            {
                _btnMultiple.gameObject.SetActive(false);
                _btnLockMultiple.gameObject.SetActive(true);
            }
            else
            {
                _btnMultiple.gameObject.SetActive(true);
                _btnLockMultiple.gameObject.SetActive(false);
            }
        }

        public void BtnGroup(int groupIndex, Ui_EndlessChallenge_groupBtn btn)
        {
            // Deselects the previous group button before RefreshLevel rebuilds the floor nodes for
            // the new group.
            if (_curGroupBtn)
            {
                _curGroupBtn.BtnSelect(false);
            }
            _curGroupBtn = btn;
            _curGroupIndex = groupIndex;
            RefreshLevel();
        }

        public void BtnNode(Ui_EndlessChallenge_Node node)
        {
            if (_curNode)
            {
                _curNode.BtnSelect(false);
            }
            _curNode = node;
            int totalLevel = Vals.Inst.getTotalLevelCount();
            // Same multiple-button gate as at the end of RefreshLevel, re-run for the newly
            // clicked floor.
            if ((_curNode._level + 10 > Game_SaveLoad.rwEndlessRecordLevel && totalLevel != Game_SaveLoad.rwEndlessRecordLevel)
                || Game_SaveLoad.rwEndlessMultipCount <= 0)
            {
                _btnMultiple.gameObject.SetActive(false);
                _btnLockMultiple.gameObject.SetActive(true);
            }
            else
            {
                _btnMultiple.gameObject.SetActive(true);
                _btnLockMultiple.gameObject.SetActive(false);
            }
        }

        public void ui_btnGo()
        {
            ObscuredInt gold;
            int gem;
            // The cost is recomputed at click time from the current event modes and counters, so
            // it matches what RefreshBtnCost last displayed only if nothing changed in between.
            GetChallengeCost(out gold, out gem);
            PurchaseGo(gold, gem, null);
        }

        public void PurchaseGo(ObscuredInt gold, int gem, Action onSucceed)
        {
            // The charge-and-start logic is deferred: the confirmation box's OK runs it, or it
            // runs at once when both costs are zero.
            Action callBack = () =>
            {
                // The bless rate starts from the base rate, and each Bless entry in the selected
                // modes adds its own rate; e.g. base 1.0 plus two Bless entries of 0.5 gives 2.0.
                float blessRate = Vals_Season.Inst.endlessModSet.GetBaseRate(EndlessEventMod.Bless);
                //选中的无尽模式把祝福的倍率也加上去
                foreach (var item in Game_SaveLoad.rwEndlessEventModes)
                {
                    var tempMode = Vals_Season.Inst.endlessModSet.GetMode(item);
                    if (item == EndlessEventMod.Bless)
                    {
                        blessRate = blessRate + tempMode.rate;
                    }
                }

                // When CheckPurchase passes, gold is charged first and gem second. Each purchase's
                // callback chains into the next, so the level starts only inside the last
                // successful callback.
                if (CheckPurchase(gem, gold))
                {
                    if (gold > 0)
                    {
                        Game_ExFunc.goldPurchase(gold, () =>
                        {
                            if (gem > 0)
                            {
                                Game_ExFunc.gemPurchase(gem, () =>
                                {   
                                    ChallengeLevel(_curNode._level, blessRate, onSucceed);
                                });
                            }
                            else
                            {
                                ChallengeLevel(_curNode._level, blessRate, onSucceed);
                            }
                        }, GA_itemType.fightEndless, string.Format("x{0}", blessRate));
                    }
                    else
                    {
                        if (gem > 0)
                        {
                            Game_ExFunc.gemPurchase(gem, () =>
                            {
                                ChallengeLevel(_curNode._level, blessRate, onSucceed);
                            });
                        }
                        else
                        {
                            ChallengeLevel(_curNode._level, blessRate, onSucceed);
                        }
                    }
                }
                else
                {
                    // When both currencies are needed and the check fails, nothing is charged; a
                    // lack-of-gem box offers the shop and the method returns without starting a
                    // level.
                    if (gem > 0 && gold > 0)
                    {
                        Game_ExFunc.popMsgBox("ui_msgBox_title_gemPurchase", "ui_msgBox_msg_lackGem", "ok",
                        false, () =>
                        {
                            Ui_Generic._opOnInterrupt?.Invoke();
                            Glb<Ui_Battle>.Inst.ui_btnShop(1);
                        });
                        return;
                    }
                    // When only one currency is needed and the check fails, that single purchase
                    // is still attempted, and its callback starts the level.
                    if (gem > 0)
                    {
                        Game_ExFunc.gemPurchase(gem, () =>
                        {
                            ChallengeLevel(_curNode._level, blessRate, onSucceed);
                        });
                    }
                    else if (gold > 0)
                    {
                        Game_ExFunc.goldPurchase(gold, () =>
                        {
                            ChallengeLevel(_curNode._level, blessRate, onSucceed);
                        }, GA_itemType.fightEndless, string.Format("x{0}", blessRate));
                    }
                    else
                    {
                        ChallengeLevel(_curNode._level, blessRate, onSucceed);
                    }
                }
            };
            // The confirmation box appears only when gold or gem is nonzero.
            if (gold != 0 || gem != 0)
            {
                ShowChallengeMsgBox(gold, gem, callBack);
            }
            else
            {
                callBack.Invoke();
            }
        }

        public void ChallengeBoss(int level)
        {
            //设置普通无尽的Buff为空
            Game_SaveLoad.IsUseEndlessEventModes = false;
            //保存boss进度
            Game_SaveLoad.addEndlessBossCardNum(level, -Vals.Inst._levels_endLessBoss.getNeeds(level), true);
            Game_GlbRtData.removeGlbRtData("endlessLevel");
            // The stored level is level - 1, while ChallengeLevel stores its level unchanged.
            Game_GlbRtData.addGlbRtData("endlessLevel", level - 1);
            Game_ExFunc.timeScaleSet(1);
            _onOk?.Invoke(level - 1, true);
            Ex_DataNetOp.SendGameLog(LogTag.Process, "赛季挑战Boss", level.ToString());
            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.seasonChallenges, 0, -1, 1);
            // The screen destroys itself right after handing off, so the caller of _onOk owns what
            // happens next.
            gameObject.safeDestory();
        }

        //挑战赛季楼层
        public void ChallengeLevel(int level, float blessRate, Action onSucceed)
        {
            if (onSucceed != null)
            {
                // onSucceed runs before any counters or runtime data change.
                onSucceed.Invoke();
            }
            SeasonDataOp.rwIsNewEndlessRecord = false;
            Game_SaveLoad.IsUseEndlessEventModes = true;
            // Used times grow by 1 plus the multiple count; e.g. a multiple count of 2 adds 3.
            Game_SaveLoad.rwEndlessTimes += 1 + (int)Game_SaveLoad.rwEndlessMultipleNum;
            // leftTimes here is the number of event-mode charges for this start: modes × runs.
            // E.g. 3 modes at multiple 1 gives 6.
            int leftTimes = Game_SaveLoad.rwEndlessEventModes.Count * (1 + (int)Game_SaveLoad.rwEndlessMultipleNum);

            //海神祭 购买一次增加一些挑战无尽免费次数
            if (Game_SaveLoad.rwPrivilegePackageSeasonLevelLv >= 2)
            {
                // At privilege level 2 or higher, the fire-day pool absorbs charges first: with 6
                // charges and a pool of 4, leftTimes becomes 2, and the pool is reduced by the
                // full 6.
                int costLeftTimes = leftTimes;
                leftTimes = CommonCode.Ex.max(leftTimes - Game_SaveLoad.rwFireDayEndlessCount, 0);
                Game_SaveLoad.rwFireDayEndlessCount -= costLeftTimes;
            }

            // The remaining charges are taken from the daily count only while that count is
            // positive.
            if (Game_SaveLoad.rwDayEndlessCount > 0)
                Game_SaveLoad.rwDayEndlessCount -= leftTimes;

            if (Game_Level.rwInst.rPlayer)
            {
                Game_Level.rwInst.rPlayer.isCanRevive = true;
            }
            //活动相关
            if (Vals_GameActivity.Inst.rDamageActivitiesCfg.rIsStartingActivity)
            {
                Vals_GameActivity.Inst.rDamageActivitiesCfg.rwIsGenChristmasMon = true;
                // During the damage activity, the activity's pre-load handler is subscribed to the
                // level-load event; both activity flags are then reset on every start.
                Game_Level.onBeforeLoadLevelEvent += Vals_GameActivity.Inst.rDamageActivitiesCfg.OnBeforeLoadLevelInActivityEvent;
            }
            Vals_GameActivity.Inst.rDamageActivitiesCfg._isHaveActiviyEvent = false;
            Vals_GameActivity.Inst.rDamageActivitiesCfg._isExecuteActiviyEvent = false;
           
            Game_GlbRtData.removeGlbRtData("endlessLevel");
            // The chosen floor is stored as the current endless level, which RefreshGroup and
            // RefreshLevel read the next time the screen opens.
            Game_GlbRtData.addGlbRtData("endlessLevel", level);

            doChallengeByBlessRate(blessRate, level);        
        }

        private void doChallengeByBlessRate(float blessRate, int level)
        {
            // The bless rate is stored and the time scale restored before _onOk is invoked.
            SeasonDataOp.rwEndLessBlessRate = blessRate;
            Game_ExFunc.timeScaleSet(1);
            _onOk?.Invoke(level, false);
            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.seasonChallenges, 0, -1, 1);
            Ex_DataNetOp.SendGameLog(LogTag.Action, "赛季挑战", "进入赛季楼层", LogScene.None, LogSourceType.None, null, false);
            // The analytics event groups floors by tens (floor 37 sends "3") and ends with a flag
            // for whether the record is at least 500.
            Game_ExFunc.sendGa("game", new string[] { "SeasonLevelChallenge", (level / 10).ToString(), Game_SaveLoad.rMainEquipType.ToString() + "," + Game_SaveLoad.rMainWpName
                , string.Format("{0}_{1}_{2}_{3}", Ex_DataNetOp.getServerName(), Game_SaveLoad.rwRoleId, Game_SaveLoad.rwRoleLv, Game_SaveLoad.rwEndlessRecordLevel >= 500) });
            gameObject.safeDestory();
        }

        //预览Boss信息
        public void ShowBossPanel(int bossLevel)
        {
            _bossPanel.Show(bossLevel);
        }

        //刷新挑战消耗
        public void RefreshBtnCost()
        {
            ObscuredInt gold;
            int gem;
            GetChallengeCost(out gold, out gem);
            // The cost block is hidden entirely when the run is free.
            if (gold == 0 && gem == 0)
            {
                _cost.gameObject.SetActive(false);
                return;
            }
            _textChallengeGold.gameObject.SetActive(gold > 0);
            _textChallengeGem.gameObject.SetActive(gem > 0);
            _textChallengeGold.textSet(gold.toKMBStr());
            _textChallengeGem.textSet(gem.toKMBStr());
            // The narrow width is used when only one currency shows, and the wide width when both
            // show.
            if (gold == 0 || gem == 0)
            {
                RectTransform transform = _costBg.transform as RectTransform;
                transform.sizeDelta = new Vector2(_costBgWidth[0], transform.sizeDelta.y);
            }
            else
            {
                RectTransform transform = _costBg.transform as RectTransform;
                transform.sizeDelta = new Vector2(_costBgWidth[1], transform.sizeDelta.y);
            }
            WelfareActivity_Data data = Vals_GameActivity.Inst.rWelfareActivityCfg._data.find(val => val.rType == eWelfareActivityType.endlessLevelEventGoldDerate);
            if (Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity && data != null)
            {
                // The discount label shows the activity percentage, e.g. "-20%", and is blank when
                // no discount activity is running.
                Ex.textSet(_textDiscount, string.Format("-{0}%", data._count));
            }
            else
            {
                Ex.textSet(_textDiscount, "");
            }
            _cost.gameObject.SetActive(true);
        }

        public void GetChallengeCost(out ObscuredInt gold, out int gem)
        {
            gold = 0;
            gem = 0;
            // Each selected mode is charged in order: fire-day free counts are used first, then
            // gold while daily counts remain, then gem. E.g. modes A, B, C with 1 fire-day count
            // and 1 daily count make A free, charge B in gold and charge C in gem.
            var level = Game_SaveLoad.rwEndlessEventModes;
            int dayCount = Game_SaveLoad.rwDayEndlessCount;
            int fireDayCount = Game_SaveLoad.rwFireDayEndlessCount;

            WelfareActivity_Data data = Vals_GameActivity.Inst.rWelfareActivityCfg._data.find(val => val.rType == eWelfareActivityType.endlessLevelEventGoldDerate);
            bool isNeedActivity = Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity && data != null;

            foreach (var item in level)
            {
                var mode = Vals_Season.Inst.endlessModSet.GetMode(item);
                if (fireDayCount > 0)
                {
                    fireDayCount -= 1;
                    continue;
                }
                if (dayCount <= 0)
                {
                    gem += mode.gem;
                    continue;
                }
                dayCount -= 1;
                ObscuredInt addGold = mode.gold;
                if (isNeedActivity)
                {
                    // The discount truncates toward zero; e.g. gold 99 at 15% off gives 84.15 →
                    // 84.
                    addGold = (int)(addGold * (100f - data._count) / 100.0f);
                }
                gold += addGold;
            }

            // When no free run is left, an entry fee is added: the first tier whose _count exceeds
            // the used times (minus the privilege bonus) is taken, or the last tier if none does.
            // E.g. tier counts 5, 10, 20 with 7 used times pick the second tier. This relies on
            // tiers being ordered by ascending _count.
            if (!Game_SaveLoad.rIsFreeEndlessTimes()) //如何不是是免费次数
            {
                int leftTimes = Game_SaveLoad.rwEndlessTimes;
                //海神祭 购买一次增加一些挑战无尽免费次数
                if (Game_SaveLoad.rwPrivilegePackageSeasonLevelLv >= 1)
                {
                    int addCount = (int)PrivilegePackageIapConfig.instance.GetSeasonLevelPackageData(1)._value;
                    leftTimes -= addCount;
                }

                for (int i = 0; i < Vals.Inst._exVals._endlessCost.Length; i++)
                {
                    if (Vals.Inst._exVals._endlessCost[i]._count > leftTimes || i == Vals.Inst._exVals._endlessCost.Length - 1)
                    {
                        ObscuredInt addGold = Vals.Inst._exVals._endlessCost[i]._goldCost;
                        if(isNeedActivity)
                        {
                            addGold = (int)(addGold * (100f - data._count) / 100.0f);
                        }
                        gold += addGold;
                        break;
                    }
                }
            }
        }

        //验证货币是否足够
        public bool CheckPurchase(int gem, int gold)
        {
            int shareGem = Game_SaveLoad.rwGem;
            // The value from isGoldEnough is subtracted from the gem balance, and the check fails
            // when what remains is below gem; e.g. 100 gems, value 30 and gem 80 give 70 < 80, so
            // false.
            ObscuredInt lackGold = (ObscuredInt)Game_ExFunc.isGoldEnough(gold);
            bool isCanPurchase = true;
            if ((shareGem - (int)lackGold) < gem)
            {
                isCanPurchase = false;
            }
            return isCanPurchase;
        }

        public void RefreshEvent(bool isNewAdd = false)
        {
            _eventItem.gameObject.SetActive(false);
            if (Game_SaveLoad.rwEndlessEventModes.Count > 0)
            {
                _textSelectEvent.gameObject.SetActive(false);
                // Once any mode is selected, all maxModeCount slots are shown: filled slots get
                // their mode, and the remaining slots get null.
                for (int i = 0; i < (int)Vals_Season.Inst.endlessModSet.maxModeCount; i++)
                {
                    if (i >= _eventItemList.Count)
                    {
                        var item = GameObject.Instantiate<Ui_EndlessChallenge_EventItem>(_eventItem, _eventItem.transform.parent);
                        _eventItemList.Add(item);
                    }
                    Vals_EndlessEventMode eventMode = null;
                    if (Game_SaveLoad.rwEndlessEventModes.Count > i)
                    {
                        eventMode = Vals_Season.Inst.endlessModSet.GetMode(Game_SaveLoad.rwEndlessEventModes[i]);
                    }

                    // With isNewAdd, only the slot holding the last-added mode is flagged as new.
                    _eventItemList[i].Init(eventMode, i + 1, isNewAdd && Game_SaveLoad.rwEndlessEventModes.Count == i + 1);
                    _eventItemList[i].gameObject.SetActive(true);
                }
            }
            else
            {
                // With no modes selected, the hint text shows and every pooled row is hidden.
                _textSelectEvent.gameObject.SetActive(true);
                foreach (var item in _eventItemList)
                {
                    item.gameObject.SetActive(false);
                }
            }          
        }

        public void AddEvent(Vals_EndlessEventMode mode)
        {         
            var currMode = Game_SaveLoad.rwEndlessEventModes;
            // The list is modified and then assigned back through the property, so the setter runs
            // with the updated list; the cost displays are refreshed afterwards.
            currMode.Add(mode.mode);
            Game_SaveLoad.rwEndlessEventModes = currMode;

            RefreshEvent(true);
            _eventPanel.RefreshItemCost();
            RefreshBtnCost();
        }

        public void SubEvent(Vals_EndlessEventMode mode)
        {
            var currMode = Game_SaveLoad.rwEndlessEventModes;
            // Remove drops only the first matching entry when the mode appears more than once.
            currMode.Remove(mode.mode);
            Game_SaveLoad.rwEndlessEventModes = currMode;
            RefreshEvent();
            _eventPanel.RefreshItemCost();
            RefreshBtnCost();
        }

        public void BtnShowEvent()
        {
            _eventPanel.Show();
        }

        public void BtnShowDescPanel()
        {
            _msgBoxPanel.gameObject.SetActive(true);
            _msgBoxTextTitle.textSetLocal("ui_endlessChallenge_descTitle");
            _msgBoxTextMsg.textSetLocal("ui_endlessChallenge_descMsg", LangPack.rFontS);

            // On the description box, OK simply closes the box.
            _onMsgBoxOk = BtnCloseDescPanel;
            _msgBoxTextMsg.color = _msgBoxTextMsgColor[0];
        }

        public void ShowChallengeMsgBox(int gold, int gem, Action onOk)
        {
            _msgBoxPanel.gameObject.SetActive(true);
            _msgBoxTextTitle.textSetLocal("ui_btn_challenge");
            // The localized format takes gold as {0} and gem as {1}.
            _msgBoxTextMsg.textSet(string.Format(CommonCode.Ex.local("ui_endlessChallenge_msgBoxChallengeMsg"), gold, gem), LangPack.rFontS);
            // OK runs the purchase callback; this handler does not close the box.
            _onMsgBoxOk = onOk;
            _msgBoxTextMsg.color = _msgBoxTextMsgColor[1];
        }

        public void BtnMsgBoxOk()
        {
            _onMsgBoxOk?.Invoke();
        }

        public void BtnCloseDescPanel()
        {
            _msgBoxPanel.gameObject.SetActive(false);
        }

        public void BtnShowMutiple()
        {
            _multiplePanel .Show();
        }

        public void BtnLockMutiple()
        {
            // With no multiple uses left, the max-count tip is shown; otherwise the locked-floor
            // tip is shown.
            if (Game_SaveLoad.rwEndlessMultipCount <= 0)
            {
                Ex.showTip(CommonCode.Ex.local("tip_endlessChallenge_mutipleMaxCount"), Color.yellow);
                return;
            }
            Ex.showTip(CommonCode.Ex.local("tip_endlessChallenge_btnLockMutiple"), Color.yellow);

        }

        public void OnBtnToggle()
        {
            Game_SaveLoad.isAutoEnterSpaceRoom = _toggleIsAutoEnterSpaceRoom.isOn;

            // The setting is saved even when auto path-finding is off; the player only gets a tip
            // that both are needed.
            if (Game_SaveLoad.isAutoEnterSpaceRoom && !Game_SaveLoad.autoFindPath)
            {
                Ex.showTip(CommonCode.Ex.local("ui_tip_autoEnterNeedAutoPath"), Color.yellow);
            }

        }   
    }
}
