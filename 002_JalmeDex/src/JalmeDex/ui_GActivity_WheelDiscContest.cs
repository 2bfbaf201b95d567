/*
 * Drives a dice-and-board activity screen: a roll moves the player around a ring of map cells,
 * where attack cells hit a boss and other cells grant items or timed buffs, and bringing the boss
 * past a stage threshold resets the board. BtnGo starts the coRun coroutine, which first works out
 * the dice points from the active buffs in coGetPoint, then lets LoadRunData settle the whole roll
 * against the saved state and save it before anything is animated. That pass leaves its results in
 * run fields: per-attack damage lists, map snapshots in _mapData, reset flags and lists of buffs
 * to tick down. coGetPointUi, coBattle, coMoveEnd, coEndRound and coReset then replay those
 * results as animation, working on display copies such as _bossHp and _atk. While _coRun is set,
 * most click handlers return at once, so the saved state and the replay cannot drift apart;
 * Refresh rebuilds every panel straight from the save data.
 */
namespace JalmeDex
{
    using Season2;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using DG.Tweening;
    using CommonCode;

    /// <summary>
    /// The canvas keeps two views of one roll: _saveData is moved to the final outcome in a single
    /// pass, while the run fields below hold the starting values plus everything the animations
    /// need to walk from start to finish.
    /// </summary>
    [Path("ui/Ui_GActivity_WheelDiscContest", true, true)]
    public class Ui_GActivity_WheelDiscContest : AComCanvas<Ui_GActivity_WheelDiscContest>
    {
        #region  _uiCtrls

        [SerializeField]
        Text _timeText;     //活动时间
        [SerializeField]
        Ui_GActivity_WheelDiscContest_PlayerInfo _playerInfo;   //玩家面板
        [SerializeField]
        Text _diceNumText;  //骰子数量
        [SerializeField]
        Text _highDiceNumText;   //高级骰子数量
        [SerializeField]
        Ui_GActivity_WheelDiscContest_Player _player;  //玩家
        [SerializeField]
        Ui_GActivity_WheelDiscContest_Boss _boss;   //Boss
        [SerializeField]
        RectTransform _startPoint;  //起始点
        /// <summary>
        /// Indexed by map cell, so _mapItems[i] shows entry i of each map array; RefreshRolePos
        /// also treats any player index outside this array's length as the start point.
        /// </summary>
        [SerializeField]
        Ui_GActivity_WheelDiscContest_MapItem[] _mapItems;  //地图格子
        [SerializeField]
        Color _mapAwardColor;   //奖励的地图颜色
        [SerializeField]
        Color _mapBuffColor;    //buff地图颜色
        [SerializeField]
        Color _mapDebuffColor;  //减益地图颜色
        [SerializeField]
        Color _mapAtkColor; //攻击地图颜色
        [SerializeField]
        Sprite _mapAtkIcon; //攻击地图icon
        [SerializeField]
        Text _bossHpText;   //boss血量
        [SerializeField]
        Image _bossHpProgress;  //boss血量进度条
        [SerializeField]
        Ui_GActivity_WheelDiscContest_BossAwardItem _bossAwardItem; //头奖信息
        [SerializeField]
        Text _cumulativeAwardText;  //累计使用次数奖励数量
        [SerializeField]
        SuperScrollView.LoopListView2 _loopListView;    //里程碑奖励分列表
        [SerializeField]
        Ui_GActivity_WheelDiscContest_BuffItem _buffItem;   //Buff小面板
        [SerializeField]
        Ui_GActivity_WheelDiscContest_BuffItem _debuffItem; //debuff小面板
        /// <summary>
        /// Looked up by matching id against the prop config id; the entry supplies the icon shown
        /// on buff items and on buff map cells.
        /// </summary>
        [SerializeField]
        BuffData[] _buffData;   //buff,debuff图标数据
        [SerializeField]
        RectTransform _diceChangeIcon;  //切换骰子的图标
        [SerializeField]
        RectTransform _btnDiceChange;   //切换骰子按钮
        [SerializeField]
        RectTransform _btnDiceCur;  //当前骰子指针
        [SerializeField]
        CustomUiState _diceChangeState; //切换骰子状态
        [SerializeField]
        GameObject _skipTaskBtn;    //快捷任务入口
        [SerializeField]
        CustomUiState _descPopBoxState; //说明弹窗状态
        [SerializeField]
        Text _descPopBoxTitle;  //title
        [SerializeField]
        Text _descPopBoxDesc;   //desc
        [SerializeField]
        Text _ruleDescText; //活动规则说明
        [SerializeField]
        GameObject _ruleView;   //活动规则界面
        [SerializeField]
        Ui_GActivity_WheelDiscContest_HighDiceSelectView _highDiceSelectView;   //高级筛子选择面板
        [SerializeField]
        Ui_GActivity_WheelDiscContest_DiceResultView _diceResultView;   //骰子结果
        [SerializeField]
        Ui_GActivity_WheelDiscContest_GetPropView _getPropView; //获得道具界面
        [SerializeField]
        RectTransform _centerRect;  //中心区域
        /// <summary>
        /// Indexed by the integer value of the configured UI skin enum in InitSkin, so it needs at
        /// least one entry per skin value that is used.
        /// </summary>
        [SerializeField]
        Color[] _bgXingXing;    //背景星星颜色
        [SerializeField]
        CustomUiState _uiState; //UI状态

        #endregion

        #region _base

        /// <summary>
        /// Flipped by ChangeDice; it picks which dice count BtnGo checks, which count LoadRunData
        /// decrements, and whether coGetPoint opens the manual selection view or rolls at random.
        /// </summary>
        bool _isHighDice;   //当前是否使用的高级骰子
        bool _isInit;   //是否初始化完成
        bool m_isPlayBgm;  //是否在播放音乐
        /// <summary>
        /// Replaced with a fresh copy in Refresh; during a roll LoadRunData changes it to the end
        /// state of the roll and saves it before the animations start.
        /// </summary>
        [SerializeField]
        WheelDiscContestSave _saveData; //本地存储数据快照
        /// <summary>
        /// Set while a FatalAtk buff is held; RefreshBuff sets it, so RefreshBuff must run before
        /// RefreshRoleProp for the crit-rate display to be right.
        /// </summary>
        bool _hasFatalRateMaxProp;  //是否有最大暴击率的道具
        /// <summary>
        /// Non-null from BtnGo until coRun reaches its end or a cancel path; OnDisable stops the
        /// coroutine and OnEnable clears the handle so the handlers are not left blocked.
        /// </summary>
        Coroutine _coRun;   //Run协程

        #endregion

        #region _run

        /// <summary>
        /// Sum of all dice faces after the DiceIsOne or DiceIsThree overrides, multiplied by
        /// _dicePower; it is the number shown on the result view.
        /// </summary>
        int _allDicePoint;  //骰子加起来的总点数
        /// <summary>
        /// Equals _allDicePoint unless a Stop buff is active, in which case it is 0 and the player
        /// stays in place.
        /// </summary>
        int _moveNum;   //移动的格数
        int[] _diceResul;   //骰子结果
        /// <summary>
        /// 1 by default; a PointsDouble buff sets it to at least 2, and DiceIsOne resets it to 1.
        /// </summary>
        int _dicePower; //骰子结果倍率
        //普攻数据
        int _gridAtkDamage; //普攻造成的数值
        bool _gridAtkIsCritical;    //普攻是否是暴击
        float _gridAtkPower;    //普攻暴击倍率
        /// <summary>
        /// The four _gridAtk lists are parallel, one entry per attack cell crossed, in crossing
        /// order; coBattle reads them with its own attack counter as it reaches each attack cell.
        /// </summary>
        List<int> _gridAtkDamages = new List<int>();    //每次普攻造成的数值
        List<bool> _gridAtkCriticals = new List<bool>();    //每次普攻是否是暴击
        List<float> _gridAtkPowers = new List<float>();     //每次普攻暴击倍率
        /// <summary>
        /// For each grid attack, the buffs PlayAtk consumed on that hit, so their item counters can
        /// be ticked down at the same moment in the animation.
        /// </summary>
        List<List<WheelDiscContestPropDataConfig>> _gridAtkSubBuffLists = new List<List<WheelDiscContestPropDataConfig>>();    //每次普攻减少次数的buff
        //攻击道具数据
        int _propAtkDamage; //攻击道具造成的数值
        bool _propAtkIsCritical;    //攻击道具是否是暴击
        float _propAtkPower;    //攻击道具暴击倍率
        //火元素buff
        int _fireAtkDamage; //火元素造成的数值
        //boss重置标记
        bool _gridAtkReset; //普攻重置boss
        bool _propAtkReset; //攻击道具重置boss
        bool _fireAtkReset; //火元素重置boss
        /// <summary>
        /// Display copy of boss HP during the replay, seeded from the save in coRun before
        /// LoadRunData changes the save; write it through rwBossHp so _bossMinHp follows.
        /// </summary>
        int _bossHp;    //boss血量
        /// <summary>
        /// Lowest HP the boss has reached; it only goes down through rwBossHp, so healing never
        /// relocks a stage marker in RefreshBossHp.
        /// </summary>
        int _bossMinHp; //boss最低血量
        /// <summary>
        /// _atk and _fatalRate are display copies taken from the save before LoadRunData applies
        /// any UpAtk, DownAtk or UpFatalRate pickup, and coMoveEnd moves them to the new values as
        /// it animates.
        /// </summary>
        int _atk;   //玩家攻击力
        int _fatalRate; //玩家暴击率
        bool _isStopMove;   //是否终止移动
        /// <summary>
        /// Index into _mapData for the board currently on screen; each coReset advances it by one.
        /// </summary>
        int _mapIndex;  //地图下标
        /// <summary>
        /// The gain buff that RandomLoseBuff removed from the save in LoadRunData, kept so
        /// coMoveEnd can remove the matching item on screen.
        /// </summary>
        WheelDiscContestPropDataSave _propRemoveBuff;   //丢弃的buff
        #endregion

        #region _动画打击&移动

        [SerializeField]
        float _moveTime = 1.0f;    //移动间隔时间
        [SerializeField]
        float _atkBeginWaitTime = 0.5f; //攻击开始等待时间
        /// <summary>
        /// Full length of one attack animation; coPlayerAtk waits one of the hit, miss or critical
        /// times before the boss reacts and then waits whatever is left of this. For example, 1.0
        /// with a hit wait of 0.6 leaves 0.4.
        /// </summary>
        [SerializeField]
        float _atkTime = 1f;    //攻击时间
        [SerializeField]
        float _atkWaitHitTime = 1f; //攻击等待命中后的等待时间
        [SerializeField]
        float _atkWaitMissTime = 1f;    //攻击等待未命中后的等待时间
        [SerializeField]
        float _atkWaitCriticalTime = 1f;    //攻击等待暴击后的等待时间
        [SerializeField]
        float _atkOverWaitTime = 0.5f;  //攻击完后等待时间
        #endregion

        #region _缓存列表

