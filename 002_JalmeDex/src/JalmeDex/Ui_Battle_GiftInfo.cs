/*
 * Drives the battle screen's gift and reminder panel. The panel is a set of entry buttons, each
 * shown only while its reward, refresh or unlock is pending, plus the tutorial sequences that
 * point at them. Check* methods add or remove string keys in BattleUiEventManager so other UI can
 * tell something is pending. Show* methods switch the matching objects on or off when ShowView
 * opens the panel. Level-based checks run once per new level through isNewLevel, and the daily
 * group runs once unless forced. ShowView resets the layout, hides every entry, reruns the checks,
 * shows entries and then looks for a tutorial to start; most button handlers forward to Ui_Battle.
 */
using CommonCode;
using Season2;
using JalmeDex.Ads;
using DG.Tweening;
using Season6;
using Shimmer;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Battle_GiftInfo : MonoBehaviour
    {
        /// <summary>
        /// Root of the panel content; hidden in Awake, HideView and at the end of the close tween,
        /// and shown by ShowView.
        /// </summary>
        [SerializeField] private GameObject _rect;
        [SerializeField] private RectTransform _view; // 移动UI位置
        /// <summary>
        /// Backdrop behind the panel, turned on only after the "show" tween finishes and off
        /// whenever the panel hides or reopens.
        /// </summary>
        [SerializeField] private GameObject _shadow;
        /// <summary>
        /// Container of the entry buttons; ShowView resets it to (0,0), and GuideRefreshHintRect
        /// shifts it during a tutorial.
        /// </summary>
        [SerializeField] private RectTransform _hintBtnFrame;
        /// <summary>
        /// Starting x for _view, applied on every ShowView before the "show" tween plays.
        /// </summary>
        [SerializeField] private float _viewBeginPosX;
        /// <summary>
        /// Plays the "show" and "close" animations whose completion callbacks flip _isShowView.
        /// </summary>
        [SerializeField] private CustomTween _uiTween;
        /// <summary>
        /// Its blocksRaycasts flag is turned off while a tutorial is pending and back on when a
        /// guide step starts or the object is enabled.
        /// </summary>
        [SerializeField] private CanvasGroup _canvasGroup;

        [Header("楼层新增掉落")]
        [SerializeField] private GameObject _dropOutUnlock;
        [Header("副本解锁")]
        [SerializeField] private GameObject _newUnlockDungeon;
        [Header("商城限时礼包")]
        [SerializeField] private GameObject[] _shopGift;
        [Header("每日副本碎片")]
        [SerializeField] private RectTransform _dungeonShard;
        /// <summary>
        /// Extra markers shown alongside the shard entry when the "monGift1" monthly gift is owned.
        /// </summary>
        [SerializeField] private GameObject[] _dungeonShardHint;
        [Header("竞技场刷新")]
        [SerializeField] private RectTransform _arenaRefresh;
        [Header("商城装备宝箱解锁")]
        [SerializeField] private GameObject[] _shopEquipGift;
        [Header("每日月卡钻石")]
        [SerializeField] private RectTransform _monthlyGem;
        [Header("每日矿井月卡")]
        [SerializeField] private RectTransform _s6MonthlyGem;
        [Header("天赋刷新提示")]
        [SerializeField] private GameObject _perkReset;
        [Header("商城随机商店刷新")]
        [SerializeField] private GameObject _shopRefresh;
        [Header("福利活动")]
        [SerializeField] private GameObject _welfareActivit;
        [Header("叔叔的馈赠")]
        [SerializeField] private GameObject _novicesReward;
        /// <summary>
        /// Badge on the reward entry; CheckNovicesReward writes the count of claimable items into
        /// its "Text" child.
        /// </summary>
        [SerializeField] private GameObject _novicesRewardTag;
        [Header("S6铲子")]
        [SerializeField] private RectTransform _s6Hole;
        /// <summary>
        /// Shows the weekly reward amount from S6Config, formatted as "x" plus toKMBStr.
        /// </summary>
        [SerializeField] private Text _s6HoleCountTxt;
        [Header("广告角色Buff")]
        [SerializeField] private GameObject _adsRoleBuff;
        /// <summary>
        /// ShowAdsRoleBuff reads indexes 0 to 2, so three states are required.
        /// </summary>
        [SerializeField] private CustomUiState[] _adsBuff;
        [Header("广告钻石")]
        [SerializeField] private Ui_RewardedAdHandle _adsGemHandel;

        /// <summary>
        /// Callback handed to ShowView; invoked once at the end of the close tween and then cleared
        /// so it cannot fire twice.
        /// </summary>
        private Action _onClose;
        private bool _isShowView = false;
        /// <summary>
        /// Set after the first daily check run so later CheckEvenryday calls do nothing unless
        /// forced with isCheck.
        /// </summary>
        private bool isCheckEvenryday;

        /// <summary>
        /// Pool of template clones for new dungeon unlocks; it only grows, and entries past the
        /// current count are hidden rather than destroyed.
        /// </summary>
        private List<GameObject> dungeonNewLockItems = new List<GameObject>();

        /// <summary>
        /// Starts true so the first UnlockLevelCheck runs; set back to true by the new-level event
        /// and cleared once the level checks complete.
        /// </summary>
        public bool isNewLevel = true;

        /// <summary>
        /// 界面显示中
        /// </summary>
        public bool rIsShowView
        {
            // True only between the end of the "show" tween and either HideView or the message
            // rect callback after the close tween; the guide_* methods start their tutorials only
            // while it is true.
            get { return _isShowView; }
        }

        void Awake()
        {
            // 监听事件
            Game_Level.onNewLevelEvent += onNewLevelEvent;

            // Panel and backdrop start hidden; only ShowView reveals them.
            _rect.gameObject.SetActive(false);
            _shadow.SetActive(false);

            // Registers this instance globally; OnDestroy clears it, so other code reaching
            // Glb<Ui_Battle_GiftInfo>.Inst must expect null after destruction.
            Glb<Ui_Battle_GiftInfo>.Inst = this;

            // Daily reset runs before the daily checks so their day comparisons see the reset save
            // data.
            Game_SaveLoad.checkDailyReset();

            // Called with false, so this counts as the single unforced run of the daily group.
            CheckEvenryday(false);
        }

        void OnEnable()
        {
            SetCanvasGroupRaycasts(true);
            // Re-enabling refreshes the level, perk and ad checks, because the event keys they
            // register may have changed while the object was off.
            OnceCheck();
        }

        void OnDestroy()
        {
            // Unsubscribes from the static event so a destroyed instance is no longer called on
            // level change.
            Game_Level.onNewLevelEvent -= onNewLevelEvent;

            Glb<Ui_Battle_GiftInfo>.Inst = null;
        }

        void OnDisable()
        {
            // Disabling drops the panel immediately without the close tween, so _onClose is not
            // invoked on this path.
            HideView();
        }

        void onNewLevelEvent()
        {
            // Marks the level as new before calling UnlockLevelCheck, which otherwise returns at
            // once.
            isNewLevel = true;
            UnlockLevelCheck();
        }

        public void HideView()
        {
            // Immediate hide: stops any running tween and clears the visible flag without
            // animation or the _onClose callback.
            _rect.gameObject.SetActive(false);
            _shadow.gameObject.SetActive(false);
            _uiTween.Dokill(false);
            _isShowView = false;
        }

        public void CloseView()
        {
            // The callback is cleared after it runs, and _isShowView only turns false once the
            // message rect has been shown again, so the panel counts as visible for the whole
            // close sequence.
            _uiTween.Play("close", () =>
            {
                _onClose?.Invoke();
                _onClose = null;
                _rect.gameObject.SetActive(false);
                Glb<Ui_Battle_MsgRect>.Inst.ShowMsgRect(() =>
                {
                    _isShowView = false;
                });
            });
        }
        public void CloseShadow()
        {
            Ex.delayCallAbs(0.02f, delegate () { _shadow.SetActive(false); });
        }
        // 设置可以点击状态
        public void SetCanvasGroupRaycasts(bool blocksRaycasts)
        {
            _canvasGroup.blocksRaycasts = blocksRaycasts;
        }
        /// <summary>
        /// Opening sequence: the message rect is hidden first, and only in its callback is the
        /// panel reset, refilled and animated in.
        /// </summary>
        public void ShowView(Action onClose = null)
        {
            _onClose = onClose;
            Glb<Ui_Battle_MsgRect>.Inst.HideMsgRect(() =>
            {
                // The perk reset button sets DOTween.timeScale to 0, so the show tween would not
                // play without restoring it here.
                DOTween.timeScale = 1f; // 一些时间轴特效，需要恢复时间刻度
                _hintBtnFrame.anchoredPosition = new Vector2(0f, 0f);
                _view.anchoredPosition = new Vector2(_viewBeginPosX, 0f);
                _rect.gameObject.SetActive(true); ;
                _shadow.SetActive(false);
                // All entries are hidden before ShowBtn turns back on only those whose conditions
                // hold, so no entry stays visible from an earlier opening.
                CloseAllBtn();
                OnceCheck();
                ShowBtn();
                // Runs before the show tween, while _isShowView is still false, so the guide_*
                // calls here only detect a tutorial and let coCheckGuide start it later.
                CheckGuide();
                _uiTween.Play("show", () =>
                {
                    // The backdrop and the visible flag wait for the tween to finish.
                    _isShowView = true;
                    _shadow.SetActive(true);
                });
            });
        }

        // 关掉所有物件
        public void CloseAllBtn()
        {
            _dropOutUnlock.SetActive(false);
            _newUnlockDungeon.SetActive(false);
            foreach (var item in _shopGift)
            {
                item.SetActive(false);
            }
            _dungeonShard.gameObject.SetActive(false);
            _arenaRefresh.gameObject.SetActive(false);
            foreach (var item in _shopEquipGift)
            {
                item.SetActive(false);
            }
            _monthlyGem.gameObject.SetActive(false);
            _s6MonthlyGem.gameObject.SetActive(false);
            _perkReset.SetActive(false);
            _shopRefresh.SetActive(false);
            _welfareActivit.SetActive(false);
            _novicesReward.SetActive(false);
            _s6Hole.gameObject.SetActive(false);
            _adsRoleBuff.gameObject.SetActive(false);
            _adsGemHandel.gameObject.SetActive(false);
        }
        // 显示物件
        public void ShowBtn()
        {
            // Runs the level checks first, so flags they write, such as the drop unlock hint and
            // the "unlock" dungeon list, are current when the Show* methods read them.
            UnlockLevelCheck();
            ShowDropOut();
            ShowDungeonNewUnlock();
            ShowShopGift();
            ShowShopEquipGiftUnlock();
            ShowDungeonShard();
            ShowArenaRefresh();
            ShowMonthlyGem();
            ShowS6Monthly();
            ShowShopRefresh();
            ShowPerkReset();
            ShowWelfareActivit();
            ShowNovicesReward();
            ShowS6HoleReset();
            ShowAdsRoleBuff();
            ShowAdsGem();

            // 广告放到扫荡巡逻
            if (Vals.Inst._versionType._curVersion == versionType.sweep)
            {
                _adsGemHandel.SetActive(false);
                _adsRoleBuff.SetActive(false);
            }
        }

        #region 显示物件
        private void ShowS6HoleReset()
        {
            // Passing true also registers the "s6HoleReset" key while the weekly reward is
            // available.
            if (CheckS6HoleReset(true))
            {
                _s6Hole.gameObject.SetActive(true);
                int weekHole = (int)SingletonConfig<S6Config>.instance.data.weekRewardHole;
                _s6HoleCountTxt.text = $"x{weekHole.toKMBStr()}";
            }
            else
            {
                _s6Hole.gameObject.SetActive(false);
            }
        }

        private void ShowAdsRoleBuff()
        {
            // Entry follows whether ads are enabled; each of the three states is still updated
            // when ads are off.
            _adsRoleBuff.SetActive(SG_AdsManager.Instance._isEnable);
            SetAdsRoleBuff(_adsBuff[0], eAdsRewardedIdType.addRoleBuff1);
            SetAdsRoleBuff(_adsBuff[1], eAdsRewardedIdType.addRoleBuff2);
            SetAdsRoleBuff(_adsBuff[2], eAdsRewardedIdType.addRoleBuff3);
        }

        private void ShowAdsGem()
        {
            // Hands the panel's own predicate to the ad handle before refreshing it; the predicate
            // is true once the ad gem hint flag has been cleared.
            _adsGemHandel._onIsLoading = isNotShowAdsGem;
            _adsGemHandel.RefreshState();
        }

        private bool isNotShowAdsGem()
        {
            return !Game_SaveLoad.rwAdsGemRefreshHint;
        }

        private void SetAdsRoleBuff(CustomUiState state, eAdsRewardedIdType type)
        {
            SG_RewardedAdInfo adInfo = SingletonConfig<SG_AdsConfig>.instance.GetRewardedAdConfig(type);
            RewardedAdBuffSaveData buffData = Game_SaveLoad.GetRewardedAdBuffData(type);

            // Chooses "canShow" when the saved buff data reports a buff for the configured value,
            // otherwise "cantShow".
            state.Change(buffData.isExistBuff(adInfo._value) ? "canShow" : "cantShow");
        }

        private void ShowNovicesReward()
        {
            _novicesReward.SetActive(CheckNovicesReward());
        }

        private void ShowWelfareActivit()
        {
            _welfareActivit.SetActive(CheckWelfareActivit());
        }

        private void ShowShopRefresh()
        {
            // Same condition as CheckShopRefresh, so the entry and its event key agree.
            _shopRefresh.SetActive(Check.isShopUnlocked() && Game_SaveLoad.rwShopRefreshHint);
        }

        private void ShowPerkReset()
        {
            // The entry stays up while the saved code differs from the configured reset code;
            // ui_btnPerkReset stores the configured code, which hides it.
            _perkReset.SetActive(Check.isPerkUnlocked() && Game_SaveLoad.rwResetPerkCode != (int)Vals.Inst._exVals._resetPerkCode);
        }

        private void ShowMonthlyGem()
        {
            if(Game_SaveLoad.rIsMonthlyGift("monGift1"))
            {
                // Both values are converted to whole days before comparing, so the entry returns
                // on the next calendar-day boundary of the server time, not 24 hours later; e.g.
                // last claim at 10.9 days, server 11.1 days: 11 - 10 = 1, shown; last 10.1, server
                // 10.9: 10 - 10 = 0, hidden.
                TimeSpan date = TimeSpan.FromTicks(Game_SaveLoad.rwLastMonthlyAwardCollect);
                TimeSpan serverDate = Game_SaveLoad.rDateOnServer;
                int day = serverDate.Days - date.Days;
                // The entry is also hidden while in the arena, which the matching CheckMonthlyGem
                // does not consider.
                _monthlyGem.gameObject.SetActive(!Check.isInArena() && day > 0);
            }
            else
            {
                _monthlyGem.gameObject.SetActive(false);
            }
        }

        private void ShowS6Monthly()
        {
            if (Game_SaveLoad.rIsMonthlyGift("s6MonGift"))
            {
                // Same whole-day comparison as ShowMonthlyGem, using the S6 gift's own
                // last-collect time.
                TimeSpan date = TimeSpan.FromTicks(Game_SaveLoad.rwLastS6MonthlyAwardCollect);
                TimeSpan serverDate = Game_SaveLoad.rDateOnServer;
                int day = serverDate.Days - date.Days;
                _s6MonthlyGem.gameObject.SetActive(!Check.isInArena() && day > 0);
            }
            else
            {
                _s6MonthlyGem.gameObject.SetActive(false);
            }
        }

        private void ShowShopEquipGiftUnlock()
        {
            for (int i = 0; i < Vals.Inst._IAPPackCfgs._unlockPackLevel.Length; i++)
            {
                if (_shopEquipGift.Length > i)
                {
                    // Entry i shows once the reached level meets that pack's unlock level and its
                    // hint is not set; e.g. unlock levels {10, 30} at level 25 show entry 0 only.
                    _shopEquipGift[i].SetActive(Game_SaveLoad.rwReachLevel >= Vals.Inst._IAPPackCfgs._unlockPackLevel[i] && !Game_SaveLoad.getEquipPackHint(i));
                }
            }
        }

        private void ShowDungeonShard()
        {
            TimeSpan date = TimeSpan.FromTicks(Game_SaveLoad.rwLastDailyShardCollect);
            TimeSpan serverDate = Game_SaveLoad.rDateOnServer;
            int day = serverDate.Days - date.Days;

            // Same whole-day rule as the monthly gems, and additionally hidden during a boss
            // fight.
            _dungeonShard.gameObject.SetActive(Check.isDungeonUnlocked() && day > 0 && !Game_Level.rwInst.rIsInBossFight);

            foreach (var item in _dungeonShardHint)
            {
                item.SetActive(Game_SaveLoad.rIsMonthlyGift("monGift1"));
            }
        }

        private void ShowArenaRefresh()
        {
            var isOpen = Check.isArenaUnlocked() && Check.isArenaMapOutOfDate() && !Game_Level.rwInst.rIsInBossFight;
            _arenaRefresh.gameObject.SetActive(isOpen);
            // Unlike CheckArenaRefresh, this path also treats a boss fight as closed and drops the
            // key.
            if (!isOpen)
                BattleUiEventManager.Inst.RemoveGift("arenaRefresh");
        }

        private void ShowShopGift()
        {
            // Fixed index to hint key pairing; keep these four keys in step with CheckShopGift.
            _shopGift[0].SetActive(Game_SaveLoad.getPackHintEnable("_pack_newcommer_hint"));
            _shopGift[1].SetActive(Game_SaveLoad.getPackHintEnable("_pack_key_hint"));
            _shopGift[2].SetActive(Game_SaveLoad.getPackHintEnable("_pack_rune_hint"));
            _shopGift[3].SetActive(Game_SaveLoad.getPackHintEnable("_pack_arena_hint"));
        }

        private void ShowDropOut()
        {
            _dropOutUnlock.SetActive(Game_SaveLoad.getPackHintEnable("_pack_DropUnlock_hint"));
        }

        private void ShowDungeonNewUnlock()
        {
            // During a boss fight, or when no "unlock" list is stored, the method returns before
            // touching the pool, leaving clones as they were.
            if (Game_Level.rwInst.rIsInBossFight)
                return;

            int[] rNewUnlockDungeonIndex = Game_SaveLoad.rNewUnlockDungeonIndex("unlock");
            if (rNewUnlockDungeonIndex == null)
                return;
            // Hides the whole pool first, so when the list shrinks the surplus clones stay hidden.
            foreach (var item in dungeonNewLockItems)
            {
                item.SetActive(false);
            }
            for (int i = 0; i < rNewUnlockDungeonIndex.Length; i++)
            {
                // Clones the template only when the pool is too small; existing clones are reused
                // on later openings.
                if (dungeonNewLockItems.Count <= i)
                {
                    GameObject item = UnityEngine.Object.Instantiate(_newUnlockDungeon, _newUnlockDungeon.transform.parent);
                    dungeonNewLockItems.Add(item.gameObject);
                }
                dungeonNewLockItems[i].SetActive(true);
                // Label is "T" plus the one-based dungeon number, e.g. stored index 2 shows "T3".
                dungeonNewLockItems[i].transform.GetChild(0).Find("id").GetComponent<Text>().textSet("T" + (rNewUnlockDungeonIndex[i] + 1).ToString());

                Button btn = dungeonNewLockItems[i].uiButton("btnDailyDungeonShard");
                // Clears old listeners so a reused clone does not stack one click handler per
                // opening.
                btn.onClick.RemoveAllListeners();

                RectTransform rect = dungeonNewLockItems[i].transform as RectTransform;
                // Copies into locals so the click closure keeps this iteration's rect and index.
                int dungeonIndex = rNewUnlockDungeonIndex[i];
                btn.onClick.AddListener(() => BtnNewUnlockDungeon(rect, dungeonIndex));
            }
        }
        #endregion

        #region 检测
        // 以下检测频率较低，和显示界面一起确认
        public void OnceCheck()
        {
            // Returns at once unless a new level is pending, so calling it here is cheap.
            UnlockLevelCheck();
            CheckPerkReset();
            CheckAdsRoleBuff();
        }

        public void CheckPerkReset()
        {
            // Same condition as ShowPerkReset, keeping the "perkReset" key in step with the entry.
            if (Check.isPerkUnlocked() && Game_SaveLoad.rwResetPerkCode != (int)Vals.Inst._exVals._resetPerkCode)
            {
                BattleUiEventManager.Inst.AddGift("perkReset");
            }
            else
            {
                BattleUiEventManager.Inst.RemoveGift("perkReset");
            }
        }

        public void CheckAdsRoleBuff()
        {
            if (SG_AdsManager.Instance._isEnable)
            {
                BattleUiEventManager.Inst.AddGift("adsRoleBuff");
            }
            else
            {
                BattleUiEventManager.Inst.RemoveGift("adsRoleBuff");
            }
        }

        // 以下检查无需和显示一起确认
        public void CheckEvenryday(bool isCheck = false)
        {
            // Runs on the first call or whenever forced; afterwards only isCheck = true repeats
            // the daily group.
            if (!isCheckEvenryday || isCheck)
            {
                CheckDungeonShard();
                CheckArenaRefresh();
                CheckMonthlyGem();
                CheckS6Monthly();
                CheckShopRefresh();
                CheckS6HoleReset();
                CheckWelfareActivit();
                isCheckEvenryday = true;
            }
        }

        /// <summary>
        /// Returns whether the S6 weekly reward is available; the key is only added when isAddEvent
        /// is true, but is removed whenever the reward is unavailable.
        /// </summary>
        private bool CheckS6HoleReset(bool isAddEvent = true)
        {
            if (S6Data.Data.CanGetWeekHoleReward())
            {
                if (isAddEvent)
                    BattleUiEventManager.Inst.AddGift("s6HoleReset");
                return true;
            }
            else
            {
                BattleUiEventManager.Inst.RemoveGift("s6HoleReset");
                return false;
            }
        }

        private bool CheckWelfareActivit(bool isAddEvent = true)
        {
            // 活动没开
            if (!Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity)
                return false;
            // 新手
            if (Game_Level.rwInst != null && Game_Level.rwInst is Game_Level_Guide)
                return false;
            WelfareActivity_Data[] datas = Vals_GameActivity.Inst.rWelfareActivityCfg._data;
            // Only the first data entry whose type is shown in battle decides the result; status
            // -2 registers the key and returns true, and any other status removes it.
            for (int i = 0, max = datas.Length; i < max; ++i)
            {
                if (Vals_GameActivity.Inst.rWelfareActivityCfg.WelfareTypeIsShowBattle(datas[i].rType))
                {
                    if (Vals_GameActivity.Inst.rWelfareActivityCfg.GetWelfareActivityStatus(datas[i]._welfareID) == -2)
                    {
                        if (isAddEvent)
                            BattleUiEventManager.Inst.AddGift("welfareActivit");
                        return true;
                    }
                    else
                    {
                        BattleUiEventManager.Inst.RemoveGift("welfareActivit");
                        return false;
                    }
                }
            }
            // Reached when no entry's type is shown in battle.
            BattleUiEventManager.Inst.RemoveGift("welfareActivit");
            return false;
        }

        private void CheckShopRefresh()
        {
            if (Check.isShopUnlocked() && Game_SaveLoad.rwShopRefreshHint)
            {
                BattleUiEventManager.Inst.AddGift("shopRefresh");
            }
            else
            {
                BattleUiEventManager.Inst.RemoveGift("shopRefresh");
            }
        }

        private void CheckDungeonShard()
        {
            // Uses the same whole-day comparison as ShowDungeonShard, without the boss fight
            // condition.
            TimeSpan date = TimeSpan.FromTicks(Game_SaveLoad.rwLastDailyShardCollect);
            TimeSpan serverDate = Game_SaveLoad.rDateOnServer;
            int day = serverDate.Days - date.Days;
            if (Check.isDungeonUnlocked() && day > 0)
            {
                BattleUiEventManager.Inst.AddGift("dungeonShare");
            }
            else
            {
                BattleUiEventManager.Inst.RemoveGift("dungeonShare");
            }
        }

        private void CheckArenaRefresh()
        {
            if (Check.isArenaUnlocked() && Check.isArenaMapOutOfDate())
            {
                BattleUiEventManager.Inst.AddGift("arenaRefresh");
            }
            else
            {
                BattleUiEventManager.Inst.RemoveGift("arenaRefresh");
            }
        }

        private void CheckMonthlyGem()
        {
            // Without the monthly gift, neither branch runs and any existing "monthlyGem" key is
            // left unchanged.
            if (Game_SaveLoad.rIsMonthlyGift("monGift1"))
            {
                TimeSpan date = TimeSpan.FromTicks(Game_SaveLoad.rwLastMonthlyAwardCollect);
                TimeSpan serverDate = Game_SaveLoad.rDateOnServer;
                int day = serverDate.Days - date.Days;
                if (day > 0)
                {
                    BattleUiEventManager.Inst.AddGift("monthlyGem");
                }
                else
                {
                    BattleUiEventManager.Inst.RemoveGift("monthlyGem");
                }
            }
        }

        private void CheckS6Monthly()
        {
            // Without the S6 monthly gift, the "s6Monthly" key is left unchanged.
            if (Game_SaveLoad.rIsMonthlyGift("s6MonGift"))
            {
                TimeSpan date = TimeSpan.FromTicks(Game_SaveLoad.rwLastS6MonthlyAwardCollect);
                TimeSpan serverDate = Game_SaveLoad.rDateOnServer;
                int day = serverDate.Days - date.Days;
                if (day > 0)
                {
                    BattleUiEventManager.Inst.AddGift("s6Monthly");
                }
                else
                {
                    BattleUiEventManager.Inst.RemoveGift("s6Monthly");
                }
            }
        }

        public void UnlockLevelCheck()
        {
            if (!isNewLevel)
                return;

            // Returning here leaves isNewLevel true, so the checks run again on a later call once
            // the first-play guide is complete.
            if (!Game_SaveLoad.isGuideComplete("_guide_firstPlay", false))
            {
                return;
            }

            // Reads the reached level once and passes it to the two level-based checks.
            int level = Game_SaveLoad.rwReachLevel;

            CheckDropUnlock(level);
            CheckShopEquipGiftUnlock(level);
            CheckDungeonNewUnlock();
            CheckShopGift();
            CheckNovicesReward();
            // Cleared only after all five checks run, so a new-level event between calls is never
            // lost.
            isNewLevel = false;
        }

        /// <summary>
        /// Result is true while there is something to claim from the free track, plus the paid
        /// track if purchased, or while items are still locked; it also updates the badge.
        /// </summary>
        public bool CheckNovicesReward(bool isAddEvent = true)
        {
            // 默认选第一咯
            bool ret = !Game_SaveLoad.inSeasonCompet && (Game_SaveLoad.rwReachLevel + 1 >= Vals_GuideTalk.Inst.GuideManData.LeaveLevel);
            if (ret)
            {
                // The saved free-track selection indexes _freeData directly, so it must be in
                // range.
                Vals_NovicesReward.NovicesRewardDataCfg cfg = Vals_NovicesReward.Inst.Cfg._freeData[Game_SaveLoad.rwNovicesRewardSelect];
                int[] receivedIDCollects = Game_SaveLoad.GetNovicesReceivedID();
                int cnt = 0;
                bool isAllGet = true;

                for (int i = 0; i < cfg._items.Length; i++)
                {
                    // An item counts as unlocked one level early; e.g. reached level 9 with items
                    // at 5, 10 and 15: items 5 and 10 are unlocked, 15 keeps isAllGet false, and
                    // if item 5 was already received, cnt is 1.
                    if (Game_SaveLoad.rwReachLevel >= cfg._items[i]._unlockLevel - 1)
                    {
                        if (receivedIDCollects.findIndex(val => val == cfg._items[i]._id) < 0)
                            ++cnt;
                    }
                    else
                    {
                        isAllGet = false;
                    }
                }
                // The paid track adds to the same counter and all-unlocked flag, using its own
                // selection and received list.
                if (Game_SaveLoad.rwIsPayNovicesReward)
                {
                    cfg = Vals_NovicesReward.Inst.Cfg._payData[Game_SaveLoad.rwNovicesRewardPaySelect];
                    receivedIDCollects = Game_SaveLoad.GetPayNovicesReceivedID();

                    for (int i = 0; i < cfg._items.Length; i++)
                    {
                        if (Game_SaveLoad.rwReachLevel >= cfg._items[i]._unlockLevel - 1)
                        {
                            if (receivedIDCollects.findIndex(val => val == cfg._items[i]._id) < 0)
                                ++cnt;
                        }
                        else
                        {
                            isAllGet = false;
                        }
                    }
                }
                // A positive count shows it on the badge; with nothing to claim and items still
                // locked, the badge ends hidden but ret stays true; with everything unlocked and
                // claimed, ret becomes false.
                if (cnt > 0)
                {
                    _novicesRewardTag.SetActive(true);
                    _novicesRewardTag.uiText("Text").text = cnt.ToString();
                }
                else if (!isAllGet)
                {
                    _novicesRewardTag.SetActive(true);
                    _novicesRewardTag.SetActive(false);
                }
                else
                {
                    _novicesRewardTag.SetActive(false);
                    ret = false;
                }
            }

            // Adds the key only when both isAddEvent and ret are true; otherwise it removes the
            // key.
            if (isAddEvent & ret)
            {
                BattleUiEventManager.Inst.AddGift("novicesReward");
            }
            else
            {
                BattleUiEventManager.Inst.RemoveGift("novicesReward");
            }

            return ret;
        }

        private void CheckShopEquipGiftUnlock(int level)
        {
            for (int i = 0; i < Vals.Inst._IAPPackCfgs._unlockPackLevel.Length; i++)
            {
                if (level >= Vals.Inst._IAPPackCfgs._unlockPackLevel[i] && !Game_SaveLoad.getEquipPackHint(i))
                {
                    // One key per pack index, e.g. "shopEquipGiftUnlock0"; the same condition
                    // drives entry i in ShowShopEquipGiftUnlock.
                    BattleUiEventManager.Inst.AddGift($"shopEquipGiftUnlock{i}");
                }
                else
                {
                    BattleUiEventManager.Inst.RemoveGift($"shopEquipGiftUnlock{i}");
                }
            }
        }

        private void CheckShopGift()
        {
            // Any one of the four pack hints registers the single "shopGift" key.
            if (Game_SaveLoad.getPackHintEnable("_pack_newcommer_hint") || Game_SaveLoad.getPackHintEnable("_pack_key_hint") || Game_SaveLoad.getPackHintEnable("_pack_rune_hint") || Game_SaveLoad.getPackHintEnable("_pack_arena_hint"))
            {
                BattleUiEventManager.Inst.AddGift("shopGift");
            }
            else
            {
                BattleUiEventManager.Inst.RemoveGift("shopGift");
            }
        }

        private void CheckDungeonNewUnlock()
        {
            int dungeonCount = Vals.Inst._rDungeonCount;
            int[] indexs = Game_SaveLoad.rNewUnlockDungeonIndex("award");
            bool addEvent = false;
            // Starts at index 1, so dungeon 0 is never reported; each unlocked dungeon missing
            // from the "award" list is written to the "unlock" list.
            for (int i = 1; i < dungeonCount; i++)
            {
                if (Vals.Inst.isDungeonUnlocked(i) && indexs.findIndex(val => val == i) == -1)
                {
                    Game_SaveLoad.wNewUnlockDungeonIndex("unlock", i);
                    addEvent = true;
                }
            }
            // When anything was written, a key is registered for every index in the "unlock" list,
            // e.g. "dungeonNewLock3", not just the ones written in this call.
            if (addEvent)
            {
                int[] rNewUnlockDungeonIndex = Game_SaveLoad.rNewUnlockDungeonIndex("unlock");
                if (rNewUnlockDungeonIndex == null)
                    return;
                for (int i = 0; i < rNewUnlockDungeonIndex.Length; i++)
                {
                    BattleUiEventManager.Inst.AddGift($"dungeonNewLock{rNewUnlockDungeonIndex[i]}");
                }
            }
        }

        private void CheckDropUnlock(int level)
        {
            foreach (var card in Vals.Inst.getHandbookCfg(HandbookType.Main)._handbookGroups)
            {
                // Matches a handbook group whose key level is one above the reached level; e.g.
                // reached level 19 matches key level 20. Each match records the card value, raises
                // the drop hint and saves.
                if (card._keyLevelId - 1 == level)
                {
                    Game_SaveLoad.SetHandBookCardVal(HandbookType.Main.ToString(), card._keyLevelId);
                    Game_SaveLoad.setPackHintEnable("_pack_DropUnlock_hint", true);
                    BattleUiEventManager.Inst.AddGift("dropUnlock");

                    Game_SaveLoad.save();
                }
            }
        }
        #endregion

        #region 点击事件
        public void BtnDropUnlock()
        {
            // Nearly freezes game time while the handbook is open, and the close callback restores
            // 1.
            Game_ExFunc.timeScaleSet(0.000001f);
            Glb.glbInst(Vals.Inst._ui_refs._uiHandbook.loaded);
            Glb<Ui_HandBook>.Inst.showHandnook(HandbookType.Main, -1, -1, () =>
            {
                Game_ExFunc.timeScaleSet(1f);
                // After the handbook closes, the whole panel closes only when no gift keys remain
                // registered.
                if (!BattleUiEventManager.Inst.hasGift)
                {
                    CloseView();
                }
            });
            _dropOutUnlock.gameObject.to(false);

            BattleUiEventManager.Inst.RemoveGift("dropUnlock");
        }
        public void BtnNewUnlockDungeon(RectTransform rect, int dungeonIndex)
        {
            Glb<Ui_Battle>.Inst.ui_btnNewUnlockDungeon(rect, dungeonIndex);
        }
        public void BtnArenaRefresh()
        {
            // Refuses with a red tip when other gameplay cannot be entered; the entry stays
            // visible in that case.
            if (!Check.isCanEnterOtherGameplay())
            {
                Ex.showTip("hint_InSpecialNotEnter".local(), Color.red);
                return;
            }

            _arenaRefresh.gameObject.SetActive(false);
            Glb<Ui_Battle>.Inst.ui_btnArenaRefresh();
        }
        public void BtnDailyDungeonShard()
        {
            Glb<Ui_Battle>.Inst.ui_btnDailyDungeonShard(_dungeonShard);
        }

        public void ui_btnWelfareGift()
        {
            Glb<Ui_Battle>.Inst.ui_btnWelfareGift(_welfareActivit);
        }

        public void ui_btnMonthlyAward()
        {
            Glb<Ui_Battle>.Inst.ui_btnMonthlyAward(_monthlyGem);
        }

        public void ui_btnS6MonthlyAward()
        {
            Glb<Ui_Battle>.Inst.ui_btnS6MonthlyAward(_s6MonthlyGem);
        }

        public void ui_btnPerkReset()
        {
            // Silent guards: loading, being in the arena or a dead player return without feedback;
            // only the backpack restriction shows a tip.
            if (Game_Level.isInLoading()) return;

            if (Check.isInArena())
            {
                return;
            }

            if (!Check.isPlayerAlive())
                return;

            if (Check.isCantOpenBackpack())
            {
                Ex.showTip("hint_saCantBackpack".local(), Color.red);
                return;
            }

            _perkReset.SetActive(false);

            Glb<Ui_Battle>.Inst.gameObject.SetActive(false);

            // Storing the configured code makes ShowPerkReset and CheckPerkReset see a match, so
            // the reminder does not reappear until the configured code changes.
            Game_SaveLoad.rwResetPerkCode = (int)Vals.Inst._exVals._resetPerkCode;
            Game_SaveLoad.save();

            Game_ExFunc.checkEquipUpgrade(true);

            Ui_TopNavBar.Inst._startId = 2;
            Ui_TopNavBar.Inst.gameObject.to(true);
            // 积分赛天赋重置界面关闭后不启动战斗时间
            Game_ExFunc.cancelTimeCtrl(false);
            Game_ExFunc.timeScaleSet(0.0001f);
            Ex.fmod_volume("bgm", 0.5f);

            // Stops DOTween animations while the perk screen is up; ShowView sets
            // DOTween.timeScale back to 1 the next time the panel opens.
            DOTween.timeScale = 0f;

            BattleUiEventManager.Inst.RemoveGift("perkReset");
        }

        public void ui_btnNovicesReward()
        {
            if (Game_Level.isInLoading()) return;
            if (!Check.isPlayerAlive())
                return;

            // Shows the message rect and starts the close tween before hiding Ui_Battle and
            // opening the reward screen.
            Glb<Ui_Battle_MsgRect>.Inst.ShowMsgRect(null);
            CloseView();
            if (Glb<Ui_Battle>.hasInst)
                Glb<Ui_Battle>.Inst.gameObject.SetActive(false);

            Glb.glbInst(Vals.Inst._ui_refs._uINovicesReward.loaded).GetComponent<UI_NewNovicesReward>();
        }

        public void ui_btnS6HoleReset()
        {
            Glb<Ui_Battle>.Inst.ui_btnS6Hole(_s6Hole);
        }

        public void ui_btnShopGift()
        {
            Glb<Ui_Battle>.Inst.ui_btnShop(4);
        }

        public void ui_btnShopRefresh()
        {
            Glb<Ui_Battle>.Inst.ui_btnShop(0);
        }

        public void ui_btnAdsRoleBuff()
        {
            AComCanvas<Ui_Battle_AdsAddBuff>.instance.Show();
            CloseView();
        }

        public void ui_btnAdsGem()
        {
            Glb<Ui_Battle>.Inst.ui_btnShop(1);
            Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded).GetComponent<Ui_Shop>().MoveAdsGem();
            // Clearing the flag makes isNotShowAdsGem return true the next time ShowAdsGem
            // refreshes the handle.
            Game_SaveLoad.rwAdsGemRefreshHint = false;
        }
        #endregion

        #region 新手引导
        /// <summary>
        /// Shifts the button frame so the guided button ends up in view: it counts active children
        /// before _shopRefresh's transform, stopping there, and moves the frame up by (count - 1)
        /// button heights; e.g. three active children with height 100 give y = 200. A count of 0
        /// leaves the frame where ShowView put it.
        /// </summary>
        private void GuideRefreshHintRect(RectTransform btn)
        {
            if (btn != null && btn.gameObject.activeSelf)
            {
                float count = 0;
                for (int i = 0; i < _hintBtnFrame.childCount; i++)
                {
                    var trans = _hintBtnFrame.GetChild(i);
                    if (trans == _shopRefresh.transform) break;
                    if (trans.gameObject.activeSelf)
                        count += 1;
                }
                if (count > 0)
                {
                    float offset = btn.sizeDelta.y;
                    _hintBtnFrame.anchoredPosition = new Vector2(0, offset * (count - 1));
                }
            }
        }

        /// <summary>
        /// Tutorial predicates in priority order: shop, S6, dungeon, arena; each returns true when
        /// its tutorial applies.
        /// </summary>
        public List<Func<bool>> _checkList = new List<Func<bool>>();

        public void InitGuideCheck()
        {
            // Cleared and rebuilt on every call so the list never holds duplicates.
            _checkList.Clear();
            _checkList.Add(new Func<bool>(guide_shop));
            _checkList.Add(new Func<bool>(guide_s6));
            _checkList.Add(new Func<bool>(guide_dungeon));
            _checkList.Add(new Func<bool>(guide_arena));
        }

        // 检测新手引导 是否需要新手引导
        public bool CheckGuide()
        {
            InitGuideCheck();
            foreach (var func in _checkList)
            {
                if (func())
                {
                    // Clicks are blocked until a guide coroutine turns raycasts back on.
                    SetCanvasGroupRaycasts(false);
                    // Started and stopped by name, because Unity's string StopCoroutine only stops
                    // coroutines that were started by name; this keeps only one checker running.
                    StopCoroutine("coCheckGuide");
                    StartCoroutine("coCheckGuide");
                    return true;
                }
            }
            return false;
        }
        // 处理新手引导 在合适的时候才开启
        public IEnumerator coCheckGuide()
        {
            bool isCheck = true;
            while (isCheck)
            {
                // Waits a frame before every attempt, so the conditions below are rechecked each
                // frame.
                yield return null;

                // Waits while loading, while the screen is locked, with no level or an active
                // level mode, without a player or action skill, during another guide step, or
                // while time is nearly frozen.
                if(Game_Level.isInLoading() 
                    || Game_GlbFunc.isScreenLocked()
                    || !Game_Level.rwInst
                    || Ex.isNotNull(Game_Level.rwInst.rMode)
                    || Game_Level.rwInst.rPlayer == null
                    || Game_Level.rwInst.rPlayer.rActionSkill == null
                    || Ui_Guide.isInGuide() // 正在引导提示
                    || UnityEngine.Time.timeScale <= 0.01f
                    )
                {
                    continue;
                }

                // Runs the predicates in priority order and stops at the first that applies; each
                // one starts its tutorial only while the panel is fully shown.
                for (int i = 0; i < _checkList.Count; i++)
                {
                    if(_checkList[i]())
                    {
                        break;
                    }
                }
            }
        }

        // 商店刷新
        public bool guide_shop()
        {
            // No tutorial once the shop guide is complete, while the shop is locked, or while its
            // entry is hidden.
            if (!Check.isShopUnlocked() || Game_SaveLoad.isGuideComplete("_guide_shop", false)) return false;
            if (!_shopRefresh.activeSelf) return false;

            if (rIsShowView)
            {
                Game_ExFunc.cancelTimeCtrl(false);
                // Near-frozen time and cancelled time control hold the battle still during the
                // tutorial steps.
                Game_ExFunc.timeScaleSet(0.0001f);

                StartCoroutine(coGuideShop());
            }
            return true;
        }
        IEnumerator coGuideShop()
        {
            // Waits for the end of the frame so the layout is settled before positions are read.
            yield return new WaitForEndOfFrame();

            RectTransform rect = _shopRefresh.transform as RectTransform;
            // The frame is shifted before the button position is read, so the guide points at the
            // moved button.
            GuideRefreshHintRect(rect);

            Vector3 posStart = _shopRefresh.transform.position;
            Vector3 posOpArea = new Vector3(120, 120);

            // Re-enables clicks that CheckGuide blocked, so the highlighted button can be pressed.
            SetCanvasGroupRaycasts(true);
            GuideInfos guideInfos = new GuideInfos("ui_guide_msg_openShop");
            guideInfos.posType = GuidePos.RightCenter_Down;
            guideInfos.opArea = new Vector3[] { posStart, posOpArea };
            guideInfos.hintPos = new Vector3[] { posStart };
            guideInfos.onOpSucc = (eventData) =>
            {
                Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);

                ui_btnShopRefresh();
            };
            Ui_Guide.showGuide(guideInfos, EInputAction.None);
            yield break;
        }

        public bool guide_s6()
        {
            if (!Check.isS6Unlocked() || S6Data.Data.IsFinishGuid()) return false;
            if (!_s6Hole.gameObject.activeSelf) return false;

            if (rIsShowView)
            {
                Game_ExFunc.cancelTimeCtrl(false);
                Game_ExFunc.timeScaleSet(0.0001f);

                StartCoroutine(coGuideS6());
            }
            return true;
        }

        IEnumerator coGuideS6()
        {
            // Moves the S6 entry to the first slot in the frame before the layout settles, instead
            // of shifting the frame.
            _s6Hole.SetAsFirstSibling();

            yield return new WaitForEndOfFrame();

            GuideInfos guideInfos;
            bool isOk = false;
            SetCanvasGroupRaycasts(true);
            guideInfos = new GuideInfos("ui_guide_msg_s6_1");
            guideInfos.posType = GuidePos.RightDown;
            guideInfos.opType = GuideOpType.NoOp;
            guideInfos.animDataId = 0;
            // The first step has no required action; the loop below waits until the player
            // acknowledges it.
            guideInfos.onOpSucc = (eventData) =>
            {
                isOk = true;
            };
            Ui_Guide.showGuide(guideInfos, EInputAction.None);

            while (!isOk)
            {
                yield return null;
            }
            // Position is read only after the first step finishes.
            Vector3 posStart = _s6Hole.position;
            Vector3 posOpArea = new Vector3(120, 120);

            isOk = false;
            guideInfos = new GuideInfos("ui_guide_msg_collectS6Holes");
            guideInfos.posType = GuidePos.RightCenter_Up;
            guideInfos.opArea = new Vector3[] { posStart, posOpArea };
            guideInfos.hintPos = new Vector3[] { posStart };
            guideInfos.animDataId = 0;
            guideInfos.onOpSucc = (eventData) =>
            {
                Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);

                ui_btnS6HoleReset();
                isOk = true;
            };
            Ui_Guide.showGuide(guideInfos, EInputAction.None);

            while (!isOk)
            {
                yield return null;
            }

            isOk = false;
            // Locks the screen and lets time run at normal speed for 1.2 real seconds; the wait is
            // in real time, so it still ends while the time scale is low.
            Game_GlbFunc.screenLock("", true, eScreenLock.none);

            Game_ExFunc.timeScaleSet(1f);
            yield return new WaitForSecondsRealtime(1.2f); // 过渡效果
            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);

            // The last step is skipped if the player or action skill is gone or the dungeon button
            // is not active in the hierarchy.
            if (Game_Level.rwInst.rPlayer == null || Game_Level.rwInst.rPlayer.rActionSkill == null)
                yield break;

            if (!Glb<Ui_Battle>.Inst.rBtnOpenUiDungeon.gameObject.activeInHierarchy)
            {
                yield break;
            }

            Game_ExFunc.timeScaleSet(0.0001f);

            posStart = Glb<Ui_Battle>.Inst.rBtnOpenUiDungeon.transform.position;
            posOpArea = new Vector3(60, 80);

            guideInfos = new GuideInfos("ui_guide_msg_s6_2");
            guideInfos.posType = GuidePos.RightDown;
            guideInfos.opArea = new Vector3[] { posStart, posOpArea };
            guideInfos.hintPos = new Vector3[] { posStart };
            guideInfos.animDataId = 0;
            guideInfos.onOpSucc = (eventData) =>
            {
                Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);

                // The final step opens the game mode UI and hands the tutorial on to it for S6.
                Glb<Ui_Battle>.Inst.ui_btnGameModeUi();
                Glb<Ui_GameMode>.Inst.ShowGuide(eGameMode.S6, 0);
            };
            Ui_Guide.showGuide(guideInfos, EInputAction.None);
        }

        public bool guide_dungeon()
        {
            if (!Check.isDungeonUnlocked() || Game_SaveLoad.isGuideComplete("_guide_dungeon", false)) return false;
            // Same gating as guide_shop, for the dungeon guide and the shard entry.
            if (!_dungeonShard.gameObject.activeSelf) return false;

            if (rIsShowView)
            {
                Game_ExFunc.cancelTimeCtrl(false);
                Game_ExFunc.timeScaleSet(0.0001f);

                StartCoroutine(coGuideDungeon());
            }
            return true;
        }

        IEnumerator coGuideDungeon()
        {
            yield return new WaitForEndOfFrame();

            GuideInfos guideInfos;
            bool isOk = false;
            SetCanvasGroupRaycasts(true);
            guideInfos = new GuideInfos("ui_guide_msg_dungeon_1");
            guideInfos.posType = GuidePos.RightDown;
            guideInfos.opType = GuideOpType.NoOp;
            guideInfos.animDataId = 1;
            guideInfos.onOpSucc = (eventData) =>
            {
                isOk = true;
            };
            Ui_Guide.showGuide(guideInfos, EInputAction.None);

            while (!isOk)
            {
                yield return null;
            }
            Vector3 posStart = _dungeonShard.position;
            Vector3 posOpArea = new Vector3(120, 120);

            isOk = false;
            guideInfos = new GuideInfos("ui_guide_msg_collectShards");
            guideInfos.posType = GuidePos.RightCenter_Up;
            guideInfos.opArea = new Vector3[] { posStart, posOpArea };
            guideInfos.hintPos = new Vector3[] { posStart };
            guideInfos.animDataId = 1;
            guideInfos.onOpSucc = (eventData) =>
            {
                Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);

                // Calls Ui_Battle directly with the shard entry rather than going through
                // BtnDailyDungeonShard.
                Glb<Ui_Battle>.Inst.ui_btnDailyDungeonShard(_dungeonShard);
                isOk = true;
            };
            Ui_Guide.showGuide(guideInfos, EInputAction.None);

            while (!isOk)
            {
                yield return null;
            }

            Game_GlbFunc.screenLock("", true, eScreenLock.none);

            Game_ExFunc.timeScaleSet(1f);
            yield return new WaitForSecondsRealtime(1.2f); // 过渡效果
            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);

            // Unlike the S6 sequence, this one also stops when a level mode is active.
            if (Ex.isNotNull(Game_Level.rwInst.rMode) || Game_Level.rwInst.rPlayer == null || Game_Level.rwInst.rPlayer.rActionSkill == null)
                yield break;

            if (!Glb<Ui_Battle>.Inst.rBtnOpenUiDungeon.gameObject.activeInHierarchy)
            {
                yield break;
            }

            Game_ExFunc.timeScaleSet(0.0001f);

            posStart = Glb<Ui_Battle>.Inst.rBtnOpenUiDungeon.transform.position;
            posOpArea = new Vector3(60, 80);

            guideInfos = new GuideInfos("ui_guide_msg_dungeon_2");
            guideInfos.posType = GuidePos.RightDown;
            guideInfos.opArea = new Vector3[] { posStart, posOpArea };
            guideInfos.hintPos = new Vector3[] { posStart };
            guideInfos.animDataId = 1;
            guideInfos.onOpSucc = (eventData) =>
            {
                Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);

                Glb<Ui_Battle>.Inst.ui_btnGameModeUi();
                Glb<Ui_GameMode>.Inst.ShowGuide(eGameMode.Dungeon, 1);
            };
            Ui_Guide.showGuide(guideInfos, EInputAction.None);
        }


        public bool guide_arena()
        {
            if (!Check.isArenaUnlocked() || Game_SaveLoad.isGuideComplete("_guide_arena", false))
                return false;
            // Same gating as the other guides, for the arena guide and the arena refresh entry.
            if (!_arenaRefresh.gameObject.activeSelf) return false;

            if (rIsShowView)
            {
                Game_ExFunc.cancelTimeCtrl(false);
                Game_ExFunc.timeScaleSet(0.0001f);

                StartCoroutine(coGuideArena());
            }
            return true;
        }

        IEnumerator coGuideArena()
        {
            yield return new WaitForEndOfFrame();

            GuideInfos guideInfos;
            bool isOk = false;
            Glb<Ui_Battle_GiftInfo>.Inst.SetCanvasGroupRaycasts(true);
            RectTransform rect = _arenaRefresh.transform as RectTransform;
            // Shifts the frame so the arena entry is in view before the description step.
            GuideRefreshHintRect(rect);

            guideInfos = new GuideInfos("ui_guide_msg_arenaDesc");
            guideInfos.posType = GuidePos.RightDown;
            guideInfos.opType = GuideOpType.NoOp;
            guideInfos.animDataId = 1;
            guideInfos.onOpSucc = (eventData) =>
            {
                isOk = true;
            };
            Ui_Guide.showGuide(guideInfos, EInputAction.None);

            while (!isOk)
            {
                yield return null;
            }
            // The entry position is read after the description step, once the frame shift has been
            // applied.
            Vector3 posStart = _arenaRefresh.position;
            Vector3 posOpArea = new Vector3(120, 120);

            guideInfos = new GuideInfos("ui_guide_msg_openArena");
            guideInfos.posType = GuidePos.RightCenter_Up;
            guideInfos.opArea = new Vector3[] { posStart, posOpArea };
            guideInfos.hintPos = new Vector3[] { posStart };
            guideInfos.animDataId = 1;
            guideInfos.onOpSucc = (eventData) =>
            {
                Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);

                Glb<Ui_Battle>.Inst.ui_btnArenaRefresh();
                // Of the four tutorial coroutines, only this one marks its guide complete itself,
                // right after the click opens the arena refresh.
                Game_SaveLoad.setGuideComplete("_guide_arena");
            };
            Ui_Guide.showGuide(guideInfos, EInputAction.None);
        }
        #endregion
    }
}