        /// <summary>
        /// Each list holds the items on screen and each stack the hidden ones ready for reuse;
        /// GetBuffItem pops from a stack before cloning the template, and RefreshBuff and the
        /// removal callbacks push items back.
        /// </summary>
        List<Ui_GActivity_WheelDiscContest_BuffItem> _buffItems = new List<Ui_GActivity_WheelDiscContest_BuffItem>();    //buff道具集合
        Stack<Ui_GActivity_WheelDiscContest_BuffItem> _buffItemsCache = new Stack<Ui_GActivity_WheelDiscContest_BuffItem>();    //buff缓存
        List<Ui_GActivity_WheelDiscContest_BuffItem> _debuffItems = new List<Ui_GActivity_WheelDiscContest_BuffItem>();  //debuff道具集合
        Stack<Ui_GActivity_WheelDiscContest_BuffItem> _debuffItemsCache = new Stack<Ui_GActivity_WheelDiscContest_BuffItem>();  //debuff缓存
        List<Ui_GActivity_WheelDiscContest_BossAwardItem> _bossAwardItems = new List<Ui_GActivity_WheelDiscContest_BossAwardItem>(); //boss奖励集合
        /// <summary>
        /// Working snapshot of the buffs, deep-cloned from the save at the start of each roll so
        /// effects are judged against the state at roll time; AddBuff and SubBuff keep it in step
        /// with the save.
        /// </summary>
        List<WheelDiscContestPropDataSave> _curBuff = new List<WheelDiscContestPropDataSave>();   //当前buff
        /// <summary>
        /// Point buffs consumed while the dice were rolled; coGetPointUi ticks their items down
        /// after the dice result is shown.
        /// </summary>
        List<WheelDiscContestPropDataConfig> _getPointSubBuffList = new List<WheelDiscContestPropDataConfig>(); //获取骰子点数时减少次数的buff
        List<WheelDiscContestPropDataConfig> _nowAtkSubBuffList = new List<WheelDiscContestPropDataConfig>();   //到达格子时立即攻击时减少次数的buff
        List<WheelDiscContestPropDataConfig> _propAtkSubBuffList = new List<WheelDiscContestPropDataConfig>();  //攻击道具减少次数的buff
        /// <summary>
        /// Level-scoped buffs stripped from the save by ResetBossStage; coReset removes their items
        /// on screen.
        /// </summary>
        List<WheelDiscContestPropDataConfig> _resetRemoveBuffList = new List<WheelDiscContestPropDataConfig>(); //重置关卡时清除的buff
        /// <summary>
        /// Firing and boss-invincible buffs ticked down at the end of the round; coEndRound finds
        /// their items by prop type.
        /// </summary>
        List<WheelDiscContestPropDataConfig> _moveEndSubBuffList = new List<WheelDiscContestPropDataConfig>(); //回合结束时删除的buff
        /// <summary>
        /// Entry 0 is the board before the roll, and each ResetBossStage appends the new board, so
        /// the replay can show each board in turn as _mapIndex advances.
        /// </summary>
        List<WheelDiscContestCommPropData[]> _mapData = new List<WheelDiscContestCommPropData[]>(); //每次重置时的地图数据
        #endregion

        #region _override

        protected override void onInit()
        {
            base.onInit();
            // Publishes this canvas as the global instance; OnDestroy sets it back to null.
            Glb<Ui_GActivity_WheelDiscContest>.Inst = this;

            _bossAwardItem.gameObject.SetActive(false);
            _buffItem.gameObject.SetActive(false);
            _debuffItem.gameObject.SetActive(false);

            //是否是正在进行中的clicktask
            _skipTaskBtn.gameObject.SetActive(Vals_GameActivity.Inst.rTask2ActivitiesCfg.rIsStartingActivity);
            _timeText.textSet(GActivity_WheelDiscContest.rInfo.GetStrActivityTime());
            _timeText.MyBestFit();

            // Starts with zero rows; RefreshCumulativeUseDice sets the real count from the
            // milestone config.
            _loopListView.InitListView(0, RefreshCumulativeItem);

            // 19.5/9 is about 2.17; a 2400x1080 screen gives 2.22, so the center area is drawn at
            // 0.9 scale, while 1920x1080 gives 1.78 and keeps full scale.
            if (Screen.width / (float)Screen.height > 19.5f / 9.0f) //屏幕及其横长，界面会变形，挤压，主界面这时做了缩小处理
            {
                _centerRect.localScale = Vector3.one * 0.9f;
            }
            else
            {
                _centerRect.localScale = Vector3.one;
            }

            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "进入活动界面", "大富翁", DataNet.LogScene.WheelDiscContest);
        }

        /// <summary>
        /// Applies the configured skin: its enum name selects the UI state, its integer value picks
        /// the star color, and the boss and player swap their own art.
        /// </summary>
        private void InitSkin()
        {
            var skinType = GActivity_WheelDiscContest.rInfo._cfg._uiSkin;
            _uiState.Change(skinType.ToString());
            // Every child of the "bg" object is expected to carry an Image.
            foreach (Transform item in transform.Find("bg"))
            {
                item.GetComponent<Image>().color = _bgXingXing[(int)skinType];
            }
            _boss.ChangeSkin(skinType);
            _player.ChangeSkin(skinType);
        }

        /// <summary>
        /// Besides clearing the global instance, releases the save held by the activity so the next
        /// open fetches it again.
        /// </summary>
        public void OnDestroy()
        {
            base.OnDestroy();
            _ruleView.gameObject.SetActive(false);
            Glb<Ui_GActivity_WheelDiscContest>.Inst = null;
            GActivity_WheelDiscContest.instance.ReleaseSave();
        }


        /// <summary>
        /// Resets all pop-up views so the screen opens on the board alone.
        /// </summary>
        void OnEnable()
        {
            _coRun = null;
            _getPropView.gameObject.SetActive(false);
            _diceResultView.gameObject.SetActive(false);
            _highDiceSelectView.gameObject.SetActive(false);
            _ruleView.gameObject.SetActive(false);
            _descPopBoxState.gameObject.SetActive(false);
            m_isPlayBgm = false;
            // Switches to this screen's music only when the bgm volume is not zero, and records
            // that in m_isPlayBgm so OnDisable only restores the normal music when it was switched
            // off here.
            if (SndMgr_Fmod.getVolume("bgm") != 0)
            {
                Ex.fmod_bgmSwitch(false);
                // The Christmas skin uses a different music event from the other skins.
                if (GActivity_WheelDiscContest.rInfo._cfg._uiSkin == eWheelDiscContestUiSkin.Christmas)
                {
                    Ex.fmod_eventPlay("uiWheelDiscContestBgm", "UI/ui_monopoly_enter", Vector3.zero);
                }
                else
                {
                    Ex.fmod_eventPlay("uiWheelDiscContestBgm", "UI/ui_monopoly_enter_01", Vector3.zero);
                }
                m_isPlayBgm = true;
            }           
        }

        void OnDisable()
        {
            // Stopping the coroutine mid-roll only cuts the animation: LoadRunData has already
            // saved the full outcome by then, and the next Refresh shows it.
            if (_coRun != null)
            {
                StopCoroutine(_coRun);
            }
            HidePopBox();
            Game_ExFunc.closeAllDesc();
            if(m_isPlayBgm)
            {
                Ex.fmod_bgmSwitch(true);
                Ex.fmod_stop("uiWheelDiscContestBgm");
            }
        }

        #endregion


        #region _public API

        /// <summary>
        /// Reparents this canvas under the activity window's view/UiRoot and stretches it to fill
        /// that rect. _isInit is set only once that parent is found, so a failed attempt is retried
        /// on the next Show. The skin is applied on every call.
        /// </summary>
        void Init()
        {
            if (!_isInit && Glb<Ui_GameActivity>.hasInst)
            {
                var parent = Glb<Ui_GameActivity>.Inst.transform.Find("view")?.Find("UiRoot");
                if (parent != null)
                {
                    this.transform.parent = parent;
                    this.transform.localScale = Vector3.one;
                    this.transform.localEulerAngles = Vector3.zero;
                    var rt = this.transform as RectTransform;
                    rt.anchoredPosition3D = Vector3.zero;
                    rt.offsetMin = Vector2.zero;
                    rt.offsetMax = Vector2.zero;
                    _isInit = true;
                }
            }
            InitSkin();
        }

        /// <summary>
        /// The order matters: the object is activated first so OnEnable resets the pop-ups, then
        /// placed and skinned, then filled from fresh save data.
        /// </summary>
        public void Show()
        {
            this.gameObject.SetActive(true);
            Init();
            Refresh();
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {
            _saveData = GActivity_WheelDiscContest.instance.GetSaveData(true);    //更新保存数据

            RefreshBuff();
            RefreshRoleProp();
            RefreshDiceNum();
            RefreshBossHp(_saveData.rwBossHp, _saveData._bossMinHp);
            RefreshCumulativeUseDice();
            RefreshMap(_saveData._map);
            RefreshRolePos();

            _player.AniIdle();
            if (_saveData.rwBossHp > 0)
            {
                _boss.AniIdle();
                _boss.ShowKillText(false);
            }
            else
            {
                _boss.AniDie();
                _boss.ShowKillText(true);
            }
        }

        /// <summary>
        /// 刷新面板属性
        /// </summary>
        public void RefreshRoleProp()
        {
            _playerInfo.SetAtk(_saveData._atk);
            _playerInfo.SetFatalRate(_saveData._fatalRate, _hasFatalRateMaxProp);
        }

        /// <summary>
        /// 刷新buff列表数据
        /// </summary>
        public void RefreshBuff()
        {
            _hasFatalRateMaxProp = false;
            _boss.PlayFxFire(false);
            foreach (var item in _buffItems)
            {
                item.gameObject.SetActive(false);
                _buffItemsCache.Push(item);
            }
            foreach (var item in _debuffItems)
            {
                item.gameObject.SetActive(false);
                _debuffItemsCache.Push(item);
            }
            _buffItems.Clear();
            _debuffItems.Clear();
            var buffList = _saveData._buffState;
            if (buffList == null || buffList.Count <= 0)
            {
                return;
            }
            var cfg = GActivity_WheelDiscContest.rInfo._cfg._propCfg._propPool;
            for (var i = 0; i < buffList.Count; i++)
            {
                var curBuff = buffList[i];
                var curBuffCfg = cfg.find(val => val._id == curBuff._id);
                if (curBuffCfg != null)
                {
                    if (curBuffCfg._propType == eWheelDiscContestPropBuffType.FatalAtk)
                    {
                        _hasFatalRateMaxProp = true;
                    }
                    else if (curBuffCfg._propType == eWheelDiscContestPropBuffType.Stop)
                    {
                        _player.PlayFxStop(true);
                    }
                    Ui_GActivity_WheelDiscContest_BuffItem item = null;
                    // Gain buffs go in the buff row and the rest in the debuff row; GetBuffItem
                    // picks the matching pool from the same _isGain flag.
                    if (curBuffCfg._isGain)
                    {
                        item = GetBuffItem(curBuffCfg, curBuff._round);
                        _buffItems.Add(item);
                    }
                    else
                    {
                        item = GetBuffItem(curBuffCfg, curBuff._round);
                        _debuffItems.Add(item);
                    }
                    if (curBuffCfg._propType == eWheelDiscContestPropBuffType.Firing)
                    {
                        _boss.PlayFxFire(true);
                    }
                }
            }
        }

        /// <summary>
        /// Takes an item from the matching pool, or clones the template under the same parent when
        /// the pool is empty. The icon comes from _buffData and stays null when no entry has this
        /// id. SetAsLastSibling keeps the items on screen in the order they were requested.
        /// </summary>
        private Ui_GActivity_WheelDiscContest_BuffItem GetBuffItem(WheelDiscContestPropDataConfig buffCfg, int round)
        {
            Ui_GActivity_WheelDiscContest_BuffItem item = null;
            if (buffCfg._isGain)
            {
                if (_buffItemsCache.Count <= 0)
                {
                    item = Instantiate(_buffItem, _buffItem.transform.parent);
                }
                else
                {
                    item = _buffItemsCache.Pop();
                }
            }
            else
            {
                if (_debuffItemsCache.Count <= 0)
                {
                    item = Instantiate(_debuffItem, _debuffItem.transform.parent);
                }
                else
                {
                    item = _debuffItemsCache.Pop();
                }
            }
            var buffData = _buffData.find(val => val.id == buffCfg._id);
            Sprite buffIcon = null;
            if (buffData != null)
            {
                buffIcon = buffData.icon;
            }
            item.Init(buffIcon, round, buffCfg, ShowBuffDesc, HidePopBox);
            item.transform.SetAsLastSibling();
            item.gameObject.SetActive(true);
            return item;
        }

        /// <summary>
        /// 刷新次数数据
        /// </summary>
        public void RefreshDiceNum()
        {
            _diceNumText.textSet("x" + _saveData._diceNum.ToString());
            _highDiceNumText.textSet("x" + _saveData._highDiceNum.ToString());
            _diceNumText.MyBestFit();
            _highDiceNumText.MyBestFit();
        }

        /// <summary>
        /// 刷新地图数据
        /// </summary>
        /// <param name="mapData"></param>
        public void RefreshMap(WheelDiscContestCommPropData[] mapData)
        {
            for (var i = 0; i < mapData.Length; i++)
            {
                var data = mapData[i];
                if (data._type == eWheelDiscContestPropType.Award)
                {
                    var awardData = GActivity_WheelDiscContest.rInfo._cfg._propCfg._awardPool.find(val => val._id == data._id);
                    _mapItems[i].Refresh(awardData._item, _mapAwardColor, ShowMapBoxDesc, HidePopBox);
                }
                else if (data._type == eWheelDiscContestPropType.Buff)
                {
                    var buffCfg = GActivity_WheelDiscContest.rInfo._cfg._propCfg._propPool.find(val => val._id == data._id);
                    var buffData = _buffData.find(val => val.id == buffCfg._id);
                    _mapItems[i].Refresh(buffData.icon, buffCfg._isGain ? _mapBuffColor : _mapDebuffColor, ShowMapBoxDesc, HidePopBox);
                }
                else if (data._type == eWheelDiscContestPropType.Atk)
                {
                    _mapItems[i].Refresh(_mapAtkIcon, _mapAtkColor, ShowMapBoxDesc, HidePopBox, true);
                }
                else if (data._type == eWheelDiscContestPropType.None)
                {
                    _mapItems[i].Refresh(_mapAwardColor, ShowMapBoxDesc, HidePopBox);
                }
            }
        }

        /// <summary>
        /// 刷新角色位置
        /// </summary>
        public void RefreshRolePos()
        {
            if (_saveData._playerPoint <= -1 || _saveData._playerPoint >= _mapItems.Length)
            {
                _player.Move(_startPoint.transform.position, false, 0);
                _player.RoleDir(_mapItems[0].transform.localPosition, _startPoint.transform.localPosition, false, 0);
            }
            else
            {
                var nextIndex = _saveData._playerPoint + 1;
                if (nextIndex >= GActivity_WheelDiscContest.instance.rMapGridNum)
                {
                    nextIndex = 0;
                }
                _player.Move(_mapItems[_saveData._playerPoint].transform.position, false, 0);
                _player.RoleDir(_mapItems[nextIndex].transform.localPosition, _mapItems[_saveData._playerPoint].transform.localPosition, false, 0);
            }
        }

        /// <summary>
        /// 刷新boss血量
        /// </summary>
        /// <param name="curBossHp"></param>
        /// <param name="curBossMinHp"></param>
        public void RefreshBossHp(int curBossHp, int curBossMinHp)
        {
            var bossHp = GActivity_WheelDiscContest.rInfo.rBattleCfg._bossHp;
            _bossHpText.textSet(string.Format("{0}/{1}", (curBossHp.max(0)).min(bossHp), bossHp));
            _bossHpText.MyBestFit();
            _bossHpProgress.fillAmount = curBossHp / (float)bossHp;
            var rt = _bossHpProgress.transform as RectTransform;
            var awardIndex = 0;
            for (var i = 0; i < GActivity_WheelDiscContest.rInfo.rBossStageCfg.Length; i++)
            {
                var cfg = GActivity_WheelDiscContest.rInfo.rBossStageCfg[i];
                // Stages with no items get no marker, so awardIndex counts only the stages that
                // show one and can lag behind i.
                if (cfg._items == null || cfg._items.Length == 0)
                {
                    continue;
                }
                // Marker items are kept between refreshes and only cloned when more are needed
                // than exist.
                if (_bossAwardItems.Count <= awardIndex)
                {
                    var item = Instantiate(_bossAwardItem, _bossAwardItem.transform.parent);
                    _bossAwardItems.Add(item);
                }
                var bossHpIndex = cfg._bossHp;
                // A negative stage threshold stands for full HP, so that marker sits at the right
                // end of the bar at fraction 1.
                if (cfg._bossHp < 0)
                {
                    bossHpIndex = bossHp;
                }
                var bossHpPer = bossHpIndex / (float)bossHp;
                string state = "lock";
                if (_saveData._bossAwardIndex.Contains(i))
                {
                    state = "received";
                }
                else if (bossHpIndex >= curBossMinHp)
                {
                    state = "unlock";
                }
                _bossAwardItems[awardIndex].gameObject.SetActive(true);
                _bossAwardItems[awardIndex].Init(i, bossHpPer, rt.sizeDelta.x, state, ClickBossAward);
                awardIndex++;
            }
        }

        /// <summary>
        /// 刷新累计滑动次数
        /// </summary>
        public void RefreshCumulativeUseDice()
        {
            _cumulativeAwardText.textSet(_saveData._cumulativeUseDiceNum.ToString());
            _loopListView.SetListItemCount(GActivity_WheelDiscContest.rInfo.rUseDiceAwardCfg.Length, false);
            _loopListView.RefreshAllShownItem();
        }

        /// <summary>
        /// Row builder for the milestone list. The previous milestone's count is passed along so
        /// each row can show its own range; for idx 0 it is 0. Sibling index length-idx places
        /// earlier milestones later among the siblings, so they render above later ones.
        /// </summary>
        public SuperScrollView.LoopListViewItem2 RefreshCumulativeItem(SuperScrollView.LoopListView2 listView2, int idx)
        {
            var item = listView2.NewListViewItem("item");
            var com = item.GetComponent<Ui_GActivity_WheelDiscContest_CumulativeAwardItem>();
            var curCfg = GActivity_WheelDiscContest.rInfo.rUseDiceAwardCfg[idx];
            var preNum = 0;
            if (idx > 0)
            {
                preNum = GActivity_WheelDiscContest.rInfo.rUseDiceAwardCfg[idx - 1]._num;
            }
            item.transform.SetSiblingIndex(GActivity_WheelDiscContest.rInfo.rUseDiceAwardCfg.Length - idx);
            com.Init(curCfg, idx, preNum, ClickCumulativeUseDice);
            return item;
        }

        public void RefreshDice()
        {
            _diceChangeState.Change(_isHighDice ? "highDice" : "dice");
        }

        /// <summary>
        /// 点击boss奖励
        /// </summary>
        /// <param name="bossStageIndex"></param>
        public void ClickBossAward(int bossStageIndex)
        {
            if (_coRun != null)
            {
                return;
            }
            if (bossStageIndex >= GActivity_WheelDiscContest.rInfo.rBossStageCfg.Length)
            {
                return;
            }
            var cfg = GActivity_WheelDiscContest.rInfo.rBossStageCfg[bossStageIndex];
            if (_saveData._bossAwardIndex.Contains(bossStageIndex))
            {
                //显示物品tips
                Ui_ItemsBox.instance.Show(cfg._items, "ui_wheelDiscContest_bossAwardDescTitle");
                return;
            }
            // Uses the same rule as the markers: a negative threshold stands for full boss HP.
            var stageHp = cfg._bossHp < 0 ? GActivity_WheelDiscContest.rInfo.rBattleCfg._bossHp : cfg._bossHp;
            if (_saveData._bossMinHp > stageHp)
            {
                //显示物品tips
                Ui_ItemsBox.instance.Show(cfg._items, "ui_wheelDiscContest_bossAwardDescTitle");
                return;
            }
            _bossAwardItems.Find(val => val.rIndex == bossStageIndex).ChangeState("received");
            _saveData._bossAwardIndex.Add(bossStageIndex);
            foreach (var itemData in cfg._items)
            {
                Game_CompositeItem.AddItem(itemData);
            }
            GActivity_WheelDiscContest.instance.Save(true);
            Ex.fmod_eventPlay("", "UI/ui_monopoly_item_firework", Vector3.zero);
            Ui_AwardWindow.instance.Show(cfg._items, Ui_AwardWindow.eAwardLayer.high, null, "ui_congratulationsOnGetting");
            RefreshDiceNum();
            Glb<Ui_GameActivity>.Inst.CheckBtnWheelDiscContestEventState();   //红点刷新提示
            // Builds the log line as "itemID[type]:num" entries joined by commas.
            var awardLogStr = "";
            for (var i = 0; i < cfg._items.Length; i++)
            {
                if (i != 0)
                {
                    awardLogStr += ",";
                }
                awardLogStr += string.Format("{0}[{1}]:{2}", cfg._items[i].itemID, cfg._items[i].typeStr, cfg._items[i].num);
            }
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource, "Boss血量奖励", awardLogStr, DataNet.LogScene.WheelDiscContest);
        }

        /// <summary>
        /// 点击累计使用次数
        /// </summary>
        /// <param name="index"></param>
        public void ClickCumulativeUseDice(WheelDiscContestUseDiceAwardConfig cfg, int index)
        {
            if (_coRun != null)
            {
                return;
            }
            if (_saveData._useDiceAwardIndex.Contains(index))
            {
                cfg._item.ShowItemDesc("shop", null, false, 0, false, null);
                return;
            }
            if (_saveData._cumulativeUseDiceNum >= cfg._num)
            {
                _saveData._useDiceAwardIndex.Add(index);
                Game_CompositeItem.AddItem(cfg._item);
                GActivity_WheelDiscContest.instance.Save(true);
                Ex.fmod_eventPlay("", "UI/ui_monopoly_item_firework", Vector3.zero);
                Ui_AwardWindow.instance.Show(new[] { cfg._item }, Ui_AwardWindow.eAwardLayer.high, null, "ui_congratulationsOnGetting");
                RefreshCumulativeUseDice();
                RefreshDiceNum();
                Glb<Ui_GameActivity>.Inst.CheckBtnWheelDiscContestEventState();   //红点刷新提示
                Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource, "里程碑奖励", string.Format("{0}[{1}]:{2}", cfg._item.itemID, cfg._item.typeStr, cfg._item.num), DataNet.LogScene.WheelDiscContest);
            }
            else
            {
                cfg._item.ShowItemDesc("shop", null, false, 0, false, null);
            }
        }

        /// <summary>
        /// 切换骰子
        /// </summary>
        public void ChangeDice()
        {
            if (_coRun != null)
            {
                return;
            }
            _isHighDice = !_isHighDice;
            RefreshDice();
            _diceChangeIcon.DOKill();
            _diceChangeIcon.localEulerAngles = Vector3.zero;
            _diceChangeIcon.DOLocalRotate(new Vector3(0, 0, -180), 0.5f).SetUpdate(true);
            _btnDiceCur.DOKill();
            _btnDiceCur.localScale = Vector3.zero;
            _btnDiceCur.DOScale(Vector3.one, 0.5f).SetUpdate(true).SetEase(Ease.OutBack);
            _btnDiceChange.DOKill();
            _btnDiceChange.localScale = Vector3.zero;
            _btnDiceChange.DOScale(Vector3.one, 0.5f).SetUpdate(true).SetEase(Ease.OutBack);
        }

        /// <summary>
        /// 地图点击显示描述
        /// </summary>
        /// <param name="index"></param>
        /// <param name="pos"></param>
        public void ShowMapBoxDesc(int index, Vector3 pos)
        {
            if (_coRun != null)
            {
                return;
            }
            var mapData = _saveData._map[index];
            string title = "";
            string desc = "";
            string posRotation = "";
            bool isDebuff = false;
            if (mapData._type == eWheelDiscContestPropType.Award)
            {
                var awardData = GActivity_WheelDiscContest.rInfo._cfg._propCfg._awardPool.find(val => val._id == mapData._id);
                if (awardData == null)
                {
                    return;
                }
                var itemInfo = awardData._item.GetItemInfo();
                title = itemInfo._name.local();
                desc = itemInfo._desc.local();
            }
            else if (mapData._type == eWheelDiscContestPropType.Buff)
            {
                var buffCfg = GActivity_WheelDiscContest.rInfo._cfg._propCfg._propPool.find(val => val._id == mapData._id);
                if (buffCfg == null)
                {
                    return;
                }
                isDebuff = !buffCfg._isGain;
                title = buffCfg._langNameDesc.local();
                // On the board, the description is filled with the configured round count;
                // ShowBuffDesc fills the same text with the rounds still left.
                desc = string.Format(buffCfg._langMsgDesc.local(), buffCfg._round);
            }
            else if (mapData._type == eWheelDiscContestPropType.Atk)
            {
                title = "ui_wheelDiscContest_battle_attackName".local();
                desc = "ui_wheelDiscContest_battle_attackDesc".local();
            }
            else
            {
                return;
            }

            if ((pos - _boss.transform.position).y >= 0)
            {
                posRotation = "top";
            }
            else
            {
                posRotation = "bottom";
            }
            ShowPopBox(pos, title, desc, posRotation, isDebuff);
        }

        /// <summary>
        /// 角色面板点击显示描述
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="cfg"></param>
        public void ShowBuffDesc(Vector3 pos, WheelDiscContestPropDataConfig cfg)
        {
            if (_coRun != null)
            {
                return;
            }
            var curBuff = _saveData._buffState.Find(val => val._id == cfg._id);
            if (curBuff == null)
            {
                return;
            }

            string desc = string.Format(cfg._langMsgDesc.local(), curBuff._round);
            ShowPopBox(pos, cfg._langNameDesc.local(), desc, "bottom", !cfg._isGain);
        }

        /// <summary>
        /// 隐藏说明弹框
        /// </summary>
        public void HidePopBox()
        {
            _descPopBoxState.gameObject.SetActive(false);
        }

        /// <summary>
        /// 显示说明弹框
        /// </summary>
        public void ShowPopBox(Vector3 pos, string name, string desc, string posId, bool isDebuff)
        {
            _descPopBoxState.Change(posId);
            _descPopBoxState.Change(isDebuff ? "debuff" : "buff");
            _descPopBoxTitle.textSet(name);
            _descPopBoxDesc.text = desc;
            _descPopBoxTitle.MyBestFit();
            _descPopBoxDesc.MyBestFit();
            _descPopBoxState.transform.position = pos;
            _descPopBoxState.gameObject.SetActive(true);
        }

        /// <summary>
        /// 任务跳转
        /// </summary>
        public void SkipTask()
        {
            if (_coRun != null)
            {
                return;
            }
            if (Vals_GameActivity.Inst.rTask2ActivitiesCfg.rIsStartingActivity)
            {
                Glb<Ui_GameActivity>.Inst.ui_btnTask2();
            }
        }

        /// <summary>
        /// 商店跳转
        /// </summary>
        public void SkipShop()
        {
            if (_coRun != null)
            {
                return;
            }
            if (Glb<Ui_GameActivity>.hasInst)
            {
                Glb<Ui_GameActivity>.Inst.ui_destroy();
            }
            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.SetActive(false);
            }
            Vals.Inst._ui_refs._uiShop.loaded.glbInst().SendMessage("JumGift", "wheelDiscContestPackage", SendMessageOptions.DontRequireReceiver);
            Game_ExFunc.timeScaleSet(0.000001f);
        }

        /// <summary>
        /// 显示规则文字
        /// </summary>
        public void BtnShowRule()
        {
            if (_coRun != null)
            {
                return;
            }
            _ruleDescText.textSetLocal("ui_wheelDiscContest_ruleDesc");
            _ruleView.gameObject.SetActive(true);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_ruleDescText.transform.parent.GetComponent<RectTransform>());
        }

        /// <summary>
        /// 关闭规则文字
        /// </summary>
        public void BtnHideRule()
        {
            _ruleView.gameObject.SetActive(false);
        }

        /// <summary>
        /// 点击骰子
        /// </summary>
        public void BtnGo()
        {
            if (_coRun != null)
            {
                return;
            }
            if (_isHighDice)
            {
                if (_saveData._highDiceNum <= 0)
                {
                    "ui_wheelDiscContest_deficiencyHighDice".local().showTip(Color.red);
                    return;
                }
            }
            else
            {
                if (_saveData._diceNum <= 0)
                {
                    "ui_wheelDiscContest_deficiencyDice".local().showTip(Color.red);
                    return;
                }
            }
            if (_coRun != null)
            {
                StopCoroutine(_coRun);
            }
            _coRun = StartCoroutine(coRun());
        }

        #region _boss血量

        /// <summary>
        /// Setting a value below the recorded minimum lowers the minimum as well. For example, with
        /// HP and minimum at 800, setting 650 makes both 650, and a later heal to 700 leaves the
        /// minimum at 650.
        /// </summary>
        public int rwBossHp
        {
            get
            {
                return _bossHp;
            }
            set
            {
                if (value < _bossMinHp)
                {
                    _bossMinHp = value;
                }
                _bossHp = value;
            }
        }

        #endregion

        #endregion


        #region _private API

        /// <summary>
        /// Runs one roll. The dice points are settled first, and a cancel there ends the roll with
        /// nothing saved. Otherwise the display copies are seeded from the save, LoadRunData
        /// resolves and saves the full result, and the result is then replayed as animation.
        /// </summary>
        IEnumerator coRun()
        {
            HidePopBox();
            Game_ExFunc.closeAllDesc();
            _isStopMove = false;
            _allDicePoint = 0;
            //获取当前buff
            _curBuff = _saveData._buffState.deepClone();
            _getPointSubBuffList.Clear();
            //获取骰子点数
            yield return coGetPoint();
            // Set only when the player turns down the high-dice prompt or the selection view;
            // nothing has been written to the save at that point.
            if (_isStopMove)    //是否终止移动
            {
                _coRun = null;
                yield break;
            }

            // Read before LoadRunData moves _saveData._playerPoint to the landing cell, because
            // the replay must start from where the player stood.
            var playerPoint = _saveData._playerPoint; //记录点数结算前，人物所在位置
            //点数移动没有被终止，进入关卡更新流程
            _mapData.Clear();
            _mapData.Add(_saveData._map.deepClone());
            _mapIndex = 0;
            // Taken from the save before LoadRunData lowers boss HP, so the HP bar animates down
            // from the value shown before the roll.
            _bossHp = _saveData.rwBossHp;
            _bossMinHp = _saveData._bossMinHp;
            _gridAtkReset = false;
            _propAtkReset = false;
            _fireAtkReset = false;
            _gridAtkDamage = 0;
            _gridAtkIsCritical = false;
            _gridAtkPower = 0;
            _propAtkDamage = 0;
            _propAtkIsCritical = false;
            _propAtkPower = 0;
            _fireAtkDamage = 0;
            _propRemoveBuff = null;
            _atk = _saveData._atk;
            _fatalRate = _saveData._fatalRate;
            _nowAtkSubBuffList.Clear();
            _gridAtkDamages.Clear();
            _gridAtkCriticals.Clear();
            _gridAtkPowers.Clear();
            _gridAtkSubBuffLists.Clear();
            _propAtkSubBuffList.Clear();
            _moveEndSubBuffList.Clear();
            _resetRemoveBuffList.Clear();
            LoadRunData();
            // The outcome is saved before any animation, so closing the panel mid-replay loses
            // nothing.
            GActivity_WheelDiscContest.instance.Save(true);
            //等一帧，等地图刷新
            yield return null;
            //刷新次数
            RefreshDiceNum();
            //刷新累计次数
            RefreshCumulativeUseDice();

            yield return coGetPointUi();
            yield return coBattle(playerPoint);

            _coRun = null;
        }

        /// <summary>
        /// 获取骰子点数
        /// </summary>
        /// <returns></returns>
        IEnumerator coGetPoint()
        {
            var propPool = GActivity_WheelDiscContest.rInfo._cfg._propCfg._propPool;
            _diceResul = null;
            var pointBuff = new List<WheelDiscContestPropDataConfig>();   //点数buff,可能被1或者3判断覆盖
                                                                          //快照buff里是否有点数的buff
            var hasDiceIsOne = false;
            var hasDiceIsThree = false;
            var diceCount = 1;
            _dicePower = 1;
            for (var i = 0; i < _curBuff.Count; i++)
            {
                var curBuffCfg = propPool.find(val => val._id == _curBuff[i]._id);
                if (curBuffCfg != null)
                {
                    if (curBuffCfg._propType == eWheelDiscContestPropBuffType.DiceIsOne)  //每次只投出一点
                    {
                        hasDiceIsOne = true;
                        pointBuff.Add(curBuffCfg);
                    }
                    else if (curBuffCfg._propType == eWheelDiscContestPropBuffType.ExDice) //即将获得的点数增加
                    {
                        diceCount += (int)curBuffCfg._val;
                        pointBuff.Add(curBuffCfg);
                    }
                    else if (curBuffCfg._propType == eWheelDiscContestPropBuffType.PointsDouble)   //即将获得的骰子点数翻倍
                    {
                        // max(2) makes the multiplier at least 2, so a configured value of 1 or 0
                        // still doubles.
                        _dicePower = (int)curBuffCfg._val.max(2);
                        pointBuff.Add(curBuffCfg);
                    }
                    else if (curBuffCfg._propType == eWheelDiscContestPropBuffType.DiceIsThree)  //下次使用的骰子点数最少为3点
                    {
                        hasDiceIsThree = true;
                        pointBuff.Add(curBuffCfg);
                    }
                    else if (curBuffCfg._propType == eWheelDiscContestPropBuffType.Stop)   //行动停止，只播放减少次数动画，不会移动，也不产生效果点，在回合结算时删除
                    {
                        pointBuff.Add(curBuffCfg);
                    }
                }
            }
            var isWait = false;
            var isContinue = true;
            // DiceIsOne cancels the other two point buffs. They leave the snapshot and pointBuff,
            // but not the save, so they keep their rounds for a later roll.
            if (hasDiceIsOne)
            {
                var i = 0;
                while (i < pointBuff.Count)
                {
                    var buff = pointBuff[i];
                    var isRemove = false;
                    if (buff._propType == eWheelDiscContestPropBuffType.PointsDouble)
                    {
                        _dicePower = 1;
                        isRemove = true;
                    }
                    else if (buff._propType == eWheelDiscContestPropBuffType.DiceIsThree)
                    {
                        isRemove = true;
                    }
                    if (isRemove)
                    {
                        _curBuff.Remove(_curBuff.Find(val => val._id == buff._id));
                        pointBuff.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            if (_isHighDice)    //打开高级骰子布置面板
            {
                // With any point buff active, the player must confirm first, because the buffs
                // will change the faces they pick; declining ends the roll.
                if (pointBuff.Count > 0)  //有点数buff时，提示用户
                {
                    isWait = true;
                    Game_ExFunc.popMsgBox("hint", "ui_msgBox_wheelDiscContest_highDiceSelectHint", "ok", false,
                        () =>
                        {
                            isWait = false;
                        },
                        () =>
                        {
                            isWait = false;
                            isContinue = false;
                        }
                        );
                    while (isWait)
                    {
                        yield return null;
                    }
                    if (!isContinue)    //进入会导致打断
                    {
                        _isStopMove = true;
                        yield break;
                    }
                }
                isWait = true;
                // The view gets the dice count and power so the player picks that many faces; its
                // cancel callback stops the roll with no dice spent.
                _highDiceSelectView.Show(diceCount, _dicePower, (int[] resul) =>
                {
                    _diceResul = resul;
                    isWait = false;
                }, () =>
                {
                    isWait = false;
                    isContinue = false;
                });
                while (isWait)
                {
                    yield return null;
                }
                if (isContinue == false)//高级骰子选择点数，取消后，恢复次数，返回主界面
                {
                    _isStopMove = true;
                    yield break;
                }
            }
            else
            {
                _diceResul = new int[diceCount];
                for (var i = 0; i < diceCount; i++)
                {
                    // The int overload of Random.Range excludes its upper bound, so each face is 1
                    // to 6.
                    _diceResul[i] = UnityEngine.Random.Range(1, 7);
                }
            }
            if (hasDiceIsOne)//每次只投出一点
            {
                for (var i = 0; i < _diceResul.Length; i++)
                {
                    _diceResul[i] = 1;
                }
            }
            else if (hasDiceIsThree)//下次使用的骰子点数最少为3点
            {
                for (var i = 0; i < _diceResul.Length; i++)
                {
                    if (_diceResul[i] < 3)
                    {
                        _diceResul[i] = 3;
                    }
                }
            }
            for (var i = 0; i < _diceResul.Length; i++)
            {
                _allDicePoint += _diceResul[i];
            }
            _allDicePoint *= _dicePower;
            // Stop keeps the rolled total for the dice result view but sets the move to 0, so no
            // cell is visited, no landing effect applies, and coBattle skips coMoveEnd.
            if (pointBuff.Find(val => val._propType == eWheelDiscContestPropBuffType.Stop) != null)//行动停止，只播放减少次数动画，不会移动，也不产生效果点，在回合结算时删除
            {
                _moveNum = 0;
            }
            else
            {
                _moveNum = _allDicePoint;
            }
            foreach (var buff in pointBuff)
            {
                // Level-scoped buffs last until the next stage reset, so they are not consumed per
                // roll; ResetBossStage removes them.
                if (buff._roundType != eWheelDiscContestRoundType.Level)    //不是到下一boss前都有效果的都可以处理
                {
                    SubBuff(buff._id, 1);
                    _getPointSubBuffList.Add(buff);
                }
            }
        }

        /// <summary>
        /// 获取骰子点数表现
        /// </summary>
        /// <returns></returns>
        IEnumerator coGetPointUi()
        {
            bool isWait = true;
            _diceResultView.Show(_allDicePoint, _dicePower, _diceResul, _isHighDice, () =>
            {
                isWait = false;
            });
            while (isWait)
            {
                yield return null;
            }
            var hasContainStop = false;
            foreach (var buff in _getPointSubBuffList)
            {
                var buffItem = _buffItems.Find(val => val.rCfg._id == buff._id);
                if (buffItem != null)
                {
                    buffItem.AddBuff(-1, item =>
                    {
                        _buffItemsCache.Push(item);
                        _buffItems.Remove(item);
                    });
                }
                var debuffItem = _debuffItems.Find(val => val.rCfg._id == buff._id);
                if (debuffItem != null)
                {
                    debuffItem.AddBuff(-1, item =>
                    {
                        _debuffItemsCache.Push(item);
                        _debuffItems.Remove(item);
                    });
                }
                if (buff._propType == eWheelDiscContestPropBuffType.Stop && debuffItem != null && debuffItem.rCurNum <= 0)
                {
                    hasContainStop = true;
                }
            }
            if (hasContainStop)//剩余次数为0的行动停止，需要重置站姿
            {
                _player.PlayFxStop(false);
                yield return new WaitForSecondsRealtime(1);
            }
        }

        /// <summary>
        /// 角色行动
        /// </summary>
        /// <param name="startPoint"></param>
        /// <returns></returns>
        IEnumerator coBattle(int startPoint)
        {
            var curPlayerPoint = startPoint;
            var atkIndex = 0;
            for (var i = 0; i < _moveNum; i++)
            {
                var preIndex = curPlayerPoint;
                if (curPlayerPoint + 1 >= GActivity_WheelDiscContest.instance.rMapGridNum)
                {
                    curPlayerPoint = 0;
                }
                else
                {
                    curPlayerPoint++;
                }
                // An index of -1 means the player starts on the start marker, so the first turn is
                // measured from there and not from a cell.
                if (preIndex == -1)
                {
                    // RoleDir returning true means the player turns around; the short pause lets
                    // the turn show before the move starts.
                    if (_player.RoleDir(_mapItems[curPlayerPoint].transform.localPosition, _startPoint.transform.localPosition, true))
                    {
                        yield return new WaitForSecondsRealtime(0.1f);
                    }
                }
                else
                {
                    if (_player.RoleDir(_mapItems[curPlayerPoint].transform.localPosition, _mapItems[preIndex].transform.localPosition, true))
                    {
                        yield return new WaitForSecondsRealtime(0.1f);
                    }
                }

                var curItem = _mapItems[curPlayerPoint];
                _player.Move(curItem.transform.position, true, _moveTime);
                yield return new WaitForSecondsRealtime(_moveTime);
                // Cells are read from the board snapshot of the current stage, not from the save,
                // which may already hold a later board.
                if (_mapData[_mapIndex][curPlayerPoint]._type == eWheelDiscContestPropType.Atk)  //玩家普攻
                {
                    yield return coPlayerAtk(_gridAtkDamages[atkIndex], _gridAtkCriticals[atkIndex], _gridAtkPowers[atkIndex]);
                    foreach (var buff in _gridAtkSubBuffLists[atkIndex])    //以攻击形式减少次数
                    {
                        var buffItem = _buffItems.Find(val => val.rCfg._id == buff._id);
                        if (buffItem != null)
                        {
                            buffItem.AddBuff(-1, item =>
                            {
                                _buffItemsCache.Push(item);
                                _buffItems.Remove(item);
                            });
                        }
                        var debuffItem = _debuffItems.Find(val => val.rCfg._id == buff._id);
                        if (debuffItem != null)
                        {
                            debuffItem.AddBuff(-1, item =>
                            {
                                _debuffItemsCache.Push(item);
                                _debuffItems.Remove(item);
                            });
                        }
                    }
                    atkIndex++;
                    // The reset attack is always the last one recorded, because LoadRunData breaks
                    // right after it; leaving here keeps the player from walking past it.
                    if (_gridAtkReset && atkIndex >= _gridAtkDamages.Count)  //boss进入下一关
                    {
                        //如果boss死亡，会有boss死亡表现
                        break;
                    }
                }
            }
            if (_gridAtkReset) //boss进入下一关
            {
                if (rwBossHp <= 0)
                {
                    //boss死亡表现
                    yield return coBossDie();
                }
                yield return coReset();
            }
            else if (_moveNum > 0)   //没有被攻击时停下的表现
            {
                yield return coMoveEnd(curPlayerPoint);
            }
            yield return coEndRound();
        }

        /// <summary>
        /// 角色行动停止后
        /// </summary>
        /// <param name="curPlayerPoint"></param>
        /// <returns></returns>
        IEnumerator coMoveEnd(int curPlayerPoint)
        {
            var curGridData = _mapData[_mapIndex][curPlayerPoint];
            if (curGridData._type == eWheelDiscContestPropType.Award)   //获取奖励
            {
                var awardCfg = GActivity_WheelDiscContest.rInfo._cfg._propCfg._awardPool.find(val => val._id == curGridData._id);
                var isWait = true;
                Ex.fmod_eventPlay("", "UI/ui_monopoly_item_appear", Vector3.zero);
                // The item was already granted in LoadRunData; this window only shows it, and the
                // dice counts are redrawn after it closes in case the reward was dice.
                Ui_AwardWindow.instance.Show(new[] { awardCfg._item }, Ui_AwardWindow.eAwardLayer.low, () =>
                {
                    isWait = false;
                }, "ui_congratulationsOnGetting");
                while (isWait)
                {
                    yield return null;
                }
                RefreshDiceNum();
            }
            else if (curGridData._type == eWheelDiscContestPropType.Buff)   //获取buff
            {
                var buffPool = GActivity_WheelDiscContest.rInfo._cfg._propCfg._propPool;
                var buffCfg = buffPool.find(val => val._id == curGridData._id);
                _player.PlayFxBuff(buffCfg._isGain);
                yield return new WaitForSecondsRealtime(0.9f);
                // The pickup view appears for timed buffs and for RandomLoseBuff; the loop polls
                // until the view hides itself.
                if (buffCfg._round > 0 || buffCfg._propType == eWheelDiscContestPropBuffType.RandomLoseBuff)
                {
                    var buffData = _buffData.find(val => val.id == buffCfg._id);
                    _getPropView.Show(buffCfg, buffData.icon);
                    while (_getPropView.gameObject.activeSelf)
                    {
                        yield return null;
                    }
                }
                if (buffCfg._propType == eWheelDiscContestPropBuffType.Atk)    //获取新buff时增加一次攻击
                {
                    yield return coPlayerAtk(_propAtkDamage, _propAtkIsCritical, _propAtkPower);
                    foreach (var buff in _propAtkSubBuffList)
                    {
                        var buffItem = _buffItems.Find(val => val.rCfg._id == buff._id);
                        if (buffItem != null)
                        {
                            buffItem.AddBuff(-1, item =>
                            {
                                _buffItemsCache.Push(item);
                                _buffItems.Remove(item);
                            });
                        }
                        var debuffItem = _debuffItems.Find(val => val.rCfg._id == buff._id);
                        if (debuffItem != null)
                        {
                            debuffItem.AddBuff(-1, item =>
                            {
                                _debuffItemsCache.Push(item);
                                _debuffItems.Remove(item);
                            });
                        }
                    }
                    if (_propAtkReset)  //boss进入下一关
                    {
                        if (rwBossHp <= 0)
                        {
                            //boss死亡表现
                            yield return coBossDie();
                        }
                        yield return coReset();
                        // After the board resets on a killed boss, the rest of this landing,
                        // including adding the picked-up buff's item and the final pause, is
                        // skipped.
                        if (rwBossHp <= 0)
                        {
                            yield break;
                        }
                    }
                }
                else if (buffCfg._propType == eWheelDiscContestPropBuffType.UpAtk)  //增加攻击力
                {
                    _atk += (int)buffCfg._val;
                    _playerInfo.SetAtk(_atk, true);
                }
                else if (buffCfg._propType == eWheelDiscContestPropBuffType.UpFatalRate)    //增加暴击率
                {
                    _fatalRate += (int)buffCfg._val;
                    _playerInfo.SetFatalRate(_fatalRate, _hasFatalRateMaxProp, true);
                }
                else if (buffCfg._propType == eWheelDiscContestPropBuffType.FatalAtk)   //暴击必定触发
                {
                    _hasFatalRateMaxProp = true;
                    _playerInfo.SetFatalRate(_fatalRate, _hasFatalRateMaxProp, true);
                }
                else if (buffCfg._propType == eWheelDiscContestPropBuffType.AddBossHp)  //增加boss血量
                {
                    // Clamped to the configured maximum, so 950 + 100 with a 1000 cap gives 1000.
                    // It goes through rwBossHp, so the minimum reached is unchanged.
                    rwBossHp = (rwBossHp + (int)buffCfg._val).min(GActivity_WheelDiscContest.rInfo.rBattleCfg._bossHp);   //boss血量不能比最大值还大
                    _boss.PlayFxHp((int)buffCfg._val);
                    Ex.fmod_eventPlay("", "UI/ui_monopoly_boss_buff", Vector3.zero);
                    RefreshBossHp(rwBossHp, _bossMinHp);
                }
                else if (buffCfg._propType == eWheelDiscContestPropBuffType.DownAtk)    //减少攻击力
                {
                    // Attack never drops below 1; 3 minus 5 gives 1.
                    _atk = (_atk - (int)buffCfg._val).max(1);
                    _playerInfo.SetAtk(_atk, true);
                }
                else if (buffCfg._propType == eWheelDiscContestPropBuffType.RandomLoseBuff)     //丢失随机buff
                {
                    // Shows the removal chosen in LoadRunData; when nothing was removed there,
                    // nothing happens on screen. The callback also clears the FatalAtk crit
                    // display or the boss fire effect when the lost buff provided them.
                    var curBuffItem = _propRemoveBuff == null ? null : _buffItems.Find(val => val.rCfg._id == _propRemoveBuff._id);
                    if (curBuffItem != null)
                    {
                        var curBuffCfg = curBuffItem.rCfg;
                        curBuffItem.RemoveBuff(item =>
                        {
                            _buffItemsCache.Push(item);
                            _buffItems.Remove(item);
                            if (curBuffCfg._propType == eWheelDiscContestPropBuffType.FatalAtk)
                            {
                                _hasFatalRateMaxProp = false;
                                _playerInfo.SetFatalRate(_fatalRate, _hasFatalRateMaxProp, true);
                            }
                            else if (curBuffCfg._propType == eWheelDiscContestPropBuffType.Firing)
                            {
                                _boss.PlayFxFire(false);
                            }
                        });
                    }
                }
                else if (buffCfg._propType == eWheelDiscContestPropBuffType.Firing) //火元素buff
                {
                    _boss.PlayFxFire(true);
                    Ex.fmod_eventPlay("", "UI/ui_monopoly_boss_burn", Vector3.zero);
                }
                else if (buffCfg._propType == eWheelDiscContestPropBuffType.Stop) //行动停止，只播放减少次数动画，不会移动，也不产生效果点，在回合结算时删除
                {
                    _player.PlayFxStop(true);
                }
                // Mirrors AddBuff: an existing item gains the configured rounds unless the buff is
                // _isOnly, and a buff not yet shown gets a new item with the add effect.
                if (buffCfg._round > 0)
                {
                    if (buffCfg._isGain)
                    {
                        var item = _buffItems.Find(val => val.rCfg._id == buffCfg._id);
                        if (item != null)   //已经有同种buff，添加buff数量即可
                        {
                            if (!buffCfg._isOnly)//多次拾取，都可以生效，则增加数量
                            {
                                item.AddBuff(buffCfg._round, null);
                            }
                        }
                        else //还没有，则添加新的buff小框
                        {
                            item = GetBuffItem(buffCfg, buffCfg._round);
                            _buffItems.Add(item);
                            item.PlayAddFx();
                        }
                    }
                    else
                    {
                        var item = _debuffItems.Find(val => val.rCfg._id == buffCfg._id);
                        if (item != null)   //已经有同种buff，添加buff数量即可
                        {
                            if (!buffCfg._isOnly)//多次拾取，都可以生效，则增加数量
                            {
                                item.AddBuff(buffCfg._round, null);
                            }
                        }
                        else //还没有，则添加新的buff小框
                        {
                            item = GetBuffItem(buffCfg, buffCfg._round);
                            _debuffItems.Add(item);
                            item.PlayAddFx();
                        }
                    }
                }
                yield return new WaitForSecondsRealtime(1);
            }
        }

        /// <summary>
        /// 一回合结束
        /// </summary>
        /// <returns></returns>
        IEnumerator coEndRound()
        {
            if (_fireAtkDamage > 0)
            {
                _boss.AniBeAtk(_fireAtkDamage, false, 1, true);
                rwBossHp = (rwBossHp - _fireAtkDamage).max(0);
                RefreshBossHp(rwBossHp, _bossMinHp);
            }
            foreach (var subBuff in _moveEndSubBuffList)
            {
                var buffItem = _buffItems.Find(val => val.rCfg._propType == subBuff._propType);
                if (buffItem != null)
                {
                    buffItem.AddBuff(-1, item =>
                        {
                            _buffItemsCache.Push(item);
                            _buffItems.Remove(item);
                            if (subBuff._propType == eWheelDiscContestPropBuffType.Firing)
                            {
                                _boss.PlayFxFire(false);
                            }
                        }
                    );
                }
                else
                {
                    var debuffItem = _debuffItems.Find(val => val.rCfg._propType == subBuff._propType);
                    if (debuffItem != null)
                    {
                        debuffItem.AddBuff(-1, item =>
                        {
                            _debuffItemsCache.Push(item);
                            _debuffItems.Remove(item);
                        });
                    }
                }
            }
            if (_fireAtkReset)  //boss进入下一关
            {
                if (rwBossHp <= 0)
                {
                    //boss死亡表现
                    yield return coBossDie();
                }
                yield return coReset();
            }
        }

        /// <summary>
        /// 角色攻击
        /// </summary>
        /// <param name="damage"></param>
        /// <param name="isCritical"></param>
        /// <param name="power"></param>
        /// <returns></returns>
        IEnumerator coPlayerAtk(int damage, bool isCritical, float power)
        {
            if (_player.RoleDir(_boss.rHitPos, _player.transform.position, true, 0.1f, false))   //角色转身，面向boss, 大于0.1秒的转身需要等待
            {
                yield return new WaitForSecondsRealtime(_atkBeginWaitTime);
            }
            _player.AniAtk(_boss.rHitPos, _atkTime);
            var atkEndTime = _atkTime;
            if (damage <= 0)   //玩家没有命中boss
            {
                atkEndTime -= _atkWaitMissTime;
                yield return new WaitForSecondsRealtime(_atkWaitMissTime);   //玩家命中boss前的等待时间
            }
            else if (isCritical)   //暴击
            {
                atkEndTime -= _atkWaitCriticalTime;
                yield return new WaitForSecondsRealtime(_atkWaitCriticalTime);   //玩家命中boss前的等待时间
            }
            else  //无暴击时，击中
            {
                atkEndTime -= _atkWaitHitTime;
                yield return new WaitForSecondsRealtime(_atkWaitHitTime);   //玩家命中boss前的等待时间
            }

            _boss.AniBeAtk(damage, isCritical, power, false);  //boss受击
            rwBossHp = (rwBossHp - damage).max(0);   //计算boss血量
            RefreshBossHp(rwBossHp, _bossMinHp);
            yield return new WaitForSecondsRealtime(atkEndTime);    //玩家攻击结束的时长
            yield return new WaitForSecondsRealtime(_atkOverWaitTime);   //玩家攻击后的停顿，后续播放buff时可能会停时间，这里记录攻击后的停顿时间
        }

        /// <summary>
        /// boss死亡表现
        /// </summary>
        /// <returns></returns>
        IEnumerator coBossDie()
        {
            _boss.AniDie();
            yield return new WaitForSecondsRealtime(1.7f);
            _boss.ShowKillText(true);
            yield return new WaitForSecondsRealtime(0.2f);
        }

        /// <summary>
        /// 进入下一关表现
        /// </summary>
        /// <returns></returns>
        IEnumerator coReset()
        {
            yield return null;
            _mapIndex++;
            // The list covers every reset in this roll; items already removed by an earlier
            // coReset are no longer found, so the loop skips them.
            if (_resetRemoveBuffList.Count > 0)
            {
                foreach (var buffCfg in _resetRemoveBuffList)
                {
                    var buffItem = _buffItems.Find(val => val.rCfg._id == buffCfg._id);
                    if (buffItem != null)
                    {
                        buffItem.RemoveBuff(item =>
                        {
                            _buffItemsCache.Push(item);
                            _buffItems.Remove(item);
                            if (buffCfg._propType == eWheelDiscContestPropBuffType.FatalAtk)
                            {
                                _hasFatalRateMaxProp = false;
                                _playerInfo.SetFatalRate(_fatalRate, _hasFatalRateMaxProp, true);
                            }
                        });
                    }
                    var debuffItem = _debuffItems.Find(val => val.rCfg._id == buffCfg._id);
                    if (debuffItem != null)
                    {
                        debuffItem.RemoveBuff(item =>
                        {
                            _debuffItemsCache.Push(item);
                            _debuffItems.Remove(item);
                        });
                    }
                }
                yield return new WaitForSecondsRealtime(0.2f);
            }
            Ex.fmod_eventPlay("", "UI/ui_monopoly_restart", Vector3.zero);
            //角色出现动画
            _player.PlayFxFlash(true);
            Ex.fmod_eventPlay("", "UI/ui_monopoly_smoke", Vector3.zero);
            yield return new WaitForSecondsRealtime(0.2f);
            //地图物品出现，连起来播出现动画
            for (var i = 0; i < _mapData[_mapIndex].Length; i++)
            {
                var data = _mapData[_mapIndex][i];
                var mapItem = _mapItems[i];
                if (data._type == eWheelDiscContestPropType.Award)
                {
                    var awardData = GActivity_WheelDiscContest.rInfo._cfg._propCfg._awardPool.find(val => val._id == data._id);
                    mapItem.TweenRefresh(()=> {
                        mapItem.Refresh(awardData._item, _mapAwardColor, ShowMapBoxDesc, HidePopBox);
                    });
                }
                else if (data._type == eWheelDiscContestPropType.Buff)
                {
                    var buffCfg = GActivity_WheelDiscContest.rInfo._cfg._propCfg._propPool.find(val => val._id == data._id);
                    var buffData = _buffData.find(val => val.id == buffCfg._id);
                    mapItem.TweenRefresh(() => { 
                        mapItem.Refresh(buffData.icon, buffCfg._isGain ? _mapBuffColor : _mapDebuffColor, ShowMapBoxDesc, HidePopBox);
                    });
                }
                else if (data._type == eWheelDiscContestPropType.Atk)
                {
                    mapItem.TweenRefresh(() => {
                        mapItem.Refresh(_mapAtkIcon, _mapAtkColor, ShowMapBoxDesc, HidePopBox, true);
                    });
                }
                else if (data._type == eWheelDiscContestPropType.None)
                {
                    mapItem.TweenRefresh(() => {
                        mapItem.Refresh(_mapAwardColor, ShowMapBoxDesc, HidePopBox);
                    });
                }
                yield return new WaitForSecondsRealtime(0.05f);
            }
            _player.Move(_startPoint.position, false, 0);
            _player.RoleDir(_mapItems[0].transform.localPosition, _startPoint.transform.localPosition, false, 0);
            _player.PlayFxFlash(true);
            Ex.fmod_eventPlay("", "UI/ui_monopoly_smoke_01", Vector3.zero);
        }



        /// <summary>
        /// 载入执行数据
        /// </summary>
        private void LoadRunData()
        {
            //开始执行，减少骰子
            if (_isHighDice)
            {
                _saveData._highDiceNum--;
            }
            else
            {
                _saveData._diceNum--;
            }
            // The stage index is taken before this roll's damage, so the analytics report the
            // stage the roll began in.
            var rIndex = GActivity_WheelDiscContest.instance.GetBossStageCfgIndex(_saveData._bossMinHp, false);
            var processStr = GActivity_WheelDiscContest.rInfo.rBossStageCfg.Length == rIndex ? "last" : rIndex.ToString();
            "gameActivity".sendGa("monopoly", string.Format("process_{0}",rIndex), "type", (_isHighDice ? 1 : 0).ToString());
            // Read after the decrement, so the log's old value is this count plus one, e.g. 5
            // before the roll gives "5,-1,4".
            var diceNum = !_isHighDice ? _saveData._diceNum : _saveData._highDiceNum;
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource, _isHighDice ? "遥控骰子" : "普通骰子", string.Format("老:{0},变量:{1},新:{2}", diceNum + 1, -1, diceNum), DataNet.LogScene.WheelDiscContest);
            Glb<Ui_GameActivity>.Inst.CheckBtnWheelDiscContestEventState();   //红点刷新提示
            //任务
            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.wheelDiscContestUseDice);
            _saveData._cumulativeUseDiceNum++;
            if (_isHighDice)
            {
                _saveData._recordHighDiceNum++;
            }
            else
            {
                _saveData._recordDiceNum++;
            }
            // Starts from the saved cell; -1 (start marker) steps to cell 0 first. With 20 cells,
            // standing on 18 and moving 4 visits 19, 0, 1, 2.
            var oldIndex = _saveData._playerPoint;  //上一次角色位置
            //玩家移动过程
            for (var i = 0; i < _moveNum; i++)
            {
                //移动一格
                if (oldIndex + 1 >= GActivity_WheelDiscContest.instance.rMapGridNum)
                {
                    oldIndex = 0;
                }
                else
                {
                    oldIndex++;
                }
                var curGridData = _saveData._map[oldIndex];
                if (curGridData._type == eWheelDiscContestPropType.Atk)    //玩家普攻
                {
                    // PlayAtk has already lowered the saved boss HP at this point, so the grid
                    // attack lists just store, for each attack, what coBattle will replay later.
                    // Movement stops on the attack that changes the boss stage, and the player does
                    // not go on to the cells beyond it.
                    var atkSubBuffList = new List<WheelDiscContestPropDataConfig>();
                    _gridAtkReset = PlayAtk(out _gridAtkDamage, out _gridAtkIsCritical, out _gridAtkPower, ref atkSubBuffList);
                    _nowAtkSubBuffList.AddRange(atkSubBuffList);
                    _gridAtkDamages.Add(_gridAtkDamage);
                    _gridAtkCriticals.Add(_gridAtkIsCritical);
                    _gridAtkPowers.Add(_gridAtkPower);
                    _gridAtkSubBuffLists.Add(atkSubBuffList);
                    if (_gridAtkReset)  //boss进入下一关
                    {
                        break;
                    }
                }
            }
            var propPool = GActivity_WheelDiscContest.rInfo._cfg._propCfg._propPool;
            // When the walk ended on a stage change, the player is already back at -1 on a fresh
            // board, so the landing cell is not applied.
            if (_gridAtkReset) //boss进入下一关
            {
                ResetBossStage();
            }
            else if (_moveNum > 0)
            {
                _saveData._playerPoint = oldIndex; //角色如果移动过了，修改下标
                var curGridData = _saveData._map[oldIndex];
                if (curGridData._type == eWheelDiscContestPropType.Award)   //获取奖励
                {
                    var awardCfg = GActivity_WheelDiscContest.rInfo._cfg._propCfg._awardPool.find(val => val._id == curGridData._id);
                    // Granted now; coMoveEnd only shows the award window.
                    Game_CompositeItem.AddItem(awardCfg._item);
                }
                else if (curGridData._type == eWheelDiscContestPropType.Buff)   //获取buff
                {
                    var buffCfg = propPool.find(val => val._id == curGridData._id);
                    if (buffCfg._propType == eWheelDiscContestPropBuffType.Atk)    //获取新buff时增加一次攻击
                    {
                        // The attack is settled against the save, which has already taken any grid
                        // attacks from this walk; a stage change here resets the board the same
                        // way a grid attack does.
                        _propAtkReset = PlayAtk(out _propAtkDamage, out _propAtkIsCritical, out _propAtkPower, ref _propAtkSubBuffList);
                        if (_propAtkReset)  //boss进入下一关
                        {
                            ResetBossStage();
                        }
                    }
                    else if (buffCfg._propType == eWheelDiscContestPropBuffType.UpAtk)  //增加攻击力
                    {
                        _saveData._atk += (int)buffCfg._val;
                    }
                    else if (buffCfg._propType == eWheelDiscContestPropBuffType.UpFatalRate)    //增加暴击率
                    {
                        _saveData._fatalRate += (int)buffCfg._val;
                    }
                    else if (buffCfg._propType == eWheelDiscContestPropBuffType.AddBossHp)  //增加boss血量
                    {
                        _saveData.rwBossHp = (_saveData.rwBossHp + (int)buffCfg._val).min(GActivity_WheelDiscContest.rInfo.rBattleCfg._bossHp);   //boss血量不能比最大值还大
                    }
                    else if (buffCfg._propType == eWheelDiscContestPropBuffType.DownAtk)    //减少攻击力
                    {
                        _saveData._atk = (_saveData._atk - (int)buffCfg._val).max(1);
                    }
                    else if (buffCfg._propType == eWheelDiscContestPropBuffType.RandomLoseBuff)     //丢失随机buff
                    {
                        // Picks one gain buff uniformly from the snapshot and removes it from both
                        // the snapshot and the save; with no gain buffs held, nothing is lost. The
                        // pick is kept in _propRemoveBuff for the replay.
                        var gainList = new List<WheelDiscContestPropDataSave>();
                        foreach (var buff in _curBuff)
                        {
                            var buffData = propPool.find(val => val._id == buff._id);
                            if (buffData != null && buffData._isGain)
                            {
                                gainList.Add(buff);
                            }
                        }
                        if (gainList.Count > 0)
                        {
                            var randomIndex = UnityEngine.Random.Range(0, gainList.Count);
                            var removeBuff = gainList[randomIndex];
                            _curBuff.Remove(removeBuff);
                            randomIndex = _saveData._buffState.FindIndex(val=> val._id == removeBuff._id);
                            _saveData._buffState.RemoveAt(randomIndex);
                            _propRemoveBuff = removeBuff;
                        }
                    }
                    else if (buffCfg._round > 0)    //时效性buff
                    {
                        // Buffs with round type None also go into the snapshot at once, so a
                        // Firing buff of that type picked up now already burns in the end-of-round
                        // loop below.
                        AddBuff(buffCfg, buffCfg._round, buffCfg._roundType == eWheelDiscContestRoundType.None);
                    }
                    // Only high-dice rolls report which event cell was landed on.
                    if (_isHighDice)
                    {
                        "gameActivity".sendGa("monopoly", "process_" + processStr, "eventID", buffCfg._id.ToString());
                    }
                }

            }
            // The stage before the fire tick; comparing it with the stage after tells whether fire
            // alone changed the stage.
            var oldStage = GActivity_WheelDiscContest.instance.GetBossStageCfg(_saveData._bossMinHp, false);
            //玩家行动结束，pve回合结算期，掉buff，这里就一回合结束播动画，没有播放获取buff动画
            var index = 0;
            // Walks the snapshot and ticks Firing and boss-invincible buffs by one round. When
            // SubBuff removes a buff, the same index now holds the next entry, so the index only
            // advances when nothing was removed. Firing deals its value to a living boss, e.g. 120
            // HP with a value of 50 leaves 70.
            while (index < _curBuff.Count)
            {
                var buff = _curBuff[index];
                var buffCfg = propPool.find(val => val._id == buff._id);
                var isAdd = true;
                if (buffCfg._propType == eWheelDiscContestPropBuffType.Firing)  //火元素（包括结算时伤害减少一次）
                {
                    if (_saveData.rwBossHp > 0) //如果点数移动行为已经将boss打死，则不再计算火元素伤害
                    {
                        _saveData.rwBossHp = (_saveData.rwBossHp - (int)buffCfg._val).max(0);
                        _fireAtkDamage += (int)buffCfg._val;
                    }
                    isAdd = !SubBuff(buffCfg._id, 1);
                    _moveEndSubBuffList.Add(buffCfg);
                }
                else if (buffCfg._propType == eWheelDiscContestPropBuffType.BossInvincible || buffCfg._propType == eWheelDiscContestPropBuffType.BossRateInvincible)  //boss无敌
                {
                    isAdd = !SubBuff(buffCfg._id, 1);
                    _moveEndSubBuffList.Add(buffCfg);
                }
                if (isAdd)
                {
                    index++;
                }
            }
            var curStage = GActivity_WheelDiscContest.instance.GetBossStageCfg(_saveData._bossMinHp, false);
            //火元素杀死boss，删除buff
            _fireAtkReset = curStage != oldStage;
            if (_fireAtkReset)
            {
                ResetBossStage();
            }
        }


        /// <summary>
        /// 重置boss关卡，地图刷新
        /// </summary>
        private void ResetBossStage()
        {
            GActivity_WheelDiscContest.instance.ResetMap(_saveData);
            _mapData.Add(_saveData._map.deepClone());
            _saveData._playerPoint = -1;    //起始位置
            var propPool = GActivity_WheelDiscContest.rInfo._cfg._propCfg._propPool;
            var i = 0;
            while (i < _saveData._buffState.Count)
            {
                var buff = _saveData._buffState[i];
                var buffCfg = propPool.find(val => val._id == buff._id);
                if (buffCfg != null && buffCfg._roundType == eWheelDiscContestRoundType.Level) //到下一boss的buffcfg
                {
                    _saveData._buffState.Remove(buff);
                    _resetRemoveBuffList.Add(buffCfg);
                }
                else
                {
                    i++;
                }
            }
            var rIndex = GActivity_WheelDiscContest.instance.GetBossStageCfgIndex(_saveData._bossMinHp, false);
            var processStr = GActivity_WheelDiscContest.rInfo.rBossStageCfg.Length == rIndex ? "last" : rIndex.ToString();
            "gameActivity".sendGa("monopoly", "processAccess_" + processStr, "totalNum",
                string.Format("all_{0}_dice_{1}_highDice_{2}", _saveData._cumulativeUseDiceNum.ToString(), _saveData._recordDiceNum, _saveData._recordHighDiceNum));
            "gameActivity".sendGa("monopoly", "processAccess_" + processStr, "totalAtt",
                string.Format("atk_{0}_fatalRate_{1}", _saveData._atk, _saveData._fatalRate));
        }

        /// <summary>
        /// 添加buffer
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="round"></param>
        /// <param name="isNowAdd">是否刚获得并提供实时效果</param>
        private void AddBuff(WheelDiscContestPropDataConfig cfg, int round, bool isNowAdd)
        {
            var hasIndex = _saveData._buffState.FindIndex(val => val._id == cfg._id);
            WheelDiscContestPropDataSave curSaveData = null;
            //快照里如果有，给快照buff增加次数
            if (hasIndex >= 0)
            {
                if (cfg._isOnly) //只能保留一个时，再次获取不增加回合数
                {
                    return;
                }
                curSaveData = _saveData._buffState[hasIndex];
                curSaveData._round += round;
            }
            else
            {
                curSaveData = new WheelDiscContestPropDataSave();
                curSaveData._id = cfg._id;
                curSaveData._round = round;
                _saveData._buffState.Add(curSaveData);
            }
            //当前buff，给当前值增加次数
            if (isNowAdd)
            {
                var curIndex = _curBuff.FindIndex(val => val._id == cfg._id);
                if (curIndex >= 0)
                {
                    _curBuff[curIndex] = curSaveData.deepClone();
                }
                else
                {
                    _curBuff.Add(curSaveData.deepClone());
                }
            }
        }

        /// <summary>
        /// 删除buff
        /// </summary>
        /// <param name="buffId"></param>
        /// <param name="round"></param>
        /// <returns>被删掉返回true，没有被删返回false</returns>
        private bool SubBuff(int buffId, int round)
        {
            var hasIndex = _saveData._buffState.FindIndex(val => val._id == buffId);
            WheelDiscContestPropDataSave curSaveData = null;
            //快照里如果有，给快照buff减去次数
            if (hasIndex >= 0)
            {
                curSaveData = _saveData._buffState[hasIndex];
                curSaveData._round -= round;
                //如果次数小于等于0，则快照buff和当前buff需要删除
                if (curSaveData._round <= 0)
                {
                    var index = _curBuff.FindIndex(val => val._id == curSaveData._id);
                    if (index >= 0)
                    {
                        _curBuff.RemoveAt(index);
                    }
                    _saveData._buffState.RemoveAt(hasIndex);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 玩家攻击
        /// </summary>
        /// <param name="damage"></param>
        /// <param name="isCritical"></param>
        /// <param name="removeBuffList"></param>
        /// <returns></returns>
        public bool PlayAtk(out int damage, out bool isCritical, out float power, ref List<WheelDiscContestPropDataConfig> removeBuffList)
        {
            isCritical = false; //是否是暴击伤害
            power = 0;  //伤害倍率
            var propPool = GActivity_WheelDiscContest.rInfo._cfg._propCfg._propPool;
            // Reads the saved attack and crit rate, which an UpAtk or DownAtk landing later in the
            // same roll has not changed yet, since attacks on the walk are settled before the
            // landing.
            var atk = _saveData._atk;   //玩家攻击力
            var fatalRate = _saveData._fatalRate;   //玩家暴击率
            var fatalMultiData = GActivity_WheelDiscContest.rInfo.rBattleCfg._fatalPower;    //暴击倍率
            var oldStage = GActivity_WheelDiscContest.instance.GetBossStageCfg(_saveData._bossMinHp, false);
            var atkPower = 0f;  //伤害倍率（最小为1）
            WheelDiscContestPropDataConfig firingBuff = null;   //buf里面有没有火元素
            WheelDiscContestPropDataConfig doubleAtkDuringFiringBuff = null;    //火元素加成倍率
            WheelDiscContestPropDataConfig fatalAtkBuff = null; //暴击直接判定
            WheelDiscContestPropDataConfig bossInvincibleBuff = null;   //boss无敌buff
            WheelDiscContestPropDataConfig bossRateInvincibleBuff = null;   //boss几率无敌buff 
            var tempBuffList = new List<WheelDiscContestPropDataConfig>();
            foreach (var buff in _curBuff)
            {
                var buffCfg = propPool.find(val => val._id == buff._id);
                if (buffCfg != null)
                {
                    if (buffCfg._propType == eWheelDiscContestPropBuffType.DoubleAtkDuringFiring)  //火元素加成倍率
                    {
                        doubleAtkDuringFiringBuff = buffCfg;
                        tempBuffList.Add(buffCfg);
                    }
                    else if (buffCfg._propType == eWheelDiscContestPropBuffType.Firing) //火元素
                    {
                        firingBuff = buffCfg;
                    }
                    else if (buffCfg._propType == eWheelDiscContestPropBuffType.FatalAtk)  //暴击直接判定
                    {
                        fatalAtkBuff = buffCfg;
                    }
                    else if (buffCfg._propType == eWheelDiscContestPropBuffType.BossInvincible) //boss无敌
                    {
                        bossInvincibleBuff = buffCfg;
                    }
                    else if (buffCfg._propType == eWheelDiscContestPropBuffType.BossRateInvincible)    //boss几率无敌
                    {
                        bossRateInvincibleBuff = buffCfg;
                    }
                }
            }

            // DoubleAtkDuringFiring loses a round on every attack, even when the boss is
            // invincible or no Firing buff is active; the caller gets the list to animate the
            // tick.
            foreach (var buff in tempBuffList)  //当前伤害会覆盖的buff
            {
                SubBuff(buff._id, 1);
                removeBuffList.Add(buff);
            }
            var isInvincible = false;   //是否boss无敌
            if (bossInvincibleBuff != null)     //boss无敌
            {
                isInvincible = true;
            }
            else if (bossRateInvincibleBuff != null && UnityEngine.Random.Range(0, 100) < bossRateInvincibleBuff._val)     //boss概率无敌
            {
                isInvincible = true;
            }
            if (!isInvincible)  //boss无敌的时候，不产生伤害
            {
                if (firingBuff != null && doubleAtkDuringFiringBuff != null)
                {
                    atkPower += doubleAtkDuringFiringBuff._val; //时效性buff上增加的倍率
                }
                if (fatalAtkBuff != null)    //直接判定暴击
                {
                    fatalRate = 100;
                }
                var isFatal = false;
                if (UnityEngine.Random.Range(0, 100) < fatalRate)    //是否暴击
                {
                    isFatal = true;
                }
                damage = atk;     //造成攻击力的伤害
                // Example: attack 10 and crit power 1.5 give 15. With Firing and a
                // DoubleAtkDuringFiring value of 2, the multiplier is 2 and the damage becomes 30.
                // Without those buffs the multiplier is floored to 1.
                if (isFatal)
                {
                    float tempF = damage * fatalMultiData;
                    damage = Mathf.RoundToInt(tempF);
                }
                atkPower = atkPower.max(1);
                float temp = damage * atkPower;
                damage = Mathf.RoundToInt(temp);  //玩家造成的数值
                isCritical = isFatal;
                power = atkPower;
                _saveData.rwBossHp = (_saveData.rwBossHp - damage.max(0)).max(0);   //计算boss血量
                // The stage is looked up from the lowest HP reached, which rwBossHp has just
                // lowered, so only damage that crosses a threshold returns true.
                return oldStage != GActivity_WheelDiscContest.instance.GetBossStageCfg(_saveData._bossMinHp, false);
            }
            else
            {
                // An invincible hit reports 0 damage, no crit and power 0, and coPlayerAtk plays
                // it as a miss.
                damage = 0;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Inspector entry pairing a prop config id with the icon shown for that buff.
        /// </summary>
        [Serializable]
        public class BuffData
        {
            public int id;
            public Sprite icon;
        }
    }
}
